/*
 * Drives the character sheet's main stat panel. A click on its button opens a modal with three
 * choices: change hit points, pick a class to change hit dice, and a third button. The third
 * button starts the death-save flow when the sheet mode is not Monster, CampaignPlayerMonster or
 * None and the active character is dead or unconscious; otherwise it opens the condition editor.
 * Condition saving updates the active character's condition stack entries, sends them to the
 * server when connected, saves, and redraws both condition grids. The death-save flow runs
 * RollChangeDeathSaveDialog, then GetDeathSaves, then AreYouStillAlive, which writes the same
 * life-state flags to both ActiveCharacterNPCSingle and ActiveCharacterNPCInList.
 */
using SellaTro.Data;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine;
using TNManager = TNet.TNManager;
using SellaTro.Utilities;

namespace SellaTro
{
    /// <summary>
    /// Serialized references are assigned in the Inspector; Start adds the click listener, so the
    /// button has no panel behaviour until Start has run.
    /// </summary>
    public class CS_MainStatPanel : MonoBehaviour
    {
        #region INITIALIZATION

        #region VARIABLE DEFINITION
        [Header("Main Panel Details")]
        [SerializeField] private Button MainStatPanelButton = null;
        /// <summary>
        /// Passed, together with this panel, to ChangeHPDialog and ChangeHitDiceDialog, which
        /// receive this text element as an argument.
        /// </summary>
        [SerializeField] internal TextMeshProUGUI HitPointsAndMax = null;
        /// <summary>
        /// DisplayDeathSaves shows or hides the parent GameObject of this text, not the text
        /// itself, so the parent is the visible counter container.
        /// </summary>
        [SerializeField] internal TextMeshProUGUI DeathCountText = null;
        [SerializeField] internal TextMeshProUGUI SuccessCountText = null;

        //CONDITIONS

        [Space]
        [Header("Conditions")]
        public CS_CharacterDetailsConditions ConditionManager = null;
        /// <summary>
        /// Grid containers filled by ConditionManager; SetConditionColumnDisplay sets their column
        /// count and cell size from how many items each side receives.
        /// </summary>
        [SerializeField] internal GridLayoutGroup ConditionLeftPanel = null;
        [SerializeField] internal GridLayoutGroup ConditionRightPanel = null;

        //LOOKUPS

        [Space]
        [Header("LookUps")]
        [SerializeField] internal CS_CharacterSheetPortrait CharacterSheetPortrait = null;

        #endregion

        #region MONO


