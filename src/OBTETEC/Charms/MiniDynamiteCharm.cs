/*
 * For each candidate block the SmartCharm base offers, builds one area made of that block and its
 * neighbours, and lets the base pick the best-weighted area. The finalizer runs the single trail
 * and then the shared dynamite finalizer from FXDatabase.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Zenject;
namespace OBTETEC.Charms
{
    public class MiniDynamiteCharm : SmartCharm
    {
        [Inject] FXManager _fxManager = null;
        [Inject] CharmAI _ai;

        public MiniDynamiteCharm()
        {
            RequiredBlockCounts = new[] { 30, 29, 28, 27, 24 };
        }

        override public int WorldChunkIndex => 12;

        override protected bool TryBuildAllPossibleAreasFromBlock(Board board, Block validBlock, out List<List<Block>> output)
        {
            output = new List<List<Block>>();
            var area = new List<Block>();
            area.Add(validBlock);
            area.AddRange(validBlock.Space.GetNeighboorsBlock());
            output.Add(area);
            // Always succeeds, so every candidate contributes exactly one area, even a block with
            // no neighbours.
            return true;
        }

        override protected IEnumerator Finalizer(TriggerChainLink chainLink, List<Block> area)
        {
            yield return LevelManager.Instance.StartCoroutine(SingleTrail.Finalize(_fxManager, _view, chainLink, area));
            yield return LevelManager.Instance.StartCoroutine(MonoBehaviourSingleton<FXDatabase>.Instance.DynamiteFinalizer(chainLink));
        }
    }
}
