/*
 * Shows an encounter element linked to the encounter record in the global campaign encounters data
 * whose ElementID matches this element's ElementID. The labels follow the record: a generated
 * record shows REJOIN, a "(STARTED)" title and a reset button. Otherwise the element shows START
 * and no reset button. Starting either asks whether to rejoin or re-roll initiatives, or goes
 * straight to the encounter engine dialog, which is passed this element; closing that dialog
 * refreshes the labels. Resetting, after confirmation, waits for the encounter module to reset the
 * record, then deletes linked sibling elements and refreshes the labels.
 */
using SellaTro.Data;
using SellaTro.Logic;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static SellaTro.Data.DS_CampaignEncountersJSON;

namespace SellaTro {
    public class CS_EncounterElement : BC_CampaignPlayerElement {
        [Header("Loot List Specific")]
        [SerializeField] private Button StartEncounterButton = default;
        [SerializeField] private TextMeshProUGUI StartEncounterText = default;

        [SerializeField] private Button ResetEncounterButton = default;

        [SerializeField] private TextMeshProUGUI TitleText = default;
        [SerializeField] private RectTransform TitleRT = default;
        [SerializeField] private RectTransform DescriptionRT = default;

        /// <summary>
        /// Record matched to this element, looked up again on every display and every start. It is
        /// null when no record matches.
        /// </summary>
        private DS_CampaignEncounterData TempEncounterData = null;

        // Used to set the proper size of the entry
        internal override void SizeElement() {
            // The description is placed directly under the title. The element height is title +
            // description + 95, with a minimum of 115, so a title of 30 and a description of 40
            // give 165.
            TitleRT.sizeDelta = new Vector2(0, TitleText.preferredHeight);
            DescriptionRT.anchoredPosition = new Vector2(DescriptionRT.anchoredPosition.x, TitleRT.sizeDelta.y * -1);
            DescriptionRT.sizeDelta = new Vector2(0, Description.preferredHeight);

            ElementRectTransform.sizeDelta = new Vector2(0, Mathf.Max(TitleText.preferredHeight + Description.preferredHeight + 70 + 25, 115));
        }

        internal override void SetUpElementDisplay() {
            if(IsBeingUpdated) {
                StartEncounterButton.onClick.RemoveAllListeners();
                ResetEncounterButton.onClick.RemoveAllListeners();
            }

            
            // The reference is cleared before searching so an earlier match can't linger. The
            // first record with a matching ID wins.
            TempEncounterData = null;
            foreach(DS_CampaignEncounterData _Data in CS_GlobalData.GlobalDataInstance.CampaignEncountersData.CampaignEncountersJSON.CampaignEncounterData) {
                if(_Data.ElementID == ElementData.ElementID) {
                    TempEncounterData = _Data;
                    break;
                }
            }

            StartEncounterButton.onClick.AddListener(delegate {
                if(!CanElementBeActivated()) { return; }
                
                StartEncounterEngine(false);
            });

            ResetEncounterButton.onClick.AddListener(delegate {
                if(!CanElementBeActivated()) { return; }

                ResetEncounter();
            });

            SetEncounterStatus();
        }

        private void SetEncounterStatus() {
            Description.SetText(ElementData.Text);
            // The labels and the reset button depend only on IsGenerated. A missing record is
            // treated as not started.
            if(TempEncounterData != null && TempEncounterData.IsGenerated) {
                StartEncounterText.text = "REJOIN";
                TitleText.text = ElementData.Title + " (STARTED)";
                ResetEncounterButton.gameObject.SetActive(true);
            } else {
                StartEncounterText.text = "START";
                TitleText.text = ElementData.Title;
                ResetEncounterButton.gameObject.SetActive(false);
            }
        }


        #region Temp Encounter Stuff
        private void ResetEncounter() {
            // Without a record there is nothing to reset. SetEncounterStatus also hides the reset
            // button in that case.
            if(TempEncounterData == null) {
                return;
            }
            
            // The " (STARTED)" suffix added by SetEncounterStatus is removed so the question shows
            // the plain title.
            ModalPanelDetails _ModalObj = new ModalPanelDetails("Reset Encounter Element?", "Are you absolutely sure you want to reset the encounter element:<br><style=GMGold>\"" + TitleText.text.Replace(" (STARTED)", "") + "\"</style>?");
            _ModalObj.Button1Details = new EventButtonDetails("Reset", delegate {
                // A manual reset passes true for _RemoveTemporary. The re-roll-all path passes
                // false.
                StartCoroutine(PerformResetEncounter(true, null));
            });
            _ModalObj.Button3Details = new EventButtonDetails("Cancel", delegate {
                //Do nothing
            });

            CS_DialogModule.DialogController.AskQuestion(_ModalObj, true);
        }

