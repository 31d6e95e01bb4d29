/*
 * Shows the pre-level window for a challenge: it places the panel by game state and fills the
 * three boost icons, objectives, levels-to-go text and progress bar. Play spends a life, unless
 * lives are infinite, before queueing the loading screen. Without a ChallengeLevel the window
 * closes itself right after opening.
 */
using UnityEngine;

[RequireComponent(typeof(ChallengeProgressComponent))]
public class MenuPlayChallenge : MenuObjectives {

	public UnityEngine.UI.Text		LevelText;
	[SerializeField]
	GameObject						m_Anchor;

	public ChallengeLevel ChallengeLevel {get; set; }

	protected override void OpenWindowInternal ()
	{
		base.OpenWindowInternal ();
		Challenge challenge = FindObjectOfType <ChallengeManager> ().CurrentChallenge;
		
		InitPosition();
		if (ChallengeLevel != null)
		{
			transform.Find("Image/Anchor/Boosts/Boost1").GetComponent<BoostIcon>().InitBoost();
			transform.Find("Image/Anchor/Boosts/Boost2").GetComponent<BoostIcon>().InitBoost();
			transform.Find("Image/Anchor/Boosts/Boost3").GetComponent<BoostIcon>().InitBoost();

			InitObjectives ();
			LevelText.text = string.Format(I2.Loc.ScriptLocalization.XToGo, ChallengeLevel.LevelsToGo);

			int current = ChallengeLevel.DisplayedIndex-1;
			int levelCount = challenge.levelPositions.Length;
			// Passes false here, where the failure screen passes true; DisplayedIndex 2 of 6
			// levels gives Reset(1, 6, false).
			GetComponent <ChallengeProgressComponent>().Reset(current, levelCount, false);
		}
		else
		{
			OnCloseButtonOrOverlayClicked();
		}
	}

	private void InitPosition()
	{
		if(OBTETEC.GameLoop.State == GameState.Map)
		{
			// On the map the panel is raised 70 units; in any other state it sits at its origin.
			m_Anchor.transform.localPosition = Vector3.up * 70f;
		}
		else
		{
			m_Anchor.transform.localPosition = Vector3.up * 0f;
		}
	}

	public void Play ()
	{
	    bool infiniteLives = InitScript.Instance.HasInfiniteLives();
        // With no infinite lives and zero lives left, the life shop opens instead of the level.
        if (infiniteLives || InitScript.Lifes > 0)
        {
            if(!infiniteLives)
            {
                InitScript.Instance.SpendLife();
                Debug.Log("spending life");
            }
            else
            {
                Debug.Log("infinite lives, not spending life");
            }

            MenuManager.Instance.QueueMenu<FakeLoadingScreenManager>().GoToBoard();
            OnCloseButtonOrOverlayClicked();
        }
        else
        {
            MenuManager.Instance.DisplayLifeShop();
        }
    }

}
