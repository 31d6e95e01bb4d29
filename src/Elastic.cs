/*
 * Sends gameplay analytics as JSON events through an AnalyticsBase instance, posting each one with
 * a coroutine on this singleton. Most events are built and posted in a single call, but a level
 * result is gathered across calls. OnLevelStart opens a LevelComplete record, the Set and On
 * methods fill it in during play, and OnWin or OnGiveUp turns it into ratios of remaining
 * objectives. It is then posted with boosters and objectives attached as child records. Funnel and
 * Facebook events check state stored in GameData, so repeated calls are filtered.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Elastic : MonoBehaviourSingleton<Elastic>
{
    public enum Feature
    {
	    memory,
        skin,
        catTree
    }
    private LevelComplete m_currentLevelData = null;
    /// <summary>
    /// Created in Awake. Every event in this class is built and posted through it.
    /// </summary>
    public AnalyticsBase Base;

    #region Members
    
    [SerializeField]
    private bool debug = false;
    
    #endregion

    /// <summary>
    /// Collects one level attempt between OnLevelStart and the final post. Flags such as alreadyWon
    /// and connectedToFacebook are stored as 0 or 1 ints.
    /// </summary>
    private class LevelComplete
    {
        public string date;
        public int levelId;
        public int difficulty;
        public Dictionary<BoostType, int> boostersUsed;
        public int movesLeft;
        public int extraMoves;
        public Dictionary<string, float> objectivesLeft;
        public int stars;
        public int score;
        public int alreadyWon;
        public string type;
        public int connectedToFacebook;
        public int challengeLevelId;
        public int challengeHash;
        public int challengeLength;

        public LevelComplete()
        {
            boostersUsed = new Dictionary<BoostType, int>();
            objectivesLeft = new Dictionary<string, float>();
        }
        /// <summary>
        /// Builds a level_complete event around an empty JSON object and then fills that object.
        /// Each booster count and each remaining objective ratio is attached as its own child event
        /// keyed by level_complete_id, and the outer event's text is returned.
        /// </summary>
        public string ToJson()
        {
            JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
            JSONObject levelCompleteJson = MonoBehaviourSingleton<Elastic>.Instance.Base.CreateEvent(c_levelCompletePath, json);
            json.AddField("date", this.date);
            json.AddField("version", VersionManager.GetOnlyVersionNumber());
            json.AddField("levelId", this.levelId);
            json.AddField("difficulty", this.difficulty);
            json.AddField("movesLeft", this.movesLeft);
            json.AddField("extraMoves", this.extraMoves);
            json.AddField("stars", this.stars);
            json.AddField("score", this.score);
            json.AddField("alreadyWon", this.alreadyWon);
            json.AddField("type", this.type);
            json.AddField("connectedToFacebook", this.connectedToFacebook);
            json.AddField("challengeLevelId", this.challengeLevelId);
            json.AddField("challengeHash", this.challengeHash);
            json.AddField("challengeLength", this.challengeLength);
            foreach (var boosterUsed in boostersUsed)
            {
                JSONObject boostJson = new JSONObject(JSONObject.Type.OBJECT);
                boostJson.AddField("name", boosterUsed.Key.ToString());
                boostJson.AddField("count", boosterUsed.Value);
                MonoBehaviourSingleton<Elastic>.Instance.Base.AddChild(c_boosterUsedPath, levelCompleteJson, boostJson, "level_complete_id");
            }
            foreach (var objectiveLeft in objectivesLeft)
            {
                JSONObject objectiveJson = new JSONObject(JSONObject.Type.OBJECT);
                objectiveJson.AddField("name", objectiveLeft.Key);
                objectiveJson.AddField("ratio", objectiveLeft.Value);
                MonoBehaviourSingleton<Elastic>.Instance.Base.AddChild(c_objectiveLeftPath, levelCompleteJson, objectiveJson, "level_complete_id");
            }
            return levelCompleteJson.ToString();
        }
    }

    /// <summary>
    /// Objective counts at level start, used as the denominators for the ratios computed at level
    /// end.
    /// </summary>
    private Dictionary<string, int> m_startObjectives = new Dictionary<string,int>();   
    #region Path
    private const string c_levelCompletePath = "level_complete";
    private const string c_boosterUsedPath = "used_booster";
    private const string c_objectiveLeftPath = "objective_left";
    #endregion

    public void OnLevelStart(int levelId, int difficulty, Dictionary<string, int> objectives, string openLevelType)
    {
        // Keeps the caller's dictionary itself rather than a copy. Any change the caller makes to
        // it before the level ends changes the computed ratios.
        m_startObjectives = objectives;
        // Creates a fresh record for each level, so fields from the previous attempt, such as
        // challenge data or alreadyWon, go back to their defaults.
        m_currentLevelData = new LevelComplete();
        m_currentLevelData.connectedToFacebook = GameData.IsFacebookLogged() ? 1 : 0;
        m_currentLevelData.levelId = levelId;
        m_currentLevelData.difficulty = difficulty;
        m_currentLevelData.extraMoves = 0;
        m_currentLevelData.type = openLevelType;
        m_currentLevelData.boostersUsed.Clear();
        m_currentLevelData.movesLeft = 0;
    }

    public void SetNormal(bool alreadyWon)
    {
        m_currentLevelData.alreadyWon = alreadyWon ? 1 : 0;
    }

    public void SetChallenge(bool alreadyWon, int id, int hash, int length)
    {
        m_currentLevelData.alreadyWon = alreadyWon ? 1 : 0;
        m_currentLevelData.challengeLevelId = id;
        m_currentLevelData.challengeHash = hash;
        m_currentLevelData.challengeLength = length;
    }

    /// <summary>
    /// Counts each booster type separately; two uses of one type and one of another give counts 2
    /// and 1.
    /// </summary>
    public void OnBoosterUsed(BoostType key)
    {
        AddToCount(ref m_currentLevelData.boostersUsed, key);
    }

    public void OnExtraMoveBought()
    {
        m_currentLevelData.extraMoves++;
    }
    public void SetMovesLeft(int value)
    {
        m_currentLevelData.movesLeft = value;
    }

    public void OnWin(Dictionary<string, int> objectivesLeft, int score, int stars)
    {
        OnLevelComplete(objectivesLeft, score, stars);
    }

    /// <summary>
    /// A give-up goes through the same path as a win, with score and stars of zero.
    /// </summary>
    public void OnGiveUp(Dictionary<string, int> objectivesLeft)
    {
        OnLevelComplete(objectivesLeft, 0, 0);
    }

    private void OnLevelComplete(Dictionary<string, int> objectivesLeft, int score, int stars)
    {
        // In the editor, nothing is recorded or posted unless Base allows sending from the editor.
        if (Application.isEditor && !Base.SendInEditor)
            return;

        m_currentLevelData.date = GetDate();
        m_currentLevelData.objectivesLeft.Clear();

        foreach (var objectiveLeft in objectivesLeft)
        {
            if (m_startObjectives.ContainsKey(objectiveLeft.Key))
            {
                // Ratio of remaining to starting count: 5 left of 20 gives 0.25. A fully completed
                // objective gives 0 and is not recorded.
                float ratio = ((float)objectiveLeft.Value) / ((float)m_startObjectives[objectiveLeft.Key]);
                if (ratio > 0)
                    m_currentLevelData.objectivesLeft.Add(objectiveLeft.Key, ratio);
            }
            else
            {
                // An objective missing at start aborts the whole report, so nothing is posted for
                // this level. Ratios already added stay in the record until the next report clears
                // them.
                Debug.LogError("Discrepancy detected in objectives between level start and level end.");
                return;
            }
        }

        m_currentLevelData.score = score;
        m_currentLevelData.stars = stars;

        string json = m_currentLevelData.ToJson();

        // Posted to the root path. The record stays in m_currentLevelData until the next
        // OnLevelStart replaces it.
        StartCoroutine(Base.Post(json, "/"));
    }

    /// <summary>
    /// Increments the count for the key, starting at 1 for a key not yet present.
    /// </summary>
    private void AddToCount<T>(ref Dictionary<T, int> dict, T key)
    {
        int val = 0;
        if (dict.TryGetValue(key, out val))
        {
            dict[key] = val + 1;
        }
        else
        {
            dict[key] = 1;
        }
    }

    #region Items
    private const string c_addedItem = "added_item";

    public void OnBoosterAdded(BoostType boostType, ItemSource source, int amount = 1)
    {
        // The item name is booster, an underscore and the BoostType member name, so each booster
        // type is reported as its own item.
        OnItemAdded(Item.booster.ToString() + "_" + boostType.ToString(), source.ToString(), amount);
    }
    public void OnItemAdded(Item item, ItemSource source, int amount = 1)
    {
        OnItemAdded(item.ToString(), source.ToString(), amount);
    }

    private void OnItemAdded(string name, string source, int amount)
    {
        JSONObject data = new JSONObject(JSONObject.Type.OBJECT);
        JSONObject json = Base.CreateEvent(c_addedItem, data);
        data.AddField("name", name);
        data.AddField("source", source);
        data.AddField("amount", amount);
        // Every item event also carries the last unlocked level from GameData.
        data.AddField("levelId", GameData.GetLastUnlockedLevelClamped());
        StartCoroutine(Base.Post(json.ToString(), "/"));
    }
    #endregion

    #region Skin
    private const string c_skinPath = "skin";

    public void OnSkinSelected(int skinId)
    {
        JSONObject data = new JSONObject(JSONObject.Type.OBJECT);
        JSONObject json = Base.CreateEvent(c_skinPath, data);
        data.AddField("skinId", skinId);
        StartCoroutine(Base.Post(json.ToString(), "/"));
    }
    #endregion

    #region Ads

    private const string c_adsPath = "ads";

    public void OnVideoAdCard(RewardedAdsType source, VideoAdCard.CardSpawner spawner, int customId)
    {
        // Joins the ad type and spawner names with underscores and appends the custom id only when
        // it is zero or more. An id of 3 adds _3, while -1 adds nothing.
        string adSource = source.ToString() + "_" + spawner.ToString() + (customId < 0 ? string.Empty : "_" + customId);
        OnAdWatched(adSource);
    }

    public void OnAdWatched(string source)
    {
        JSONObject data = new JSONObject(JSONObject.Type.OBJECT);
        JSONObject json = Base.CreateEvent(c_adsPath, data);
        data.AddField("source", source);
        StartCoroutine(Base.Post(json.ToString(), "/"));
    }
    #endregion

    #region Memory
    private const string c_funnelPath = "funnel";

    public void OnFeatureStatusChanged(Feature feature, int status, int customID = -1)
    {
        // Only a status higher than the one stored for this feature and id is posted, so each
        // funnel only moves forward and repeated or lower statuses are ignored. The new status is
        // stored right after the post is started.
        if (GameData.GetFunnel(feature.ToString(), customID) < status)
        {
            JSONObject data = new JSONObject(JSONObject.Type.OBJECT);
            JSONObject json = Base.CreateEvent(c_funnelPath, data);
            data.AddField("name", feature.ToString());
            data.AddField("status", status);
            // A negative id, the default, leaves customID out of the event.
            if(customID >= 0)
                data.AddField("customID", customID);
            StartCoroutine(Base.Post(json.ToString(), "/"));
            GameData.SetFunnel(feature.ToString(), status, customID);
        }
    }
    #endregion

    #region Facebook
    private const string c_userInfoFacebook = "user_info_facebook";
    public void OnFBConnection(FacebookData.User user)
    {
        // A stored flag limits this to one report. The flag is set only through the callback
        // handed to Post, not when the post is started.
        if (GameData.HasSentFBInfo() == false)
        {
            JSONObject data = new JSONObject();
            JSONObject jo = Base.CreateEvent(c_userInfoFacebook, data);
            data.AddField("firstName", user.firstName);
            data.AddField("lastName", user.lastName);
            data.AddField("age", user.ageRange);
            data.AddField("gender", user.gender);
            var callback = new Action(()=> { GameData.SetSentFBInfo(); });
            StartCoroutine(Base.Post(jo.ToString(), "/", callback));
        }

    }

    #endregion

    private const string dateFormat = "yyyy-MM-dd HH:mm:ss";
    private string GetDate()
    {
        // Local device time in 24-hour form, with no time zone in the text.
        return DateTime.Now.ToString(dateFormat);
    }

    private void Awake()
    {
        // Gives the Set and On methods a record to write to even before the first OnLevelStart.
        // Base is created here with the serialized debug flag.
        m_currentLevelData = new LevelComplete();
        Base = new AnalyticsBase(this);
        Base.DebugFlag = debug;
    }
}
