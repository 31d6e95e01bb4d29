/*
 * A layered obstacle like Bowl. TryRemove takes one piece at a time and reports when none are
 * left. Laser layer removal applies while more than one piece remains, and mouse, scoop and double
 * yarn ball can remove it only at zero. RemoveCharge gives feedback and redraws the sprite for the
 * new count.
 */
using System;
using UnityEngine;

namespace OBTETEC {
public class Cannister : Block {
    /// <summary>
    /// Number of remaining pieces, which also selects the sprite variant.
    /// </summary>
    public int PieceCount;

    public Cannister() {}
    public override CollectGoal AsGoal() {
        return CollectGoal.Cannister;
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

    public override bool CanBeDestroyByMovingBlock()
    {
        return false;
    }

    public override Block Setup(Board _Board, BlockSpace _Space, BlockType _Type, bool _SpawnFade, BlockEffect _Effect = BlockEffect.None) {
        // The parameterless Setup starts with a single piece; the overload takes a custom count.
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
        // Returns true at zero or below. For example, 2 becomes 1 and returns false.
        PieceCount--;
        return PieceCount <= 0;
    }

    public override void RefreshSprite() {
        // Adds PieceCount - 1 to the enum value, so two pieces show the type one past BlockType,
        // and the variants must sit in order in the enum. The renderer is hidden under the
        // Pumpkin1 effect.
        Renderer.sprite = GetSprite(BlockType + (PieceCount-1));
        Renderer.enabled = Effect != BlockEffect.Pumpkin1;
    }

    protected override BlockHandler GetHandler() {
        return new CannisterHandler();
    }

    protected override Type GetHandlerType() {
        return typeof(CannisterHandler);
    }

    public override void RemoveCharge() {
        MonoBehaviourSingleton<SFXManagerSingletonAdapter>.Instance.SFXManager.Play(SFX.cage);
        MonoBehaviourSingleton<FXManagerSingletonAdapter>.Instance.FXManager.Play(FX.cannister, transform.position);
        RefreshSprite();
    }

    public override void FinalizeItself() {
        MonoBehaviourSingleton<SFXManagerSingletonAdapter>.Instance.SFXManager.Play(SFX.catnip);
        MonoBehaviourSingleton<FXManagerSingletonAdapter>.Instance.FXManager.Play(FX.filmReel, transform.position);
    }
}
}
