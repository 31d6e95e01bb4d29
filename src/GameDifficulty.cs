/// <summary>
/// Normal comes first, so it is the default value, 0.
/// </summary>
public enum GameDifficulty
{
    Normal, Hard
}
