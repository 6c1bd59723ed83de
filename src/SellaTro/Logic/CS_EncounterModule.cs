///------------------------------------------------------
/// Description: This module handles engine logic for Encounters
///------------------------------------------------------

using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

using SellaTro.Data;
using SellaTro.Logic;
using SellaTro.Utilities;
using SellaTro.Utilities.ImageUtils;

namespace SellaTro.Logic
{
	/// <summary>
	/// Builds and tracks the combatants of one stored campaign encounter in FullEncounterList, then
	/// splits them into an initiative order and a reserves list by arrival round.
	/// RegenerateTheEncounter resets the stored data and runs each planned item through
	/// GenerateThisItem. That method picks fixed, random-quantity or random-table handling and
	/// sends each unit to an AddToWorkingEncounterTable overload. The overload looks up the monster
	/// or NPC, rolls initiative and HP, appends an entry and, while generating, stores a temporary
	/// item record. ReloadTheEncounter rebuilds entries from those temporary records instead. Rolls
	/// arrive by callback, so every step runs as a coroutine that waits for them, and the Add
	/// methods refresh the lists and save after generating.
	/// </summary>
	public class CS_EncounterModule
	{
		public class EncounterEngineData
		{
			/// <summary>
			/// Entries built by this class keep -1 here.
			/// </summary>
			public int NetworkID = -1;
			public string PlayerBroadcastName = "";
			public string PlayerUser = "";
			public Texture2D CharacterImage = null;
			public bool HasInitiative = true;
			public int Initiative = 0;
			/// <summary>
			/// Second sort key after Initiative in both lists. Higher values come first, so the
			/// default of 999 puts untagged entries ahead of tagged ones on an initiative tie.
			/// </summary>
			public int InitTag = 999;
			public int InitTie = 0;
			/// <summary>
			/// The entry counts as active once ArrivalRound &lt;= RoundNo. Until then
			/// RefreshAllLists keeps it in ReservesList.
			/// </summary>
			public int ArrivalRound = 0;
			public string Name = "";
			public int HP = 0;
			public int TempHP = 0;
			/// <summary>
			/// Group size for a grouped monster entry. Single monsters and NPCs get 1.
			/// </summary>
			public int Qty = 0;
			public string OverrideName = "";
			/// <summary>
			/// -999 marks "not set": AddToWorkingEncounterTable swaps it for Enemy on monsters and
			/// Neutral on NPCs.
			/// </summary>
			public int FriendlyStatus = -999;
			public CS_ConnectedPlayerData ConnectedPlayerData = null;
			/// <summary>
			/// Only SaveCharactersAndNPCs and SaveCampaignEncounter read this. The builders in this
			/// class never fill it.
			/// </summary>
			public DS_CharacterSingleJSON.DS_CharacterDetailData CharacterSheet = null;
			/// <summary>
			/// Set by AddToWorkingEncounterTable when the item names an NPC. MonsterSheet is set
			/// instead when it names a monster, so an entry built here has one of the two.
			/// </summary>
			public DS_CharacterSingleJSON.DS_CharacterDetailData NPCSheet = null;
			public DS_MonstersJSON.DS_MonsterData MonsterSheet = null;
			/// <summary>
			/// While generating, this is switched to the temporary record stored for the entry.
			/// RegenerateTheEncounter removes every entry where this is non-null and keeps the
			/// rest.
			/// </summary>
			public DS_CampaignEncountersJSON.DS_CampaignEncounterItemData CampaignEncounterDataItemData = null;
		}

		/// <summary>
		/// Master list of all combatants. InitiativeList and ReservesList are filtered, sorted
		/// copies rebuilt by RefreshAllLists, and both stay null until its first call.
		/// </summary>
		public List<EncounterEngineData> FullEncounterList;
		public List<EncounterEngineData> InitiativeList;
		public List<EncounterEngineData> ReservesList;
		public DS_CampaignEncountersJSON.DS_CampaignEncounterData CampaignEncounterData = null;
		/// <summary>
		/// When true, the constructor clears the stored player initiatives so they are gathered
		/// again.
		/// </summary>
		public bool ReCalcPlayerInitiative = true;
		/// <summary>
		/// RoundNo, TurnNo and TurnInRoundNo are reset to 1 by RegenerateTheEncounter, read from
		/// the stored data by ReloadTheEncounter and written back by SaveCampaignEncounter. RoundNo
		/// also decides which entries RefreshAllLists treats as arrived.
		/// </summary>
		public int RoundNo = 1;
		public int TurnNo = 1;
		public int TurnInRoundNo = 1;

		/// <summary>
		/// RefreshAllLists invokes this without a null check, so the constructor must be given a
		/// callback.
		/// </summary>
		private UnityEngine.Events.UnityAction RefreshLists = null;

		/// <summary>
		/// Ensures PlayerInitiatives is never null afterwards and empties it when a recalculation
		/// is requested. Only FullEncounterList is created here, so RefreshAllLists must run before
		/// the two derived lists are read.
		/// </summary>
		public CS_EncounterModule(DS_CampaignEncountersJSON.DS_CampaignEncounterData _CampaignEncounterData, bool _ReCalcPlayerInitiative, UnityEngine.Events.UnityAction _RefreshLists)
		{
			CampaignEncounterData = _CampaignEncounterData;
			ReCalcPlayerInitiative = _ReCalcPlayerInitiative;
			RefreshLists = _RefreshLists;

			if (CampaignEncounterData.PlayerInitiatives == null)
			{
				CampaignEncounterData.PlayerInitiatives = new();
			}
			else
			{
				if (ReCalcPlayerInitiative == true)
				{
					CampaignEncounterData.PlayerInitiatives.Clear();
				}
			}

			FullEncounterList = new();
		}

		/// <summary>
		/// Example with RoundNo 2 and entries arriving in rounds 1, 2 and 3: the first two go to
		/// InitiativeList, highest Initiative first, then highest InitTag. The round-3 entry goes
		/// to ReservesList, where the latest arrival round is listed first. The callback runs after
		/// both lists are replaced, so it always sees the new ones.
		/// </summary>
		public void RefreshAllLists()
		{
			InitiativeList = FullEncounterList.Where(x => x.ArrivalRound <= RoundNo).OrderByDescending(x => x.Initiative).ThenByDescending(x => x.InitTag).ToList();
			ReservesList = FullEncounterList.Where(x => x.ArrivalRound > RoundNo).OrderByDescending(x => x.ArrivalRound).ThenByDescending(x => x.Initiative).ThenByDescending(x => x.InitTag).ToList();

			RefreshLists();
		}

