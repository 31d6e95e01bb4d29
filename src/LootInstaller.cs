/*
 * Builds three fixed loot tables, one each for common, rare and epic, and binds each to the
 * Zenject container as a Loot[] keyed by its Rarity, so a consumer asks for a table by rarity id.
 * Each entry is also queued for injection so the container fills its own dependencies.
 * RewardStackToLootConverter is bound last as a single shared instance.
 */
using UnityEngine;
using Zenject;

public class LootInstaller : Installer<LootInstaller>
{
    public override void InstallBindings()
    {
        #region Common
        Loot[] commonLoot =
        {
            new Coins() { Count = 10 },
            new Lifes() { Count = 1, IsEligible = () => InitScript.Lifes == 3 || InitScript.Lifes == 4 },
            new BoosterOrPowerup() { Type = BoostType.Laser },
            new BoosterOrPowerup() { Type = BoostType.Mouse },
        };

        BindNRequest(commonLoot, Rarity.Common);
        #endregion
        #region Rare
        Loot[] rareLoot =
        {
            new Coins() { Count = 15 },
            new BoosterOrPowerup() { Type = BoostType.Duster },
            new BoosterOrPowerup() { Type = BoostType.Scoop },
            new BoosterOrPowerup() { Type = BoostType.Dynamite },
        };

        BindNRequest(rareLoot, Rarity.Rare);
        #endregion
        #region Epic
        Loot[] epicLoot =
        {
            new Coins() { Count = 25 },
            new Lifes() { Count = 5, IsEligible = () => InitScript.Lifes <= 2 },
            new BoosterOrPowerup() { Type = BoostType.Paw },
            new BoosterOrPowerup() { Type = BoostType.YarnBall },
        };

        BindNRequest(epicLoot, Rarity.Epic);
        #endregion
        Container.Bind<RewardStackToLootConverter>().AsSingle();
    }

    private void BindNRequest(Loot[] loot, Rarity rarity)
    {
        // The rarity id keeps the three Loot[] bindings apart.
        Container.BindInstance(loot).WithId(rarity);

        foreach(var l in loot)
        {
            Container.QueueForInject(l);
        }
    }
}
