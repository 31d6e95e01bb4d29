/*
 * Base for premium cat variants, each supplying its type, pillow name, availability, postcard and
 * obtain action; unlock state is looked up by type.
 */
using UnityEngine;

public abstract class PremiumCatSettings : MonoBehaviour
{
    public abstract PremiumCat GetPremiumCatType();
    public abstract string GetPillowName();
    public abstract void Obtain();
    public abstract bool IsAvailable();
    public abstract bool HasPostcard();

	public bool IsUnlocked()
	{
        return GameData.IsPremiumCatUnlocked(GetPremiumCatType());
	}


}
