/*
 * A buyable shop tile whose Start and Update hooks are empty.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using Zenject;

public class ShopRegularTile : ShopBuyableTile
{
    void Start()
    {
    }

    void Update()
    {
    }
}
