/*
 * Shows the player's profile picture, held in the static InitScript.profilePic, on a UI Image. On
 * enable, it applies any picture already loaded and listens for later loads. A logout clears the
 * stored picture but leaves the current sprite on screen.
 */
using UnityEngine.UI;
using UnityEngine;
using PRIRATRO;

public class PlayerAvatar : MonoBehaviour, IAvatarLoader {
    public Image image;

    void OnEnable()
    {
        NetworkManager.OnPlayerPictureLoaded += ShowPicture;
        NetworkManager.OnFBLogoutEvent += Logout;

        if(InitScript.profilePic != null && image.sprite != InitScript.profilePic) {
            image.sprite = InitScript.profilePic;
        }
    }

    void OnDisable()
    {
        NetworkManager.OnPlayerPictureLoaded -= ShowPicture;
        NetworkManager.OnFBLogoutEvent -= Logout;
    }

    public void ShowPicture()
    {
        image.sprite = InitScript.profilePic;
    }

    void Logout()
    {
        InitScript.profilePic = null;
    }
}
