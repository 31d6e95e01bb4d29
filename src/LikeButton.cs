using UnityEngine;

public class LikeButton : MonoBehaviour
{
    #region Memebers
    string m_FacebookPageID = "YOUR_FACEBOOK_PAGE_ID";
    #endregion

    #region Custom methods
    public void OpenFacebookPage()
    {
		    Application.OpenURL("fb://page/" + m_FacebookPageID);
    }
    #endregion

}
