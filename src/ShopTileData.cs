/*
 * One shop offer: store product ids, display prefab, priority, rewards and conditions, plus price,
 * localized price strings and a menu flag.
 */
using System.Collections.Generic;

public class ShopTileData
{
    public int Id;
    public string ProductId;
    public string AlternativeProductIdUsedForPricing;
    public string Prefab;
    public int Priority;
    public List<RewardStack> Items = new List<RewardStack>();
    public List<Condition> Conditions;

    public float Price;
    public string LocalizedPrice;
    public string AlternativeProductLocalizedPrice;
    public bool ShownInMenu;
}
