using System;
using UnityEngine;

// Panel shown when a cat is unlocked; its button (OnClick: OnContinueClicked) runs the callback once.
public class CatUnlockedBehaviour : MonoBehaviour
{
    Action m_Callback;

    public void SetCallback(Action _Callback)
    {
        m_Callback = _Callback;
    }

    public void OnContinueClicked()
    {
        Action callback = m_Callback;
        m_Callback = null;
        if (callback != null)
        {
            callback();
        }
    }
}