        /// <summary>
        /// The listener is added once, but every click builds a fresh modal, so the button labels
        /// and the dead or unconscious test reflect the character's state at click time.
        /// </summary>
        private void Start()
        {
            MainStatPanelButton.onClick.AddListener(delegate
            {
                ModalPanelDetails CS_ModalDetails = new ModalPanelDetails("", "Change Health Stats?");
                // The label comes from the rules reference attribute list; the callback hands the
                // HP text and this panel to the HP change dialog.
                CS_ModalDetails.Button1Details = new EventButtonDetails(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[8], delegate { CS_DialogGameModule.DialogController.ChangeHPDialog(HitPointsAndMax, this, null); });
                CS_ModalDetails.Button2Details = new EventButtonDetails(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[15], delegate
                {
                    // Hit dice are chosen per class, so with zero classes an information box
                    // replaces the selection dialog and nothing else opens.
                    if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats.Count == 0)
                    {
                        CS_DialogModule.DialogController.DisplayInformationBox("No classes available", "Assign a class in the character creator.", 0);
                        return;
                    }
                    // Typed modal whose button callbacks receive the class that the user picked in
                    // the hit dice selection dialog.
                    ModalPanelDetails<UnityAction<DS_CharacterSingleJSON.DS_ClassesData>> CS_ModalHitDiceDetails = new ModalPanelDetails<UnityAction<DS_CharacterSingleJSON.DS_ClassesData>>(
                       CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[15] + " Selection",
                       CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[16]);
                    // Close receives the selected class but ignores it.
                    CS_ModalHitDiceDetails.Button1Details = new EventButtonDetails<UnityAction<DS_CharacterSingleJSON.DS_ClassesData>>("Close", delegate (DS_CharacterSingleJSON.DS_ClassesData x)
                    { });
                    CS_ModalHitDiceDetails.Button2Details = new EventButtonDetails<UnityAction<DS_CharacterSingleJSON.DS_ClassesData>>(
                        "Choose " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[15],
                        delegate (DS_CharacterSingleJSON.DS_ClassesData _SelectedHD)
                        {
                            // The chosen class is forwarded so the hit dice dialog works on that
                            // class's data.
                            CS_DialogGameModule.DialogController.ChangeHitDiceDialog(HitPointsAndMax, this, null, _SelectedHD);
                        });
                    CS_DialogGameModule.DialogController.HitDiceSelectionDialog(CS_ModalHitDiceDetails);
                });

                // Example: a Character-mode sheet whose active character has IsUnconscious set
                // gets the death-save button; the same character awake, or any Monster-mode sheet,
                // gets "Conditions" with no completion callback.
                if (CS_GlobalControllers.CharacterSheetMode != CS_GlobalCollections.ENUM_CharacterSheetMode.Monster
                    && CS_GlobalControllers.CharacterSheetMode != CS_GlobalCollections.ENUM_CharacterSheetMode.CampaignPlayerMonster
                    && CS_GlobalControllers.CharacterSheetMode != CS_GlobalCollections.ENUM_CharacterSheetMode.None
                    && (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsDead || CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsUnconscious))
                    CS_ModalDetails.Button3Details = new EventButtonDetails(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[19], delegate
                    {
                        RollChangeDeathSaveDialog();
                    });
                else CS_ModalDetails.Button3Details = new EventButtonDetails("Conditions", delegate { ChangeConditions(null); });
                // Shown only after all three buttons are assigned, because the button set depends
                // on the mode test above.
                CS_DialogModule.DialogController.AskQuestion(CS_ModalDetails, false);
            });
        }

        #endregion

        #region CONDITIONS


