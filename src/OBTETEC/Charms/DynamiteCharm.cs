/*
 * Chooses one random block that is a normal type and not under a cage effect. In the finalizer,
 * the space of every final-action block becomes a dynamite block, and a creation FX plays where
 * the replaced block stood before that block is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Zenject;
using System.Linq;
namespace OBTETEC.Charms
{
    public class DynamiteCharm : TriggerCharm
    {
        [Inject] FXManager _fxManager = null;

        public DynamiteCharm()
        {
            RequiredBlockCounts = new[] { 40, 38, 36, 34, 30 };
        }

        override public ETriggerContext GetTriggerType() { return ETriggerContext.Transform; }

        override public int WorldChunkIndex => 18;


        override protected List<Block> GetAreaOfEffect(Board board)
        {
            List<Block> normalBlocks = board.GetAllBlocks().FindAll((b) => NormalBlock.IsNormalBlock(b.BlockType) && !b.IsUnderCageEffect());
            // Random.Range with int bounds excludes the maximum, so the index runs from 0 to
            // Count-1.
            var transformed = normalBlocks.ElementAt(Random.Range(0, normalBlocks.Count()));

            List<Block> area = new List<Block>()
            {
                transformed
            };

            return area;


        }



        override protected IEnumerator Finalizer(TriggerChainLink chainLink, List<Block> area)
        {
            yield return LevelManager.Instance.StartCoroutine(SingleTrail.Finalize(_fxManager, _view, chainLink, area));

            foreach (var keyValue in chainLink.finalActions)
            {
                // TransformInto returns the block being replaced; that block gives the FX position
                // and is then destroyed.
                var oldBlock = keyValue.Key.Space.TransformInto(BlockType.Dynamite);
                _fxManager.Play(FX.powerupCreation, oldBlock.transform.position);
                oldBlock.Destroy();
            }
            yield break;

        }
    }
}
