/*
 * Column-clearing booster. TryExecute keeps the targetable blocks in the tapped column, spends the
 * boost and hands Finalizer to the first link, or returns null when none qualify. Finalizer plays
 * the cat's Scoop clip and times its moves on four animation events. The shadow hides at the first
 * event, the cat's slide ends and upward erasing starts at the second, and a trail shows from the
 * third to the fourth. The cat is restored after that.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Zenject;
using UnityEngine.UI;
using OBTETEC;

public class ScoopBooster : AbstractBooster, IInitializable
{
    [Inject]
    private FXManager i_Fx;

    [Inject]
    private SFXManager i_Sfx;

    [Inject]
    private CatAnimController i_Cat;

    [Inject(Id = "CatShadow")]
    private Image i_Shadow;
    private AnimationClip _Clip;

    public void Initialize()
    {
        _Clip = i_Cat.GetClip("Scoop");
    }

    public override bool CanTarget(Block target)
    {
        return target.CanBeAffectedByScoop();
    }

    public override TriggerContext TryExecute(Block _Block, LevelManager levelManager)
    {
        List<Block> targets = levelManager.Board.GetColumn(_Block.Space.Column).ToBlocks();
        targets.RemoveAll(b => !CanTarget(b));

        if (targets.Count > 0)
        {
            LevelManager.Instance.ActivatedBoost = null;
            InitScript.Instance.SpendBoost(BoostType.Scoop);

            var context = new TriggerContext(ETriggerContext.Scoop, targets);

            context.chainLinks[0].Finalizer = Finalizer;
            context.chainLinks[0].SetSource(BlockType.Empty, _Block.Space);

            return context;
        }

        return null;
    }

    public override IEnumerator Finalizer(TriggerChainLink chainLink)
    {
        Vector3 startPos = i_Cat.transform.position;
        Quaternion baseParentRotation = i_Cat.transform.parent.rotation;
        i_Cat.transform.parent.rotation = Quaternion.identity;
        Transform root = i_Cat.transform.Find("MC_BASE_Socket/ROOT_GLOBAL/ROOT");
        Vector3 startRootScale = root.localScale;
        Coroutine updateZCo = LevelManager.Instance.StartCoroutine(i_Cat.UpdateZ(root, root.position, root.localScale, -2f));

        // Row 0 of the tapped column, used only for its x.
        BlockSpace startSpace = LevelManager.Instance.Board.Grid[chainLink.initiatorSpace.Column, 0];

        i_Sfx.Play(SFX.scoop);

        i_Cat.PlayAnim("Scoop");

        yield return new WaitForSeconds(_Clip.events[0].time);

        float shadowStartScale = i_Shadow.transform.localScale.x;
        i_Shadow.transform.DOScale(0, .2f);

        float moveTime = _Clip.events[1].time - _Clip.events[0].time;
        float offset = 0.3f;
        // The cat slides to 0.3 units right of the column over the span between the first two
        // events.
        var tween = i_Cat.transform.DOMoveX(startSpace.WorldPosition.x + offset, moveTime);
        // Waits on the tween, not a fixed time, before erasing starts.
        yield return tween.WaitForCompletion();
        // Erasing runs on its own while the sequence continues.
        LevelManager.Instance.StartCoroutine(TriggerChainLink.EraseUpperBlocks(chainLink.finalActions, root));

        yield return new WaitForSeconds(_Clip.events[2].time - _Clip.events[1].time);

        PooledObject po = i_Fx.PlayAndAttach(FX.scoop_trail, i_Cat.transform.Find("MC_BASE_Socket/ROOT_GLOBAL/ROOT"));

        // The trail follows the rig root between the third and fourth events.
        yield return new WaitForSeconds(_Clip.events[3].time - _Clip.events[2].time);

        i_Fx.Detach(po);

        i_Cat.transform.position = startPos;
        i_Cat.transform.parent.rotation = baseParentRotation;
        i_Shadow.transform.DOScale(shadowStartScale, .2f);
        // Holds for the rest of the clip before ending the depth scaling.
        yield return new WaitForSeconds(_Clip.length - _Clip.events[3].time);
        i_Cat.ResetLastActivityTime();
        LevelManager.Instance.StopCoroutine(updateZCo);
        root.localScale = startRootScale;
    }

    /// <summary>
    /// Hides the cat for 0.1 s, then shows it again.
    /// </summary>
    public IEnumerator MakeCatDisappear()
    {
        i_Cat.gameObject.SetActive(false);
        yield return new WaitForSeconds(0.1f);
        i_Cat.gameObject.SetActive(true);
    }
}
