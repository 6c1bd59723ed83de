/*
 * Maps each class to its spell names grouped by level. It does this as a list of class entries,
 * each with a data item and a list of level entries that hold spell name strings.
 */
using System;
using System.Collections.Generic;

//-------------------------------------------------------
namespace SellaTro.Data
{

	//---------------------------------------------------
	[Serializable]
	public class DS_ClassSpellsJSON : I_JSONable
	{
		public List<DS_ClassSpellsJSON.DS_ClassSpellData> ClassSpellData;


		public void RebuildLookup()
		{
		}

		public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();


		//--- Data Objects --------------------------------

		[Serializable]
		public class DS_ClassSpellData
		{
			public    string Name;
			public    BC_DataItemJSON DataItem = new BC_DataItemJSON();						// DataItem
			public    List<DS_ClassSpellsJSON.DS_ClassSpellsByLevel> ClassSpells = new List<DS_ClassSpellsJSON.DS_ClassSpellsByLevel>();
		}


		[Serializable]
		public class DS_ClassSpellsByLevel
		{
			public    int Level;
			/// <summary>
			/// Unlike the other lists here, this has no initializer, so a new level entry holds
			/// null until it is filled.
			/// </summary>
			public    List<string> SpellName;
		}
	}   // DS_ClassSpellsJSON


	//---------------------------------------------------
}	// END SellaTro
