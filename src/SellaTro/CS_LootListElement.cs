/*
 * Shows a campaign loot entry and lets the user generate its loot, hand it out to chosen connected
 * characters, or reset an entry that was already generated. SetUpElementDisplay collects the
 * campaign loot records whose ElementID matches this element into TempHeader, wires the two
 * buttons and refreshes the labels. Every other method reads TempHeader, and only its first record
 * is ever used. Distribution runs as one coroutine: optional reset, one-time generation that
 * appends temporary items and saves the loot JSON, a confirmation if nothing is left to take,
 * character selection, a trading session request, and finally the distribution dialog.
 */
#region Using Directives

using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine.UI;
using TMPro;

// UNITY
using UnityEngine;
using UnityEngine.Events;

using SellaTro.Data;
using SellaTro.Utilities;

#endregion Using Directives

namespace SellaTro
{
    /// <summary>
    /// Layout and the generated or not generated state both come from TempHeader, so
    /// SetUpElementDisplay must run before any button handler or SizeElement depends on that list.
    /// </summary>
    public class CS_LootListElement : BC_CampaignPlayerElement
    {
        #region Fields

        // Editor Attached Fields
        [Header("Loot List Specific")]

        // Loot List
        [SerializeField] private Button AwardLootButton = null;
        /// <summary>
        /// Label on the award button, switched between DISTRIBUTE and REOPEN by
        /// SetLootDistributionStatus.
        /// </summary>
        [SerializeField] private TextMeshProUGUI AwardLootText = null;
        [SerializeField] private Button ResetLootButton = null;
        [SerializeField] private TextMeshProUGUI TitleText = null;
        /// <summary>
        /// TitleRT and DescriptionRT are resized and repositioned in SizeElement so the description
        /// always starts just below the title text.
        /// </summary>
        [SerializeField] private RectTransform TitleRT = null;
        [SerializeField] private RectTransform DescriptionRT = null;

        // Misc Fields
        private List<DS_CampaignLootJSON.DS_CampaignLootData> TempHeader;

        #endregion Fields



        #region ByPass Methods

        internal override void SizeElement()
        {
            // The title box height follows the text's preferred height, so long titles that wrap
            // push the description down.
            TitleRT.sizeDelta = new Vector2(0.0f, TitleText.preferredHeight);
            // This must run after the title resize because it reads TitleRT.sizeDelta.y; the
            // description is moved down by exactly the title height.
            DescriptionRT.anchoredPosition = new Vector2(DescriptionRT.anchoredPosition.x, TitleRT.sizeDelta.y * -1);
            DescriptionRT.sizeDelta = new Vector2(0.0f, Description.preferredHeight);

            // The element height is title plus description plus a fixed 95 of padding (70 + 25),
            // never less than 115. For example, a title of 30 and a description of 40 give 165,
            // while a title of 10 with an empty description gives 105, which is raised to 115.
            ElementRectTransform.sizeDelta = new Vector2(0.0f, Mathf.Max(TitleText.preferredHeight + Description.preferredHeight + 70.0f + 25.0f, 115.0f));
        }

        internal override void SetUpElementDisplay()
        {
            // On a re-setup the old handlers are removed first; without this each setup would add
            // another listener and a single click would start the flow several times.
            if (IsBeingUpdated)
            {
                // Clear Button Listerners
                AwardLootButton.onClick.RemoveAllListeners();
                ResetLootButton.onClick.RemoveAllListeners();
            }

            // Get List
            TempHeader = CS_GlobalData.GlobalDataInstance.CampaignLootData.CampaignLootJSON.CampaignLootData.Where(s => s.ElementID.Equals(ElementData.ElementID)).ToList();

            // Add Button Listeners
            AwardLootButton.onClick.AddListener(() => { if (!CanElementBeActivated()) return; StartLootDistributionEngine(); });
            // Both handlers check CanElementBeActivated before doing anything, so a click on an
            // element that cannot be activated is ignored.
            ResetLootButton.onClick.AddListener(() => { if (!CanElementBeActivated()) return; ResetTheLoot(); });

            // The labels are computed from the TempHeader list that was rebuilt just above, so
            // they match the current loot data.
            SetLootDistributionStatus();
        }

