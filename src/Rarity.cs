/// <summary>
/// Three rarity levels, from Common at 0 to Epic at 2.
/// </summary>
public enum Rarity
{
    Common, Rare, Epic
}
