/*
 * Decides when to pop up the welcome package. DisplayMaybe runs on entering the map, after data
 * sync and after a purchase, and it queues the menu only on the call that first starts the package
 * timer. OnDestroy removes the handlers, skipping the menu handler once the menu manager is gone.
 */
using UnityEngine;
using System;

namespace OBTETEC
{
	public class WelcomePackageManager : MonoBehaviour
	{
		void Start()
		{
			GameLoop.OnMapState += DisplayMaybe;
			NetworkManager.dataManager.OnDataSynched += DisplayMaybe;
			MenuManager.Instance.GetMenu<WelcomePackageMenu>().OnBought += DisplayMaybe;
		}

		void OnDestroy()
		{
			GameLoop.OnMapState -= DisplayMaybe;
			NetworkManager.dataManager.OnDataSynched -= DisplayMaybe;
			if (MenuManager.Instance != null)
			{
				MenuManager.Instance.GetMenu<WelcomePackageMenu>().OnBought -= DisplayMaybe;
			}
		}

		private void HandleClick()
		{
			if (!MenuManager.Instance.ShouldBlockAction())
			{
				MenuManager.Instance.QueueMenu<WelcomePackageMenu>();
			}
		}

		private void DisplayMaybe()
		{
            if (GameData.GetLastUnlockedLevelUnclamped() > 17)
            {
	            // Only the call that actually starts the timer returns true, so the offer appears
	            // once, after the last unlocked level passes 17.
	            bool wasJustSet = GameData.SetWelcomePackageStartedIfItHasnt();
	            TimeSpan remainingTime = GameData.GetWelcomePackageRemainingTime();
	            bool wasBought = GameData.WasWelcomePackageBought();
	            if (wasJustSet && remainingTime > TimeSpan.Zero && !wasBought)
	            {
		            // The reminder is set two hours before expiry, so 30 hours left schedules it
		            // 28 hours from now.
		            NotificationManager.WelcomePackageImminentExpiry(System.DateTime.Now + remainingTime - TimeSpan.FromHours(2));
                    MenuManager.Instance.GetMenu<WelcomePackageMenu>().EarlySetup();
		            MenuManager.Instance.QueueMenu<WelcomePackageMenu>();
	            }
            }
		}
	}
}
