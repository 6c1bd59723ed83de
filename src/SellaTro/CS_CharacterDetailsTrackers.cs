/*
 * Keeps a grid of panels for the active character's custom trackers, keyed by abbreviation without
 * regard to case. PopulateAndResize builds a panel for each tracker entry that has none yet. The
 * Add button walks the user through abbreviation, name and description dialogs before
 * PerformAddNewCustomTracker creates both the panel and the data entry, and RemoveTracker deletes
 * both after a confirmation. Value edits change only panel text; SaveToDataTable copies each
 * panel's value and proficiency toggle into the matching entry. TrackerPanelList and
 * CustomTrackerData must therefore hold the same abbreviations, because saving looks up every data
 * entry's abbreviation in the dictionary.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

using static SellaTro.CS_DialogModule;
using static SellaTro.CS_DebugModule;
using static SellaTro.CS_GlobalData;

namespace SellaTro
{
    public class CS_CharacterDetailsTrackers : BC_CharacterCreatorDetail
    {
        [Header("Child Class")]
        [SerializeField] private GridLayoutGroup TrackerGridLayout = null;
        [SerializeField] private GameObject TrackerPrefab = null;
        [SerializeField] private Button AddNewTracker = null;

        /// <summary>
        /// Created on the first PopulateAndResize call. PerformAddNewCustomTracker and
        /// RemoveTracker use it directly, so PopulateAndResize has to have run before either of
        /// them.
        /// </summary>
        private Dictionary<string, CS_CharacterDetailsAbilitiyPanel> TrackerPanelList;

        internal override void SetUpControllers()
        {
            AddNewTracker.onClick.AddListener(delegate
            {
                AddNewCustomTracker();
            });
        }


        internal override void AlwaysOnOpen()
        {
            
        }

        internal override void PopulateAndResize()
        {
            // The OrdinalIgnoreCase comparer matches the duplicate check in AddNewCustomTracker,
            // so "LCK" and "lck" count as the same key.
            if (TrackerPanelList == null) TrackerPanelList = new Dictionary<string, CS_CharacterDetailsAbilitiyPanel>(System.StringComparer.OrdinalIgnoreCase);
            for (int _CustomTrackerIndex = 0; _CustomTrackerIndex < GlobalDataInstance.ActiveCharacterNPCSingle.CustomTrackerData.Count; _CustomTrackerIndex++)
            {
                // Entries that already have a panel are skipped, so calling this again only adds
                // panels for trackers added to the data since the last call.
                if (!TrackerPanelList.ContainsKey(GlobalDataInstance.ActiveCharacterNPCSingle.CustomTrackerData[_CustomTrackerIndex].Abbr))
                {
                    CS_CharacterDetailsAbilitiyPanel _CurrentTrackerPanel = Instantiate(TrackerPrefab, TrackerGridLayout.transform).GetComponent<CS_CharacterDetailsAbilitiyPanel>();

                    // For a tracker named "Luck" with abbreviation "LCK" this yields
                    // "Luck<br>(LCK)", which TextMeshPro shows on two lines.
                    string _TrackerPrompt = string.Format("{0}<br>({1})", GlobalDataInstance.ActiveCharacterNPCSingle.CustomTrackerData[_CustomTrackerIndex].Name, GlobalDataInstance.ActiveCharacterNPCSingle.CustomTrackerData[_CustomTrackerIndex].Abbr);

                    _CurrentTrackerPanel.Abbr = GlobalDataInstance.ActiveCharacterNPCSingle.CustomTrackerData[_CustomTrackerIndex].Abbr;
                    _CurrentTrackerPanel.AbilityText.text = _TrackerPrompt;
                    _CurrentTrackerPanel.AbilityScore.text = GlobalDataInstance.ActiveCharacterNPCSingle.CustomTrackerData[_CustomTrackerIndex].Value.ToString();
                    _CurrentTrackerPanel.ProficientToggle.isOn = GlobalDataInstance.ActiveCharacterNPCSingle.CustomTrackerData[_CustomTrackerIndex].IsProficient;
                    _CurrentTrackerPanel.AllowDeletion = true;

                    // Set Trackers
                    _CurrentTrackerPanel.ChangeAbilityStatButton.onClick.AddListener(delegate
                    {
                        ModalPanelDetails<UnityEngine.Events.UnityAction<int>> _ModalPanelDetails = new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>("", $"What do you want to change the {_TrackerPrompt} to?");
                        _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Cancel", delegate { });
                        _ModalPanelDetails.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Change Tracker", delegate (int x)
                        {
                            _CurrentTrackerPanel.AbilityScore.text = x.ToString();
                        });

                        // The dialog starts from the number currently shown, parsed with
                        // GetIntValue, and allows 0 to int.MaxValue. The chosen value goes only
                        // into the panel text and reaches the data in SaveToDataTable.
                        DialogController.GetQuickInt(_ModalPanelDetails, _MinCap: 0, _MaxCap: int.MaxValue, _StartingValue: _CurrentTrackerPanel.AbilityScore.text.GetIntValue());
                    });

                    // Set Remove Tracker
                    _CurrentTrackerPanel.DeleteButton.onClick.AddListener(delegate
                    {
                        // The panel's Remove receives a callback taking abbreviation and name,
                        // which forwards both to RemoveTracker so the user confirms before
                        // anything is deleted.
                        _CurrentTrackerPanel.Remove(delegate (string _Abbr, string _Name)
                        {
                            RemoveTracker(_Name, _Abbr);
                        });
                    });

                    // Add To List
                    TrackerPanelList.Add(GlobalDataInstance.ActiveCharacterNPCSingle.CustomTrackerData[_CustomTrackerIndex].Abbr, _CurrentTrackerPanel);
                }
            }


            // Up to three trackers keep a fixed 330. Beyond that, the height is 50 plus one
            // cell-plus-spacing for each row of three. For example, seven trackers with a cell
            // height of 100 and spacing of 10 give 50 + ceil(7 / 3) × 110 = 50 + 3 × 110 = 380.
            PageHeight = GlobalDataInstance.ActiveCharacterNPCSingle.CustomTrackerData.Count <= 3 ? 330f : 50 + Mathf.Ceil(GlobalDataInstance.ActiveCharacterNPCSingle.CustomTrackerData.Count / 3f) * (TrackerGridLayout.cellSize.y + TrackerGridLayout.spacing.y);
        }

        internal override bool ValidateDataTable()
        {
            return true;
        }

        internal override void SaveToDataTable()
        {
            // With Populated false the tracker data is left untouched.
            if (!Populated) return;

            foreach (Data.DS_CharacterSingleJSON.DS_CustomTrackers _TrackerData in GlobalDataInstance.ActiveCharacterNPCSingle.CustomTrackerData)
            {
                // The indexer throws if a tracker entry has no panel under its abbreviation. Every
                // data entry must therefore have been added through PopulateAndResize or
                // PerformAddNewCustomTracker.
                _TrackerData.Value = TrackerPanelList[_TrackerData.Abbr].AbilityScore.text.GetIntValue();
                _TrackerData.IsProficient = TrackerPanelList[_TrackerData.Abbr].ProficientToggle.isOn;
            }
        }

        /// <summary>
        /// Each dialog opens from the previous dialog's Add callback, so abbreviation, name and
        /// description are collected in that order. Cancel at any step ends the chain with nothing
        /// changed.
        /// </summary>
        private void AddNewCustomTracker()
        {
            ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("Enter New Tracker Abbreviation", "New Customer Tracker Abbreviation...");
            _ModalPanelDetails.Button1Details = new EventButtonDetails("Cancel", delegate { });
            _ModalPanelDetails.Button2Details = new EventButtonDetails("Add", delegate { }, delegate (string _InputAbbr)
            {
                for (int _TrackerIndex = 0; _TrackerIndex < GlobalDataInstance.ActiveCharacterNPCSingle.CustomTrackerData.Count; _TrackerIndex++)
                {
                    // The case-insensitive comparison matches the dictionary's comparer. On a
                    // match the user is told, and the callback returns before the name dialog
                    // opens, so a duplicate key never reaches TrackerPanelList.Add.
                    if (GlobalDataInstance.ActiveCharacterNPCSingle.CustomTrackerData[_TrackerIndex].Abbr.Equals(_InputAbbr, System.StringComparison.OrdinalIgnoreCase))
                    {
                        DialogController.DisplayInformationBox("There is already a custom tracker with this abbreivation.", 0f);
                        return;
                    }
                }

                ModalPanelDetails _AbbreivationModalPanelDetails = new ModalPanelDetails("Enter New Tracker Name", "New Customer Tracker Name...");
                _AbbreivationModalPanelDetails.Button1Details = new EventButtonDetails("Cancel", delegate { });
                _AbbreivationModalPanelDetails.Button2Details = new EventButtonDetails("Add", delegate { }, delegate (string _InputName)
                {
                    ModalPanelDetails _NameModalPanelDetails = new ModalPanelDetails("Enter New Tracker Description", "New Customer Tracker Description...");
                    _NameModalPanelDetails.Button1Details = new EventButtonDetails("Cancel", delegate { });
                    _NameModalPanelDetails.Button2Details = new EventButtonDetails("Add", delegate { }, delegate (string _InputDescription)
                    {
                        PerformAddNewCustomTracker(_InputAbbr, _InputName, _InputDescription);
                    });

                    // The description dialog allows multi-line text with newlines. The name dialog
                    // is single-line, and the abbreviation dialog below takes only alphanumeric
                    // single-line input.
                    DialogController.GetInput(_NameModalPanelDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
                });

                DialogController.GetInput(_AbbreivationModalPanelDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.SingleLine);
            });

            DialogController.GetInput(_ModalPanelDetails, true, TMP_InputField.ContentType.Alphanumeric, TMP_InputField.LineType.SingleLine);
        }

        /// <summary>
        /// Builds the same panel and listeners that PopulateAndResize builds for a loaded tracker,
        /// but starts at value 0 with proficiency off. It also appends the new tracker entry to the
        /// character data, then recalculates PageHeight with the same formula.
        /// </summary>
        private void PerformAddNewCustomTracker(string _Abbr, string _Name, string _Description)
        {
            CS_CharacterDetailsAbilitiyPanel _CurrentTrackerPanel = Instantiate(TrackerPrefab, TrackerGridLayout.transform).GetComponent<CS_CharacterDetailsAbilitiyPanel>();

            string _TrackerPrompt = string.Format("{0}<br>({1})", _Name, _Abbr);

            _CurrentTrackerPanel.Abbr = _Abbr;
            _CurrentTrackerPanel.AbilityText.text = _TrackerPrompt;
            _CurrentTrackerPanel.AbilityScore.text = "0";
            _CurrentTrackerPanel.ProficientToggle.isOn = false;
            _CurrentTrackerPanel.AllowDeletion = true;

            // Set Trackers
            _CurrentTrackerPanel.ChangeAbilityStatButton.onClick.AddListener(delegate
            {
                ModalPanelDetails<UnityEngine.Events.UnityAction<int>> _ModalPanelDetails = new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>("", $"What do you want to change the {_TrackerPrompt} to?");
                _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Cancel", delegate { });
                _ModalPanelDetails.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Change Tracker", delegate (int x)
                {
                    _CurrentTrackerPanel.AbilityScore.text = x.ToString();
                });

                DialogController.GetQuickInt(_ModalPanelDetails, _MinCap: 0, _MaxCap: int.MaxValue, _StartingValue: _CurrentTrackerPanel.AbilityScore.text.GetIntValue());
            });

            // Set Remove Tracker
            _CurrentTrackerPanel.DeleteButton.onClick.AddListener(delegate
            {
                // This delete button goes straight to RemoveTracker's confirmation, using the name
                // and abbreviation captured in this method.
                RemoveTracker(_Name, _Abbr);
            });

            //  Add To List
            TrackerPanelList.Add(_Abbr, _CurrentTrackerPanel);
            // Only Abbr, Name and Description are set here; Value and IsProficient come from the
            // panel when SaveToDataTable runs.
            GlobalDataInstance.ActiveCharacterNPCSingle.CustomTrackerData.Add(new Data.DS_CharacterSingleJSON.DS_CustomTrackers { Abbr = _Abbr, Name = _Name, Description = _Description });
            PageHeight = GlobalDataInstance.ActiveCharacterNPCSingle.CustomTrackerData.Count <= 3 ? 330f : 50 + Mathf.Ceil(GlobalDataInstance.ActiveCharacterNPCSingle.CustomTrackerData.Count / 3f) * (TrackerGridLayout.cellSize.y + TrackerGridLayout.spacing.y);
        }

        /// <summary>
        /// On confirmation, removes the tracker in three places: the data entry, the panel object
        /// in the grid and the dictionary key. Each search runs from the end and stops at its first
        /// match, so at most one entry and one panel per abbreviation are removed.
        /// </summary>
        private void RemoveTracker(string _Name, string _Abbr)
        {
            ModalPanelDetails _RemoveModalPanelDetails = new ModalPanelDetails("", $"Are you sure you want to remove the \"{_Name}\" tracker?");
            _RemoveModalPanelDetails.Button1Details = new EventButtonDetails("Cancel", delegate
            {

            });
            _RemoveModalPanelDetails.Button2Details = new EventButtonDetails("Remove Tracker", delegate
            {
                for (int _CustomTrackerIndex = GlobalDataInstance.ActiveCharacterNPCSingle.CustomTrackerData.Count - 1; _CustomTrackerIndex >= 0; _CustomTrackerIndex--)
                {
                    if (GlobalDataInstance.ActiveCharacterNPCSingle.CustomTrackerData[_CustomTrackerIndex].Abbr == _Abbr)
                    {
                        Debug(GlobalDataInstance.ActiveCharacterNPCSingle.CustomTrackerData[_CustomTrackerIndex].Abbr, false, false);
                        GlobalDataInstance.ActiveCharacterNPCSingle.CustomTrackerData.RemoveAt(_CustomTrackerIndex);
                        break;
                    }
                }

                // Unity's GetComponentsInChildren without arguments returns components on active
                // objects only, searching from the grid object downward.
                CS_CharacterDetailsAbilitiyPanel[] _TrackerList = TrackerGridLayout.gameObject.GetComponentsInChildren<CS_CharacterDetailsAbilitiyPanel>();
                for (int _TrackerIndex = _TrackerList.Length - 1; _TrackerIndex >= 0; _TrackerIndex--)
                {
                    Debug(_TrackerList[_TrackerIndex].Abbr, false, false);
                    if (_TrackerList[_TrackerIndex].Abbr == _Abbr)
                    {
                        Debug(_TrackerList[_TrackerIndex].Abbr, false, false);
                        // Unity destroys the object at the end of the frame, so other lookups can
                        // still find it during the rest of this frame.
                        Destroy(_TrackerList[_TrackerIndex].gameObject);
                        break;
                    }
                }

                // Dictionary.Remove returns false rather than throwing when the key is missing.
                TrackerPanelList.Remove(_Abbr);
            });

            DialogController.AskQuestionScroller(_RemoveModalPanelDetails, true);
        }
    }

}
