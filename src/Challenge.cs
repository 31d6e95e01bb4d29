/*
 * Holds one challenge's schedule, rewards and per-level settings as an asset. Its seed and
 * remaining time both come from the date Utils.GetPreviousWeekday returns for today and
 * startingDay, so both stay the same across that period.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "New challenge", menuName = "Challenge")]
public class Challenge : ScriptableObject
{
	[Header("Schedule")]
	public DayOfWeek startingDay;

	public int durationHours;

	[Header("Rewards")]
	public int rewardPowerupOrBoosterCount;

	public int rewardCoinCount;

	public int minutesOfUnlimitedLives;

	public bool couldRewardSuperKitty;

	[Header("Difficulty")]
	public GameDifficulty[] difficultyByLevel;

	// Additional moves added to the level's moves
	public int[] additionalMovesByLevel;

	[Header("Debug")]
	public bool randomSeed;

	[HideInInspector]
	[SerializeField]
	public Vector2[] levelPositions;

	public DateTime GetStartingDay()
	{
		return Utils.GetPreviousWeekday(DateTime.Today, startingDay);
	}

	public int GetSeed()
	{
		long ticks = GetStartingDay().Ticks;
		if (randomSeed)
		{
			// Debug
			ticks = (long)UnityEngine.Random.Range(0f, 10000f);
		}

		return Utils.GetHashFromTicks(ticks);
	}

	public TimeSpan GetRemainingTime()
	{
		// The result turns negative once durationHours have passed since that day;
		// ChallengeManager treats only a positive value as running.
		return GetStartingDay().AddHours(durationHours) - DateTime.Now;
	}
}
