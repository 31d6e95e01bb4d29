/*
 * Shop tile that exposes a main action button to subclasses and callers.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopInteractableTile : ShopTile {
    public Button MainActionButton;

    private void Start() {
    }

    private void Update() {
    }
}
