/*
 * Wraps the Facebook SDK for the game: SDK start-up, login with read permissions, logout,
 * life-related app requests, and loading the player's and friends' pictures. A singleton that
 * survives scene loads starts FB.Init in Awake, and its completion may start an automatic login. A
 * login runs an internet check, then either a permission check or the login dialog, and ends in
 * FacebookLogged or FacebookIssue. If the game scene is not loaded yet, the outcome is stored in
 * m_ConnectionError or m_ConnectionSuccess and replayed by OnSceneLoaded while m_Initializing is
 * still set. Results go into static fields here and into NetworkManager and InitScript.
 */
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using Newtonsoft.Json.Linq;
using I2.Loc;
using System;

public class FacebookManager : MonoBehaviour
{
	public static FacebookManager Instance
	{
		get
		{
			// AddComponent runs Awake right away, so the new component sets m_Instance, starts the
			// SDK and subscribes to sceneLoaded before this returns.
			if (m_Instance == null)
			{
				m_Instance = new GameObject("FacebookManager").AddComponent<FacebookManager>();
			}
			return m_Instance;
		}
	}

	public string ApplinkURL { get; private set; }
	public string GeneralAppLink { get { return generalAppLink; } }
	// The default facebook reward when connecting for the first time
	public int RewardFacebookConnection { get { return facebookConnectionReward; } }


	private const string generalAppLink = "https://fb.me/YOUR_APP_LINK_ID";
	private const int facebookConnectionReward = 25;

	/// <summary>
	/// Set when FB.Init is called and kept set through an automatic login, until a login outcome is
	/// handled inside the game scene; OnSceneLoaded replays stored outcomes only while it is true.
	/// </summary>
	private bool m_Initializing = false;
	private bool m_ConnectionError = false;
	private bool m_ConnectionSuccess = false;
	public string websiteURL = "https://www.game-site.example/";

	// Data keys for app requests
	private const string c_SendLifeData = "SendLife";
	private const string c_SendLifeBackData = "SendLifeBack";
	private const string c_AskLifeData = "AskLife";

	/// <summary>
	/// Set by CallFBLogout so the next load of the game scene shows the disconnected window;
	/// ShowDisconnectedWindow clears it.
	/// </summary>
	bool m_reloadFromDisconnection = false;


	/// <summary>
	/// Shared list that GetFriend and RequestFriendsCallback search by FacebookID; no entries are
	/// added in this class.
	/// </summary>
	public static List<FriendData> Friends = new List<FriendData>();

	public static string userID;

	private static FacebookManager m_Instance;

	void Awake()
	{
		// Assigning here also covers a manager placed in a scene rather than one created by
		// Instance; the sceneLoaded subscription is removed in OnDestroy.
		m_Instance = this;
		DontDestroyOnLoad(this);
		CallFBInit();

		SceneManager.sceneLoaded += OnSceneLoaded;
	}

	void OnDestroy()
	{
		SceneManager.sceneLoaded -= OnSceneLoaded;
	}


	public void InitEvent ()
    {
		// Each call adds another subscription, so calling this twice fetches the name twice per
		// login event.
		NetworkManager.OnFBLoginEvent += GetUserName;
    }

	public FriendData GetCurrentUserAsFriend()
	{
		return new FriendData
		{
			FacebookID = NetworkManager.facebookUserID,
			userID = NetworkManager.UserID,
			picture = InitScript.profilePic
		};
	}

	public void CallFBInit()
	{
		// When the SDK is already initialized, OnInitComplete is called directly so the
		// automatic-login check still runs; otherwise FB.Init calls it later.
		if (!FB.IsInitialized)
		{
			FB.Init(OnInitComplete, null);
			m_Initializing = true;
		}
		else
		{
			FB.ActivateApp();
			OnInitComplete();
		}
	}

