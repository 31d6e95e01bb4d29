/*
 * Defines reward items that can name, caption, picture and grant themselves: a base class with
 * defaults, plus subclasses for boosts, coins, lives, life refills, charms, premium skins and
 * timed infinite lives. Each subclass overrides GetName. Most subclasses grant through a game-wide
 * service, while the charm saves through its own charm. The base Obtain does nothing, and the base
 * sprite lookup needs SpriteDatabase set first.
 */
using I2.Loc;
using System;
using UnityEngine;
using Zenject;

public class Loot
{
    [Inject]
    public SpriteDatabase SpriteDatabase;

    public int Count = 1;
    /// <summary>
    /// LootManager checks this filter before a pool entry may be rolled. The default lets every
    /// entry through.
    /// </summary>
    public Func<bool> IsEligible = () => true;

    public virtual string GetName()
    {
        return GetType().Name;
    }

    public virtual string GetText()
    {
        return "x" + Count;
    }

    public virtual Sprite GetSprite()
    {
        // The name must match a RewardSprites member exactly, or Enum.Parse throws. LifeRefill
        // reuses "Lifes" and so resolves the same sprite.
        return SpriteDatabase.Get((RewardSprites)Enum.Parse(typeof(RewardSprites), GetName()));
    }

    public virtual StarChestCard GetCardPrefab()
    {
        return Resources.Load<StarChestCard>("StarChestCards/StarChest Card");
    }

    public virtual void Obtain(Vector3? position = null)
    {
        
    }
}

public class BoosterOrPowerup : Loot
{
    public BoostType Type;

    public override string GetName()
    {
        return Type.ToString();
    }

    public override Sprite GetSprite()
    {
        return MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<BoostShop>().GetBoostSprite(Type);
    }

    public override void Obtain(Vector3? position = null)
    {
        InitScript.Instance.AddBoost(ItemSource.mapChest, Type, Count);
    }
}

public class Coins : Loot
{
    public override string GetName()
    {
        return "Coins";
    }

    public override void Obtain(Vector3? position = null)
    {
        InitScript.Instance.AddCoins(ItemSource.mapChest, Count, position, 0f, Count, -1f);
    }
}

public class Lifes : Loot
{
    public override string GetName()
    {
        return "Lifes";
    }

    public override void Obtain(Vector3? position = null)
    {
        InitScript.Instance.AddLife(Count);
    }
}

public class LifeRefill : Loot
{
    public override string GetName()
    {
        return "Lifes";
    }

    public override void Obtain(Vector3? position = null)
    {
        // Ignores Count and restores lives for the current item source context.
        InitScript.Instance.RestoreLifes(InitScript.Instance.ItemSourceContext);
    }
}

public class CharmLoot : Loot
{
    public OBTETEC.Charms.Charm InnerCharm;
    public delegate void HandleObtain(float previousFillValue, float currentFillValue, bool levelUp);

    public HandleObtain OnObtain;

    public override string GetName()
    {
        return InnerCharm.GetName();
    }

    public override Sprite GetSprite()
    {
        return InnerCharm.GetSprite(true);
    }

    public override StarChestCard GetCardPrefab()
    {
        return Resources.Load<StarChestCard>("StarChestCards/StarChest Card Charm");
    }

    public override void Obtain(Vector3? position = null)
    {
        // Fill is duplicates over the goal within the current level; for example, 3 of 10 gives
        // 0.3. The float cast avoids integer division to 0.
        float previousFillValue = InnerCharm.GetCurrentDuplicatesRelativeToCurrentLevel() / (float)InnerCharm.GetGoalRelativeToCurrentLevel();
        // Fill is read before and after adding, so the card can animate between the two values.
        // The returned flag is passed on as levelUp.
        bool levelUp = InnerCharm.AddDuplicatesAndSave(Count);

        float currentFillValue = InnerCharm.GetCurrentDuplicatesRelativeToCurrentLevel() / (float)InnerCharm.GetGoalRelativeToCurrentLevel();

        // OnObtain is called without a null check, so a handler must be attached first, as
        // StarChestCardCharm.Turn does.
        OnObtain(previousFillValue, currentFillValue, levelUp);
    }
}

public class PremiumSkin : Loot
{
    public PremiumCat Type;

    public override string GetName()
    {
        return "PremiumCat_" + Type.ToString();
    }

    public override string GetText()
    {
        return "";
    }

    public override StarChestCard GetCardPrefab()
    {
        return Resources.Load<StarChestCard>("StarChestCards/StarChest Card Skin");
    }

    public override Sprite GetSprite()
    {
        return PremiumCatManager.GetCatSprite(Type);
    }

    public override void Obtain(Vector3? position = null)
    {
        GameData.UnlockPremiumCat(Type.ToString(), false);
        // Queues the cat selector menu after the unlock.
        MonoBehaviourSingleton<MenuManager>.Instance.QueueMenu<CatSelectorMenu>(true);
    }
}

public class InfiniteLifes : Loot
{
    public override string GetName()
    {
        return "InfiniteLifes";
    }

    public override string GetText()
    {
        // Count is divided by 60 and truncated: 150 gives "2 Hours", 90 gives "1 Hour", and 0 to
        // 59 give 0 with the singular word.
        int hours = Count / 60;
        return hours + " " + (hours <= 1 ? ScriptLocalization.Hour : ScriptLocalization.Hours);
    }

    public override void Obtain(Vector3? position = null)
    {
        InitScript.Instance.SetInfiniteLivesEndTime(InitScript.Instance.ItemSourceContext, Count);
    }
}
