/*
 * Stores and reads the player's persistent progress and settings through Unity's PlayerPrefs, as
 * static get/set pairs keyed by the constants below or by inline string literals. Many keys are
 * built by appending a level number, index, enum name or id to a prefix, so both sides of a pair
 * must build the key the same way. Setters that take _NeedSync and use it write locally first and
 * then forward the change to NetworkManager.dataManager; passing false keeps the write local.
 * Level, world, postcard and booster state is derived from the last unlocked level together with
 * InitScript.Instance.WorldData, which must exist before those methods run. Only some setters call
 * PlayerPrefs.Save; the others leave the write in memory until PlayerPrefs is next saved, which
 * Unity also does on quit.
 */
using UnityEngine;
using OBTETEC;
using System;

/// <summary>
/// All members are static, so every caller shares one PlayerPrefs store, and ResetAllData wipes all
/// of it.
/// </summary>
public static class GameData
{
    // Keys -------------------------------------------------------------------------------
    public const string c_StarsLevelData = "StarsLevel_";
	public const string c_CumulatedStars = "CumulatedStars";
    public const string c_LevelData = "Level_";
    public const string c_LastUnlockedLevel = "Level";
    public const string c_RateGame = "Rated";
    public const string c_QuickLevelDone = "QuickLevelDone";
    public const string c_Score = "Score";
    public const string c_BoostData = "Boost_";
    public const string c_UnlockedBoostData = "BoostUnlocked_";
    public const string c_TotalStars = "TotalStars";
    public const string c_RestLifeTimer = "RestLifeTimer";
    public const string c_LifeCount = "LifeCount";
    public const string c_DateOfExit = "DateOfExit";

    public const string c_OpenLevelType = "OpenLevelType";
    public const string c_OpenLevelTest = "OpenLevelTest";
    public const string c_OpenLevel = "OpenLevel";

    public const string c_NeedFunnelTracking = "NeedFunnelTracking1";


    public const string c_DifficultyValidity = "DifficultyValidity";
    public const string c_CurrentDifficulty = "CurrentDifficulty";

    public const string c_ExtraLivesAdsTimer = "ExtraLivesAdsTimer";
    public const string c_WatchedLiveAdsCount = "WatchedLiveAdsCount";
    public const string c_CoinAdsTimer = "CoinAdsTimer";
    public const string c_WatchedCoinAdsCount = "WatchedCoinAdsCount";
    public const string c_CTCRetryAdsSeed = "CTCRetryAdsSeed";

    public const string c_UserID = "UserID";

    public const string c_FirstLaunchTime = "FirstLaunchTime";
    public const string c_LaunchTime = "LaunchTime";
    public const string c_TotalPlayTime = "TotalPlayTime";
    
    public const string c_TotalLivesLostCount = "TotalLivesLost";

    public const string c_ChestXOpenned = "Chest{0}Openned";
    public const string c_MailBoxXOpenned = "MailBox{0}Openned";
    public const string c_PostCard = "PostCard";
    /// <summary>
    /// The {0} placeholder takes an index through string.Format, e.g. index 3 gives "NewPostcard3".
    /// </summary>
    public const string c_NewPostcard = "NewPostcard{0}";

    public const string c_CatSelectorTuto = "CatSelectorTutorial";
    public const string c_NewCat = "NewCat{0}";
    public const string c_PremiumCat = "PremiumCat";
    public const string c_UnlockAllPremiumCat = "UnlockAllPremiumCat";
    public const string c_GiftAvailable = "GiftAvailable";

    public const string c_TypeChallenge = "Challenge";
    public const string c_TypeLevels = "Levels";

    public const string c_MemoryLevelIndex = "memLvlIdx";
    public const string c_MemoryLevelDay = "memLvlDay";
    public const string c_MemoryLevelCompleted = "memLvlWon";
    public const string c_MemoryLevelTryCount = "memLvlTryNb";

    /// <summary>
    /// Quest keys join this prefix directly to the quest's persist id, so two quests with the same
    /// id share one entry.
    /// </summary>
    public const string c_QuestCompletedAtDay = "questWonAtDay::";
    public const string c_QuestRewardsClaimed = "questRewardsClaimed::";

    public const string c_ChallengeMaxLevel = "Challenge_max";
    public const string c_ChallengeCurrentLevel = "Challenge_level";
    public const string c_ChallengeHash = "Challenge_hash";

    public const string c_WelcomePackageStart = "WelcomePackageStart";
    public const string c_WelcomePackageBought = "WelcomePackageBought";

    public const string c_HalloweenPackageStart = "HalloweenPackageStart";
    public const string c_HalloweenPackageBought = "HalloweenPackageBought";

    public const string c_ChristmasPackageStart = "ChristmasPackageStart";
    public const string c_ChristmasPackageBought = "ChristmasPackageBought";

    public const string c_Facebook_InvitedFriends = "Facebook_InvitedFriends";
    public const string c_Facebook_Logged = "Facebook_Logged";
    public const string c_FacebookAutoLogin = "FacebookAutoLogin";
    public const string c_WasAlreadyConnected = "Facebook_WasAlreadyConnected";
    public const string c_WasAskedToConnect = "Facebook_WasAskedToConnect";

    public const string c_QuestWheel = "Wheel";
    public const string c_QuestChampion = "HardMode";
    public const string c_QuestMemory = "MemoryMode";

    public const string c_TimeOnInfiniteLivesAsPowerUp = "TimeOnInfiniteLivesAsPowerUp";
    public const string c_FTUEInfiniteLiveAsked = "c_FTUEInfiniteLiveAsked";

    public const string c_FTUECharmsMenuPlay = "FTUECharmsMenuPlay";
    public const string c_FTUECharmsIngame = "FTUECharmsIngame";
    public const string c_FTUECharmsDupes = "FTUECharmsDupes";
    public const string c_FTUECharmsCollection = "FTUECharmsCollection";


    /// <summary>
    /// Raised by SetSkin with the previous skin id first and the new one second; the previous id is
    /// -1 when no skin was stored before.
    /// </summary>
    public static event Action<int, int> OnSkinChange;