		/// <summary>
		/// Order matters here. The reset removes old temporary records and clears
		/// HasInitiativeRolls, so every unit rolls a fresh initiative. The loop then regenerates
		/// from the planned items only.
		/// </summary>
		public IEnumerator RegenerateTheEncounter()
		{
			RoundNo = 1;
			TurnNo = 1;
			TurnInRoundNo = 1;

			CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox("Generating Encounter", "");

			yield return ResetCurrentEncounter(true);

			// Drops the entries created from encounter items and keeps any others, such as those
			// for connected clients.
			FullEncounterList.RemoveAll(x => x.CampaignEncounterDataItemData != null);

			// The count is read once at the start and the loop walks down to zero. The temporary
			// records that GenerateThisItem appends sit above the starting index, so they are
			// never generated again in this pass.
			for (int _ItemCount = CampaignEncounterData.EncounterItems.Count - 1; _ItemCount >= 0; _ItemCount--)
			{
				CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox("Generating Encounter", CampaignEncounterData.EncounterItems[_ItemCount].ItemName);
				// Passing false for a new item means each unit gets a separate new temporary
				// record, and the planned item itself is left unchanged.
				yield return GenerateThisItem(CampaignEncounterData.EncounterItems[_ItemCount], null, false);
			}

			// From now on, builds reuse each record's stored Initiative instead of rolling, unless
			// it is -999.
			CampaignEncounterData.HasInitiativeRolls = true;
			CampaignEncounterData.IsGenerated = true;

			// Writes the reset counters and player initiatives to the encounter and saves the
			// JSON.
			SaveCampaignEncounter();
			CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();

			yield return null;
		}

		public IEnumerator ReloadTheEncounter()
		{
			// Restores the saved position in the encounter instead of starting again at round 1.
			RoundNo = CampaignEncounterData.CurrentRound;
			TurnNo = CampaignEncounterData.CurrentTurns;
			TurnInRoundNo = CampaignEncounterData.CurrentTurnInRoundNo;

			CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox("Generating Encounter", "");

			if (FullEncounterList.Count > 0)
			{
				for (int _FullListCount = FullEncounterList.Count - 1; _FullListCount >= 0; _FullListCount--)
				{
					// Keeps only entries tied to connected clients of ClientType Player or Traditional. Every
					// monster and NPC entry is dropped here and rebuilt from the stored temporary
					// items below, so a reload never duplicates them.
					if (FullEncounterList[_FullListCount].ConnectedPlayerData == null || (FullEncounterList[_FullListCount].ConnectedPlayerData.ClientType != CS_GlobalCollections.ENUM_ClientType.Player && FullEncounterList[_FullListCount].ConnectedPlayerData.ClientType != CS_GlobalCollections.ENUM_ClientType.Traditional))
					{
						FullEncounterList.RemoveAt(_FullListCount);
					}
				}
			}

			// Only temporary records are rebuilt, using QtyLeft and the stored Tag. Generating is
			// false here, so HP comes from HPLeft and no records are added to EncounterItems while
			// this loop walks it.
			for (int _ItemCount = CampaignEncounterData.EncounterItems.Count - 1; _ItemCount >= 0; _ItemCount--)
			{
				if (CampaignEncounterData.EncounterItems[_ItemCount].IsTemporary == true)
				{
					CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox("Generating Encounter", $"{CampaignEncounterData.EncounterItems[_ItemCount].ItemName} ({CampaignEncounterData.EncounterItems[_ItemCount].Tag})");
					yield return AddToWorkingEncounterTable(CampaignEncounterData.EncounterItems[_ItemCount], CampaignEncounterData.EncounterItems[_ItemCount].QtyLeft, CampaignEncounterData.EncounterItems[_ItemCount].Tag, null, false, false);
				}
			}
			CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();

			// Set only after the loop. If the stored flag was false when the reload began,
			// initiatives were rolled during the rebuild; if it was true, stored values were used.
			CampaignEncounterData.HasInitiativeRolls = true;
		}

		/// <summary>
		/// Resets only the stored encounter data: FullEncounterList and this instance's counters
		/// are left untouched. With the flag false, temporary records are kept with their current
		/// QtyLeft and HPLeft, and only planned items get their Qty and HP back.
		/// </summary>
		public IEnumerator ResetCurrentEncounter(bool _RemoveTemporary)
		{
			for (int i = CampaignEncounterData.EncounterItems.Count - 1; i >= 0; i--)
			{
				if (CampaignEncounterData.EncounterItems[i].IsTemporary == true)
				{
					if (_RemoveTemporary == true)
					{
						CampaignEncounterData.EncounterItems.RemoveAt(i);
					}
				}
				else
				{
					CampaignEncounterData.EncounterItems[i].QtyLeft = CampaignEncounterData.EncounterItems[i].Qty;
					CampaignEncounterData.EncounterItems[i].HPLeft = CampaignEncounterData.EncounterItems[i].HP;
				}
			}

			// Every loot entry becomes available again, whatever the flag.
			for (int i = 0; i < CampaignEncounterData.EncounterLoot.Count; i++)
			{
				CampaignEncounterData.EncounterLoot[i].IsAvail = true;
			}

			if (CampaignEncounterData.PlayerInitiatives == null)
			{
				CampaignEncounterData.PlayerInitiatives = new();
			}
			else
			{
				CampaignEncounterData.PlayerInitiatives.Clear();
			}

			if (_RemoveTemporary == true)
			{
				// IsGenerated is cleared only when the generated records are actually removed.
				CampaignEncounterData.IsGenerated = false;
			}

			CampaignEncounterData.HasInitiativeRolls = false;
			CampaignEncounterData.CurrentRound = 1;
			CampaignEncounterData.CurrentTurns = 1;
			CampaignEncounterData.CurrentTurnInRoundNo = 1;
			// The stored round and turn counters are reset to 1 and saved at once, before any
			// regeneration.
			CS_GlobalData.GlobalDataInstance.CampaignEncountersData.SaveJSON();

			yield return null;
		}

