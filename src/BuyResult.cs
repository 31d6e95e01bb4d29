/*
 * Displays a purchase result message and, on closing, notifies a one-shot handler with true before
 * the base menu close runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuyResult : Menu
{
    public Text result;

    public delegate void OnClosed(bool b);
    public OnClosed OnCloseHandler;

    public void UpdateText(string _Texte)
    {
        result.text = _Texte;
    }

    public override void OnCloseButtonOrOverlayClicked()
    {
        if (OnCloseHandler != null)
        {
            OnCloseHandler(true);
            OnCloseHandler = null;
        }

        base.OnCloseButtonOrOverlayClicked();
    }
}
