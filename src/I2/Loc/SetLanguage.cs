/*
 * Switches the current language when the chosen one is available, then reloads scene index 0; a
 * name that is not available leaves everything unchanged.
 */
using UnityEngine;

namespace I2.Loc
{
	[AddComponentMenu("I2/Localization/SetLanguage Button")]
	public class SetLanguage : MonoBehaviour
	{
		public string _Language;

		#region Messages
		void OnClick()	{ ApplyLanguage();	}
		#endregion

		public void ApplyLanguage()
		{
			if (LocalizationManager.HasLanguage (_Language, true, true, true)) {
				LocalizationManager.CurrentLanguage = _Language;
				UnityEngine.SceneManagement.SceneManager.LoadScene (0); // loads the first scene so all translations are updated
			}
		}
	}
}
