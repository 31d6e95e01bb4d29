/*
 * Praise words, numbered 0 to 2 in declared order.
 */
namespace OBTETEC
{
    public enum GratzWord
    {
        Nice, Awesome, Wonderful
    }
}