	public void CallFBLogin (bool _Automatic = false)
	{
		// Show loading popup
		if (IsGameSceneLoaded())
		{
			MenuManager.Instance.StackMenu<LoadingCat>();
		}

		// Do not want to be asked for connection when logging in with FB
		if (!_Automatic)
		{
			NetworkDataManager.AskingConnection = true;
		}
		// The 10-second connection check decides the next step in OnCheckConnectionDone.
		StartCoroutine(NetworkManager.CheckInternetConnection(10f, new Action<bool>(OnCheckConnectionDone)));
	}

	public void CallFBLoginForPublish(FacebookDelegate<ILoginResult> _Callback)
	{
		var permissions = new List<string> { "publish_actions" };
		FB.LogInWithPublishPermissions(permissions, _Callback);
	}

	public void CallFBLogout()
	{
		// Stored login flags are cleared before the SDK logout and the reload of the "game" scene,
		// so the reloaded scene starts logged out.
		NetworkDataManager.AskingConnection = false;

		GameData.LogToFacebook(false);
		GameData.SetFacebookAutoLogin(false);
		FB.LogOut();
		NetworkManager.Instance.IsFBLoggedIn = false;
		OBTETEC.GameLoop.State = GameState.None;
		SceneManager.LoadScene("game");
		// SceneManager.LoadScene finishes on a later frame, so this flag is already set when
		// OnSceneLoaded runs for the reloaded scene.
		m_reloadFromDisconnection = true;
	}

	public void RequestInvitableFriends(FacebookDelegate<IGraphResult> _Callback)
    {
		// Requires AccessToken.CurrentAccessToken to be set; the limit asks for up to 5000 friends
		// in one page.
		FB.API("/" + AccessToken.CurrentAccessToken.UserId + "/invitable_friends?limit=5000", HttpMethod.GET, _Callback);
    }

	public void SendInvitations (List<string> _FriendsID, FacebookDelegate<IAppRequestResult> _Callback)
    {
		string message = ScriptLocalization.ComeAndJoinMe;

        // Build the request and start it
        FB.AppRequest (message, _FriendsID, default(List<object>), default(List<string>), default(int?), string.Empty, string.Empty, _Callback);
    }

	// Gets a friend from its Facebook ID
	private FriendData GetFriend (string facebookID)
    {
		// Returns the first friend with a matching ID; a missing ID throws instead of returning
		// null.
		FriendData friend = Friends.Find(T => T.FacebookID == facebookID);

		if (friend != null)
        {
			return friend;
        }
		else
        {
			throw new Exception("Friend with ID " + facebookID + " not found");
        }
    }

	public void OpenInviteFriendsWindow()
	{
		InviteFriendsManager.Instance.ShowInviteWindow();
	}

    /// <summary>
    /// Sends a request with the transmission type determining its data
    /// </summary>
    /// <param name="_FriendsID"></param>
    /// <param name="_Type"></param>
    /// <param name="_Callback"></param>
    public void SendRequest(List<string> _FriendsID, LifeTransmissionType _Type, FacebookDelegate<IAppRequestResult> _Callback) {

		// Sent and SentBack log the same event and message and differ only in the data key. A type
		// that matches no branch sends the request with an empty message and key. The friend count
		// is the event value, e.g. asking 3 friends logs the asklife event with 3.
		string dataKey = string.Empty;
		string message = string.Empty;

		// Send/back
		if (_Type == LifeTransmissionType.Sent)
		{
			FB.LogAppEvent("fb_mobile_request_sendlife", _FriendsID.Count);
			dataKey = c_SendLifeData;
			message = ScriptLocalization.HereAreSomeLives;
		}
		else if (_Type == LifeTransmissionType.SentBack)
		{
			FB.LogAppEvent("fb_mobile_request_sendlife", _FriendsID.Count);
			dataKey = c_SendLifeBackData;
			message = ScriptLocalization.HereAreSomeLives;
		}
		// Ask
		else if (_Type == LifeTransmissionType.Asked)
        {
			FB.LogAppEvent("fb_mobile_request_asklife", _FriendsID.Count);
			dataKey = c_AskLifeData;
            message = ScriptLocalization.IMOutOfLives;
		}

        FB.AppRequest(message, _FriendsID, default(List<object>), default(List<string>), default(int?), dataKey, null, _Callback);
    }

