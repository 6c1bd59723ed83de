/*
 * Holds a list of base character records, without the detail fields, plus a data header; the list
 * has no initializer, so it is null on a freshly constructed object.
 */
using System;
using System.Collections.Generic;

//-------------------------------------------------------
namespace SellaTro.Data
{

	//---------------------------------------------------
	[Serializable]
	public class DS_CharactersJSON : I_JSONable
	{
		public List<DS_CharacterSingleJSON.DS_CharacterData> CharacterAllData;


		public void RebuildLookup()
		{
		}

		public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();
	}	// END DS_CharactersJSON


	//---------------------------------------------------
}	// END SellaTro
