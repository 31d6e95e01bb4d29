/*
 * A collectible that cannot be touched, tapped, shuffled, hit by a single yarn ball or destroyed
 * by moving blocks, but double yarn ball, laser, mouse and scoop remove it outright.
 * FinalizeItself plays its destruction feedback unless m_DontPlayFX is set, and IsCatnip tests a
 * block type by enum range.
 */
using System;
using UnityEngine;

namespace OBTETEC {
public class Catnip : Block {
    public bool m_DontPlayFX;
    
    public Catnip() {}
    public override CollectGoal AsGoal() {
        return CollectGoal.Catnip;
    }

    public override bool CanBeDestroyedByDoubleYarnBall() {
        return true;
    }

    public override bool CanBeDestroyedByLaser() {
        return true;
    }

    public override bool CanBeDestroyedByYarnBall() {
        return false;
    }

    public override bool CanBeDestroyByMovingBlock()
    {
        return false;
    }

    public override bool CanBeRemovedByMouse() {
        return true;
    }

    public override bool CanBeRemovedByScoop() {
        return true;
    }

    public override bool CanBeShuffled() {
        return false;
    }

    public override bool CanBeTappedToDestroy() {
        return false;
    }

    public override bool IsValidToTouch() {
        return false;
    }

    public override void FinalizeItself() {
        // When the flag is set, finalizing plays no sound or effect.
        if (m_DontPlayFX) {
            return;
        }
        MonoBehaviourSingleton<SFXManagerSingletonAdapter>.Instance.SFXManager.Play(SFX.catnip);
        MonoBehaviourSingleton<FXManagerSingletonAdapter>.Instance.FXManager.Play(FX.DestroyCatnip, transform.position);
    }

    protected override BlockHandler GetHandler() {
        return new CatnipHandler();
    }

    protected override Type GetHandlerType() {
        return typeof(CatnipHandler);
    }

    public static bool IsCatnip(BlockType blockType) {
        // The range is inclusive, so every catnip type must sit between Catnip_Level and
        // Catnip_Orange in the BlockType enum.
        return (blockType >= BlockType.Catnip_Level && blockType <= BlockType.Catnip_Orange);
    }
}
}
