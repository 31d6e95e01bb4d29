/*
 * Loading-screen menu that covers a change of game state. On enable it picks a random sprite and
 * makes it transparent. GoToBoard and GoToMap run WaitAndLaunchGameSate, which locks touch input,
 * waits for this menu and the top menu's animation, fades in, waits two seconds, sets
 * GameLoop.State, then fades out and closes itself. The return key cannot close it.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using OBTETEC;

public class FakeLoadingScreenManager : Menu
{
	public override bool CanBeCloseByReturn()
    {
        return false;
    }

	protected override void OnEnable()
	{
		ChooseRandomLoadingScreen();
		// A zero duration makes the image transparent at once, so the later fade starts from
		// nothing.
		m_LoadingScreenImage.DOFade(0.0f, 0);
	}

	void ChooseRandomLoadingScreen()
	{
		// The integer Random.Range excludes its maximum, so every sprite index is valid when the
		// array is not empty.
		int Index = UnityEngine.Random.Range (0, m_LoadingScreenSprites.Length);
		m_LoadingScreenImage.sprite = m_LoadingScreenSprites [Index];
	}

	public void GoToBoard()
	{
		// The coroutine runs on LevelManager, so it can start before this menu's object is active,
		// and it then waits for activeSelf.
		LevelManager.Instance.StartCoroutine (WaitAndLaunchGameSate (GameState.PrepareGame));
	}

	public void GoToMap()
	{
		LevelManager.Instance.StartCoroutine (WaitAndLaunchGameSate (GameState.Map));
	}

	[SerializeField]
	private Image m_LoadingScreenImage;

	[SerializeField]
	private Sprite[] m_LoadingScreenSprites;

	IEnumerator WaitAndLaunchGameSate(GameState _GameState)
	{
        // The using block releases the touch lock once the coroutine leaves the block.
        using (i_touchLock.GetDisposableLock("FakeLoadingScreenManager.WaitAndLaunchGameSate"))
        {
            yield return new WaitUntil(() => gameObject.activeSelf);
            Menu onTopMenu = MonoBehaviourSingleton<MenuManager>.Instance.GetOnTopMenu();

            if (onTopMenu != null)
            {
                // Wait before it's good to fade
                yield return new WaitUntil(() => onTopMenu.IsPlayingAnimation() == false);
            }

            // Fade in the loading screen
            m_LoadingScreenImage.DOFade(1.0f, 1f);

            // Wait a moment
            yield return new WaitForSeconds(2.0f);

            // Switch game state
            GameLoop.State = _GameState;

            // Fade to transparent
            Sequence seq = DOTween.Sequence();
            seq.Append(m_LoadingScreenImage.DOFade(0.0f, 1f));
            yield return seq.WaitForCompletion();

            // We can close :)
            MonoBehaviourSingleton<MenuManager>.Instance.CloseMenu(this, false, false);
        }
    }

    [Zenject.Inject]
    private OBTETEC.TouchLock i_touchLock;
}
