/// <summary>
/// Names four kinds of item: booster, coins, life refill, infinite lives.
/// </summary>
public enum Item
{
    booster,
    coins,
    lifeRefill,
    infiniteLives
}
