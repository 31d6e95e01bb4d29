/*
 * After a player tap, activates every block typed Stone1 to Stone6 whose effect isn't Pumpkin1;
 * other contexts do nothing, and the coroutine yields nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace OBTETEC {
    public class StoneBlockHandler : NormalBlockHandler{

        public override IEnumerator OnMidTurn(Board _Board, ETriggerContext _Context) {
            if (_Context == ETriggerContext.PlayerTap) {
                var blocks = _Board.FindBlocks(T => T.BlockType >= BlockType.Stone1 && T.BlockType <= BlockType.Stone6);
                
                // foreach casts each found block to StoneBlock and throws if one isn't.
                foreach (StoneBlock sb in blocks) {
					if (sb.Effect != BlockEffect.Pumpkin1) {
						sb.Active();
					}
                }
            }
            yield break;
        }
    }
}