        private void SetLootDistributionStatus()
        {
            Description.SetText(ElementData.Text);

            // Only the first matching record decides the state; a null or empty list is shown as
            // not yet generated.
            if (TempHeader != null && TempHeader.Count > 0 && TempHeader[0].IsGenerated)
            {
                AwardLootText.text = "REOPEN";
                TitleText.text = ElementData.Title + " (GENERATED)";

                // The reset button is offered only once loot has been generated, because before
                // that there is nothing to reset.
                ResetLootButton.gameObject.SetActive(true);
            }
            else
            {
                AwardLootText.text = "DISTRIBUTE";
                TitleText.text = ElementData.Title;

                ResetLootButton.gameObject.SetActive(false);
            }
        }

        private void ResetTheLoot()
        {
            if (TempHeader != null)
            {
                // The " (GENERATED)" suffix that SetLootDistributionStatus appends is stripped, so
                // the dialog names the bare title. The reset itself runs only if the user picks
                // Reset.
                ModalPanelDetails _ModalDetails = new ModalPanelDetails("Reset Loot List Element?", string.Format("Are you absolutely sure you want to reset the loot list element:<br><style=GMGold>\"{0}\"</style>?", TitleText.text.Replace(" (GENERATED)", "")));
                _ModalDetails.Button1Details = new EventButtonDetails("Reset", () => { PerformResetLootDistribution(); });
                // Cancel closes the question without touching the loot.
                _ModalDetails.Button3Details = new EventButtonDetails("Cancel", () => { });

                CS_DialogModule.DialogController.AskQuestion(_ModalDetails, true);
            }
        }

        private void PerformResetLootDistribution()
        {
            // The first record is handed to the trading engine to reset. The labels are then
            // recomputed from IsGenerated, so the title and button text reflect whatever state the
            // reset left.
            CS_TradingAndAuctionEngine.ResetCurrentLootDistributionStatic(TempHeader[0]);

            SetLootDistributionStatus();
        }

        /// <summary>
        /// The reset flag is true only when the loot was never generated. Reopening already
        /// generated loot passes false, so the items and quantities left from the earlier run are
        /// kept.
        /// </summary>
        private void StartLootDistributionEngine()
        {
            // Check TempHeader for Campaign Loot
            if (TempHeader != null && TempHeader.Count > 0 && TempHeader[0].IsGenerated)
            {
                // ALREADY GENERATED
                StartCoroutine(OpenLootDistributionEngine(false));
            }
            else
            {
                // FIRST TIME THIS HAS BEEN AWARDED
                StartCoroutine(OpenLootDistributionEngine(true));
            }
        }

