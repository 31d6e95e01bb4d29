/*
 * Serializable shop entry pairing a booster count and icon with a coin price.
 */
using System;
using UnityEngine;

[Serializable]
public class BoostProduct
{
    public int count;
    public Sprite icon;
    public int CoinPrice;
}
