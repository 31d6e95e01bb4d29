/*
 * Shows and hides the help panel for an armed booster, filling its text with the BoostShop menu's
 * description of that booster type. Either serialized reference may be left unassigned and is then
 * skipped.
 */
using UnityEngine;
using UnityEngine.UI;

namespace OBTETEC
{
    /// <summary>
    /// Help shown while a booster is armed.
    /// </summary>
    public class BoosterPanel : MonoBehaviourSingleton<BoosterPanel>
    {
        [SerializeField] GameObject m_Help;
        [SerializeField] Text m_HelpText;

        public void DisplayHelp(BoostType _Type)
        {
            if (m_HelpText != null)
            {
                m_HelpText.text = MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<BoostShop>().GetBoostDescription(_Type);
            }
            if (m_Help != null)
            {
                m_Help.SetActive(true);
            }
        }

        /// <summary>
        /// Only hides the panel; the text stays until the next DisplayHelp.
        /// </summary>
        public void HideHelp()
        {
            if (m_Help != null)
            {
                m_Help.SetActive(false);
            }
        }
    }
}
