/*
 * Fetches the player's invitable Facebook friends through FacebookManager, parses the Graph JSON
 * reply into InvitableFriendData entries, then downloads their profile pictures one by one in a
 * recursive coroutine. While a LoadingCat menu is shown, WaitToShowWindow polls
 * areEnoughPicturesLoaded and then stacks the invite window. That flag is raised when a set number
 * of pictures have loaded, when every picture has been tried, or when the list comes back empty.
 * SendInvitations logs an app event, sends the requests and shows the outcome, granting a reward
 * the first time an invitation succeeds. Disabling the component sets isLeaving and stops its
 * coroutines.
 */
using UnityEngine;
using System.Collections.Generic;
using Facebook.Unity;
using System;
using System.Collections;

[Serializable]
public class InvitableFriendData
{
	public bool isPictureSilhouette;
	public string inviteTokenID;
	public string name;
	public string pictureURL;
	public Sprite sprite;
}

public class InviteFriendsManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so the most recently awakened instance is the one other code reaches.
    /// </summary>
    public static InviteFriendsManager Instance;

	[HideInInspector]
	[SerializeField]
	public List<InvitableFriendData> invitableFriendsData = new List<InvitableFriendData>();
	private Sprite tmp_profilePicture = new Sprite();
	private bool areEnoughPicturesLoaded = false;
	private bool isLeaving = false;
	/// <summary>
	/// Lowered to the friend count once friends arrive, so a short list can still reach it: 6 with
	/// 4 friends becomes 4.
	/// </summary>
	[SerializeField] private int requiredPreloadedPicturesCount = 6;
	private int loadedFriendsProfile = 0;

	/// <summary>
	/// The setter only ever raises areEnoughPicturesLoaded and never clears it; with a threshold of
	/// 6, going from 5 to 6 sets the flag.
	/// </summary>
	private int LoadedFriendsProfiile
	{
		get { return loadedFriendsProfile; }
		set
		{
			if (loadedFriendsProfile != value)
			{
				if (value >= requiredPreloadedPicturesCount && !areEnoughPicturesLoaded)
					areEnoughPicturesLoaded = true;
				
				loadedFriendsProfile = value;
			}

		}
	}


	private void Awake()
    {
        Instance = this;
        // Keeps this object, and with it the cached friend list and sprites, alive across scene
        // loads.
        DontDestroyOnLoad(this);
    }


	private void OnDisable()
	{
		// isLeaving is not reset elsewhere in this class, so any LoadAllPictures started after
		// this returns at its first step.
		StopLoadingAllPictures();
	}


    public void RetrieveInvitableFriendsData()
    {
		FacebookManager.Instance.RequestInvitableFriends( delegate (IGraphResult result) {

			// The list is cleared as soon as the reply arrives, before the reply is checked for
			// errors.
			invitableFriendsData.Clear();

			if (string.IsNullOrEmpty (result.Error) && !string.IsNullOrEmpty (result.RawResult)) { //if no errors

				JSONObject jsonFriendsData = new JSONObject (result.RawResult);

				foreach (JSONObject friend in jsonFriendsData.GetField("data").list) {
					string token = friend.GetField ("id").str;
					string name = friend.GetField ("name").str;
					bool isPictureSilhouette = friend.GetField ("picture").GetField ("data").GetField ("is_silhouette").b;
					// Backslashes are stripped from the URL before it is stored.
					string pictureURL = friend.GetField ("picture").GetField ("data").GetField ("url").str.Replace("\\","");

					InvitableFriendData tmp = new InvitableFriendData {
						inviteTokenID = token,
						name = name,
						isPictureSilhouette = isPictureSilhouette,
						pictureURL = pictureURL
					};
					invitableFriendsData.Add (tmp);
				}

				// An empty list sets the flag directly, because no picture load will ever run to
				// set it.
				if (invitableFriendsData.Count == 0)
					areEnoughPicturesLoaded = true;
				else
				{
					requiredPreloadedPicturesCount = Math.Min(requiredPreloadedPicturesCount,invitableFriendsData.Count);
					StartCoroutine (LoadAllPictures(0));
				}
					

			} else {
				if (!string.IsNullOrEmpty (result.Error)) {
					Debug.Log ("ERROR on:" + result.Error);
				} else if (string.IsNullOrEmpty (result.RawResult)) {
					Debug.Log ("ERROR on InvitableFriendsRequest Result");
				}
				MonoBehaviourSingleton<MenuManager>.Instance.CloseMenu<LoadingCat>();
			}
		});
    }

	/// <summary>
	/// Handles the entry at index treated, then starts a nested call for treated+1 and waits on it,
	/// so pictures download strictly in list order. Entries that already have a sprite are skipped
	/// without a request.
	/// </summary>
	private IEnumerator LoadAllPictures(int treated)
	{
		if(isLeaving)
			yield break;

		if (treated < invitableFriendsData.Count)
        {
			if (invitableFriendsData [treated].sprite == null) {
				yield return new WaitForEndOfFrame ();
				WWW www = new WWW (invitableFriendsData [treated].pictureURL);
				yield return www;

				// A failed download is logged and not counted, so only successes move
				// LoadedFriendsProfiile toward the threshold.
				if (string.IsNullOrEmpty (www.error) && www.texture != null) {

					try {
						// The sprite covers the whole texture, with its pivot at the bottom-left
						// corner and 1 pixel per unit.
						tmp_profilePicture = Sprite.Create (www.texture, new Rect (0, 0, www.texture.width, www.texture.height), new Vector2 (0.0f, 0.0f), 1f);
					} catch {
					}

	                invitableFriendsData[treated].sprite = new Sprite();
	                invitableFriendsData [treated].sprite = tmp_profilePicture;
					LoadedFriendsProfiile += 1;
				}
				else {
					Debug.Log ("<color=#ffff00ff>Can't load picture at: </color>" + www.url);
				}

				www = null;
            }
		}
        // With 3 friends, the call with treated = 3 lands here and marks loading as done even if
        // some pictures failed.
        if(treated >= invitableFriendsData.Count)
		{
			// Every picture has been tried, so the window may open even if some failed.
			areEnoughPicturesLoaded = true;
			yield break;
		}

		yield return StartCoroutine (LoadAllPictures(treated+1));

	}
		
	private IEnumerator WaitToShowWindow()
	{
		// Polls once per frame until the flag is up.
		while (!areEnoughPicturesLoaded)
			yield return null;

		yield return null;

		MonoBehaviourSingleton<MenuManager>.Instance.CloseMenu<LoadingCat> ();

		// Init is called only when there are friends to list.
		if(invitableFriendsData.Count <= 0)
		{
			MonoBehaviourSingleton<MenuManager>.Instance.StackMenu<InviteFriendsWindow> ();
		}
		else
		{
			MonoBehaviourSingleton<MenuManager>.Instance.StackMenu<InviteFriendsWindow> ().Init();
		}			
	}

    public void ShowInviteWindow()
    {
        MonoBehaviourSingleton<MenuManager>.Instance.CloseMenu<PlayWithFriendsWindow> ();
		MonoBehaviourSingleton<MenuManager>.Instance.StackMenu<LoadingCat>();

		// The request runs only when the list is empty, so later calls reuse the cached friends
		// and their sprites.
		if (invitableFriendsData.Count <= 0)
			RetrieveInvitableFriendsData ();

	    // Started whether or not a request was sent; with a cached list the flag may already be
	    // set.
	    StartCoroutine (WaitToShowWindow ());
    }

	private void StopLoadingAllPictures()
	{
		isLeaving = true;
		StopAllCoroutines();
	}


	public void SendInvitations(List<string> selectedFriendsToken)
	{
		Debug.Log ("about to INVITE: " + selectedFriendsToken.Count + " friends!");

		// The number of selected friends is passed as the event's value to sum.
		FB.LogAppEvent (
			"fb_mobile_invite", //eventName: A defined event name.
            (float?)selectedFriendsToken.Count,//float? valueToSum: The value to associate with the event.
            null //Dictionary<string, object > parameters: A Dictionary of paramatters describing the event.)
        );

		FacebookManager.Instance.SendInvitations (selectedFriendsToken, delegate (IAppRequestResult result) {
			
			Debug.Log ("INVITED: " + selectedFriendsToken.Count + " friends!");

			// Checked in order: cancelled, then error, then a non-empty raw result; a reply
			// matching none of these shows no result window.
			if (result.Cancelled)
			{
				Debug.Log("cancel on<color=magenta> INVITATION</color>: \n" +result.Error);
				MonoBehaviourSingleton<MenuManager>.Instance.StackMenu<RequestResultsWindow>().SetUp(I2.Loc.ScriptLocalization.InvitationCancelled, 0);
			}
            else if (!string.IsNullOrEmpty(result.Error))
            {
                Debug.Log("error on<color=magenta> INVITATION</color>: \n" + result.Error);
                MonoBehaviourSingleton<MenuManager>.Instance.StackMenu<RequestResultsWindow>().SetUp(I2.Loc.ScriptLocalization.InvitationError, -1);
			}
            else if (!string.IsNullOrEmpty(result.RawResult))
            {
				// The reward is granted only once, guarded by the flag GameData keeps.
				if (!GameData.HasInvitedFriendsToPlay ()) {
					GameData.InvitedFriendsToPlay (true,true);
					InviteFriendsGift.Instance.OnRewardSuccess ();
				}

                MonoBehaviourSingleton<MenuManager>.Instance.StackMenu<RequestResultsWindow>().SetUp(I2.Loc.ScriptLocalization.InvitationSuccess, 1);
            }
		});

		// Runs once FacebookManager.SendInvitations returns, whether or not the result callback
		// has run yet.
		MonoBehaviourSingleton<MenuManager>.Instance.CloseMenu<InviteFriendsWindow>();

    }
}

public class InvitableItem
{
    /// <summary>
    /// Starts at -1, which is not a valid index into invitableFriendsData.
    /// </summary>
    public int InvitableFriendIndex = -1;
    public GameObject cellContainer;

}
