/*
 * Fills the challenge info window from the current challenge: levels to beat, remaining time,
 * unlimited-lives minutes, coins and powerup rewards. When the window is closed through
 * OpenChallengeMap, it opens the challenge before the base close runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuInfoChallenge : Menu {
    [Header("Description")]
    [SerializeField]
	UnityEngine.UI.Text m_description;

    [Header("Timer")]
    [SerializeField]
    CatTreeTimer m_timer;

    [Header("Rewards")]
    [SerializeField]
    UnityEngine.UI.Text m_infiniteLivesCount;
    [SerializeField]
    UnityEngine.UI.Text m_coinsCount;
    [SerializeField]
    UnityEngine.UI.Text m_powerupsCount;
    private string m_powerupsFormat;

	private bool m_shouldOpenChallenge;
	private ChallengeManager m_cm;

    protected override void Awake()
    {
        base.Awake();
        m_cm = FindObjectOfType<ChallengeManager>();
        // The label's serialized text is kept as the format pattern for the powerup count. It must
        // contain a {0} placeholder and is read here, before the first open overwrites it.
        m_powerupsFormat = m_powerupsCount.text;
    }

    protected override void OpenWindowInternal ()
	{
		base.OpenWindowInternal ();
		m_description.text = string.Format(I2.Loc.ScriptLocalization.BeatLevelsInARow, m_cm.CurrentChallenge.levelPositions.Length);
        m_timer.SetTimer(m_cm.CurrentChallenge.GetRemainingTime());
        m_infiniteLivesCount.text = string.Format(I2.Loc.ScriptLocalization.XMins, m_cm.CurrentChallenge.minutesOfUnlimitedLives);
		m_coinsCount.text = string.Format(I2.Loc.ScriptLocalization.XCoins, m_cm.CurrentChallenge.rewardCoinCount);
        m_powerupsCount.text = string.Format(m_powerupsFormat, m_cm.CurrentChallenge.rewardPowerupOrBoosterCount);
    }

	protected override void CloseWindowInternal ()
	{
		if (m_shouldOpenChallenge)
		{
            m_cm.Open();
		}

		base.CloseWindowInternal ();
	}

	public void OpenChallengeMap()
	{
		// Set before closing so that CloseWindowInternal knows to open the challenge.
		m_shouldOpenChallenge = true;
		OnCloseButtonOrOverlayClicked();
	}
}