    // CAT ************************************************************
    public static void SetSkin(int skin, SkinType _Type = SkinType.Normal)
    {
        // Read before the write so the event receives the old value; the event fires even when the
        // same skin is set again, and the skin type is not passed to it.
        int previousSkin = GetSkin();
        PlayerPrefs.SetInt("Skin", skin);
        PlayerPrefs.SetInt("SkinType", (int)_Type);
        if (OnSkinChange != null)
        {
            OnSkinChange(previousSkin, skin);
        }
    }
    public static int GetSkin()
    {
        // -1 means no skin has been chosen yet.
        return PlayerPrefs.GetInt("Skin", -1);
    }
    public static SkinType GetSkinType()
    {
        return (SkinType)PlayerPrefs.GetInt("SkinType", (int)SkinType.Normal);
    }
    public static bool IsSelectedCat(int catId, SkinType _Type)
    {
        // A cat counts as selected only when both its id and its skin type match the stored pair.
        return (catId == GetSkin() && _Type == GetSkinType());
    }
    public static int GetPremiumCatCount()
    {
        return 3;
    }
    public static void UnlockPremiumCat(string _PremiumCat, bool _NeedSync = true)
    {
        // The key is the prefix plus the given string, while IsPremiumCatUnlocked appends the
        // PremiumCat enum member's name, so the string must equal that name for the unlock to be
        // found.
        string _CatKey = c_PremiumCat + _PremiumCat;
        PlayerPrefs.SetInt(_CatKey, 1);
        // Called after the flag is written so the rebuild already sees this cat as unlocked.
        PremiumCatManager.ReinitCats();

        if(_NeedSync)
            NetworkManager.dataManager.SetPremiumCatUnlocked(_CatKey);
    }
    public static bool IsPremiumCatUnlocked(PremiumCat _PremiumCat)
    {
        return PlayerPrefs.GetInt(c_PremiumCat + _PremiumCat, 0) != 0;
    }
    public static void SetNewCatAvailable(int _Index, bool _Available, SkinType _SkinType = SkinType.Normal)
    {
        // The key is the formatted index followed by the skin type's name, e.g. index 2 with
        // Normal gives "NewCat2Normal"; false stores 0 rather than deleting the key.
        PlayerPrefs.SetInt(string.Format(c_NewCat, _Index) + _SkinType, _Available ? 1 : 0);
    }
    public static bool IsANewCat(int _Index, SkinType _SkinType = SkinType.Normal)
    {
        // Only a stored 1 counts as new; an absent key reads as 0.
        return PlayerPrefs.GetInt(string.Format(c_NewCat, _Index) + _SkinType, 0) == 1;
    }
    public static bool NewCatAvailable()
    {
        // Checks one Normal-skin flag per chunk index, 0 to ChunkCount - 1, and returns at the
        // first one set; flags of other skin types are not looked at.
        for (int chunk = 0; chunk < InitScript.Instance.WorldData.ChunkCount; ++chunk)
        {
            if (PlayerPrefs.GetInt(string.Format(c_NewCat, chunk) + SkinType.Normal, 0) == 1)
            {
                return true;
            }

        }
        return false;
    }
    public static int NewCatsCount()
    {
        int _Count = 0;
        // Same scan as NewCatAvailable, but it counts every flagged index instead of stopping at
        // the first.
        for (int chunk = 0; chunk < InitScript.Instance.WorldData.ChunkCount; ++chunk)
        {
            if (PlayerPrefs.GetInt(string.Format(c_NewCat, chunk) + SkinType.Normal, 0) == 1)
            {
                _Count++;
            }

        }
        return _Count;
    }
    public static bool AlreadyRated()
    {
        return PlayerPrefs.GetInt(c_RateGame, 0) == 1;
    }
    public static void SetRated(bool _NeedSync = true)
    {
        PlayerPrefs.SetInt(c_RateGame, 1);
        PlayerPrefs.Save();

        if (_NeedSync)
            NetworkManager.dataManager.SetRate();
    }

    public static int GetLastUnlockedLevelClamped()
    {
        // Keeps the result between 1 and the total level count, e.g. a stored 250 with 200 levels
        // gives 200.
        return Mathf.Clamp(GetLastUnlockedLevelUnclamped(), 1, InitScript.Instance.WorldData.GetTotalLevelCount());
    }
    public static int GetLastUnlockedLevelUnclamped()
    {
        // Defaults to 1, so a player with nothing stored has level 1 unlocked.
        return PlayerPrefs.GetInt(c_LastUnlockedLevel, 1);
    }

    public static void SetLastUnlockedLevel(int _Level, bool _NeedSync = true)
    {
        // Progress is written only while the open level type is the normal level list; for any
        // other type the call does nothing and also skips the sync.
        if (GetOpenLevelType() != c_TypeLevels)
            return;

        PlayerPrefs.SetInt(c_LastUnlockedLevel, _Level);

        if (_NeedSync)
            NetworkManager.dataManager.SetPlayerLevel(_Level);
    }
    public static bool HasDoneLevel(int level)
    {
        // Scores default to -1, so any stored score, including 0, counts as done.
        return GetScore(level) != -1;
    }
    public static void SetOpenLevel(int _OpenLevel)
    {
        PlayerPrefs.SetInt(c_OpenLevel, _OpenLevel);
        PlayerPrefs.Save();
    }

    public static int GetOpenLevel()
    {
        return PlayerPrefs.GetInt(c_OpenLevel, 1);
    }

    public static void SetOpenLevelTest(int _OpenLevel)
    {
        PlayerPrefs.SetInt(c_OpenLevelTest, _OpenLevel);
        PlayerPrefs.Save();
    }

    public static int GetOpenLevelTest()
    {
        return PlayerPrefs.GetInt(c_OpenLevelTest, 0);
    }

    public static void SetOpenLevelType(string _LevelType)
    {
        PlayerPrefs.SetString(c_OpenLevelType, _LevelType);
        PlayerPrefs.Save();
    }

    public static string GetOpenLevelType()
    {
        // Defaults to c_TypeLevels, so until another type is stored the guarded progress setters
        // are allowed to write.
        return PlayerPrefs.GetString(c_OpenLevelType, c_TypeLevels);
    }

    public static int GetScore(int level)
    {
        return PlayerPrefs.GetInt(c_Score + level, -1);
    }
    public static int GetOpenLevelScore()
    {
        // Unlike GetScore this passes no default, so an unplayed open level reads as 0 rather than
        // -1.
        return PlayerPrefs.GetInt(c_Score + GetOpenLevel());
    }
    public static void SetScore(int level, int score)
    {
        if (GetOpenLevelType() != c_TypeLevels)
            return;

        PlayerPrefs.SetInt(c_Score + level, score);
    }

