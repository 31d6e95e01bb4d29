/*
 * Maps hits on a bowl to final actions. Caged bowls are uncaged, other bowls go through TryRemove
 * once, Transform collects outright, and any other context returns false.
 */
namespace OBTETEC
{

    public class BowlHandler : BlockHandler
    {

        public BowlHandler()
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

                    Bowl b = _Target as Bowl;
                    // A true result from TryRemove gives CollectByPowerup and false gives
                    // CollectByFallOver. The indexer replaces any action already recorded for this
                    // bowl, where Add would throw.
                    _OutFinalActions[_Target] = b.TryRemove() ? EFinalAction.CollectByPowerup : EFinalAction.CollectByFallOver;
                    return true;

                case ETriggerContext.Transform:
                    _OutFinalActions.Add(_Target, EFinalAction.Collect);                    
                    return true;
            }

            return false;

        }


    }

}
