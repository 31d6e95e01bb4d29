/*
 * What a tutorial step waits for; Continue steps show a continue button.
 */
namespace OBTETEC
{
    public enum TutorialAction
    {
        Continue, TapBlock, TapBoost
    }
}
