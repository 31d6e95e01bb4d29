/*
 * Row-clearing booster. TryExecute keeps the blocks in the tapped row that CanTarget accepts,
 * spends the boost and wires Finalizer into the first chain link. When no block qualifies it
 * returns null and spends nothing. Finalizer stages the cat's Duster clip and times the butterfly
 * flight, the cat's jump to the row and the erase coroutine off the clip's first two animation
 * events. It then restores every transform it changed. Initialize must run first so the clip is
 * cached.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using OBTETEC;

public class DusterBooster : AbstractBooster, IInitializable
{
    [Inject(Id = "Butterfly")]
    private Animator i_Butterfly;

    [Inject]
    private FXManager i_Fx;

    [Inject]
    private SFXManager i_Sfx;

    [Inject]
    private CatAnimController i_Cat;

    [Inject(Id = "CatShadow")]
    private Image i_Shadow;

    [Inject]
    private DisableFrustumCulling i_DisableCulling;

    private AnimationClip _Clip;

    public void Initialize()
    {
        _Clip = i_Cat.GetClip("Duster");
    }

    public override bool CanTarget(Block target)
    {
        return target.CanBeAffectedByScoop();
    }

    public override TriggerContext TryExecute(Block _Block, LevelManager levelManager)
    {
        List<Block> targets = levelManager.Board.GetRow(_Block.Space.Row).ToBlocks();
        targets.RemoveAll(b => !CanTarget(b));

        if (targets.Count > 0)
        {
            LevelManager.Instance.ActivatedBoost = null;
            InitScript.Instance.SpendBoost(BoostType.Duster);

            var context = new TriggerContext(ETriggerContext.Duster, targets);

            // Finalizer runs when the chain resolves; the source is the tapped space, which
            // Finalizer later reads as initiatorSpace.
            context.chainLinks[0].Finalizer = Finalizer;
            context.chainLinks[0].SetSource(BlockType.Empty, _Block.Space);

            return context;
        }

        return null;
    }

    public override IEnumerator Finalizer(TriggerChainLink chainLink)
    {
        i_DisableCulling.enabled = true;

        Vector3 startPos = i_Cat.transform.position;
        Vector3 butterflyStartPos = i_Butterfly.transform.position;
        // Parent rotation is zeroed so world-space moves line up with the board, and it is
        // restored when the cat comes back.
        Quaternion baseParentRotation = i_Cat.transform.parent.rotation;
        i_Cat.transform.parent.rotation = Quaternion.identity;

        Transform root = i_Cat.transform.Find( "MC_BASE_Socket/ROOT_GLOBAL/ROOT");
        Vector3 startRootScale = root.localScale;
        // Rescales the rig while it moves in depth; it is stopped and its scale reset once the
        // clip ends.
        Coroutine updateZCo = LevelManager.Instance.StartCoroutine(i_Cat.UpdateZ(root, root.position, root.localScale, -2f));

        Quaternion startRotation = i_Cat.transform.rotation;
        i_Cat.transform.rotation = Quaternion.identity;

        // Column 0 of the tapped row, used only for its height.
        BlockSpace startSpace = LevelManager.Instance.Board.Grid[0, chainLink.initiatorSpace.Row];

        i_Sfx.Play(SFX.duster);
        i_Cat.PlayAnim("Duster");
        i_Butterfly.gameObject.SetActive(true);
        i_Butterfly.transform.position = new Vector3(i_Butterfly.transform.position.x, startSpace.WorldPosition.y + 0.5f, startPos.z);
        // Butterfly drifts one unit right and arrives at the first event.
        i_Butterfly.transform.DOMoveX(1, _Clip.events[0].time).SetRelative();
        i_Butterfly.Play("Fly");
        float shadowStartScale = i_Shadow.transform.localScale.x;
        i_Shadow.transform.DOScale(0, .2f).SetDelay(1);

        yield return new WaitForSeconds(_Clip.events[0].time);
        // At the first event the cat jumps to x -5, half a unit below the row, and the
        // left-to-right erase starts alongside.
        i_Cat.transform.position = new Vector3(-5, chainLink.initiatorSpace.WorldPosition.y - 0.5f, startPos.z);
        PooledObject po = i_Fx.PlayAndAttach(FX.duster_trail, i_Cat.transform.Find("MC_BASE_Socket"));
        LevelManager.Instance.StartCoroutine(TriggerChainLink.EraseLeftBlocks(chainLink.finalActions, root));

        // Waits until the second event; with events at 0.8 s and 2.0 s, that is 1.2 s.
        yield return new WaitForSeconds(_Clip.events[1].time - _Clip.events[0].time);
        i_Fx.Detach(po);
        i_Cat.transform.position = startPos;
        i_Cat.transform.rotation = startRotation;
        i_Cat.transform.parent.rotation = baseParentRotation;
        i_Shadow.transform.DOScale(shadowStartScale, .2f);
        i_Butterfly.gameObject.SetActive(false);
        i_Butterfly.transform.position = butterflyStartPos;

        // Holds for the rest of the clip before releasing culling and the depth scaling.
        yield return new WaitForSeconds(_Clip.length - _Clip.events[1].time);
        i_DisableCulling.enabled = false;
        i_Cat.ResetLastActivityTime();
        LevelManager.Instance.StopCoroutine(updateZCo);
        root.localScale = startRootScale;
    }
}
