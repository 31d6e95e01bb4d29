using UnityEngine;

// A premium cat's item set: tells which settings script the cat carries.
public class ItemSetPremium : ScriptableObject
{
    public PremiumCat m_Type;

    public PremiumCatSettings AddPremiumCatScript(GameObject _Target)
    {
        switch (m_Type)
        {
            case PremiumCat.Christmas:
                return _Target.AddComponent<PremiumCatChristmas>();
            case PremiumCat.Halloween:
                return _Target.AddComponent<PremiumCatHalloween>();
            default:
                return _Target.AddComponent<PremiumCatWelcome>();
        }
    }
}
