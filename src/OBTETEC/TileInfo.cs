/*
 * Board row and column of a tile, both -1 until set.
 */
namespace OBTETEC
{
    public class TileInfo
    {
        public int Row = -1;
        public int Column = -1;
    }
}
