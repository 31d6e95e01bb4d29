/*
 * Creates conditions based on level progress and keeps them current. Each condition is evaluated
 * once when made and then stored. UpdateAll re-evaluates every stored condition whenever the map
 * state is entered or game data is synced. Teardown removes those two event handlers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OBTETEC.ConditionManagers
{
	[RequireComponent(typeof(ConditionManager))]
	[DisallowMultipleComponent]
	public class LevelCompletionConditionManager
	{
		private interface ILevelCompletionCondition : ICondition
		{
			void UpdateStatus();
		}

		public LevelCompletionConditionManager(MonoBehaviour bhv)
		{
			conds = new List<ILevelCompletionCondition>();

			GameLoop.OnMapState += UpdateAll;
			NetworkManager.dataManager.OnDataSynched += UpdateAll;
		}
		public void Teardown()
		{
			GameLoop.OnMapState -= UpdateAll;
			NetworkManager.dataManager.OnDataSynched -= UpdateAll;
		}


		class LevelReachedCondition : ILevelCompletionCondition
		{
			bool Status;
			public int  LevelIndex;

			public LevelReachedCondition(int levelIndex)
			{
				LevelIndex = levelIndex;
				Status = false;
				OnStatusUpdate = null;
			}

			/// <summary>
			/// True once the unclamped last unlocked level reaches LevelIndex; subscribers are
			/// notified on every refresh, even when the value did not change.
			/// </summary>
			void ILevelCompletionCondition.UpdateStatus()
			{
				Status = GameData.GetLastUnlockedLevelUnclamped() >= LevelIndex;

				if (OnStatusUpdate != null) OnStatusUpdate(Status);
			}

			public event Action<bool> OnStatusUpdate;
			public bool GetStatus()
			{
				return Status;
			}

			public string GetReason()
			{
				return String.Format(I2.Loc.ScriptLocalization.Quest_UnlocksAtLevel, LevelIndex);
			}
		}

		class HasLessThanPerfectLevelCondition : ILevelCompletionCondition
		{
			private readonly bool InCompletedChunksOnly;
			bool Status;

			/// <summary>
			/// Zero-based index of the first level found with fewer than three stars. It is shared
			/// by all instances and only ever moves forward.
			/// </summary>
			static int s_FirstLTPLevelIdx = 0;

			public HasLessThanPerfectLevelCondition(bool inCompletedChunksOnly)
			{
				InCompletedChunksOnly = inCompletedChunksOnly;
				Status = false;
				OnStatusUpdate = null;

				UpdateFirstLessThanPerfectLevel();
			}

			static void UpdateFirstLessThanPerfectLevel()
			{
				// The scan covers every unlocked level except the last one. With last unlocked
				// level 5, lastLevel is 3, so levels 1 to 4 are checked, stopping at the first
				// with fewer than three stars.
				int lastLevel = GameData.GetLastUnlockedLevelUnclamped() - 2;

				while (s_FirstLTPLevelIdx <= lastLevel)
				{
					if (GameData.GetStars(s_FirstLTPLevelIdx + 1) < 3) break;
					s_FirstLTPLevelIdx++;
				}
			}

			void ILevelCompletionCondition.UpdateStatus()
			{
				World w = InitScript.Instance.WorldData;

				UpdateFirstLessThanPerfectLevel();

				int lastUnlockedLevelIdx = GameData.GetLastUnlockedLevelUnclamped() - 1;
				int lastCompletedLevelIdx;
				if (InCompletedChunksOnly)
				{
					int  prevChunkIdx        = w.GetChunkIndexForLevel(lastUnlockedLevelIdx) - 1;
					// When the last unlocked level is in the first chunk, prevChunkIdx is -1 and
					// the result is -1, which makes the status below false. Otherwise it is the
					// zero-based index of the final level of the previous chunk.
					int  lastLevelInLastChunk = (prevChunkIdx != -1) ? ( w.GetLevelOffset(prevChunkIdx) + w.Chunks[prevChunkIdx].LevelCount - 1 ) : -1;
					lastCompletedLevelIdx = lastLevelInLastChunk;
				}
				else
				{
					lastCompletedLevelIdx = lastUnlockedLevelIdx - 1;
				}
				// For example, last unlocked level 5 gives lastCompletedLevelIdx 3 outside chunk
				// mode. If level 3 lacks three stars the index is 2, and 2 <= 3 makes the status
				// true.
				Status = s_FirstLTPLevelIdx <= lastCompletedLevelIdx;

				if (OnStatusUpdate != null) OnStatusUpdate(Status);
			}

			public event Action<bool> OnStatusUpdate;
			public bool GetStatus()
			{
				return Status;
			}

			public string GetReason()
			{
				return I2.Loc.ScriptLocalization.Quest_3StarsInEveryLevel;
			}
		}

		private List<ILevelCompletionCondition> conds;

		public ICondition MakeLevelReachedCondition(int levelIndex)
		{
			LevelCompletionConditionManager.ILevelCompletionCondition newCond = new LevelReachedCondition(levelIndex);

			newCond.UpdateStatus();

			conds.Add(newCond);

			return newCond;
		}

		public ICondition MakeHasLessThanPerfectLevelCondition()
		{
			ILevelCompletionCondition newCond = new HasLessThanPerfectLevelCondition(false);

			newCond.UpdateStatus();
			conds.Add(newCond);

			return newCond;
		}

		public ICondition MakeHasLessThanPerfectLevelInLastCompletedChunkCondition()
		{
			ILevelCompletionCondition newCond = new HasLessThanPerfectLevelCondition(true);

			newCond.UpdateStatus();
			conds.Add(newCond);

			return newCond;
		}

		void UpdateAll()
		{
			foreach (var cond in conds) cond.UpdateStatus();
		}
	}
}
