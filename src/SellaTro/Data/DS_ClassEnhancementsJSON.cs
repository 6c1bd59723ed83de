/*
 * Holds per-class enhancement tables. Each class entry carries a name, a data item and a list of
 * level entries. Each level entry lists enhancement names at that level, with a flag for whether
 * they have uses.
 */
using System;
using System.Collections.Generic;

//-------------------------------------------------------
namespace SellaTro.Data
{

	//---------------------------------------------------
	[Serializable]
	public class DS_ClassEnhancementsJSON : I_JSONable
	{
		/// <summary>
		/// Null on a freshly constructed object, since it has no initializer.
		/// </summary>
		public List<DS_ClassEnhancementsJSON.DS_ClassEnhancementsData> ClassEnhancementsData;


		public void RebuildLookup()
		{
		}

		public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();


		//--- Data Objects --------------------------------

		[Serializable]
		public class DS_ClassEnhancementsData
		{
			public    string Name;
			public    BC_DataItemJSON DataItem = new BC_DataItemJSON();						// DataItem
			public    List<DS_ClassEnhancementsByLevel> ClassEnhancements = new List<DS_ClassEnhancementsByLevel>();
		}


		[Serializable]
		public class DS_ClassEnhancementsByLevel
		{
			/// <summary>
			/// Level is a plain int; nothing here orders the level entries or checks for duplicate
			/// levels.
			/// </summary>
			public    int Level;
			public    List<DS_ClassEnhancementsByLevelDetails> EnhancementDetails = new List<DS_ClassEnhancementsByLevelDetails>();
		}
	

		[Serializable]
		public class DS_ClassEnhancementsByLevelDetails
		{
			public    string Name;
			public    bool HasUses;
		}
	}   // DS_ClassEnhancementsJSON


	//---------------------------------------------------
}	// END SellaTro
