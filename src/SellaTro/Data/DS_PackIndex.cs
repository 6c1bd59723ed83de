/*
 * Describes a pack index: a name, version and description, plus a list of entries that each carry
 * ID, type, version, bundle, status and display fields. RebuildLookup maps each entry ID to its
 * list position, and GetPackIndexEntry reads through that map, so the rebuild must run before the
 * first lookup and again after the list changes.
 */
using System.Collections.Generic;

namespace SellaTro.Data
{
	[System.Serializable]
	public class DS_PackIndex
	{
		[System.Serializable]
		public class DS_PackIndexData
		{
			public string ID;
			public string Type;
			public int Version;
			public string FolderID;
			public string BundleName;
			public string BaseGameSetID;
			public string Status;
			public string Preview;
			public string Name;
			public string Desc;
			public string Tags;
		}

		public string PackIndexName = "";
		public int PackIndexVersion = 0;
		public string PackIndexDescription = "";

		public List<DS_PackIndexData> PackIndexData;
		public Dictionary<string, int> LookupPackIndexID;

		#region Lookup Functions
		public void RebuildLookup ()
		{
			// Unlike the other lookups, this one is case-sensitive; a repeated or null ID makes
			// Add throw.
			if (LookupPackIndexID == null) LookupPackIndexID = new Dictionary<string, int>();
			else LookupPackIndexID.Clear();
			for (int i = 0; i < PackIndexData.Count; i++)
				LookupPackIndexID.Add (PackIndexData [i].ID, i);
		}

		public DS_PackIndexData GetPackIndexEntry (string _ID)
		{
			// Returns null for an unknown ID; a null _ID makes ContainsKey throw.
			if (LookupPackIndexID.ContainsKey (_ID)) return PackIndexData [LookupPackIndexID[_ID]];
			else return null;
		}
		#endregion
	}
}
