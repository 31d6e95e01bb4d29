/*
 * Turns each listed hit on catnip into one final action: Uncage while the block is under a cage
 * effect, otherwise Collect. Transform always collects, and any other context returns false.
 */
namespace OBTETEC
{

    public class CatnipHandler : BlockHandler
    {

        public CatnipHandler()
            : base()
        {
        }

        public override bool TryTrigger(Block _Target, TriggerContext _Context, System.Collections.Generic.Dictionary<Block, EFinalAction> _OutFinalActions)
        {

            switch (_Context.Context)
            {

                case ETriggerContext.MatchNear:
                case ETriggerContext.PowerUp:
                case ETriggerContext.Duster:
                case ETriggerContext.Scoop:
                case ETriggerContext.YarnBall:
                case ETriggerContext.DoubleYarnBall:
                    if (_Target.IsUnderCageEffect())
                    {
                        _OutFinalActions.Add(_Target, EFinalAction.UnCage);
                    }
                    else
                    {
                        // Add throws if this block already has an action in the dictionary.
                        _OutFinalActions.Add(_Target, EFinalAction.Collect);
                    }
                    return true;

                // A laser hit has the same outcome as the other hits: Uncage for a caged block and
                // Collect otherwise.
                case ETriggerContext.Laser:
                    if (_Target.IsUnderCageEffect())
                    {
                        _OutFinalActions.Add(_Target, EFinalAction.UnCage);
                        return true;
                    }
                    _OutFinalActions.Add(_Target, EFinalAction.Collect);
                    return true;

                case ETriggerContext.Transform:
                    _OutFinalActions.Add(_Target, EFinalAction.Collect);
                    return true;

            }

            return false;

        }


    }

}
