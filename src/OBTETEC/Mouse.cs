namespace OBTETEC
{
    /// <summary>
    /// Power-up that clears its row (Mouse) or its column (MouseVertical).
    /// </summary>
    public class Mouse : Powerup
    {
    }
}
