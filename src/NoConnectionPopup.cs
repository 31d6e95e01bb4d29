/*
 * Popup for a lost connection. IsFacebookIssue shows the Facebook-specific message when true and
 * the general message otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class NoConnectionPopup : Menu
{
    public Text FacebookIssueText;

    public Text GeneralIssueText;

    public void IsFacebookIssue(bool _FacebookIssue)
    {
        FacebookIssueText.gameObject.SetActive(_FacebookIssue);
        GeneralIssueText.gameObject.SetActive(!_FacebookIssue);
    }
}
