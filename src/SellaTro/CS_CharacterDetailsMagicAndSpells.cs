/*
 * Builds the magic-and-spells page of the character creator, which shows and edits one magic entry
 * of the active character at a time. That entry is either a class entry from MagicData or a
 * non-class entry from MagicAdditionalData, chosen by CurrentMagicDataIndex and
 * ViewingCustomMagic. SetUpControllers wires the buttons and dialogs once, AlwaysOnOpen resets the
 * cursor, and PopulateAndResize spawns one level panel per spell level and one spell panel per
 * spell from the selected entry. Values typed into the page reach the character data through
 * SaveToDataTable, which every navigation step calls before the panels are destroyed and rebuilt.
 * With linked slots, slot edits are also written straight into the same level of every entry.
 */
using System;
using System.Linq;
using TMPro;
using SellaTro.Data;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro {

    /// <summary>
    /// PageHeight, Populated and CharacterCreatorController are not declared here, so they come
    /// from BC_CharacterCreatorDetail; the overrides below are its hooks for wiring, opening,
    /// filling, validating and saving the page.
    /// </summary>
    public class CS_CharacterDetailsMagicAndSpells : BC_CharacterCreatorDetail {

#pragma warning disable 0414 // Private field assigned but not used.
#pragma warning disable CS0414 // The private field is assigned but its value is never used

        /// <summary>
        /// Inspector references. SpellLevelPrefab must carry a CS_CharacterDetailsSpellLevelPanel
        /// and SpellsPrefab a CS_CharacterDetailsSpellPanel, because PopulateAndResize takes those
        /// components from each spawned copy and uses them at once.
        /// </summary>
        [Header("Child Class")]
        [SerializeField] private TextMeshProUGUI MagicAndSpellTitle = null;
        [SerializeField] private VerticalLayoutGroup SpellLevelLayout = null;
        [SerializeField] private GameObject SpellLevelPrefab = null;
        [SerializeField] private GameObject SpellsPrefab = null;
        [SerializeField] private Toggle CanUseMagic = null;
        [SerializeField] private CS_EditWithButton SpellCastingAbility = null;
        [SerializeField] private CS_EditWithButton SpellSaveDC = null;
        [SerializeField] private CS_EditWithButton SpellAttackBonus = null;
        [SerializeField] private Button PreviousMagicClass = null;
        [SerializeField] private Button NextMagicClass = null;
        [SerializeField] private Button AddCustomMagicAbility = null;
        [SerializeField] private Button RemoveCustomMagicAbility = null;
        [SerializeField] private Button LinkSpellSlots = null;

#pragma warning restore 0414 // Private field assigned but not used.
#pragma warning restore CS0414 // The private field is assigned but its value is never used

        /// <summary>
        /// Reference to the entry now on screen, set only in PopulateAndResize. It points into one
        /// of the character's lists, so the writes in SaveToDataTable change the character data
        /// directly rather than a copy.
        /// </summary>
        private DS_CharacterSingleJSON.DS_MagicData CurrentMagicData = null;
        /// <summary>
        /// Index into MagicData while ViewingCustomMagic is false, and into MagicAdditionalData
        /// while it is true; the same number means different entries depending on that flag.
        /// </summary>
        private int CurrentMagicDataIndex = 0;
        /// <summary>
        /// Selects which of the two lists CurrentMagicDataIndex refers to; also decides whether the
        /// remove button is shown and which title format is used.
        /// </summary>
        private bool ViewingCustomMagic = false;

        /// <summary>
        /// Registers every listener for the page; the handlers only run on later clicks, so the
        /// null guard on MagicAdditionalData at the end still runs before any handler or
        /// AlwaysOnOpen reads its Count.
        /// </summary>
        internal override void SetUpControllers() {
            // Turning magic off hides the ability, DC, bonus and spell-level areas; SetPageSize is
            // rerun because it picks the fixed 330 height when the toggle is off.
            CanUseMagic.onValueChanged.AddListener(x => {
                SpellCastingAbility.gameObject.SetActive(x);
                SpellSaveDC.gameObject.SetActive(x);
                SpellAttackBonus.gameObject.SetActive(x);
                SpellLevelLayout.gameObject.SetActive(x);
                SetPageSize();
            });

            // Opens the ability picker with the name currently shown. The field keeps the name for
            // display and the abbreviation as its stored value, and SaveToDataTable later copies
            // that abbreviation into the entry's Ability.
            SpellCastingAbility.InputFieldButton.onClick.AddListener(() => {
                ModalPanelDetails<UnityEngine.Events.UnityAction<SellaTro.Data.DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData>> modalPanelDetails = new ModalPanelDetails<UnityEngine.Events.UnityAction<DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData>>("Ability Selection", "Abilities");

                modalPanelDetails.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData>>("Close", (x) => {
                });
                modalPanelDetails.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData>>("Choose Ability", (x) => {
                    // The choose callback can arrive with no ability selected; in that case the
                    // field is left unchanged.
                    if (x == null) return;
                    CS_DebugModule.Debug("Ability Chosen: " + x.Name);
                    SpellCastingAbility.AssignValues(x.Name, x.Abbr);
                });

                CS_DialogGameModule.DialogController.AbilityBuilderDialog(modalPanelDetails, false, SpellCastingAbility.GetDisplayText());
            });

            // Asks for a whole number between -50 and 50, starting from the field's current stored
            // value. Only the field is updated here; the entry's SaveDC changes on the next
            // SaveToDataTable.
            SpellSaveDC.InputFieldButton.onClick.AddListener(() => {
                ModalPanelDetails<UnityEngine.Events.UnityAction<int>> modalPanelDetails = new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>("", "What do you want to change the Spell Save DC to?");

                modalPanelDetails.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Cancel", (x) => {
                });
                modalPanelDetails.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Change Save DC", (x) => {
                    SpellSaveDC.AssignValues(x.ToString());
                });

                CS_DialogModule.DialogController.GetQuickInt(modalPanelDetails, -50, 50, SpellSaveDC.GetDBValueInt());
            });

            // Same flow as the Save DC editor, with the same -50 to 50 range, for the attack
            // bonus; the entry's AttackBonus is only written on the next save.
            SpellAttackBonus.InputFieldButton.onClick.AddListener(() => {
                ModalPanelDetails<UnityEngine.Events.UnityAction<int>> modalPanelDetails = new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>("", "What do you want to change the Spell Attack Bonus to?");

                modalPanelDetails.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Cancel", (x) => {
                });
                modalPanelDetails.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Change Attack Bonus", (x) => {
                    SpellAttackBonus.AssignValues(x.ToString());
                });

                CS_DialogModule.DialogController.GetQuickInt(modalPanelDetails, -50, 50, SpellAttackBonus.GetDBValueInt());
            });

            // Both arrows go through MoveMagicClassAndUpdateDisplay, which saves the visible entry
            // before switching, so edits survive navigation.
            PreviousMagicClass.onClick.AddListener(() => MoveMagicClassAndUpdateDisplay(false));

            NextMagicClass.onClick.AddListener(() => {
                MoveMagicClassAndUpdateDisplay(true);
            });

            // Asks for confirmation before appending a new non-class magic entry and switching the
            // page to it.
            AddCustomMagicAbility.onClick.AddListener(() => {
                ModalPanelDetails modalPanelDetails = new ModalPanelDetails("", "Add a new magic type?");

                modalPanelDetails.Button1Details = new EventButtonDetails("Cancel", () => {
                });
                modalPanelDetails.Button2Details = new EventButtonDetails("Yes Add Magic", () => {
                    // Saving first keeps the edits of the entry being left. The new entry is
                    // appended after this save, so the level padding in SaveToDataTable does not
                    // reach it until a later save.
                    SaveToDataTable();
                    SellaTro.Data.DS_CharacterSingleJSON.DS_MagicData newlyAddedParty = new SellaTro.Data.DS_CharacterSingleJSON.DS_MagicData();
                    newlyAddedParty.UsesMagic = true;
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData.Add(newlyAddedParty);

                    // PopulateAndResize only adds panels, so the old level panels (and the spell
                    // panels under them) have to be destroyed before rebuilding.
                    foreach (Transform child in SpellLevelLayout.transform) Destroy(child.gameObject);

                    // The new entry is the last item of MagicAdditionalData; for example, with two
                    // non-class entries already present the index becomes 2.
                    CurrentMagicDataIndex = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData.Count - 1;
                    ViewingCustomMagic = true;
                    PopulateAndResize();
                });

                CS_DialogModule.DialogController.AskQuestion(modalPanelDetails, true);
            });

            // The remove button is shown only while ViewingCustomMagic is true, so the index here
            // refers to MagicAdditionalData. The entry is dropped without saving its on-screen
            // values first.
            RemoveCustomMagicAbility.onClick.AddListener(() => {
                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData.RemoveAt(CurrentMagicDataIndex);
                // With one entry or none left, the page falls back to class entry 0. Otherwise it
                // steps back: removing non-class entry 1 of three shows the new entry 0, and
                // removing entry 0 wraps to the last class entry.
                if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData.Count + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData.Count <= 1) {
                    CurrentMagicDataIndex = 0;
                    ViewingCustomMagic = false;
                    foreach (Transform child in SpellLevelLayout.transform) Destroy(child.gameObject);
                    PopulateAndResize();
                }
                else MoveMagicClassAndUpdateDisplay(false);
            });

            // Light green when slots are linked, grey when not; the same pair of colours is
            // reapplied after each toggle.
            LinkSpellSlots.GetComponent<Image>().color = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.LinkSpellSlots ? new Color(121f / 255f, 1, 121f / 255f) : new Color(130f / 255f, 130f / 255f, 130f / 255f);
            // The question and button text are built from the flag at the moment of the click.
            // Flipping the flag does not change any stored slots; it only decides whether later
            // slot edits spread to other entries.
            LinkSpellSlots.onClick.AddListener(() => {
                ModalPanelDetails modalPanelDetails = new ModalPanelDetails("", (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.LinkSpellSlots ? "Unlink" : "Link") + " common slots across different magic types?");

                modalPanelDetails.Button1Details = new EventButtonDetails("Cancel", () => {
                });
                modalPanelDetails.Button2Details = new EventButtonDetails("Yes " + (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.LinkSpellSlots ? "Unlink" : "Link") + " Slots", () => {
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.LinkSpellSlots = !CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.LinkSpellSlots;
                    LinkSpellSlots.GetComponent<Image>().color = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.LinkSpellSlots ? new Color(121f / 255f, 1, 121f / 255f) : new Color(130f / 255f, 130f / 255f, 130f / 255f);
                });

                CS_DialogModule.DialogController.AskQuestion(modalPanelDetails, true);
            });

            if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData == null) CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData = new System.Collections.Generic.List<DS_CharacterSingleJSON.DS_MagicData>();
        }

        /// <summary>
        /// Every open starts on class entry 0 with the class list selected. The arrows are shown
        /// only when the two lists together hold more than one entry.
        /// </summary>
        internal override void AlwaysOnOpen() {
            ViewingCustomMagic = false;
            CurrentMagicDataIndex = 0;
            PreviousMagicClass.gameObject.SetActive(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData.Count + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData.Count > 1);
            NextMagicClass.gameObject.SetActive(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData.Count + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData.Count > 1);
        }

        /// <summary>
        /// The height is 115 plus 80 for each level and 80 for each spell. For example, two levels
        /// holding three spells and one spell give 115 + 2·80 + 4·80 = 595. With magic off the
        /// height is a fixed 330 whatever the entry holds.
        /// </summary>
        private void SetPageSize() {
            float tempRectHeight = 115;
            if (CurrentMagicData != null) {
                for (int level = 0; level < CurrentMagicData.SpellsForLevel.Count; level++) {
                    tempRectHeight += 80;
                    for (int spell = 0; spell < CurrentMagicData.SpellsForLevel[level].SpellData.Count; spell++) tempRectHeight += 80;
                }
            }

            PageHeight = CanUseMagic.isOn ? tempRectHeight : 330;

            // After PageHeight is updated, the controller is asked to refresh its layout height.
            CharacterCreatorController.RefreshHeight(10);
        }

        /// <summary>
        /// Fills the page from the selected entry. It expects SpellLevelLayout to be empty, which
        /// is why every caller destroys the old children first. The selected list must contain
        /// CurrentMagicDataIndex.
        /// </summary>
        internal override void PopulateAndResize() {
            if (ViewingCustomMagic) CurrentMagicData = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData[CurrentMagicDataIndex];
            else CurrentMagicData = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData[CurrentMagicDataIndex];

            // Setting isOn to a different value fires the toggle listener, so SetPageSize may run
            // here with the new entry before the panels exist; the call at the end sets the final
            // height.
            CanUseMagic.isOn = CurrentMagicData.UsesMagic;

            // The ability name is looked up by its stored abbreviation. If nothing matches, the
            // ability field shows no name and keeps this entry's stored value.
            SpellCastingAbility.AssignValues("", CurrentMagicData.Ability);
            for (int abilityIterator = 0; abilityIterator < CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData.Count; abilityIterator++) {
                if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData[abilityIterator].Abbr == CurrentMagicData.Ability) {
                    SpellCastingAbility.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData[abilityIterator].Name, CurrentMagicData.Ability);
                    break;
                }
            }

            // Save DC and attack bonus are shown as text; the fields hand them back as ints
            // through GetDBValueInt when saving.
            SpellSaveDC.AssignValues(CurrentMagicData.SaveDC.ToString());
            SpellAttackBonus.AssignValues(CurrentMagicData.AttackBonus.ToString());

            // The title is computed from the index and flag as they stand now, so they must be
            // updated before this method runs.
            MagicAndSpellTitle.text = GetMagicAndSpellTitle(CurrentMagicDataIndex);
            RemoveCustomMagicAbility.gameObject.SetActive(ViewingCustomMagic);

            // Levels are shown in ascending SpellLevel order even though padding appends new
            // levels to the end of the list. OrderBy yields a sorted sequence and leaves the
            // stored list order as it is.
            foreach (DS_CharacterSingleJSON.DS_MagicSlotData _SpellLevelData in CurrentMagicData.SpellsForLevel.OrderBy(x => x.SpellLevel)) {
                CS_CharacterDetailsSpellLevelPanel _CurrentSpellLevelPanel = Instantiate(SpellLevelPrefab, SpellLevelLayout.transform).GetComponent<CS_CharacterDetailsSpellLevelPanel>();
                // Two-step lookup: LookUpSpellLevels turns the level number into a position in
                // SpellLevelTable, whose entry supplies the display name.
                String spellLevelName = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SpellLevelTable[CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.LookUpSpellLevels[_SpellLevelData.SpellLevel]].Name;

                _CurrentSpellLevelPanel.SpellLevelText.text = spellLevelName;
                _CurrentSpellLevelPanel.SpellLevelSlotsText.AssignValues(_SpellLevelData.SpellSlots.ToString());
                _CurrentSpellLevelPanel.SpellLevelSlotsMaxText.AssignValues(_SpellLevelData.SpellSlotsMax.ToString());
                // The panel keeps a reference to its slot data so SaveToDataTable can write the
                // field values back into it.
                _CurrentSpellLevelPanel.SpellSlotData = _SpellLevelData;

                // Level 0 has no slot counts on this page, so the containers of both slot fields
                // are hidden and no slot editors are attached.
                if (_SpellLevelData.SpellLevel == 0) {
                    _CurrentSpellLevelPanel.SpellLevelSlotsText.InputFieldButton.gameObject.transform.parent.gameObject.SetActive(false);
                    _CurrentSpellLevelPanel.SpellLevelSlotsMaxText.InputFieldButton.gameObject.transform.parent.gameObject.SetActive(false);
                } else {
                    // Each pass of the loop declares its own panel and slot data, so every
                    // listener edits the level it was created for.
                    _CurrentSpellLevelPanel.SpellLevelSlotsText.InputFieldButton.onClick.AddListener(() => {
                        ModalPanelDetails<UnityEngine.Events.UnityAction<int>> modalPanelDetails = new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>("", "What do you want to change the Slots to?");

                        modalPanelDetails.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Cancel", (x) => {
                        });
                        // Updates the field of the visible entry. With linked slots, the value is
                        // also written straight into SpellSlots of every entry (this one included)
                        // at the same SpellLevel, without waiting for a save.
                        modalPanelDetails.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Change Value", (x) => {
                            _CurrentSpellLevelPanel.SpellLevelSlotsText.AssignValues(x.ToString());
                            if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.LinkSpellSlots) {
                                for (int magicIterator = 0; magicIterator < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData.Count; magicIterator++) {
                                    for (int spellLevelIterator = 0; spellLevelIterator < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData[magicIterator].SpellsForLevel.Count; spellLevelIterator++)
                                        if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData[magicIterator].SpellsForLevel[spellLevelIterator].SpellLevel == _SpellLevelData.SpellLevel)
                                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData[magicIterator].SpellsForLevel[spellLevelIterator].SpellSlots = x;
                                }
                                for (int magicIterator = 0; magicIterator < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData.Count; magicIterator++) {
                                    for (int spellLevelIterator = 0; spellLevelIterator < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData[magicIterator].SpellsForLevel.Count; spellLevelIterator++)
                                        if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData[magicIterator].SpellsForLevel[spellLevelIterator].SpellLevel == _SpellLevelData.SpellLevel)
                                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData[magicIterator].SpellsForLevel[spellLevelIterator].SpellSlots = x;
                                }
                            }
                        });

                        // Current slots can range from 0 up to the max currently shown in this
                        // panel's max field.
                        CS_DialogModule.DialogController.GetQuickInt(modalPanelDetails, 0, _CurrentSpellLevelPanel.SpellLevelSlotsMaxText.GetDBValueInt(), _CurrentSpellLevelPanel.SpellLevelSlotsText.GetDBValueInt());
                    });

                    // Max slots can be set from 0 to 50. Lowering the max clamps current slots
                    // down to it: slots 4 with max 4, set max to 2, leaves slots 2 and max 2.
                    _CurrentSpellLevelPanel.SpellLevelSlotsMaxText.InputFieldButton.onClick.AddListener(() => {
                        ModalPanelDetails<UnityEngine.Events.UnityAction<int>> modalPanelDetails = new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>("", "What do you want to change the Slots Max to?");

                        modalPanelDetails.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Cancel", (x) => {
                        });
                        modalPanelDetails.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Change Value", (x) => {
                            _CurrentSpellLevelPanel.SpellLevelSlotsMaxText.AssignValues(x.ToString());
                            if (_CurrentSpellLevelPanel.SpellLevelSlotsText.GetDBValueInt() > x) _CurrentSpellLevelPanel.SpellLevelSlotsText.AssignValues(x.ToString());
                            // With linked slots, the new max and the same clamp are applied to
                            // that level in every entry of both lists.
                            if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.LinkSpellSlots) {
                                for (int magicIterator = 0; magicIterator < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData.Count; magicIterator++) {
                                    for (int spellLevelIterator = 0; spellLevelIterator < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData[magicIterator].SpellsForLevel.Count; spellLevelIterator++)
                                        if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData[magicIterator].SpellsForLevel[spellLevelIterator].SpellLevel == _SpellLevelData.SpellLevel) {
                                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData[magicIterator].SpellsForLevel[spellLevelIterator].SpellSlotsMax = x;
                                            if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData[magicIterator].SpellsForLevel[spellLevelIterator].SpellSlots > x) CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData[magicIterator].SpellsForLevel[spellLevelIterator].SpellSlots = x;
                                        }
                                }
                                for (int magicIterator = 0; magicIterator < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData.Count; magicIterator++) {
                                    for (int spellLevelIterator = 0; spellLevelIterator < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData[magicIterator].SpellsForLevel.Count; spellLevelIterator++)
                                        if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData[magicIterator].SpellsForLevel[spellLevelIterator].SpellLevel == _SpellLevelData.SpellLevel) {
                                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData[magicIterator].SpellsForLevel[spellLevelIterator].SpellSlotsMax = x;
                                            if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData[magicIterator].SpellsForLevel[spellLevelIterator].SpellSlots > x) CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData[magicIterator].SpellsForLevel[spellLevelIterator].SpellSlots = x;
                                        }
                                }
                            }
                        });

                        CS_DialogModule.DialogController.GetQuickInt(modalPanelDetails, 0, 50, _CurrentSpellLevelPanel.SpellLevelSlotsMaxText.GetDBValueInt());
                    });
                }

                // Spell panels are parented under their level panel, so SaveToDataTable finds them
                // when it searches SpellLevelLayout.
                for (int spellIterator = 0; spellIterator < _SpellLevelData.SpellData.Count; spellIterator++) {
                    CS_CharacterDetailsSpellPanel _CurrentSpellsPanel = Instantiate(SpellsPrefab, _CurrentSpellLevelPanel.transform).GetComponent<CS_CharacterDetailsSpellPanel>();
                    String _SpellsName = _SpellLevelData.SpellData[spellIterator].Name;

                    _CurrentSpellsPanel.SpellText.text = _SpellsName;

                    // The three toggles load from the stored flags; SaveToDataTable copies them
                    // back into the same spell data object through SpellSlotSpellData.
                    _CurrentSpellsPanel.SpellIsCantripToggle.isOn = _SpellLevelData.SpellData[spellIterator].IsCantrip;
                    _CurrentSpellsPanel.SpellIsAlwaysPreparedToggle.isOn = _SpellLevelData.SpellData[spellIterator].IsAlwaysPrepared;
                    _CurrentSpellsPanel.SpellIsPreparedToggle.isOn = _SpellLevelData.SpellData[spellIterator].IsPrepared;

                    _CurrentSpellsPanel.SpellSlotSpellData = _SpellLevelData.SpellData[spellIterator];

                    // Level 0 spells hide all three toggles, so their stored flags are saved back
                    // unchanged.
                    if (_SpellLevelData.SpellLevel == 0) {
                        _CurrentSpellsPanel.SpellIsCantripToggle.gameObject.SetActive(false);
                        _CurrentSpellsPanel.SpellIsAlwaysPreparedToggle.gameObject.SetActive(false);
                        _CurrentSpellsPanel.SpellIsPreparedToggle.gameObject.SetActive(false);
                    }

                    // The confirmation shows the spell's description when its name is found in the
                    // global spell list; otherwise only the question is shown.
                    _CurrentSpellsPanel.RemoveSpell.onClick.AddListener(() => {
                        String tempDetails = null;
                        if (CS_GlobalData.GlobalDataInstance.SpellListData.SpellsJSON.LookUpName.ContainsKey(_SpellsName)) tempDetails = CS_GlobalData.GlobalDataInstance.SpellListData.SpellsJSON.SpellData[CS_GlobalData.GlobalDataInstance.SpellListData.SpellsJSON.LookUpName[_SpellsName]].Details;

                        ModalPanelDetails modalPanelDetails = new ModalPanelDetails("Remove Spell?", "Are you sure you want to remove the spell: " + _SpellsName + "?" + (String.IsNullOrEmpty(tempDetails) ? "" : "<br><br>" + tempDetails));

                        modalPanelDetails.Button1Details = new EventButtonDetails("Cancel", () => {
                        });
                        // RemoveSpell receives the name captured for this panel, along with the
                        // panel itself.
                        modalPanelDetails.Button2Details = new EventButtonDetails("Remove Spell", () => {
                            RemoveSpell(_SpellsName, _CurrentSpellsPanel);
                        });

                        CS_DialogModule.DialogController.AskQuestionScroller(modalPanelDetails, true);
                    });
                }
            }

            SetPageSize();
        }

        /// <summary>
        /// Returns "Magic And Spells" when the index is outside the list. Class entries take the
        /// name from ClassStats at the same index, so MagicData and ClassStats are read as parallel
        /// lists. Non-class entries read, for example, "Non-Class Magic And Spells (INT)".
        /// </summary>
        private String GetMagicAndSpellTitle(int _Index) {
            String returnString = "Magic And Spells";

            if (ViewingCustomMagic) {
                // Only null counts as having no ability; an empty abbreviation still produces
                // empty parentheses.
                if (_Index > CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData.Count - 1) return returnString;
                else if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData[_Index].Ability == null) return string.Format("Non-Class {0}", returnString);
                else return string.Format("Non-Class {0} ({1})", returnString, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData[_Index].Ability);
            }
            else {
                if (_Index > CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats.Count - 1) return returnString;
                else return string.Format("{0} ({1})", returnString, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[_Index].Name);
            }
        }

        /// <summary>
        /// This page has no checks, so it always reports its data as valid.
        /// </summary>
        internal override bool ValidateDataTable() {
            return true;
        }

        /// <summary>
        /// Writes the page back into CurrentMagicData and into the slot and spell data the panels
        /// reference. With two or more entries in total, it then pads every entry so each one has
        /// every spell level from 0 up to the highest level found in any entry.
        /// </summary>
        internal override void SaveToDataTable() {
            // Before the first populate there is no current entry or panel data to write back, so
            // nothing is saved.
            if (!Populated) return;

            CurrentMagicData.UsesMagic = CanUseMagic.isOn;
            CurrentMagicData.Ability = SpellCastingAbility.GetDBValue();
            CurrentMagicData.SaveDC = SpellSaveDC.GetDBValueInt();
            CurrentMagicData.AttackBonus = SpellAttackBonus.GetDBValueInt();

            // Each level panel writes its field values into the slot data object it was given in
            // PopulateAndResize.
            CS_CharacterDetailsSpellLevelPanel[] _CharacterDetailsSpellLevelPanel = SpellLevelLayout.GetComponentsInChildren<CS_CharacterDetailsSpellLevelPanel>();
            for (int _SpellLevelIterator = 0; _SpellLevelIterator < _CharacterDetailsSpellLevelPanel.Length; _SpellLevelIterator++) {
                _CharacterDetailsSpellLevelPanel[_SpellLevelIterator].SpellSlotData.SpellSlots = _CharacterDetailsSpellLevelPanel[_SpellLevelIterator].SpellLevelSlotsText.GetDBValueInt();
                _CharacterDetailsSpellLevelPanel[_SpellLevelIterator].SpellSlotData.SpellSlotsMax = _CharacterDetailsSpellLevelPanel[_SpellLevelIterator].SpellLevelSlotsMaxText.GetDBValueInt();
            }

            CS_CharacterDetailsSpellPanel[] _CharacterDetailsSpellPanel = SpellLevelLayout.GetComponentsInChildren<CS_CharacterDetailsSpellPanel>();
            for (int _SpellIterator = 0; _SpellIterator < _CharacterDetailsSpellPanel.Length; _SpellIterator++) {
                _CharacterDetailsSpellPanel[_SpellIterator].SpellSlotSpellData.IsCantrip = _CharacterDetailsSpellPanel[_SpellIterator].SpellIsCantripToggle.isOn;
                _CharacterDetailsSpellPanel[_SpellIterator].SpellSlotSpellData.IsAlwaysPrepared = _CharacterDetailsSpellPanel[_SpellIterator].SpellIsAlwaysPreparedToggle.isOn;
                _CharacterDetailsSpellPanel[_SpellIterator].SpellSlotSpellData.IsPrepared = _CharacterDetailsSpellPanel[_SpellIterator].SpellIsPreparedToggle.isOn;
            }

            // A single entry needs no padding, so the method stops after the write-back.
            if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData.Count + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData.Count <= 1) return;

            // The highest SpellLevel across both lists sets the range of levels to fill; if no
            // entry has any level, it stays 0 and every entry receives level 0.
            int largestLevels = 0;
            foreach (DS_CharacterSingleJSON.DS_MagicData tempData in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData) {
                foreach (DS_CharacterSingleJSON.DS_MagicSlotData tempSlots in tempData.SpellsForLevel)
                    if (tempSlots.SpellLevel > largestLevels) largestLevels = tempSlots.SpellLevel;
            }

            foreach (DS_CharacterSingleJSON.DS_MagicData tempData in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData) {
                foreach (DS_CharacterSingleJSON.DS_MagicSlotData tempSlots in tempData.SpellsForLevel)
                    if (tempSlots.SpellLevel > largestLevels) largestLevels = tempSlots.SpellLevel;
            }

            // tempFound is reset for each entry before its levels are searched, so one entry's
            // result never carries over to the next.
            bool tempFound = false;
            for (int levelIterator = 0; levelIterator <= largestLevels; levelIterator++) {
                foreach (DS_CharacterSingleJSON.DS_MagicData tempData in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData) {
                    tempFound = false;
                    foreach (DS_CharacterSingleJSON.DS_MagicSlotData tempSlots in tempData.SpellsForLevel) {
                        if (tempSlots.SpellLevel == levelIterator) {
                            tempFound = true;
                            break;
                        }
                    }

                    // A missing level is appended with zero slots, zero maxima and an empty spell
                    // list. For example, if a class entry has levels 0 to 2 and a non-class entry
                    // has 0 and 1, the non-class entry gains an empty level 2.
                    if (!tempFound) {
                        DS_CharacterSingleJSON.DS_MagicSlotData _NewMgicLevel = new DS_CharacterSingleJSON.DS_MagicSlotData();
                        _NewMgicLevel.SpellLevel = levelIterator;
                        _NewMgicLevel.SpellSlots = 0;
                        _NewMgicLevel.SpellSlotsMax = 0;
                        _NewMgicLevel.SpellMaxKnown = 0;
                        _NewMgicLevel.SpellMaxPrepared = 0;
                        _NewMgicLevel.SpellData = new List<DS_CharacterSingleJSON.DS_MagicSlotSpellData>();
                        tempData.SpellsForLevel.Add(_NewMgicLevel);
                    }
                }

                // The same padding pass is repeated for the non-class entries.
                foreach (DS_CharacterSingleJSON.DS_MagicData tempData in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData) {
                    tempFound = false;
                    foreach (DS_CharacterSingleJSON.DS_MagicSlotData tempSlots in tempData.SpellsForLevel) {
                        if (tempSlots.SpellLevel == levelIterator) {
                            tempFound = true;
                            break;
                        }
                    }

                    if (!tempFound) {
                        DS_CharacterSingleJSON.DS_MagicSlotData _NewMgicLevel = new DS_CharacterSingleJSON.DS_MagicSlotData();
                        _NewMgicLevel.SpellLevel = levelIterator;
                        _NewMgicLevel.SpellSlots = 0;
                        _NewMgicLevel.SpellSlotsMax = 0;
                        _NewMgicLevel.SpellMaxKnown = 0;
                        _NewMgicLevel.SpellMaxPrepared = 0;
                        _NewMgicLevel.SpellData = new List<DS_CharacterSingleJSON.DS_MagicSlotSpellData>();
                        tempData.SpellsForLevel.Add(_NewMgicLevel);
                    }
                }
            }
        }

        /// <summary>
        /// Searches each level of the current entry from its last spell backwards and removes at
        /// most one spell per level: the last one whose name matches. Only the panel that was
        /// clicked is destroyed, and the page height is not recalculated.
        /// </summary>
        private void RemoveSpell(String _SpellName, CS_CharacterDetailsSpellPanel _CharacterDetailsSpellPanel) {
            for (int _SpellLevelIterator = 0; _SpellLevelIterator < CurrentMagicData.SpellsForLevel.Count; _SpellLevelIterator++) {
                for (int _SpellIterator = CurrentMagicData.SpellsForLevel[_SpellLevelIterator].SpellData.Count - 1; _SpellIterator >= 0; _SpellIterator--) {
                    if (CurrentMagicData.SpellsForLevel[_SpellLevelIterator].SpellData[_SpellIterator].Name == _SpellName) {
                        CurrentMagicData.SpellsForLevel[_SpellLevelIterator].SpellData.RemoveAt(_SpellIterator);
                        break;
                    }
                }
            }
            Destroy(_CharacterDetailsSpellPanel.gameObject);
        }

        /// <summary>
        /// Steps through class entries first and then non-class entries, wrapping at both ends. For
        /// example, with two class entries and one non-class entry, Next goes class 0, class 1,
        /// non-class 0, class 0, and Previous from class 0 goes to the last non-class entry.
        /// </summary>
        private void MoveMagicClassAndUpdateDisplay(bool _MoveNext) {
            // Saving runs before the early return, so the current values are stored even when
            // there is nothing to move to.
            SaveToDataTable();

            if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData.Count + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData.Count <= 1) return;

            // With no non-class entries, the cursor only wraps within MagicData and the flag is
            // forced back to the class list.
            if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData == null || CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData.Count == 0) {
                if (_MoveNext) {
                    if (CurrentMagicDataIndex == CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData.Count - 1) CurrentMagicDataIndex = 0;
                    else CurrentMagicDataIndex++;
                }
                else {
                    if (CurrentMagicDataIndex == 0) CurrentMagicDataIndex = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData.Count - 1;
                    else CurrentMagicDataIndex--;
                }
                ViewingCustomMagic = false;
            }
            else if (ViewingCustomMagic) {
                // Past the last non-class entry Next wraps to class entry 0; before the first
                // non-class entry Previous goes to the last class entry.
                if (_MoveNext) {
                    if (CurrentMagicDataIndex == CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData.Count - 1) {
                        CurrentMagicDataIndex = 0;
                        ViewingCustomMagic = false;
                    }
                    else CurrentMagicDataIndex++;
                }
                else {
                    if (CurrentMagicDataIndex == 0) {
                        CurrentMagicDataIndex = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData.Count - 1;
                        ViewingCustomMagic = false;
                    }
                    else CurrentMagicDataIndex--;
                }
            }
            else {
                // Past the last class entry Next moves to non-class entry 0; before class entry 0
                // Previous wraps to the last non-class entry.
                if (_MoveNext) {
                    if (CurrentMagicDataIndex == CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData.Count - 1) {
                        CurrentMagicDataIndex = 0;
                        ViewingCustomMagic = true;
                    }
                    else CurrentMagicDataIndex++;
                }
                else {
                    if (CurrentMagicDataIndex == 0) {
                        CurrentMagicDataIndex = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData.Count - 1;
                        ViewingCustomMagic = true;
                    }
                    else CurrentMagicDataIndex--;
                }
            }

            // The old panels are destroyed before the page is rebuilt for the new index and flag.
            foreach (Transform child in SpellLevelLayout.transform) Destroy(child.gameObject);
            PopulateAndResize();
        }
    }
}
