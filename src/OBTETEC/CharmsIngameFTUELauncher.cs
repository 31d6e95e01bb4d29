using System;
using System.Collections;
using I2.Loc;
using OBTETEC.Charms;
using UnityEngine;
using Zenject;

namespace OBTETEC
{
    // The first level started with a charm equipped opens with a tip on the charm meter; the level
    // is launched once the tip has closed. Otherwise it is launched at once.
    public class CharmsIngameFTUELauncher
    {
        [Inject] CharmManager m_CharmManager;
        [Inject] CharmView m_View;
        [Inject] AsyncProcessor m_Async;

        public void ShowIfFirstTime(Action _Launch)
        {
            if (GameData.HasDoneIngameCharmsFTUE() || m_CharmManager.Equipped == null)
            {
                _Launch();
                return;
            }
            m_Async.StartCoroutine(ShowTip(_Launch));
        }

        IEnumerator ShowTip(Action _Launch)
        {
            MenuManager menus = MonoBehaviourSingleton<MenuManager>.Instance;
            menus.GetMenu<MenuTutorial>().Initialize(ScriptLocalization.Get("CharmsFTUE7"), 0f, true, m_View.transform as RectTransform);
            menus.StackMenu<MenuTutorial>();
            GameData.SetHasDoneIngameCharmsFTUE();
            yield return menus.WaitUntilMenuClosesCompletely<MenuTutorial>();
            _Launch();
        }
    }
}
