/*
 * After a win, finds the first leaderboard player whose score was just overtaken and fills a popup
 * comparing the two. CheckProgressionInLeaderboard stores the level and scores, clears the last
 * result and runs OnLeadboardLoad. That sorts the shared leaderboard from highest score down and
 * picks the first other player whose score is strictly between the old and new score. OnWin queues
 * the popup only when such a player was found, so it has to come after the check.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Facebook.MiniJSON;
using I2.Loc;
using OBTETEC;

public class FriendPassed : Menu {
	
	//
	// Serialize members /////
	//
	[Header("Shared")]
	[SerializeField] private Text m_LevelText;
	[SerializeField] private Text m_FrameMessage;
	[Header("Player")]
	[SerializeField] private Image m_PlayerAvatar;
	[SerializeField] private Text m_PlayerPlace;
	[SerializeField] private Text m_PlayerNameAndScore;
	[Header("Friend")]
	[SerializeField] private Image m_FriendAvatar;
	[SerializeField] private Text m_FriendPlace;
	[SerializeField] private Text m_FriendNameAndScore;
	
	//
	// Private Members
	//
	private int m_Level;
	private int m_NewScore;
	private int m_OldScore;
	private int m_Place;
	private LeadboardPlayerData m_PassedFriend;
	
	public void OnWin()
	{
		if (m_PassedFriend != null) {
			MonoBehaviourSingleton<MenuManager>.Instance.QueueMenu<FriendPassed>(false);
		}
	}
	
	public void CheckProgressionInLeaderboard(int _Level, int _NewScore, int _OldScore)
	{
		//
		// Save the Infos
		//
		m_Level = _Level;
		m_NewScore = _NewScore;
		m_OldScore = _OldScore;
		
		//
		// Set Default Values
		//
		m_PassedFriend = null;
		m_Place = 0;
		
		OnLeadboardLoad();
	}
	
	void OnLeadboardLoad()
	{
		var _Result = NetworkManager.leadboardList;
		
		// Runs only for a Facebook-logged player with a non-empty list, and the search also needs
		// the new score to beat the old one.
		if ((GameData.IsFacebookLogged()) && (_Result != null) && (_Result.Count > 0))
		{
			// Check Passed
			if (m_NewScore > m_OldScore)
			{
				// Sorts NetworkManager.leadboardList in place, highest score first.
				NetworkManager.leadboardList.Sort(compareScore);
				foreach (LeadboardPlayerData _LeadboardPlayerData in NetworkManager.leadboardList)
				{
					// m_Place counts each entry skipped before the match, including the player's
					// own. With scores 500, 300, 200, old 250 and new 350, the 500 entry is
					// skipped, 300 matches, m_Place is 1 and the friend is shown at place 2.
					if ((!NetworkManager.Instance.IsYou(_LeadboardPlayerData.userID)) &&
					    (_LeadboardPlayerData.score > m_OldScore) && (_LeadboardPlayerData.score < m_NewScore))
					{
						m_PassedFriend = _LeadboardPlayerData;
						break;
					}
					m_Place ++;
				}
			}
			
			if (m_PassedFriend != null)
			{
				// Update level text
				m_LevelText.text = string.Format (ScriptLocalization.LevelX, m_Level);
				
				// Update Player infos
				m_PlayerAvatar.sprite = InitScript.profilePic;
				m_PlayerPlace.text = m_Place.ToString();
				m_PlayerNameAndScore.text = formatString("FriendPassedPts",ScriptLocalization.You, m_NewScore.ToString());
				
				// Update Friend Infos
				m_FriendPlace.text = (m_Place+1).ToString();
				m_FriendNameAndScore.text = formatString("FriendPassedPts",m_PassedFriend.Name, m_PassedFriend.score.ToString());
				
				// Update Message Infos
				m_FrameMessage.text = formatString("YouScoredMore",m_PassedFriend.Name, m_Level.ToString());
				
				// Update Friend Image
				var _FriendList = FacebookManager.Friends;
				// Looks up the Facebook friend with the same userID and copies that friend's
				// picture to the avatar.
				foreach (FriendData _Data in _FriendList)
				{
					
					if (_Data.userID == m_PassedFriend.userID)
					{
						if (_Data.picture) {
							m_FriendAvatar.sprite = _Data.picture;
						} else {
							m_FriendAvatar.sprite = _Data.picture;
						}
					}
				}
				
			}
			
		}
	}
	
	//
	// Others
	//
	
	string formatString(string _WantedKey, string _Value1, string _Value2)
	{
		// The {0} and {1} placeholders are replaced as plain text, and right-to-left languages are
		// then reshaped by ArabicFixer.
		string _String = ScriptLocalization.Get(_WantedKey);
		_String = _String.Replace("{0}", _Value1);
		_String = _String.Replace("{1}", _Value2);
		if (LocalizationManager.IsRight2Left) {
			_String = ArabicSupport.ArabicFixer.Fix (_String);
		}
		
		return _String;
	}
	
	/// <summary>
	/// Sorts by score from highest down and returns 0 on ties; List.Sort is not stable, so the
	/// order of tied entries is unspecified.
	/// </summary>
	static int compareScore(LeadboardPlayerData f1, LeadboardPlayerData f2)
	{
		if(f1.score != f2.score)
			return (f1.score > f2.score) ? -1 : 1;
		
		return 0;
	}
	
}
