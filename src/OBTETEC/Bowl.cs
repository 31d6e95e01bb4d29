/*
 * An obstacle with a layer count. Each TryRemove takes one layer and reports when none remain, and
 * the removal queries switch on that count. Lasers peel layers while more than one is left, and
 * mouse, scoop and double yarn ball remove the bowl only when none are left. The sprite follows
 * the count by offsetting the block type.
 */
using System;
using UnityEngine;

namespace OBTETEC {
public class Bowl : Block {
    public int PieceCount;

    public Bowl() {}
    public override CollectGoal AsGoal() {
        return CollectGoal.Bowl;
    }
    
    public override bool CanBeDestroyedByDoubleYarnBall() {
        return PieceCount <= 0;
    }

    public override bool CanBeDestroyedByLaser() {
        return true;
    }

    public override bool CanBeDestroyedByYarnBall() {
        return false;
    }

    public override bool CanBeLayerRemovedByLaser() {
        return PieceCount > 1;
    }

    public override bool CanBeRemovedByMouse() {
        return PieceCount <= 0;
    }

    public override bool CanBeAffectedByScoop() {
        return true;
    }

    public override bool CanBeRemovedByScoop() {
        return PieceCount <= 0;
    }

    public override bool CanBeShuffled() {
        return false;
    }

    public override bool CanBeTappedToDestroy() {
        return false;
    }

    public override bool CanBeTriggeredMultipleTime()
    {
        return PieceCount > 0;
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
        // The parameterless Setup always starts at one layer; the overload below takes a custom
        // count.
        PieceCount = 1;
        base.Setup(_Board, _Space, _Type, _SpawnFade, _Effect);
        return this;
    }

    public Block Setup(Board _Board, BlockSpace _Space, BlockType _Type, bool _SpawnFade, BlockEffect _Effect = BlockEffect.None, int _PieceCount = 1) {
        PieceCount = _PieceCount;
        base.Setup(_Board, _Space, _Type, _SpawnFade, _Effect);
        return this;
    }

    public bool TryRemove() {
        // Returns true once the count is zero or less. For example, 3 becomes 2 and returns false,
        // while 1 becomes 0 and returns true.
        PieceCount--;
        return PieceCount <= 0;
    }

    public override void RemoveCharge() {
        MonoBehaviourSingleton<FXDatabase>.Instance.Shake(this);
        MonoBehaviourSingleton<FXManagerSingletonAdapter>.Instance.FXManager.Play(FX.foodRemain, transform.position);
        RefreshSprite();
    }

    public override void RefreshSprite() {
        // Enum arithmetic picks the type PieceCount - 1 values after this one; three pieces, for
        // example, select the value two past BlockType. Layered variants must therefore be
        // consecutive in BlockType.
        Renderer.sprite = GetSprite(BlockType + (PieceCount-1));
        Renderer.enabled = Effect != BlockEffect.Pumpkin1;
    }

    protected override BlockHandler GetHandler() {
        return new BowlHandler();
    }

    protected override Type GetHandlerType() {
        return typeof(BowlHandler);
    }

    public override void FinalizeItself() {
        // The sound always plays, but the range check limits the plain bowl burst to Bowl_None
        // through Bowl_None_5. ColorBowl replaces this method without calling it, so colour bowls
        // play neither.
        MonoBehaviourSingleton<SFXManagerSingletonAdapter>.Instance.SFXManager.Play(SFX.foodBowl);
        if (BlockType >= BlockType.Bowl_None && BlockType <= BlockType.Bowl_None_5) {
            MonoBehaviourSingleton<FXManagerSingletonAdapter>.Instance.FXManager.Play(FX.bowl, transform.position);
        }
    }
}
}
