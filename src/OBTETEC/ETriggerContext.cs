namespace OBTETEC
{
    public enum ETriggerContext
    {
        PlayerTap, MatchNear, PowerUp, YarnBall, DoubleYarnBall, Laser, Duster, Scoop, Paw, Swap, Move, MovedInto, Transform, Passive, EndAction, PreWin, Submit, WentBottomLine
    }
}
