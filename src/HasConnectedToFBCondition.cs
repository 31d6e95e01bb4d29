/// <summary>
/// Passes once GameData records that the player is logged in to Facebook.
/// </summary>
public class HasConnectedToFBCondition : Condition
{
    public override bool Check()
    {
        return GameData.IsFacebookLogged();
    }
}
