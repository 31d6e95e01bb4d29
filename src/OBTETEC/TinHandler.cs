/*
 * Maps trigger contexts to final actions for a tin block. Power-up, laser, duster, scoop and yarn
 * ball hits collect the tin, or only uncage it while IsUnderCageEffect holds. A transformation
 * collects it outright.
 */
using System.Collections.Generic;
using DG.Tweening;
using OBTETEC.Scrolling;
using UnityEngine;

namespace OBTETEC
{
    public class TinHandler : BlockHandler
    {
        public TinHandler()
        {
        }

        public override bool TryTrigger(Block _Target, TriggerContext _Context, Dictionary<Block, EFinalAction> _OutFinalActions)
        {
            switch (_Context.Context)
            {
                case ETriggerContext.MatchNear:
                {
                    // An adjacent match can only break a pumpkin; otherwise it falls out of the
                    // switch, and TryTrigger reports false.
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

                    // When the link has no custom Finalizer, Collect later calls OnCollected and
                    // then destroys the block.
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