        /// <summary>
        /// Opens the condition multi-select dialog with the current conditions preselected.
        /// _Finished runs after Cancel, or at the very end of Save, and may be null.
        /// </summary>
        public void ChangeConditions(UnityAction _Finished)
        {
            //LOAD NPC CONDITIONS
            List<string> ConditionStrings = new List<string>();
            // Collects names from Condition-type stack entries; the first string slot holds the
            // name, matching the name used when entries are added and removed below.
            foreach (CS_StackingModule.DS_StackData NPCConditionData in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData)
                if (NPCConditionData.StackID == CS_StackingModule.ENUM_StackType.Condition)
                    ConditionStrings.Add(NPCConditionData.GetStringFromArray(0));

            // Header and body carry the same text.
            ModalPanelDetails<UnityAction<List<DS_ConditionsJSON.DS_ConditionData> >> CS_ModalDetails = new ModalPanelDetails<UnityAction<List<DS_ConditionsJSON.DS_ConditionData>>>(
                "Condition Compendium",
                "Condition Compendium");
            // Cancel discards the returned list and only signals completion.
            CS_ModalDetails.Button1Details = new EventButtonDetails<UnityAction<List<DS_ConditionsJSON.DS_ConditionData>>>(
                "Cancel",
                delegate (List<DS_ConditionsJSON.DS_ConditionData> _Conditions) { _Finished?.Invoke(); });
            // Save reconciles the stack in two passes: first it adds any selected condition not
            // already present, with StackExists preventing duplicates, then it removes every
            // Condition entry whose name is not selected. Example: stack has A and B, selection is
            // B and C; C is added, A is removed, and B keeps its existing values.
            CS_ModalDetails.Button2Details = new EventButtonDetails<UnityAction<List<DS_ConditionsJSON.DS_ConditionData>>>(
                "Save Conditions",
                delegate (List<DS_ConditionsJSON.DS_ConditionData> _Conditions)
                {
                    //ADD CONDITION TO STACK IF IT DOESNT EXIST IN THE CURRENT CONDITION STACK
                    foreach (DS_ConditionsJSON.DS_ConditionData Condition in _Conditions)
                        if (!CS_StackingModule.StackExists(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData, CS_StackingModule.ENUM_StackType.Condition, Condition.Name))
                            CS_StackingModule.AddToStack(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData, null, CS_StackingModule.ENUM_StackType.Condition, Condition.Name,
                                0, false, "", -1, CS_StackingModule.ENUM_StackMathType.Addition);

                    //REMOVE CONDITION FROM STACK IF IT IS NOT IN _Conditions
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData.RemoveAll(x => x.StackID.Equals(CS_StackingModule.ENUM_StackType.Condition)
                        && !_Conditions.Select(y => y.Name).Contains(x.GetStringFromArray(0)));

                    // Broadcasts only in Character mode, when server character functions exist and
                    // at least one player is connected.
                    if (CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.Character
                        && CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance != null
                        && CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count > 0)
                    {
                        // Identifies the sending player, the networked character and the local
                        // character record.
                        CS_ConnectedInstructionData Instruction = new CS_ConnectedInstructionData();
                        Instruction.NetworkID = TNManager.playerID;
                        Instruction.CharacterUniqueID = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID;
                        Instruction.CharacterID = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID;
                        // With an empty selection the arrays keep the instruction's defaults, and
                        // the instruction is still sent.
                        if (_Conditions.Count > 0)
                        {
                            // Parallel arrays: index i carries the name and value of the i-th
                            // selected condition, in selection order.
                            Instruction.StringArray = new string[_Conditions.Count];
                            Instruction.IntArray = new int[_Conditions.Count];
                            CS_StackingModule.DS_StackData StackData = null;
                            for (int ConditionLoop = 0; ConditionLoop < _Conditions.Count; ConditionLoop++)
                            {
                                // The entry was ensured by the add pass above. If the lookup still
                                // returns null, that slot keeps null and 0.
                                StackData = CS_StackingModule.GetStack(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData, CS_StackingModule.ENUM_StackType.Condition, _Conditions[ConditionLoop].Name, true);
                                if (StackData != null)
                                {
                                    Instruction.StringArray[ConditionLoop] = _Conditions[ConditionLoop].Name;
                                    // Conditions without HasValue always send 0. Example: a
                                    // HasValue condition whose stack stores 2 sends 2, while a
                                    // plain condition sends 0 regardless of the stack.
                                    Instruction.IntArray[ConditionLoop] = _Conditions[ConditionLoop].HasValue ? StackData.GetIntFromArray(0) : 0;
                                }
                            }
                        }
                        CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendConditionChangeByPlayer(Instruction,
                            CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.CampaignPlayerCharacter);
                    }

                    //UPDATE COLLECTION
                    CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();

                    //update cs_statblock
                    UpdateConditionDisplayPanels();

                    //update other panels
                    if (CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.CharacterDetailsPanel.gameObject.activeSelf)
                        StartCoroutine(CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.LoadCharacterDetails(true));

                    // Completion is signalled last, after the save and the panel refreshes have
                    // run.
                    _Finished?.Invoke();
                });

            // ConditionStrings supplies the names to preselect in the dialog.
            CS_DialogGameModule.DialogController.ConditionMultiSelectDialog(CS_ModalDetails,false,null,ConditionStrings,true);
        }


