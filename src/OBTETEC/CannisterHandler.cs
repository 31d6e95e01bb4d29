/*
 * Maps hits on a cannister to final actions. Caged cannisters are uncaged, other cannisters go
 * through TryRemove once, Transform collects outright, and any other context returns false.
 */
namespace OBTETEC
{
    public class CannisterHandler : BlockHandler
    {

        public CannisterHandler()
            : base()
        {
        }

        public override bool TryTrigger(Block _Target, TriggerContext _Context, System.Collections.Generic.Dictionary<Block, EFinalAction> _OutFinalActions)
        {

            switch (_Context.Context)
            {

                case ETriggerContext.MatchNear:
                case ETriggerContext.PowerUp:
                case ETriggerContext.Laser:
                case ETriggerContext.Duster:
                case ETriggerContext.Scoop:
                case ETriggerContext.YarnBall:
                case ETriggerContext.DoubleYarnBall:
                    if (_Target.IsUnderCageEffect())
                    {
                        _OutFinalActions.Add(_Target, EFinalAction.UnCage);
                        return true;
                    }

                    Cannister b = _Target as Cannister;
                    // A true result from TryRemove gives CollectByPowerup and false gives
                    // CollectByFallOver. Add throws if this cannister already has an action
                    // recorded in the same dictionary.
                    _OutFinalActions.Add(_Target, b.TryRemove() ? EFinalAction.CollectByPowerup : EFinalAction.CollectByFallOver);
                    return true;

                case ETriggerContext.Transform:
                    _OutFinalActions.Add(_Target, EFinalAction.Collect);                    
                    return true;
            }

            return false;

        }


    }

}