    public static int GetStars(int level)
    {
        // The level is zero-padded to three digits, e.g. level 7 reads "Level.007.StarsCount"; -1
        // means no stars recorded.
        return PlayerPrefs.GetInt(string.Format("Level.{0:000}.StarsCount", level), -1);
    }

    public static string GetCumulatedStars()
    {
        string _CumulatedStars = string.Empty;

        // Covers level 1 up to one below the last unlocked level, appending one digit per level.
        for (int i = 1; i < GetLastUnlockedLevelUnclamped(); ++i)
        {
            // Unrecorded (-1) and zero-star levels are written as 1, e.g. with last unlocked level
            // 4 and stars 3, -1 and 2 for levels 1 to 3 the result is "312".
            _CumulatedStars += Mathf.Max(1, GetStars(i));
        }

        return _CumulatedStars;
    }

    public static int GetTotalStars()
    {
        // This total is stored on its own through SetTotalStars and is not recomputed from the
        // per-level stars.
        return PlayerPrefs.GetInt(c_TotalStars, 0);
    }

    public static void SetStars(int _Level, int _StarCount)
    {
        // Same guard as SetLastUnlockedLevel: only the normal level type records stars.
        if (GetOpenLevelType() != c_TypeLevels)
            return;

        PlayerPrefs.SetInt(string.Format("Level.{0:000}.StarsCount", _Level), _StarCount);
    }

    public static void SetTotalStars(int _TotalStars)
    {
        PlayerPrefs.SetInt(c_TotalStars, _TotalStars);
    }

    public static int GetLastUnlockedPostcardIndex()
    {
        int unlocked = 0;
        // Counts up from world 0 until the first locked or out-of-range postcard, so the result is
        // the last of the consecutively unlocked indices, and -1 when world 0 is locked.
        while (IsPostcardUnlocked(unlocked) == true)
        {
            ++unlocked;
        }
        return unlocked - 1; // remove the locked postcard from the result
    }

    // world 0-indexed
    public static bool IsPostcardUnlocked(int world)
    {
        // Unlocked once the last unlocked level is beyond the world's first level (offset + 1),
        // e.g. with offset 20 the last unlocked level must be at least 22.
        return IsValidPostcard(world) &&
            GetLastUnlockedLevelUnclamped() > InitScript.Instance.WorldData.GetLevelOffset(world) + 1;
    }

    public static bool IsValidPostcard(int postcardId)
    {
        // The valid range is 0 to ChunkCount - 1; this check also ends the loop in
        // GetLastUnlockedPostcardIndex.
        return postcardId >= 0 && postcardId < InitScript.Instance.WorldData.ChunkCount;
    }

    public static bool IsANewPostcard(int _Index)
    {
        return PlayerPrefs.GetInt(string.Format(c_NewPostcard, _Index), 0) == 1;
    }

    public static bool NewPostcardAvailable()
    {
        // Scans one flag per chunk and returns at the first set; IsANewPostcard reads the same key
        // for a single index.
        for (int chunk = 0; chunk < InitScript.Instance.WorldData.ChunkCount; ++chunk)
        {
            if(PlayerPrefs.GetInt(string.Format(c_NewPostcard, chunk), 0) == 1)
            {
                return true;
            }

        }
        return false;
    }

    public static int GetWorldLevelStars(int world)
    {
        int worldLevelStars = 0;
        // world indexes Chunks directly, so an out-of-range world throws an
        // IndexOutOfRangeException.
        int levelCount = InitScript.Instance.WorldData.Chunks[world].LevelCount;
        int levelOffset = InitScript.Instance.WorldData.GetLevelOffset(world);
        // The world's levels are numbered offset + 1 through offset + LevelCount, 1-based.
        for (int i = 1; i < levelCount + 1; i++)
        {
            int level = levelOffset + i;
            // Clamping turns unplayed levels (-1) into 0 and caps each level at 3 stars.
            worldLevelStars += Mathf.Clamp(GameData.GetStars(level), 0, 3);
        }
        return worldLevelStars;
    }

    // world 0-indexed
    public static int GetWorldStars(int world)
    {
        // Integer division gives the average stars per level rounded down, e.g. 25 stars over 10
        // levels gives 2; Max(1, …) keeps an empty world from dividing by zero.
        return GetWorldLevelStars(world) / Mathf.Max(1, InitScript.Instance.WorldData.Chunks[world].LevelCount);
    }

    public static int GetWorldCount()
    {
        return InitScript.Instance.WorldData.Chunks.Length;
    }

    // world can be 1-indexed since it's unlocked once you play the first level
    public static int GetUnlockedWorldCount()
    {
        // The level before the last unlocked one is the last completed level.
        int lastCompletedLevel = GetLastUnlockedLevelClamped() - 1;
        int curChunk = InitScript.Instance.WorldData.GetChunkIndexForLevel(lastCompletedLevel);
        int goldLevelOfChunk = InitScript.Instance.WorldData.GetGoldLevelIndex(curChunk);

        // Reaching the chunk's gold level counts the player one chunk further, e.g. if chunk 2's
        // gold level index is 40, a last completed level of 39 returns 2 and 40 returns 3.
        if(lastCompletedLevel < goldLevelOfChunk)
        {
            return curChunk;
        }
        else
        {
            // the player reached one chunk further
            return curChunk + 1;
        }
    }
    public static bool IsWorldUnlocked(int chunkIndex)
    {
        // A world is unlocked when its index is below the unlocked count, so world 0 needs a count
        // of at least 1.
        return chunkIndex < GetUnlockedWorldCount();
    }

    public static bool IsBoosterUnlocked(BoostType booster)
    {
        bool ret = false;
        int lastUnlockedLevel = GetLastUnlockedLevelUnclamped();
        // Each booster unlocks once the last unlocked level exceeds its threshold, e.g. Mouse
        // needs level 3 unlocked and Swap needs level 26.
        switch (booster)
        {
            case BoostType.Swap:
                ret = lastUnlockedLevel > 25;
                break;
            case BoostType.Duster:
                ret = lastUnlockedLevel > 10;
                break;
            case BoostType.Laser:
                ret = lastUnlockedLevel > 7;
                break;
            case BoostType.Paw:
                ret = lastUnlockedLevel > 19;
                break;
            case BoostType.Scoop:
                ret = lastUnlockedLevel > 12;
                break;
            case BoostType.YarnBall:
                ret = lastUnlockedLevel > 4;
                break;
            case BoostType.Mouse:
                ret = lastUnlockedLevel > 2;
                break;
            case BoostType.Dynamite:
                ret = lastUnlockedLevel > 3;
                break;
            default:
                // Types not listed return false here without reading the availability flag.
                return false;
        }
		// A flag set through UnlockBooster unlocks the booster whatever the player's level.
		bool _UnlockedFromSyncAvailability = PlayerPrefs.GetInt(booster.ToString() + "Available", 0) != 0;
		return (ret || _UnlockedFromSyncAvailability);
    }

