/*
 * What set off a trigger; Passive has the same value as PlayerTap.
 */
namespace OBTETEC
{
    public enum ETriggerContext
    {
        PlayerTap, MatchNear, PowerUp, YarnBall, DoubleYarnBall, Laser, Duster, Scoop, Paw, Swap, Move, MovedInto, Transform, EndAction, PreWin, Submit, WentBottomLine,
        Passive = PlayerTap
    }
}
