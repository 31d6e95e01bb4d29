/// <summary>
/// Local notification ids; InitScript schedules and cancels OneLife and FullLife.
/// </summary>
public enum ENotificationID
{
    OneLife = 1, FullLife = 2, CatTreeAvailable1 = 6, CatTreeAvailable2 = 7, WelcomePackageImminentExpiry = 8
}
