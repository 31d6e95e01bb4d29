/*
 * Lists the active languages in a UI Dropdown each time it is enabled and preselects the current
 * one. When the selection changes, it sets CurrentLanguage to the chosen option's text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
	[AddComponentMenu("I2/Localization/SetLanguage Dropdown")]
	public class SetLanguageDropdown : MonoBehaviour
	{
		#region Messages
		
		void OnEnable()		{			
			Dropdown dd = GetComponent<Dropdown>();
			if (dd==null)  
				return;
			
			string currLanguage = LocalizationManager.CurrentLanguage;

			// Loads the sources first if none are present, so the language list is not empty
			// merely because nothing was loaded yet.
			if (LocalizationManager.Sources.Count==0)
				LocalizationManager.UpdateSources();
			var langList = LocalizationManager.GetAllLanguages(true); // Active Only

			dd.ClearOptions();
			dd.AddOptions(langList);
			
			dd.value = langList.IndexOf(currLanguage);
			
			// Removing the listener before adding it keeps exactly one listener across repeated
			// enables.
			dd.onValueChanged.RemoveListener(OnValueChanged);
			dd.onValueChanged.AddListener(OnValueChanged);
		}
		
		void OnValueChanged(int index)
		{			
			Dropdown dd = GetComponent<Dropdown>();
			if (index<0) { index=0; dd.value = index;}  // -1 means the current language is not in the options list
			LocalizationManager.CurrentLanguage = dd.options[index].text;
		}
		#endregion
	}
}
