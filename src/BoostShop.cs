/*
 * Shows one boost for sale and buys it with coins, and also supplies boost names, descriptions,
 * sprites and random boost picks. SetBoost fills the texts from boostProducts and the localized
 * strings and remembers the type. The buy button reads count and price back from those texts and
 * passes them to BuyBoost, which either opens the coin shop or spends coins, grants the boosts and
 * closes the menu.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BoostShop : Menu
{
	public Image icon;
	public Text nameText;
	public Text descriptionText;
	public Text countText;
	public Text priceText;

	private BoostType boostType;

	/// <summary>
	/// Indexed by the integer value of BoostType, so entries must follow the enum order.
	/// </summary>
	public List<BoostProduct> boostProducts = new List<BoostProduct>();

	public void SetBoost(BoostType _boostType)
	{
		boostType = _boostType;

		gameObject.SetActive(true);
        
        icon.sprite = boostProducts[(int)_boostType].icon;

		nameText.text = Capitalize(GetBoostName(_boostType));
		descriptionText.text = GetBoostDescription(_boostType);

        // BuyBoostButton later strips this "x" prefix to recover the count, so "x3" gives 3.
        countText.text = "x" + boostProducts[(int)_boostType].count;
        priceText.text = boostProducts[(int)_boostType].CoinPrice.ToString();
    }

	public Sprite GetBoostSprite(BoostType _boostType)
	{
		return boostProducts[(int)_boostType].icon;
	}

	public string Capitalize(string _Value)
	{
		return FirstLetterToUpper(_Value);
	}

	public string GetBoostName(BoostType _boostType)
	{
		switch (_boostType)
		{
			case BoostType.Duster: return I2.Loc.ScriptLocalization.DusterName;
			case BoostType.Dynamite: return I2.Loc.ScriptLocalization.DynamiteName;
			case BoostType.Laser: return I2.Loc.ScriptLocalization.LaserName;
			case BoostType.Mouse: return I2.Loc.ScriptLocalization.MouseName;
			case BoostType.Paw: return I2.Loc.ScriptLocalization.PawName;
			case BoostType.Scoop: return I2.Loc.ScriptLocalization.ScoopName;
			case BoostType.Swap: return I2.Loc.ScriptLocalization.SwapName;
			case BoostType.YarnBall: return I2.Loc.ScriptLocalization.YarnBallName;
		}

		// Types without a case here, such as SuperKitty, get the localized error text.
		return I2.Loc.ScriptLocalization.Error;
	}

	public string GetBoostDescription(BoostType _boostType)
	{
		switch (_boostType)
		{
			case BoostType.Duster: return I2.Loc.ScriptLocalization.DusterDescription;
			case BoostType.Dynamite: return I2.Loc.ScriptLocalization.DynamiteDescription;
			case BoostType.Laser: return I2.Loc.ScriptLocalization.LaserDescription;
			case BoostType.Mouse: return I2.Loc.ScriptLocalization.MouseDescription;
			case BoostType.Paw: return I2.Loc.ScriptLocalization.PawDescription;
			case BoostType.Scoop: return I2.Loc.ScriptLocalization.ScoopDescription;
			case BoostType.Swap: return I2.Loc.ScriptLocalization.SwapDescription;
			case BoostType.YarnBall: return I2.Loc.ScriptLocalization.YarnBallDescription;
		}

		return I2.Loc.ScriptLocalization.Error;
	}

	/// <summary>
	/// Walks every value below BoostType.Count in enum order and keeps the unlocked ones.
	/// SuperKitty is kept only when the flag is true, which defaults to false here but to true in
	/// GetRandomBoost.
	/// </summary>
	public BoostType[] GetAvailableBoosters(bool _CouldBeSuperKitty = false)
	{
		List<BoostType> boosterTypes = new List<BoostType>();

		for (int i = 0; i < (int)BoostType.Count; i++)
		{
			BoostType booster = (BoostType)i;
			if (GameData.IsBoosterUnlocked(booster))
			{
				if (booster == BoostType.SuperKitty
				&& !_CouldBeSuperKitty)
					continue;

				boosterTypes.Add(booster);
			}
		}

		return boosterTypes.ToArray();
	}


	public BoostType GetRandomBoost(bool powerup, bool _CouldBeSuperKitty = true)
	{
		if (powerup)
			return (BoostType)UnityEngine.Random.Range((int)BoostType.Duster, (int)BoostType.DoubleClick + 1);
		else
		{
			BoostType[] availableBoosters = GetAvailableBoosters(_CouldBeSuperKitty);
			int randomIdx = UnityEngine.Random.Range(0, availableBoosters.Length);
			return availableBoosters[randomIdx];
		}
	}

	public void BuyBoostButton(GameObject button)
	{
		int count = int.Parse(countText.text.Replace("x", string.Empty));
		int price = int.Parse(priceText.text);

        BuyBoost(boostType, price, count);
	}

    private string FirstLetterToUpper(string str)
    {
        if (str == null)
            return null;

        // Length 0 or 1 takes the ToUpper path below, so "a" becomes "A", while "duster" becomes
        // "Duster" here.
        if (str.Length > 1)
            return char.ToUpper(str[0]) + str.Substring(1);

        return str.ToUpper();
    }

    public void BuyBoost(BoostType boostType, int price, int count)
    {
        // When coins fall short, the coin shop opens instead, and nothing is spent and this menu
        // stays open.
        if (InitScript.Coins < price)
        {
            MonoBehaviourSingleton<MenuManager>.Instance.DisplayCoinsShop();
            return;
        }
            

        InitScript.Instance.SpendCoins(boostType.ToString(), price);
        
        InitScript.Instance.BuyBoost(boostType, price, count);

        OnCloseButtonOrOverlayClicked();
    }
}
