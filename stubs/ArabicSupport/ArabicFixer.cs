// Stand-in for the ArabicSupport asset (ArabicSupport): no glyph reshaping, the text is returned as given.
namespace ArabicSupport
{
    public static class ArabicFixer
    {
        public static string Fix(string str)
        {
            return str;
        }
    }
}
