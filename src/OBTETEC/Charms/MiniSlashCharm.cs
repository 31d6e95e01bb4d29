/*
 * Finds the normal, uncaged block type with the fewest blocks on the board and targets up to eight
 * random blocks of that type. The finalizer plays the cat paw animation on the final actions and
 * waits half a second.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace OBTETEC.Charms
{
    public class MiniSlashCharm : TriggerCharm
    {
        public MiniSlashCharm()
        {
            RequiredBlockCounts = new[] { 38, 36, 34, 32, 28 };
        }

        override public int WorldChunkIndex => 24;

        override protected List<Block> GetAreaOfEffect(Board board)
        {
            BlockType lessPresentBlockType = board
            .GetAllBlocks()
            .FindAll(b => NormalBlock.IsNormalBlock(b.BlockType) && !b.IsUnderCageEffect())
            .GroupBy(x => x.BlockType)
            .Select(x => new KeyCountPair<BlockType, int>(x.Key, x.Count()))
            .OrderBy(x => x.Count)
            .FirstOrDefault()
            .Key;

            // This second pass filters by type only. For example, with 5 red and 12 blue normal
            // blocks, red wins and all 5 reds form the area.
            var area = board.GetAllBlocks()
            .FindAll(b => b.BlockType == lessPresentBlockType)
            .OrderBy(x => Random.value)
            .Take(8)
            .ToList();
            return area;
        }

        override protected IEnumerator Finalizer(TriggerChainLink chainLink, List<Block> area)
        {
            yield return LevelManager.Instance.StartCoroutine(SceneRef.Get<CatBoosterAnimator>().DoPaw(chainLink.finalActions, true));
            yield return new WaitForSeconds(0.5f);
        }
    }
}
