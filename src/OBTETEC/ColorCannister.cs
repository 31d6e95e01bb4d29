/*
 * A coloured Cannister that keeps Cannister's piece rules and finishing effects. It changes only
 * the goal reporting and the handler: a shared ColorCannister goal plus a per-colour secondary
 * goal.
 */
using System;

namespace OBTETEC {
public class ColorCannister : Cannister {
    public ColorCannister() {}
    public override CollectGoal AsGoal() {
        return CollectGoal.ColorCannister;
    }

    public override CollectGoal AsSecondaryGoal() {
        // Any type other than the six base colour values yields None.
        switch (BlockType) {
            case BlockType.Cannister_Yellow: return CollectGoal.Cannister_Yellow;
            case BlockType.Cannister_Red: return CollectGoal.Cannister_Red;
            case BlockType.Cannister_Blue: return CollectGoal.Cannister_Blue;
            case BlockType.Cannister_Green: return CollectGoal.Cannister_Green;
            case BlockType.Cannister_Purple: return CollectGoal.Cannister_Purple;
            case BlockType.Cannister_Orange: return CollectGoal.Cannister_Orange;
            default: return CollectGoal.None;
        }
    }

    public override BlockType GetBlockSecondaryType() {
        return BlockType.ColorCannister;
    }

    protected override BlockHandler GetHandler() {
        return new ColorCannisterHandler();
    }

    protected override Type GetHandlerType() {
        return typeof(ColorCannisterHandler);
    }
}
}
