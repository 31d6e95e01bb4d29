/*
 * Tracks every quest created through MakeQuest, gives each one a menu item and folds their states
 * into one NotifStatus. Quest holds a list of conditions and re-checks all of them whenever one
 * reports an update. It keeps the last result so its change events fire only on a flip, while its
 * update event fires every time. Each quest's change, complete and start-click events feed back
 * into UpdateNotifStatus. The static events relay quest changes to listeners that hold no quest
 * reference. A daily coroutine renews every quest once the clock passes midnight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace OBTETEC
{
    public class QuestManager : MonoBehaviour
    {
        public enum ENotifStatus
        {
            None,
            Available,
            Unclaimed
        }
        public static event Action<IQuest, bool> OnQuestConditionsStatusChange;
        public static event Action<IQuest> OnQuestComplete;
        public static event Action OnNotifBulletUpdate;
        [Header("Scene refs")]
        [SerializeField] Transform QuestItemParent;
        [Header("Asset refs")]
        [SerializeField] GameObject QuestItemPrefab;
        [SerializeField] public Sprite QuestIconWheel;
        [SerializeField] public Sprite QuestIcon3Star;
        public static QuestManager Instance = null;


        public ENotifStatus NotifStatus;
        List<Quest> Quests;

        private void OnEnable()
        {
            // Instance is set here and cleared in OnDisable, so it is null while this component is
            // disabled.
            Instance = this;
            StartCoroutine(UpdateEveryDayCoroutine());
        }
        private void OnDisable()
        {
            Instance = null;
        }

        private void Awake()
        {
            // Awake runs before OnEnable, so the list exists before the coroutine or MakeQuest can
            // touch it.
            Quests = new List<Quest>();
        }

        private IEnumerator UpdateEveryDayCoroutine()
        {
            while (true)
            {
                DateTime today = DateTime.Today;
                DateTime tomorrow = today.AddDays(1);
                // Example: at 23:00:00 this gives 3600 - 10 = 3590 seconds. Waiting 10 seconds
                // short lets the poll below catch the exact rollover. Inside the last 10 seconds
                // the value is negative, and the wait ends at once. Real time is used, so
                // timeScale does not stretch the wait.
                double secondsToMidnight = (tomorrow - DateTime.Now).TotalSeconds - 10.0;
                yield return new WaitForSecondsRealtime((float) secondsToMidnight);
                // Comparing the full time works however long the app was suspended past midnight.
                while (DateTime.Now < tomorrow)
                    yield return null;
                foreach (Quest quest in Quests)
                    quest.Renew();
            }
        }

        public IQuest MakeQuest(string persistId, string title, Sprite icon, params RewardStack[] rewards)
        {
            Quest quest = new Quest(persistId, title, rewards);
            // The prefab and parent come from the MenuQuests menu, not from the serialized fields
            // on this component.
            var questItem = GameObject.Instantiate(MenuManager.Instance.GetMenu<MenuQuests>().QuestItemPrefab, MenuManager.Instance.GetMenu<MenuQuests>().QuestsContainer);
            // The scale is reset to one after parenting the item under the container.
            questItem.transform.localScale = Vector3.one;
            questItem.GetComponent<QuestMenuItem>().SetQuest(quest, quest.DoStartAction, icon);
            Quests.Add(quest);
            // The bool carried by the status change is dropped, because UpdateNotifStatus re-reads
            // every quest itself.
            quest.OnConditionsStatusChange += (x => UpdateNotifStatus());
            quest.OnComplete += UpdateNotifStatus;
            quest.OnClickStart += UpdateNotifStatus;
            UpdateNotifStatus();
            return quest;
        }

        public void UpdateNotifStatus()
        {
            // The result is rebuilt from scratch each call. Any unclaimed quest gives Unclaimed,
            // whatever its position in the list. Otherwise, any met and claimed quest gives
            // Available, and no such quest gives None. Example: quests [met and claimed,
            // unclaimed] give Available, then Unclaimed.
            NotifStatus = ENotifStatus.None;
            foreach (Quest quest in Quests)
            {
                bool allConditionsMet = quest.AreAllConditionsMet();
                bool allMetAndClaimed = allConditionsMet && quest.RewardsClaimed;
                bool rewardNotClaimed = !quest.RewardsClaimed;
                if (rewardNotClaimed) { // First priority
                    NotifStatus = ENotifStatus.Unclaimed;
                } else if (NotifStatus != ENotifStatus.Unclaimed) { // We no longer set to Available if already Unclaimed
                    if (allMetAndClaimed) { // Second priority
                        NotifStatus = ENotifStatus.Available;
                    }
                }
            }
        }

        class Quest : IQuest
        {
            public string PersistId { get; private set; }
            public System.DateTime StartTime { get; private set; }
            List<ICondition> Conditions;
            string _title;
            public string Title
            {
                get { return _title; }
                set
                {
                    _title = value;
                    if (OnTextChange != null)
                        OnTextChange();
                }
            }
            string _desc;
            public string Description
            {
                get { return _desc; }
                set
                {
                    _desc = value;
                    if (OnTextChange != null)
                        OnTextChange();
                }
            }
            RewardStack[] Rewards;
            public bool RewardsClaimed { get; private set; }

            public event Action<bool> OnConditionsStatusChange;
            public event Action<bool> OnConditionsStatusUpdate;
            bool lastCachedStatus;

            public event Action OnTextChange;
            public event Action OnComplete;
            public event Action OnRewardsClaimed;
            public event Action OnRenew;
            public event Action OnClickStart;

            public Quest(string persistId, string title, RewardStack[] rewards)
            {
                // Title is set through its setter, but no OnTextChange handler can be attached
                // yet, so nothing fires.
                Title = title;
                Conditions = new List<ICondition>(5);
                Rewards = rewards;
                // Starting from false means the first AddCondition reports a change if the quest
                // is already met.
                lastCachedStatus = false;
                PersistId = persistId;
                StartTime = DateTime.Now;
                OnConditionsStatusChange = null;
                OnConditionsStatusUpdate = null;
                OnComplete = null;
                // The claimed flag is loaded from GameData, so it survives restarts.
                RewardsClaimed = GameData.GetQuestRewardClaimed(this);
            }

            public void AddCondition(ICondition cond)
            {
                Conditions.Add(cond);
                // The status argument from the condition is ignored, because HandleOnStatusUpdate
                // re-evaluates every condition anyway.
                cond.OnStatusUpdate += (x => HandleOnStatusUpdate());
                // Calling this at once publishes the quest's status as soon as the condition is
                // added.
                HandleOnStatusUpdate();
            }

            public bool AreAllConditionsMet()
            {
                // TrueForAll is true on an empty list, so a quest with no conditions counts as
                // met.
                return Conditions.TrueForAll(cond => cond.GetStatus());
            }

            public string GetReasonForFirstUnmetCondition()
            {
                ICondition unmet = Conditions.Find(c => !c.GetStatus());
                // An empty string means no condition is unmet, which includes a quest with no
                // conditions at all.
                return unmet == null ? string.Empty : unmet.GetReason();
            }

            public void Begin()
            {
                StartTime = System.DateTime.Now;
                if (OnNotifBulletUpdate != null)
                    OnNotifBulletUpdate();
            }

            public void End()
            {
                // Completion is stored under the StartTime of the run being ended.
                GameData.SetQuestCompletedAt(PersistId, StartTime, true);
                // A quest with no rewards keeps its current claimed flag, so it never shows as
                // Unclaimed.
                if (Rewards.Length != 0) {
                    RewardsClaimed = false;
                    GameData.SetQuestRewardClaimed(PersistId, false);
                }
                if (OnComplete != null)
                    OnComplete();
                if (OnQuestComplete != null)
                    OnQuestComplete(this);
            }

            public void ClaimRewards()
            {
                // The claim is saved before the chest opens. The ItemSourceContext is set before
                // the chest is filled and stacked.
                GameData.SetQuestRewardClaimed(PersistId, true);
                RewardsClaimed = true;
                InitScript.Instance.ItemSourceContext = ItemSource.questChest;
                MenuManager.Instance.GetMenu<GenericChest>().SetRewards(Rewards);
                MenuManager.Instance.StackMenu<GenericChest>();
                if (OnRewardsClaimed != null)
                    OnRewardsClaimed();
                if (OnNotifBulletUpdate != null)
                    OnNotifBulletUpdate();
            }

            public string GetPersistId()
            {
                return PersistId;
            }

            public void Renew()
            {
                if (OnRenew != null)
                    OnRenew();
                if (OnNotifBulletUpdate != null)
                    OnNotifBulletUpdate();
            }

            public void DoStartAction()
            {
                if (OnClickStart != null)
                    OnClickStart();
            }

            private void HandleOnStatusUpdate()
            {
                bool met = AreAllConditionsMet();
                // The comparison uses the cached value before it is updated below. Change events
                // fire only on a flip, while the update event fires on every call.
                if (OnConditionsStatusChange != null && met != lastCachedStatus)
                    OnConditionsStatusChange(met);
                if (OnConditionsStatusUpdate != null)
                    OnConditionsStatusUpdate(met);
                if (OnQuestConditionsStatusChange != null && met != lastCachedStatus)
                    OnQuestConditionsStatusChange(this, met);
                lastCachedStatus = met;
                if (OnNotifBulletUpdate != null)
                    OnNotifBulletUpdate();
            }
        }
    }
}
