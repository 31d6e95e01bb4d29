/*
 * Shows the failure screen for a challenge level: it labels the level, resets the progress bar and
 * offers an ad-backed restart. On close it either reloads the level with the play menu queued or
 * returns to the map. ChallengeLevel must be set before the window opens, since OpenWindowInternal
 * reads it.
 */
using UnityEngine;

[RequireComponent(typeof(ChallengeProgressComponent))]
public class MenuFailedChallenge : MenuFailed {
	[SerializeField]
	private GameObject m_RestartButton;

	private ChallengeLevel m_ChallengeLevel;

	public ChallengeLevel ChallengeLevel
	{
		set {m_ChallengeLevel = value;}
	}

	protected override void QueueMenu()
	{
	    if(!MenuManager.Instance.IsOpen<MenuFailedChallenge>())
        {
        	MenuManager.Instance.QueueMenu<MenuFailedChallenge>();
        }
	}

	protected override void OpenWindowInternal ()
	{
		base.OpenWindowInternal ();
		m_CurrentLevel = m_ChallengeLevel.DisplayedIndex;
		m_Level.text = string.Format(I2.Loc.ScriptLocalization.ChallengeX, m_CurrentLevel);

		// DisplayedIndex counts from one, but the progress bar takes a zero-based index, so level
		// 3 of 5 becomes Reset(2, 5, true).
		int current = m_ChallengeLevel.DisplayedIndex-1;
		ChallengeManager manager = FindObjectOfType <ChallengeManager>();
		int levelCount = manager.CurrentChallenge.levelPositions.Length;
		GetComponent <ChallengeProgressComponent>().Reset(current, levelCount, true);

		// The restart button is hidden when the last rewarded video was watched for this same
		// challenge seed.
		m_RestartButton.SetActive(GameData.GetLastWatchedVideoCtcSeed() != manager.CurrentChallenge.GetSeed());
	}

	protected override void CloseWindowInternal ()
	{
		if (retry)
		{
			LevelManager.Instance.LoadLevel(LevelManager.Instance.CurrentMode, null, null);
			MenuManager.Instance.QueueMenu <MenuPlayChallenge> ();
			FindObjectOfType <ChallengeManager>().OnRetry();
		}
		else
		{

			BackToMap();
		}
	}

	public void WatchAds()
	{
		AdsManager.Instance.ShowAds(RewardedAdsType.RetryCTC);
	}
}
