public enum ENotificationID
{
    CatTreeAvailable1 = 6, CatTreeAvailable2 = 7, WelcomePackageImminentExpiry = 8
}
