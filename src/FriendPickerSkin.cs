/*
 * Two preset skins for the friend picker, each pairing a localized title and description with the
 * name of the submit-button child to show. The localized values are read once, when the type first
 * initializes.
 */
using I2.Loc;

public class FriendPickerSkin
{
    public string Title;
    public string Description;
    public string ButtonName;

    public static readonly FriendPickerSkin SendLives = new FriendPickerSkin
    {
        Title = ScriptLocalization.SendFreeLives,
        Description = ScriptLocalization.GiftLives,
        ButtonName = "SendLives"
    };

    public static readonly FriendPickerSkin AskForLives = new FriendPickerSkin
    {
        Title = ScriptLocalization.OutOfLives,
        Description = ScriptLocalization.AskYourFriends,
        ButtonName = "SendRequest"
    };
}
