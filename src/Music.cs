/// <summary>
/// Names the six music tracks the game plays, from world to outOfMoves.
/// </summary>
public enum Music
{
    world, game, levelWon, levelWonPerfect, levelFailed, outOfMoves
}
