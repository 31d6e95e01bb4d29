/*
 * Runs a once-a-day challenge to replay one level that has fewer than three stars, driven by a
 * quest. When all of the quest's conditions hold, it restores today's target level from GameData
 * or picks and stores a new one, marks that level on the map and raises OnActiveChange(true).
 * m_currEvt is the shared state: null means inactive, and every handler checks it first. Finishing
 * the target with three or more stars completes the quest and calls TearDown, which undoes the map
 * marking and unsubscribes from LevelsMap.
 */
using System;
using System.Linq;
using UnityEngine;

namespace OBTETEC {
    public class MemoryModeManager : MonoBehaviour {
        private struct EventData {
            public int LevelIndex;
            public DateTime DayStarted;
        }

        public event Action<bool> OnActiveChange;
        /// <summary>
        /// Holds a zero-based level index. GameData, LevelsMap and the description use one-based
        /// level numbers, hence the repeated index + 1.
        /// </summary>
        Nullable<EventData> m_currEvt;
        public int? CurrentLevelIndex {
            get {
                return (m_currEvt != null) ? (int?)m_currEvt.Value.LevelIndex : (int?)null;
            }
        }
        /// <summary>
        /// Holds the map object for the target level only while it is loaded. It is cleared when
        /// its chunk unloads.
        /// </summary>
        MapLevel m_currLoadedMapLevel;
        IQuest m_quest;

        void Start() {
            m_currEvt = null;
            GameLoop.OnMapState += HandleMapState;
            // Setup waits until all three conditions added below hold. Later changes re-run setup
            // or tear down through HandleQuestConditionsStatusChange.
            m_quest = QuestManager.Instance.MakeQuest("MemoryMode", I2.Loc.ScriptLocalization.Quest_3StarsChallengeTitle, QuestManager.Instance.QuestIcon3Star, new RewardStack[] { RewardStack.MakeRandomPowerup(1), RewardStack.MakeRandomBooster(1, false) });
            m_quest.AddCondition(ConditionManager.Instance.MakeLevelReachedCondition(61));
            m_quest.AddCondition(ConditionManager.Instance.MakeHasLessThanPerfectLevelCondition());
            m_quest.AddCondition(ConditionManager.Instance.MakeQuestNotCompletedTodayCondition(m_quest));
            m_quest.OnConditionsStatusChange += HandleQuestConditionsStatusChange;
            m_quest.OnRenew += HandleQuestRenew;
            GameLoop.OnEnterGame += HandleEnterGame;
            m_quest.OnClickStart += HandleQuestOnClickStart;
            // The conditions may already be met at startup, and in that case no status-change
            // event would fire.
            SetupIfConditionsAreMet();
        }

        void OnDestroy() {
        }

        void SetupIfConditionsAreMet() {
            // The null check stops a second setup from picking again and subscribing to LevelsMap
            // events twice.
            if (m_quest.AreAllConditionsMet() && (m_currEvt == null)) {
                DateTime today = DateTime.Today;
                int index;
                try {
                    index = GetCurrentLevelIndexOrMakeOneUp(today);
                } catch (ArgumentOutOfRangeException) {
                    return;
                }
                m_currEvt = new EventData {
                    LevelIndex = index,
                    DayStarted = today
                };
                m_quest.Description = string.Format(I2.Loc.ScriptLocalization.Quest_3StarsChallengeDesc, index + 1);
                if (LevelsMap.Instance) {
                    // If the level is not loaded yet, HandleDidLoadLevels marks it once its chunk
                    // loads.
                    if (m_currLoadedMapLevel = LevelsMap.Instance.GetLevelIfLoaded(m_currEvt.Value.LevelIndex + 1)) {
                        m_currLoadedMapLevel.IsMemoryMode = true;
                        m_currLoadedMapLevel.UpdateAppearance();
                    }
                    LevelsMap.Instance.OnDidLoadLevels += HandleDidLoadLevels;
                    LevelsMap.Instance.OnWillUnloadLevels += HandleWillUnloadLevels;
                }
                if (OnActiveChange != null) { OnActiveChange(true); }
                MonoBehaviourSingleton<Elastic>.Instance.OnFeatureStatusChanged(Elastic.Feature.memory, 0);
            }
        }

        void TearDown() {
            m_currEvt = null;
            if (m_currLoadedMapLevel) {
                m_currLoadedMapLevel.IsMemoryMode = false;
                m_currLoadedMapLevel.UpdateAppearance();
                m_currLoadedMapLevel = null;
            }
            if (LevelsMap.Instance) {
                LevelsMap.Instance.OnDidLoadLevels -= HandleDidLoadLevels;
                LevelsMap.Instance.OnWillUnloadLevels -= HandleWillUnloadLevels;
            }
            if (OnActiveChange != null) { OnActiveChange(false); }
        }

