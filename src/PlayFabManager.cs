/*
 * Logs the player into PlayFab, first silently with the device's ID and later with a Facebook
 * access token, storing the returned PlayFab ID here and in NetworkManager.UserID. A successful
 * silent login sets IsSilentLoggedIn and waits for the data manager's sync event before marking
 * SilentLogginDone; a failed one marks it at once. A Facebook login that follows a silent one
 * force-links the Android device to the Facebook account, then records the connection in GameData.
 * UpdateName sets the display name, and IsYou compares an ID with the stored one.
 */
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;

public class PlayFabManager : ILoginManager {

   	public string PlayFabId;

	public PlayFabManager(){

	}
		
	public void SilentLogin(string titleId)
	{
		Debug.Log ("Silent login");

		// The silent login always takes the Android device route.
		SilentLoginAndroid(titleId);

	}

	private void SilentLoginAndroid(string titleId){

		// CreateAccount makes PlayFab create a new account when this device ID is not yet known.
		LoginWithAndroidDeviceIDRequest loginRequest = new LoginWithAndroidDeviceIDRequest ()
		{
			TitleId = titleId,
			CreateAccount = true,
			AndroidDevice = SystemInfo.deviceModel,
			AndroidDeviceId = SystemInfo.deviceUniqueIdentifier,
			OS = SystemInfo.operatingSystem,
		};

		Debug.Log ("Silent login android");
		PlayFabClientAPI.LoginWithAndroidDeviceID(loginRequest, OnSilentLoginSuccess, OnSilentLoginError);
	}

	private void SilentLoginIOS(string titleId){

		LoginWithIOSDeviceIDRequest loginRequest = new LoginWithIOSDeviceIDRequest ()
		{
			TitleId = titleId,
			CreateAccount = true,
			DeviceModel = SystemInfo.deviceModel,
			DeviceId = SystemInfo.deviceUniqueIdentifier,
			OS = SystemInfo.operatingSystem,
		};

		PlayFabClientAPI.LoginWithIOSDeviceID(loginRequest, OnSilentLoginSuccess, OnSilentLoginError);
	}

	private void OnSilentLoginSuccess(LoginResult _Result)
	{
		PlayFabId = _Result.PlayFabId;
		Debug.Log ("Got PlayFabID: " + PlayFabId);
		NetworkManager.UserID = PlayFabId;
		if (_Result.NewlyCreated)
		{
			Debug.Log ("(new silent account)");
		}
		else
		  Debug.Log ("(existing device account)");
			

		Debug.Log ("need data synch");
		// Each successful silent login adds this handler once; OnDataSynched removes it when it
		// fires, so it reacts to a single sync.
		NetworkManager.dataManager.OnDataSynched += OnDataSynched;


		NetworkManager.Instance.IsSilentLoggedIn = true;
	}

	private void OnDataSynched()
	{
		// SilentLogginDone is set only after the data sync, not at login time.
		NetworkManager.Instance.SilentLogginDone = true;
		NetworkManager.dataManager.OnDataSynched -= OnDataSynched;
	}

	private void OnSilentLoginError(PlayFabError _Error)
	{
		// A failed login also sets the flag, so it signals that the attempt ended, not that it
		// succeeded.
		NetworkManager.Instance.SilentLogginDone = true;
		Debug.Log("Silent login error : " + _Error.ErrorMessage);
	}

	public void LoginWithFB(string accessToken, string titleId)
	{
		LoginWithFacebookRequest loginRequest = new LoginWithFacebookRequest()
		{
			TitleId = titleId,
			CreateAccount = true,
			AccessToken = accessToken
		};
		PlayFabClientAPI.LoginWithFacebook(loginRequest, OnFBLoginSuccess, OnFBLoginError);
	}

	private void OnFBLoginSuccess(LoginResult _Result)
	{
		PlayFabId = _Result.PlayFabId;
		NetworkManager.UserID = PlayFabId;
		

		// The device is linked only when a silent device login already happened in this session.
		if (NetworkManager.Instance.IsSilentLoggedIn)
		{

			LinkAndroidDevice ();

		}

		NetworkManager.Instance.IsFBLoggedIn = true;

		// The first argument is true when the Facebook-linked PlayFab account already existed.
		GameData.EstablishedFirstFBConnection (!_Result.NewlyCreated,true);



	}

	/// <summary>
	/// Links this Android device to the account logged in with Facebook.
	/// </summary>
	private void LinkAndroidDevice()
	{
		LinkAndroidDeviceIDRequest linkAndroidRequest = new LinkAndroidDeviceIDRequest()
		{
			AndroidDevice = SystemInfo.deviceModel,
			AndroidDeviceId = SystemInfo.deviceUniqueIdentifier,
			OS = SystemInfo.operatingSystem,
			ForceLink = true
		};
		PlayFabClientAPI.LinkAndroidDeviceID(linkAndroidRequest, OnLinkAndroidSuccess, OnLinkDeviceError);
	}

	private void OnLinkAndroidSuccess(LinkAndroidDeviceIDResult _Result)
	{
		Debug.Log ("Link device Success");
	}


	private void LinkIOSDevice()
	{
		LinkIOSDeviceIDRequest linkIOSRequest = new LinkIOSDeviceIDRequest()
		{
			DeviceModel = SystemInfo.deviceModel,
			DeviceId = SystemInfo.deviceUniqueIdentifier,
			OS = SystemInfo.operatingSystem,
			ForceLink = true
		};
		PlayFabClientAPI.LinkIOSDeviceID(linkIOSRequest, OnLinkIOSSuccess, OnLinkDeviceError);
	}

	private void OnLinkIOSSuccess(LinkIOSDeviceIDResult _Result)
	{
		Debug.Log ("Link device Success");
	}

	private void OnLinkDeviceError(PlayFabError _Error)
	{
		Debug.Log("Link device error : " + _Error.ErrorMessage);
	}
		
	private void OnFBLoginError(PlayFabError _Error)
	{
		Debug.Log("FB login error : " + _Error.ErrorMessage);
		MonoBehaviourSingleton<MenuManager>.Instance.CloseMenu<LoadingCat>();
		MonoBehaviourSingleton<MenuManager>.Instance.StackMenu<NoConnectionPopup>().IsFacebookIssue(false);
	}

	public void UpdateName (string userName)
	{
		UpdateUserTitleDisplayNameRequest request = new UpdateUserTitleDisplayNameRequest ();
		request.DisplayName = userName;

		// No success callback is given; only a failure is logged.
		PlayFabClientAPI.UpdateUserTitleDisplayName (request,null, delegate (PlayFabError error) {
			Debug.Log(error.ErrorMessage);
		});
	}

	public bool IsYou(string playFabId)
	{
		// Before any login PlayFabId is null, so only a null argument matches.
		if(playFabId == PlayFabId)
		{
			return true;
		}
		return false;
	}

}