    public static void UnlockBooster(BoostType booster, bool _Unlocked, bool _NeedSync = true)
    {
        // The flag key is the booster name followed by "Available", the same key IsBoosterUnlocked
        // reads.
        PlayerPrefs.SetInt(booster.ToString() + "Available", _Unlocked ? 1 : 0);
    }

    public static void SetBoosterCount(BoostType _Type, int _Count, bool _NeedSync = true)
    {
        // The count key is the bare booster name, distinct from that booster's "Available" flag
        // key.
        PlayerPrefs.SetInt(_Type.ToString(), _Count);
        if(_NeedSync)
            NetworkManager.dataManager.SetBoosterData();
    }
    public static int GetBoosterCount(BoostType _Type)
    {
        return PlayerPrefs.GetInt(_Type.ToString(), 0);
    }

    public static DateTime GetLastTimeInfiniteLivesAsPowerUpWasGiven()
    {
        // Stored as text in ShopHelper.dateFormat and parsed with that exact format and the
        // current culture (null provider); a string in another format makes ParseExact throw.
        if (PlayerPrefs.HasKey(c_TimeOnInfiniteLivesAsPowerUp))
            return DateTime.ParseExact(PlayerPrefs.GetString(c_TimeOnInfiniteLivesAsPowerUp),ShopHelper.dateFormat,null);
        // MinValue stands for never given.
        return DateTime.MinValue;
    }
    public static void SetLastTimeInfiniteLivesAsPowerUpWasGiven(DateTime date)
    {
        PlayerPrefs.SetString(c_TimeOnInfiniteLivesAsPowerUp, date.ToString(ShopHelper.dateFormat));
    }
    // DIFFICULTY ************************************************************
    public static void SetDifficulty(int _CurrentPoints, bool _NeedSync = true)
    {
        PlayerPrefs.SetInt(c_CurrentDifficulty, _CurrentPoints);
        if (_NeedSync)
            NetworkManager.dataManager.SetDifficultyData();
    }
    public static int GetCurrentDifficulty(int defaultValue)
    {
        // The caller supplies the fallback used when no difficulty has been stored.
        return PlayerPrefs.GetInt(c_CurrentDifficulty, defaultValue);
    }

    // PLAYER INFO ********************************************************* 
    public static bool GameAlreadyLaunched()
    {
        // "Lauched" is the same key SetPlayerInfos writes, spelled identically in both places.
        return PlayerPrefs.GetInt("Lauched", 0) == 1;
    }

    // For the first launch , we need to force the player to have a start locations
    public static void SetPlayerInfos(int _Lifes, int _Coins, int _Music, int _Sound, string _FirstLaunchTime)
    {
        // Writes the first-launch values together with the launched flag, so GameAlreadyLaunched
        // turns true only along with these values; the Save at the end flushes them all.
        PlayerPrefs.SetInt(c_LifeCount, _Lifes);
        PlayerPrefs.SetInt("Coins", _Coins);
        PlayerPrefs.SetInt("Music", _Music);
        PlayerPrefs.SetInt("Sound", _Sound);
        PlayerPrefs.SetString(c_FirstLaunchTime, _FirstLaunchTime);
        PlayerPrefs.SetInt("Lauched", 1);
        PlayerPrefs.Save();
    }
    public static void SetQuickLevelToLoad(int _LevelToLoad)
    {
        PlayerPrefs.SetInt("QuickLevelLoad", _LevelToLoad);
    }
    public static bool HasDoneQuickLevel()
    {
        // True while a level to load is stored, i.e. until RemoveQuickLevelToLoad deletes the key;
        // in that state GetQuickLevelToLoad returns -1.
        return PlayerPrefs.HasKey("QuickLevelLoad");
    }
    public static int GetQuickLevelToLoad()
    {
        return PlayerPrefs.GetInt("QuickLevelLoad", -1);
    }
    public static void RemoveQuickLevelToLoad(bool _NeedSync = true)
    {
        // Deleting rather than zeroing the key is what makes HasDoneQuickLevel return false
        // afterwards.
        PlayerPrefs.DeleteKey("QuickLevelLoad");

        if (_NeedSync)
            NetworkManager.dataManager.SetQuickLevelDone();
    }

    public static void SetLives(int _Lives)
    {
        PlayerPrefs.SetInt(c_LifeCount, _Lives);
        PlayerPrefs.Save();
    }
    public static int GetLives()
    {
        // Defaults to InitScript's life cap, so a player with no stored count starts with full
        // lives.
        return PlayerPrefs.GetInt(c_LifeCount, InitScript.Instance.CapOfLife);
    }

    public static void SetTotalLivesLost(int _Count)
    {
        PlayerPrefs.SetInt(c_TotalLivesLostCount, _Count);
    }

    public static int GetTotalLivesLost()
    {
        // Reads 0 when nothing has been stored.
        return PlayerPrefs.GetInt(c_TotalLivesLostCount);
    }

    public static void SetCoins(int _Coins)
    {
        PlayerPrefs.SetInt("Coins", _Coins);
        PlayerPrefs.Save();
    }

    public static void UpdateCoins(int _Coins, int _Count, bool _Increase)
    {
        // The stored balance is _Coins as given while the currency manager receives only _Count;
        // neither is derived from the other, so the caller keeps them consistent.
        PlayerPrefs.SetInt("Coins", _Coins);
        PlayerPrefs.Save();

        if (_Increase)
            NetworkManager.currencyManager.IncBalance(_Count);
        else
            NetworkManager.currencyManager.DecBalance(_Count);
    }

