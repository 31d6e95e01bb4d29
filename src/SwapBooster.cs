/*
 * Board-wide booster. A targetable tap spends the boost and stores every board block in targets,
 * which Finalizer reads later, so the field carries state between the two calls. Finalizer plays a
 * yawn, runs the cat's swap sequence, erases around the source space passing 0.05, then runs the
 * post-swap sequence, each step finishing before the next.
 */
using System.Collections;
using System.Collections.Generic;
using Zenject;
using OBTETEC;

public class SwapBooster : AbstractBooster
{
    List<Block> targets = new List<Block>();
    Block m_FreeSwitchStartBlock;

    [Inject]
    SFXManager i_Sfx;

    public override bool CanTarget(Block target)
    {
        return target.CanBeAffectedByScoop();
    }

    public override TriggerContext TryExecute(Block _Block, LevelManager levelManager)
    {
        if (CanTarget(_Block))
        {
            LevelManager.Instance.ActivatedBoost = null;
            InitScript.Instance.SpendBoost(BoostType.Swap);

            targets.Clear();
            targets = levelManager.Board.GetAllBlocks();

            var context = new TriggerContext(ETriggerContext.Scoop, targets);

            context.chainLinks[0].Finalizer = Finalizer;
            // The source is the middle column at the top row index: 9 columns give column index 4,
            // and 8 columns give index 3.
            context.chainLinks[0].SetSource(BlockType.Empty, levelManager.Board.Grid[(levelManager.Board.ColumnCount - 1) / 2, levelManager.Board.RowCount - 1]);
            return context;
        }

        return null;
    }

    public override IEnumerator Finalizer(TriggerChainLink chainLink)
    {
        i_Sfx.Play(SFX.yawn1);

        yield return LevelManager.Instance.StartCoroutine( SceneRef.Get<CatBoosterAnimator>().DoSwap(targets));

        yield return LevelManager.Instance.StartCoroutine(TriggerChainLink.EraseAround(chainLink.initiatorSpace, chainLink.finalActions, 0.05f, null));

        yield return LevelManager.Instance.StartCoroutine(SceneRef.Get<CatBoosterAnimator>().DoPostSwap(null));
    }
}
