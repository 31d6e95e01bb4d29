/*
 * Share-result menu that notifies an optional listener once when it is closed by its close button
 * or overlay.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShareResult : Menu {

    public Text result;

    public delegate void OnClosed(bool b);
    public OnClosed OnCloseHandler;

    public override void OnCloseButtonOrOverlayClicked()
    {
        // The handler is cleared after being called with true, so a later close does not call it
        // again until a new one is assigned.
        if (OnCloseHandler != null)
        {
            OnCloseHandler(true);
            OnCloseHandler = null;
        }
        base.OnCloseButtonOrOverlayClicked();
    }
}
