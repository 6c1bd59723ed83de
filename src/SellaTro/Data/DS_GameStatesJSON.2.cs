/*
 * Records the user's current selections so they can be saved as JSON and restored: storage, spell
 * class, game set, character, campaign, chapter, location, area and NPC. Each map view (chapter,
 * location and area) keeps its own map mode flag, scroll position, scroll map position and zoom,
 * so each view can reopen where it was left. Fields marked NonSerialized hold loaded data objects
 * that are not written out and stay null after a load until code assigns them again. Space and
 * Header only group the fields in the Unity inspector. RebuildLookup does nothing, since this
 * class keeps no lookup.
 */
using System;
using UnityEngine;

namespace SellaTro.Data
{
	[Serializable]
	public class DS_GameStatesJSON : I_JSONable
	{
		[Space]
		[Header("General")]
		public int CurrentStorage = -1;
		public int CurrentSpellClass = -1;
        public int CurrentEnhancementIndex = -3;

		[Space]
		[Header("Current Game Set")]
		public string CurrentGameSetID;
		public string CurrentGameSetBaseID;
		public string CurrentGameSetName;
		public string CurrentGameSetAssetBundle;
		/// <summary>
		/// Runtime copy of the current game set's data; it is not saved, so only the ID, base ID,
		/// name and asset bundle fields above survive a reload.
		/// </summary>
		[NonSerialized]
		public DS_GameSetsJSON.DS_GameSetData CurrentGameSetSingleData = null;


		[Space]
		[Header("Current Character Selections")]
		public string CurrentCharacterID;
		public string CurrentCharacterName;

		[Space]
		[Header("Current Campaign")]
		public string CurrentCampaignID;
		public string CurrentCampaignName;
		public string CurrentCampaignAssetBundle;
		/// <summary>
		/// This field and the next are runtime-only, like the game set data above, and are null
		/// after loading until set again.
		/// </summary>
		[NonSerialized]
		public DS_CampaignsJSON.DS_CampaignData CurrentCampaignData = null;
		[NonSerialized]
		public DS_CampaignSingleJSON CurrentCampaignSingleData = null;

		[Space]
		[Header("Current Campaign Chapter")]
		public uint CurrentCampaignChapterID;
		public string CurrentCampaignChapterName;
		public bool CurrentCampaignChapterMapMode = false;
		/// <summary>
		/// Zoom defaults to 0.5 and scroll position to zero for a view that has never been opened.
		/// </summary>
		public float CurrentCampaignChapterScrollPos = 0;
		public Vector2 CurrentCampaignChapterScrollMapPos = Vector2.zero;
		public float CurrentCampaignChapterScrollZoom = 0.5f;
		[NonSerialized]
		public DS_CampaignChapterJSON.DS_CampaignChapterData CurrentCampaignChapterData = null;

		[Space]
		[Header("Current Campaign Location")]
		public uint CurrentCampaignLocationID;
		public string CurrentCampaignLocationName;
		public bool CurrentCampaignLocationMapMode = false;
		public float CurrentCampaignLocationScrollPos = 0;
		public Vector2 CurrentCampaignLocationScrollMapPos = Vector2.zero;
		public float CurrentCampaignLocationScrollZoom = 0.5f;
		[NonSerialized]
		public DS_CampaignLocationsJSON.DS_CampaignLocationData CurrentCampaignLocationData = null;

		[Space]
		[Header("Current Campaign Area")]
		public uint CurrentCampaignAreaID;
		public string CurrentCampaignAreaName;
		public bool CurrentCampaignAreaMapMode = false;
		public float CurrentCampaignAreaScrollPos = 0;
		public Vector2 CurrentCampaignAreaScrollMapPos = Vector2.zero;
		public float CurrentCampaignAreaScrollZoom = 0.5f;
		[NonSerialized]
		public DS_CampaignAreasJSON.DS_CampaignAreaData CurrentCampaignAreaData = null;

		[Space]
		[Header("Current NPC")]
		public string CurrentNPCID;
		public string CurrentNPCName;
		
		#region Other Functions
		public void RebuildLookup ()
		{
			return;
		}
		#endregion
	}
}
