/*
 * A coloured cart that moves like CartBlock but reports a shared ColorCart goal plus a per-colour
 * secondary goal. It takes its direction from the colour types.
 */
using System;

namespace OBTETEC {
public class ColorCartBlock : CartBlock {
    public ColorCartBlock() {}
    public override CollectGoal AsGoal() {
        return CollectGoal.ColorCart;
    }

    public override CollectGoal AsSecondaryGoal() {
        // Both directions of a colour map to the same goal; for example, CartR_Red and CartL_Red
        // both count as Cart_Red.
        switch (BlockType) {
            case BlockType.CartR_Yellow:
            case BlockType.CartL_Yellow:
                return CollectGoal.Cart_Yellow;
            case BlockType.CartR_Red:
            case BlockType.CartL_Red:
                return CollectGoal.Cart_Red;
            case BlockType.CartR_Blue:
            case BlockType.CartL_Blue:
                return CollectGoal.Cart_Blue;
            case BlockType.CartR_Green:
            case BlockType.CartL_Green:
                return CollectGoal.Cart_Green;
            case BlockType.CartR_Purple:
            case BlockType.CartL_Purple:
                return CollectGoal.Cart_Purple;
            case BlockType.CartR_Orange:
            case BlockType.CartL_Orange:
                return CollectGoal.Cart_Orange;
            default: return CollectGoal.None;
        }
    }

    public override BlockType GetBlockSecondaryType() {
        return BlockType.ColorCart;
    }

    public override Block Setup(Board _Board, BlockSpace _Space, BlockType _Type, bool _SpawnFade, BlockEffect _Effect = BlockEffect.None) {
        // Base Setup sets goRight from CartR alone, which is false for every colour type. The
        // switch below must therefore run afterwards to set the real direction.
        base.Setup(_Board, _Space, _Type, _SpawnFade, _Effect);
        switch (_Type) {
            case BlockType.CartR_Yellow:
            case BlockType.CartR_Red:
            case BlockType.CartR_Blue:
            case BlockType.CartR_Green:
            case BlockType.CartR_Purple:
            case BlockType.CartR_Orange:
                goRight = true;
                break;
            // Every other type, including all CartL colours, moves left.
            default:
                goRight = false;
                break;
        }

        return this;
    }

    protected override BlockHandler GetHandler() {
        return new ColorCartHandler();
    }

    protected override Type GetHandlerType() {
        return typeof(ColorCartHandler);
    }
}
}
