namespace OBTETEC
{
    /// <summary>
    /// Power-up that clears the 3x3 square around it.
    /// </summary>
    public class Dynamite : Powerup
    {
    }
}
