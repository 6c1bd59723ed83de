/*
 * Shows one monster's full stat block in the compendium dialog and offers add, duplicate, delete
 * and edit actions on the shared monster list. PopulatePanel is the entry point: it stores the
 * monster in MainData, then either builds rich text above and below six ability panels or shows a
 * notice with only the CR. The static BreakdownStats overloads write each titled section of the
 * lower text, and LoadAbilityStats fills one ability panel. The button listeners are wired once
 * and reach the monster through MainData when clicked, so they act on whichever monster was
 * populated last. ClearPanel disables those buttons until the next PopulatePanel.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Text;
using System.Collections.Generic;
using SellaTro.Data;
using System;

namespace SellaTro
{
    /// <summary>
    /// Details show inside the Modal Dialog when Monster (all data)
    /// is selected for viewing in the Compendium
    /// </summary>
    public class CS_MonsterDetailPanel : MonoBehaviour
    {
        #region Variables & Accesors
        #region Inspector Variables
        /// <summary>
        /// PopulatePanel shows or hides EditorControls as a whole from one flag and AddButton from
        /// a separate flag, so the add action can be offered without the record actions.
        /// </summary>
        [HeaderAttribute("Dialog Specific")]
        [SerializeField]
        public ScrollRect DialogScrollRect = default;
        [SerializeField]
        public GameObject EditorControls = default;
        [SerializeField]
        public Button AddButton = default;
        [SerializeField]
        public Button DuplicateButton = default;
        [SerializeField]
        public Button DeleteButton = default;
        [SerializeField]
        public Button EditButton = default;

        /// <summary>
        /// AbilityPanel is hidden whenever details are hidden. AbilityStats must hold at least six
        /// entries, because PopulatePanel indexes 0 to 5 directly.
        /// </summary>
        [HeaderAttribute("Monster Specific Fields")]
        [SerializeField]
        public TextMeshProUGUI Title = default;
        [SerializeField]
        public TextMeshProUGUI Source = default;
        [SerializeField]
        public Image Portrait = default;
        [SerializeField]
        public CS_TMPLinkable AboveAbilityDescription = default;
        [SerializeField]
        public GameObject AbilityPanel = default;
        [SerializeField]
        public List<CS_AbilityPanel> AbilityStats = default;
        [SerializeField]
        public CS_TMPLinkable BelowAbilityDescription = default;
        #endregion

        #region Public Variables & Accesors
        /// <summary>
        /// Set by code, not the Inspector. AddData, DeleteData and the editor close callbacks
        /// dereference it, so it must be assigned before any of those run.
        /// </summary>
        [System.NonSerialized]
        public CS_CompendiumDataEditorMonsters MainEditorWindow = null;
        #endregion

        #region Private Variables & Accesors
        /// <summary>
        /// The monster currently shown. The duplicate, edit and delete paths read this field when
        /// they run, not when the listener was added, so they act on the monster populated last.
        /// </summary>
        private DS_MonstersJSON.DS_MonsterData MainData = null;
        /// <summary>
        /// Guards the one-time listener wiring in PopulatePanel. Without it, each call would add
        /// another copy of every listener, and a single click would raise several dialogs or
        /// editors.
        /// </summary>
        private bool ListenersAssigned = false;

        /// <summary>
        /// The editor opened most recently by AddData, DuplicateData or EditData. Each close
        /// callback destroys whatever this field holds when the callback runs.
        /// </summary>
        private CS_MonsterEditor DataEditor = null;
        [SerializeField]
        private GameObject DataEditorPrefab = null;

        /// <summary>
        /// These defaults are overwritten from the arguments on every PopulatePanel call.
        /// InEncounter only adds a size tag to the upper and lower texts.
        /// </summary>
        private bool ShowAllDetails = true;
        private bool InEncounter = true;
        #endregion
        #endregion

        #region Public Functions
        /// <summary>
        /// Populates the panel with the appropriate data
        /// </summary>
        /// <param name="_TableData"></param>
        /// <param name="_ShowAllDetails"></param>
        /// <param name="_ExposeControls"></param>
        /// <param name="_ExposeAddButton"></param>
        public void PopulatePanel(DS_MonstersJSON.DS_MonsterData _TableData, bool _ShowAllDetails, bool _ExposeControls = false, bool _ExposeAddButton = false, bool _InEncounter = false, string _OverrideName = null, int _HPLeft = int.MaxValue, int _HPMax = int.MaxValue)
        {
            // These fields must be set before the description helpers run, because the helpers
            // read them. _HPLeft and _HPMax use int.MaxValue to mean "not supplied". The upper
            // text shows the stored HP and roll when _HPLeft is MaxValue, and the live value
            // otherwise.
            this.MainData = _TableData;
            this.ShowAllDetails = _ShowAllDetails;
            this.InEncounter = _InEncounter;
            
            // A null or empty override falls back to the monster's own name. An override that
            // differs from it, ignoring case, also adds the ORIGINAL MONSTER section to the lower
            // text.
            this.Title.text = string.IsNullOrEmpty(_OverrideName) ? MainData.Name : _OverrideName;

            // These run before the name check at the end of the method, which can hide
            // EditorControls again whatever _ExposeControls says.
            this.EditorControls.SetActive(_ExposeControls);
            this.AddButton.gameObject.SetActive(_ExposeAddButton);

            this.Source.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(this.MainData.SourceID);

            #region Hide Details If Not Overridden
            // A record named "NOTHING FOUND" forces the hidden branch even when the caller asked
            // for full details.
            if (_TableData.Name == "NOTHING FOUND")
                this.ShowAllDetails = false; //Override special case of nothing found
            #endregion

            #region Main Display Text
            #region Ability Area (Middle)
            // A monster with null AbilityData also takes the hidden branch, so LoadAbilityStats
            // never reads a null list.
            if (this.ShowAllDetails == true && _TableData.AbilityData != null)
            {
                #region Above Ability Block
                DoAboveAbilityDescription(_HPLeft, _HPMax);
                AbilityPanel.SetActive(true);
                #endregion

                #region Ability Block
                // Each call fills one of the six panels. An index at or beyond the monster's
                // AbilityData count leaves that panel as it was.
                this.LoadAbilityStats(this.MainData, this.AbilityStats[0], 0);
                this.LoadAbilityStats(this.MainData, this.AbilityStats[1], 1);
                this.LoadAbilityStats(this.MainData, this.AbilityStats[2], 2);
                this.LoadAbilityStats(this.MainData, this.AbilityStats[3], 3);
                this.LoadAbilityStats(this.MainData, this.AbilityStats[4], 4);
                this.LoadAbilityStats(this.MainData, this.AbilityStats[5], 5);
                #endregion

                #region Below Ability Block
                DoBelowAbilityDescription(_OverrideName);
                #endregion
            }
            else
            {
                // Hidden branch: only the CR is revealed. The lower text is cleared so nothing
                // from a previously shown monster remains there. For "NOTHING FOUND" the upper
                // text is not rewritten.
                AbilityPanel.SetActive(false);

                if (_TableData.Name != "NOTHING FOUND")
                    this.AboveAbilityDescription.SetText(string.Format(@"<style=Description><align=center><color=#AA0000>CR: {0}<br><br>DETAILS HIDDEN FROM PLAYER<br>(REVEALED ON TRANSFORMATION)</align></style>", CS_GlobalData.GlobalDataInstance.MonsterListData.GetCR(MainData)));

                this.BelowAbilityDescription.ClearText();
            }
            #endregion

            // A normalized vertical position of 1 is the top, so each newly shown monster starts
            // scrolled to its title.
            if (this.DialogScrollRect != null)
                this.DialogScrollRect.verticalNormalizedPosition = 1;
            #endregion

            #region Listeners
            // The lambdas capture this panel rather than a particular monster, so wiring them once
            // is enough; later calls only change MainData.
            if (this.ListenersAssigned == false)
            {
                // Add, duplicate and delete first ask for confirmation. Only the second dialog
                // button runs the action; Cancel runs an empty delegate. Edit opens the editor
                // directly without asking.
                this.AddButton.onClick.AddListener(
                    () => 
                    {
                        ModalPanelDetails _Details = new ModalPanelDetails("", "Do you want to add a new monster?");
                        _Details.Button1Details = new EventButtonDetails("Cancel", delegate { });
                        _Details.Button2Details = new EventButtonDetails("Add New Monster", delegate { AddData(); });

                        CS_DialogModule.DialogController.AskQuestion(_Details, true);
                    }
                );
    
                this.DuplicateButton.onClick.AddListener(
                    () =>
                    {
                        ModalPanelDetails _Details = new ModalPanelDetails("", "Do you want to duplicate the selected monster?");
                        _Details.Button1Details = new EventButtonDetails("Cancel", delegate { });
                        _Details.Button2Details = new EventButtonDetails("Duplicate Monster", delegate { DuplicateData(); });

                        CS_DialogModule.DialogController.AskQuestion(_Details, true);
                    }
                );
                this.DeleteButton.onClick.AddListener(
                () =>
                {
                    ModalPanelDetails _Details = new ModalPanelDetails("", "Do you want to remove the selected monster?");
                    _Details.Button1Details = new EventButtonDetails("Cancel", delegate { });
                    _Details.Button2Details = new EventButtonDetails("Remove Monster", delegate { DeleteData(); });

                    CS_DialogModule.DialogController.AskQuestion(_Details, true);
                }
            );

                this.EditButton.onClick.AddListener(
                    () =>
                    {
                        EditData();
                    }
                );

                this.ListenersAssigned = true;
            }
            #endregion
            #region Edit Areas
            // Re-enables the buttons that ClearPanel disables. The name check that follows then
            // hides the whole control group for the "NOTHING FOUND" record.
            this.DuplicateButton.interactable = true;
            this.DeleteButton.interactable = true;
            this.EditButton.interactable = true;

            if (this.MainData.Name == "NOTHING FOUND")
                this.EditorControls.SetActive(false);
            #endregion
        }

        /// <summary>
        /// Places the text above the monster ability stat block
        /// </summary>
        /// <param name="_HPLeft"></param>
        /// <param name="_HPMax"></param>
        private void DoAboveAbilityDescription(int _HPLeft, int _HPMax)
        {
            // Builds one centred block in the Description style: a size, type and alignment line,
            // then CR with XP, then AC and HP on one line, then the speeds. With _HPLeft at
            // MaxValue, HP reads as the stored HP, the label at MainCommonAttributes[9] and the
            // stored roll. Otherwise it comes from GetHPDisplayFormat, given _HPMax (or the stored
            // HP when _HPMax is MaxValue) and _HPLeft.
            StringBuilder _DescriptionBuilder = new StringBuilder();

            #region Styling
            _DescriptionBuilder.Append(@"<style=Description>");
            _DescriptionBuilder.Append(@"<align=center>");

            #region Scale Text For Encounter Usage
            // Appending null to a StringBuilder adds nothing, so no size tag is written outside
            // encounters.
            _DescriptionBuilder.Append(this.InEncounter ? @"<size=14>" : null);
            #endregion
            #endregion

            #region Header Details
            // Alignment resolves in three ways. An empty value gives "Unknown". A key found in
            // LookUpAlignments gives that entry's name, or "Unknown" if the lookup returns no
            // name. Any other text is shown exactly as stored.
            string _Alignment;
            //Common String Data Injection
            if (string.IsNullOrEmpty(this.MainData.Alignment))
                _Alignment = "Unknown";
            else
            {
                if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.LookUpAlignments.ContainsKey(this.MainData.Alignment) == true)
                    _Alignment = CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAlignment(this.MainData.Alignment)?.Name ?? "Unknown";
                else
                    _Alignment = this.MainData.Alignment;
            }
            //Collated Sized Type
            _DescriptionBuilder.AppendFormat("{0} {1} ({2})<br>", this.MainData.Size, this.MainData.Type, _Alignment);

            //Combat Rating
            _DescriptionBuilder.AppendFormat(@"<color=#AA0000>CR: {0} ({1} xp)</color><br>", CS_GlobalData.GlobalDataInstance.MonsterListData.GetCR(MainData), CS_GlobalData.GlobalDataInstance.MonsterListData.GetXP(MainData));

            //Armour Class
            _DescriptionBuilder.AppendFormat("AC: {0}<space=100px>", this.MainData.AC.ToString());
            //Hit Points
            if (_HPLeft == int.MaxValue)
                _DescriptionBuilder.AppendFormat("{0} {1} ({2})<br>", this.MainData.HP, CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[9], this.MainData.HPRoll);
            else
                _DescriptionBuilder.AppendFormat("{0} {1}<br>", CS_CharacterSheetModule.GetHPDisplayFormat(null, (_HPMax == int.MaxValue ? this.MainData.HP : _HPMax), _HPLeft, true, true, "#3F1900FF"), CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[9]);
            
            //Speed
            for (int i = 0; i < this.MainData.SpeedData.Count; i++)
            {
                // The pattern match fails when the lookup returns null or a null Name, so that
                // speed is skipped. The separator depends on the loop index, so entry 0 gets no
                // leading comma.
                if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupSpeed(this.MainData.SpeedData[i].Lookup)?.Name is string _SpeedLookUp)
                    _DescriptionBuilder.AppendFormat((i == 0 ? "" : ", ") + @"<color=#AA0000>{0}</color>: {1}", _SpeedLookUp, this.MainData.SpeedData[i].Speed);
            }
            #endregion

            #region End Styling Section
            _DescriptionBuilder.Append("</align>");
            _DescriptionBuilder.Append(@"</style>");
            #endregion

            this.AboveAbilityDescription.SetText(_DescriptionBuilder.ToString());
        }

        /// <summary>
        /// Breaks apart similar lists to gather them all together 
        /// e.g. saves, skills.
        /// If the list does not have any values, the line will not show.
        /// </summary>
        /// <param name="_DescriptionBuilder"></param>
        /// <param name="_Title"></param>
        /// <param name="_MonsterAbilitiesAndSkills"></param>
        /// <param name="_IsAbility"></param>
        public static void BreakdownStats(StringBuilder _DescriptionBuilder, string _Title, List<DS_MonstersJSON.DS_MonsterAbilitiesAndSkills> _MonsterAbilitiesAndSkills, bool _IsAbility)
        {
            // An empty list writes nothing, not even the heading, so sections without entries
            // disappear. _IsAbility chooses whether each Abbr is resolved through the ability
            // lookup or the skill lookup.
            if (_MonsterAbilitiesAndSkills.Count > 0)
            {
                _DescriptionBuilder.Append(@"<size=14><b><u>");
                _DescriptionBuilder.Append(_Title);
                _DescriptionBuilder.AppendLine(@"</u></b></size>");

                for (int i = 0; i < _MonsterAbilitiesAndSkills.Count; i++)
                {
                    // Entries are separated by commas, and after every third entry a <br> follows
                    // the comma. For example, five entries A to E give "A, B, C, <br>D, E".
                    if (i > 0)
                        _DescriptionBuilder.Append(@", ");

                    if (i > 0 && i % 3 == 0)
                        _DescriptionBuilder.Append(@"<br>");

                    // A zero Value prints the name alone. Any other value adds the result of
                    // GetIntWithPlusMinusPrefix in brackets after the name.
                    if (_MonsterAbilitiesAndSkills[i].Value != 0)
                        _DescriptionBuilder.AppendFormat("{0} ({1})", _IsAbility ? CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAbility(_MonsterAbilitiesAndSkills[i].Abbr).Name : CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupSkill(_MonsterAbilitiesAndSkills[i].Abbr).Name, CS_CoreRulesModule.GetIntWithPlusMinusPrefix(_MonsterAbilitiesAndSkills[i].Value), CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[28]);
                    else
                        _DescriptionBuilder.Append(_IsAbility ? CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAbility(_MonsterAbilitiesAndSkills[i].Abbr).Name : CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupSkill(_MonsterAbilitiesAndSkills[i].Abbr).Name);
                }
                // Two line endings close the section so the next heading stands apart.
                _DescriptionBuilder.AppendLine();
                _DescriptionBuilder.AppendLine();
            }
        }

        /// <summary>
        /// Breaks apart similar lists to gather them all together 
        /// e.g. immunities, resistances.
        /// If the list does not have any values, the line will not show.
        /// </summary>
        /// <param name="_DescriptionBuilder">The builder object that is used to pass the resulting string to</param>
        /// <param name="_Title">The title of the data gathered</param>
        /// <param name="_MonsterLinks"></param>
        /// <param name="_MonsterLinkSubType">Determines some word adjustment on the string</param>
        public static void BreakdownStats(StringBuilder _DescriptionBuilder, string _Title, List<DS_MonstersJSON.DS_MonsterLinks> _MonsterLinks, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType _MonsterLinkSubType)
        {
            // An empty list writes nothing. The display name of each entry depends on the sub type
            // chosen in the switch below.
            if (_MonsterLinks.Count > 0)
            {
                _DescriptionBuilder.Append(@"<size=14><b><u>");
                _DescriptionBuilder.Append(_Title);
                _DescriptionBuilder.AppendLine(@"</u></b></size>");

                for (int i = 0; i < _MonsterLinks.Count; i++)
                {
                    string _Name, _Description;

                    //Collate links to reference data
                    switch (_MonsterLinkSubType)
                    {
                        // For damage types, an empty Link shows the typed Name; otherwise the name
                        // comes from the damage-type lookup.
                        case CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Immunity:
                        case CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Resistance:
                        case CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Vulnerabilities:
                            _Name = string.IsNullOrEmpty(_MonsterLinks[i].Link) ? _MonsterLinks[i].Name : CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupDamageType(_MonsterLinks[i].Link).Name;

                            _Description = @"";
                            break;
                        // Condition immunities resolve Link through the conditions data instead of
                        // the rules reference.
                        case CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.CondImmunity:
                            _Name = string.IsNullOrEmpty(_MonsterLinks[i].Link) ? _MonsterLinks[i].Name : CS_GlobalData.GlobalDataInstance.ConditionsData.LookupCondition(_MonsterLinks[i].Link).Name;

                            _Description = @"";
                            break;
                        // A linked spell is shown as <lu>spell|name</lu> markup using the
                        // looked-up spell's name. An unlinked spell shows its plain Name.
                        case CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Spell:
                            if (string.IsNullOrEmpty(_MonsterLinks[i].Link))
                            {
                                _Name = _MonsterLinks[i].Name;
                                _Description = @"";
                            }
                            else
                            {
                                DS_SpellsJSON.DS_SpellData _SpellData = CS_GlobalData.GlobalDataInstance.SpellListData.GetSpell(_MonsterLinks[i].Link);

                                _Name = @"<lu>spell|" + _SpellData.Name + @"</lu>";

                                _Description = @"";
                            }
                            break;
                        case CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Action:
                            if (string.IsNullOrEmpty(_MonsterLinks[i].Link))
                            {
                                _Name = _MonsterLinks[i].Name;
                                _Description = @"";
                            }
                            else
                            {
                                // Linked actions are resolved through the equipment list and
                                // wrapped in <lu>equip|name</lu> markup.
                                DS_EquipmentJSON.DS_EquipmentItemData _ActionData = CS_GlobalData.GlobalDataInstance.EquipmentListData.GetEquipmentItem(_MonsterLinks[i].Link);

                                _Name = @"<lu>equip|" + _ActionData.Name + @"</lu>";

                                _Description = @"";
                            }
                            break;
                        // Senses and Language have no case of their own and fall through to here.
                        // Name wins and Link is the fallback, which is the opposite priority to
                        // the damage and condition cases.
                        case CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Trait:
                        case CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Reaction:
                        case CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.LegendaryAction:
                        case CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.LairAction:
                        default:
                            _Name = string.IsNullOrEmpty(_MonsterLinks[i].Name) ? _MonsterLinks[i].Link : _MonsterLinks[i].Name;

                            _Description = @"";
                            break;
                    }

                    // A non-zero Value is printed with the label at MainCommonAttributes[28]. For
                    // example, a Value of 60 prints "name (60 label)". A zero Value prints the
                    // name on its own line.
                    if (_MonsterLinks[i].Value != 0)
                        _DescriptionBuilder.AppendFormat("{0} ({1} {2})<br>", _Name, _MonsterLinks[i].Value, CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[28]);
                    else
                        _DescriptionBuilder.AppendLine(_Name);

                    // Desc, when present, follows in italics with a blank line after it.
                    if (!string.IsNullOrEmpty(_MonsterLinks[i].Desc))
                        _DescriptionBuilder.AppendFormat("<i>{0}</i><br><br>", _MonsterLinks[i].Desc);
                    
                    if (!string.IsNullOrEmpty(_Description))
                        _DescriptionBuilder.AppendFormat("<i>{0}</i><br><br>", _Description);
                }
                // One trailing line ending separates this section from the next.
                _DescriptionBuilder.AppendLine();
            }
        }

        /// <summary>
        /// Places the text below the monster ability stat block
        /// </summary>
        /// <param name="_OverrideName">If the name is different to the monsterdata, explain the monster transition</param>
        private void DoBelowAbilityDescription(string _OverrideName)
        {
            // Builds the lower text in a fixed order: the original-monster note, notes, armour,
            // every stat section, then the action-script banner, all inside the same centred
            // Description style as the upper text.
            if (BelowAbilityDescription != null)
            {
                StringBuilder _DescriptionBuilder = new StringBuilder();

                #region Styling
                _DescriptionBuilder.Append(@"<style=Description>");
                _DescriptionBuilder.Append(@"<align=center>");

                #region Scale Text For Encounter Usage
                _DescriptionBuilder.Append(this.InEncounter ? @"<size=14>" : null);
                #endregion
                #endregion

                #region For A Wild Shape/Polymorph, list the monster tackled
                // Shown only when an override name is given and differs from the record's name
                // ignoring case. An override "Wolf" on a record named "Brown Bear" shows it;
                // "brown bear" on the same record does not.
                if (!string.IsNullOrEmpty(_OverrideName) && !_OverrideName.Equals(this.MainData.Name, StringComparison.OrdinalIgnoreCase))
                {
                    _DescriptionBuilder.AppendLine(@"<size=14><b><u>ORIGINAL MONSTER</u></b></size>");
                    _DescriptionBuilder.AppendLine(MainData.Name);
                    _DescriptionBuilder.AppendLine();
                }
                // Notes and Armour appear only when their text is non-empty.
                if (this.MainData.Notes != null && this.MainData.Notes.Length > 0)
                {
                    _DescriptionBuilder.AppendLine(@"<size=14><b><u>NOTES</u></b></size>");
                    _DescriptionBuilder.AppendLine(this.MainData.Notes);
                    _DescriptionBuilder.AppendLine();
                }
                if (this.MainData.Armour != null && this.MainData.Armour.Length > 0)
                {
                    _DescriptionBuilder.AppendLine(@"<size=14><b><u>ARMOUR</u></b></size>");
                    _DescriptionBuilder.AppendLine(this.MainData.Armour);
                    _DescriptionBuilder.AppendLine();
                }
                #endregion

                #region Monster Stat Breakdowns (For ease of reading each breakdown is below the below)
                // The section order here is the display order. BreakdownStats reads Count on every
                // list passed in, so none of these lists may be null.
                BreakdownStats(_DescriptionBuilder, "SAVES", this.MainData.SaveData, true);
                BreakdownStats(_DescriptionBuilder, "SKILLS", this.MainData.SkillData, false);
                BreakdownStats(_DescriptionBuilder, "IMMUNITIES", this.MainData.ImmuneData, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Immunity);
                BreakdownStats(_DescriptionBuilder, "RESISTANCES", this.MainData.ResistData, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Resistance);
                BreakdownStats(_DescriptionBuilder, "VULNERABILITIES", this.MainData.VulnerableData, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Vulnerabilities);
                BreakdownStats(_DescriptionBuilder, "COND. IMMUNITIES", this.MainData.CondImmData, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.CondImmunity);
                BreakdownStats(_DescriptionBuilder, "SENSES", this.MainData.SenseData, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Senses);
                BreakdownStats(_DescriptionBuilder, "LANGUAGES", this.MainData.LanguageData, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Language);

                BreakdownStats(_DescriptionBuilder, "TRAITS", this.MainData.TraitData, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Trait);
                BreakdownStats(_DescriptionBuilder, "REACTIONS", this.MainData.ReactData, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Reaction);
                BreakdownStats(_DescriptionBuilder, "ACTIONS", this.MainData.ActionData, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Action);
                BreakdownStats(_DescriptionBuilder, "SPELLS", this.MainData.SpellData, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Spell);
                BreakdownStats(_DescriptionBuilder, "LEGENDARY ACTIONS", this.MainData.LegendaryData, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.LegendaryAction);
                BreakdownStats(_DescriptionBuilder, "LAIR ACTIONS", this.MainData.LairData, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.LairAction);
                #endregion

                // The banner is appended after all sections and only when an action script is set.
                if (!string.IsNullOrEmpty(this.MainData.ActionScript))
                    _DescriptionBuilder.Append(@"<align=center><color=green>HAS ACTION SCRIPT ASSIGNED</color></align>");
                
                #region End Styling Section
                _DescriptionBuilder.Append("</align>");
                _DescriptionBuilder.Append(@"</style>");
                #endregion

                this.BelowAbilityDescription.SetText(_DescriptionBuilder.ToString());
            }
            else
                this.BelowAbilityDescription.gameObject.SetActive(false);
        }

        /// <summary>
        /// Clears the panel back to the default state
        /// </summary>
        public void ClearPanel()
        {
            // Resets the labels and texts and disables Duplicate, Delete and Edit until
            // PopulatePanel re-enables them. MainData and the visibility of EditorControls and
            // AddButton are left unchanged.
            this.Title.text = "Nothing Selected";
            this.Source.text = "";

            this.AboveAbilityDescription.ClearText();

            // Each ability panel clears itself here, unlike the hidden-details branch of
            // PopulatePanel, which only hides AbilityPanel.
            foreach (CS_AbilityPanel _AbilityPanel in AbilityStats)
                _AbilityPanel.Clear();

            this.BelowAbilityDescription.ClearText();

            this.DuplicateButton.interactable = false;
            this.DeleteButton.interactable = false;
            this.EditButton.interactable = false;
        }
        #endregion

        #region Private Functions
        #region Main Functions

        #region For Edit Button
        /// <summary>
        /// Adds the data and then selects the new option
        /// </summary>
        private void AddData()
        {
            // Clears the compendium search text, then opens a blank editor (SetData(null)) under
            // the dialog controller. The close callback destroys the editor. On success it
            // refreshes the search with the returned ID so the new monster is selected.
            this.MainEditorWindow.CompendiumEditorController.SearchInput.text = "";
            this.DataEditor = Instantiate(this.DataEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_MonsterEditor>();
            this.DataEditor.SetData(null);
            this.DataEditor.PopulatePanel("New Monster", CS_GlobalCollections.ENUM_EditMode.Add, delegate (bool _Success, string _ID)
            {
                if (DataEditor != null)
                    Destroy(DataEditor.gameObject);

                if (_Success)
                    MainEditorWindow.RefreshSearch(_ID);
            });
        }

        /// <summary>
        /// Opens the clickable Duplicate dialog box
        /// </summary>
        private void DuplicateData()
        {
            // Same flow as AddData, but the editor is seeded with the current MainData in
            // Duplicate mode, and the search text is kept.
            this.DataEditor = Instantiate(this.DataEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_MonsterEditor>();
            this.DataEditor.SetData(this.MainData);
            this.DataEditor.PopulatePanel("Duplicate Monster", CS_GlobalCollections.ENUM_EditMode.Duplicate, delegate (bool _Success, string _ID)
            {
                if (DataEditor != null)
                    Destroy(DataEditor.gameObject);

                if (_Success)
                    MainEditorWindow.RefreshSearch(_ID);
            });
        }

        /// <summary>
        /// Opens the clickable Edit dialog box
        /// </summary>
        private void EditData()
        {
            // Opens the editor on the current MainData in Edit mode. The close callback destroys
            // it and, on success, refreshes the search with the returned ID.
            this.DataEditor = Instantiate(this.DataEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_MonsterEditor>();
            this.DataEditor.SetData(this.MainData);
            this.DataEditor.PopulatePanel("Change Monster", CS_GlobalCollections.ENUM_EditMode.Edit, delegate (bool _Success, string _ID)
            {
                if (DataEditor != null)
                    Destroy(DataEditor.gameObject);

                if (_Success)
                    MainEditorWindow.RefreshSearch(_ID);
            });
        }

        /// <summary>
        /// Removes data
        /// </summary>
        private void DeleteData()
        {
            #region Search Monster Entry To Remove
            // Scans the global monster list from the end and removes only the last entry whose
            // name matches MainData's, ignoring case, then stops. With two entries named alike,
            // only the later one goes. If nothing matches, nothing is saved or refreshed.
            for (int i = CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData.Count - 1; i >= 0; i--)
            {
                if (CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData[i].Name.Equals(MainData.Name, StringComparison.OrdinalIgnoreCase))
                {
                    CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData.RemoveAt(i);
                    // Saves and then reloads, so the search refresh below runs on the reloaded
                    // list.
                    CS_GlobalData.GlobalDataInstance.MonsterListData.SaveJSON();
                    CS_GlobalData.GlobalDataInstance.MonsterListData.LoadJSON();

                    MainEditorWindow.RefreshSearch(null);
                    break;
                }
            }
            #endregion
        }
        #endregion

        /// <summary>
        /// Loads data based on the index from the GlobalData and applies it to the panel
        /// </summary>
        /// <param name="_AbilityIndex"></param>
        private void LoadAbilityStats(DS_MonstersJSON.DS_MonsterData _MonsterData, CS_AbilityPanel _AbilityPanel, int _AbilityIndex)
        {
            // The name and help text come from the rules' AbilityStatData at the same index, so
            // the monster's AbilityData must list abilities in the rules' order. The save display
            // receives the score, 0 and the proficiency flag just copied onto the panel.
            if (_AbilityIndex < _MonsterData.AbilityData.Count)
            {
                _AbilityPanel.AbilityText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData[_AbilityIndex].Name;

                _AbilityPanel.AbilityHelp = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData[_AbilityIndex].Description;

                _AbilityPanel.AbilityValue.text = _MonsterData.AbilityData[_AbilityIndex].Value.ToString();
                _AbilityPanel.AbilityModifier.text = string.Format("<size=8>Mod</size>\n{0}", CS_CoreRulesModule.GetAbilityModifierDisplay(_MonsterData.AbilityData[_AbilityIndex].Value));
                _AbilityPanel.IsProficient = _MonsterData.AbilityData[_AbilityIndex].IsProficient;
                _AbilityPanel.AbilityIndex = _AbilityIndex;
                _AbilityPanel.AbilitySave.text = string.Format("<size=8>Save</size>\n{0}", CS_CoreRulesModule.GetAbilitySaveDisplay(_MonsterData.AbilityData[_AbilityIndex].Value, 0, _AbilityPanel.IsProficient));
            }
        }
        #endregion

        #endregion
    }
}
