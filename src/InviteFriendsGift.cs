/*
 * Hides a gift widget and reacts to each data sync. When friends were already invited, it hides
 * the gift and closes an open play-with-friends window. Otherwise it can grant a coin reward for
 * the first Facebook connection. Awake stores the instance in a static field so that the static
 * OnGiftReceived can reach it.
 */
using UnityEngine;


public class InviteFriendsGift : MonoBehaviour
{
	public static InviteFriendsGift Instance;

	#region Members
	[SerializeField]
	GameObject giftWrapper;
	#endregion
	#region Custom methods
	#endregion
	private void Awake()
	{
		Instance = this;
		giftWrapper.SetActive(false);
	}

	// Use this for initialization
	void Start()
	{
		if (NetworkManager.dataManager != null)
		{
			// Removing before adding keeps a single registration, since Start runs both from Unity
			// and from every OnEnable.
			NetworkManager.dataManager.OnDataSynched -= OnLoginCompleted;
			NetworkManager.dataManager.OnDataSynched += OnLoginCompleted;
		}
	}

	void OnEnable()
	{
		Start();
	}

	void OnDisable()
	{
		if (NetworkManager.dataManager != null)
			NetworkManager.dataManager.OnDataSynched -= OnLoginCompleted;
	}

	void TryShowGift()
	{
		if (!GameData.HasInvitedFriendsToPlay())
		{
		}
	}

	void OnLoginCompleted()
	{
		if (GameData.HasInvitedFriendsToPlay())
		{
			giftWrapper.SetActive(false);
			if (MonoBehaviourSingleton<MenuManager>.Instance.IsOpen<PlayWithFriendsWindow>())
			{
				MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<PlayWithFriendsWindow>().CloseWindow(false);
			}
		}
		else
		{
            if (GameData.IsFacebookLogged())
            {
			    TryShowGift();
            }

			// Pays only when no first connection is recorded and the network manager reports a
			// live Facebook login; the connection is recorded before the coins are added.
			if (!GameData.HasEstablishedFirstFBConnection() && NetworkManager.Instance.IsFBLoggedIn)
			{
				GameData.EstablishedFirstFBConnection(true, true);
                InitScript.Instance.AddCoins(ItemSource.facebookConnectionReward , FacebookManager.Instance.RewardFacebookConnection);
			}
		}
	}

	public static void OnGiftReceived()
	{
		Instance.giftWrapper.SetActive(false);
	}

	public void OnRewardSuccess()
	{
		giftWrapper.SetActive(false);
	}
}