    public static int GetCoins()
    {
        // A player with no stored coins starts with InitScript's FirstCoins.
        return PlayerPrefs.GetInt("Coins", InitScript.Instance.FirstCoins);
    }
    public static void SetLifeTimer(float _RestLifeTimer, int _LifeCount, string _DateOfExit, bool _NeedSync)
    {
        // The remaining timer, life count and exit date are written and saved together before the
        // sync, so all three describe the same moment.
        PlayerPrefs.SetFloat(c_RestLifeTimer, _RestLifeTimer);
        PlayerPrefs.SetInt(c_LifeCount, _LifeCount);
        PlayerPrefs.SetString(c_DateOfExit, _DateOfExit);
        PlayerPrefs.Save();

        if (_NeedSync)
            NetworkManager.dataManager.SetLifeData(false);
    }
    public static string GetDateOfExit()
    {
        // Empty when no exit has been recorded.
        return PlayerPrefs.GetString(c_DateOfExit, string.Empty);
    }
    public static float GetRestLifeTime()
    {
        return PlayerPrefs.GetFloat(c_RestLifeTimer, 0f);
    }

    public static void SetUserID(string _UserID)
    {
        PlayerPrefs.SetString(c_UserID, _UserID);
        PlayerPrefs.Save();
    }

    public static string GetUserID(string _DefaultValue)
    {
        return PlayerPrefs.GetString(c_UserID, _DefaultValue);
    }

	public static void SetMusicVolume(int _Volume)
	{
		PlayerPrefs.SetInt("Music", _Volume);
	}
	
	public static int GetMusicVolume()
	{
		// Music and sound default to 1; SetPlayerInfos also writes these keys on first launch.
		return PlayerPrefs.GetInt("Music", 1);
	}
	
	public static void SetSoundVolume(int _Volume)
	{
		PlayerPrefs.SetInt("Sound", _Volume);
	}
	
	public static int GetSoundVolume()
	{
		return PlayerPrefs.GetInt("Sound", 1);
	}

	public static void SetNotificationsActive(bool _Active)
	{
		PlayerPrefs.SetInt("Notifications", _Active ? 1 : 0);
	}

	public static bool IsNotificationsActive()
	{
		// Only a stored 1 means on; an absent key defaults to on, and any other value means off.
		return PlayerPrefs.GetInt("Notifications", 1) == 1 ? true : false;
	}

    public static void SetReceivedLifeCountTimer(string _CountDown)
    {
        PlayerPrefs.SetString("ReceivedLifeCountTimer", _CountDown);
    }

    public static string GetReceivedLifeCountTimer()
    {
        // The default is the tick count of DateTime.MinValue as text, so parsing it as ticks
        // yields the earliest possible time.
        return PlayerPrefs.GetString("ReceivedLifeCountTimer", DateTime.MinValue.Ticks.ToString());
    }

    public static void SetFirstWatchedAds(string _WatchedTime, RewardedAdsType _AdsType, bool _NeedSync = true)
    {
        string _PrefKey = string.Empty;

        // Only coin and life ads have timers; any other type returns without writing or syncing.
        switch (_AdsType)
        {
            case RewardedAdsType.GetCoins:
                _PrefKey = c_CoinAdsTimer;
                break;
            case RewardedAdsType.GetLife:
                _PrefKey = c_ExtraLivesAdsTimer;
                break;
            default:
                return;
        }

        PlayerPrefs.SetString(_PrefKey, _WatchedTime);

        if(_NeedSync)
            NetworkManager.dataManager.SetAdsTimer(_WatchedTime, _PrefKey);
    }

    public static string GetFirstWatchedAds(RewardedAdsType _AdsType)
    {
        string _PrefKey = string.Empty;
        // Same MinValue tick default as GetReceivedLifeCountTimer; other ad types get it without
        // any read.
        string _Default = DateTime.MinValue.Ticks.ToString();

        switch (_AdsType)
        {
            case RewardedAdsType.GetCoins:
                _PrefKey = c_CoinAdsTimer;
                break;
            case RewardedAdsType.GetLife:
                _PrefKey = c_ExtraLivesAdsTimer;
                break;
            default:
                return _Default;
        }

        return PlayerPrefs.GetString(_PrefKey, _Default);
    }

    public static void SetWatchedVideoToday(int _WatchedVideo, RewardedAdsType _AdsType, bool _NeedSync = true)
    {
        string _PrefKey = string.Empty;

        // Other ad types return without writing or syncing.
        switch (_AdsType)
        {
            case RewardedAdsType.GetCoins:
                _PrefKey = c_WatchedCoinAdsCount;
                break;
            case RewardedAdsType.GetLife:
                _PrefKey = c_WatchedLiveAdsCount;
                break;
            default:
                return;
        }

        PlayerPrefs.SetInt(_PrefKey, _WatchedVideo);

        if (_NeedSync)
            NetworkManager.dataManager.SetWatchedAdsCount(_WatchedVideo, _PrefKey);
    }

    public static int GetWatchedVideoToday(RewardedAdsType _AdsType)
    {
        string _PrefKey = string.Empty;
        // Other ad types read as zero videos watched.
        int _Default = 0;

        switch (_AdsType)
        {
            case RewardedAdsType.GetCoins:
                _PrefKey = c_WatchedCoinAdsCount;
                break;
            case RewardedAdsType.GetLife:
                _PrefKey = c_WatchedLiveAdsCount;
                break;
            default:
                return _Default;
        }

        return PlayerPrefs.GetInt(_PrefKey, _Default);
    }


    public static void SetLastWatchedVideoCtcSeed(int _CtcSeed)
    {
        PlayerPrefs.SetInt(c_CTCRetryAdsSeed, _CtcSeed);
    }

    public static int GetLastWatchedVideoCtcSeed()
    {
        // -1 when no seed has been stored.
        return PlayerPrefs.GetInt(c_CTCRetryAdsSeed, -1);
    }

    public static void SetFunnelDataHook()
    {
        PlayerPrefs.SetInt(c_NeedFunnelTracking, 1);
    }

    public static bool IsFunnelActive()
    {
        return PlayerPrefs.GetInt(c_NeedFunnelTracking, 0) == 1;
    }

    public static void SetEvent(string _Event)
    {
        // The event name is the key itself, in the same store as every other key here, so an event
        // named like one of them shares its value.
        PlayerPrefs.SetInt(_Event, 1);
    }

    public static bool IsEventAlreadyRegister(string _Event)
    {
        return PlayerPrefs.GetInt(_Event, 0) == 1;
    }

