/*
 * Holds a serializable list of background entries plus a data header. Each entry carries a name, a
 * source ID, a data item, and a description and action script shown as multi-line text in the
 * Unity inspector.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//-------------------------------------------------------
namespace SellaTro.Data
{

	//---------------------------------------------------
	[Serializable]
	public class DS_BackgroundsJSON : I_JSONable
	{
		/// <summary>
		/// Has no initializer, unlike DataHeader, so a freshly constructed object holds null here.
		/// </summary>
		public List<DS_BackgroundsJSON.DS_BackgroundData> BackgroundData;


		public void RebuildLookup()
		{
		}

		public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();


		//--- Data Objects --------------------------------

		[Serializable]
		public class DS_BackgroundData
		{
			public    string Name;
			public    string SourceID;
			public    BC_DataItemJSON DataItem = new BC_DataItemJSON();						// DataItem
			[TextArea (minLines: 1, maxLines: 10)]  											// UnityEngine/Unity multi-line text field
			public    string Description;
			[TextArea (minLines: 1, maxLines: 10)]  											// UnityEngine/Unity multi-line text field
			public    string ActionScript;
		}   // DS_BackgroundData
	}   // DS_BackgroundsJSON


    //---------------------------------------------------
}	// END SellaTro
