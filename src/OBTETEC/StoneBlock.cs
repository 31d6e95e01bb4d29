using System;

namespace OBTETEC
{
    /// <summary>
    /// Stone of a colour, collected by a nearby match of that colour. After each player tap it
    /// takes the next colour still present on the board.
    /// </summary>
    public class StoneBlock : Block
    {
        public override CollectGoal AsGoal()
        {
            return ColorGoal(BlockType);
        }

        public override void Active()
        {
            int index = ColorIndex(BlockType);
            for (int step = 1; step <= s_Colors.Length; step++)
            {
                BlockType color = s_Colors[(index + step) % s_Colors.Length];
                if (Board.FindBlocks(b => b.BlockType == color).Count > 0)
                {
                    BlockType = (BlockType)Enum.Parse(typeof(BlockType), "Stone_" + color);
                    RefreshSprite();
                    return;
                }
            }
        }

        protected override BlockHandler GetHandler()
        {
            return new StoneBlockHandler();
        }

        protected override Type GetHandlerType()
        {
            return typeof(StoneBlockHandler);
        }
    }
}
