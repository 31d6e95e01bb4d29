/// <summary>
/// Holds only the CardSpawner enum, whose one value is shop.
/// </summary>
public class VideoAdCard
{
    public enum CardSpawner
    {
        shop
    }
}
