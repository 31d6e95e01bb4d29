/*
 * Draws random chest rewards from injected loot pools and charms. GetRewardsFromPool fills the
 * first slots with rarity-weighted picks from the Common, Rare and Epic pools and the remaining
 * slots with charm rolls. A charm roll falls back to a pool pick when no charm qualifies. Every
 * pick sees the slots filled so far, so it can avoid repeating a name within one chest.
 * TestDuplicates draws many two-plus-one chests and pauses the editor on a repeated name.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

public class LootManager
{
    [Inject(Id = Rarity.Common)]
    readonly Loot[] _commonPool;

    [Inject(Id = Rarity.Rare)]
    readonly Loot[] _rarePool;

    [Inject(Id = Rarity.Epic)]
    readonly Loot[] _epicPool;

    /// <summary>
    /// Charms for RollForDuplicate; each roll wraps the chosen charm in a new CharmLoot.
    /// </summary>
    [Inject]
    readonly List<OBTETEC.Charms.Charm> _charmPool;

    public void TestDuplicates()
    {
        for (int i = 0; i < 10000; i++)
        {
            var rewards = GetRewardsFromPool(2, 1);

            var names = rewards.Select(x => x.GetName()).ToArray();
            var distinctCount = names.Distinct().ToArray().Length;
            if (rewards.Length != distinctCount)
            {
                // Pauses the editor and logs the failing iteration index.
                Debug.Break();
                Debug.LogError(i);
            }
        }

        Debug.Log("complete");
    }

    public Loot[] GetRewardsFromPool(int numberOfBoosters, int numberOfCharms)
    {
        var rewards = new Loot[numberOfBoosters + numberOfCharms];

        for (int i = 0; i < numberOfBoosters; i++)
        {
            // Passing the partly filled array lets Roll skip names already drawn; unfilled slots
            // are still null.
            rewards[i] = Roll(rewards);
        }

        for (int i = numberOfBoosters; i < numberOfBoosters + numberOfCharms; i++)
        {
            rewards[i] = RollForDuplicate(rewards);
        }

        return rewards;
    }

    /// <summary>
    /// Every charm slot is forced to a count of one, overriding the 1 or 2 rolled for charms; a
    /// pool loot from the fallback roll keeps its own count.
    /// </summary>
    public Loot[] GetDupesReward(int count)
    {
        Loot[] rewards = new Loot[count];
        for (int i = 0; i < count; i++)
        {
            rewards[i] = RollForDuplicate(rewards);
            if (rewards[i] is CharmLoot)
            {
                rewards[i].Count = 1;
            }
        }
        return rewards;
    }

    Loot Roll(Loot[] previous)
    {
        var rand = UnityEngine.Random.value;
        Loot[] pool = _epicPool;
        // Random.value lies in [0,1]: below 0.65 picks Common (65%), below 0.9 picks Rare (25%),
        // and anything else picks Epic (10%).
        if (rand < 0.65f)
        {
            pool = _commonPool;
        }
        else if (rand < 0.9f)
        {
            pool = _rarePool;
        }

        var alreadyReceivedInThisChest = new HashSet<string>(previous.Where(x => x != null).Select(x => x.GetName()));

        // Drops ineligible entries and names already in this chest. If that empties the list,
        // repeats are allowed again. With no eligible entry at all, ElementAt throws.
        var eligibles = pool.Where(x => x.IsEligible() && !alreadyReceivedInThisChest.Contains(x.GetName())).ToArray();
        if (eligibles.Length == 0)
        {
            eligibles = pool.Where(x => x.IsEligible()).ToArray();
        }
        
        var result = eligibles.ElementAt(UnityEngine.Random.Range(0, eligibles.Length));
        return result;
    }

    Loot RollForDuplicate(Loot[] previous)
    {
        var chances = new[] { 0.65f, 0.9f, float.PositiveInfinity };
        var actualCounts = new[] { 1, 2, 2 };

        var rand = UnityEngine.Random.value;
        // FindIndex takes the first threshold at or above rand: 0.4 gives count 1, 0.7 gives count
        // 2, and 0.95 reaches infinity and gives count 2. The infinite entry guarantees a match.
        var count = actualCounts[Array.FindIndex(chances, x => x >= rand)];

        var lastUnlocked = GameData.GetLastUnlockedLevelClamped();
        // Only charms unlocked by the clamped last unlocked level and not at max level qualify.
        var eligibleCharms = _charmPool.Where(x => x.IsUnlockedIfPlayerReached(lastUnlocked) && !x.IsMaxLevel()).ToList();

        if (eligibleCharms.Count > 0)
        {
            var chosenIndex = UnityEngine.Random.Range(0, eligibleCharms.Count);
            var charm = eligibleCharms[chosenIndex];
            var reward = new CharmLoot();
            reward.InnerCharm = charm;
            reward.Count = count;
            return reward;
        }
        else
        {
            // Falls back to a pool roll, and that loot keeps its own Count.
            return Roll(previous);
        }
    }

    /// <summary>
    /// Builds a JSON array with one object per line after the header, keyed by the header's
    /// tab-separated names, with string values. A line with fewer fields than the header makes the
    /// index throw.
    /// </summary>
    string TsvToJson(string tsv)
    {
        string[] lines = tsv.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
        string[] fieldNames = lines[0].Split('\t');
        JSONObject lootsArray = new JSONObject(JSONObject.Type.ARRAY);

        for (int i = 1; i < lines.Length; i++)
        {
            var line = lines[i];
            string[] lineFieldValues = line.Split('\t');
            JSONObject lootObject = new JSONObject();
            for (int j = 0; j < fieldNames.Length; j++)
            {
                lootObject.AddField(fieldNames[j], lineFieldValues[j]);
            }
            lootsArray.Add(lootObject);
        }

        var json = lootsArray.ToString();
        return json;
    }
}