        private IEnumerator PerformResetEncounter(bool _RemoveTemporary, UnityAction _Finished) {
            //All we have to do is reset the encounter data and delete any clues
            CS_EncounterModule EncounterModule = new CS_EncounterModule(TempEncounterData, true, delegate {

            });
            // The module's reset is waited for before any linked elements are deleted.
            yield return EncounterModule.ResetCurrentEncounter(_RemoveTemporary);

            //Remove any elements linked to this encounter
            BC_CampaignPlayerElement[] _LinkedElements = transform.parent.GetComponentsInChildren<BC_CampaignPlayerElement>();
            for(int i = _LinkedElements.Length - 1; i >= 0; i--) {
                if(_LinkedElements[i].ElementData.LinkID == ElementData.ElementID) {
                    _LinkedElements[i].Delete();
                }
            }

            //Reset the encounter button status
            SetEncounterStatus();

            // The callback runs after the labels refresh. Re-roll-all uses it to open the engine.
            _Finished?.Invoke();
        }

        /// <summary>
        /// _ReloadEncounter true skips the question and rejoins with the existing initiative rolls.
        /// </summary>
        public void StartEncounterEngine(bool _ReloadEncounter) {
            TempEncounterData = null;
            foreach(DS_CampaignEncounterData _Data in CS_GlobalData.GlobalDataInstance.CampaignEncountersData.CampaignEncountersJSON.CampaignEncounterData) {
                if(_Data.ElementID == ElementData.ElementID) {
                    TempEncounterData = _Data;
                    break;
                }
            }

            //See if we even have to ask if they want to reload
            if(TempEncounterData != null && TempEncounterData.IsGenerated && TempEncounterData.HasInitiativeRolls) {
                if(!_ReloadEncounter) {
                    ModalPanelDetails _ModalObj = new ModalPanelDetails("Rejoin or Re-Roll Initiatives?", "Do you want to open and re-roll the initiative rolls for the encounter or just rejoin with existing initiative rolls?<br><br><style=GMGold>Rejoin</style> = Keeps all initiatives as they were.<br><style=GMGold>Re-Roll Players</style> = Keeps monsters and NPCs Initiatives only<br><style=GMGold>Re-Roll All</style> = Resets all initiatives");
                    _ModalObj.Button1Details = new EventButtonDetails("Rejoin", delegate {
                        OpenEncounterEngine(false);
                    });
                    _ModalObj.Button2Details = new EventButtonDetails("Re-Roll Player Initiatives", delegate {
                        OpenEncounterEngine(true);
                    });
                    _ModalObj.Button3Details = new EventButtonDetails("Re-Roll All Initiatives", delegate {
                        // Re-roll-all first resets the record without the temporary removal, then
                        // opens with player initiatives recalculated.
                        StartCoroutine(PerformResetEncounter(false, delegate {
                            OpenEncounterEngine(true);
                        }));
                    });
                    _ModalObj.Button4Details = new EventButtonDetails("Cancel", delegate {
                        //Do nothing
                    });

                    CS_DialogModule.DialogController.AskQuestionScroller(_ModalObj, true);
                } else {
                    OpenEncounterEngine(false);
                }
            } else {
                OpenEncounterEngine(true);
            }
        }

        private void OpenEncounterEngine(bool _ReCalcPlayerInitiative) {
            // A missing record shows a message instead of the engine.
            if(TempEncounterData == null) {
                CS_DialogModule.DialogController.DisplayInformationBox("This encounter doesn't have anything attached to it.");
                return;
            }

            ModalPanelDetails _ModalObj = new ModalPanelDetails(ElementData.Title, ElementData.Text);
            _ModalObj.Button1Details = new EventButtonDetails("Close", delegate {
                // Closing refreshes the labels so they match the record after the engine was used.
                SetEncounterStatus();
            });
            CS_DialogGameModule.DialogController.OpenEncounterEngine(_ModalObj, ElementData.ElementID, TempEncounterData, _ReCalcPlayerInitiative, this);
        }
        #endregion Temp Encounter Stuff
    }
}