		/// <summary>
		/// Rebuilds PlayerInitiatives from scratch on each save, so entries that are no longer in
		/// the list disappear from it.
		/// </summary>
		public void SaveCampaignEncounter()
		{
			CampaignEncounterData.CurrentRound = RoundNo;
			CampaignEncounterData.CurrentTurns = TurnNo;
			CampaignEncounterData.CurrentTurnInRoundNo = TurnInRoundNo;

			if (CampaignEncounterData.PlayerInitiatives == null)
			{
				CampaignEncounterData.PlayerInitiatives = new();
			}
			else
			{
				CampaignEncounterData.PlayerInitiatives.Clear();
			}

			foreach (EncounterEngineData _EncounterItem in FullEncounterList)
			{
				// Entries built by AddToWorkingEncounterTable set PlayerBroadcastName to null, so
				// monsters and NPCs added here are skipped. Entries that keep the default empty
				// string are included, and their CharacterSheet is read.
				if (_EncounterItem.PlayerBroadcastName != null)
				{
					// Stores ShapesRevertCharacterID when it is set, and otherwise CharacterID,
					// along with the entry's Initiative and InitTag.
					CampaignEncounterData.PlayerInitiatives.Add(new DS_CampaignEncountersJSON.DS_PlayerInitiatives(_EncounterItem.PlayerBroadcastName, string.IsNullOrEmpty(_EncounterItem.CharacterSheet.ShapesRevertCharacterID) ? _EncounterItem.CharacterSheet.CharacterID : _EncounterItem.CharacterSheet.ShapesRevertCharacterID, _EncounterItem.Initiative, _EncounterItem.InitTag));
				}
			}

			CS_GlobalData.GlobalDataInstance.CampaignEncountersData.SaveJSON();
		}

 		public IEnumerator SaveCharactersAndNPCs()
 		{
 			foreach (EncounterEngineData _EncounterItem in FullEncounterList)
 			{
 				// Characters are saved only for ClientType Traditional. Any other entry that has an NPC
 				// sheet is saved as an NPC. The Load call must finish first: it picks the file, and
 				// SaveJSON writes the sheet that file's list holds, not the active one.
 				if (_EncounterItem.CharacterSheet != null && _EncounterItem.ConnectedPlayerData != null && _EncounterItem.ConnectedPlayerData.ClientType == CS_GlobalCollections.ENUM_ClientType.Traditional)
 				{
					yield return CS_GlobalData.GlobalDataInstance.LoadCharacterData(_EncounterItem.CharacterSheet.CharacterID, _EncounterItem.CharacterSheet.CharacterName);

					CS_DebugModule.Debug("Character: " + _EncounterItem.CharacterSheet.CharacterName);

					// The sheet used is the one held by ConnectedPlayerData, not the entry's own
					// CharacterSheet. The chained assignment puts it both in the loaded
					// single-character data and in the active slot before the two saves.
					CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList = _EncounterItem.ConnectedPlayerData.CharacterSheet;
					CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle = CS_GlobalData.GlobalDataInstance.CharacterSingleData.CharacterSingleJSON.CharacterSingleData = _EncounterItem.ConnectedPlayerData.CharacterSheet;

					CS_GlobalData.GlobalDataInstance.CharacterALLList.SaveJSON();
					CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                }
 				else if (_EncounterItem.NPCSheet != null)
 				{
					yield return CS_GlobalData.GlobalDataInstance.LoadNPCData(_EncounterItem.NPCSheet.CharacterID, _EncounterItem.NPCSheet.CharacterName);

					CS_DebugModule.Debug("Character: " + _EncounterItem.NPCSheet.CharacterName);

					// As for characters, the NPC sheet goes into the loaded NPC single data and
					// the active slots, so the saves that follow write this entry's state.
					CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList = _EncounterItem.NPCSheet;
					CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle = CS_GlobalData.GlobalDataInstance.NPCSingleData.NPCSingleJSON.NPCSingleData = _EncounterItem.NPCSheet;

					CS_GlobalData.GlobalDataInstance.CharacterALLList.SaveJSON();
					CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                }
 			}
 		}

 		/// <summary>
 		/// Gives the next numeric suffix for a monster name. It counts the entries whose linked
 		/// record has the same ItemName, or the same OverrideName when one is set, and adds one.
 		/// With two "Goblin" entries already listed the result is 3. NPC items always get 0, which
 		/// means no suffix.
 		/// </summary>
 		private int GetNextTag(DS_CampaignEncountersJSON.DS_CampaignEncounterItemData _CampaignEncounterItemData)
 		{
 			if (string.IsNullOrEmpty(_CampaignEncounterItemData.NPCName) == true)
 			{
 				int _Count = 0;
 				if (string.IsNullOrEmpty(_CampaignEncounterItemData.OverrideName))
 				{
 					for (int _FullListCount = 0; _FullListCount < FullEncounterList.Count; _FullListCount++)
 					{
 						if (FullEncounterList[_FullListCount].CampaignEncounterDataItemData != null)
 						{
 							if (FullEncounterList[_FullListCount].CampaignEncounterDataItemData.ItemName == _CampaignEncounterItemData.ItemName)
 							{
 								_Count++;
 							}
 						}
 					}
 				}
 				else
 				{
 					for (int _FullListCount = 0; _FullListCount < FullEncounterList.Count; _FullListCount++)
 					{
 						if (FullEncounterList[_FullListCount].CampaignEncounterDataItemData != null)
 						{
 							if (FullEncounterList[_FullListCount].CampaignEncounterDataItemData.OverrideName == _CampaignEncounterItemData.OverrideName)
 							{
 								_Count++;
 							}
 						}
 					}
 				}

 				// Callers await each add before asking for the next tag, so the units get 1, 2, 3
 				// and so on. An add that exits without appending leaves the count unchanged, and
 				// the next unit gets the same number.
 				return _Count + 1;
 			}
 			else
 			{
 				return 0;
 			}
 		}

