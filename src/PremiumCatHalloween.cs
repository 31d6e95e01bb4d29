/*
 * Halloween premium cat: available when the Halloween package is, has no postcard, and obtaining
 * it hides the cats and waits on the Halloween package menu.
 */
using UnityEngine;

public class PremiumCatHalloween : PremiumCatSettings
{
    public override bool IsAvailable()
    {
        return GameData.HalloweenPackageAvailable();
    }

    public override PremiumCat GetPremiumCatType()
    {
        return PremiumCat.Halloween;
    }

    public override string GetPillowName()
    {
        return "UI_Support_Cat_06_B";
    }

    public override void Obtain()
    {
        MenuManager.Instance.GetMenu<CatSelectorMenu>().HideCatsAndWait<HalloweenPackageMenu>();
    }

    public override bool HasPostcard()
    {
        return false;
    }
}
