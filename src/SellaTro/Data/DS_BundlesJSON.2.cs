using System;
using System.Collections.Generic;

namespace SellaTro.Data 
{
	[Serializable]
	public class DS_BundlesJSON : I_JSONable
	{
		[Serializable]
		public class DS_BundleData
		{
			public string BundleID;
			public string FolderID;
			public string BundleName;
			public string BaseGameSetID;
			public string Name;
			public string Description;
			public int Version;
			public int InstalledVersion = 1;
		}

		public List<DS_BundleData> BundleData = new List<DS_BundleData>();
		public Dictionary<string, int> LookupBundleID;
		public Dictionary<string, int> LookupFolderID;

		#region Lookup Functions
		/// <summary>
		/// Both lookups ignore case, so IDs differing only in case count as duplicates. A duplicate
		/// BundleID makes Add throw; a duplicate FolderID keeps the first entry. An entry with a
		/// null BundleID or FolderID is left out of that lookup only.
		/// </summary>
		public void RebuildLookup ()
		{
			if (LookupBundleID == null) LookupBundleID = new Dictionary<string, int> (StringComparer.OrdinalIgnoreCase);
			else LookupBundleID.Clear();
			for (int i = 0; i < BundleData.Count; i++)
			{
				if (BundleData [i].BundleID != null) LookupBundleID.Add (BundleData [i].BundleID, i);
			}

			if (LookupFolderID == null) LookupFolderID = new Dictionary<string, int> (StringComparer.OrdinalIgnoreCase);
			else LookupFolderID.Clear();
			for (int i = 0; i < BundleData.Count; i++)
			{
				if (BundleData [i].FolderID != null && !LookupFolderID.ContainsKey (BundleData [i].FolderID)) LookupFolderID.Add (BundleData [i].FolderID, i);
			}
		}
		#endregion
	}
}
