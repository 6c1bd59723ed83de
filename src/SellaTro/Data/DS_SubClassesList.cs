/*
 * Loads and saves sub-class data as JSON and finds a sub-class either by its class name and
 * sub-class name together, through the JSON's pair lookup, or by sub-class name alone with a
 * linear scan. Each save first stamps the header's amended time.
 */
using UnityEngine;

namespace SellaTro.Data
{
	[CreateAssetMenu (fileName = "New Sub Classes File", menuName = "N3/Local Data/SubClasses")]
	public class DS_SubClassesList : BC_JSONLists
	{
		#region Save / Load JSON
		public DS_SubClassesJSON SubClassesJSON = new DS_SubClassesJSON();
		public override void LoadJSON ()
		{
			_LoadJSON<DS_SubClassesJSON> (ref SubClassesJSON);
		}

		public override void SaveJSON ()
		{
			// Amend Header Before Saving
			SubClassesJSON.DataHeader.SetAmendedAt();

			_SaveJSON<DS_SubClassesJSON> (ref SubClassesJSON);
		}
		#endregion

		#region Search Functions
		public DS_SubClassesJSON.DS_SubClassData GetSubClass (string _ClassName, string _SubClassName)
		{
			// The lookup is keyed on the pair, so the same sub-class name under two classes maps
			// to separate entries.
			CS_GlobalCollections.Search_DoubleString _SearchPair = new CS_GlobalCollections.Search_DoubleString
			{
				String1 = _ClassName, String2 = _SubClassName
			};

			// A null or empty sub-class name returns null without a lookup; the class name is not
			// checked here.
			if (!string.IsNullOrEmpty (_SubClassName) && SubClassesJSON.LookUpClass.ContainsKey (_SearchPair))
				return SubClassesJSON.SubClassData [SubClassesJSON.LookUpClass[_SearchPair]];
			else return null;
		}

		public DS_SubClassesJSON.DS_SubClassData GetSubClass (string _SubClassName)
		{
			// Search for SubClassName only
			if (!string.IsNullOrEmpty (_SubClassName)) {
				// Case-sensitive match across all classes; if two classes share a sub-class name,
				// the earlier entry in the list is returned.
				foreach (DS_SubClassesJSON.DS_SubClassData _SubClassData in SubClassesJSON.SubClassData)
					if (_SubClassData.SubClassName == _SubClassName)
						return _SubClassData;
			}

			// Default
			return null;
		}
		#endregion
	}
}
