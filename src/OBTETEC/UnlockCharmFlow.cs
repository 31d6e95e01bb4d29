/*
 * Runs the charm reward sequence after a gold level is won. OnWin records whether the flow is due,
 * and the next OnMapState runs it once. That run finds the charm tied to the current world chunk,
 * equips it when no charm is equipped, and starts a coroutine on LevelManager. The coroutine waits
 * for the map character to stop, shows the cat selector, and then either opens the charm
 * collection through the HUD or, when no charm matches, queues the duplicates reward menu. The
 * static NewCharmUnlocked flag is set to true when the coroutine starts and back to false at the
 * end of either branch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using OBTETEC.Charms;

namespace OBTETEC
{
    public class UnlockCharmFlow
    {
        [Inject]
        private List<Charm> i_charms;
        [Inject]
        private CharmManager i_charmMgr;
        [Inject]
        private HudCharmBehaviour i_hudCharmBhv;
        [Inject]
        private World _world;

        private bool m_openOnMapState;

        public static bool NewCharmUnlocked;

        // ---
        // Public Functions
        // ---

        public void OnWin()
        {
            int levelNumber = LevelManager.Instance.CurrentLevelNumber;
            m_openOnMapState = _world.IsGoldLevel(levelNumber) && GameData.NewCatAvailable();
        }

        public void OnMapState()
        {
            if (m_openOnMapState)
            {
                int levelNumber = LevelManager.Instance.CurrentLevelNumber;
                int currentWorld = _world.GetChunkIndexForLevel(levelNumber);
                // List.Find returns null when no charm belongs to this chunk, and a null charm
                // selects the duplicates-reward branch below.
                Charm unlockedCharm = i_charms.Find(charm => charm.WorldChunkIndex == currentWorld);

                if (i_charmMgr.Equipped == null && unlockedCharm != null)
                {
                    Debug.Log(unlockedCharm);
                    i_charmMgr.EquipCharm(unlockedCharm, true);
                }

                // The coroutine runs on LevelManager because this class is not a MonoBehaviour;
                // the flag is cleared so that one win opens the menus only once.
                LevelManager.Instance.StartCoroutine(WaitAndOpenMenus(unlockedCharm));
                m_openOnMapState = false;
            }
        }

        // ---
        // Private Functions
        // ---

        private IEnumerator WaitAndOpenMenus(Charm unlockedCharm)
        {
            NewCharmUnlocked = true;
            yield return null;
            yield return new WaitUntil(() => !LevelsMap.Instance.IsCharacterMoving);

            MenuManager.Instance.QueueMenu<CatSelectorMenu>(false);
            while (MenuManager.Instance.IsMenuOpen())
            {
                yield return null;
            }

            if (unlockedCharm != null)
            {
                i_hudCharmBhv.HandleClick();
                yield return new WaitUntil(() => !MenuManager.Instance.IsOpen<MenuCharmsCollection>());
                NewCharmUnlocked = false;
            }
            else
            {
                MenuManager.Instance.QueueMenu<MenuCharmsDupesReward>(false);
                yield return new WaitUntil(() => !MenuManager.Instance.IsOpen<MenuCharmsDupesReward>());
                NewCharmUnlocked = false;
            }
        }
    }
}
