// Blocking "please wait" window shown while the game waits for a network answer.
public class LoadingCat : Menu
{
}
