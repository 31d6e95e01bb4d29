/// <summary>
/// Keys of reward sprites, loaded by SpriteDatabase from RewardSprites/name.
/// </summary>
public enum RewardSprites
{
    Coins, Lifes, InfiniteLifes
}
