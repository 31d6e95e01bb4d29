/*
 * Provides static accessors for translated strings. Each Get overload forwards to
 * LocalizationManager.GetTermTranslation and fills any argument it does not take with a default,
 * and each property looks up one fixed term. Nothing is cached, so every read translates again and
 * reflects the language current at that moment. The properties use the shortest overload, so
 * right-to-left fixing follows LocalizationManager.IsRight2Left, with line length 0 and the fourth
 * argument false.
 */
namespace I2.Loc
{
	public static class ScriptLocalization
	{
		/// <summary>
		/// The default overload used by every property below; RTL fixing is on exactly when the
		/// current language is right-to-left.
		/// </summary>
		public static string Get( string Term )
		{ 
			return LocalizationManager.GetTermTranslation( Term, LocalizationManager.IsRight2Left, 0, false);
		}

		/// <summary>
		/// The caller decides RTL fixing; the line length stays 0 and the fourth argument false.
		/// </summary>
		public static string Get( string Term, bool FixForRTL )
		{ 
			return LocalizationManager.GetTermTranslation( Term, FixForRTL, 0, false);
		}

		/// <summary>
		/// Adds a line length for RTL fixing; the fourth argument remains false.
		/// </summary>
		public static string Get( string Term, bool FixForRTL, int maxLineLengthForRTL )
		{ 
			return LocalizationManager.GetTermTranslation( Term, FixForRTL, maxLineLengthForRTL, false);
		}

		/// <summary>
		/// The full form, which passes every argument through unchanged.
		/// </summary>
		public static string Get( string Term, bool FixForRTL, int maxLineLengthForRTL, bool ignoreNumbers )
		{ 
			return LocalizationManager.GetTermTranslation( Term, FixForRTL, maxLineLengthForRTL, ignoreNumbers);
		}

		/// <summary>
		/// Property names match their term keys, except Purchase_success below; if a term is
		/// renamed in the sources, the string here must change too, or the lookup keeps targeting
		/// the old key.
		/// </summary>
		public static string Minutes => Get("Minutes");

		public static string Minute => Get("Minute");

		public static string Hours => Get("Hours");

		public static string Hour => Get("Hour");

		public static string Seconds => Get("Seconds");

		public static string Second => Get("Second");

		public static string Days => Get("Days");

		public static string Day => Get("Day");

		public static string Left => Get("Left");

		/// <summary>
		/// Item descriptions here and item names further down use separate keys, so a new item
		/// needs both a Description and a Name property.
		/// </summary>
		public static string DynamiteDescription => Get("DynamiteDescription");

		public static string DusterDescription => Get("DusterDescription");

		public static string LaserDescription => Get("LaserDescription");

		public static string MouseDescription => Get("MouseDescription");

		public static string PawDescription => Get("PawDescription");

		public static string ScoopDescription => Get("ScoopDescription");

		public static string SwapDescription => Get("SwapDescription");

		public static string YarnBallDescription => Get("YarnBallDescription");

		public static string Error => Get("Error");

		/// <summary>
		/// Strings come back exactly as looked up. Unlike LocalizedString.ToString, no localization
		/// parameters are applied, so any substitution in them is left to the caller.
		/// </summary>
		public static string ChallengeX => Get("ChallengeX");

		public static string XCoins => Get("XCoins");

		public static string XMins => Get("XMins");

		public static string LevelX => Get("LevelX");

		public static string FriendPassedPts => Get("FriendPassedPts");

		public static string YouScoredMore => Get("YouScoredMore");

		public static string ShareSuccess => Get("ShareSuccess");

		public static string ShareError => Get("ShareError");

		public static string ShareDescription => Get("ShareDescription");

		public static string ShareCancel => Get("ShareCancel");

		public static string BeatLevelsInARow => Get("BeatLevelsInARow");

		public static string Off => Get("Off");

		public static string On => Get("On");

		/// <summary>
		/// Keys that differ only by a suffix, such as XSentYouALife and XSentYouALifeBack, are
		/// distinct keys that are looked up separately.
		/// </summary>
		public static string XSentYouALifeBack => Get("XSentYouALifeBack");

