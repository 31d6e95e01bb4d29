/*
 * One grid cell's starting block, effect and parameter; NeedSpawn stays true when the JSON omits
 * it.
 */
namespace OBTETEC
{
    public class LevelSquare
    {
        public BlockType BlockType;
        public BlockEffect Effect;
        public int IntParam;
        public bool NeedSpawn = true;
    }
}
