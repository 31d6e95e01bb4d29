/// <summary>
/// Game phases; None, the first member, is the default value.
/// </summary>
public enum GameState
{
    None, Map, PrepareGame, WaitForPopup, Playing, Pause, PreWinAnimations, Win, PreFailed, GameOver, RegenLevel
}