		public static string XSentYouALife => Get("XSentYouALife");

		public static string XIsOutOfLives => Get("XIsOutOfLives");

		public static string Claim => Get("Claim");

		public static string IMOutOfLives => Get("IMOutOfLives");

		public static string HereAreSomeLives => Get("HereAreSomeLives");

		public static string ComeAndJoinMe => Get("ComeAndJoinMe");

		public static string XToGo => Get("XToGo");

		public static string YarnBallName => Get("YarnBallName");

		public static string SwapName => Get("SwapName");

		public static string ScoopName => Get("ScoopName");

		public static string PawName => Get("PawName");

		public static string MouseName => Get("MouseName");

		public static string LaserName => Get("LaserName");

		public static string DynamiteName => Get("DynamiteName");

		public static string DusterName => Get("DusterName");

		public static string Full => Get("Full");

		public static string NotifCTC => Get("NotifCTC");

		public static string NotifForgetWheel => Get("NotifForgetWheel");

		public static string NotifFullLife => Get("NotifFullLife");

		public static string NotifOneLife => Get("NotifOneLife");

		public static string NotifWheel => Get("NotifWheel");

		public static string InvitationCancelled => Get("InvitationCancelled");

		public static string InvitationError => Get("InvitationError");

		public static string InvitationSuccess => Get("InvitationSuccess");

		public static string SendFreeLives => Get("SendFreeLives");

		public static string GiftLives => Get("GiftLives");

		public static string OutOfLives => Get("OutOfLives");

		public static string AskYourFriends => Get("AskYourFriends");

		public static string YouWonX => Get("YouWonX");

		public static string PurchaseFail => Get("PurchaseFail");

		/// <summary>
		/// The key is "Purchase success" with a space, which an identifier cannot hold, so the
		/// property name uses an underscore instead.
		/// </summary>
		public static string Purchase_success => Get("Purchase success");

		/// <summary>
		/// The Quest_ and Postcards_ prefixes are part of the key strings themselves and are not
		/// added by this class.
		/// </summary>
		public static string Quest_AvailableIn => Get("Quest_AvailableIn");

		public static string Quest_UnlocksAtLevel => Get("Quest_UnlocksAtLevel");

		public static string Quest_3StarsInEveryLevel => Get("Quest_3StarsInEveryLevel");

		public static string Quest_PrizeWheelTitle => Get("Quest_PrizeWheelTitle");

		public static string Quest_PrizeWheelDesc => Get("Quest_PrizeWheelDesc");

		public static string Quest_3StarsChallengeTitle => Get("Quest_3StarsChallengeTitle");

		public static string Quest_3StarsChallengeDesc => Get("Quest_3StarsChallengeDesc");

		public static string Refill => Get("Refill");

		public static string NotifComeBackLong => Get("NotifComeBackLong");

		public static string NotifComeBackShort => Get("NotifComeBackShort");

		public static string CatTreeClimb => Get("CatTreeClimb");

		public static string You => Get("You");

		public static string UnlimitedLives => Get("UnlimitedLives");

		public static string PowerUps => Get("PowerUps");

		public static string Boosters => Get("Boosters");

		public static string PromotionEnd => Get("PromotionEnd");

		/// <summary>
		/// LeftPlr and Left are separate keys; reading one never touches the other.
		/// </summary>
		public static string LeftPlr => Get("LeftPlr");

		public static string Postcards_UnlocksAtLevel => Get("Postcards_UnlocksAtLevel");

		public static string Complete => Get("Complete");

		public static string Cat => Get("Cat");

		public static string XValue => Get("XValue");

		public static string XOff => Get("XOff");

		public static string SpecialOffer => Get("SpecialOffer");

		public static string Moves => Get("Moves");

		public static string XToNextLevel => Get("XToNextLevel");

		/// <summary>
		/// As a property rather than a field, each access calls Get afresh, so a caller that stores
		/// the result keeps the old language after a switch.
		/// </summary>
		public static string MaxLevel => Get("MaxLevel");
	}
}
