/*
 * Displays a campaign element with up to four slots, each holding an NPC or a monster, and each
 * slot has a portrait, a name label, a main button and an info button. Setup splits the element's
 * Options string on '|' and looks up keys for each slot. _SetExistingNPCSelection resolves each
 * key against the global NPC list or monster list, stores the match through _SetNPCMonsterData
 * into Item1 to Item4, and loads a portrait through _GetNPCPortrait or _GetMonsterPortrait. Click
 * listeners read those Item fields when clicked and then either open the character sheet scene or
 * fill a quick-view popup. SizeElement runs last because its layout depends on which slot images
 * setup left active.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using SellaTro.Data;
using TMPro;
using static SellaTro.CS_NPCMonsterContainerEditor;

namespace SellaTro
{
    /// <summary>
    /// Slot n is built from NPCnButton, NPCnInfoButton, NPCnImage, NPCnDetails and Itemn, with n
    /// from 1 to 4. The slot number passed between methods selects among these fields.
    /// </summary>
    public class CS_NPCMonsterContainerElement : BC_CampaignPlayerElement
    {
        #region "Unity Editor Attributes"

        /// <summary>
        /// Main buttons, one per slot. For an NPC slot the button opens the character sheet scene,
        /// and for a monster slot it opens the quick-view popup.
        /// </summary>
        [SerializeField] private Button NPC1Button = null;
        [SerializeField] private Button NPC2Button = null;
        [SerializeField] private Button NPC3Button = null;
        [SerializeField] private Button NPC4Button = null;

        /// <summary>
        /// Info buttons, one per slot. Whenever the slot holds data, the button opens the
        /// quick-view popup for NPCs and monsters alike.
        /// </summary>
        [SerializeField] private Button NPC1InfoButton = null;
        [SerializeField] private Button NPC2InfoButton = null;
        [SerializeField] private Button NPC3InfoButton = null;
        [SerializeField] private Button NPC4infoButton = null;

        /// <summary>
        /// Portrait images. Each image's active state records whether its slot was filled during
        /// setup, and SizeElement reads it for slots 3 and 4 to choose the narrow layout's height.
        /// </summary>
        [SerializeField] private Image NPC1Image = null;
        [SerializeField] private Image NPC2Image = null;
        [SerializeField] private Image NPC3Image = null;
        [SerializeField] private Image NPC4Image = null;

        /// <summary>
        /// Name labels. A monster with an override name shows the override and the monster name on
        /// two lines.
        /// </summary>
        [SerializeField] private TextMeshProUGUI NPC1Details = null;
        [SerializeField] private TextMeshProUGUI NPC2Details = null;
        [SerializeField] private TextMeshProUGUI NPC3Details = null;
        [SerializeField] private TextMeshProUGUI NPC4Details = null;

        #endregion

        #region "Private Variables"

        /// <summary>
        /// Resolved slot data, created lazily by _SetNPCMonsterData and never reset to null here,
        /// so it carries over between setups. Link holds a DS_CharacterData when IsNPC is true and
        /// a DS_MonsterData otherwise, and every click handler casts Link on that basis.
        /// </summary>
        private NPCMonsterContainer Item1 = null;
        private NPCMonsterContainer Item2 = null;
        private NPCMonsterContainer Item3 = null;
        private NPCMonsterContainer Item4 = null;

        #endregion

        #region "Container Methods"

        /// <summary>
        /// Shows the five editing controls only while the campaign player is in designer mode, and
        /// hides them otherwise.
        /// </summary>
        internal override void SetDesigner()
        {
            EditElement.gameObject.SetActive(CS_CampaignPlayerController.DesignerMode);
            MoveElementUp.gameObject.SetActive(CS_CampaignPlayerController.DesignerMode);
            DeleteElement.gameObject.SetActive(CS_CampaignPlayerController.DesignerMode);
            MoveElementDown.gameObject.SetActive(CS_CampaignPlayerController.DesignerMode);
            MoveElementToNewTrack.gameObject.SetActive(CS_CampaignPlayerController.DesignerMode);
        }
        /// <summary>
        /// Starts the setup as a coroutine and returns at once, so the slots, listeners and size
        /// are applied over the following frames rather than before this call returns.
        /// </summary>
        internal override void SetUpElementDisplay()
        {
            StartCoroutine(_SetUpElementDisplay());
        }

        /// <summary>
        /// Slots are resolved in order from 1 to 4, and each slot waits for its portrait load
        /// before the next begins. Listeners are attached only after that, and sizing comes last.
        /// </summary>
        private IEnumerator _SetUpElementDisplay()
        {            
            // Listeners are added on every run, so when an existing element is rebuilt the old
            // ones are removed first. Without this, a single click would fire once per earlier
            // setup.
            if (IsBeingUpdated)
            {
                NPC1Button.onClick.RemoveAllListeners();
                NPC2Button.onClick.RemoveAllListeners();
                NPC3Button.onClick.RemoveAllListeners();
                NPC4Button.onClick.RemoveAllListeners();
                NPC1InfoButton.onClick.RemoveAllListeners();
                NPC2InfoButton.onClick.RemoveAllListeners();
                NPC3InfoButton.onClick.RemoveAllListeners();
                NPC4infoButton.onClick.RemoveAllListeners();
            }

            // The element's Text goes into Description, and its preferredHeight later decides
            // whether SizeElement uses the short or tall layout.
            Description.SetText(ElementData.Text);

            string _TempOption = "";
            string[] AllOptions;

            // Null or empty Options gives one empty entry, so every lookup below misses and all
            // four slots hide. For example, "NPC1:npc_a|MON2:Goblin|MON2NAME:Grak" splits into
            // three entries: slot 1 gets an NPC, slot 2 gets a monster named Grak, and slots 3 and
            // 4 hide.
            if (string.IsNullOrEmpty(ElementData.Options))
                AllOptions = new string[] { "" };
            else if (ElementData.Options.Contains("|"))
                AllOptions = ElementData.Options.Split('|');
            else
                AllOptions = new string[] {ElementData.Options};

            // An NPC key takes precedence over a monster key for the same slot, and the value
            // found is passed on as the character ID. _TempOption is reused by every slot because
            // each lookup writes it before use.
            if (CS_CampaignPlayerFunctions.GetOption(AllOptions, "NPC1:", ref _TempOption))
            {
                NPC1Image.gameObject.SetActive(true);
                yield return _SetExistingNPCSelection(_TempOption, 1, true, NPC1Image, NPC1Details, null);                              
            }
            else if (CS_CampaignPlayerFunctions.GetOption(AllOptions, "MON1:", ref _TempOption))
            {
                // The image is activated before the lookup, so if the ID matches nothing the slot
                // stays visible with whatever sprite and label it already had.
                NPC1Image.gameObject.SetActive(true);
                // The override name starts as null, so if MON1NAME: is absent the plain monster
                // name is used.
                string _OverrideName = null;
                CS_CampaignPlayerFunctions.GetOption(AllOptions, "MON1NAME:", ref _OverrideName);
                yield return _SetExistingNPCSelection(_TempOption, 1, false, NPC1Image, NPC1Details, _OverrideName);
            }
            else
                NPC1Image.gameObject.SetActive(false);


            if (CS_CampaignPlayerFunctions.GetOption(AllOptions, "NPC2:", ref _TempOption))
            {
                NPC2Image.gameObject.SetActive(true);
                yield return _SetExistingNPCSelection(_TempOption, 2, true, NPC2Image, NPC2Details, null);
            }
            else if (CS_CampaignPlayerFunctions.GetOption(AllOptions, "MON2:", ref _TempOption))
            {
                NPC2Image.gameObject.SetActive(true);
                string _OverrideName = null;
                CS_CampaignPlayerFunctions.GetOption(AllOptions, "MON2NAME:", ref _OverrideName);
                yield return _SetExistingNPCSelection(_TempOption, 2, false, NPC2Image, NPC2Details, _OverrideName);
            }
            else
                NPC2Image.gameObject.SetActive(false);

            if (CS_CampaignPlayerFunctions.GetOption(AllOptions, "NPC3:", ref _TempOption))
            {
                NPC3Image.gameObject.SetActive(true);
                yield return _SetExistingNPCSelection(_TempOption, 3, true, NPC3Image, NPC3Details, null);
            }
            else if (CS_CampaignPlayerFunctions.GetOption(AllOptions, "MON3:", ref _TempOption))
            {
                NPC3Image.gameObject.SetActive(true);
                string _OverrideName = null;
                CS_CampaignPlayerFunctions.GetOption(AllOptions, "MON3NAME:", ref _OverrideName);
                yield return _SetExistingNPCSelection(_TempOption, 3, false, NPC3Image, NPC3Details, _OverrideName);
            }
            else
                NPC3Image.gameObject.SetActive(false);

            if (CS_CampaignPlayerFunctions.GetOption(AllOptions, "NPC4:", ref _TempOption))
            {
                NPC4Image.gameObject.SetActive(true);
                yield return _SetExistingNPCSelection(_TempOption, 4, true, NPC4Image, NPC4Details, null);
            }
            else if (CS_CampaignPlayerFunctions.GetOption(AllOptions, "MON4:", ref _TempOption))
            {
                NPC4Image.gameObject.SetActive(true);
                string _OverrideName = null;
                CS_CampaignPlayerFunctions.GetOption(AllOptions, "MON4NAME:", ref _OverrideName);
                yield return _SetExistingNPCSelection(_TempOption, 4, false, NPC4Image, NPC4Details, _OverrideName);
            }
            else
                NPC4Image.gameObject.SetActive(false);

            // Info listeners check CanElementBeActivated and read Item1 to Item4 when clicked, not
            // when attached. A click therefore uses whatever data the slot holds at that moment,
            // and a slot that was never resolved does nothing.
            NPC1InfoButton.onClick.AddListener(() => {
                if (!CanElementBeActivated()) return;

                if (Item1 != null && Item1.Link != null) StartCoroutine(QuickViewNPCMonster(1));
            });
            NPC2InfoButton.onClick.AddListener(() => {
                if (!CanElementBeActivated()) return;

                if (Item2 != null && Item2.Link != null) StartCoroutine(QuickViewNPCMonster(2));
            });
            NPC3InfoButton.onClick.AddListener(() => {
                if (!CanElementBeActivated()) return;

                if (Item3 != null && Item3.Link != null) StartCoroutine(QuickViewNPCMonster(3));
            });
            NPC4infoButton.onClick.AddListener(() => {
                if (!CanElementBeActivated()) return;

                if (Item4 != null && Item4.Link != null) StartCoroutine(QuickViewNPCMonster(4));
            });

            // Main buttons branch on IsNPC. An NPC opens the full character sheet scene through
            // _OpenNPC, and a monster falls back to the same quick view the info button uses.
            NPC1Button.onClick.AddListener(() => {
                if (!CanElementBeActivated()) return;

                if (Item1 != null && Item1.Link != null)
                    if (Item1.IsNPC)
                        StartCoroutine(_OpenNPC((DS_CharacterSingleJSON.DS_CharacterData)Item1.Link));
                    else
                        StartCoroutine(QuickViewNPCMonster(1));
            });
            NPC2Button.onClick.AddListener(() => {
                if (!CanElementBeActivated()) return;

                if (Item2 != null && Item2.Link != null)
                    if (Item2.IsNPC)
                        StartCoroutine(_OpenNPC((DS_CharacterSingleJSON.DS_CharacterData)Item2.Link));
                    else
                        StartCoroutine(QuickViewNPCMonster(2));
            });
            NPC3Button.onClick.AddListener(() => {
                if (!CanElementBeActivated()) return;

                if (Item3 != null && Item3.Link != null)
                    if (Item3.IsNPC)
                        StartCoroutine(_OpenNPC((DS_CharacterSingleJSON.DS_CharacterData)Item3.Link));
                    else
                        StartCoroutine(QuickViewNPCMonster(3));
            });
            NPC4Button.onClick.AddListener(() => {
                if (!CanElementBeActivated()) return;

                if (Item4 != null && Item4.Link != null)
                    if (Item4.IsNPC)
                        StartCoroutine(_OpenNPC((DS_CharacterSingleJSON.DS_CharacterData)Item4.Link));
                    else
                        StartCoroutine(QuickViewNPCMonster(4));
            });

            // Sizing must follow slot setup, because the narrow layout checks whether the images
            // for slots 3 and 4 were activated above.
            SizeElement();
        }


        /// <summary>
        /// Lays out the portraits in one of two ways and sets the element's height. Each layout has
        /// two variants, chosen by whether Description's preferredHeight is under 30.
        /// </summary>
        internal override void SizeElement()
        {
            // When the element is wider than 500, all four portraits sit in one row and keep their
            // x positions. For example, with a preferredHeight of 20 they move to y -35 and the
            // height becomes 191, while a preferredHeight of 40 gives y -55 and a height of 215.
            if (ElementRectTransform.rect.width > 500)
            {
                float _TempY = Description.preferredHeight < 30 ? -35 : -55;
                float _TempSize = Description.preferredHeight < 30 ? 191 : 215;

                NPC1Image.transform.localPosition = new Vector3(NPC1Image.transform.localPosition.x, _TempY, NPC1Image.transform.localPosition.z);
                NPC2Image.transform.localPosition = new Vector3(NPC2Image.transform.localPosition.x, _TempY, NPC2Image.transform.localPosition.z);
                NPC3Image.transform.localPosition = new Vector3(NPC3Image.transform.localPosition.x, _TempY, NPC3Image.transform.localPosition.z);
                NPC4Image.transform.localPosition = new Vector3(NPC4Image.transform.localPosition.x, _TempY, NPC4Image.transform.localPosition.z);

                ElementRectTransform.sizeDelta = new Vector2(ElementRectTransform.sizeDelta.x, _TempSize);
            }
            else
            {
                // Otherwise the slots form a two-by-two grid, with the second row 153 units below
                // the first: -35 and -188 for short text, -55 and -208 for tall text.
                float _TempY = Description.preferredHeight < 30 ? -35 : -55;
                float _TempY2 = Description.preferredHeight < 30 ? -188 : -208;
                float _TempSize;
                // The extra height is added only when slot 3 or 4 is shown. For example, with
                // short text and only slots 1 and 2 filled the height is 190, and it becomes 345
                // once slot 3 is active.
                if (NPC3Image.gameObject.activeSelf || NPC4Image.gameObject.activeSelf)
                    _TempSize = Description.preferredHeight < 30 ? 345 : 365;
                else
                    _TempSize = Description.preferredHeight < 30 ? 190 : 210;

                // In the narrow grid, slots 1 and 3 are placed at x -58 and slots 2 and 4 at x 58.
                NPC1Image.transform.localPosition = new Vector3(-58, _TempY, NPC1Image.transform.localPosition.z);
                NPC2Image.transform.localPosition = new Vector3(58, _TempY, NPC2Image.transform.localPosition.z);

                NPC3Image.transform.localPosition = new Vector3(-58, _TempY2, NPC3Image.transform.localPosition.z);
                NPC4Image.transform.localPosition = new Vector3(58, _TempY2, NPC4Image.transform.localPosition.z);

                ElementRectTransform.sizeDelta = new Vector2(ElementRectTransform.sizeDelta.x, _TempSize);
            }
        }


        /// <summary>
        /// Fills one slot from a stored ID. For an NPC, _ExistingID is matched against character
        /// IDs; for a monster, it is looked up as a monster name. The portrait is loaded before the
        /// name label is set.
        /// </summary>
        private IEnumerator _SetExistingNPCSelection(string _ExistingID, int _NPCDataID, bool _IsNPC, Image _Image, TextMeshProUGUI _NPCName, string _OverrideName)
        {
            if (_IsNPC)
            {
                // Scans every campaign NPC and matches the ID without regard to case, so "NPC_A"
                // finds "npc_a". Only the first match is used, and with no match the slot's data
                // and label are left unchanged.
                foreach (DS_CharacterSingleJSON.DS_CharacterData _NPC in CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.NPCAllData)
                {
                    if (_NPC.CharacterID.Equals(_ExistingID, System.StringComparison.OrdinalIgnoreCase))
                    {
                        // The slot's data is stored before the portrait is requested, so a click
                        // during the load already sees the new NPC.
                        _SetNPCMonsterData(_NPCDataID, _IsNPC, _NPC, null);
                        yield return _GetNPCPortrait(_NPC.CharacterID, _Image, _NPCDataID);
                        _NPCName.text = _NPC.CharacterName;
                        break;
                    }
                }
            }
            else
            {
                // A monster slot uses the monster list's name lookup. If that lookup returns null,
                // nothing in the slot changes.
                DS_MonstersJSON.DS_MonsterData _MonsterData = CS_GlobalData.GlobalDataInstance.MonsterListData.GetMonsterByName(_ExistingID);
                if (_MonsterData != null)
                {
                    _SetNPCMonsterData(_NPCDataID, false, _MonsterData, _OverrideName);
                    yield return _GetMonsterPortrait(_MonsterData.Name, _Image, _NPCDataID, _OverrideName);
                    // With override "Grak" and monster "Goblin", the label becomes
                    // "Grak<br>(Goblin)", which TextMeshPro shows on two lines. A null or empty
                    // override shows just "Goblin".
                    _NPCName.text = string.IsNullOrEmpty(_OverrideName) ? _MonsterData.Name : string.Format("{0}<br>({1})", _OverrideName, _MonsterData.Name);
                }
            }
            yield return null;
        }
        /// <summary>
        /// Writes one slot's Item, creating it on first use and replacing all three fields. IDs
        /// other than 1 to 4 match no case and change nothing.
        /// </summary>
        private void _SetNPCMonsterData(int _NPCDataID, bool _IsNPC, object _NPCData, string _OverrideName)
        {
            switch (_NPCDataID)
            {
                case 1:
                    if (Item1 == null) Item1 = new NPCMonsterContainer();
                    Item1.IsNPC = _IsNPC;
                    Item1.Link = _NPCData;
                    Item1.OverrideName = _OverrideName;
                    break;

                case 2:
                    if (Item2 == null) Item2 = new NPCMonsterContainer();
                    Item2.IsNPC = _IsNPC;
                    Item2.Link = _NPCData;
                    Item2.OverrideName = _OverrideName;
                    break;

                case 3:
                    if (Item3 == null) Item3 = new NPCMonsterContainer();
                    Item3.IsNPC = _IsNPC;
                    Item3.Link = _NPCData;
                    Item3.OverrideName = _OverrideName;
                    break;

                case 4:
                    if (Item4 == null) Item4 = new NPCMonsterContainer();
                    Item4.IsNPC = _IsNPC;
                    Item4.Link = _NPCData;
                    Item4.OverrideName = _OverrideName;
                    break;
            }
        }
        /// <summary>
        /// Loads the NPC's data first, and only after that switches the character sheet mode, sets
        /// the active NPC and starts the scene load. The new scene therefore starts with all three
        /// already set.
        /// </summary>
        private IEnumerator _OpenNPC(DS_CharacterSingleJSON.DS_CharacterData _NPCData)
        {
            yield return CS_GlobalData.GlobalDataInstance.LoadNPCData(_NPCData.CharacterID, _NPCData.CharacterName);
            CS_GlobalControllers.CharacterSheetMode = CS_GlobalCollections.ENUM_CharacterSheetMode.CampaignPlayerNPC;
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList = _NPCData;
            CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CharacterSheet", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
        }
        /// <summary>
        /// Opens the shared quick-view popup for one slot. An ID outside 1 to 4 gives a null
        /// container and the coroutine does nothing.
        /// </summary>
        private IEnumerator QuickViewNPCMonster(int _NPCDataID)
        {

            Image _Image = _NPCDataID == 1 ? NPC1Image : _NPCDataID == 2 ? NPC2Image : _NPCDataID == 3 ? NPC3Image : _NPCDataID == 4 ? NPC4Image : null;
            NPCMonsterContainer _NPCMonsterContainer = _NPCDataID == 1 ? Item1 : _NPCDataID == 2 ? Item2 : _NPCDataID == 3 ? Item3 : _NPCDataID == 4 ? Item4 : null;
            
            if (_NPCMonsterContainer != null)
            {
                // NPC data is loaded and awaited first, because the panel is filled from
                // ActiveCharacterNPCSingle after that load. The texture of the slot's current
                // portrait sprite is passed in as the panel image.
                if (_NPCMonsterContainer.IsNPC)
                {
                    DS_CharacterSingleJSON.DS_CharacterData _NPCData = (DS_CharacterSingleJSON.DS_CharacterData)_NPCMonsterContainer.Link;
                    yield return CS_GlobalData.GlobalDataInstance.LoadNPCData(_NPCData.CharacterID, _NPCData.CharacterName);
                    CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.NPCViewerNew.PopulatePanel(-1, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle, _Image.sprite.texture.Decompress(), 9, 0, null, false);
                    // The NPC viewer and the monster viewer share BigViewPopup, so the viewer not
                    // in use is hidden and the NPC viewer's scroll is reset to the top.
                    CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.NPCViewerNew.gameObject.SetActive(true);
                    CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.MonsterViewer.gameObject.SetActive(false);
                    CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.BigViewPopup.gameObject.SetActive(true);
                    CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.NPCViewerNew.DialogScrollRect.verticalNormalizedPosition = 1;
                }
                else
                {
                    DS_MonstersJSON.DS_MonsterData _MonsterData = (DS_MonstersJSON.DS_MonsterData)_NPCMonsterContainer.Link;
                    // The monster viewer is filled from the stored monster data and receives the
                    // override name when one is set, or the monster's own name otherwise. It is
                    // then shown in place of the NPC viewer, scrolled to the top.
                    CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.MonsterViewer.PopulatePanel(_MonsterData, true, false, false, false, string.IsNullOrEmpty(_NPCMonsterContainer.OverrideName) ? _MonsterData.Name : _NPCMonsterContainer.OverrideName, int.MaxValue, int.MaxValue);
                    CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.MonsterViewer.gameObject.SetActive(true);
                    CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.NPCViewerNew.gameObject.SetActive(false);
                    CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.BigViewPopup.gameObject.SetActive(true);
                    CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.MonsterViewer.DialogScrollRect.verticalNormalizedPosition = 1;
                }
            }
        }
        /// <summary>
        /// Chooses an NPC portrait from up to four sources, stopping at the first that gives a
        /// sprite. These are a loose image file, the campaign asset bundle, the game set bundle's
        /// "newnpcicon" asset, and finally a "newnpcicon.png" template file.
        /// </summary>
        private IEnumerator _GetNPCPortrait(string _ID, Image _Image, int _NPCDataID)
        {
            Sprite _PortraitSprite = null;

            // If the campaign bundle is registered but not yet loaded, it is loaded here and
            // awaited. Only that load depends on this check, because the braced block below comes
            // after the nested if and always runs.
            if (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle))
                    if (CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle].LoadedAssetBundle == null) yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle);
            {
                // A null or empty ID skips the file and campaign-bundle lookups and goes straight
                // to the default icon.
                if (!string.IsNullOrEmpty(_ID))
                {
                    // The NPC folder constant is joined with the ID, after
                    // ReplaceIgnoreCase("npc_", "img_"), and with ".png". The result is used as
                    // the format string, filled with the current game set ID and campaign ID.
                    string _ImageFileName = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_NPCS__ + _ID.ReplaceIgnoreCase("npc_", "img_") + ".png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);

                    // A loose image file on disk takes precedence over anything in the campaign
                    // bundle.
                    if (Utilities.FileIO.CS_UtilitiesFileIO.FileExists(_ImageFileName))
                    {
                        _PortraitSprite = Utilities.ImageUtils.CS_UtilitiesImages.LoadImageFromFile(_ImageFileName).ConvertToSprite();
                    }
                    else if (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle))
                    {
                        // The campaign bundle is searched for a sprite named after the file
                        // without its extension. If the asset is not a Sprite, the as cast leaves
                        // the portrait null and the default icon is used.
                        AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle].LoadedAssetBundle.LoadAssetAsync<Sprite>(Utilities.FileIO.CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_ImageFileName));
                        yield return _BundleRequest;
                        if (_BundleRequest != null) _PortraitSprite = _BundleRequest.asset as Sprite;
                    }



                    // The NPC record is looked up again by ID, without regard to case, and written
                    // into the slot, so this method also fills Itemn when it is called on its own.
                    foreach (DS_CharacterSingleJSON.DS_CharacterData _NPC in CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.NPCAllData)
                    {
                        if (_NPC.CharacterID.Equals(_ID, System.StringComparison.OrdinalIgnoreCase))
                        {
                            _SetNPCMonsterData(_NPCDataID, true, _NPC, null);
                            break;
                        }
                    }
                }

                // Default icon step, reached when no portrait was found, including when the ID is
                // empty.
                if (_PortraitSprite == null)
                {
                    // A registered game set bundle supplies "newnpcicon", and it is loaded and
                    // awaited first if it is not yet in memory.
                    if (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle))
                    {
                        if (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle))
                            if (CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle].LoadedAssetBundle == null) yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle);
                        AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle].LoadedAssetBundle.LoadAssetAsync<Sprite>("newnpcicon");
                        yield return _BundleRequest;
                        if (_BundleRequest != null) _PortraitSprite = _BundleRequest.asset as Sprite;
                    }
                    else
                    {
                        // Without that bundle, the template file is used. If the file is missing,
                        // it is first copied out of the base game set's bundle and awaited, so the
                        // load that follows can find it.
                        if (!Utilities.FileIO.CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET_TEMPLATES__ + "newnpcicon.png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)))
                        {
                            yield return CS_GlobalData.GlobalDataInstance.GameSetsData.CopyFromBundleToTemplates(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetBaseID, "newnpcicon", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, ".png");
                            _PortraitSprite = Utilities.ImageUtils.CS_UtilitiesImages.LoadImageFromFile(string.Format(CS_GlobalConst.__JSON_GAMESET_TEMPLATES__ + "newnpcicon.png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)).ConvertToSprite();
                        }
                        else
                            _PortraitSprite = Utilities.ImageUtils.CS_UtilitiesImages.LoadImageFromFile(string.Format(CS_GlobalConst.__JSON_GAMESET_TEMPLATES__ + "newnpcicon.png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)).ConvertToSprite();
                    }
                }
            }

            // The sprite is assigned even when it is null, and preserveAspect keeps the portrait
            // from stretching to fit the image's rectangle.
            _Image.sprite = _PortraitSprite;
            _Image.preserveAspect = true;
            yield return null;
        }
        /// <summary>
        /// Follows the same order as the NPC portrait, using monster paths and "newmonstericon" as
        /// the default. _ID is the monster name, and _OverrideName is carried into the slot's data.
        /// </summary>
        private IEnumerator _GetMonsterPortrait(string _ID, Image _Image, int _NPCDataID, string _OverrideName)
        {
            Sprite _PortraitSprite = null;

            if (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle))
                    if (CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle].LoadedAssetBundle == null) yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle);
            {
                if (!string.IsNullOrEmpty(_ID))
                {
                    // The monster folder constant is joined with "img_", the monster name and
                    // ".png", then filled with the current game set ID only. Unlike the NPC path,
                    // it has no campaign part.
                    string _ImageFileName = string.Format(CS_GlobalConst.__JSON_GAMESET_MONSTERS__ + "img_" + _ID + ".png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID);

                    if (Utilities.FileIO.CS_UtilitiesFileIO.FileExists(_ImageFileName))
                    {
                        _PortraitSprite = Utilities.ImageUtils.CS_UtilitiesImages.LoadImageFromFile(_ImageFileName).ConvertToSprite();

                    }
                    else if (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle))
                    {
                        AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle].LoadedAssetBundle.LoadAssetAsync<Sprite>(Utilities.FileIO.CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_ImageFileName));
                        yield return _BundleRequest;
                        if (_BundleRequest != null) _PortraitSprite = _BundleRequest.asset as Sprite;
                    }


                    // Whenever the name is non-empty, the slot's data is reset from a fresh name
                    // lookup together with the override name, whether or not a portrait was found.
                    _SetNPCMonsterData(_NPCDataID, false, CS_GlobalData.GlobalDataInstance.MonsterListData.GetMonsterByName(_ID), _OverrideName);
                }

                // When no portrait was found, the default monster icon is used, first from the
                // game set bundle and otherwise from the templates folder, copying it there first
                // if it is missing.
                if (_PortraitSprite == null)
                {
                    if (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle))
                    {
                        if (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle))
                            if (CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle].LoadedAssetBundle == null) yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle);
                        AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle].LoadedAssetBundle.LoadAssetAsync<Sprite>("newmonstericon");
                        yield return _BundleRequest;
                        if (_BundleRequest != null) _PortraitSprite = _BundleRequest.asset as Sprite;
                    }
                    else
                    {
                        if (!Utilities.FileIO.CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET_TEMPLATES__ + "newmonstericon.png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)))
                        {
                            yield return CS_GlobalData.GlobalDataInstance.GameSetsData.CopyFromBundleToTemplates(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetBaseID, "newmonstericon", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, ".png");
                            _PortraitSprite = Utilities.ImageUtils.CS_UtilitiesImages.LoadImageFromFile(string.Format(CS_GlobalConst.__JSON_GAMESET_TEMPLATES__ + "newmonstericon.png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)).ConvertToSprite();
                        }
                        else
                            _PortraitSprite = Utilities.ImageUtils.CS_UtilitiesImages.LoadImageFromFile(string.Format(CS_GlobalConst.__JSON_GAMESET_TEMPLATES__ + "newmonstericon.png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)).ConvertToSprite();
                    }
                }
            }

            // As with NPC portraits, the result is applied even when null, and the aspect ratio is
            // preserved.
            _Image.sprite = _PortraitSprite;
            _Image.preserveAspect = true;
            yield return null;
        }

        #endregion
    }
}
