/*
 * Creates conditions that are true while a quest is available again, meaning it was not completed
 * today or within a given period. Each condition is evaluated once when made and then stored. The
 * manager re-evaluates all of them on quest completion, on data sync, and every minute through a
 * coroutine run on the host behaviour. Teardown removes the handlers and stops that coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using OBTETEC;

namespace OBTETEC.ConditionManagers
{
	[RequireComponent(typeof(ConditionManager))]
	[DisallowMultipleComponent]
	public class QuestConditionManager
	{
		class QuestCompletedCondition : ICondition
		{
			bool Status;
			bool Invert;
			IQuest  Quest;
			TimeSpan? Period = null;
			TimeSpan  timeLeft;

			public QuestCompletedCondition(IQuest quest, TimeSpan period, bool invert = false)
			{
				Status = false;
				Invert = invert;
				Quest  = quest;
				OnStatusUpdate = null;
				Period = period;
			}
			public QuestCompletedCondition(IQuest quest, bool invert = false)
			{
				Status = false;
				Invert = invert;
				Quest  = quest;
				OnStatusUpdate = null;
				Period = null;
			}

			public void UpdateStatus()
			{
				DateTime lastTimeComplete = GameData.GetQuestLastTimeCompleted(Quest);

				if (Period == null)
				{
					// Without a period, the time left runs to midnight if the quest was last
					// completed today, and is zero otherwise.
					timeLeft = (lastTimeComplete.Date == DateTime.Today) ? ((DateTime.Today.AddDays(1)) - DateTime.Now) : TimeSpan.Zero;
				}
				else
				{
					// A quest completed at 10:00 with a 6-hour period and checked at 13:00 has 3
					// hours left.
					timeLeft = lastTimeComplete + Period.Value - DateTime.Now;
				}
				Status = timeLeft > TimeSpan.Zero;
				// Invert flips the result; both factory methods pass true, so the status is true
				// only when no time is left.
				Status ^= Invert;

				if (OnStatusUpdate != null) OnStatusUpdate(Status);
			}

			public event Action<bool> OnStatusUpdate;
			public bool GetStatus()
			{
				return Status;
			}

			public string GetReason()
			{
				string time = Utils.FormatDuration(timeLeft);
				return String.Format(I2.Loc.ScriptLocalization.Quest_AvailableIn, time);
			}
		}

		private List<QuestCompletedCondition> conds;

		public QuestConditionManager(MonoBehaviour  bhv)
		{
			conds = new List<QuestCompletedCondition>();
			Behaviour = bhv;
			
			QuestManager.OnQuestComplete += HandleQuestCompleteOrStartDayUpdate;
			NetworkManager.dataManager.OnDataSynched += UpdateAll;
			UpdateEveryMinuteCrt = Behaviour.StartCoroutine(UpdateEveryMinuteCoroutine());

		}

		public void Teardown()
		{
			QuestManager.OnQuestComplete -= HandleQuestCompleteOrStartDayUpdate;
			NetworkManager.dataManager.OnDataSynched -= UpdateAll;
			Behaviour.StopCoroutine(UpdateEveryMinuteCrt);
		}

		Coroutine UpdateEveryMinuteCrt;
		MonoBehaviour Behaviour;

		public ICondition MakeQuestNotCompletedTodayCondition(IQuest quest)
		{
			// This call matches the (quest, invert) overload, so the condition has no period and
			// uses the midnight rule.
			var newCond = new QuestCompletedCondition(quest, true);

			newCond.UpdateStatus();
			conds.Add(newCond);

			return newCond;
		}

		public ICondition MakeQuestNotCompletedWithinPeriodCondition(IQuest quest, TimeSpan period)
		{
			var newCond = new QuestCompletedCondition(quest, period, true);

			newCond.UpdateStatus();
			conds.Add(newCond);

			return newCond;
		}

		void HandleQuestCompleteOrStartDayUpdate(IQuest quest)
		{
			UpdateAll();
		}

		IEnumerator UpdateWhenDayEndsCoroutine()
		{
			while (true)
			{
				DateTime today      = DateTime.Today;
				DateTime tomorrow = today.AddDays(1);
				double secondsToMidnight = (tomorrow - DateTime.Now).TotalSeconds - 10.0;

				yield return new WaitForSecondsRealtime((float)secondsToMidnight);

				while (DateTime.Now.Day != tomorrow.Day) yield return null;

				UpdateAll();

			}
		}

		IEnumerator UpdateEveryMinuteCoroutine()
		{
			while (true)
			{
				// Runs a refresh as soon as it starts, then every 60 seconds of real time
				// regardless of the time scale.
				UpdateAll();
				yield return new WaitForSecondsRealtime(60.0f);
			}
		}

		void UpdateAll()
		{
			foreach (var cond in conds) cond.UpdateStatus();
		}
	}
}
