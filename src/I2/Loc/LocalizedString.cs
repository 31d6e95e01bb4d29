/*
 * A serializable term wrapper that converts implicitly to and from string, translating at the
 * moment it is turned into text.
 */
using UnityEngine;

namespace I2.Loc
{
	[System.Serializable]
	public struct LocalizedString
	{
		public string mTerm;

		public bool mRTL_IgnoreArabicFix;
		public int mRTL_MaxLineLength;
		public bool mRTL_ConvertNumbers;
		
		public static implicit operator string (LocalizedString s) 
		{
			return s.ToString();
		}
		
		public static implicit operator LocalizedString (string term) 
		{
			return new LocalizedString{mTerm=term};
		}
		
		public override string ToString()
		{
			// The stored flags are negations of the arguments: with mRTL_IgnoreArabicFix false the
			// second argument is true, and with mRTL_ConvertNumbers false the fourth argument is
			// true.
			string trans = LocalizationManager.GetTermTranslation( mTerm, !mRTL_IgnoreArabicFix, mRTL_MaxLineLength, !mRTL_ConvertNumbers );
			LocalizationManager.ApplyLocalizationParams(ref trans, null);
			return trans;
		}
	}
}
