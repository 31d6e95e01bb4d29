/*
 * Decides how a toy block reacts to triggers. Unlike the tin and tiki mask handlers, power-up,
 * laser, duster, scoop and yarn ball hits never collect it: they only remove a cage effect, and
 * otherwise return false. The toy is collected when it reaches the bottom line or is transformed.
 * A nearby match only breaks a pumpkin.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace OBTETEC
{
    public class ToyHandler : BlockHandler
    {
        public ToyHandler()
        {
        }

        public override bool TryTrigger(Block _Target, TriggerContext _Context, Dictionary<Block, EFinalAction> _OutFinalActions)
        {
            switch (_Context.Context)
            {
                case ETriggerContext.MatchNear:
                {
                    if (_Target.IsPumpkined())
                    {
                        _OutFinalActions.Add(_Target, EFinalAction.UnCage);
                        return true;
                    }

                    break;
                }

                case ETriggerContext.PowerUp:
                case ETriggerContext.Laser:
                case ETriggerContext.Duster:
                case ETriggerContext.Scoop:
                case ETriggerContext.YarnBall:
                case ETriggerContext.DoubleYarnBall:
                {
                    if (_Target.IsUnderCageEffect())
                    {
                        _OutFinalActions.Add(_Target, EFinalAction.UnCage);
                        return true;
                    }

                    // An unprotected toy ignores these hits; falling out of the switch returns
                    // false, so no final action is queued.
                    break;
                }

                // Reaching the bottom line is the route by which this handler collects the toy.
                case ETriggerContext.WentBottomLine:
                {
                    _OutFinalActions.Add(_Target, EFinalAction.Collect);
                    return true;
                }
                
                case ETriggerContext.Transform:
                {
                    _OutFinalActions.Add(_Target, EFinalAction.Collect);
                    return true;
                }
            }

            return false;
        }
    }
}
