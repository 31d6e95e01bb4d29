/*
 * Lets the player enter a promo code, posts it as JSON with the device identifier, and turns the
 * reply into chest rewards. The send button runs OnEndEdit, which checks the length, shows the
 * waiting view and starts the Post coroutine. On success the callback parses the rewards and
 * queues a GenericChest; on error it shows the error view. Only the view tracked by _currentView
 * is meant to be visible.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class PromoCode : Menu {
	#region ui render
	[Header ("Input")]
	private const int _textLength = 12;
	[SerializeField]
	private InputField _input;

	[Header ("Views")]
	[SerializeField]
	private GameObject _inputView;
	[SerializeField]
	private GameObject _waitingView;
	[SerializeField]
	private GameObject _successView;
	[SerializeField]
	private GameObject _errorView;

	[Header ("Buttons")]
	[SerializeField]
	private Button _sendButton;
	[SerializeField]
	private Button _okButton;
	[SerializeField]
	private Button _retryButton;
	#endregion

	#region promo code render
	private GameObject _currentView;
	#endregion

	#region code validation
	private string _user;

	[SerializeField]
	private string _url = System.Environment.GetEnvironmentVariable("PROMO_CODE_URL") ?? "http://127.0.0.1:3003/";

	private bool _displayLogs = true;
	#endregion

	#region code validation
	private delegate void onError (string error, string message);
	private delegate void onSuccess (string message);
	#endregion

	private void Start () {
		_user = SystemInfo.deviceUniqueIdentifier;

		// SwitchView hides only the tracked view, so this must match the view that is active at
		// start.
		_currentView = _inputView;

		_sendButton.onClick.AddListener (()=> {
			OnEndEdit (_input.text);
		});
		_okButton.onClick.AddListener (OnCloseButtonOrOverlayClicked);
		_retryButton.onClick.AddListener (()=> {
			SwitchView (_inputView);
		});

		_input.text = string.Empty;
		_input.characterLimit = _textLength;
		_input.contentType = InputField.ContentType.Alphanumeric;
		_input.lineType = InputField.LineType.SingleLine;
		_input.onValidateInput += OnValidateInput;
	}

	public override void OnCloseButtonOrOverlayClicked () {
		// Returning to the input view before closing makes the menu reopen on the input view.
		if (_currentView != _inputView) {
			SwitchView (_inputView);
		}
		base.OnCloseButtonOrOverlayClicked ();
	}

	private void SwitchView (GameObject newView) {
		_currentView.SetActive (false);
		_currentView = newView;
		_currentView.SetActive (true);
	}

	/// <summary>
	/// Typed lowercase letters are turned into uppercase as they are entered.
	/// </summary>
	private char OnValidateInput (string input, int charIndex, char addedChar) {
		if (char.IsLower (addedChar)) {
			addedChar = char.ToUpper (addedChar);
		}
		return addedChar;
	}

	private void OnEndEdit (string text) {
		// Codes shorter than the 12-character limit go straight to the error view without a
		// request.
		if (text.Length < _textLength) {
			SwitchView (_errorView);
			return;
		}

		JSONObject obj = new JSONObject ();
		obj.AddField ("code", text);
		obj.AddField ("user", _user);

		SwitchView (_waitingView);

		// A timeout of -1 skips the polling loop in Post, so the coroutine simply waits for the
		// request to finish.
		StartCoroutine (
			Post (_url, obj.ToString (),
				(msg)=> {
					if (_displayLogs) {
						Debug.Log (msg);
					}

					// Reset field
					_input.text = string.Empty;
					OnCloseButtonOrOverlayClicked ();
					InitScript.Instance.ItemSourceContext = ItemSource.promocodeChest;

					var menu = MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<GenericChest>();
                    menu.OnlyShowChest = true;
					menu.SetRewards (Parse(msg));
					MonoBehaviourSingleton<MenuManager>.Instance.QueueMenu<GenericChest>(true);
				},
				(err, msg)=> {
					if (_displayLogs) {
						Debug.Log (err + " " + msg);
					}

					// An error with an empty body is treated as a connection problem and also
					// raises the no-connection popup.
					if (!string.IsNullOrEmpty(err) && string.IsNullOrEmpty(msg))
					{
						MonoBehaviourSingleton<MenuManager>.Instance.StackMenu<NoConnectionPopup>().IsFacebookIssue(false);
					}

					SwitchView (_errorView);
				},
			-1f
			)
		);
	}

	private RewardStack[] Parse (string data) {
		var rewards = new List<RewardStack> ();

		var json = new JSONObject (data);
		// Each entry needs a Type. A missing Amount or PowBoostIfAny defaults to 0, and the JSON
		// numbers are cast from float to int.
		foreach (var r in json.GetField ("rewards").list) {
			rewards.Add (RewardStack.MakeGeneric ((int)r.GetField ("Type").f, r.HasField ("Amount") ? (int)r.GetField ("Amount").f : 0, r.HasField ("PowBoostIfAny") ? (int)r.GetField ("PowBoostIfAny").f : 0));
		}

		return rewards.ToArray ();
	}

	#region web
	private IEnumerator Post (
		string url,
		string json,
		onSuccess successCallback = null,
		onError errorCallback = null,
		float timeOut = -1
	) {
		var headers = new Dictionary<string, string> ();
		headers.Add ("Content-Type", "application/json");

		using (WWW www = new WWW (url, Encoding.UTF8.GetBytes (json), headers)) {
			// With a positive timeout, the request is polled once per frame while deltaTime
			// accumulates. For example, timeOut 5 reports "timeout" after about five seconds of
			// frames and skips the result handling.
			if (timeOut > 0) {
				float timer = 0;
				while (!www.isDone) {
					if (timer > timeOut) {
						errorCallback.Invoke ("timeout", string.Empty);
						yield break;
					}
					timer += Time.deltaTime;
					yield return null;
				}
			} else {
				yield return www;
			}

			// A non-empty error string decides failure, and the response body is passed along as
			// the message.
			if (!string.IsNullOrEmpty (www.error)) {
				if (errorCallback != null) {
					errorCallback.Invoke (www.error, www.text);
				}
			} else {
				if (successCallback != null) {
					successCallback.Invoke (www.text);
				}
			}
		}
	}
	#endregion
}
