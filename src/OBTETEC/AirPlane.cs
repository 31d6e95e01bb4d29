/*
 * A board piece that stays idle until a caller runs its coroutines. PreActivate lifts it and
 * starts a bobbing loop. Activate then picks a normal block, takes over that block's space in the
 * board data, jumps onto it and fires a MovedInto trigger for the replaced block. The Activated
 * flag ties these two phases to the removal rules: before activation a laser only peels a layer,
 * and only after activation can mouse, scoop and double yarn ball remove it.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

namespace OBTETEC {
public class AirPlane : Block {
    public bool Activated;

    public AirPlane() {}
    public override CollectGoal AsGoal() {
        return CollectGoal.ColorAirPlane;
    }

    public override CollectGoal AsSecondaryGoal() {
        switch (BlockType) {
            case BlockType.AirPlane_Yellow: return CollectGoal.AirPlane_Yellow;
            case BlockType.AirPlane_Red: return CollectGoal.AirPlane_Red;
            case BlockType.AirPlane_Blue: return CollectGoal.AirPlane_Blue;
            case BlockType.AirPlane_Green: return CollectGoal.AirPlane_Green;
            case BlockType.AirPlane_Purple: return CollectGoal.AirPlane_Purple;
            case BlockType.AirPlane_Orange: return CollectGoal.AirPlane_Orange;
            default: return CollectGoal.None;
        }
    }

    public override BlockType GetBlockSecondaryType() {
        return BlockType.ColorAirPlane;
    }

    public override bool CanBeDestroyedByDoubleYarnBall() {
        return Activated;
    }

    public override bool CanBeDestroyedByLaser() {
        return true;
    }

    public override bool CanBeDestroyedByYarnBall() {
        return false;
    }

    public override bool CanBeLayerRemovedByLaser() {
        return !Activated;
    }

    public override bool CanBeRemovedByMouse() {
        return Activated;
    }

    public override bool CanBeAffectedByScoop() {
        return true;
    }

    public override bool CanBeRemovedByScoop() {
        return Activated;
    }

    public override bool CanBeShuffled() {
        return false;
    }

    public override bool CanBeTappedToDestroy() {
        return false;
    }

    public override bool CanBeDestroyByMovingBlock()
    {
        return false;
    }

    public override bool IsMoveable()
    {
        return false;
    }

    public override Block Setup(Board _Board, BlockSpace _Space, BlockType _Type, bool _SpawnFade, BlockEffect _Effect = BlockEffect.None) {
        // Cleared before base Setup, so the block starts unactivated whatever state it held
        // before.
        Activated = false;
        base.Setup(_Board, _Space, _Type, _SpawnFade, _Effect);
        return this;
    }

    public IEnumerator PreActivate() {
        DisplayAtopOtherBlocks();
        // This is an endless relative bob of 0.2 units up and back every 0.5 s. It runs alongside
        // the rise below and keeps going until Activate calls DOKill.
        transform.DOMoveY(.2f, .5f).SetRelative().SetLoops(-1, LoopType.Yoyo);
        // The coroutine waits only for the one-off 0.5-unit rise with its overshoot ease, not for
        // the looping bob.
        yield return transform.DOMoveY(transform.position.y + .5f, .5f).SetEase(Ease.OutBack).WaitForCompletion();
    }

    public IEnumerator Activate() {
        // The guard turns repeated calls into no-ops. The flag is set before any target is
        // searched, so it stays true even when the board has no candidate and the coroutine ends
        // early.
        if (!Activated) {
            Activated = true;

            // The first choice is uncaged normal blocks that pass IsSameColor. The fallback below
            // widens this to any uncaged normal block.
            var potentialTarget = Board.GetAllBlocks().FindAll( b => NormalBlock.IsNormalBlock(b.BlockType) && IsSameColor(BlockType.AirPlane_Yellow, BlockType.Yellow, b.BlockType) && !b.IsUnderCageEffect());
            if (potentialTarget.Count == 0) {
                potentialTarget = Board.GetAllBlocks().FindAll( b => NormalBlock.IsNormalBlock(b.BlockType) && !b.IsUnderCageEffect());
            }
            if (potentialTarget.Count == 0) {
                yield break;
            }

            // Candidates below the top row are preferred, and row 0 is used only when every
            // candidate sits there. For example, candidates in rows 0, 0 and 3 leave just the
            // row-3 block.
            var notTopRow = potentialTarget.FindAll(b=>b.Space.Row > 0);
            if (notTopRow.Count > 0) {
                potentialTarget = notTopRow;
            }

            // The int overload of Random.Range excludes its upper bound, so the index stays within
            // 0 to Count - 1.
            int index = Random.Range(0,potentialTarget.Count);
            var replacedBlock = potentialTarget[index];
            // The plane claims the target's space in the board data before the jump animation
            // starts.
            replacedBlock.Space.Content = this;
            Space = replacedBlock.Space;
            // The trail effect is looked up by the block type's name, so each plane type needs an
            // FX member with exactly the same name, or Enum.Parse throws.
            var trail = MonoBehaviourSingleton<FXManagerSingletonAdapter>.Instance.FXManager.Play((FX) (Enum.Parse(typeof(FX),BlockType.ToString())),transform.position);
            trail.transform.SetParent(transform, false);
            trail.transform.localPosition = Vector3.zero;
            // The trail gets one below the plane's sorting order, so its particles draw behind the
            // plane.
            trail.GetComponentInChildren<ParticleSystemRenderer>().sortingOrder = Renderer.sortingOrder - 1;

            const float duration = 1;
            // Stops the PreActivate bob before the scale and jump tweens take over the transform.
            transform.DOKill();
            // Two yoyo loops grow the plane to triple scale over 0.5 s and shrink it back over the
            // next 0.5 s, matching the 1 s jump.
            transform.DOScale(transform.localScale.x * 3, duration * .5f).SetLoops(2, LoopType.Yoyo);
            trail.GetComponentInChildren<ParticleSystem>().transform.DOScale(2,duration * .5f).SetLoops(2,LoopType.Yoyo);
            var sequence = transform.DOJump(replacedBlock.transform.position, 2, 1, duration);
            yield return sequence.WaitForCompletion();
            // The trigger fires only after landing, with the replaced block as its context.
            LevelManager.Instance.ExecuteTrigger(new TriggerContext(ETriggerContext.MovedInto, replacedBlock));
            // An endless small jitter (strength 0.05, vibrato 15) that keeps running on the landed
            // plane.
            transform.DOShakePosition(60, .05f, 15, 90, false, false).SetLoops(-1);
            SortRendererOrder();
        }
    }

    public override void RemoveCharge() {
        MonoBehaviourSingleton<SFXManagerSingletonAdapter>.Instance.SFXManager.Play(SFX.cage);
        MonoBehaviourSingleton<FXManagerSingletonAdapter>.Instance.FXManager.Play(FX.cannister, transform.position);
        RefreshSprite();
    }

    public override void FinalizeItself() {}

    protected override BlockHandler GetHandler() {
        return new AirPlaneHandler();
    }

    protected override Type GetHandlerType() {
        return typeof(AirPlaneHandler);
    }
}
}