        /// <summary>
        /// ConditionManager fills both grids for the active character and reports, through the two
        /// callbacks, how many items it placed in each column; those counts then size each grid.
        /// </summary>
        public void UpdateConditionDisplayPanels()
        {
            ConditionManager.PrepareConditionDisplay(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle,
                ConditionLeftPanel.gameObject, ConditionRightPanel.gameObject, delegate (int _LeftColumnCount)
                {
                    SetConditionColumnDisplay(ConditionLeftPanel, _LeftColumnCount);
                }, delegate (int _RightColumnCount)
                {
                    SetConditionColumnDisplay(ConditionRightPanel, _RightColumnCount);
                }, 9, 9);
        }


        /// <summary>
        /// Maps item count to columns and cell size so more conditions pack into smaller cells: 1
        /// or less gives one 68×68 column; 2 gives one 33×33 column; 3–4 give two 33×33 columns;
        /// 5–6 give two 25×21.2 columns; 7 or more give three. Example: 5 conditions give two
        /// columns of 25×21.2 cells. A count of 0 or a negative count takes the first branch.
        /// </summary>
        private void SetConditionColumnDisplay(GridLayoutGroup _GridLayoutGroup, int _ItemCount)
        {
            if (_ItemCount <= 1)
            {
                _GridLayoutGroup.constraintCount = 1;
                _GridLayoutGroup.cellSize = new Vector2(68, 68);
            }
            else if (_ItemCount <= 2)
            {
                _GridLayoutGroup.constraintCount = 1;
                _GridLayoutGroup.cellSize = new Vector2(33, 33);
            }
            else if (_ItemCount <= 4)
            {
                _GridLayoutGroup.constraintCount = 2;
                _GridLayoutGroup.cellSize = new Vector2(33, 33);
            }
            else if (_ItemCount <= 6)
            {
                _GridLayoutGroup.constraintCount = 2;
                _GridLayoutGroup.cellSize = new Vector2(25, 21.2f);
            }
            else
            {
                _GridLayoutGroup.constraintCount = 3;
                _GridLayoutGroup.cellSize = new Vector2(25, 21.2f);
            }
        }

        #endregion

        #region DEATH SAVES

        /// <summary>
        /// Offers rolling or direct editing; both paths lead to GetDeathSaves. The roll path passes
        /// the roll's header and breakdown joined by a &lt;br&gt; tag, and the edit path passes
        /// null.
        /// </summary>
        private void RollChangeDeathSaveDialog()
        {
            ModalPanelDetails CS_ModalDetails = new ModalPanelDetails("",
                string.Format("Roll {0} or Change {0}?", CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[20]));
            CS_ModalDetails.Button1Details = new EventButtonDetails("Roll " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[19],
                delegate
                {
                    // The roll expression comes from RollsMain[5]. The callback ignores _Total:
                    // the result is only displayed, and the counts are entered by hand in the next
                    // dialog.
                    CS_UtilitiesRolling.UtilitiesRollingInstance.DoRoll(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[19],
                        CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain[5].Value,
                        true, false, true, true, false, delegate (int _Total, string _Reason, string _Header, string _Breakdown)
                        {
                            GetDeathSaves(_Header + "<br>" + _Breakdown);
                        });
                });
            CS_ModalDetails.Button2Details = new EventButtonDetails("Change " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[20],
                delegate { GetDeathSaves(null); });
            CS_DialogModule.DialogController.AskQuestion(CS_ModalDetails, true);
        }