 		public IEnumerator GenerateThisItem(DS_CampaignEncountersJSON.DS_CampaignEncounterItemData _CampaignEncounterItemData, EncounterEngineData _CurrentlySelected, bool _NewItem)
 		{
			// Fixed item. Without grouping, each unit becomes its own entry with quantity 1 and
			// the next tag. With grouping, a single entry carries QtyLeft and tag 0.
			if (_CampaignEncounterItemData.IsRandItem == false && _CampaignEncounterItemData.IsRandQty == false)
			{
				if (_CampaignEncounterItemData.GroupTogether == false)
				{
					int _TempQty = _CampaignEncounterItemData.Qty;
					for (int _QtyCount = 1; _QtyCount <= _TempQty; _QtyCount++)
					{
						// For new items each unit gets its own clone, so the temporary records
						// stored for the units are separate objects.
						yield return AddToWorkingEncounterTable(_NewItem == true ? _CampaignEncounterItemData.CloneData() : _CampaignEncounterItemData, 1, GetNextTag(_CampaignEncounterItemData), _CurrentlySelected, true, _NewItem);
					}
				}
				else
				{
					// The grouped path passes the item itself even for new items, so that object
					// becomes the stored temporary record.
					yield return AddToWorkingEncounterTable(_CampaignEncounterItemData, _CampaignEncounterItemData.QtyLeft, 0, _CurrentlySelected, true, _NewItem);
				}
			}
			else if (_CampaignEncounterItemData.IsRandQty == true && _CampaignEncounterItemData.IsRandItem == false)
			{
				int _RandomValue = 1;

				// A failed random request falls back to a quantity of 1.
				yield return CS_UtilitiesTrueRandom.CS_UtilitiesTrueRandomInstance.GetRandomIntegerWait(_CampaignEncounterItemData.RandQtyMin, _CampaignEncounterItemData.RandQtyMax, false, (_Success, _RandomInt) =>
                    {
						if (_Success == true)
						{
							_RandomValue = _RandomInt[0];
						}
						else
                        {
							_RandomValue = 1;
                        }
                    }
				);

				if (_CampaignEncounterItemData.GroupTogether == false)
				{
					for (int _QtyCount = 1; _QtyCount <= _RandomValue; _QtyCount++)
					{
						yield return AddToWorkingEncounterTable(_NewItem == true ? _CampaignEncounterItemData.CloneData() : _CampaignEncounterItemData, 1, GetNextTag(_CampaignEncounterItemData), _CurrentlySelected, true, _NewItem);
					}
				}
				else
				{
					yield return AddToWorkingEncounterTable(_CampaignEncounterItemData, _RandomValue, 0, _CurrentlySelected, true, _NewItem);
				}
			}
			else if (_CampaignEncounterItemData.IsRandItem == true)
			{
				// Random table: the quantity is the number of rolls on the table, taken from the
				// random range or from Qty.
				int _RandomQty = 1;
				int _RandomValue = 0;

				if (_CampaignEncounterItemData.IsRandQty == true)
				{
					yield return CS_UtilitiesTrueRandom.CS_UtilitiesTrueRandomInstance.GetRandomIntegerWait(_CampaignEncounterItemData.RandQtyMin, _CampaignEncounterItemData.RandQtyMax, false, (_Success, _RandomInt) =>
					{
						if (_Success == true)
						{
							_RandomQty = _RandomInt[0];
						}
						else
						{
							_RandomQty = 1;
						}
					}
					);
				}
				else
				{
					_RandomQty = _CampaignEncounterItemData.Qty;
				}

				for (int _QtyCount = 1; _QtyCount <= _RandomQty; _QtyCount++)
				{
					// Only the first table whose TableID matches is used, because of the break at
					// the end of the match.
					foreach (DS_RandomEncountersJSON.DS_RandomEncounterData _RandomEncounter in CS_GlobalData.GlobalDataInstance.RandomEncounterTableData.RandomEncountersJSON.RandomEncounterData)
					{
						if (_RandomEncounter.TableID == _CampaignEncounterItemData.TableID)
						{
							bool _Continue = false;
							CS_UtilitiesRolling.UtilitiesRollingInstance.DoRoll($"Random Encounter: ({_CampaignEncounterItemData.ItemName})", _RandomEncounter.Dice, false, false, false, false, true,
								(_Total, _Reason, _JsonData, _Player) =>
								{
									_RandomValue = _Total;
									_Continue = true;
								}
							);

							// Waits one frame at a time until the roll callback reports its total.
							while (_Continue == false)
							{
								yield return null;
							}

							foreach (DS_RandomEncountersJSON.DS_RandomEncounterDataRangeData _RandomEncounterItem in _RandomEncounter.EncounterRanges)
							{
								// The range bounds are inclusive at both ends. With a total of 7
								// and ranges 1–5 and 6–10, the second range is used. If no range
								// matches, this roll adds nothing.
								if (_RandomValue >= _RandomEncounterItem.RangeFrom && _RandomValue <= _RandomEncounterItem.RangeTo)
								{
									for (int _EncounterLineCount = 0; _EncounterLineCount < _RandomEncounterItem.EncounterItems.Count; _EncounterLineCount++)
									{
										int _RandomQuantity = 1;

										// Each line in the chosen range rolls its own quantity
										// between QtyMin and QtyMax, with a failure giving 1.
										yield return CS_UtilitiesTrueRandom.CS_UtilitiesTrueRandomInstance.GetRandomIntegerWait(_RandomEncounterItem.EncounterItems[_EncounterLineCount].QtyMin, _RandomEncounterItem.EncounterItems[_EncounterLineCount].QtyMax, false, (_Success, _RandomInt) =>
										{
											if (_Success == true)
											{
												_RandomQuantity = _RandomInt[0];
											}
											else
											{
												_RandomQuantity = 1;
											}
										}
										);

										if (_RandomEncounterItem.EncounterItems[_EncounterLineCount].GroupTogether == false)
										{
											for (int _QtyLineCount = 1; _QtyLineCount <= _RandomQuantity; _QtyLineCount++)
											{
												// The tag comes from a throwaway record holding the
												// line's ItemName and NPCName and the item's
												// OverrideName. Numbering therefore follows the
												// rolled creature, not the table name.
												yield return AddToWorkingEncounterTable(_NewItem == true ? _CampaignEncounterItemData.CloneData() : _CampaignEncounterItemData, _RandomEncounterItem.EncounterItems[_EncounterLineCount], 1, GetNextTag(new DS_CampaignEncountersJSON.DS_CampaignEncounterItemData() { ItemName = _RandomEncounterItem.EncounterItems[_EncounterLineCount].ItemName, NPCName = _RandomEncounterItem.EncounterItems[_EncounterLineCount].NPCName, OverrideName = _CampaignEncounterItemData.OverrideName }), _CurrentlySelected, _RandomEncounterItem.EncounterItems[_EncounterLineCount].FStatus, true, _NewItem);
											}
										}
										else
										{
											yield return AddToWorkingEncounterTable(_NewItem == true ? _CampaignEncounterItemData.CloneData() : _CampaignEncounterItemData, _RandomEncounterItem.EncounterItems[_EncounterLineCount], _RandomQuantity, 0, _CurrentlySelected, _RandomEncounterItem.EncounterItems[_EncounterLineCount].FStatus, true, _NewItem);
										}
									}

									break;
								}
							}

							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds one entry from a random-table line. Creature name, grouping, HP range and
		/// friendly status come from the line, while arrival round, override name and stored
		/// initiative come from the campaign item. If the monster or NPC lookup fails, it exits
		/// before appending or storing anything.
		/// </summary>
		private IEnumerator AddToWorkingEncounterTable(DS_CampaignEncountersJSON.DS_CampaignEncounterItemData _CampaignEncounterDataItemData, DS_RandomEncountersJSON.DS_RandomEncounterDataRangeItemData _RandomEncounterDataRangeItemData, int _Qty, int _NameTag, EncounterEngineData _CurrentlySelected, int _FriendlyStatus, bool _Generating, bool _NewItem)
		{
			EncounterEngineData _NewInitiative = new();

			_NewInitiative.NetworkID = -1;
			_NewInitiative.PlayerBroadcastName = null;
			_NewInitiative.PlayerUser = null;
			_NewInitiative.CharacterImage = null;
			_NewInitiative.FriendlyStatus = _FriendlyStatus;
			_NewInitiative.OverrideName = _CampaignEncounterDataItemData.OverrideName;
			_NewInitiative.CampaignEncounterDataItemData = _CampaignEncounterDataItemData;

			// An empty NPCName means the line names a monster from the monster list. Otherwise it
			// names a campaign NPC.
			if (string.IsNullOrEmpty(_RandomEncounterDataRangeItemData.NPCName) == true)
			{
				if (CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.LookUpMonsterName.ContainsKey(_RandomEncounterDataRangeItemData.ItemName) == true)
				{
					_NewInitiative.MonsterSheet = CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData[CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.LookUpMonsterName[_RandomEncounterDataRangeItemData.ItemName]];

					// A stored initiative is reused only once the encounter has been rolled and
					// the value is not the -999 "unset" marker.
					if (CampaignEncounterData.HasInitiativeRolls == true && _CampaignEncounterDataItemData.Initiative != -999)
					{
						_NewInitiative.Initiative = _CampaignEncounterDataItemData.Initiative;
					}
					else
					{
						bool _Continue = false;

						// GetInitiative can return null, and then the modifier is 0. Otherwise the
						// ability modifier of the returned value is used.
						int _Initiative = CS_GlobalData.GlobalDataInstance.MonsterListData.GetInitiative(_NewInitiative.MonsterSheet.AbilityData) == null ? 0 : CS_CoreRulesModule.GetAbilityModifier(CS_GlobalData.GlobalDataInstance.MonsterListData.GetInitiative(_NewInitiative.MonsterSheet.AbilityData).Value);

						// The roll expression is the first main rules roll with the signed
						// modifier text appended.
						CS_UtilitiesRolling.UtilitiesRollingInstance.DoRoll(string.Format("Initiative Roll: {0} ({1})", _NewInitiative.MonsterSheet.Name, 1), CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain[0].Value + CS_CoreRulesModule.GetIntWithPlusMinusPrefix(_Initiative), false, false, false, false, true,
							(_Total, _Reason, _JsonData, _Player) =>
							{
								_NewInitiative.Initiative = _Total;
								_Continue = true;
							}
						);

						while (_Continue == false)
						{
							yield return null;
						}

					}

					if (_Generating == true)
					{
						// HP is rolled only when HPMin and HPMax differ and neither is 0. With 8
						// and 15 a random value is drawn; with 0 and 20, or 10 and 10, the sheet
						// HP is used. A failed request also falls back to the sheet HP.
						if (_RandomEncounterDataRangeItemData.HPMin != _RandomEncounterDataRangeItemData.HPMax && _RandomEncounterDataRangeItemData.HPMin != 0 && _RandomEncounterDataRangeItemData.HPMax != 0)
						{
							yield return CS_UtilitiesTrueRandom.CS_UtilitiesTrueRandomInstance.GetRandomIntegerWait(_RandomEncounterDataRangeItemData.HPMin, _RandomEncounterDataRangeItemData.HPMax, false, (_Success, _RandomInt) =>
							{
								if (_Success == true)
								{
									_NewInitiative.HP = _RandomInt[0];
								}
								else
								{
									_NewInitiative.HP = _NewInitiative.MonsterSheet.HP;
								}
							}
							);
						}
						else
						{
							_NewInitiative.HP = _NewInitiative.MonsterSheet.HP;
						}
					}
					else
					{
						// When rebuilding from a stored record, the remaining HP is restored
						// instead of being rolled.
						_NewInitiative.HP = _CampaignEncounterDataItemData.HPLeft;
					}
				}
				else
				{
					yield break;
				}

				// Example names for "Goblin": grouped with quantity 3 gives "Goblin (Qty: 3)"; tag
				// 2 gives "Goblin (2)"; tag 0 gives "Goblin".
				if (_RandomEncounterDataRangeItemData.GroupTogether == true)
				{
					_NewInitiative.Name = string.Format("{0} (Qty: {1})", _RandomEncounterDataRangeItemData.ItemName, _Qty);
				}
				else if (_NameTag > 0)
				{
					_NewInitiative.Name = string.Format("{0} ({1})", _RandomEncounterDataRangeItemData.ItemName, _NameTag);
				}
				else
				{
					_NewInitiative.Name = string.Format("{0}", _RandomEncounterDataRangeItemData.ItemName);
				}

				if (_NewInitiative.FriendlyStatus == -999)
				{
					_NewInitiative.FriendlyStatus = CS_GlobalCollections.FriendlyStatus.Enemy;
				}

				_NewInitiative.Qty = _Qty;
			}
			else
			{
				if (CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.LookUpID.ContainsKey(_RandomEncounterDataRangeItemData.NPCName) == true)
				{
					DS_CharacterSingleJSON.DS_CharacterData _CharacterData = CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.NPCAllData[CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.LookUpID[_RandomEncounterDataRangeItemData.NPCName]];

					// The load must finish first, because the sheet is read from
					// ActiveCharacterNPCSingle on the next line.
					yield return CS_GlobalData.GlobalDataInstance.LoadNPCData(_CharacterData.CharacterID, _CharacterData.CharacterName);
					_NewInitiative.NPCSheet = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle;

					// The path is built from a constant with the NPC's ID and ".png", formatted
					// with the current game set and campaign IDs. "npc_" is then replaced with
					// "img_", ignoring case.
					string _ImageFileName = (string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_NPCS__ + _NewInitiative.NPCSheet.CharacterID + ".png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID)).ReplaceIgnoreCase("npc_", "img_");
					_NewInitiative.CharacterImage = CS_UtilitiesImages.LoadImageFromFile(_ImageFileName);

					if (CampaignEncounterData.HasInitiativeRolls == true && _CampaignEncounterDataItemData.Initiative != -999)
					{
						_NewInitiative.Initiative = _CampaignEncounterDataItemData.Initiative;
					}
					else
					{
						bool _Continue = false;

						CS_UtilitiesRolling.UtilitiesRollingInstance.DoRoll(_NewInitiative.NPCSheet.CharacterName, CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain[0].Value + CS_CoreRulesModule.GetIntWithPlusMinusPrefix(_NewInitiative.NPCSheet.CombatStats.Initiative), false, false, false, false, true,
							(_Total, _Reason, _JsonData, _Player) =>
							{
								_NewInitiative.Initiative = _Total;
								_Continue = true;
							}
						);

						while (_Continue == false)
						{
							yield return null;
						}
					}

					if (_Generating == true)
					{
						_NewInitiative.HP = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.HitPointsLeft;
					}
					else
					{
						// NPCSheet is the same object as ActiveCharacterNPCSingle, so the restored
						// HP shows on the entry's sheet as well. That sheet is then saved.
						CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.HitPointsLeft = _CampaignEncounterDataItemData.HPLeft;
						_NewInitiative.HP = _CampaignEncounterDataItemData.HPLeft;

						CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
					}
				}
				else
				{
					yield break;
				}

				if (_NewInitiative.FriendlyStatus == -999)
				{
					_NewInitiative.FriendlyStatus = CS_GlobalCollections.FriendlyStatus.Neutral;
				}

				// An NPC entry is never grouped or numbered. Its name is the NPCName value as
				// given.
				_NewInitiative.Name = _RandomEncounterDataRangeItemData.NPCName;
				_NewInitiative.Qty = 1;
			}

			// A unit added mid-encounter whose initiative is equal to or higher than the selected
			// entry's waits a round. For example, with the selected entry at 12 and join round 3,
			// a newcomer rolling 15 arrives in round 4, while one rolling 10 arrives in round 3.
			if (_NewItem == true && _CurrentlySelected != null && _NewInitiative.Initiative >= _CurrentlySelected.Initiative)
			{
				_NewInitiative.ArrivalRound = _CampaignEncounterDataItemData.ArrivalRound + 1;
			}
			else
			{
				_NewInitiative.ArrivalRound = _CampaignEncounterDataItemData.ArrivalRound;
			}

			FullEncounterList.Add(_NewInitiative);

			if (_Generating == true)
			{
				DS_CampaignEncountersJSON.DS_CampaignEncounterItemData _NewCampaignEncounterDataItemData;

				// For a new item, the passed data, which the callers hand in cloned, is itself
				// marked temporary and stored. Otherwise a fresh record is
				// created, so the planned item stays as it is.
				if (_NewItem == true)
				{
					_NewCampaignEncounterDataItemData = _CampaignEncounterDataItemData;
				}
				else
				{
					_NewCampaignEncounterDataItemData = new();
				}

				_NewCampaignEncounterDataItemData.IsTemporary = true;

				if (_NewInitiative.NPCSheet == null)
				{
					_NewCampaignEncounterDataItemData.ItemName = _RandomEncounterDataRangeItemData.ItemName;
				}
				else
				{
					_NewCampaignEncounterDataItemData.ItemName = _NewInitiative.NPCSheet.CharacterName;
				}

				_NewCampaignEncounterDataItemData.Tag = _NameTag;
				_NewCampaignEncounterDataItemData.Qty = _Qty;
				_NewCampaignEncounterDataItemData.QtyLeft = _Qty;
				_NewCampaignEncounterDataItemData.HP = _NewInitiative.HP;
				_NewCampaignEncounterDataItemData.HPLeft = _NewInitiative.HP;
				_NewCampaignEncounterDataItemData.GroupTogether = _RandomEncounterDataRangeItemData.GroupTogether;
				_NewCampaignEncounterDataItemData.NPCName = _RandomEncounterDataRangeItemData.NPCName;
				// The stored status is the parameter, not the resolved one, so -999 stays in the
				// record. A reload then resolves it again to Enemy or Neutral.
				_NewCampaignEncounterDataItemData.FriendlyStatus = _FriendlyStatus;
				_NewInitiative.CampaignEncounterDataItemData = _NewCampaignEncounterDataItemData;
				_NewCampaignEncounterDataItemData.OverrideName = _CampaignEncounterDataItemData.OverrideName;
				// The record keeps the adjusted arrival round and the rolled initiative, so a
				// later reload reproduces this entry without rolling again.
				_NewCampaignEncounterDataItemData.ArrivalRound = _NewInitiative.ArrivalRound;
				_NewCampaignEncounterDataItemData.Initiative = _NewInitiative.Initiative;

				CampaignEncounterData.EncounterItems.Add(_NewCampaignEncounterDataItemData);
			}

			yield return null;
		}

		/// <summary>
		/// Same flow as the random-table overload, but every value comes from the campaign item
		/// itself: names, grouping, friendly status and the RandHPMin/RandHPMax range.
		/// GenerateThisItem uses it for fixed and random-quantity items, and ReloadTheEncounter
		/// uses it to rebuild from temporary records.
		/// </summary>
		private IEnumerator AddToWorkingEncounterTable(DS_CampaignEncountersJSON.DS_CampaignEncounterItemData _CampaignEncounterDataItemData, int _Qty, int _NameTag, EncounterEngineData _CurrentlySelected, bool _Generating, bool _NewItem)
		{
			EncounterEngineData _NewInitiative = new();

			_NewInitiative.NetworkID = -1;
			_NewInitiative.PlayerBroadcastName = null;
			_NewInitiative.PlayerUser = null;
			_NewInitiative.CharacterImage = null;
			_NewInitiative.FriendlyStatus = _CampaignEncounterDataItemData.FriendlyStatus;
			_NewInitiative.OverrideName = _CampaignEncounterDataItemData.OverrideName;
			_NewInitiative.CampaignEncounterDataItemData = _CampaignEncounterDataItemData;

			if (string.IsNullOrEmpty(_CampaignEncounterDataItemData.NPCName) == true)
			{
				if (CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.LookUpMonsterName.ContainsKey(_CampaignEncounterDataItemData.ItemName) == true)
				{
					_NewInitiative.MonsterSheet = CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData[CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.LookUpMonsterName[_CampaignEncounterDataItemData.ItemName]];

					if (CampaignEncounterData.HasInitiativeRolls == true && _CampaignEncounterDataItemData.Initiative != -999)
					{
						_NewInitiative.Initiative = _CampaignEncounterDataItemData.Initiative;
					}
					else
					{
						bool _Continue = false;

						int _Initiative = CS_GlobalData.GlobalDataInstance.MonsterListData.GetInitiative(_NewInitiative.MonsterSheet.AbilityData) == null ? 0 : CS_CoreRulesModule.GetAbilityModifier(CS_GlobalData.GlobalDataInstance.MonsterListData.GetInitiative(_NewInitiative.MonsterSheet.AbilityData).Value);

						CS_UtilitiesRolling.UtilitiesRollingInstance.DoRoll(string.Format("Initiative Roll: {0} ({1})", _NewInitiative.MonsterSheet.Name, 1), CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain[0].Value + CS_CoreRulesModule.GetIntWithPlusMinusPrefix(_Initiative), false, false, false, false, true,
							(_Total, _Reason, _JsonData, _Player) =>
							{
								_NewInitiative.Initiative = _Total;
								_Continue = true;
							}
						);

						while (_Continue == false)
						{
							yield return null;
						}
					}

					if (_Generating == true)
					{
						// Only RandHPMin and RandHPMax are checked here, not IsRandHP. The Add
						// methods set both bounds to the monster's HP, so those units take the
						// sheet HP.
						if (_CampaignEncounterDataItemData.RandHPMin != _CampaignEncounterDataItemData.RandHPMax && _CampaignEncounterDataItemData.RandHPMin != 0 && _CampaignEncounterDataItemData.RandHPMax != 0)
						{
							yield return CS_UtilitiesTrueRandom.CS_UtilitiesTrueRandomInstance.GetRandomIntegerWait(_CampaignEncounterDataItemData.RandHPMin, _CampaignEncounterDataItemData.RandHPMax, false, (_Success, _RandomInt) =>
							{
								if (_Success == true)
								{
									_NewInitiative.HP = _RandomInt[0];
								}
								else
								{
									_NewInitiative.HP = _NewInitiative.MonsterSheet.HP;
								}
							}
							);
						}
						else
						{
							_NewInitiative.HP = _NewInitiative.MonsterSheet.HP;
						}
					}
					else
					{
						_NewInitiative.HP = _CampaignEncounterDataItemData.HPLeft;
					}
				}
				else
				{
					yield break;
				}

				if (_CampaignEncounterDataItemData.GroupTogether == true)
				{
					_NewInitiative.Name = string.Format("{0} (Qty: {1})", _CampaignEncounterDataItemData.ItemName, _Qty);
				}
				else if (_NameTag > 0)
				{
					_NewInitiative.Name = string.Format("{0} ({1})", _CampaignEncounterDataItemData.ItemName, _NameTag);
				}
				else
				{
					_NewInitiative.Name = string.Format("{0}", _CampaignEncounterDataItemData.ItemName);
				}

				if (_NewInitiative.FriendlyStatus == -999)
				{
					_NewInitiative.FriendlyStatus = CS_GlobalCollections.FriendlyStatus.Enemy;
				}

				_NewInitiative.Qty = _Qty;
			}
			else
			{
				if (CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.LookUpID.ContainsKey(_CampaignEncounterDataItemData.NPCName) == true)
				{
					DS_CharacterSingleJSON.DS_CharacterData _CharacterData = CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.NPCAllData[CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.LookUpID[_CampaignEncounterDataItemData.NPCName]];

					yield return CS_GlobalData.GlobalDataInstance.LoadNPCData(_CharacterData.CharacterID, _CharacterData.CharacterName);
					_NewInitiative.NPCSheet = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle;

					string _ImageFileName = (string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_NPCS__ + _NewInitiative.NPCSheet.CharacterID + ".png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID)).ReplaceIgnoreCase("npc_", "img_");
					_NewInitiative.CharacterImage = CS_UtilitiesImages.LoadImageFromFile(_ImageFileName);

					if (CampaignEncounterData.HasInitiativeRolls == true && _CampaignEncounterDataItemData.Initiative != -999)
					{
						_NewInitiative.Initiative = _CampaignEncounterDataItemData.Initiative;
					}
					else
					{
						bool _Continue = false;

						CS_UtilitiesRolling.UtilitiesRollingInstance.DoRoll(_NewInitiative.NPCSheet.CharacterName, CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain[0].Value + CS_CoreRulesModule.GetIntWithPlusMinusPrefix(_NewInitiative.NPCSheet.CombatStats.Initiative), false, false, false, false, true,
							(_Total, _Reason, _JsonData, _Player) =>
							{
								_NewInitiative.Initiative = _Total;
								_Continue = true;
							}
						);

						while (_Continue == false)
						{
							yield return null;
						}
					}

					if (_Generating == true)
					{
						_NewInitiative.HP = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.HitPointsLeft;
					}
					else
					{
						// Reloading writes the stored remaining HP back into the NPC's sheet and
						// saves it, so the sheet matches the encounter.
						CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.HitPointsLeft = _CampaignEncounterDataItemData.HPLeft;
						_NewInitiative.HP = _CampaignEncounterDataItemData.HPLeft;

						CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
					}
				}
				else
				{
					yield break;
				}

				if (_NewInitiative.FriendlyStatus == -999)
				{
					_NewInitiative.FriendlyStatus = CS_GlobalCollections.FriendlyStatus.Neutral;
				}

				_NewInitiative.Name = _CampaignEncounterDataItemData.NPCName;
				_NewInitiative.Qty = 1;
			}

			if (_NewItem == true && _CurrentlySelected != null && _NewInitiative.Initiative >= _CurrentlySelected.Initiative)
			{
				_NewInitiative.ArrivalRound = _CampaignEncounterDataItemData.ArrivalRound + 1;
			}
			else
			{
				_NewInitiative.ArrivalRound = _CampaignEncounterDataItemData.ArrivalRound;
			}

			FullEncounterList.Add(_NewInitiative);

			if (_Generating == true)
			{
				DS_CampaignEncountersJSON.DS_CampaignEncounterItemData _NewCampaignEncounterDataItemData;

				if (_NewItem == true)
				{
					_NewCampaignEncounterDataItemData = _CampaignEncounterDataItemData;
				}
				else
				{
					_NewCampaignEncounterDataItemData = new();
				}

				_NewCampaignEncounterDataItemData.IsTemporary = true;

				if (_NewInitiative.NPCSheet == null)
				{
					_NewCampaignEncounterDataItemData.ItemName = _CampaignEncounterDataItemData.ItemName;
				}
				else
				{
					_NewCampaignEncounterDataItemData.ItemName = _NewInitiative.NPCSheet.CharacterName;
				}

				_NewCampaignEncounterDataItemData.Tag = _NameTag;
				_NewCampaignEncounterDataItemData.Qty = _Qty;
				_NewCampaignEncounterDataItemData.QtyLeft = _Qty;
				_NewCampaignEncounterDataItemData.HP = _NewInitiative.HP;
				_NewCampaignEncounterDataItemData.HPLeft = _NewInitiative.HP;
				_NewCampaignEncounterDataItemData.GroupTogether = _CampaignEncounterDataItemData.GroupTogether;
				_NewCampaignEncounterDataItemData.NPCName = _CampaignEncounterDataItemData.NPCName;
				// The item's own status is stored, possibly still -999, so the next rebuild
				// resolves it the same way.
				_NewCampaignEncounterDataItemData.FriendlyStatus = _CampaignEncounterDataItemData.FriendlyStatus;
				_NewCampaignEncounterDataItemData.OverrideName = _CampaignEncounterDataItemData.OverrideName;
				_NewCampaignEncounterDataItemData.ArrivalRound = _NewInitiative.ArrivalRound;
				_NewCampaignEncounterDataItemData.Initiative = _NewInitiative.Initiative;

				CampaignEncounterData.EncounterItems.Add(_NewCampaignEncounterDataItemData);
			}

			yield return null;
		}

		/// <summary>
		/// The NPC is loaded first so its hit points are available for the new item. The build then
		/// loads it again through LookUpID, using the CharacterID passed as NPCName.
		/// </summary>
		public IEnumerator AddNPC(DS_CharacterSingleJSON.DS_CharacterData _NPCData, int _RoundValue, int _FriendlyStatus, EncounterEngineData _CurrentlySelected)
		{
			yield return CS_GlobalData.GlobalDataInstance.LoadNPCData(_NPCData.CharacterID, _NPCData.CharacterName);

			// Initiative -999 forces a roll, and passing true marks this as a new item, so the
			// arrival round may move on against the selected entry.
			yield return GenerateThisItem(new DS_CampaignEncountersJSON.DS_CampaignEncounterItemData() { Initiative = -999, OverrideName = "", NPCName = _NPCData.CharacterID, ItemName = _NPCData.CharacterName, Qty = 1, QtyLeft = 1, 
				HP = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.HitPointsMax, HPLeft = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.HitPointsLeft,
				RandHPMin = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.HitPointsMax, RandHPMax = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.HitPointsMax, 
				RandQtyMin = 1, RandQtyMax = 1, ArrivalRound = _RoundValue, GroupTogether = false, FriendlyStatus = _FriendlyStatus, TableID = 0, Tag = 0, 
				IsRandHP = false, IsRandItem = false, IsRandQty = false, IsTemporary = false, IsLooted = false, IsXPed = false, ForceRange = 0 }, _CurrentlySelected, true);

			RefreshAllLists();
			SaveCampaignEncounter();
		}

		public IEnumerator AddMonsterInitiative(DS_MonstersJSON.DS_MonsterData _MonsterData, int _JoinRound, int _Qty, int _HPLeft, int _FriendlyStatus, string _OverrideName, bool _GroupTogether, EncounterEngineData _CurrentlySelected)
		{
			// A null override name becomes empty, so the tag count compares by ItemName. With
			// grouping off, each unit is cloned and numbered separately.
			yield return GenerateThisItem(new DS_CampaignEncountersJSON.DS_CampaignEncounterItemData() { Initiative = -999, OverrideName = _OverrideName == null ? "" : _OverrideName, NPCName = "", ItemName = _MonsterData.Name, Qty = _Qty, QtyLeft = _Qty, 
				HP = _MonsterData.HP, HPLeft = _HPLeft, RandHPMin = _MonsterData.HP, RandHPMax = _MonsterData.HP, RandQtyMin = 1, RandQtyMax = 1, ArrivalRound = _JoinRound, GroupTogether = _GroupTogether, FriendlyStatus = _FriendlyStatus, TableID = 0, Tag = 0, 
				IsRandHP = false, IsRandItem = false, IsRandQty = false, IsTemporary = false, IsLooted = false, IsXPed = false, ForceRange = 0 }, _CurrentlySelected, true);

			RefreshAllLists();
			SaveCampaignEncounter();
		}

		public IEnumerator AddRandomListInitiative(DS_RandomEncountersJSON.DS_RandomEncounterData _RandomListData, int _JoinRound, int _Qty, EncounterEngineData _CurrentlySelected)
		{
			// Marked as a random-table item, so Qty is the number of rolls on the table. The
			// friendly status stored here is not used, because each rolled line supplies its own.
			yield return GenerateThisItem(new DS_CampaignEncountersJSON.DS_CampaignEncounterItemData() { Initiative = -999, OverrideName = "", NPCName = "", ItemName = _RandomListData.TableName, Qty = _Qty, QtyLeft = _Qty, 
				HP = 0, HPLeft = 0, RandHPMin = 0, RandHPMax = 0, RandQtyMin = 1, RandQtyMax = 1, ArrivalRound = _JoinRound, GroupTogether = false, FriendlyStatus = 0, TableID = _RandomListData.TableID, Tag = 0, 
				IsRandHP = false, IsRandItem = true, IsRandQty = false, IsTemporary = false, IsLooted = false, IsXPed = false, ForceRange = 0 }, _CurrentlySelected, true);

			RefreshAllLists();
			SaveCampaignEncounter();
		}
	}
}
