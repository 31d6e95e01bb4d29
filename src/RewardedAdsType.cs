/// <summary>
/// Rewarded ad purposes; GetLife is another name for the same value as GetLifes.
/// </summary>
public enum RewardedAdsType
{
    GetCoins, GetLifes, RetryCTC, GetRandomBooster, GetRandomPowerUp, GetMemoryModeCoins,
    GetLife = GetLifes
}
