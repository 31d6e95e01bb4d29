/*
 * Turns on culture-info switching in LocalizationManager when this component starts.
 */
namespace I2.Loc
{
	using UnityEngine;

	public class AutoChangeCultureInfo : MonoBehaviour 
	{
		public void Start()
		{
			LocalizationManager.EnableChangingCultureInfo( true );
		}
	}
}