    // FACEBOOK ************************************************************
    public static bool IsFacebookLogged()
    {
        return PlayerPrefs.GetInt(c_Facebook_Logged, 0) == 1;
    }
    public static bool IsFacebookAutoLogin()
    {
        return PlayerPrefs.GetInt(c_FacebookAutoLogin, 0) == 1;
    }
    public static void SetFacebookAutoLogin(bool _Active)
    {
        PlayerPrefs.SetInt(c_FacebookAutoLogin, _Active ? 1 : 0);
    }

    public static void LogToFacebook(bool _Logged)
    {
        // Records the login state locally only.
        PlayerPrefs.SetInt(c_Facebook_Logged, _Logged ? 1 : 0);
    }

    public static bool HasInvitedFriendsToPlay()
    {
        return PlayerPrefs.GetInt(c_Facebook_InvitedFriends, 0) == 1;
    }

    public static void InvitedFriendsToPlay(bool success, bool _NeedSync = true)
    {
        // false is stored too, but the sync runs only on success and when _NeedSync is true.
        PlayerPrefs.SetInt(c_Facebook_InvitedFriends, success ? 1 : 0);

        if(success)
            if (_NeedSync)
                NetworkManager.dataManager.SetFriendsGiftReceived();
    }

    public static bool HasEstablishedFirstFBConnection()
    {
        return PlayerPrefs.GetInt(c_WasAlreadyConnected, 0) == 1;
    }
    public static void EstablishedFirstFBConnection(bool connect, bool _NeedSync = true)
    {
        // The sync runs whenever _NeedSync is true, whatever the connect value.
        PlayerPrefs.SetInt(c_WasAlreadyConnected, connect ? 1 : 0);

        if(_NeedSync)
            NetworkManager.dataManager.SetFBConnectionEstablished();
    }

    // TUTORIAL ************************************************************
    public static bool HasDoneTutorial(int _TutorialIndex)
    {
        // Tutorial flags append the index to "Tutorial" and world tutorial flags to "WorldTut", so
        // the two index ranges use separate keys.
        return PlayerPrefs.GetInt("Tutorial" + _TutorialIndex, 0) == 1;
    }
    public static void SetTutorialDone(int _TutorialIndex)
    {
        PlayerPrefs.SetInt("Tutorial" + _TutorialIndex, 1);
    }
    public static bool HasDoneWorldTut(int _TutorialIndex)
    {
        return PlayerPrefs.GetInt("WorldTut" + _TutorialIndex, 0) == 1;
    }
    public static void SetWorldTutDone(int _TutorialIndex)
    {
        PlayerPrefs.SetInt("WorldTut" + _TutorialIndex, 1);
    }
    public static bool HasDoneCatSelectorTutorial()
    {
        return PlayerPrefs.GetInt(c_CatSelectorTuto, 0) == 1;
    }
    public static void SetCatSelectorTutorialDone(bool _NeedSync = true)
    {
        PlayerPrefs.SetInt(c_CatSelectorTuto, 1);

        if (_NeedSync)
            NetworkManager.dataManager.SetCatSelectorTuto();
    }
    public static void SetFTUEInfiniteLife()
    {
        PlayerPrefs.SetInt(c_FTUEInfiniteLiveAsked, 1);
    }

    public static bool HasClaimFTUEInfiniteLife()
    {
        // Also true once the player is past level 2, even if the flag was never set.
        return PlayerPrefs.GetInt(c_FTUEInfiniteLiveAsked, 0) == 1 || GetLastUnlockedLevelUnclamped() > 2;
    }
    
    // NEWS ************************************************************
    public static void MarkNewAsSeen(int newsId)
    {
        PlayerPrefs.SetInt("News_" + newsId, 1);
    }
    public static bool WasNewSeen(int newsId)
    {
        // Only presence of the key is checked, so any stored value counts as seen.
        return PlayerPrefs.HasKey("News_" + newsId);
    }

    //CHALLENGE -------------------------------------

    public static void SetCurrentChallengeLevel(int challengeHash, int level, bool _NeedSync = true)
    {
        SetChallenge(challengeHash, level, c_ChallengeCurrentLevel, _NeedSync);
    }
    public static int GetCurrentChallengeLevel(int challengeHash)
    {
        return GetChallenge(challengeHash, c_ChallengeCurrentLevel);
    }
    public static void SetMaxChallengeLevel(int challengeHash, int level, bool _NeedSync = true)
    {
        SetChallenge(challengeHash, level, c_ChallengeMaxLevel, _NeedSync);
    }
    public static int GetMaxChallengeLevel(int challengeHash)
    {
        return GetChallenge(challengeHash, c_ChallengeMaxLevel);
    }
    private static void SetChallenge(int challengeHash, int level, string key, bool _NeedSync)
    {
        // The stored hash defaults to the incoming one, so the first write does not reset; a
        // different hash zeroes both current and max levels before switching, discarding the old
        // challenge's progress.
        if (PlayerPrefs.GetInt(c_ChallengeHash, challengeHash) != challengeHash)
        {
            PlayerPrefs.SetInt(c_ChallengeCurrentLevel, 0);
            PlayerPrefs.SetInt(c_ChallengeMaxLevel, 0);
        }
        PlayerPrefs.SetInt(c_ChallengeHash, challengeHash);
        // Written after the hash so the level belongs to the challenge just stored.
        PlayerPrefs.SetInt(key, level);

        if(_NeedSync)
            NetworkManager.dataManager.SetCTCData(key, challengeHash, level);
    }
    private static int GetChallenge(int challengeHash, string key)
    {
        // An absent hash defaults to the requested one, so a fresh store returns the key's value
        // (0 by default); a different stored hash always gives 0.
        int storedHash = PlayerPrefs.GetInt(c_ChallengeHash, challengeHash);
        if (challengeHash != storedHash)
        {
            return 0;
        }
        return PlayerPrefs.GetInt(key, 0);
    }

    //Time store for unlimited lives -------------------------------------
    public static void SetInfiniteLivesEndTime(DateTime endTime)
    {
        // Stored as a tick count string because PlayerPrefs has no long type;
        // GetInfiniteLivesEndTime reads it back.
        PlayerPrefs.SetString("InfiniteLives", endTime.Ticks.ToString());
    }