        /// <summary>
        /// Each dialog answer is caught in a local flag set by a callback. The coroutine polls that
        /// flag with yield return null, so every step waits for the user before the next one
        /// starts.
        /// </summary>
        private IEnumerator OpenLootDistributionEngine(bool _ResetLoot)
        {
            // Check to ensure that there is any Loot to Award
            if (TempHeader == null || TempHeader.Count == 0)
            {
                // With no matching loot record, the user only sees a notice and the coroutine ends
                // without generating or opening anything.
                CS_DialogModule.DialogController.DisplayInformationBox("This loot element doesn't have anything attached to it.", 0.0f);
            }
            else
            {
                // ONLY IF OPENING FOR THE FIRST TIME, RESET ANY GENERATION
                if (_ResetLoot)
                    CS_TradingAndAuctionEngine.ResetCurrentLootDistributionStatic(TempHeader[0]);

                // GENERATE LOOT
                yield return GenerateTheLoot();

                // NO TEMPORARY LOOT AVAILABLE
                bool _WaitToContinue = true;
                // Only temporary items with quantity left count as available loot; the stored
                // source lines are ignored. For example, generated items that were all taken
                // (QtyLeft 0) lead to the "No Loot Found?" question.
                if (TempHeader[0].LootItems.Count == 0 || TempHeader[0].LootItems.Where(s => s.IsTemporary && s.QtyLeft > 0).Count() <= 0)
                {
                    // CONFIRM OPENING LOOT EVENT
                    bool _OpenAnyway = false;
                    // Open Anyway sets both flags, while No only stops the wait; the yield break
                    // below then ends the flow.
                    ModalPanelDetails _ModelDetails = new ModalPanelDetails("No Loot Found?", "There is either no loot found or the loot has already been taken.<br><br>Do you want to open the \"Loot/Trade Window\" anyway?");
                    _ModelDetails.Button1Details = new EventButtonDetails("Open Anyway", () => { _OpenAnyway = true; _WaitToContinue = false; });
                    _ModelDetails.Button2Details = new EventButtonDetails("No", () => { _WaitToContinue = false; });
                    // The loop below spins until one of the two buttons clears _WaitToContinue.
                    CS_DialogModule.DialogController.AskQuestionScroller(_ModelDetails, true);

                    // WAIT TO CONTINUE
                    while (_WaitToContinue) yield return null;

                    // ONLY CONTINUE IF OPENING ANYWAY -> YES
                    if (!_OpenAnyway) yield break;
                }

                // OPEN THE CHARACTER SELECT SCREEN
                _WaitToContinue = true;
                // This stays null when the user cancels or chooses nobody, and that skips the
                // trading session entirely.
                List<CS_ConnectedPlayerData> _ChosenCharacters = null;
                ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>> _CharacterSelection = new ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>>("What characters do you want allow to Trade?", "Connected Player Compendium");
                _CharacterSelection.Button1Details = new EventButtonDetails<UnityAction<List<CS_ConnectedPlayerData>>>("Cancel", (List<CS_ConnectedPlayerData> _) => { _WaitToContinue = false; });
                // An empty selection still ends the wait but leaves _ChosenCharacters null, so
                // Choose with nobody picked acts like Cancel.
                _CharacterSelection.Button2Details = new EventButtonDetails<UnityAction<List<CS_ConnectedPlayerData>>>("Choose", (List<CS_ConnectedPlayerData> _ChosenCharacterList) => { if (_ChosenCharacterList.Count > 0) _ChosenCharacters = _ChosenCharacterList; _WaitToContinue = false; });
                // The coroutine waits here until Cancel or Choose clears the flag.
                CS_DialogGameModule.DialogController.CharacterMultiSelectDialog(_CharacterSelection, false, null, null, true, "", false);
                while (_WaitToContinue) yield return null;

                // CONFIRM CHARACTER SELECTIONS
                if (_ChosenCharacters != null && _ChosenCharacters.Count > 0)
                {
                    // NOW SEND TRADE COMMAND TO PLAYERS
                    if (CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendStartTradingSession(CS_GlobalCollections.ENUM_TradeType.Looting, CS_GlobalCollections.ENUM_TradeStatus.Open, _ChosenCharacters))
                    {
                        // OPEN LOOT DISTRIBUTION ENGINE
                        ModalPanelDetails _ModelLootEngine = new ModalPanelDetails(ElementData.Title, ElementData.Text);
                        // Cancel and Accept differ only in the notice shown here; both refresh the
                        // labels afterwards so the element reflects the state the dialog left.
                        _ModelLootEngine.Button1Details = new EventButtonDetails("Cancel", () => { CS_DialogModule.DialogController.DisplayInformationBox("LOOTING CANCELLED!", 0.0f); SetLootDistributionStatus(); });
                        _ModelLootEngine.Button2Details = new EventButtonDetails("Accept", () => { CS_DialogModule.DialogController.DisplayInformationBox("LOOTING SAVED!", 0.0f); SetLootDistributionStatus(); });
                        // The distribution dialog opens only if SendStartTradingSession reports
                        // success. It receives the first loot record and the chosen characters.
                        CS_DialogGameModule.DialogController.OpenLootDistributionEngine(_ModelLootEngine, ElementData, TempHeader[0], _ChosenCharacters);
                    }
                }
            }
        }

