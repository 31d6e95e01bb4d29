/*
 * Stores name/value pairs on a GameObject and serves them to the localization system through
 * ILocalizationParamsManager. Setting a value also refreshes the sibling Localize component,
 * unless told not to, so its text picks up the new parameter.
 */
using UnityEngine;
using System.Collections.Generic;

namespace I2.Loc
{
	public class LocalizationParamsManager : MonoBehaviour, ILocalizationParamsManager
	{
		#region Fields
		[System.Serializable]
		public struct ParamValue
		{
			public string Name;
			public string Value;
		}

		[SerializeField]
		public List<ParamValue> _Params = new List<ParamValue>();

		#endregion

		#region Parameters Manager Functions

		/// <summary>
		/// Searches the list in order and returns the value of the first pair whose name matches,
		/// so with duplicate names the first one wins; returns null when there is no match or the
		/// list is null.
		/// </summary>
		public string GetParameterValue( string ParamName )
		{
			if (_Params!=null)
			{
				for (int i=0, imax=_Params.Count; i<imax; ++i)
				{
					ParamValue p = _Params[i];
					if (p.Name == ParamName)
					{
						return _Params[i].Value;
					}
				}
			}
			
			return null;
		}

		
		public void SetParameterValue( string ParamName, string ParamValue,  bool localize = true)
		{
			bool found = false;
			for (int i=0, imax=_Params.Count; i<imax; ++i)
				if (_Params[i].Name == ParamName)
			{
				// ParamValue is a struct, so the list indexer hands back a copy that must be
				// written back into the list for the change to stick.
				ParamValue p = _Params[i];
				p.Value = ParamValue;
				_Params[i] = p;
				found = true;
				break;
			}
			
			if (!found)
			{
				_Params.Add (new ParamValue(){ Name = ParamName, Value = ParamValue});
			}
			
			if (localize)
			{
				OnLocalize();
			}
		}
		#endregion
		
		public void OnLocalize()
		{
			var loc = GetComponent<Localize >();
			if (loc!=null)
				loc.OnLocalize( true );
		}
	}
}
