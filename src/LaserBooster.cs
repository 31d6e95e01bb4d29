/*
 * Single-block booster. TryExecute accepts only a tapped block that CanTarget allows, spends the
 * boost and routes the chain's first link to Finalizer. Finalizer plays the cat's Laser clip and
 * paces its moves on three of the clip's animation events. The shadow hides at the first event,
 * the cat arrives and the block is erased at the second, and the cat snaps back at the third.
 */
using System.Collections;
using System.Collections.Generic;
using OBTETEC;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using DG.Tweening;

public class LaserBooster : AbstractBooster, IInitializable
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
        _Clip = i_Cat.GetClip("Laser");
    }

    public override bool CanTarget(Block target)
    {
        return target.CanBeAffectedByLaser();
    }

    public override TriggerContext TryExecute(Block _Block, LevelManager levelManager)
    {
        if (CanTarget(_Block))
        {
            LevelManager.Instance.ActivatedBoost = null;
            InitScript.Instance.SpendBoost(BoostType.Laser);

            var context = new TriggerContext(ETriggerContext.Laser, _Block);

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

        i_Cat.PlayAnim("Laser");

        yield return new WaitForSeconds(_Clip.events[0].time);

        float shadowStartScale = i_Shadow.transform.localScale.x;
        i_Shadow.transform.DOScale(0, .2f);

        // With events at 0.5 s and 1.5 s, moveTime is 1 s and jumpTime is 0.8 s. The cat creeps
        // 0.25 units toward a point one unit below the block, then covers the rest in 0.2 s.
        float moveTime = _Clip.events[1].time - _Clip.events[0].time;
        float jumpTime = moveTime * .8f;
        float yOffset = -1f;
        Vector3 endPos = new Vector3(chainLink.initiatorSpace.WorldPosition.x, chainLink.initiatorSpace.WorldPosition.y + yOffset, startPos.z);
        var jumpDir = (endPos - startPos).normalized;
        var midPos = startPos + jumpDir * 0.25f;
        i_Cat.transform.DOMove(midPos, jumpTime);
        i_Cat.transform.DOMove(endPos, moveTime - jumpTime).SetDelay(jumpTime);

        yield return new WaitForSeconds(moveTime);

        i_Fx.Play(FX.laser_destroy, chainLink.initiatorSpace.WorldPosition);
        i_Sfx.Play(SFX.laser);
        // The erase lands after the move wait, so the block vanishes as the cat reaches it.
        TriggerChainLink.EraseInstant(chainLink.finalActions);
        // Slides three units left after a 0.5 s delay and ends at the third event; events at 1.5 s
        // and 2.5 s give a 0.5 s slide.
        i_Cat.transform.DOMoveX(-3, _Clip.events[2].time - _Clip.events[1].time - .5f).SetRelative().SetDelay(.5f);

        yield return new WaitForSeconds(_Clip.events[2].time - _Clip.events[1].time);
        i_Cat.transform.position = startPos;
        i_Cat.transform.parent.rotation = baseParentRotation;
        yield return new WaitForSeconds(_Clip.length - _Clip.events[2].time);
        i_Cat.ResetLastActivityTime();
        LevelManager.Instance.StopCoroutine(updateZCo);
        root.localScale = startRootScale;
        // Shadow regrows half a second after the clip ends.
        yield return new WaitForSeconds(.5f);
        i_Shadow.transform.DOScale(shadowStartScale, .2f);
    }
}