        /// <summary>
        /// This does nothing when the first record is already generated. Otherwise it turns each
        /// original loot line into temporary items appended to the same list, then marks the record
        /// generated and saves the campaign loot JSON.
        /// </summary>
        private IEnumerator GenerateTheLoot()
        {
            // ONLY PROCESS IT IF IT HAS NOT BEEN GENERATED
            if (TempHeader[0].IsGenerated)
            {
                // DO NOTHING AS IT HAS BEEN GENERATED

            }
            else
            {
                // Cleared by the random-quantity callback; set just before each request.
                bool _WaitingForRandom = false;
                // Shared across all table lookups; it is set by a dice roll or by ForceRange
                // before each range search.
                int _RandomValue = 0;

                // GENERATE THE LOOT
                for (int _ItemCount = TempHeader[0].LootItems.Count - 1; _ItemCount >= 0; _ItemCount--)
                {
                    // Each original line takes one of three paths: a table roll, a random
                    // quantity, or a fixed quantity. A line with none of these and Qty of zero or
                    // less adds nothing. The loop runs backwards from the count taken before
                    // anything is appended, so new items at the end are never revisited.
                    if (TempHeader[0].LootItems[_ItemCount].IsRandItem)
                    {
                        // GET RANDOM NUMBER OF ITEMS
                        int _NumberOfRandomItems = TempHeader[0].LootItems[_ItemCount].Qty;
                        // Unity's integer Random.Range excludes its upper bound, so the +1 makes
                        // the maximum reachable. For example, RandQtyMin 1 and RandQtyMax 3 give
                        // 1, 2 or 3 table rolls.
                        if (TempHeader[0].LootItems[_ItemCount].IsRandItem) _NumberOfRandomItems = Random.Range(TempHeader[0].LootItems[_ItemCount].RandQtyMin, TempHeader[0].LootItems[_ItemCount].RandQtyMax + 1);

                        // LOOP THROUGH THE RANDOM ITEMS
                        for (int _QtyCount = 0; _QtyCount < _NumberOfRandomItems; _QtyCount++)
                        {
                            // Each roll uses the first table whose TableID matches the loot line.
                            // If no table matches, that roll adds nothing.
                            foreach (DS_RandomLootJSON.DS_RandomLootData _RandomLoot in CS_GlobalData.GlobalDataInstance.RandomLootTableData.RandomLootJSON.RandomLootData)
                            {
                                // CHECK RANDOM TABLE
                                if (_RandomLoot.TableID == TempHeader[0].LootItems[_ItemCount].TableID)
                                {
                                    // GET RANDOM #
                                    if (TempHeader[0].LootItems[_ItemCount].ForceRange <= 0)
                                    {
                                        // WAIT VARIABLE
                                        bool _Continue = false;
                                        // The dice string from the table is rolled through the
                                        // rolling utility, and its callback stores the total. A
                                        // positive ForceRange skips the roll and uses that value
                                        // directly; ForceRange 12, for example, always picks the
                                        // range that contains 12.
                                        CS_UtilitiesRolling.UtilitiesRollingInstance.DoRoll(string.Format("Random Loot: ({0})", TempHeader[0].LootItems[_ItemCount].ItemName), _RandomLoot.Dice, false, false, false, false, true, (int _Total, string _Reason, string _Extra1, string _Extra2) => { _RandomValue = _Total; _Continue = true; });
                                        while (!_Continue) yield return null;
                                    }
                                    else _RandomValue = TempHeader[0].LootItems[_ItemCount].ForceRange;

                                    // LOOP THROUGH TABLE
                                    foreach (DS_RandomLootJSON.DS_RandomLootDataRangeData _RandomLootItem in _RandomLoot.LootRanges)
                                    {
                                        // CHECK IF IN RANGE
                                        if (_RandomValue >= _RandomLootItem.RangeFrom && _RandomValue <= _RandomLootItem.RangeTo)
                                        {
                                            // ADD ITEM
                                            for (int _LootLineCount = 0; _LootLineCount < _RandomLootItem.LootItems.Count; _LootLineCount++)
                                            {
                                                // GET RANDOM 
                                                int _RandomQuantity = _RandomLootItem.LootItems[_LootLineCount].QtyMin;
                                                // The quantity starts at QtyMin and is replaced by
                                                // the random result when the request succeeds. On
                                                // failure it falls back to 1, and yield return waits
                                                // until the request is done.
                                                yield return CS_UtilitiesTrueRandom.CS_UtilitiesTrueRandomInstance.GetRandomIntegerWait(_RandomLootItem.LootItems[_LootLineCount].QtyMin, _RandomLootItem.LootItems[_LootLineCount].QtyMax, false, (bool _Success, int[] _RandomInt) =>
                                                {
                                                    // PARSE THE INTERGER BACK
                                                    if (_Success) _RandomQuantity = _RandomInt[0];
                                                    else _RandomQuantity = 1;
                                                });

                                                // VALID RANDOM QUANTITY
                                                if (_RandomQuantity > 0)
                                                {
                                                    // ADD TO INVENTORY
                                                    DS_CampaignLootJSON.DS_CampaignLootDataItemData _CampaignLootDataItemData = new DS_CampaignLootJSON.DS_CampaignLootDataItemData();
                                                    // Name and override name come from the table entry,
                                                    // while the random settings below are copied from
                                                    // the source line that produced the roll.
                                                    _CampaignLootDataItemData.ItemName = _RandomLootItem.LootItems[_LootLineCount].ItemName;
                                                    _CampaignLootDataItemData.OverrideName = _RandomLootItem.LootItems[_LootLineCount].ItemName;
                                                    _CampaignLootDataItemData.Qty = _RandomQuantity;
                                                    _CampaignLootDataItemData.QtyLeft = _RandomQuantity;
                                                    // IsTemporary marks this as generated loot, which is
                                                    // what the availability check in
                                                    // OpenLootDistributionEngine counts.
                                                    _CampaignLootDataItemData.IsTemporary = true;
                                                    _CampaignLootDataItemData.IsRandQty = TempHeader[0].LootItems[_ItemCount].IsRandQty;
                                                    _CampaignLootDataItemData.RandQtyMin = TempHeader[0].LootItems[_ItemCount].RandQtyMin;
                                                    _CampaignLootDataItemData.RandQtyMax = TempHeader[0].LootItems[_ItemCount].RandQtyMax;
                                                    _CampaignLootDataItemData.IsRandItem = TempHeader[0].LootItems[_ItemCount].IsRandItem;
                                                    _CampaignLootDataItemData.TableID = TempHeader[0].LootItems[_ItemCount].TableID;
                                                    _CampaignLootDataItemData.ForceRange = TempHeader[0].LootItems[_ItemCount].ForceRange;
                                                    TempHeader[0].LootItems.Add(_CampaignLootDataItemData);
                                                }
                                            }

                                            // BREAK OUT OF TABLE LOOP
                                            break;
                                        }
                                    }

                                    // BREAK OUT OF RANDOM TABLE SEARCH
                                    break;
                                }
                            }
                        }
                    }
                    else if (TempHeader[0].LootItems[_ItemCount].IsRandQty)
                    {
                        // The flag is raised before the request, so the wait loop below holds
                        // until the callback clears it.
                        _WaitingForRandom = true;
                        CS_UtilitiesTrueRandom.CS_UtilitiesTrueRandomInstance.GetRandomInteger(TempHeader[0].LootItems[_ItemCount].RandQtyMin, TempHeader[0].LootItems[_ItemCount].RandQtyMax, false, (bool _Success, int[] _RandomInt) =>
                        {
                            // A failed request or a result of zero or less adds nothing, but the
                            // wait is still released below.
                            if (_Success && _RandomInt[0] > 0)
                            {
                                // ADD TO INVENTORY
                                DS_CampaignLootJSON.DS_CampaignLootDataItemData _CampaignLootDataItemData = new DS_CampaignLootJSON.DS_CampaignLootDataItemData();
                                _CampaignLootDataItemData.ItemName = TempHeader[0].LootItems[_ItemCount].ItemName;
                                _CampaignLootDataItemData.OverrideName = TempHeader[0].LootItems[_ItemCount].ItemName;
                                _CampaignLootDataItemData.Qty = _RandomInt[0];
                                _CampaignLootDataItemData.QtyLeft = _RandomInt[0];
                                _CampaignLootDataItemData.IsTemporary = true;
                                _CampaignLootDataItemData.IsRandQty = TempHeader[0].LootItems[_ItemCount].IsRandQty;
                                _CampaignLootDataItemData.RandQtyMin = TempHeader[0].LootItems[_ItemCount].RandQtyMin;
                                _CampaignLootDataItemData.RandQtyMax = TempHeader[0].LootItems[_ItemCount].RandQtyMax;
                                _CampaignLootDataItemData.IsRandItem = TempHeader[0].LootItems[_ItemCount].IsRandItem;
                                _CampaignLootDataItemData.TableID = TempHeader[0].LootItems[_ItemCount].TableID;
                                _CampaignLootDataItemData.ForceRange = TempHeader[0].LootItems[_ItemCount].ForceRange;
                                TempHeader[0].LootItems.Add(_CampaignLootDataItemData);
                            }

                            // WAIT VARIABLE
                            _WaitingForRandom = false;
                        });

                        // WAIT TO CONTINUE
                        while (_WaitingForRandom) yield return null;
                    }
                    else if (TempHeader[0].LootItems[_ItemCount].Qty > 0)
                    {
                        // ADD TO INVENTORY
                        DS_CampaignLootJSON.DS_CampaignLootDataItemData _CampaignLootDataItemData = new DS_CampaignLootJSON.DS_CampaignLootDataItemData();
                        // A fixed-quantity line is copied as a temporary item whose Qty and
                        // QtyLeft both start at the line's Qty.
                        _CampaignLootDataItemData.ItemName = TempHeader[0].LootItems[_ItemCount].ItemName;
                        _CampaignLootDataItemData.OverrideName = TempHeader[0].LootItems[_ItemCount].ItemName;
                        _CampaignLootDataItemData.Qty = TempHeader[0].LootItems[_ItemCount].Qty;
                        _CampaignLootDataItemData.QtyLeft = TempHeader[0].LootItems[_ItemCount].Qty;
                        _CampaignLootDataItemData.IsTemporary = true;
                        _CampaignLootDataItemData.IsRandQty = TempHeader[0].LootItems[_ItemCount].IsRandQty;
                        _CampaignLootDataItemData.RandQtyMin = TempHeader[0].LootItems[_ItemCount].RandQtyMin;
                        _CampaignLootDataItemData.RandQtyMax = TempHeader[0].LootItems[_ItemCount].RandQtyMax;
                        _CampaignLootDataItemData.IsRandItem = TempHeader[0].LootItems[_ItemCount].IsRandItem;
                        _CampaignLootDataItemData.TableID = TempHeader[0].LootItems[_ItemCount].TableID;
                        _CampaignLootDataItemData.ForceRange = TempHeader[0].LootItems[_ItemCount].ForceRange;
                        TempHeader[0].LootItems.Add(_CampaignLootDataItemData);
                    }
                }

                // INDICATE THAT ITEM IS NOW GENERATED
                TempHeader[0].IsGenerated = true;

                // SAVE THE JSON
                CS_GlobalData.GlobalDataInstance.CampaignLootData.SaveJSON();

                // WAIT A FRAME
                yield return null;
            }
        }

        #endregion ByPass Methods
    }
}
