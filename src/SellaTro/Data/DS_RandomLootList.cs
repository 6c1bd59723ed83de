/*
 * Keeps the random loot tables as a Unity asset, reads and writes them through the base class JSON
 * helpers, and finds a single table by numeric ID or by name.
 */
using System;
using System.IO;
using UnityEngine;
using SellaTro.Data;

namespace SellaTro.Data

	{
	[CreateAssetMenu (fileName = "New Random Loot File", menuName = "N3/Local Data/RandomLoot")]
	public class DS_RandomLootList : BC_JSONLists
		{

		public DS_RandomLootJSON RandomLootJSON = new DS_RandomLootJSON();


		public override void LoadJSON()
			{
			// After loading, the callback sorts the tables by TableName with a culture-aware,
			// case-sensitive compare, so they appear in name order.
			this._LoadJSON(ref RandomLootJSON, () =>
				{
				RandomLootJSON.RandomLootData.Sort((x, y) => string.Compare(x.TableName, y.TableName));
				}, false);
			}


		public override void SaveJSON()
			{
			// The header's amended stamp is set before writing, so the saved file carries the time
			// of this save.
			RandomLootJSON.DataHeader.SetAmendedAt();
			this._SaveJSON(ref RandomLootJSON);
			}


		public DS_RandomLootJSON.DS_RandomLootData GetRandomLootList(uint _ID)
			{
			// Linear scan: the first table with this ID wins if IDs repeat, and null means no
			// match.
			for(int i = 0; i < RandomLootJSON.RandomLootData.Count; i++) if (RandomLootJSON.RandomLootData[i].TableID == _ID) return RandomLootJSON.RandomLootData[i]; 
			return null;
			}


		public DS_RandomLootJSON.DS_RandomLootData GetRandomLootList(string _Name)
			{
			// The name match ignores case, so "Goblins" and "GOBLINS" return the same first
			// matching table.
			for(int i = 0; i < RandomLootJSON.RandomLootData.Count; i++) if (RandomLootJSON.RandomLootData[i].TableName.Equals(_Name, StringComparison.OrdinalIgnoreCase)) return RandomLootJSON.RandomLootData[i];
			return null;
			}


		}

	}
