public class NetworkDataManager
{
    // Set while the player asked for a Facebook connection himself.
    public static bool AskingConnection;
}
