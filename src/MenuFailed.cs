/*
 * Level-failed popup. OnLose plays the failure music, queues the menu and shows the level number.
 * Closing either reloads the level and queues MenuPlay when retry is set, or goes back to the map.
 * retry is cleared on each open and set only by RetryLevel.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using DG.Tweening;


public class MenuFailed : MenuObjectives
{
    protected bool retry;

	protected virtual void QueueMenu()
	{
		// The IsOpen check stops a second copy from being queued while the menu is already open.
		if(!MonoBehaviourSingleton<MenuManager>.Instance.IsOpen<MenuFailed>())
		{
			MonoBehaviourSingleton<MenuManager>.Instance.QueueMenu<MenuFailed>(false);
		}
	}

	[SerializeField]
	private Button m_RetryButton;

	[SerializeField]
	protected Text m_Level;

	public void OnLose()
	{
        MusicManagerExtension.PlayLevelFailed(_musicManager);

        QueueMenu();
		if (m_RetryButton != null) {
			m_RetryButton.gameObject.SetActive (true);
		}
		m_CurrentLevel = GameData.GetOpenLevel ();
		m_Level.text = string.Format (ScriptLocalization.LevelX, m_CurrentLevel);
	}

	protected override void OpenWindowInternal()
	{
		base.OpenWindowInternal();

        InitObjectivesFailed();

        retry = false;
	}

	protected override void CloseWindowInternal()
	{
		bool hasInfLifes = InitScript.Instance.HasInfiniteLives();

        // On retry with no lives left and no infinite lives, the life shop is shown, and the level
        // is still reloaded and MenuPlay queued.
        if (retry)
		{
			if(!hasInfLifes && InitScript.Lifes <= 0)
			{
				MonoBehaviourSingleton<MenuManager>.Instance.DisplayLifeShop();
			}
			LevelManager.Instance.LoadLevel(LevelManager.Instance.CurrentMode);
            MonoBehaviourSingleton<MenuManager>.Instance.QueueMenu<MenuPlay>(false);
        }
		else
		{		
			BackToMap();
		}

		base.CloseWindowInternal();
	}

    public void RetryLevel()
	{
		retry = true;
        OnCloseButtonOrOverlayClicked();
    }
}
