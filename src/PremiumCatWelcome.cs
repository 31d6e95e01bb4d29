/*
 * Welcome premium cat: available when the Welcome package is, has no postcard, and obtaining it
 * hides the cats and waits on the Welcome package menu.
 */
using UnityEngine;

public class PremiumCatWelcome : PremiumCatSettings
{
    public override bool IsAvailable()
    {
        return GameData.WelcomePackageAvailable();
    }

    public override PremiumCat GetPremiumCatType()
    {
        return PremiumCat.Welcome;
    }            

     public override string GetPillowName()
     {
         return "UI_Support_Cat_07";
     }

     public override void Obtain()
     {
         MenuManager.Instance.GetMenu<CatSelectorMenu>().HideCatsAndWait<WelcomePackageMenu>();
     }

    public override bool HasPostcard()
    {
        return false;
    }
}
