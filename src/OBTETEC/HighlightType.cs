/*
 * Highlight modes; None, the default value, means no highlight.
 */
namespace OBTETEC
{
    public enum HighlightType
    {
        None, Blocks, Boost
    }
}
