/*
 * Grants 60 minutes of infinite lives marked as FTUE, records the grant and closes the menu.
 */
using UnityEngine;

public class InfiniteLifeMenu : Menu {
	public void SetUnlimitedLife () {
		int lifeMinutes = 60;
		InitScript.Instance.SetInfiniteLivesEndTime(ItemSource.FTUE, lifeMinutes);
		GameData.SetFTUEInfiniteLife();

		MonoBehaviourSingleton<MenuManager>.Instance.CloseMenu(this, false, false);
	}
}
