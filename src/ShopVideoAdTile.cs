/*
 * Tile type for the rewarded video ad; it adds nothing to ShopInteractableTile.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class ShopVideoAdTile : ShopInteractableTile
{
}
