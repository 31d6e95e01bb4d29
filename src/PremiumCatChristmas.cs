/*
 * Christmas premium cat: available when the Christmas package is, has no postcard, and obtaining
 * it hides the cats and waits on the Christmas package menu.
 */
using UnityEngine;

public class PremiumCatChristmas : PremiumCatSettings
{
    public override bool IsAvailable()
    {
        return GameData.ChristmasPackageAvailable();
    }

    public override PremiumCat GetPremiumCatType()
    {
        return PremiumCat.Christmas;
    }

    public override string GetPillowName()
    {
        return "UI_Support_Cat_08";
    }

    public override void Obtain()
    {
        MenuManager.Instance.GetMenu<CatSelectorMenu>().HideCatsAndWait<ChristmasPackageMenu>();
    }

    public override bool HasPostcard()
    {
        return false;
    }
}
