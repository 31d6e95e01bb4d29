/*
 * On a nearby match, power-up, laser, duster, scoop or either yarnball context the block is
 * uncaged when IsPumpkined holds and activated otherwise. A Transform collects it, and any other
 * context, such as a player tap, returns false with nothing added.
 */
using System.Collections.Generic;
using UnityEngine;

namespace OBTETEC {
    public class SlotMahcineHandler : BlockHandler {
        public override bool TryTrigger(Block _Target, TriggerContext _Context, Dictionary<Block, EFinalAction> _OutFinalActions) {
            switch (_Context.Context) {
                case ETriggerContext.MatchNear:
                case ETriggerContext.PowerUp:
				case ETriggerContext.Laser:
                case ETriggerContext.Duster:
                case ETriggerContext.Scoop:
                case ETriggerContext.YarnBall:
                case ETriggerContext.DoubleYarnBall:
                    if (_Target.IsPumpkined()) {
                        _OutFinalActions.Add(_Target, EFinalAction.UnCage);
                    } else{
                        _OutFinalActions.Add(_Target, EFinalAction.Active);
                    }
                    return true;
                case ETriggerContext.Transform:
                    _OutFinalActions.Add(_Target, EFinalAction.Collect);
                    return true;
            }
            return false;
        }
    }
}
