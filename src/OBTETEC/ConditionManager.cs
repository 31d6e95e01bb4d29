/*
 * Serves as the scene-wide entry point for creating ICondition objects. Each request is forwarded
 * to one of three lazily created sub-managers, grouped by level progress, time and quest history.
 * The sub-managers receive this component as their host behaviour. Disabling it tears down any
 * sub-managers that were created and clears the static Instance.
 */
using System;
using OBTETEC.ConditionManagers;
using UnityEngine;

namespace OBTETEC
{
	[DisallowMultipleComponent]
	public class ConditionManager : MonoBehaviour
	{
		/// <summary>
		/// Holds the most recently enabled component and is cleared on disable, so it is null while
		/// none is enabled.
		/// </summary>
		public static ConditionManager Instance = null;

		LevelCompletionConditionManager levelReachedMgr = null;
		TimeConditionManager            timeMgr         = null;
		QuestConditionManager           questCompletedMgr = null;

		void OnEnable()
		{
			Instance = this;
		}
	

		void OnDisable()
		{
			if (levelReachedMgr   != null) levelReachedMgr.Teardown();
			if (timeMgr           != null) timeMgr.Teardown();
			if (questCompletedMgr != null) questCompletedMgr.Teardown();

			Instance = null;
		}

		/// <summary>
		/// Like the other factory methods, this creates its sub-manager on first use and reuses it
		/// afterwards, so all conditions of one kind share one manager.
		/// </summary>
		public ICondition MakeLevelReachedCondition(int levelIndex)
		{
			if (levelReachedMgr == null) levelReachedMgr = new LevelCompletionConditionManager(this);

			return levelReachedMgr.MakeLevelReachedCondition(levelIndex);
		}

		public ICondition MakeHasLessThanPerfectLevelInLastCompletedChunkCondition()
		{
			if (levelReachedMgr == null) levelReachedMgr = new LevelCompletionConditionManager(this);

			return levelReachedMgr.MakeHasLessThanPerfectLevelInLastCompletedChunkCondition();
		}
		public ICondition MakeHasLessThanPerfectLevelCondition()
		{
			if (levelReachedMgr == null) levelReachedMgr = new LevelCompletionConditionManager(this);

			return levelReachedMgr.MakeHasLessThanPerfectLevelCondition();
		}

		public ICondition MakeStartTimeCondition(DateTime start)
		{
			if (timeMgr == null) timeMgr = new TimeConditionManager(this);

			return timeMgr.MakeStartTimeCondition(start);
		}
		public ICondition MakeEndTimeCondition(DateTime end)
		{
			if (timeMgr == null) timeMgr = new TimeConditionManager(this);

			return timeMgr.MakeEndTimeCondition(end);
		}

		public ICondition MakeQuestNotCompletedTodayCondition(IQuest quest)
		{
			if (questCompletedMgr == null) questCompletedMgr = new QuestConditionManager(this);

			return questCompletedMgr.MakeQuestNotCompletedTodayCondition(quest);
		}

		public ICondition MakeQuestNotCompletedWithinPeriodCondition(IQuest quest, TimeSpan period)
		{
			if (questCompletedMgr == null) questCompletedMgr = new QuestConditionManager(this);

			return questCompletedMgr.MakeQuestNotCompletedWithinPeriodCondition(quest, period);
		}
	}
}
