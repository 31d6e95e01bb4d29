/*
 * Creates conditions that switch at a fixed time. A start condition becomes true once its time is
 * reached, while an end condition, built inverted, stays true until its time is reached. Each is
 * evaluated when made, and a coroutine on the host behaviour evaluates it once more when the time
 * arrives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace OBTETEC.ConditionManagers
{
	[RequireComponent(typeof(ConditionManager))]
	[DisallowMultipleComponent]
	public class TimeConditionManager
	{
		class StartTimeCondition : ICondition
		{
			bool Status;
			public bool     Inverted { get; private set; }

			public DateTime StartTime { get; private set; }

			public Coroutine TimerCrt;

			public StartTimeCondition(DateTime start, bool inverted = false)
			{
				StartTime = start;
				Inverted  = inverted;
				Status = false;
				OnStatusUpdate = null;
			}

			public void UpdateStatus()
			{
				Status = (DateTime.Now >= StartTime) ^ Inverted;

				if (OnStatusUpdate != null) OnStatusUpdate(Status);
			}

			public event Action<bool> OnStatusUpdate;
			public bool GetStatus()
			{
				return Status;
			}

			public string GetReason()
			{
				// Inverted conditions are the end-time ones, so their reason reports that the
				// period is over.
				return (!Inverted) ? "Hasn't started yet" : "Is over now";
			}
		}

		private List<StartTimeCondition> conds;

		public TimeConditionManager(MonoBehaviour  bhv)
		{
			conds     = new List<StartTimeCondition>();
			Behaviour = bhv;
		}

		public void Teardown()
		{
		}

		public ICondition MakeStartTimeCondition(DateTime start)
		{
			StartTimeCondition newCond = new StartTimeCondition(start);

			newCond.UpdateStatus();

			newCond.TimerCrt = Behaviour.StartCoroutine(TimerCoroutine(newCond, start)); 

			conds.Add(newCond);
			return newCond;
		}

		public ICondition MakeEndTimeCondition(DateTime end)
		{
			StartTimeCondition newCond = new StartTimeCondition(end, true);  // stops at the end time

			newCond.UpdateStatus();
			newCond.TimerCrt = Behaviour.StartCoroutine(TimerCoroutine(newCond, end));

			conds.Add(newCond);
			return newCond;
		}

		MonoBehaviour Behaviour;

		IEnumerator TimerCoroutine(StartTimeCondition cond, DateTime startOrEnd)
		{
			// A time already in the past ends the coroutine at once, since the status computed at
			// creation already reflects it.
			float secondsToWait = (float)(startOrEnd - DateTime.Now).TotalSeconds;

			if (secondsToWait <= 0.0f) yield break;

			yield return new WaitForSeconds(secondsToWait);

			cond.UpdateStatus();
		}
	}
}
