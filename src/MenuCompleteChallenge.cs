/*
 * Win popup for challenge levels. OnWin queues it. On open it fills the objectives, shows the
 * challenge number and moves the cat to its anchor. On close it counts a passed level, resets the
 * cat and its shadow and goes back to the map. GoToNextLevel closes it through the same path.
 */
using UnityEngine;
using UnityEngine.UI;
using OBTETEC;
using I2.Loc;
using DG.Tweening;

public class MenuCompleteChallenge : MenuObjectives
{
    [SerializeField]
    private RectTransform m_catAnchor;

    [SerializeField]
    private Transform m_realtimeCat;

    [SerializeField]
    private Image m_catShadow;

    public Text Level;

    public void OnWin()
    {
        MonoBehaviourSingleton<MenuManager>.Instance.QueueMenu<MenuCompleteChallenge>(false);
    }

	///////////////////////
	// Menu
	///////////////////////
    protected override void OpenWindowInternal()
	{
		base.OpenWindowInternal();

        InitObjectivesComplete();

        // ChallengeLevel has to be set before the window opens, because its DisplayedIndex is read
        // here.
        m_CurrentLevel = this.ChallengeLevel.DisplayedIndex;
        Level.text = string.Format(ScriptLocalization.ChallengeX, m_CurrentLevel);

        // The cat moves linearly over 0.7 seconds after a 0.3-second delay.
        m_realtimeCat.DOMove(m_catAnchor.position, 0.7f).SetDelay(0.3f).SetEase(Ease.Linear);
	}

    protected override void CloseWindowInternal()
	{
        GameLoop.PassLevelCounter++;

        // Realtime cat animation
        m_realtimeCat.transform.localPosition = Vector3.zero;
        m_realtimeCat.transform.localScale = Vector3.one;
        m_realtimeCat.transform.rotation = Quaternion.identity;
        // Adding Color.black adds 1 to alpha and nothing to RGB, so the shadow becomes opaque
        // again.
        m_catShadow.color = m_catShadow.color + Color.black;

        BackToMap();

        base.CloseWindowInternal();
    }

    public void GoToNextLevel()
    {
        OnCloseButtonOrOverlayClicked();
    }

    public ChallengeLevel ChallengeLevel { get; set; }
}
