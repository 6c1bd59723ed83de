/*
 * Shows an experience-award entry: it reads the XP amount, XP left, a DC name and a milestone from
 * the element's pipe-separated Options string, then sets the award button's label and the
 * description from them. SetUpElementDisplay wires the award and reset buttons, then calls
 * SetExperienceStatus. Reset asks for confirmation, rewrites Options so the XP left equals the
 * full award, saves the campaign element data and redraws. Award hands the current values and the
 * element data to the XP award dialog, and redraws when awards are saved. SizeElement stacks the
 * description below the title, so the text must be set before sizing.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace SellaTro
{
    public class CS_ExperienceElement : BC_CampaignPlayerElement
    {
        #region Variables

        [HeaderAttribute("Experience Specific Components")]

        [SerializeField] private Button AwardXPButton = null;
        [SerializeField] private TextMeshProUGUI AwardXPText = null;
        [SerializeField] private Button ResetXPAwardButton = null;

        [SerializeField] private TextMeshProUGUI TitleText = null;

        [SerializeField] private RectTransform TitleRT = null;

        [SerializeField] private RectTransform DescriptionRT = null;

        /// <summary>
        /// Full award from the XP: option. It keeps its previous value when the option is missing
        /// or empty; a non-numeric value sets it to 0, because TryParse writes 0 on failure.
        /// </summary>
        private int XPToAward = 0;
        /// <summary>
        /// Remaining award from XPLEFT:. When it is below XPToAward, part of the award counts as
        /// given and the reset button is shown.
        /// </summary>
        private int XPToAwardLeft = 0;
        private string CurrentDCName = "";

        /// <summary>
        /// Milestone level filled by reference from the MILESTONE: lookup. PerformResetExperience
        /// writes the milestone back only when this is non-null.
        /// </summary>
        private string MilestoneLevelUp = null;

        #endregion Variables

        #region Base Overrides

        /// <summary>
        /// Size the element with this.
        /// </summary>
        internal override void SizeElement()
        {
            // The title is fitted to its text and the description is moved down by the title's
            // height. Element height is title + description + 135, floored at 115; a 30-high title
            // and a 40-high description give 205.
            TitleRT.sizeDelta = new Vector2(0, TitleText.preferredHeight);
            DescriptionRT.anchoredPosition = new Vector2(DescriptionRT.anchoredPosition.x, TitleRT.sizeDelta.y * -1);
            DescriptionRT.sizeDelta = new Vector2(0, Description.preferredHeight);
            ElementRectTransform.sizeDelta = new Vector2(0, Mathf.Max(TitleText.preferredHeight +
                Description.preferredHeight + 110 + 25, 115));
        }
        
        /// <summary>
        /// Sets up the display.
        /// </summary>
        internal override void SetUpElementDisplay()
        {
            // On a refresh the old listeners are removed first. Otherwise each update would add
            // another copy, and one click would run the action several times.
            if (IsBeingUpdated)
            {
                AwardXPButton.onClick.RemoveAllListeners();
                ResetXPAwardButton.onClick.RemoveAllListeners();
            }

            AwardXPButton.onClick.AddListener(delegate
            {
                if (!CanElementBeActivated()) return;
                OpenXPAwardEngine();
            });
            
            ResetXPAwardButton.onClick.AddListener(delegate
            {
                if (!CanElementBeActivated()) return;
                ResetExperience();
            });
            
            SetExperienceStatus();

        }

        #endregion

        #region Standard Function Calls

        /// <summary>
        /// Sets the Experience Status
        /// </summary>
        public void SetExperienceStatus()
        {
            string Options = "";
            // A null or empty Options becomes one empty entry, so GetOption always receives an
            // array; with no '|', the whole string is a single entry.
            string[] OptionsArray = string.IsNullOrEmpty(ElementData.Options) ? new string[] { "" } : ElementData.Options.Contains("|") ? ElementData.Options.Split('|') : new string[] { ElementData.Options };
            if (CS_CampaignPlayerFunctions.GetOption(OptionsArray, "XPLEFT:", ref Options) && !string.IsNullOrEmpty(Options)) int.TryParse(Options, out XPToAwardLeft);
            if (CS_CampaignPlayerFunctions.GetOption(OptionsArray, "XPDC:", ref Options) && !string.IsNullOrEmpty(Options)) CurrentDCName = Options;
            else CurrentDCName = "";

            TitleText.text = ElementData.Title;
            
            
            // An element is a milestone element when it has a MILESTONE: entry, whatever its
            // value. The label then names a level instead of an XP amount.
            if (CS_CampaignPlayerFunctions.GetOption(OptionsArray, "MILESTONE:", ref MilestoneLevelUp))
            {
                if (CS_CampaignPlayerFunctions.GetOption(OptionsArray, "XP:", ref Options) && !string.IsNullOrEmpty(Options)) int.TryParse(Options, out XPToAward);
                
                if (string.IsNullOrEmpty(Options)) 
                {
                    AwardXPText.text = "<size=14><u>Award</u></size><br>(No Milestone Set)";
                    ResetXPAwardButton.gameObject.SetActive(false);
                }
                else if (XPToAwardLeft < XPToAward) 
                {
                    // XPLEFT below XP means the milestone has already been handed out, so reset is
                    // offered.
                    AwardXPText.text = "<size=14><u>Award</u></size><br>(Milestone Awarded)";
                    ResetXPAwardButton.gameObject.SetActive(true);
                }
                else
                {
                    // An empty or "0" milestone reads as the next level; MILESTONE:5 shows "Level
                    // Up To 5".
                    if (string.IsNullOrEmpty(MilestoneLevelUp) || MilestoneLevelUp == "0") AwardXPText.text = "<size=14><u>Milestone</u></size><br>Next Level Up";
                    else AwardXPText.text = string.Format("<size=14><u>Milestone</u></size><br>Level Up To {0}", MilestoneLevelUp);
                    
                    ResetXPAwardButton.gameObject.SetActive(false);
                }
                
                Description.SetText(ElementData.Text);
            }
            else
            {
                if (CS_CampaignPlayerFunctions.GetOption(OptionsArray, "XP:", ref Options) && !string.IsNullOrEmpty(Options)) int.TryParse(Options, out XPToAward);
                
                // An XP value that is missing or zero is shown as not set, and reset is hidden.
                if (string.IsNullOrEmpty(Options) || XPToAward == 0)
                {
                    AwardXPText.text = "<size=14><u>Award</u></size><br>(No XP Set)";
                    ResetXPAwardButton.gameObject.SetActive(false);
                }
                else if (XPToAwardLeft < XPToAward)
                {
                    // With XP:1000 and XPLEFT:250 this shows 250xp left. {0:n0} adds group
                    // separators, so 1500 prints as 1,500 in cultures that use commas.
                    AwardXPText.text = string.Format("<size=14><u>Award Left</u></size><br>{0:n0}xp", XPToAwardLeft);
                    ResetXPAwardButton.gameObject.SetActive(true);
                }
                else
                {
                    AwardXPText.text = string.Format("<size=14><u>Award</u></size><br>{0:n0}xp", XPToAward);
                    ResetXPAwardButton.gameObject.SetActive(false);
                }
                
                // When a DC name is present, the description is prefixed with it.
                if (string.IsNullOrEmpty(CurrentDCName)) Description.SetText(ElementData.Text);
                else Description.SetText(string.Format("{0} DC<br><size=14>Based Experience</size><br>{1}", CurrentDCName, ElementData.Text));
            }
        }
        
        /// <summary>
        /// On confirmed, resets the Default
        /// </summary>
        private void ResetExperience()
        {
            // Only the dialog's Reset button performs the reset; Cancel does nothing.
            ModalPanelDetails Details = new ModalPanelDetails("Reset Experience Element?", "Are you absolutely sure you want to reset the Experience element:<br>\"" + TitleText.text + "\"?");
            Details.Button1Details = new EventButtonDetails("Cancel", delegate { });
            Details.Button2Details = new EventButtonDetails("Reset", delegate { PerformResetExperience(); });

            CS_DialogModule.DialogController.AskQuestion(Details, true);
        }
        
        /// <summary>
        /// Performs Reset on Experience.
        /// </summary>
        private void PerformResetExperience()
        {
            System.Text.StringBuilder OptionsSB = new System.Text.StringBuilder();
            // Options is rebuilt with XPLEFT equal to XP, which restores the full award; XP 1000,
            // DC "Hard" and no milestone give "XP:1000|XPLEFT:1000|XPDC:Hard|". Any other keys in
            // the old string are dropped.
            OptionsSB.Append("XP:" + XPToAward + "|");
            OptionsSB.Append("XPLEFT:" + XPToAward + "|");
            OptionsSB.Append("XPDC:" + CurrentDCName + "|");
            if(MilestoneLevelUp != null) 
            {
                OptionsSB.Append("MILESTONE:" + MilestoneLevelUp + "|");
            }
            
            ElementData.Options = OptionsSB.ToString();
            // Saved before redrawing, so the reset persists in the campaign element data.
            CS_GlobalData.GlobalDataInstance.CampaignElementsData.SaveJSON();
            
            SetExperienceStatus();
        }
        
        /// <summary>
        /// Opens the XP Award Element.
        /// </summary>
        private void OpenXPAwardEngine()
        {
            // Once XPLEFT is zero or negative, an information box replaces the award dialog.
            if (XPToAwardLeft <= 0)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("There is nothing left to award.", 0);
                return;
            }
            
            ModalPanelDetails Details = new ModalPanelDetails(ElementData.Title, ElementData.Text);
            Details.Button1Details = new EventButtonDetails("Cancel", delegate { });
            Details.Button2Details = new EventButtonDetails("Save Awards", delegate { SetExperienceStatus(); });

            // The element data object is passed along with its ID. Save Awards only calls
            // SetExperienceStatus, which re-reads ElementData.Options, so the label reflects the
            // data as it stands after the dialog.
            CS_DialogGameModule.DialogController.OpenXPAwardEngine(Details, ElementData.ElementID, XPToAward, XPToAwardLeft, MilestoneLevelUp, ElementData);
        }

        #endregion
    }
}
