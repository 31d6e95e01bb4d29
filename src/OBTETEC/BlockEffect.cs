/*
 * Extra state a level square's block can carry besides its type.
 */
namespace OBTETEC
{
    public enum BlockEffect
    {
        None, Cage, Bubble, Pumpkin, Pumpkin1
    }
}
