using System;
using UnityEngine;
using UnityEngine.UI;

namespace OBTETEC
{
    // Contact form: Send (the send button's OnClick) hands the message, with the player id, to the
    // mail client, then shows the feedback window.
    public class MailSupport : Menu
    {
        [SerializeField] InputField m_Message;
        [SerializeField] string m_Address;

        public void Send()
        {
            string body = m_Message.text + "\n\nID: " + NetworkManager.UserID;
            Application.OpenURL("mailto:" + m_Address + "?subject=Support&body=" + Uri.EscapeDataString(body));
            m_Message.text = string.Empty;
            MenuManager.Instance.CloseMenu(this);
            MenuManager.Instance.StackMenu<MailFeedback>().Init(true);
        }
    }
}
