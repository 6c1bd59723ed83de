/*
 * Holds the list of game sets with a case-insensitive map from ID to list position, plus a
 * comparer that sorts game sets by name or by display order. The lookup stores positions, so
 * RebuildLookup has to run again after the list is added to, removed from or reordered. The
 * comparer applies its direction to null results too, so null entries sort first when ascending
 * and last when descending.
 */
using System;
using System.Collections.Generic;

namespace SellaTro.Data
{
	[Serializable]
	public class DS_GameSetsJSON : I_JSONable
	{
		[Serializable]
		public class DS_GameSetData : DS_GameSetSingleJSON
		{
			public bool HideGameSet;
			public int DisplayOrder;
			public bool LicenceAccepted = false;
		}

		public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();
		public uint NextGameSetID = 0;
		public List<DS_GameSetData> GameSetData;
		public Dictionary<string, int> LookupID;

		#region Lookup Functions
		public void RebuildLookup ()
		{
			if (LookupID == null) LookupID = new Dictionary<string, int> (StringComparer.OrdinalIgnoreCase);
			else LookupID.Clear();
			// GameSetData must not be null; a repeated ID (ignoring case) or a null ID makes Add
			// throw.
			for (int i = 0; i < GameSetData.Count; i++)
				LookupID.Add (GameSetData [i].ID, i);
		}
		#endregion
	}

	// Helper Class for List Sorting
	public class GameSetDataComparer : IComparer<DS_GameSetsJSON.DS_GameSetData>
	{
		private readonly bool _SortAscending;
		private readonly bool _SortDisplayOrder;

		public GameSetDataComparer(bool sortAscending, bool sortDisplayOrder)
		{
			_SortAscending = sortAscending;
			_SortDisplayOrder = sortDisplayOrder;
		}

		public int Compare (DS_GameSetsJSON.DS_GameSetData x, DS_GameSetsJSON.DS_GameSetData y)
		{
			if (x == null && y == null) return 0;
			if (x == null) return _ApplySortDirection (-1);
			if (y == null) return _ApplySortDirection (1);
			// Sorting three sets with display orders 3, 1, 2 gives 1, 2, 3 ascending and 3, 2, 1
			// descending.
			return _SortDisplayOrder ? _ApplySortDirection (_SortByDisplayOrder (x, y)) : _ApplySortDirection (_SortByName (x, y));
		}

		private int _SortByName(DS_GameSetsJSON.DS_GameSetData x, DS_GameSetsJSON.DS_GameSetData y)
		{
			// Uses culture-aware string comparison; x.Name must not be null, while a null y.Name
			// sorts before any name.
			int _Compare = x.Name.CompareTo (y.Name);
			if (_Compare != 0) return _Compare;
			else return x.Name.CompareTo (y.Name);
		}
		private int _SortByDisplayOrder(DS_GameSetsJSON.DS_GameSetData x, DS_GameSetsJSON.DS_GameSetData y)
		{
			int _Compare = x.DisplayOrder.CompareTo (y.DisplayOrder);
			if (_Compare != 0) return _Compare;
			else return x.DisplayOrder.CompareTo (y.DisplayOrder);
		}

		private int _ApplySortDirection (int result)
		{
			// Flipping the sign reverses the order; for example, comparing display orders 3 and 5
			// gives -1, which becomes 1 when descending, so 5 comes first.
			return _SortAscending ? result : result * -1;
		}
	}
}
