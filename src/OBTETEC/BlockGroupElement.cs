/*
 * One entry of a block group; GameDirector picks it with a chance in proportion to Weight.
 */
namespace OBTETEC
{
    public class BlockGroupElement
    {
        public BlockType Type;
        public int Weight;
        public int RealTimeWeight;
        public int BlockIntParameter;
    }
}
