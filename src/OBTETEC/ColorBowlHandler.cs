/*
 * Maps hits on a colour bowl to final actions. Power-up hits call TryRemove on any uncaged bowl. A
 * neighbouring match acts only when its colour maps to this bowl's goal; other colours leave the
 * bowl alone and return false.
 */
using System.Collections.Generic;

namespace OBTETEC
{

    public class ColorBowlHandler : BlockHandler
    {

        public ColorBowlHandler()
            : base()
        {
        }

        public override bool TryTrigger(Block _Target, TriggerContext _Context, System.Collections.Generic.Dictionary<Block, EFinalAction> _OutFinalActions)
        {

            switch (_Context.Context)
            {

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
                    ColorBowl a = _Target as ColorBowl;
                    // The indexer overwrites any action already recorded for this bowl. A true
                    // result from TryRemove gives CollectByPowerup and false gives
                    // CollectByFallOver.
                    _OutFinalActions[_Target] = a.TryRemove() ? EFinalAction.CollectByPowerup : EFinalAction.CollectByFallOver;

                    return true;

                case ETriggerContext.MatchNear:

                    if (_Target.IsPumpkined())
                    {
                        _OutFinalActions.Add(_Target, EFinalAction.UnCage);                        
                        return true;
                    }
                    else if (_Target.AsSecondaryGoal() == CollectGoal.Bowl_Yellow + (int)_Context.MatchColor)
                    {
                        if (_Target.IsCaged())
                        {
                            _OutFinalActions.Add(_Target, EFinalAction.UnCage);                            
                            return true;
                        }
                        // Requires the bowl goals to follow Bowl_Yellow in the same order as the
                        // match colours. Unlike the power-up path, this path uses Add, which
                        // throws if the bowl already has an action.
                        ColorBowl b = _Target as ColorBowl;
                        _OutFinalActions.Add(_Target, b.TryRemove() ? EFinalAction.CollectByPowerup : EFinalAction.CollectByFallOver);
                        
                        return true;
                    }

                    break;

                case ETriggerContext.Transform:
                    _OutFinalActions.Add(_Target, EFinalAction.Collect);                    
                    return true;

            }

            return false;

        }


    }

}
