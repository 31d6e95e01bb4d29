/*
 * Facebook connection popup that shows either its logged-in or its logged-out panel. OnEnable
 * resets it to logged-in, so Init must be called after enabling to show the logged-out state.
 */
using UnityEngine;

public class MenuConnectedToFB : Menu 
{
	///////////////////////////
	// Serialize members /////
	///////////////////////////
	[SerializeField] private GameObject m_loggedIn;
	[SerializeField] private GameObject m_loggedOut;

	///////////////////////
	// Menu
	///////////////////////
	protected override void OnEnable()
	{
		base.OnEnable ();

		m_loggedIn.SetActive (true);
		m_loggedOut.SetActive (false);
	}

	///////////////////////
	// Custom functions
	///////////////////////
	public void Init(bool _isLogginIn = true)
	{
		m_loggedIn.SetActive (_isLogginIn);
		m_loggedOut.SetActive (!_isLogginIn);
	}
	
}
