/*
 * Names the kinds of power-up, with None meaning no power-up.
 */
namespace OBTETEC
{
    public enum PowerupType
    {
        None, Mouse, Dynamite, YarnBall
    }
}
