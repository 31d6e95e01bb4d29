/*
 * Forwards Facebook login (passing false), logout and friend-invite requests to the
 * FacebookManager singleton through parameterless public methods.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class GUIEvents : MonoBehaviour
{
    #region Custom Methods
    public void FaceBookLogin()
    {
        FacebookManager.Instance.CallFBLogin(false);
    }
    public void FaceBookLogout()
    {
        FacebookManager.Instance.CallFBLogout();
    }

    public void InviteFriends()
    {
        FacebookManager.Instance.OpenInviteFriendsWindow();
    }
    #endregion
}
