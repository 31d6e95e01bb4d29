/*
 * Window that toggles between a Facebook connect prompt with gift visuals and an invite-friends
 * button. The choice depends on whether the first Facebook connection was made. While the window
 * is enabled it listens for data syncs, and CloseWindowInternal removes the listener. On a sync, a
 * first connection grants the connection coin reward once and switches to the invite view. The
 * window closes itself whenever friends have already been invited.
 */
using UnityEngine;

public class PlayWithFriendsWindow : Menu {

    [SerializeField] private RectTransform raysFacebookGift;
    [SerializeField] private RectTransform iconFacebookGift;

    public GameObject ConnectFacebook;
    public GameObject InviteFriends;

    protected override void OnEnable()
    {
        base.OnEnable();

        // dataManager may not exist yet, so the window subscribes only when it is available.
        if(NetworkManager.dataManager != null)
        {
            NetworkManager.dataManager.OnDataSynched += OnLoginCompleted;
        }
		// Once connected, the gift visuals and connect button are hidden in favor of the invite
		// button.
		if (GameData.HasEstablishedFirstFBConnection()) {
            raysFacebookGift.gameObject.SetActive(false);
            iconFacebookGift.gameObject.SetActive(false);
            InviteFriends.SetActive(true);
            ConnectFacebook.SetActive(false);
        }
		else
        {
            raysFacebookGift.gameObject.SetActive(true);
            iconFacebookGift.gameObject.SetActive(true);
            InviteFriends.SetActive(false);
            ConnectFacebook.SetActive(true);
        }

        // Players who already invited friends have nothing left to do here, so an open window
        // closes itself.
        if (GameData.HasInvitedFriendsToPlay())
        {
            if(MonoBehaviourSingleton<MenuManager>.Instance.IsOpen<PlayWithFriendsWindow>())
            {
                MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<PlayWithFriendsWindow>().OnCloseButtonOrOverlayClicked();
            }
        }
    }

	private void Start(){
	}

    protected override void CloseWindowInternal()
    {
        // Pairs with the subscription in OnEnable; dataManager is null-checked the same way.
        if(NetworkManager.dataManager != null)
        {
            NetworkManager.dataManager.OnDataSynched -= OnLoginCompleted;
        }
        base.CloseWindowInternal();
    }

    private void OnLoginCompleted()
    {
        //workflow to atribute reward
        if (!GameData.HasEstablishedFirstFBConnection())
        {
            GameData.EstablishedFirstFBConnection(true, true);
            // The coin amount comes from FacebookManager.RewardFacebookConnection.
            InitScript.Instance.AddCoins(ItemSource.facebookConnectionReward, FacebookManager.Instance.RewardFacebookConnection, null);
        }

        raysFacebookGift.gameObject.SetActive(false);
        iconFacebookGift.gameObject.SetActive(false);
        InviteFriends.SetActive(true);
        ConnectFacebook.SetActive(false);
        if (GameData.HasInvitedFriendsToPlay())
        {
            if (MonoBehaviourSingleton<MenuManager>.Instance.IsOpen<PlayWithFriendsWindow>())
            {
                MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<PlayWithFriendsWindow>().OnCloseButtonOrOverlayClicked();
            }
        }
    }

    public void ShowInviteFriendsMenu()
    {
        // The invite window is shown only when an InviteFriendsManager instance exists.
        if(InviteFriendsManager.Instance)
        {
            InviteFriendsManager.Instance.ShowInviteWindow();
        }
    }
}
