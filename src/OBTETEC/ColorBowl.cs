/*
 * A coloured Bowl that keeps Bowl's layer rules but reports a shared ColorBowl goal plus a
 * per-colour secondary goal. It plays a colour-specific burst when finalized.
 */
using System;

namespace OBTETEC {
public class ColorBowl : Bowl {
    public ColorBowl() {}
    public override CollectGoal AsGoal() {
        return CollectGoal.ColorBowl;
    }

    public override CollectGoal AsSecondaryGoal() {
        // Only the six base colour values map to a goal. Layered values such as Bowl_Red_5 fall
        // through to None.
        switch (BlockType) {
            case BlockType.Bowl_Yellow: return CollectGoal.Bowl_Yellow;
            case BlockType.Bowl_Red: return CollectGoal.Bowl_Red;
            case BlockType.Bowl_Blue: return CollectGoal.Bowl_Blue;
            case BlockType.Bowl_Green: return CollectGoal.Bowl_Green;
            case BlockType.Bowl_Purple: return CollectGoal.Bowl_Purple;
            case BlockType.Bowl_Orange: return CollectGoal.Bowl_Orange;
            default: return CollectGoal.None;
        }
    }

    public override BlockType GetBlockSecondaryType() {
        return BlockType.ColorBowl;
    }

    /// <summary>
    /// This replaces Bowl's FinalizeItself entirely without calling it, so the bowl sound is not
    /// played here.
    /// </summary>
    public override void FinalizeItself() {
        // Each range runs from a colour's base value to its _5 value, so the same burst plays for
        // any layered variant. A type outside all six ranges plays nothing.
        if (BlockType >= BlockType.Bowl_Blue && BlockType <= BlockType.Bowl_Blue_5) {
            MonoBehaviourSingleton<FXManagerSingletonAdapter>.Instance.FXManager.Play(FX.bowlBlue, transform.position);
        } else if (BlockType >= BlockType.Bowl_Red && BlockType <= BlockType.Bowl_Red_5) {
            MonoBehaviourSingleton<FXManagerSingletonAdapter>.Instance.FXManager.Play(FX.bowlRed, transform.position);
        } else if (BlockType >= BlockType.Bowl_Green && BlockType <= BlockType.Bowl_Green_5) {
            MonoBehaviourSingleton<FXManagerSingletonAdapter>.Instance.FXManager.Play(FX.bowlGreen, transform.position);
        } else if (BlockType >= BlockType.Bowl_Yellow && BlockType <= BlockType.Bowl_Yellow_5) {
            MonoBehaviourSingleton<FXManagerSingletonAdapter>.Instance.FXManager.Play(FX.bowlYellow, transform.position);
        } else if (BlockType >= BlockType.Bowl_Purple && BlockType <= BlockType.Bowl_Purple_5) {
            MonoBehaviourSingleton<FXManagerSingletonAdapter>.Instance.FXManager.Play(FX.bowlPurple, transform.position);
        } else if (BlockType >= BlockType.Bowl_Orange && BlockType <= BlockType.Bowl_Orange_5) {
            MonoBehaviourSingleton<FXManagerSingletonAdapter>.Instance.FXManager.Play(FX.bowlOrange, transform.position);
        }
    }

    protected override BlockHandler GetHandler() {
        return new ColorBowlHandler();
    }

    protected override Type GetHandlerType() {
        return typeof(ColorBowlHandler);
    }
}
}
