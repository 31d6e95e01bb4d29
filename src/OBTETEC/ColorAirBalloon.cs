/*
 * An AirBalloon variant that counts toward the shared ColorAirBalloon goal and also toward a
 * per-colour secondary goal picked from its block type. It uses its own handler.
 */
using System;

namespace OBTETEC {
public class ColorAirBalloon : AirBalloon {
    public ColorAirBalloon() {}

    public override CollectGoal AsGoal() {
        return CollectGoal.ColorAirBalloon;
    }

    public override CollectGoal AsSecondaryGoal() {
        // Only the six colour balloon types map to a goal; any other type yields None.
        switch (BlockType) {
            case BlockType.AirBalloon_Yellow: return CollectGoal.AirBalloon_Yellow;
            case BlockType.AirBalloon_Red: return CollectGoal.AirBalloon_Red;
            case BlockType.AirBalloon_Blue: return CollectGoal.AirBalloon_Blue;
            case BlockType.AirBalloon_Green: return CollectGoal.AirBalloon_Green;
            case BlockType.AirBalloon_Purple: return CollectGoal.AirBalloon_Purple;
            case BlockType.AirBalloon_Orange: return CollectGoal.AirBalloon_Orange;
            default: return CollectGoal.None;
        }
    }

    public override BlockType GetBlockSecondaryType() {
        return BlockType.ColorAirBalloon;
    }

    protected override BlockHandler GetHandler() {
        return new ColorAirBalloonHandler();
    }

    /// <summary>
    /// Must name the same class that GetHandler creates.
    /// </summary>
    protected override Type GetHandlerType() {
        return typeof(ColorAirBalloonHandler);
    }
}
}