        /// <summary>
        /// A null or empty _Result means manual editing, giving a "Change" header and an empty
        /// body; otherwise the roll text becomes the body under a results header.
        /// </summary>
        private void GetDeathSaves(string _Result)
        {
            string Header;
            string Body;
            if (string.IsNullOrEmpty(_Result))
            {
                Header = "Change " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[20];
                Body = "";
            }
            else
            {
                Header = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[19] + " Roll Results";
                Body = _Result;
            }

            // Button callbacks receive the failure and success counts as edited in the dialog.
            ModalPanelDetails<UnityAction<int, int>> CS_ModalDeathSavesDetails = new ModalPanelDetails<UnityAction<int, int>>(Header, Body);

            CS_ModalDeathSavesDetails.Button1Details = new EventButtonDetails<UnityAction<int, int>>("Cancel", delegate (int _Deaths, int _Success)
            { });
            // Stabilising ignores the dialog counts: both counters reset to 0, dead and
            // unconscious are cleared, and stable is set. Each flag is written on both the single
            // record and the list entry so both stay in step.
            CS_ModalDeathSavesDetails.Button2Details = new EventButtonDetails<UnityAction<int, int>>(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[21],
                delegate (int _Deaths, int _Success)
                {
                    //STABLE
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.DeathSaveFailure = 0;
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.DeathSaveSuccess = 0;
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsDead = false;
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.IsDead = false;
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsUnconscious = false;
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.IsUnconscious = false;
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsStable = true;
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.IsStable = true;

                    //UPDATE COLLECTION
                    if (CS_GlobalControllers.CharacterSheetMode != CS_GlobalCollections.ENUM_CharacterSheetMode.CampaignPlayerCharacter)
                    {
                        // Skipped in CampaignPlayerCharacter mode; otherwise both the sheet list
                        // and the full list are saved, because the list entry changed too.
                        CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                        CS_GlobalData.GlobalDataInstance.CharacterALLList.SaveJSON();
                    }

                    //SERVER
                    if (CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.Character
                        && CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance != null
                        && CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count > 0)
                    {
                        CS_ConnectedInstructionData Instruction = new CS_ConnectedInstructionData();
                        Instruction.NetworkID = TNManager.playerID;
                        Instruction.CharacterUniqueID = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID;
                        Instruction.CharacterID = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID;
                        // The zeroed IntArray matches the reset counters. BoolArray {false, true}
                        // matches the IsDead and IsStable values just set, as in the two
                        // AreYouStillAlive branches.
                        Instruction.IntArray = new int[2];
                        Instruction.BoolArray = new bool[2] { false, true };
                        CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendDeathSaveChangeByPlayer(Instruction,
                            CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.CampaignPlayerCharacter);
                    }

                    //UPDATE UI
                    DisplayDeathSaves();
                    // IsUnconscious is now false, so DisplayDeathSaves hides both counters before
                    // the portrait status refreshes.
                    CharacterSheetPortrait.SetPortraitStatus();
                });
            // Save stores only the counts and leaves the flags alone. It saves the sheet list
            // before asking about life state, and the answer in AreYouStillAlive saves again.
            CS_ModalDeathSavesDetails.Button3Details = new EventButtonDetails<UnityAction<int, int>>("Save", delegate (int _Deaths, int _Success)
            {
                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.DeathSaveFailure = _Deaths;
                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.DeathSaveSuccess = _Success;

                //UPDATE COLLECTION
                if (CS_GlobalControllers.CharacterSheetMode != CS_GlobalCollections.ENUM_CharacterSheetMode.CampaignPlayerCharacter)
                    CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();

                //STILL ALIVE?
                AreYouStillAlive();
            });
            // The dialog opens prefilled with the stored failure and success counts.
            CS_DialogGameModule.DialogController.DeathSavesDialog(
                CS_ModalDeathSavesDetails,
                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.DeathSaveFailure,
                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.DeathSaveSuccess);
        }


