/// <summary>
/// One reward of a given kind and amount, with the boost or premium cat it names where the kind
/// needs one. Each factory fills only the fields its kind uses and leaves the others at their
/// default 0, so a coin reward's PremiumCat reads Welcome. MakeGeneric casts raw integers to the
/// enums: (3, 2, 0) gives two RandomPowerup rewards with BoostType value 0. Infinite lives keep
/// their minutes in Amount. Restore-lives and cat rewards always have Amount 1.
/// </summary>
public class RewardStack
{
    public enum RewardType
    {
        Coins,
        InfiniteLives,
        RestoreLives,
        RandomPowerup,
        RandomBooster,
        SpecificPowBoost,
        Cat
    }

    public RewardType Type;
    public int Amount;
    public BoostType PowBoostIfAny;
    public PremiumCat PremiumCat;

    public static RewardStack MakeGeneric(int _Type, int _Amount, int _PowBoost)
    {
        return new RewardStack { Type = (RewardType)_Type, Amount = _Amount, PowBoostIfAny = (BoostType)_PowBoost };
    }

    public static RewardStack MakeCoins(int _Amount)
    {
        return new RewardStack { Type = RewardType.Coins, Amount = _Amount };
    }

    public static RewardStack MakeInfiniteLives(int minutes)
    {
        return new RewardStack { Type = RewardType.InfiniteLives, Amount = minutes };
    }

    public static RewardStack MakeRestoreLives()
    {
        return new RewardStack { Type = RewardType.RestoreLives, Amount = 1 };
    }

    public static RewardStack MakeRandomPowerup(int _Amount)
    {
        return new RewardStack { Type = RewardType.RandomPowerup, Amount = _Amount };
    }

    public static RewardStack MakeRandomBooster(int _Amount, bool _CouldBeSuperKitty)
    {
        return new RewardStack { Type = RewardType.RandomBooster, Amount = _Amount };
    }

    public static RewardStack MakePowBoost(BoostType _Type, int _Amount)
    {
        return new RewardStack { Type = RewardType.SpecificPowBoost, Amount = _Amount, PowBoostIfAny = _Type };
    }

    public static RewardStack MakePremiumCat(PremiumCat _Cat)
    {
        return new RewardStack { Type = RewardType.Cat, Amount = 1, PremiumCat = _Cat };
    }
}