        int GetCurrentLevelIndexOrMakeOneUp(DateTime day) {
            int currLev = GameData.GetCurrentMemoryLevel(day);
            // A negative value means nothing is stored for this day. The random pick is saved so
            // the same level is reused for the rest of the day.
            if (currLev < 0) {
                currLev = GetRandomEligibleLevelIndex(day);
                GameData.SetCurrentMemoryDayAndLevel(day, currLev);
            }
            return currLev;
        }
        int GetRandomEligibleLevelIndex(DateTime day) {
            // For example, if the last unlocked level is 10, lastLevelOpen is 9 and the range
            // gives indices 0 to 8, which are levels 1 to 9. The newest unlocked level is
            // therefore never chosen.
            int lastLevelOpen = GameData.GetLastUnlockedLevelUnclamped() - 1;
            var openLevelIndices = Enumerable.Range(0, lastLevelOpen);
            var imperfectLevelIndices = openLevelIndices.Where(i => { return GameData.GetStars(i + 1) < 3; });
            // Seeding from the day's ticks makes the pick repeat for the same day and the same
            // star state.
            var rand = new System.Random(Utils.GetHashFromTicks(day.Ticks));
            return imperfectLevelIndices.ElementAt(rand.Next(0, imperfectLevelIndices.Count()));
        }

        void HandleQuestOnClickStart() {
            if (m_currEvt != null) {
                LevelsMap.Instance.ScrollOrJumpToLevel(m_currEvt.Value.LevelIndex, true);
            }
        }

        void HandleMapState() {
            if (m_currEvt != null) {
                // Only the target level returning to the map is checked.
                if (GameData.GetOpenLevel() == m_currEvt.Value.LevelIndex + 1) {
                    EventData evt = m_currEvt.Value;
                    if (GameData.GetStars(evt.LevelIndex + 1) >= 3) {
                        MonoBehaviourSingleton<Elastic>.Instance.OnFeatureStatusChanged(Elastic.Feature.memory, 2, -1);
                        // This must run before TearDown, which nulls m_currEvt and would make
                        // reading .Value throw.
                        GameData.SetCurrentMemoryLevelCompleted(m_currEvt.Value.DayStarted);
                        m_quest.End();
                        TearDown();
                        MonoBehaviourSingleton<MenuManager>.Instance.QueueMenu<MenuQuests>(false);
                    }
                }
            }
        }

        void HandleEnterGame() {
            if (m_currEvt != null) {
                if (GameData.GetOpenLevel() == m_currEvt.Value.LevelIndex + 1) {
                    // Entering the target level starts the quest and counts one attempt against
                    // the stored day.
                    m_quest.Begin();
                    GameData.IncrementCurrentMemoryLevelTryCount(m_currEvt.Value.DayStarted);
                }
            }
        }
        void HandleDidLoadLevels(int levelOffset, int levelCount) {
            if (m_currEvt != null) {
                EventData evt = m_currEvt.Value;
                // The target counts as inside the loaded chunk when levelOffset <= index <
                // levelOffset + levelCount.
                if (evt.LevelIndex >= levelOffset) {
                    evt = m_currEvt.Value;
                    if (evt.LevelIndex < levelOffset + levelCount) {
                        m_currLoadedMapLevel = LevelsMap.Instance.GetLevelIfLoaded(m_currEvt.Value.LevelIndex + 1);
                        m_currLoadedMapLevel.IsMemoryMode = true;
                        m_currLoadedMapLevel.UpdateAppearance();
                    }
                }
            }
        }

        void HandleWillUnloadLevels(int levelOffset, int levelCount) {
            if (m_currEvt != null) {
                EventData evt = m_currEvt.Value;
                if (evt.LevelIndex >= levelOffset) {
                    if (m_currEvt.Value.LevelIndex < levelOffset + levelCount) {
                        // Dropping the reference keeps TearDown from updating a level that is
                        // being unloaded.
                        m_currLoadedMapLevel = null;
                    }
                }
            }
        }

        void HandleQuestConditionsStatusChange(bool conditionsMet) {
            if (conditionsMet) {
                SetupIfConditionsAreMet();
            } else {
                TearDown();
            }
        }

        void HandleQuestRenew() {
            // Tearing down first nulls m_currEvt, so that setup is allowed to run again and pick
            // the target for the renewed day.
            TearDown();
            SetupIfConditionsAreMet();
        }
    }
}
