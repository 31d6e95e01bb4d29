/// <summary>
/// Booster kinds, with None first and Count as the final member.
/// </summary>
public enum BoostType
{
    None, Mouse, Dynamite, YarnBall, SuperKitty, Duster, Laser, Scoop, Paw, Swap, DoubleClick, Count
}
