/*
 * A row keeps its own selected flag and reports each click through the callbacks set by Init,
 * passing the friend id. OnAdd and OnRemove change only the flag and check mark, so the owning
 * list can set a row without a callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// One friend row of the invite list; its button (OnClick: OnClicked) toggles the selection.
public class FacebookFriendPrefab : MonoBehaviour
{
    public Text Name;
    [SerializeField] Image m_Picture;
    [SerializeField] GameObject m_CheckMark;

    [HideInInspector] public string FriendID;
    Action<string> m_OnSelect;
    Action<string> m_OnUnselect;
    bool m_Selected;

    public void Init(Sprite _Picture, string _Name, string _FriendID, Action<string> _OnSelect, Action<string> _OnUnselect)
    {
        m_Picture.sprite = _Picture;
        Name.text = _Name;
        FriendID = _FriendID;
        m_OnSelect = _OnSelect;
        m_OnUnselect = _OnUnselect;
    }

    public void OnClicked()
    {
        if (m_Selected)
        {
            OnRemove();
            // Init must have run first, since both callbacks are called without a null check.
            m_OnUnselect(FriendID);
        }
        else
        {
            OnAdd();
            m_OnSelect(FriendID);
        }
    }

    public void OnAdd()
    {
        m_Selected = true;
        m_CheckMark.SetActive(true);
    }

    public void OnRemove()
    {
        m_Selected = false;
        m_CheckMark.SetActive(false);
    }

    public void Reset()
    {
        OnRemove();
        m_Picture.sprite = null;
        Name.text = string.Empty;
        // Clearing the row for reuse fires no unselect callback.
        FriendID = null;
    }
}
