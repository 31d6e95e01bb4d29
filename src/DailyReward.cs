/*
 * Decides which reward of a seven-day cycle the player gets today, keeps progress in PlayerPrefs,
 * and fills and scrolls the reward strip. GetTodayReward builds the fixed item list and takes a
 * first guess from FindMostRecentRewardId. GetTodayAction then reads the stored first-collect date
 * and last collected id, may reset both, and rewrites the index through its ref parameter. Unless
 * the action is DoNothing, the cells are initialized and the view is scrolled, and the reward is
 * returned only when GiveReward is set. HasClickedExitButtonThisFrame is polled by the menu to
 * learn when the player leaves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Zenject;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public partial class DailyReward : MonoBehaviour
{
	public class DailyRewardData
	{
		public int NumberOfDay;
		public int NumberOfStars;
		
		public DailyRewardData(int numberOfDay, int numberOfStars)
		{
			NumberOfDay = numberOfDay;
			NumberOfStars = numberOfStars;
		}

		/// <summary>
		/// Day N becomes collectable N-1 days after the first collect date; for example, day 3
		/// opens two days after it.
		/// </summary>
		public bool IsCollectableAtDate(DateTime firstCollectDate, DateTime currentDate)
		{
			return firstCollectDate.AddDays(NumberOfDay - 1) <= currentDate;
		}
	}

	/// <summary>
	/// Values are combined with | and tested with &amp;, and GetTodayReward only tests DoNothing
	/// and GiveReward.
	/// </summary>
	[Flags]
	enum TodayAction{
		NotifyExpired = 1 << 0,
		GiveReward = 1 << 1,
		DoNothing = 1 << 2,
		GoBackToStart = 1 << 3
	}

	[SerializeField]
	private ScrollRect _scroll;

	[SerializeField]
	private RectTransform _exitButtonRect;

	
	public bool HasClickedExitButtonThisFrame()
	{
		// The mouse position is mapped through the main camera into the button's local space so
		// rect.Contains can test it.
		var pos = _exitButtonRect.InverseTransformPoint(Camera.main.ScreenToWorldPoint(Input.mousePosition));

		return Input.GetMouseButtonDown(0) && _exitButtonRect.rect.Contains(pos);
	}

	public DailyRewardData GetTodayReward(DateTime now)
	{
		var items = new List<DailyRewardData>();
		items.Add(new DailyRewardData(1, 1));
		items.Add(new DailyRewardData(2, 3));
		items.Add(new DailyRewardData(3, 5));
		items.Add(new DailyRewardData(4, 7));
		items.Add(new DailyRewardData(5, 9));
		items.Add(new DailyRewardData(6, 11));
		items.Add(new DailyRewardData(7, 0));

		// This count of items collectable since the first date is only a first guess;
		// GetTodayAction overwrites it through ref in each branch that gives a reward.
		var todayRewardItemId =  FindMostRecentRewardId(now, items);
		var todayAction = GetTodayAction(now, ref todayRewardItemId, items.Count);
		
		Debug.Log(todayAction);

		if((todayAction & TodayAction.DoNothing) != TodayAction.DoNothing)
		{
			PopulateScrollRect(items, todayRewardItemId);
			
			// The view centres on the item after today's, clamped to the last index: today index 6
			// gives 7, which is clamped to 6.
			int shownItemIndex = Mathf.Clamp(todayRewardItemId + 1, 0, items.Count-1); 
			CenterToItem(GetTodayRewardItemRectTransform(items, shownItemIndex));

			// The index is 0 or the result of a modulo by the list length, so it is in range here.
			if((todayAction & TodayAction.GiveReward) == TodayAction.GiveReward)
				return items[todayRewardItemId];
		}

		return null;
	}

	private TodayAction GetTodayAction(DateTime now, ref int mostRecentRewardId, int length)
	{
		DateTime firstCollectDate;
		int lastCollectId;

		// With no stored date or id, this is treated as the first run: start at index 0 and record
		// now as the cycle start.
		if(!TryGetFirstCollectDate(out firstCollectDate) || !TryGetLastCollectId(out lastCollectId))
		{
			mostRecentRewardId = 0;
			SetLastCollectedItemId(mostRecentRewardId);
			SetFirstCollectDate(now);
			return TodayAction.GiveReward;
		}

		// Expiry comes one day after the next collect date. With lastCollectId 2, day 4 opens at
		// first+3 and the cycle resets from first+4, so skipping a whole day restarts it.
		var expiredDate = firstCollectDate.AddDays(lastCollectId + 2);
		if(now >= expiredDate)
		{
			mostRecentRewardId = 0;
			SetLastCollectedItemId(mostRecentRewardId);
			SetFirstCollectDate(now);
			return TodayAction.NotifyExpired | TodayAction.GiveReward | TodayAction.GoBackToStart;
		}

		var nextCollectDate = firstCollectDate.AddDays(lastCollectId + 1);
		// Today's reward has already been taken, so nothing is written and nothing is shown.
		if (now < nextCollectDate)
		{
			return TodayAction.DoNothing;
		}

		// A crossing into the next block means the cycle is finished. With length 7 and
		// lastCollectId 6, todayBlock is 1 and lastCollectBlock is 0, so the reset branch runs.
		var lastCollectBlock = lastCollectId / length;
		var todayBlock = (lastCollectId + 1) / length; 

		if (lastCollectBlock < todayBlock)
		{
			mostRecentRewardId = 0;
			SetLastCollectedItemId(mostRecentRewardId);
			SetFirstCollectDate(now);
			return TodayAction.GiveReward | TodayAction.GoBackToStart;
		}
		else
		{
			// The block check has already caught the wrap, so lastCollectId+1 is below length
			// here.
			mostRecentRewardId = (lastCollectId + 1) % length;
			SetLastCollectedItemId(lastCollectId + 1);
			return TodayAction.GiveReward;
		}
	}

	private RectTransform GetTodayRewardItemRectTransform(IList<DailyRewardData> items, int todayRewardItemIndex)
	{
		// Cells are picked in item order, so child i holds item i.
		return _scroll.content.GetChild(todayRewardItemIndex).GetComponent<RectTransform>();
	}

	private void PopulateScrollRect(IList<DailyRewardData> items, int todayRewardItemIndex)
	{
		for(var i = 0; i < items.Count; i ++)
		{
			var item = items[i];
			// Here child i is matched to item i, the same order as
			// GetTodayRewardItemRectTransform.
			var cell = _scroll.content.GetChild(i).GetComponent<DailyRewardCell>();
			// The day number shown is 1-based, while the status compares 0-based indices.
			cell.Initialize(i+1, item.NumberOfStars, GetStatus(i, todayRewardItemIndex));
		}
	}

	private int FindMostRecentRewardId(DateTime now, List<DailyRewardData> items)
	{
		DateTime firstCollectDate;
		if (TryGetFirstCollectDate(out firstCollectDate))
		{
			// Counts the items whose day has arrived, minus one; a first date later than now gives
			// -1.
			var mostRecentRewardId = items.Where(item => item.IsCollectableAtDate(firstCollectDate, now)).Count() - 1;
			return mostRecentRewardId;
		}
		else
		{
			return 0;
		}
	}

	/// <summary>
	/// With today index 2: indices 0 and 1 are AlreadyCollected, 2 is CollectNow, 3 is
	/// CollectabledTomorrow and 4 and above are CollectableAfterTomorrow.
	/// </summary>
	private DailyRewardCell.CollectStatus GetStatus(int itemIndex, int todayRewardIndex)
	{
		if (itemIndex < todayRewardIndex)
		{
			return DailyRewardCell.CollectStatus.AlreadyCollected;
		}
		else if (itemIndex == todayRewardIndex)
		{
			return DailyRewardCell.CollectStatus.CollectNow;
		}
		else if (itemIndex == todayRewardIndex + 1)
		{
			return DailyRewardCell.CollectStatus.CollectabledTomorrow;
		}
		else
		{
			return DailyRewardCell.CollectStatus.CollectableAfterTomorrow;
		}
	}

	private void SetFirstCollectDate(DateTime date)
	{
		// PlayerPrefs stores only int, float and string, so the ticks are kept as a string to keep
		// full precision.
		PlayerPrefs.SetString("DailyReward.FirstCollectDate", date.Ticks.ToString());
	}

	private bool TryGetFirstCollectDate(out DateTime firstCollectDate)
	{
		return TryGetDate("DailyReward.FirstCollectDate", out firstCollectDate);
	}

	private bool TryGetDate(string key, out DateTime date)
	{
		// A missing key gives the empty default, which fails to parse, so found is false and the
		// date falls back to tick 0.
		bool found = long.TryParse(PlayerPrefs.GetString(key, string.Empty), out long ticks);
		date = new DateTime(ticks);
		return found;
	}

	private void SetLastCollectedItemId(int id)
	{
		PlayerPrefs.SetInt("DailyReward.LastCollectId", id);
	}

	private bool TryGetLastCollectId(out int id)
	{
		// The default of -1 marks "never stored"; any negative value counts as absent.
		id = PlayerPrefs.GetInt("DailyReward.LastCollectId", -1);
		return id >= 0;
	}

	private void CenterToItem(RectTransform obj)
	{
		// Each sibling step moves 0.4 of the normalized range, where 1 is the top: index 1 gives
		// 0.6, and index 3 gives 1.2, which is clamped to 1 and lands at the bottom.
		var pos = Mathf.Clamp01(obj.transform.GetSiblingIndex() * 0.4f);

		_scroll.verticalNormalizedPosition = 1 - pos;
	}
}