    public static DateTime GetInfiniteLivesEndTime()
    {
        long time;
        // A missing or unparsable value returns the current time, so the end time reads as already
        // reached.
        if (long.TryParse(PlayerPrefs.GetString("InfiniteLives", String.Empty), out time))
            return new DateTime(time);

        return System.DateTime.Now;
    }

    //Memory challenge -------------------------------------
    public static void SetCurrentMemoryDayAndLevel(DateTime day, int levelIndex)
    {
        Debug.Log("RESET MEMORY CHALLENGE");

        // Day ids step 366 per year from a fixed base year, so they keep increasing across years
        // even with leap years, e.g. day 365 of the base year is 365 and day 1 of the next year is
        // 367.
        int dayId = day.DayOfYear + (day.Year - 2017) * 366;
        PlayerPrefs.SetInt(c_MemoryLevelIndex, levelIndex);
        PlayerPrefs.SetInt(c_MemoryLevelDay, dayId);
        // A new day and level clear the completed flag and the try count.
        PlayerPrefs.SetInt(c_MemoryLevelCompleted, 0);
        PlayerPrefs.SetInt(c_MemoryLevelTryCount, 0);
    }
    private static bool DoesCurrentMemoryLevelDayMatch(DateTime day)
    {
        int dayId = day.DayOfYear + (day.Year - 2017) * 366;
        int storedDay = PlayerPrefs.GetInt(c_MemoryLevelDay, 0);
        // Any day up to the stored one matches and a later one does not; with nothing stored the
        // id is 0, so no day from the base year on matches.
        return dayId <= storedDay; //If the player passes midnigt before finishing the level, their progress should persist
    }
    public static int GetCurrentMemoryLevel(DateTime day)
    {
        // -1 when the stored day has passed or nothing is stored.
        if (!DoesCurrentMemoryLevelDayMatch(day))
            return -1;
        
        return PlayerPrefs.GetInt(c_MemoryLevelIndex, -1);
    }

    public static void SetCurrentMemoryLevelCompleted(DateTime day)
    {
        if (!DoesCurrentMemoryLevelDayMatch(day))
            return;

        PlayerPrefs.SetInt(c_MemoryLevelCompleted, 1);
    }
    public static bool WasCurrentMemoryLevelCompleted(DateTime day)
    {
        if (!DoesCurrentMemoryLevelDayMatch(day))
            return false;

        return PlayerPrefs.GetInt(c_MemoryLevelCompleted, 0) == 1;
    }

    public static int IncrementCurrentMemoryLevelTryCount(DateTime day)
    {
        if (!DoesCurrentMemoryLevelDayMatch(day))
            return -1;

        // Returns the count before incrementing, so the first call of the day returns 0; when the
        // day no longer matches it returns -1 without writing.
        int count = PlayerPrefs.GetInt(c_MemoryLevelTryCount, 0);
        PlayerPrefs.SetInt(c_MemoryLevelTryCount, count + 1);
        return count;
    }
    public static int GetCurrentMemoryLevelTryCount_AssumeDayMatches()
    {
        // Skips the day check, so after the day has passed it still returns the old count until
        // SetCurrentMemoryDayAndLevel resets it.
        return PlayerPrefs.GetInt(c_MemoryLevelTryCount, 0);
    }
    //Quest -------------------------------------
    public static void SetQuestCompletedAt(string _QuestID, DateTime _Time, bool _NeedSync = true)
    {
        // The completion time is stored as a tick count string; the synced key carries the same
        // prefix and id.
        PlayerPrefs.SetString(c_QuestCompletedAtDay + _QuestID, _Time.Ticks.ToString());

        if (_NeedSync)
            NetworkManager.dataManager.SetQuestComplete(c_QuestCompletedAtDay + _QuestID, _Time.Ticks.ToString());
    }
    public static DateTime GetQuestLastTimeCompleted(IQuest q)
    {
        // An absent entry parses "0" into DateTime's earliest value; a non-numeric stored string
        // makes long.Parse throw.
        return new DateTime(long.Parse(PlayerPrefs.GetString(c_QuestCompletedAtDay + q.GetPersistId(), "0")));
    }

    public static void SetQuestRewardClaimed(string _QuestID, bool _Value)
    {
        PlayerPrefs.SetInt(c_QuestRewardsClaimed + _QuestID, _Value ? 1 : 0);
    }
    public static bool GetQuestRewardClaimed(IQuest q)
    {
        // An absent entry reads as claimed (default 1), so only an explicit false marks a reward
        // as unclaimed.
        return PlayerPrefs.GetInt(c_QuestRewardsClaimed + q.GetPersistId(), 1) == 1;
    }

    //Welcome package -------------------------------------
    public static bool SetWelcomePackageStartedIfItHasnt()
    {
        // Records the start only on the first call and returns true only then; later calls leave
        // the start time untouched.
        if (!PlayerPrefs.HasKey(c_WelcomePackageStart))
        {
            PlayerPrefs.SetString(c_WelcomePackageStart, DateTime.Now.Ticks.ToString());
            return true;
        }
        return false;
    }
    public static TimeSpan GetWelcomePackageRemainingTime()
    {
        if (!PlayerPrefs.HasKey(c_WelcomePackageStart))
            return TimeSpan.Zero;

        DateTime startTime = new DateTime(long.Parse(PlayerPrefs.GetString(c_WelcomePackageStart)));
        TimeSpan diff = DateTime.Now - startTime;
        // The offer lasts three days from the stored start, e.g. started 1 day 6 hours ago leaves
        // 1 day 18 hours; the value turns negative once expired, and is zero if never started.
        TimeSpan remaining = TimeSpan.FromDays(3) - diff;
        return remaining;
    }
    public static bool WelcomePackageAvailable()
    {
        // Requires strictly positive time left, so an expired or never-started package is not
        // available.
        return GetWelcomePackageRemainingTime() > TimeSpan.Zero;
    }
    public static void SetWelcomePackageBought(bool _NeedSync = true)
    {
        PlayerPrefs.SetInt(c_WelcomePackageBought, 1);

        if (_NeedSync)
            NetworkManager.dataManager.SetWelcomePackageBought();
    }
    public static bool WasWelcomePackageBought()
    {
        return PlayerPrefs.GetInt(c_WelcomePackageBought, 0) == 1;
    }
    // Halloween package ------------------------------------

