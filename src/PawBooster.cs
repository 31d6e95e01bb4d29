/*
 * Color-clearing booster. A tapped block that yarn balls can destroy and that is not caged selects
 * every block sharing its goal, minus Pumpkin1 blocks. If any remain, the boost is spent and
 * Finalizer plays the cat's paw sequence, then pauses half a second. Otherwise null is returned
 * and nothing is spent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using OBTETEC;

public class PawBooster : AbstractBooster
{
    public override bool CanTarget(Block target)
    {
        return target.CanBeDestroyedByYarnBall() && !target.IsUnderCageEffect();
    }

    public override TriggerContext TryExecute(Block _Block, LevelManager levelManager)
    {
        if (CanTarget(_Block))
        {
            var goalToDestroy = _Block.AsGoal();
            var blocks = levelManager.Board.FindBlocks(T => T.AsGoal() == goalToDestroy);

            // do not destroy pumpkins when destroying yarnballs
            blocks.RemoveAll(T => T.Effect == BlockEffect.Pumpkin1);

            if (blocks.Count > 0)
            {
                LevelManager.Instance.ActivatedBoost = null;
                InitScript.Instance.SpendBoost(BoostType.Paw);

                TriggerContext context = new TriggerContext(ETriggerContext.Paw, blocks);

                context.chainLinks[0].Finalizer = Finalizer;
                context.chainLinks[0].SetSource(BlockType.Empty, _Block.Space);
                return context;
            }
        }
        return null;
    }

    public override IEnumerator Finalizer(TriggerChainLink chainLink)
    {
        // Yielding the started coroutine waits for the paw sequence to finish.
        yield return LevelManager.Instance.StartCoroutine(SceneRef.Get<CatBoosterAnimator>().DoPaw(chainLink.finalActions, false));

        yield return new WaitForSeconds(.5f);
    }
}
