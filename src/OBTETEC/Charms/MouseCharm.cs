/*
 * Targets one random normal block that is not under a cage effect. In the finalizer, every
 * final-action block is replaced by a star or a heart block at roughly even odds, with a creation
 * FX played at the old block before it is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using Zenject;


namespace OBTETEC.Charms
{
    public class MouseCharm : TriggerCharm
    {
        [Inject] FXManager _fxManager = null;

        public MouseCharm()
        {
            RequiredBlockCounts = new[] { 36, 34, 32, 30, 28 };
        }

        override public ETriggerContext GetTriggerType() { return ETriggerContext.Transform; }

        override public int WorldChunkIndex => 15;


        override protected List<Block> GetAreaOfEffect(Board board)
        {
            List<Block> normalBlocks = board.GetAllBlocks().FindAll((b) => NormalBlock.IsNormalBlock(b.BlockType) && !b.IsUnderCageEffect());
            // Random.Range with int bounds excludes the maximum, so the index stays within
            // 0..Count-1.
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

            // Each final-action key is swapped in place; TransformInto returns the replaced block,
            // which gives the FX position and is then destroyed.
            foreach (var keyValue in chainLink.finalActions)
            {
                bool isStar = Random.value > 0.5f;
                var oldBlock = keyValue.Key.Space.TransformInto(isStar ? BlockType.RandomlessStar : BlockType.RandomlessHeart);
                _fxManager.Play(FX.powerupCreation, oldBlock.transform.position);
                oldBlock.Destroy();
            }
            yield break;
        }
    }
}