    public static bool SetHalloweenPackageStartedIfItHasnt()
    {
        // Stores a flag, not a time, only once and only after a fixed calendar date; returns true
        // only on that first write.
        if (!PlayerPrefs.HasKey(c_HalloweenPackageStart) && DateTime.Now > new DateTime(2017, 10, 24))
        {
            PlayerPrefs.SetInt(c_HalloweenPackageStart, 1);
            return true;
        }
        return false;
    }

    public static TimeSpan GetHalloweenPackageRemainingTime()
    {
        DateTime endTime = new DateTime(2017, 10, 31);
        // Counts down to a fixed end date and turns negative after it.
        TimeSpan remaining = endTime - DateTime.Now;
        return remaining;
    }

    public static void SetHalloweenPackageBought(bool _NeedSync = true)
    {
        PlayerPrefs.SetInt(c_HalloweenPackageBought, 1);

        if (_NeedSync)
            NetworkManager.dataManager.SetHalloweenPackageBought();
    }
    public static bool WasHalloweenPackageBought()
    {
        return PlayerPrefs.GetInt(c_HalloweenPackageBought, 0) == 1;
    }
    public static bool HalloweenPackageAvailable()
    { 
        // Both bounds are inclusive and compare against local time; the dates carry no time of
        // day, so each bound is midnight at the start of its day.
        return DateTime.Now >= new DateTime(2017, 10, 24) && DateTime.Now <= new DateTime(2017, 10, 31);//until 31 october;
    }
    // Christmas package ------------------------------------

    public static bool SetChristmasPackageStartedIfItHasnt()
    {
        if (!PlayerPrefs.HasKey(c_ChristmasPackageStart) && DateTime.Now > new DateTime(2017, 10, 24))
        {
            // Stores a flag, not a time, only once; returns true only on that first write.
            PlayerPrefs.SetInt(c_ChristmasPackageStart, 1);
            return true;
        }
        return false;
    }
    public static TimeSpan GetChristmasPackageRemainingTime()
    {
        DateTime endTime = new DateTime(2017, 12, 29);
        // Counts down to a fixed end date and turns negative after it.
        TimeSpan remaining = endTime - DateTime.Now;
        return remaining;
    }
    public static void SetChristmasPackageBought(bool _NeedSync = true)
    {
        PlayerPrefs.SetInt(c_ChristmasPackageBought, 1);

        if (_NeedSync)
            NetworkManager.dataManager.SetChristmasPackageBought();

    }
    public static bool WasChristmasPackageBought()
    {
        return PlayerPrefs.GetInt(c_ChristmasPackageBought, 0) == 1;
    }
    public static bool ChristmasPackageAvailable()
    {
        // Needs more than 25 levels unlocked and local time not after a fixed end date; no start
        // date is checked here.
        return GetLastUnlockedLevelUnclamped() > 25 && DateTime.Now <= new DateTime(2017, 12, 29);
    }

    // FIRST OPEN_--------------------------- -------------------------

    public static void SetFirstConnexion(bool _NeedSync = true)
    {
        PlayerPrefs.SetInt("firstConnexion", 1);
    }
    public static bool IsFirstConnexion()
    {
        // Stays true until the key exists, whatever value it holds.
        return !PlayerPrefs.HasKey("firstConnexion");
    }

    //--------------- Funnel Tracking
    public static int GetFunnel(string name, int customID = -1)
    {
        // A non-negative id is appended after an underscore, e.g. name "tuto" with id 2 reads
        // "tuto_2"; a negative id uses the bare name, and an unset entry reads -1.
        if (customID >= 0)
            return PlayerPrefs.GetInt(name + "_" + customID, -1);
        else
            return PlayerPrefs.GetInt(name, -1);
    }

    public static void SetFunnel(string name, int status, int customID)
    {
        // Uses the same key rule as GetFunnel, so getter and setter must be given the same
        // customID to meet.
        if (customID >= 0)
            PlayerPrefs.SetInt(name + "_" + customID, status);
        else
            PlayerPrefs.SetInt(name, status);
    }

    //--------------- Player Login
    public static bool HasSentFBInfo()
    {
        // Only presence of the key is checked.
        return PlayerPrefs.HasKey("fbHandshakeDone");
    }

    public static void SetSentFBInfo()
    {
        PlayerPrefs.SetInt("fbHandshakeDone", 1);
    }

    public static bool HasMadeUniquePurchase(string purchaseID)
    {
        return PlayerPrefs.GetInt(purchaseID,0) == 1;
    }

    public static void PerformUniquePurchase(string purchaseID, bool _NeedSync = true)
    {
        // Only the first call writes and syncs; repeated calls do nothing, even with _NeedSync
        // true.
        if (!PlayerPrefs.HasKey(purchaseID))
        {
            PlayerPrefs.SetInt(purchaseID, 1);

            if(_NeedSync)
                NetworkManager.dataManager.SetUniquePurchase(purchaseID);
        }
    }

    //--------------- Charms FTUE
    public static bool HasDoneMenuPlayCharmsFTUE()
    {
        return PlayerPrefs.GetInt(c_FTUECharmsMenuPlay, 0) == 1;
    }

    public static void SetHasDoneMenuPlayCharmsFTUE()
    {
        PlayerPrefs.SetInt(c_FTUECharmsMenuPlay, 1);
    }
    public static bool HasDoneIngameCharmsFTUE()
    {
        return PlayerPrefs.GetInt(c_FTUECharmsIngame, 0) == 1;
    }

    public static void SetHasDoneIngameCharmsFTUE()
    {
        PlayerPrefs.SetInt(c_FTUECharmsIngame, 1);
    }
    public static bool HasDoneDupesCharmsFTUE()
    {
        return PlayerPrefs.GetInt(c_FTUECharmsDupes, 0) == 1;
    }

    public static void SetHasDoneDupesCharmsFTUE()
    {
        PlayerPrefs.SetInt(c_FTUECharmsDupes, 1);
    }
    public static bool HasDoneCollectionCharmsFTUE()
    {
        return PlayerPrefs.GetInt(c_FTUECharmsCollection, 0) == 1;
    }

    public static void SetHasDoneCollectionCharmsFTUE()
    {
        PlayerPrefs.SetInt(c_FTUECharmsCollection, 1);
    }

    // RESET ------------------------------------
    public static void ResetAllData()
    {
        // Deletes every PlayerPrefs key, including inline literals and keys built by callers, such
        // as event and purchase names.
        PlayerPrefs.DeleteAll();
    }
}