	// Removes an app request by ID
	public void RemoveIncomingRequest(string _RequestID, FacebookDelegate<IGraphResult> _CallBack = null)
    {
		// Deletes the request through a Graph DELETE on its ID; the callback may be null.
		FB.API(_RequestID, HttpMethod.DELETE, _CallBack);
	}


	public void GetFriendsPicture()
	{

		// RequestFriendsCallback matches the returned pictures to entries already in Friends.
		FB.API("me/friends?fields=picture", HttpMethod.GET, RequestFriendsCallback);
	}

	public void GetPictureByURL(string url, FriendData friend)
	{
		StartCoroutine(GetPictureCor(url, friend));
	}





	void OnInitComplete()
	{
		// On the auto-login path m_Initializing stays true so a deferred outcome can still be
		// replayed; otherwise it is cleared and any loading popup is closed.
		if (GameData.IsFacebookAutoLogin())
		{
			FacebookManager.Instance.CallFBLogin(true);
		}
		else
        {
			m_Initializing = false;
			if (IsGameSceneLoaded() && MenuManager.Instance.IsOpen<LoadingCat>())
            {
				MenuManager.Instance.CloseMenu<LoadingCat>();
            }
        }

        if (FB.IsInitialized)
        {
            FB.ActivateApp();
        }


    }

