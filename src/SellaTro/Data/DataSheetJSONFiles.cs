/*
 * Holds the serializable data records for a campaign: version numbers, chapters, locations, areas,
 * campaign elements, encounters, loot, parties, one whole campaign and one NPC. All ten outer
 * classes implement I_JSONable and have a RebuildLookup with an empty body. Most of them pair a
 * list of nested records with one BC_DataHeaderJSON. Chapter, location, area and element records
 * repeat their parents' ChapterID, LocationID and AreaID, and encounter and loot records carry an
 * ElementID of the same uint type as the elements. The clone methods copy plain fields into new
 * instances, so editing a copy leaves its source unchanged.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace SellaTro.Data
{
	/// <summary>
	/// Holds only two ints with initializer defaults and no list or header. Serializable lets Unity
	/// serialize this class, and the same attribute on each nested record lets records inside lists
	/// serialize too.
	/// </summary>
	[System.Serializable]
	public class DS_VersionsJSON : I_JSONable //Current Version for Datapack System
	{
		public  int DataVersion = 19;
		public  int PackIndexVersion = -1;

		/// <summary>
		/// The body is empty, so a call leaves the object unchanged; every RebuildLookup in this
		/// document is empty in the same way.
		/// </summary>
		public void RebuildLookup()
		{

		}
	}


	/// <summary>
	/// Wraps the list of campaign element records with one data header.
	/// </summary>
	[System.Serializable]
	public class DS_CampaignElementsJSON : I_JSONable //campaign scene elements
	{
		[System.Serializable]
		public class DS_CampaignElementData
		{
			public string                     Title;
			/// <summary>
			/// ChapterID, LocationID and AreaID match the id fields on the chapter, location and
			/// area records, so the three together tie an element to one area.
			/// </summary>
			public uint                       ChapterID;
			public uint                       LocationID;
			public uint                       AreaID;
			public uint                       ElementID;
			public uint                       LinkID;
			public CS_GlobalCollections.ENUM_ElementType ElementType;
			/// <summary>
			/// Track and Order have no initializer, so a new element starts at 0 for both, and no
			/// range is enforced here.
			/// </summary>
			public int					          Track;
			public int                        Order;
			/// <summary>
			/// TextArea(2, 20) only changes how the Unity inspector draws the string, as a box of 2
			/// to 20 lines; stored values are unaffected. The same holds for every TextArea
			/// attribute in this document.
			/// </summary>
			[TextArea(2, 20)]
			public string                     Text;
			[TextArea(2, 20)]
			public string                     Image;
			[TextArea(2, 20)]
			public string                     URL;
			[TextArea(2, 10)]
			public string                     Options;
			public string                     BundleID;
			public string                     BundleItemID;
			/// <summary>
			/// Initialized inline, so a new element never has a null DataItem.
			/// </summary>
			public BC_DataItemJSON            DataItem               = new BC_DataItemJSON();
		}

		/// <summary>
		/// There is no initializer, so a newly constructed wrapper holds null here until a list is
		/// assigned; the same is true of the record lists in the other wrappers.
		/// </summary>
		public List<DS_CampaignElementData>   CampaignElementData;

		public BC_DataHeaderJSON              DataHeader               = new BC_DataHeaderJSON();

		public void RebuildLookup(){}
	}

	/// <summary>
	/// Wraps encounter records. Each record keeps its initiative order, its participants and its
	/// loot, plus round and turn counters.
	/// </summary>
	[System.Serializable]
	public class DS_CampaignEncountersJSON : I_JSONable //campaign scene encounter
	{
		[System.Serializable]
		public class DS_CampaignEncounterData
		{
			public uint                             ElementID;
			public BC_DataItemJSON                  DataItem               = new BC_DataItemJSON();
			/// <summary>
			/// PlayerInitiatives, EncounterItems and EncounterLoot have no initializers, so all
			/// three are null on a new record.
			/// </summary>
			public List<DS_PlayerInitiatives>       PlayerInitiatives;
			public List<DS_CampaignEncounterItemData>EncounterItems;
			public List<DS_CampaignEncounterLootData>EncounterLoot;              
			/// <summary>
			/// The three round and turn counters start at 1 rather than 0 on a new record, and both
			/// flags below start false.
			/// </summary>
			public int                              CurrentRound           = 1;
			public int                              CurrentTurns           = 1;
			public int                              CurrentTurnInRoundNo   =1;
			public bool                             HasInitiativeRolls     = false;
			public bool                             IsGenerated            = false;
		}

		[System.Serializable]
		public class DS_PlayerInitiatives
		{
			public string BroadcastID;
			public string BaseCharacterID;
			public int    Initiative;
			public int    InitTag;

			/// <summary>
			/// Sets all four fields from the arguments. The class declares no parameterless
			/// constructor, so C# code that creates one must supply every value.
			/// </summary>
			public DS_PlayerInitiatives(string _BroadcastID, string _BaseCharacterID, int _Initiative, int _InitTag)
			{
				BroadcastID     = _BroadcastID;
				BaseCharacterID = _BaseCharacterID;
				Initiative      = _Initiative;
				InitTag         = _InitTag;
			}
		}

		/// <summary>
		/// Inherits every field of DS_MonstersJSON.DS_MonsterLoot and adds two flags: IsAvail
		/// starts true and IsTemp starts false.
		/// </summary>
		[System.Serializable]
		public class DS_CampaignEncounterLootData : DS_MonstersJSON.DS_MonsterLoot
		{
			public bool                            IsAvail                = true;
			public bool               IsTemp                 = false;
		}

		[System.Serializable]
		public class DS_CampaignEncounterItemData
		{
			public string ItemName;
			public int    Tag;
			public int    Qty;
			public int    QtyLeft;
			public int    HP;
			public int    HPLeft;

			/// <summary>
			/// ArrivalRound and Initiative start at 0, and FriendlyStatus starts at -999 on a new
			/// item.
			/// </summary>
			public int    ArrivalRound       =     0;
			public int    Initiative         =     0;	
			public string OverrideName       =    "";
			public int    FriendlyStatus     =   -999;

			public string NPCName;
			public bool   IsLooted           = false;
			public bool   IsXPed             = false;
			/// <summary>
			/// IsTemporary is the only flag in this class that starts true.
			/// </summary>
			public bool   IsTemporary        =  true;
			/// <summary>
			/// Each random flag has its own pair of bounds: RandQtyMin and RandQtyMax for quantity,
			/// RandHPMin and RandHPMax for HP. The bounds have no initializer and start at 0.
			/// </summary>
			public bool   IsRandQty          = false;
			public int    RandQtyMin;
			public int    RandQtyMax;
			public bool   IsRandHP           = false;
			public int    RandHPMin;
			public int    RandHPMax;
			public bool   IsRandItem         = false;
			public uint   TableID;
			public int    ForceRange;
			public bool   GroupTogether      = false;

			/// <summary>
			/// Creates a new instance and copies every field one by one. All the fields are ints,
			/// uints, bools or strings, and strings are immutable, so changing the copy never
			/// changes the original. A field added to the class must also be added here, or the
			/// copy keeps its default. For example, a new bool set true on the source would come
			/// back false.
			/// </summary>
			public DS_CampaignEncounterItemData CloneData()
			{
				DS_CampaignEncounterItemData newData = new DS_CampaignEncounterItemData();
				newData.ItemName       = ItemName;
				newData.Tag            = Tag;
				newData.Qty            = Qty;
				newData.QtyLeft        = QtyLeft;
				newData.HP             = HP;
				newData.HPLeft         = HPLeft;
				newData.NPCName        = NPCName;				             
				newData.ArrivalRound   = ArrivalRound;
				newData.Initiative     = Initiative;	
				newData.OverrideName   = OverrideName;
				newData.FriendlyStatus = FriendlyStatus;
				newData.IsLooted       = IsLooted;
				newData.IsXPed         = IsXPed;
				newData.IsTemporary    = IsTemporary;
				newData.IsRandQty      = IsRandQty;
				newData.RandQtyMin     = RandQtyMin;
				newData.RandQtyMax     = RandQtyMax;
				newData.IsRandHP       = IsRandHP;
				newData.RandHPMin      = RandHPMin;
				newData.RandHPMax      = RandHPMax;
				newData.IsRandItem     = IsRandItem;
				newData.TableID        = TableID;
				newData.ForceRange     = ForceRange;    
				newData.GroupTogether  = GroupTogether; 			
				return newData;
			}
		}

		public List<DS_CampaignEncounterData>      CampaignEncounterData;

		public BC_DataHeaderJSON                   DataHeader = new BC_DataHeaderJSON();

		public void RebuildLookup(){}
	}


	/// <summary>
	/// Wraps loot records, each holding a list of loot items for one ElementID.
	/// </summary>
	[System.Serializable]
	public class DS_CampaignLootJSON : I_JSONable //campaign scene loot
	{
		[System.Serializable]
		public class DS_CampaignLootData
		{
			public uint                                ElementID;
			public BC_DataItemJSON                     DataItem               = new BC_DataItemJSON();
			/// <summary>
			/// LootItems has no initializer and is null on a new record; IsGenerated starts false.
			/// </summary>
			public List<DS_CampaignLootDataItemData>   LootItems; 
			public bool                                IsGenerated            = false;
		}

		/// <summary>
		/// A smaller item shape than the encounter item, with no HP, initiative or looted flags.
		/// IsTemporary starts true, both random flags start false, and TableID and ForceRange start
		/// at 0.
		/// </summary>
		[System.Serializable]
		public class DS_CampaignLootDataItemData
		{
			public string ItemName;
			public string OverrideName;
			public int    Qty;
			public int    QtyLeft;
			public bool   IsTemporary      = true;
			public bool   IsRandQty        = false;
			public int    RandQtyMin;
			public int    RandQtyMax;
			public bool   IsRandItem       = false;
			public uint   TableID;
			public int    ForceRange;
		}

		public List<DS_CampaignLootData>      CampaignLootData;

		public BC_DataHeaderJSON              DataHeader             = new BC_DataHeaderJSON();

		public void RebuildLookup(){}
	}

	/// <summary>
	/// Wraps area records. Each area carries its parent ChapterID and LocationID as well as its own
	/// AreaID.
	/// </summary>
	[System.Serializable]
	public class DS_CampaignAreasJSON : I_JSONable //campaign scene areas
	{
		[System.Serializable]
		public class DS_CampaignAreaData
		{
			public string                              Name;
			public uint                                ChapterID;
			public uint                                LocationID;
			public uint                                AreaID;
			/// <summary>
			/// Starts at 1 on a new area, and CloneWithNoReference copies it unchanged.
			/// </summary>
			public uint                                NextElementID          = 1;
			public CS_GlobalCollections.ENUM_CampaignStatus Status;
			public CS_GlobalCollections.ENUM_CampaignCardTypes     CardType;
			public int                                 DisplayOrder;
			/// <summary>
			/// CoordInfo and SizeInfo are Vector2Int structs, so assigning them copies both ints.
			/// </summary>
			public Vector2Int                          CoordInfo; 
			public Vector2Int                          SizeInfo; 
			/// <summary>
			/// ACSpeed starts at 10 on a new area.
			/// </summary>
			public int                                 ACSpeed                = 10; 
			public string                              MapLabel;
			[TextArea(2, 10)]
			public string                              SubTitle;
			[TextArea(2, 10)]
			public string                              Description;
			[TextArea(2, 10)]
			public string                              Stats;
			public string                              BundleID;
			public string                              BundleMapImageID;
			public string                              BundleMoodID;
			public string                              BundleMoodItemID;
			public BC_DataItemJSON                     DataItem               = new BC_DataItemJSON();

			/// <summary>
			/// Copies every field except DataItem into a new record. The copy keeps the new
			/// BC_DataItemJSON from its field initializer, so it shares no object with the source.
			/// For example, cloning an area whose DataItem was edited gives a copy with the same
			/// Name, ids and NextElementID, but with a default DataItem.
			/// </summary>
			public DS_CampaignAreaData CloneWithNoReference()
			{
				DS_CampaignAreaData newData = new DS_CampaignAreaData();
				newData.Name               = Name;
				newData.ChapterID          = ChapterID;
				newData.LocationID         = LocationID;
				newData.AreaID             = AreaID;
				newData.NextElementID      = NextElementID;
				newData.Status             = Status; 
				newData.CardType           = CardType;
				newData.DisplayOrder       = DisplayOrder;
				newData.CoordInfo          = CoordInfo;
				newData.SizeInfo           = SizeInfo;
				newData.MapLabel           = MapLabel;
				newData.SubTitle           = SubTitle;
				newData.Description        = Description;
				newData.Stats              = Stats;
				newData.BundleID           = BundleID;
				newData.BundleMapImageID   = BundleMapImageID;
				newData.BundleMoodID       = BundleMoodID;
				newData.BundleMoodItemID   = BundleMoodItemID; 
				newData.ACSpeed            = ACSpeed;
				return newData;
			}
		}

		public List<DS_CampaignAreaData>      CampaignAreaData;

		public BC_DataHeaderJSON              DataHeader = new BC_DataHeaderJSON();

		public void RebuildLookup(){}
	}

	/// <summary>
	/// Wraps chapter records. These have the same shape as area and location records, except that a
	/// chapter holds only its own ChapterID and keeps NextLocationID.
	/// </summary>
	[System.Serializable]
	public class DS_CampaignChapterJSON : I_JSONable //campaign scene chapters
	{
		[System.Serializable]
		public class DS_CampaignChapterData
		{
			public string                              Name;
			public uint                                ChapterID;
			/// <summary>
			/// Starts at 1 on a new chapter and is copied unchanged by CloneWithNoReference.
			/// </summary>
			public uint                                NextLocationID         = 1;
			public CS_GlobalCollections.ENUM_CampaignStatus Status;
			public CS_GlobalCollections.ENUM_CampaignCardTypes     CardType;
			public int                                 DisplayOrder;
			public Vector2Int                          CoordInfo; 
			public Vector2Int                          SizeInfo; 
			public int                                 ACSpeed                = 10; 
			public string                              MapLabel;
			[TextArea(2, 10)]
			public string                              SubTitle;
			[TextArea(2, 10)]
			public string                              Description;
			[TextArea(2, 10)]
			public string                              Stats;
			public string                              BundleID;
			public string                              BundleMapImageID;
			public string                              BundleMoodID;
			public string                              BundleMoodItemID;
			public BC_DataItemJSON                     DataItem               = new BC_DataItemJSON();

			/// <summary>
			/// Follows the same copy pattern as the area clone: every plain field is copied, and
			/// DataItem stays a new default instance.
			/// </summary>
			public DS_CampaignChapterData CloneWithNoReference()
			{
				DS_CampaignChapterData newData = new DS_CampaignChapterData();
				newData.Name               = Name;
				newData.ChapterID          = ChapterID;
				newData.NextLocationID     = NextLocationID;
				newData.Status             = Status; 
				newData.CardType           = CardType;
				newData.DisplayOrder       = DisplayOrder;
				newData.CoordInfo          = CoordInfo;
				newData.SizeInfo           = SizeInfo;
				newData.MapLabel           = MapLabel;
				newData.SubTitle           = SubTitle;
				newData.Description        = Description;
				newData.Stats              = Stats;
				newData.BundleID           = BundleID;
				newData.BundleMapImageID   = BundleMapImageID;
				newData.BundleMoodID       = BundleMoodID;
				newData.BundleMoodItemID   = BundleMoodItemID; 
				newData.ACSpeed            = ACSpeed;
				return newData;
			}
		}

		public List<DS_CampaignChapterData>      CampaignChapterData;

		public BC_DataHeaderJSON                 DataHeader = new BC_DataHeaderJSON();

		public void RebuildLookup(){}
	}

	/// <summary>
	/// Wraps location records. Each location carries its parent ChapterID and its own LocationID,
	/// and keeps NextAreaID.
	/// </summary>
	[System.Serializable]
	public class DS_CampaignLocationsJSON : I_JSONable //campaign scene locations
	{
		[System.Serializable]
		public class DS_CampaignLocationData
		{
			public string                              Name;
			public uint                                ChapterID;
			public uint                                LocationID;	
			/// <summary>
			/// Starts at 1 on a new location, like the next-id counters on chapters and areas.
			/// </summary>
			public uint                                NextAreaID             = 1;	
			public CS_GlobalCollections.ENUM_CampaignStatus Status;
			public CS_GlobalCollections.ENUM_CampaignCardTypes     CardType;
			public int                                 DisplayOrder;
			public Vector2Int                          CoordInfo; 
			public Vector2Int                          SizeInfo; 
			public int                                 ACSpeed                = 10; 
			public string                              MapLabel;
			[TextArea(2, 10)]
			public string                              SubTitle;
			[TextArea(2, 10)]
			public string                              Description;
			[TextArea(2, 10)]
			public string                              Stats;
			public string                              BundleID;
			public string                              BundleMapImageID;
			public string                              BundleMoodID;
			public string                              BundleMoodItemID;
			public BC_DataItemJSON                     DataItem               = new BC_DataItemJSON();

			/// <summary>
			/// Copies each field except DataItem, which stays the new default from the initializer,
			/// so the copy and the source share no objects.
			/// </summary>
			public DS_CampaignLocationData CloneWithNoReference()
			{
				DS_CampaignLocationData newData = new DS_CampaignLocationData();
				newData.Name               = Name;
				newData.ChapterID          = ChapterID;
				newData.LocationID         = LocationID;
				newData.NextAreaID         = NextAreaID;
				newData.Status             = Status; 
				newData.CardType           = CardType;
				newData.DisplayOrder       = DisplayOrder;
				newData.CoordInfo          = CoordInfo;
				newData.SizeInfo           = SizeInfo;
				newData.MapLabel           = MapLabel;
				newData.SubTitle           = SubTitle;
				newData.Description        = Description;
				newData.Stats              = Stats;
				newData.BundleID           = BundleID;
				newData.BundleMapImageID   = BundleMapImageID;
				newData.BundleMoodID       = BundleMoodID;
				newData.BundleMoodItemID   = BundleMoodItemID; 
				newData.ACSpeed            = ACSpeed;
				return newData;
			}
		}

		public List<DS_CampaignLocationData>      CampaignLocationData;

		public BC_DataHeaderJSON                  DataHeader = new BC_DataHeaderJSON();

		public void RebuildLookup(){}
	}
	
	/// <summary>
	/// Wraps party records, which list characters, NPCs and monsters as strings.
	/// </summary>
	[System.Serializable]
	public class DS_CampaignPartyJSON : I_JSONable //campaign party setting changes
	{
		[System.Serializable]
		public class DS_CampaignPartyData
		{
			/// <summary>
			/// The three string lists have no initializer and are null on a new record; PartyID
			/// starts at 0.
			/// </summary>
			public List<string>                        Characters;
			public List<string>                        NPCs;	
			public List<string>                        Monsters;
			public int                                 PartyID                = 0;
			public BC_DataItemJSON                     DataItem               = new BC_DataItemJSON();
		}

		public List<DS_CampaignPartyData>     CampaignPartyData;

		public BC_DataHeaderJSON              DataHeader = new BC_DataHeaderJSON();

		public void RebuildLookup(){}
	}

	/// <summary>
	/// Holds one whole campaign, with its settings, notes, time tracking, UI header texts and quick
	/// button lists, plus a header and a data item.
	/// </summary>
	[System.Serializable]
	public class DS_CampaignSingleJSON : I_JSONable //campaigns
	{
		public string		                              Name;                 // The name of the campaign
		public BC_DataHeaderJSON	                        DataHeader             = new BC_DataHeaderJSON();           // Campaign header info
		public BC_DataItemJSON	                          DataItem               = new BC_DataItemJSON();             // Campaign data item info
		public string		                              CampaignID;           // Campaign ID
		/// <summary>
		/// Starts at 1 on a new campaign.
		/// </summary>
		public uint                                NextChapterID          = 1;
		public CS_GlobalCollections.ENUM_CampaignStatus         Status;
		public string		                              BaseGameSetID;        // Base Settings used for campaign
		[TextArea(2, 10)]
		public string	                              SubTitle;             // A small text snippet version of a Description
		[TextArea(2, 10)]
		public string		                              Description;          // A long text snippet describing the campaign
		public string		                              BundleID;
		[TextArea(2, 10)]
		public string		                              Stats;                //Campaign DM stats... good way to save notes in here
		[TextArea(2, 10)]
		public string		                              GlobalCampaignNotes;  //Personal notes starting at campaign level    
		[TextArea(2, 10)]
		public string		                              GlobalCharacterNotes; //Personal notes for characters for entire campaign
		[TextArea(2, 10)]
		public List<string>                        GMCampaignTimeLabels   = new List<string> { "Campaign", "Last Long Rest" };
		[TextArea(2, 10)]
		public List<string>                        GMCampaignTimes        = new List<string> { "0:0", "0:0" };
		public string                              CampaignTimeFormat     = "0:01:13:00:00:60:AM:PM::::Y";
		public string                              TimeSeparator          = ":";
		/// <summary>
		/// Header and sub-header texts start with these English defaults and are stored per
		/// campaign, so each campaign record can carry its own wording.
		/// </summary>
		public string                              ChapterHeader          = "Chapter List";
		public string                              ChapterSubHeader       = "Which chapter are your adventurers about to begin?";
		public string                              LocationHeader         = "Locations";
		public string                              LocationSubHeader      = "Which location are your adventurers heading to?";
		public string                              AreaHeader             = "Areas";
		public string                              AreaSubHeader          = "Which area have your adventurers entered?";
		public string                              ChapterMapHeader       = "Chapter Map";
		public string                              ChapterMapSubHeader    = "Choose the campaign chapter from the map that you want to use for this session";
		public string                              LocationMapHeader      = "Location Map";
		public string                              LocationMapSubHeader   = "Choose the campaign location from the map that you want to use for this session";
		public string                              AreaMapHeader          = "Area Map";
		public string                              AreaMapSubHeader       = "Choose the campaign area from the map that you want to use for this session";
		public string                              QuestMissionTitle      = "Quest";
		public string                              Track1Name             = "Story, Maps & Points of Interest";
		public string                              Track2Name             = "Encounters, Loot & XP";
		public string                              Track3Name             = "Mood, SFX, Music & Other Misc Elements";

		/// <summary>
		/// Both button lists start empty rather than null, unlike the record lists in the wrapper
		/// classes.
		/// </summary>
		public List<CS_CampaignQuickControlsQuickControls.QuickControlButton> 	  QuickControlButtons   = new List<CS_CampaignQuickControlsQuickControls.QuickControlButton>();      //What buttons are to be displayed against conditions
		public List<CS_CampaignQuickControlsQuickAudio.QuickAudioButton> 	          QuickAudioButtons     = new List<CS_CampaignQuickControlsQuickAudio.QuickAudioButton>();        // What buttons are displayed for audio when listening.
		/// <summary>
		/// OverrideSpectatorID starts at 0 on a new campaign.
		/// </summary>
		public uint                                                                   OverrideSpectatorID   = 0;  // Override spectator version to be shown

		/// <summary>
		/// Builds a DS_CampaignsJSON.DS_CampaignData with the given ID and name. It copies Status,
		/// BaseGameSetID, SubTitle, Description, Stats and BundleID from this campaign. Other
		/// fields here, such as NextChapterID, notes, time lists, headers and button lists, are not
		/// carried over. For example, calling it with "c2" and "Copy" on a campaign named "Main"
		/// returns data named "Copy" with ID "c2" and the same Description.
		/// </summary>
		public DS_CampaignsJSON.DS_CampaignData CloneFromSingleData(string _NewID, string _NewName)
		{
			DS_CampaignsJSON.DS_CampaignData newData = new DS_CampaignsJSON.DS_CampaignData();
			newData.CampaignID = _NewID;
			newData.Name       = _NewName;
			newData.Status	   = this.Status;
			newData.BaseGameSetID = this.BaseGameSetID;
			newData.SubTitle      = this.SubTitle;
			newData.Description   = this.Description;
			newData.Stats        = this.Stats;
			newData.BundleID = this.BundleID;
			return newData;
		}

		public void RebuildLookup(){}
	}

	/// <summary>
	/// Wraps the detail data of one NPC, using the character detail type, together with one data
	/// header.
	/// </summary>
	[System.Serializable]
	public class DS_NPCSingleJSON : I_JSONable //An individual NPC
	{
		public DS_CharacterSingleJSON.DS_CharacterDetailData NPCSingleData;
		public BC_DataHeaderJSON                             DataHeader    = new BC_DataHeaderJSON();

		public void RebuildLookup(){}
	}

} // SellaTro.Data
