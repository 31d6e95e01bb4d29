/*
 * Adds one final action per handled trigger. In the nearby-match, power-up, duster, scoop, laser
 * and both yarnball contexts the block is uncaged when IsUnderCageEffect holds and collected
 * otherwise. A Transform collects it whatever its state, and other contexts, such as a player tap
 * or a move-in, return false.
 */
using System.Collections.Generic;
using UnityEngine;

namespace OBTETEC {
    public class StarBlockHandler : BlockHandler {

        public override bool TryTrigger(Block _Target, TriggerContext _Context, Dictionary<Block, EFinalAction> _OutFinalActions) {
            switch (_Context.Context) {
                case ETriggerContext.MatchNear:
                case ETriggerContext.PowerUp:
                case ETriggerContext.Duster:
                case ETriggerContext.Scoop:
                case ETriggerContext.YarnBall:
                case ETriggerContext.DoubleYarnBall:
                    if(_Target.IsUnderCageEffect()) {
                        _OutFinalActions.Add(_Target, EFinalAction.UnCage);
                    } else {
                        _OutFinalActions.Add(_Target, EFinalAction.Collect);
                    }
                    return true;
                // The laser gives the same outcome as the group above.
                case ETriggerContext.Laser:
                    if (_Target.IsUnderCageEffect()) {
                        _OutFinalActions.Add(_Target, EFinalAction.UnCage);
                        return true;
                    } else {
                        _OutFinalActions.Add(_Target, EFinalAction.Collect);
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
