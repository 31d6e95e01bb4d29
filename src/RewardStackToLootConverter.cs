/*
 * Turns a RewardStack into the matching Loot, copying Amount into Count for most types. It then
 * hands the result the injected sprite database so the base sprite lookup works.
 */
using System;
using UnityEngine;
using Zenject;

public class RewardStackToLootConverter
{
    [Inject]
    public SpriteDatabase _spriteDatabase;

    public Loot Convert(RewardStack reward)
    {
        var shop = MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<BoostShop>();

        Loot lootReward = null;
        // The random powerup and random booster cases differ only in the first flag passed to the
        // shop. A type with no case leaves the result null.
        switch (reward.Type)
        {
            case RewardStack.RewardType.InfiniteLives:
                lootReward = new InfiniteLifes { Count = reward.Amount };
                break;
            case RewardStack.RewardType.Coins:
                lootReward = new Coins { Count = reward.Amount };
                break;
            case RewardStack.RewardType.RandomPowerup:
                var powerup = shop.GetRandomBoost(true, false);
                lootReward = new BoosterOrPowerup { Type = powerup, Count = reward.Amount };
                break;
            case RewardStack.RewardType.RandomBooster:
                var boost = shop.GetRandomBoost(false, false);
                lootReward = new BoosterOrPowerup { Type = boost, Count = reward.Amount };
                break;
            case RewardStack.RewardType.RestoreLives:
                // LifeRefill and PremiumSkin ignore Amount and keep the default Count of 1.
                lootReward = new LifeRefill();
                break;
            case RewardStack.RewardType.SpecificPowBoost:
                lootReward = new BoosterOrPowerup { Type = reward.PowBoostIfAny, Count = reward.Amount };
                break;
            case RewardStack.RewardType.Cat:
                lootReward = new PremiumSkin { Type = reward.PremiumCat };
                break;
        }

        // Null flows back for unhandled types, so callers must check the result.
        if (lootReward != null)
        {
            lootReward.SpriteDatabase = _spriteDatabase;
        }

        return lootReward;
    }
}
