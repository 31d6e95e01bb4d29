/*
 * Fills a UI Dropdown's options with the translations of _Terms, in list order. It rebuilds them
 * whenever LocalizationManager raises its localize event or the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace I2.Loc
{
	[AddComponentMenu("I2/Localization/Localize Dropdown")]
	public class LocalizeDropdown: MonoBehaviour
	{
		public List<string> _Terms = new List<string>();
		
		#region Messages
		public void Start	() 
		{ 
			// Paired with the unsubscribe in OnDestroy, so a destroyed dropdown is no longer
			// called back.
			LocalizationManager.OnLocalizeEvent += OnLocalize; 
			OnLocalize();
		}
		
		public void OnDestroy()	{
			LocalizationManager.OnLocalizeEvent -= OnLocalize; 
		}
		
		void OnEnable()	{OnLocalize();}
		
		public void OnLocalize  ()
		{
			// Skips the work while the component is disabled or inactive, or before any language
			// is set; OnEnable catches up once it becomes active again.
			if (!enabled || gameObject==null || !gameObject.activeInHierarchy)
				return;
			
			if (string.IsNullOrEmpty( LocalizationManager.CurrentLanguage))
				return;
			
			UpdateLocalization();
		}
		
		public void UpdateLocalization()
		{
			Dropdown dd = GetComponent<Dropdown>();
			if (dd==null)
				return;
			
			dd.options.Clear();
			
			foreach (var term in _Terms)
			{
				string Translation = LocalizationManager.GetTermTranslation(term);
				dd.options.Add( new Dropdown.OptionData(Translation));
			}

			dd.RefreshShownValue();
		}
		#endregion
	}
}
