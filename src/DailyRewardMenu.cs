/*
 * Opens the daily reward popup at most once per instance, and only when the last unlocked level is
 * above 1. OpenIfRewardCollectable asks DailyReward for today's reward, which also records the
 * collection. If a reward comes back, Show queues this menu, raises the lives, coins and star
 * chest displays to the global canvas and grants the reward. It then waits for the animation and
 * an exit click before restoring the layers and closing.
 */
using System;
using System.Collections;
using Zenject;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class DailyRewardMenu : Menu
{
	public void OpenIfRewardCollectable(MonoBehaviour coroutineRunner)
	{
        if(!_alreadyShown && GameData.GetLastUnlockedLevelUnclamped() > 1)
        {
			var now = DateTime.UtcNow;

            // The debug date is parsed as day/month/year with the invariant culture; ParseExact
            // throws if the string does not match.
            if(_debugMode)
                now = DateTime.ParseExact(_debugDate, "dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

            var today = _dailyReward.GetTodayReward(now);
            if(today != null)
                coroutineRunner.StartCoroutine(Show(coroutineRunner, today));
		}
        
        // This flag is set even when the level check fails or no reward is due, so later calls do
        // nothing.
        _alreadyShown = true;
	}

    private IEnumerator Show(MonoBehaviour coroutineRunner, DailyReward.DailyRewardData reward)
    {
        MonoBehaviourSingleton<MenuManager>.Instance.QueueMenu<DailyRewardMenu>(false);
        _starBar.HiddenButtons = true;

        i_LivesDisplayModifier.UpdateLayer(2, "CanvasGlobal");
        i_CoinsDisplayModifier.UpdateLayer(2, "CanvasGlobal");
        i_StarChestDisplayModifier.UpdateLayer(2, "CanvasGlobal");

		GiveReward(reward);

		 // There is a one-second pause after granting the reward and before it is displayed.
		 yield return new WaitForSeconds(1);

		yield return coroutineRunner.StartCoroutine(DisplayReward(reward));

        i_LivesDisplayModifier.ResetLayer();
        i_CoinsDisplayModifier.ResetLayer();
        i_StarChestDisplayModifier.ResetLayer();

        _starBar.HiddenButtons = false;
        MonoBehaviourSingleton<MenuManager>.Instance.CloseMenu(this, false, false);
    }

    public void GiveReward(DailyReward.DailyRewardData reward)
    {
        // Zero stars means the chest reward, so StarChestView is opened instead of adding stars.
        if(reward.NumberOfStars == 0)
        {
            // Open the star chest and let the determinist open give us the right star
            MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<StarChestView>().Open((StarChestSkin)null, false);
        }
        else
        {
            _starInventory.AddStar(reward.NumberOfStars);
        }
	}

	public IEnumerator DisplayReward(DailyReward.DailyRewardData reward)
	{
		// Both branches end by waiting for a click on the DailyReward exit button; the star branch
		// first waits for the star bar animation.
		if(reward.NumberOfStars == 0)
		{
			yield return new WaitUntil(() => _dailyReward.HasClickedExitButtonThisFrame());
		}
		else
		{
			var coroutine = _starBar.ExecuteStarAnimationIfNeeded(false);
			yield return coroutine;
			yield return new WaitUntil(() => _dailyReward.HasClickedExitButtonThisFrame());
		}
	}
	
	[Inject(Id = "Lifes")]
	private CanvasLayerModifier i_LivesDisplayModifier;

	[Inject(Id = "Coins")]
	private CanvasLayerModifier i_CoinsDisplayModifier;

	[Inject(Id = "StarChest")]
	private CanvasLayerModifier i_StarChestDisplayModifier;

	[Inject]
	private StarInventory _starInventory;

	[Inject]
	private StarBarView _starBar;

	[Inject]
	private StarChestView _starChest;

	[SerializeField]
	private DailyReward _dailyReward;

    [Header("Debug")]
    [SerializeField]
    private bool _debugMode = false;

	[SerializeField]
	private string _debugDate = "05/09/2009 14:40:52";

    private bool _alreadyShown = false;
}
