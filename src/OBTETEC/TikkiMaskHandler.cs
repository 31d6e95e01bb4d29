/*
 * Decides how a tiki mask block reacts to triggers. Power-up, laser, duster, scoop and yarn ball
 * hits collect it; if it is under a cage effect, that effect is removed instead. A transformation
 * always collects it. A nearby match only breaks a pumpkin, and every other case returns false and
 * leaves the block alone.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace OBTETEC
{
    public class TikkiMaskHandler : BlockHandler
    {
        public TikkiMaskHandler()
        {
        }

        /// <summary>
        /// Each branch adds the target with Dictionary.Add, which throws if the target is already
        /// present, so each target may be recorded only once per dictionary.
        /// </summary>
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