    // States if the game scene is loaded or not
    private bool IsGameSceneLoaded ()
    {
        // Checks every loaded scene by name, so a "game" scene loaded additively also counts.
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            if (SceneManager.GetSceneAt(i).name == "game")
            {
                return true;
            }
        }
        return false;
    }

    void OnCheckConnectionDone(bool _Connected)
	{
		if (_Connected)
		{
			// If already logged in, this counts how many of the three required permissions the
			// token holds. For example, a token with only public_profile and email gives 2, so the
			// dialog is shown again; all three skip it.
			int grantedPermissionCount = 0;
			if (!FB.IsLoggedIn)
			{
				var perms = new List<string>{"public_profile", "email", "user_friends"};
				FB.LogInWithReadPermissions(perms, HandleResult);
			}
			else
			{
				if (AccessToken.CurrentAccessToken != null)
				{
					
					
					foreach (var perm in AccessToken.CurrentAccessToken.Permissions)
					{
						if(perm == "public_profile" || perm == "email" || perm == "user_friends")
						{
							grantedPermissionCount ++;
						}
					}
				}
				
				if (grantedPermissionCount < 3)
				{
					var perms = new List<string>{"public_profile", "email", "user_friends"};
					FB.LogInWithReadPermissions(perms, HandleResult);	
				}
				else
				{
					FacebookLogged();
				}
				
				
			}
		}
		else
		{
			// Handling the case again where the popup is displayed while the app is not launched
			if (IsGameSceneLoaded())
			{
				MenuManager.Instance.CloseMenu<LoadingCat>();
				MenuManager.Instance.StackMenu<NoConnectionPopup>().IsFacebookIssue(true);
			}
			else
			{
				m_ConnectionError = true;
			}
		}
	}

	/// <summary>
	/// Reached only from FacebookLogged once the game scene and NetworkManager exist. It stores the
	/// login flags and user ID, requests the profile picture and logs into NetworkManager with the
	/// token string.
	/// </summary>
	void LoggedSuccefull()
	{
		GameData.LogToFacebook(true);
        GameData.SetFacebookAutoLogin(true);
        userID = AccessToken.CurrentAccessToken.UserId;
		GetPicture(AccessToken.CurrentAccessToken.UserId);
		NetworkManager.facebookUserID = AccessToken.CurrentAccessToken.UserId;
        NetworkManager.Instance.LoginWithFB(AccessToken.CurrentAccessToken.TokenString);
        ReadIncomingRequest();
    }

    /// <summary>
    /// Empty body; called after login and when the app is paused.
    /// </summary>
    public void ReadIncomingRequest()
    {
    
    }

	void GetUserName()
	{
		FB.API("/me?fields=first_name", HttpMethod.GET, GettingNameCallback);
	}

	void GettingNameCallback(IGraphResult result)
	{
		if (string.IsNullOrEmpty(result.Error))
		{
			
			IDictionary dict = result.ResultDictionary as IDictionary;
			string name = dict["first_name"].ToString();
            
			// Pads the first name with spaces to at least 3 characters, e.g. "Al" becomes "Al ".
			while (name.Length < 3)
			{
				name = name + " ";
			}
			InitScript.playerName = name;
			NetworkManager.Instance.UpdateName(name);
		}

	}

	void GetPicture(string id)
	{

		FB.API("/"+id+"/picture", HttpMethod.GET, ProfilePhotoCallback);
	}

	void ProfilePhotoCallback(IGraphResult result)
	{
		
		
		// The SDK puts the downloaded image in result.Texture, so nothing changes when it is null.
		if (string.IsNullOrEmpty(result.Error) && result.Texture != null)
        {
	    	Sprite sprite = new Sprite();
	    	
	    
	    	// Uses only the 50×50 region at the texture's lower-left corner, with a pivot at (0,0)
	    	// and 1 pixel per unit.
	    	sprite = Sprite.Create(result.Texture, new Rect(0, 0, 50, 50), new Vector2(0, 0), 1.0f);
			InitScript.profilePic = sprite;
			NetworkManager.PlayerPictureLoaded();
        }
	}


	/// <summary>
	/// For each item in data, every value under picture is cast to a dictionary and searched for a
	/// url key. A download starts only for friends already in Friends. Errors are logged only when
	/// RawResult is non-empty.
	/// </summary>
	void RequestFriendsCallback(IGraphResult result)
	{
		if (!string.IsNullOrEmpty(result.RawResult))
		{

			var dict = result.ResultDictionary;
			
			if (dict.ContainsKey("data"))
			{
				
				List<object> arrayData = (List<object>)dict["data"];

				if (arrayData.Count > 0)
				{
					for (int i = 0; i < arrayData.Count; i++)
					{
						string friendID = string.Empty;

						Dictionary<string, object> dictData = (Dictionary<string, object>)arrayData[i];
						
						friendID = dictData["id"].ToString();
						Dictionary<string, object> dictURI = (Dictionary<string, object>)dictData["picture"];
						foreach (KeyValuePair<string, object> entry in dictURI)
						{
							
							Dictionary<string, object> pictureData = (Dictionary<string, object>)entry.Value;
							
							foreach (KeyValuePair<string, object> innerEntry in pictureData)
							{
								if (innerEntry.Key == "url")
								{
									FriendData friend = Friends.Find(f => f.FacebookID == friendID);
                                
									if (friend != null)
									{
										GetPictureByURL(innerEntry.Value.ToString(), friend);
									}
								}
							}
						}
						
					}
				}
			}
			if (!string.IsNullOrEmpty(result.Error))
			{
				Debug.Log(result.Error);
			}
		}
	}
	
	
	/// <summary>
	/// Downloads the image at the end of the frame and applies the same 50×50 crop as the player's
	/// picture.
	/// </summary>
	IEnumerator GetPictureCor(string url, FriendData friend)
	{
		Sprite sprite = new Sprite();
		yield return new WaitForEndOfFrame();
		WWW www = new WWW(url);
		yield return www;
		
		sprite = Sprite.Create(www.texture, new Rect(0, 0, 50, 50), new Vector2(0, 0), 1.0f);
		friend.picture = sprite;
	}

    void OnApplicationPause (bool _Pause)
    {
        if (_Pause)
        {
            // Runs only when pausing, not when resuming.
            if (GameData.IsFacebookLogged())
            {
                ReadIncomingRequest();
            }
        }
    }

	void HandleResult(IResult result)
	{
		// Null, error, cancel and empty responses all end in FacebookIssue. Only a non-empty
		// success logs the registration event, and it does so on every such dialog login,
		// including permission re-prompts.
		if (result == null)
		{
			FacebookIssue();
			return;
		}

		// Some platforms return the empty string instead of null.
		if (!string.IsNullOrEmpty(result.Error))
		{
			Debug.Log("Error - Check log for details");
			Debug.LogError("Error : " + result.Error);
			FacebookIssue();
		}
		else if (result.Cancelled)
		{
			Debug.Log("Cancelled - Check log for details");
			Debug.Log(result.RawResult);
			FacebookIssue();
		}
		else if (!string.IsNullOrEmpty(result.RawResult))
		{

			// Register Facebook conversion
			Debug.Log("Success - Check log for details");
			Dictionary<string, object> eventParameters = new Dictionary<string, object>();
			eventParameters["fb_registration_method"] = "Facebook";
			FB.LogAppEvent("fb_mobile_complete_registration", null, eventParameters);

			FacebookLogged();

		}
		else
		{
			Debug.Log("Empty Response");
			FacebookIssue();
		}
	}

	private void FacebookIssue ()
    {
        // Clears the stored login. Inside the game scene it also clears m_Initializing and
        // replaces the loading popup with the no-connection popup; otherwise it stores the error
        // for OnSceneLoaded.
        GameData.LogToFacebook(false);
        
		if (IsGameSceneLoaded())
        {
			m_Initializing = false;
			MenuManager.Instance.CloseMenu<LoadingCat>();
			MenuManager.Instance.StackMenu<NoConnectionPopup>().IsFacebookIssue(true);
        }
        else
        {
			m_ConnectionError = true;
        }
    }

	private void FacebookLogged()
    {
        // Completes the login only when the game scene and NetworkManager both exist; otherwise it
        // stores success for OnSceneLoaded. The steps below run in both cases.
        if (IsGameSceneLoaded() && NetworkManager.Instance != null)
        {
			m_Initializing = false;
			LoggedSuccefull();
        }
        else
        {
			m_ConnectionSuccess = true;
        }

		// Initialize the invite friend manager
		if (InviteFriendsManager.Instance == null)
        {
			GameObject obj = new GameObject("InviteFriendManager");
			InviteFriendsManager.Instance = obj.AddComponent<InviteFriendsManager>();
			InviteFriendsManager.Instance.RetrieveInvitableFriendsData();
        }

		// Check at the beginning if it's the first time we connected our Facebook account so that we can give the reward
		if (!GameData.HasEstablishedFirstFBConnection())
        {
			GameData.EstablishedFirstFBConnection(true, true);
        }
    }

	void OnSceneLoaded (Scene _Scene, LoadSceneMode _LoadSceneMode)
	{
		// A stored error takes precedence over a stored success. The loading popup is stacked
		// first, so FacebookIssue has one to close.
		if (IsGameSceneLoaded() && m_Initializing)
        {
            // Show loading popup while the pending connection result is handled
            if (m_ConnectionError || m_ConnectionSuccess)
            {
                MenuManager.Instance.StackMenu<LoadingCat>();
            }

			if (m_ConnectionError)
			{
				FacebookIssue();
			}
			else if (m_ConnectionSuccess)
			{
				FacebookLogged();
			}
		}
		// Checked separately from the replay above, so a reload after logout shows the
		// disconnected window even when no login is pending.
		if (IsGameSceneLoaded() && m_reloadFromDisconnection)
		{
			StartCoroutine(ShowDisconnectedWindow());
		}
	}

	IEnumerator ShowDisconnectedWindow ()
    {
		// Waits until the end of the frame before stacking the window. The flag is cleared even
		// when there is no MenuManager, and the window is then skipped.
		yield return new WaitForEndOfFrame();

		if (MenuManager.Instance)
        {
			MenuManager.Instance.StackMenu<MenuConnectedToFB>().Init(false);
        }
		m_reloadFromDisconnection = false;
	}
}