        /// <summary>
        /// Settles life state after the counts are edited. Either answer saves outside
        /// CampaignPlayerCharacter mode, notifies the server under the same conditions as
        /// elsewhere, and refreshes the counters and portrait.
        /// </summary>
        private void AreYouStillAlive()
        {
            ModalPanelDetails CS_ModalDetails = new ModalPanelDetails("",
                "Are you still alive?");
            // Surviving leaves the character unconscious and not stable, with its counters kept,
            // so DisplayDeathSaves keeps showing them.
            CS_ModalDetails.Button1Details = new EventButtonDetails("Hell Yes!",
                delegate
                {
                    //ALIVE
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsDead = false;
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.IsDead = false;
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsUnconscious = true; 
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.IsUnconscious = true;
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsStable = false;
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.IsStable = false;

                    //UPDATE COLLECTION
                    if (CS_GlobalControllers.CharacterSheetMode != CS_GlobalCollections.ENUM_CharacterSheetMode.CampaignPlayerCharacter)
                    {
                        CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                        CS_GlobalData.GlobalDataInstance.CharacterALLList.SaveJSON();
                    }

                    //SERVER
                    if (CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.Character
                        && CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance != null
                        && CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count > 0)
                    {
                        CS_ConnectedInstructionData Instruction = new CS_ConnectedInstructionData();
                        Instruction.NetworkID = TNManager.playerID;
                        Instruction.CharacterUniqueID = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID;
                        Instruction.CharacterID = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID;
                        // Sends the counters just saved. The all-false BoolArray matches IsDead
                        // and IsStable both being false.
                        Instruction.IntArray = new int[2] {
                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.DeathSaveFailure,
                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.DeathSaveSuccess };
                        // new bool[2] defaults to {false, false}.
                        Instruction.BoolArray = new bool[2];
                        CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendDeathSaveChangeByPlayer(Instruction,
                            CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.CampaignPlayerCharacter);
                    }

                    //UPDATE UI
                    DisplayDeathSaves();
                    CharacterSheetPortrait.SetPortraitStatus();
                });
            CS_ModalDetails.Button2Details = new EventButtonDetails("I'm " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[23],
                delegate
                {
                    //DEAD
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.HitPointsLeft = 0;
                    // Death sets HitPointsLeft to 0 but keeps the death-save counters, which are
                    // still sent below.
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsDead = true;
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.IsDead = true;
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsUnconscious = false;
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.IsUnconscious = false;
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsStable = false;
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.IsStable = false;

                    //UPDATE COLLECTION
                    if (CS_GlobalControllers.CharacterSheetMode != CS_GlobalCollections.ENUM_CharacterSheetMode.CampaignPlayerCharacter)
                    {
                        CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                        CS_GlobalData.GlobalDataInstance.CharacterALLList.SaveJSON();
                    }

                    //SERVER
                    if (CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.Character
                        && CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance != null
                        && CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count > 0)
                    {
                        CS_ConnectedInstructionData Instruction = new CS_ConnectedInstructionData();
                        Instruction.NetworkID = TNManager.playerID;
                        Instruction.CharacterUniqueID = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID;
                        Instruction.CharacterID = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID;
                        Instruction.IntArray = new int[2] {
                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.DeathSaveFailure,
                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.DeathSaveSuccess};
                        // Matches IsDead true and IsStable false set above.
                        Instruction.BoolArray = new bool[2] { true, false };
                        CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendDeathSaveChangeByPlayer(Instruction,
                            CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.CampaignPlayerCharacter);
                    }

                    //UPDATE UI
                    DisplayDeathSaves();
                    CharacterSheetPortrait.SetPortraitStatus();
                });
            CS_DialogModule.DialogController.AskQuestion(CS_ModalDetails, true);
        }


        /// <summary>
        /// Counters are visible only while the character is unconscious, and their texts are
        /// updated only then, so hidden counters may show old values until the next unconscious
        /// refresh.
        /// </summary>
        internal void DisplayDeathSaves()
        {
            if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsUnconscious)
            {
                DeathCountText.text = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.DeathSaveFailure.ToString();
                SuccessCountText.text = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.DeathSaveSuccess.ToString();

                DeathCountText.transform.parent.gameObject.SetActive(true);
                SuccessCountText.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                DeathCountText.transform.parent.gameObject.SetActive(false);
                SuccessCountText.transform.parent.gameObject.SetActive(false);
            }
        }
        #endregion

        #endregion

    }
}
