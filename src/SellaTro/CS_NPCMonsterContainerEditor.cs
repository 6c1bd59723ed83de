/*
 * Edits a campaign element that holds up to four slots, each showing either an NPC or a monster
 * with a portrait and a name label. On load, a coroutine parses the element's pipe-separated
 * Options string and fills each slot from its NPCn:, MONn: and MONnNAME: entries, or clears it.
 * Only after that does it wire each slot's choose and clear buttons. Choosing goes through modal
 * dialogs that end in _SetNPCMonsterData, which writes the slot's container in Item1 to Item4, and
 * in a portrait coroutine that looks for the image on disk, then in the campaign asset bundle,
 * then falls back to a default icon. PopulateNewElementData turns the same containers back into
 * Options, in the format the loader parses.
 */
namespace SellaTro 
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Text;
	using UnityEngine;
	using UnityEngine.Events;
	using UnityEngine.UI;
	using TMPro;
	using SellaTro.Data;
	using SellaTro.Utilities.FileIO;
	using SellaTro.Utilities.ImageUtils;

	/// <summary>
	/// Slots are addressed by number 1 to 4 throughout; each method turns that number into the
	/// matching Item field through a switch, and callers pass the matching image and label widgets.
	/// </summary>
	public class CS_NPCMonsterContainerEditor : BC_CampaignEditor 
	{
		/// <summary>
		/// The widgets come in four parallel sets, one per slot, and the lambdas wired on load pair
		/// each set with its slot number.
		/// </summary>
		[SerializeField] private Button NPC1Button=null;
		[SerializeField] private Button NPC2Button=null;
		[SerializeField] private Button NPC3Button=null;
		[SerializeField] private Button NPC4Button=null;
		[SerializeField] private Button NPC1ClearButton=null;
		[SerializeField] private Button NPC2ClearButton=null;
		[SerializeField] private Button NPC3ClearButton=null;
		[SerializeField] private Button NPC4ClearButton=null;
		[SerializeField] private Image NPC1Image=null;
		[SerializeField] private Image NPC2Image=null;
		[SerializeField] private Image NPC3Image=null;
		[SerializeField] private Image NPC4Image=null;
		[SerializeField] private TextMeshProUGUI NPC1Details=null;
		[SerializeField] private TextMeshProUGUI NPC2Details=null;
		[SerializeField] private TextMeshProUGUI NPC3Details=null;
		[SerializeField] private TextMeshProUGUI NPC4Details=null;
		
		/// <summary>
		/// Slot state, null until _SetNPCMonsterData first writes the slot. From then on the same
		/// object is reused, so closures that captured it in ChooseNPCMonster keep seeing the
		/// slot's later changes.
		/// </summary>
		private NPCMonsterContainer Item1=null;
		private NPCMonsterContainer Item2=null;
		private NPCMonsterContainer Item3=null;
		private NPCMonsterContainer Item4=null;
		
		/// <summary>
		/// One slot's selection; a cleared slot has IsNPC true and Link null.
		/// </summary>
		public class NPCMonsterContainer
		{
			/// <summary>
			/// Tells which type Link holds: DS_CharacterSingleJSON.DS_CharacterData when true,
			/// DS_MonstersJSON.DS_MonsterData when false. Every cast of Link in this class relies
			/// on this pairing.
			/// </summary>
			public bool IsNPC=true;
			public object Link=null;
			/// <summary>
			/// Custom display name for a monster; null or empty means the monster's own name is
			/// used.
			/// </summary>
			public string OverrideName=null;
		};
		
		/// <summary>
		/// Free text of the element, loaded from and saved to ElementData.Text.
		/// </summary>
		[SerializeField] private TMP_InputField NPCElementDetails=null;

		/// <summary>
		/// Loading runs as a coroutine because filling each slot waits on portrait loads from files
		/// and asset bundles.
		/// </summary>
		protected override void LoadExistingElementData()
        {
			StartCoroutine(LoadExistingElementDataASync());
        }
		
		private IEnumerator LoadExistingElementDataASync()
        {
			ElementData.ElementType=CS_GlobalCollections.ENUM_ElementType.NPCMonsterContainer;
			
			NPCElementDetails.text=ElementData.Text;
			
			// Receives each found option value through ref and is reused for every slot.
			string _TempOption="";
			string[] AllOptions;
			// A null or empty Options string still gives a one-element array, so GetOption always
			// has an array to search. Text without a pipe is taken as a single option.
			if(string.IsNullOrEmpty(ElementData.Options)) AllOptions=new string[]{""};
			else if(ElementData.Options.Contains("|")) AllOptions=ElementData.Options.Split('|');
			else AllOptions=new string[]{ElementData.Options};
			
			// For each slot an NPC entry is tried before a monster entry, and a monster may carry
			// an override name under MONnNAME:. With neither entry the slot is cleared, which sets
			// its label and default portrait. Each slot is awaited in turn, so the slots fill in
			// order 1 to 4.
			if(CS_CampaignPlayerFunctions.GetOption(AllOptions,"NPC1:",ref _TempOption))
			{
				yield return SetExistingNPCMonsterSelection(_TempOption,1,true,NPC1Image,NPC1Details,null);
			}
			else if(CS_CampaignPlayerFunctions.GetOption(AllOptions,"MON1:",ref _TempOption))
			{
				string _OverrideName=null;
				CS_CampaignPlayerFunctions.GetOption(AllOptions,"MON1NAME:",ref _OverrideName);
				yield return SetExistingNPCMonsterSelection(_TempOption,1,false,NPC1Image,NPC1Details,_OverrideName);
			}
			else yield return _ClearNPCMonster(1,NPC1Image,NPC1Details);
			if(CS_CampaignPlayerFunctions.GetOption(AllOptions,"NPC2:",ref _TempOption))
			{
				yield return SetExistingNPCMonsterSelection(_TempOption,2,true,NPC2Image,NPC2Details,null);
			}
			else if(CS_CampaignPlayerFunctions.GetOption(AllOptions,"MON2:",ref _TempOption))
			{
				string _OverrideName=null;
				CS_CampaignPlayerFunctions.GetOption(AllOptions,"MON2NAME:",ref _OverrideName);
				yield return SetExistingNPCMonsterSelection(_TempOption,2,false,NPC2Image,NPC2Details,_OverrideName);
			}
			else yield return _ClearNPCMonster(2,NPC2Image,NPC2Details);
			if(CS_CampaignPlayerFunctions.GetOption(AllOptions,"NPC3:",ref _TempOption))
			{
				yield return SetExistingNPCMonsterSelection(_TempOption,3,true,NPC3Image,NPC3Details,null);
			}
			else if(CS_CampaignPlayerFunctions.GetOption(AllOptions,"MON3:",ref _TempOption))
			{
				string _OverrideName=null;
				CS_CampaignPlayerFunctions.GetOption(AllOptions,"MON3NAME:",ref _OverrideName);
				yield return SetExistingNPCMonsterSelection(_TempOption,3,false,NPC3Image,NPC3Details,_OverrideName);
			}
			else yield return _ClearNPCMonster(3,NPC3Image,NPC3Details);
			if(CS_CampaignPlayerFunctions.GetOption(AllOptions,"NPC4:",ref _TempOption))
			{
				yield return SetExistingNPCMonsterSelection(_TempOption,4,true,NPC4Image,NPC4Details,null);
			}
			else if(CS_CampaignPlayerFunctions.GetOption(AllOptions,"MON4:",ref _TempOption))
			{
				string _OverrideName=null;
				CS_CampaignPlayerFunctions.GetOption(AllOptions,"MON4NAME:",ref _OverrideName);
				yield return SetExistingNPCMonsterSelection(_TempOption,4,false,NPC4Image,NPC4Details,_OverrideName);
			}
			else yield return _ClearNPCMonster(4,NPC4Image,NPC4Details);
			
			// Listeners are added only after all four slots have loaded, so clicks before then do
			// nothing. Each call of this coroutine adds one more listener per button.
			NPC1ClearButton.onClick.AddListener(()=> { StartCoroutine(_ClearNPCMonster(1,NPC1Image,NPC1Details)); });
			NPC2ClearButton.onClick.AddListener(()=> { StartCoroutine(_ClearNPCMonster(2,NPC2Image,NPC2Details)); });
			NPC3ClearButton.onClick.AddListener(()=> { StartCoroutine(_ClearNPCMonster(3,NPC3Image,NPC3Details)); });
			NPC4ClearButton.onClick.AddListener(()=> { StartCoroutine(_ClearNPCMonster(4,NPC4Image,NPC4Details)); });
			
			NPC1Button.onClick.AddListener(()=> { ChooseNPCMonster(1,NPC1Image,NPC1Details); });
			NPC2Button.onClick.AddListener(()=> { ChooseNPCMonster(2,NPC2Image,NPC2Details); });
			NPC3Button.onClick.AddListener(()=> { ChooseNPCMonster(3,NPC3Image,NPC3Details); });
			NPC4Button.onClick.AddListener(()=> { ChooseNPCMonster(4,NPC4Image,NPC4Details); });
		}
		
		/// <summary>
		/// Asks whether to fill the slot with an NPC or a monster, and for a slot that already
		/// holds a monster, also offers renaming it.
		/// </summary>
		private void ChooseNPCMonster(int _NPCDataID,Image _Image,TextMeshProUGUI _NPCName)
		{
			// Read once and captured by the Change Name closures. Because _SetNPCMonsterData
			// updates this object in place, those closures act on the slot's current state.
			NPCMonsterContainer _TempNPCMonsterContainer;
			switch(_NPCDataID)
			{
				case 1: _TempNPCMonsterContainer=Item1; break;
				case 2: _TempNPCMonsterContainer=Item2; break;
				case 3: _TempNPCMonsterContainer=Item3; break;
				case 4: _TempNPCMonsterContainer=Item4; break;
				default: _TempNPCMonsterContainer=null; break;
			}
			
			ModalPanelDetails TempModalSelect=new ModalPanelDetails("","Add NPC or Monster?");
			TempModalSelect.Button1Details=new EventButtonDetails
			(
				"NPC",
				()=> GetNewNPCSelection(_NPCDataID,_Image,_NPCName)
			);
			TempModalSelect.Button2Details=new EventButtonDetails
			(
				"Monster",
				()=> GetNewMonsterSelection(_NPCDataID,_Image,_NPCName)
			);
			// Renaming is offered only when the slot already holds a monster; an empty slot or an
			// NPC slot gets two buttons.
			if(_TempNPCMonsterContainer!=null && _TempNPCMonsterContainer.Link!=null && _TempNPCMonsterContainer.IsNPC==false)
			{
				TempModalSelect.Button3Details=new EventButtonDetails
				(	
					"Change Name",
					()=> 
					{
						// The input dialog starts with the current override, or with the monster's
						// own name when no override is set.
						ModalPanelDetails TempModalSelect2=new ModalPanelDetails
						(
							"Change Monster "+(_TempNPCMonsterContainer.Link as DS_MonstersJSON.DS_MonsterData).Name+" Name",
							string.IsNullOrEmpty(_TempNPCMonsterContainer.OverrideName)?(_TempNPCMonsterContainer.Link as DS_MonstersJSON.DS_MonsterData).Name:_TempNPCMonsterContainer.OverrideName
						);
						TempModalSelect2.Button1Details=new EventButtonDetails
						(
							"Cancel",
							()=>
							{
							}
						);
						TempModalSelect2.Button2Details=new EventButtonDetails
						(
							"Remove Custom Name",
							()=> 
							{
								// Dropping the override resets the label to the plain monster
								// name, and PopulateNewElementData then writes no MONnNAME: entry
								// for the slot.
								_TempNPCMonsterContainer.OverrideName=null;
								_NPCName.text=(_TempNPCMonsterContainer.Link as DS_MonstersJSON.DS_MonsterData).Name;
							}
						);
						TempModalSelect2.Button3Details=new EventButtonDetails
						(
							"Update Name",
							()=> {},
							x => 
							{
								// Empty input counts as no override: the label shows only the
								// monster name and saving skips the name entry. Otherwise, for
								// example input Grok on a Goblin, the label becomes
								// "Grok<br>(Goblin)", where <br> is a TextMeshPro line break.
								_TempNPCMonsterContainer.OverrideName=x;
								_NPCName.text=string.IsNullOrEmpty(x)?(_TempNPCMonsterContainer.Link as DS_MonstersJSON.DS_MonsterData).Name:string.Format("{0}<br>({1})",x,(_TempNPCMonsterContainer.Link as DS_MonstersJSON.DS_MonsterData).Name);
							}
						);
						CS_DialogModule.DialogController.GetInput
						(
							TempModalSelect2,
							true,
							TMP_InputField.ContentType.Standard,
							TMP_InputField.LineType.SingleLine
						);
					}
				);
			}
			CS_DialogModule.DialogController.AskQuestion
			(
				TempModalSelect,
				false
			);
		}
		
		/// <summary>
		/// Restores one slot from a saved ID. An NPC is found by a case-insensitive CharacterID
		/// match in the campaign NPC list, and a monster by GetMonsterByName. When nothing matches,
		/// the slot's container, portrait and label are left as they were.
		/// </summary>
		private IEnumerator SetExistingNPCMonsterSelection(string _ExistingID,int _NPCDataID,bool _IsNPC,Image _Image,TextMeshProUGUI _NPCName,string _OverrideName)
		{
			if(_IsNPC)
			{
				foreach(var _NPC in CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.NPCAllData)
				{
					if(_NPC.CharacterID.Equals(_ExistingID,System.StringComparison.OrdinalIgnoreCase))
					{
						// The slot is linked before the portrait loads; the portrait coroutine
						// then links it again to the first NPC with the same ID.
						_SetNPCMonsterData(_NPCDataID,_IsNPC,_NPC,null);
						yield return _GetNPCPortrait(_NPC.CharacterID,_Image,_NPCDataID);
						_NPCName.text=_NPC.CharacterName;
						break;
					}
				}
			}
			else
			{
				var _MonsterData=CS_GlobalData.GlobalDataInstance.MonsterListData.GetMonsterByName(_ExistingID);
				if(_MonsterData!=null)
				{
					// The override goes to both calls because _GetMonsterPortrait rewrites the
					// slot and would otherwise drop it.
					_SetNPCMonsterData(_NPCDataID,false,_MonsterData,_OverrideName);
					yield return _GetMonsterPortrait(_MonsterData.Name,_Image,_NPCDataID,_OverrideName);
					_NPCName.text=string.IsNullOrEmpty(_OverrideName)?_MonsterData.Name:string.Format("{0}<br>({1})",_OverrideName,_MonsterData.Name);
				}
			}
			
			yield return null;
		}
		
		/// <summary>
		/// Opens the NPC compendium as a multi-select dialog. Every pick is written to the debug
		/// log, but only the first goes into the slot.
		/// </summary>
		private void GetNewNPCSelection(int _NPCDataID,Image _Image,TextMeshProUGUI _NPCName)
		{
			ModalPanelDetails<UnityAction<List<DS_CharacterSingleJSON.DS_CharacterData>>> TempModalSelect=new ModalPanelDetails<UnityAction<List<DS_CharacterSingleJSON.DS_CharacterData>>>("NPC Compendium","NPC Compendium");
			TempModalSelect.Button1Details=new EventButtonDetails<UnityAction<List<DS_CharacterSingleJSON.DS_CharacterData>>>
			(
				"Close",
				x => {}
			);
			TempModalSelect.Button2Details=new EventButtonDetails<UnityAction<List<DS_CharacterSingleJSON.DS_CharacterData>>>
			(	
				"Add NPC",
				x => 
				{
					for(int x1=0;x1<x.Count;x1++) { CS_DebugModule.Debug("NPC:  "+x[x1].CharacterID+" - "+x[x1].CharacterName,false,false); }
					if(x.Count>0)
					{
						if(x!=null && x.Count>0)
						{
							// An NPC never carries an override name, so null is passed.
							_SetNPCMonsterData(_NPCDataID,true,x[0],null);
							StartCoroutine(_GetNPCPortrait(x[0].CharacterID,_Image,_NPCDataID));
							_NPCName.text=x[0].CharacterName;
						}
					}
				}
			);
			CS_DialogGameModule.DialogController.NPCMultiSelectDialog
			(
				TempModalSelect,
				false
			);
		}
		
		/// <summary>
		/// Opens the monster compendium the same way as GetNewNPCSelection: all picks are logged
		/// and only the first fills the slot.
		/// </summary>
		private void GetNewMonsterSelection(int _NPCDataID,Image _Image,TextMeshProUGUI _NPCName)
		{
			ModalPanelDetails<UnityAction<List<DS_MonstersJSON.DS_MonsterData>>> TempModalSelect=new ModalPanelDetails<UnityAction<List<DS_MonstersJSON.DS_MonsterData>>>("Monster Compendium","Monster Compendium");
			TempModalSelect.Button1Details=new EventButtonDetails<UnityAction<List<DS_MonstersJSON.DS_MonsterData>>>
			(
				"Close",
				x => {}
			);
			TempModalSelect.Button2Details=new EventButtonDetails<UnityAction<List<DS_MonstersJSON.DS_MonsterData>>>
			(	
				"Add Monster",
				x => 
				{
					for(int x1=0;x1<x.Count;x1++) { CS_DebugModule.Debug("MONSTER:  "+x[x1].Name,false,false); }
					if(x.Count>0)
					{
						if(x!=null && x.Count>0)
						{
							// Passing null drops any custom name the slot had, so a newly picked
							// monster shows its own name.
							_SetNPCMonsterData(_NPCDataID,false,x[0],null);
							StartCoroutine(_GetMonsterPortrait(x[0].Name,_Image,_NPCDataID,null));
							_NPCName.text=x[0].Name;
						}
					}
				}
			);
			CS_DialogGameModule.DialogController.MonsterMultiSelectDialog
			(
				TempModalSelect,
				false
			);
		}
		
		/// <summary>
		/// Creates the slot's container on first use, then overwrites all three fields. An old
		/// override therefore survives only if the caller passes it again. Slot numbers outside 1
		/// to 4 are ignored.
		/// </summary>
		private void _SetNPCMonsterData(int _NPCDataID,bool _IsNPC,System.Object _NPCData,string _OverrideName)
		{
			switch(_NPCDataID)
			{
				case 1:
				if(Item1==null) Item1=new NPCMonsterContainer();
				Item1.IsNPC=_IsNPC;
				Item1.Link=_NPCData;
				Item1.OverrideName=_OverrideName;
				break;
				case 2:
				if(Item2==null) Item2=new NPCMonsterContainer();
				Item2.IsNPC=_IsNPC;
				Item2.Link=_NPCData;
				Item2.OverrideName=_OverrideName;
				break;
				case 3:
				if(Item3==null) Item3=new NPCMonsterContainer();
				Item3.IsNPC=_IsNPC;
				Item3.Link=_NPCData;
				Item3.OverrideName=_OverrideName;
				break;
				case 4:
				if(Item4==null) Item4=new NPCMonsterContainer();
				Item4.IsNPC=_IsNPC;
				Item4.Link=_NPCData;
				Item4.OverrideName=_OverrideName;
				break;
			}
		}
		
		private IEnumerator _ClearNPCMonster(int _NPCDataID,Image _Image,TextMeshProUGUI _NPCName)
		{
			// IsNPC true with a null Link is the cleared state, which PopulateNewElementData skips
			// when saving.
			_SetNPCMonsterData(_NPCDataID,true,null,null);
			_NPCName.text="No NPC/Monster Selected";			
			// A null ID makes _GetNPCPortrait skip its lookups and show the default NPC icon.
			yield return _GetNPCPortrait(null,_Image,_NPCDataID);
		}
		
		/// <summary>
		/// Looks for an NPC portrait first as an image file on disk, then as a sprite in the
		/// campaign asset bundle, and finally falls back to the game set's default newnpcicon. A
		/// null or empty ID goes straight to the fallback.
		/// </summary>
		private IEnumerator _GetNPCPortrait(string _ID,Image _Image,int _NPCDataID)
		{
			Sprite _PortraitSprite=null;
			
			// A campaign bundle that is registered but not yet loaded is loaded first, so the
			// bundle lookup below can read from it.
			if(!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle))
			{
				if(CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle))
				{
					if(CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle].LoadedAssetBundle==null)
						yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle);
				}
			}
			
			AssetBundleRequest _BundleRequest;
			
			if(!string.IsNullOrEmpty(_ID))
			{
				// The ID's npc_ prefix becomes img_, matched ignoring case: npc_guard gives
				// img_guard.png in the campaign NPC folder. That folder's path is filled in with
				// the current game set and campaign IDs.
				string _ImageFileName=string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_NPCS__+_ID.ReplaceIgnoreCase("npc_","img_")+".png",CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID,CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
				
				if(CS_UtilitiesFileIO.FileExists(_ImageFileName))
				{
					_PortraitSprite=CS_UtilitiesImages.LoadImageFromFile(_ImageFileName).ConvertToSprite();
				}
				else if(!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle))
				{
					// The bundle asset is named by the file name without its extension, for
					// example img_guard.
					_BundleRequest=CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle].LoadedAssetBundle.LoadAssetAsync<Sprite>(CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_ImageFileName));
					yield return _BundleRequest;
					if(_BundleRequest!=null) _PortraitSprite=_BundleRequest.asset as Sprite;
				}
				
				// Links the slot to the NPC record with this ID, so a caller that passes only an
				// ID still gets the slot set.
				foreach(var _NPC in CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.NPCAllData)
				{
					if(_NPC.CharacterID.Equals(_ID,System.StringComparison.OrdinalIgnoreCase))
					{
						_SetNPCMonsterData(_NPCDataID,true,_NPC,null);
						break;
					}
				}
			}
			// Fallback order: the newnpcicon asset from the game set bundle when that bundle is
			// registered; otherwise the template file newnpcicon.png, which is first copied out of
			// the base game set's bundle when it is missing.
			if(_PortraitSprite==null)
			{
				if(!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle))
				{
					if(CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle].LoadedAssetBundle==null)
						yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle);
					
					_BundleRequest=CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle].LoadedAssetBundle.LoadAssetAsync<Sprite>("newnpcicon");
					yield return _BundleRequest;
					if(_BundleRequest!=null) _PortraitSprite=_BundleRequest.asset as Sprite;
				}
				else if(!CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET_TEMPLATES__+"newnpcicon.png",CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)))
				{
					yield return CS_GlobalData.GlobalDataInstance.GameSetsData.CopyFromBundleToTemplates(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetBaseID,"newnpcicon",CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID,".png");
					_PortraitSprite=CS_UtilitiesImages.LoadImageFromFile(string.Format(CS_GlobalConst.__JSON_GAMESET_TEMPLATES__+"newnpcicon.png",CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)).ConvertToSprite();
				}
				else
				{
					_PortraitSprite=CS_UtilitiesImages.LoadImageFromFile(string.Format(CS_GlobalConst.__JSON_GAMESET_TEMPLATES__+"newnpcicon.png",CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)).ConvertToSprite();
				}
			}
			// preserveAspect keeps portraits of any size from being stretched to the Image's
			// rectangle.
			_Image.sprite=_PortraitSprite;
			_Image.preserveAspect=true;
			yield return null;
		}
		
		/// <summary>
		/// Follows the same search order as _GetNPCPortrait, but keyed by monster name and with
		/// newmonstericon as the default.
		/// </summary>
		private IEnumerator _GetMonsterPortrait(string _ID,Image _Image,int _NPCDataID,string _OverrideName)
		{
			Sprite _PortraitSprite=null;
			
			if(!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle))
			{
				if(CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle))
				{
					if(CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle].LoadedAssetBundle==null)
						yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle);
				}
			}
			
			AssetBundleRequest _BundleRequest;
			
			if(!string.IsNullOrEmpty(_ID))
			{
				// The file name is img_ plus the monster name, so Goblin gives img_Goblin.png in
				// the game set's monster folder. Unlike the NPC path, this one does not use the
				// campaign ID.
				string _ImageFileName=string.Format(CS_GlobalConst.__JSON_GAMESET_MONSTERS__+"img_"+_ID+".png",CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID);
				
				if(CS_UtilitiesFileIO.FileExists(_ImageFileName))
				{
					_PortraitSprite=CS_UtilitiesImages.LoadImageFromFile(_ImageFileName).ConvertToSprite();
				}
				else if(!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle))
				{
					_BundleRequest=CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle].LoadedAssetBundle.LoadAssetAsync<Sprite>(CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_ImageFileName));
					yield return _BundleRequest;
					if(_BundleRequest!=null) _PortraitSprite=_BundleRequest.asset as Sprite;
				}
				
				// Re-links the slot by name and keeps _OverrideName, which is why callers must
				// pass the override they want to keep.
				_SetNPCMonsterData(_NPCDataID,false,CS_GlobalData.GlobalDataInstance.MonsterListData.GetMonsterByName(_ID),_OverrideName);
			}
			if(_PortraitSprite==null)
			{
				if(!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle))
				{
					if(CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle].LoadedAssetBundle==null)
						yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle);
					
					_BundleRequest=CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle].LoadedAssetBundle.LoadAssetAsync<Sprite>("newmonstericon");
					yield return _BundleRequest;
					if(_BundleRequest!=null) _PortraitSprite=_BundleRequest.asset as Sprite;
				}
				else if(!CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET_TEMPLATES__+"newmonstericon.png",CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)))
				{
					yield return CS_GlobalData.GlobalDataInstance.GameSetsData.CopyFromBundleToTemplates(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetBaseID,"newmonstericon",CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID,".png");
					_PortraitSprite=CS_UtilitiesImages.LoadImageFromFile(string.Format(CS_GlobalConst.__JSON_GAMESET_TEMPLATES__+"newmonstericon.png",CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)).ConvertToSprite();
				}
				else
				{
					_PortraitSprite=CS_UtilitiesImages.LoadImageFromFile(string.Format(CS_GlobalConst.__JSON_GAMESET_TEMPLATES__+"newmonstericon.png",CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)).ConvertToSprite();
				}
			}
			_Image.sprite=_PortraitSprite;
			_Image.preserveAspect=true;
			yield return null;
		}

		/// <summary>
		/// Writes the slots back into Options in the format the loader reads, in slot order 1 to 4,
		/// with each entry followed by a pipe. Slots with no link, or whose ID or name is empty,
		/// are left out. Example: slot 1 holding NPC npc_guard and slot 3 holding a Goblin renamed
		/// Grok give "NPC1:npc_guard|MON3:Goblin|MON3NAME:Grok|".
		/// </summary>
		protected override void PopulateNewElementData()
		{
			ElementData.Text=NPCElementDetails.text;
			
			StringBuilder TempOptions=new StringBuilder();
			if(Item1!=null && Item1.Link!=null)
			{
				// IsNPC picks both the cast and the saved key: CharacterID for an NPC, Name for a
				// monster.
				if(!string.IsNullOrEmpty(Item1.IsNPC?(Item1.Link as DS_CharacterSingleJSON.DS_CharacterData).CharacterID:(Item1.Link as DS_MonstersJSON.DS_MonsterData).Name))
				{
					TempOptions.Append(Item1.IsNPC?"NPC1:":"MON1:");
					TempOptions.Append(Item1.IsNPC?(Item1.Link as DS_CharacterSingleJSON.DS_CharacterData).CharacterID:(Item1.Link as DS_MonstersJSON.DS_MonsterData).Name).Append('|');
					// The name entry is written only when the override is non-empty, so a slot
					// without one reloads with no override.
					if(!string.IsNullOrEmpty(Item1.OverrideName))
						TempOptions.Append("MON1NAME:"+Item1.OverrideName).Append('|');
				}
			}
			if(Item2!=null && Item2.Link!=null)
			{
				if(!string.IsNullOrEmpty(Item2.IsNPC?(Item2.Link as DS_CharacterSingleJSON.DS_CharacterData).CharacterID:(Item2.Link as DS_MonstersJSON.DS_MonsterData).Name))
				{
					TempOptions.Append(Item2.IsNPC?"NPC2:":"MON2:");
					TempOptions.Append(Item2.IsNPC?(Item2.Link as DS_CharacterSingleJSON.DS_CharacterData).CharacterID:(Item2.Link as DS_MonstersJSON.DS_MonsterData).Name).Append('|');
					if(!string.IsNullOrEmpty(Item2.OverrideName))
						TempOptions.Append("MON2NAME:"+Item2.OverrideName).Append('|');
				}
			}
			if(Item3!=null && Item3.Link!=null)
			{
				if(!string.IsNullOrEmpty(Item3.IsNPC?(Item3.Link as DS_CharacterSingleJSON.DS_CharacterData).CharacterID:(Item3.Link as DS_MonstersJSON.DS_MonsterData).Name))
				{
					TempOptions.Append(Item3.IsNPC?"NPC3:":"MON3:");
					TempOptions.Append(Item3.IsNPC?(Item3.Link as DS_CharacterSingleJSON.DS_CharacterData).CharacterID:(Item3.Link as DS_MonstersJSON.DS_MonsterData).Name).Append('|');
					if(!string.IsNullOrEmpty(Item3.OverrideName))
						TempOptions.Append("MON3NAME:"+Item3.OverrideName).Append('|');
				}
			}
			if(Item4!=null && Item4.Link!=null)
			{
				if(!string.IsNullOrEmpty(Item4.IsNPC?(Item4.Link as DS_CharacterSingleJSON.DS_CharacterData).CharacterID:(Item4.Link as DS_MonstersJSON.DS_MonsterData).Name))
				{
					TempOptions.Append(Item4.IsNPC?"NPC4:":"MON4:");
					TempOptions.Append(Item4.IsNPC?(Item4.Link as DS_CharacterSingleJSON.DS_CharacterData).CharacterID:(Item4.Link as DS_MonstersJSON.DS_MonsterData).Name).Append('|');
					if(!string.IsNullOrEmpty(Item4.OverrideName))
						TempOptions.Append("MON4NAME:"+Item4.OverrideName).Append('|');
				}
			}
			// The trailing pipe means even a single entry such as "NPC1:npc_guard|" contains a
			// pipe, so the loader takes its Split path.
			ElementData.Options=TempOptions.ToString();
		}
	}
}
