/*
 * Kinds of board space a block can sit in.
 */
namespace OBTETEC
{
    public enum BlockSpaceType
    {
        Normal, Ghost, Blocking
    }
}
