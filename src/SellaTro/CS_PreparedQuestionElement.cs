/*
 * Shows a prepared question as a fixed-height button card. After a confirmation, it sends the
 * question text and up to four answer choices to chosen connected players. Click handling is wired
 * in AfterAssetBundleIsLoaded. SetDesigner adjusts the button for designer mode. AskTheQuestion
 * opens a player multi-select dialog. It reads the free-form flag and the Q1: to Q4: choices from
 * Options once, then builds one instruction per chosen player for CampaignQuestionToPlayer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_PreparedQuestionElement : BC_CampaignPlayerElement
    {
        [Header("Message Specific Components")]
        public Button SendPreparedQuestion;

        /// <summary>
        /// The override wires the listeners and then yields a single frame.
        /// </summary>
        internal override IEnumerator AfterAssetBundleIsLoaded()
        {
            SetUpListeners();
            yield return null;
        }

        private void SetUpListeners()
        {
            // The old handler is removed on re-setup, so one click doesn't open two confirmations.
            if (IsBeingUpdated)
                SendPreparedQuestion.onClick.RemoveAllListeners();

            // Without question text, no handler is attached and the button stays inert.
            if (!string.IsNullOrEmpty(ElementData.Text))
            {
                SendPreparedQuestion.onClick.AddListener(() =>
                {
                    if (!CanElementBeActivated()) return;
                    ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("Send Prepared Question?", ElementData.Text);
                    // "Yes" leads to player selection. "No" closes the dialog with no further
                    // effect.
                    _ModalPanelDetails.Button1Details = new EventButtonDetails("Yes", () => AskTheQuestion());
                    _ModalPanelDetails.Button2Details = new EventButtonDetails("No", () => { });
                    CS_DialogModule.DialogController.AskQuestionScroller(_ModalPanelDetails);
                });
            }
        }

        internal override void SetUpElementDisplay()
        {
            // The card shows the title tagged "(Prepared Question)" in size 12 on its own line.
            Description.SetText(ElementData.Title + "<br><size=12>(Prepared Question)</size>");
        }

        [SerializeField]
        private RectTransform SendPreparedQuestionRect = null;

        internal override void SizeElement()
        {
            // The card height is a constant 85 units.
            ElementRectTransform.sizeDelta = new Vector2(0f, 85f);
        }

        internal override void SetDesigner()
        {
            base.SetDesigner();

            if (CS_CampaignPlayerController.DesignerMode)
            {
                SendPreparedQuestionRect.transform.localPosition = new Vector3(0f, -42.5f, 0f);
                // anchoredPosition is written after localPosition, so it sets the button's final x
                // and y from its anchors. In designer mode the x offset is 0 and the sizeDelta
                // width is -100.
                SendPreparedQuestionRect.anchoredPosition = new Vector2(0f, 0f);
                SendPreparedQuestionRect.sizeDelta = new Vector2(-100f, -20f);
            }
            else
            {
                // In play mode, the x offset is 20 and the sizeDelta width is -60.
                SendPreparedQuestionRect.transform.localPosition = new Vector3(20f, -42.5f, 0f);
                SendPreparedQuestionRect.anchoredPosition = new Vector2(20f, 0f);
                SendPreparedQuestionRect.sizeDelta = new Vector2(-60f, -20f);
            }
        }

        private void AskTheQuestion()
        {
            ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>> _ModalPanelDetails = new ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>>("Who do you want to send the question to?", "Connected Player Compendium");
            _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityAction<List<CS_ConnectedPlayerData>>>("Cancel", (x) => { });
            _ModalPanelDetails.Button2Details = new EventButtonDetails<UnityAction<List<CS_ConnectedPlayerData>>>("OK", (_ChosenCharacters) =>
            {
                string Result = "";
                // Options is split on '|' into entries. Empty becomes a single empty entry, and a
                // value without a separator stays one entry.
                string[] ElementOptions = string.IsNullOrEmpty(ElementData.Options) ? new[] { "" } : ElementData.Options.Contains("|") ? ElementData.Options.Split('|') : new[] { ElementData.Options };
                // Whether the answer may be free-form depends only on whether GetOption finds
                // "QFREE".
                bool QFreeForm = CS_CampaignPlayerFunctions.GetOption(ElementOptions, "QFREE", ref Result);
                string QOption1 = "";
                string QOption2 = "";
                string QOption3 = "";
                string QOption4 = "";
                // Each choice is taken only when GetOption succeeds and yields a non-empty Result.
                // Otherwise it stays empty. Result is shared by ref across these calls, but a
                // value is copied only right after a successful lookup.
                if (CS_CampaignPlayerFunctions.GetOption(ElementOptions, "Q1:", ref Result) && !string.IsNullOrEmpty(Result)) QOption1 = Result;
                if (CS_CampaignPlayerFunctions.GetOption(ElementOptions, "Q2:", ref Result) && !string.IsNullOrEmpty(Result)) QOption2 = Result;
                if (CS_CampaignPlayerFunctions.GetOption(ElementOptions, "Q3:", ref Result) && !string.IsNullOrEmpty(Result)) QOption3 = Result;
                if (CS_CampaignPlayerFunctions.GetOption(ElementOptions, "Q4:", ref Result) && !string.IsNullOrEmpty(Result)) QOption4 = Result;
                // These option values are computed once, outside the loop, and shared by every
                // chosen player. An empty selection sends nothing.
                foreach (CS_ConnectedPlayerData thisPlayer in _ChosenCharacters)
                {
                    CS_ConnectedInstructionData _ConnectedInstructionData = new CS_ConnectedInstructionData();
                    _ConnectedInstructionData.NetworkID = thisPlayer.NetworkID;
                    _ConnectedInstructionData.CharacterID = thisPlayer.CharacterSheet.CharacterID;
                    _ConnectedInstructionData.CharacterUniqueID = thisPlayer.CharacterUniqueID;
                    // Seven strings are sent, in a fixed order: the name-prefixed text, title,
                    // element ID, then choices one to four, with empty strings for unset ones.
                    _ConnectedInstructionData.StringArray = new string[] { thisPlayer.CharacterSheet.CharacterName + ": " + ElementData.Text, ElementData.Title, GetUniqueElementID(), QOption1, QOption2, QOption3, QOption4 };
                    _ConnectedInstructionData.BoolArray = new bool[] { QFreeForm };

                    CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.CampaignQuestionToPlayer(_ConnectedInstructionData);
                }
            });

            CS_DialogGameModule.DialogController.CharacterMultiSelectDialog(_ModalPanelDetails, false);
        }
    }
}
