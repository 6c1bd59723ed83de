using UnityEngine;
using UnityEngine.Events;
using TMPro;
using SellaTro.Data;

namespace SellaTro
{
    /// <summary>
    /// Dialog for changing the active character's experience; saving may trigger a level check
    /// through the supplied callback.
    /// </summary>
    public class CS_XPChange : BC_SimpleQtyChange
    {
        /* PRIVATE VARIABLES ------------------------------------------------------------------------------------------------------------ */
        UnityAction CheckLevelChange = null; //Event that is triggered when the new and old HD check out different.
        /* CONSTRUCTOR ------------------------------------------------------------------------------------------------------------ */
        /* INITIALIZATION ------------------------------------------------------------------------------------------------------------ */
        /* FUNCTIONS ------------------------------------------------------------------------------------------------------------ */

        public void DisplayDialog(TextMeshProUGUI _Label, UnityAction _CheckLevelChange)
        {
            // The header and format are set before the base display, which may call RefreshDetails
            // with DescriptionFormat.
            DialogHeader.text = "EXPERIENCE (XP) CHANGE";
            DescriptionFormat = "You are changing the Experience value from:\n<color=yellow>{0}</color> "
                + "to <color=yellow>" + "{1}</color>"
                + " (<color={2}>{3}</color>)";

            //Setup the event that should fire when this xp change has completed. This is actually used in a check within the CS_MainStatPanel instance.
            CheckLevelChange = _CheckLevelChange;

            base.DisplayDialog(_Label);
        }

        protected override void SetStartingValues()
        {
            OriginalValue = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Experience;
            NewValue = (DefaultNewValueToZero) ? 0 : OriginalValue;
        }

        protected override void DoSpecificSaves()
        {
            // Experience is never stored below 0.
            NewValue = Mathf.Clamp(NewValue, 0, int.MaxValue);

            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Experience = NewValue;
            // Both the single and list copies of the character are updated so they agree.
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.PersonalDetails.Experience = NewValue;

            LabelToChange.text = string.Format("<color=#FF5A00FF>XP: " + "{0}</color>", CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Experience);

            //Network - If you are a player send your changes to the DM.
            if (CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.Character)
                if (CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance != null && CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count > 0)
                {
                    CS_ConnectedInstructionData ConnectedInstructionData = new CS_ConnectedInstructionData
                    {
                        NetworkID = TNet.TNManager.playerID,
                        CharacterUniqueID = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID,
                        CharacterID = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID,
                        IntArray = new int[] { NewValue }
                    };

                    CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendExperienceChangeByPlayer(ConnectedInstructionData, (CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.CampaignPlayerCharacter));
                }

            //Save indivdual character to the list. Do Not save in a DM situation (This will also disrupt player synchronization.)
            if (CS_GlobalControllers.CharacterSheetMode != CS_GlobalCollections.ENUM_CharacterSheetMode.CampaignPlayerCharacter) //This is the only way to save the NPCs.
            {
                CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                CS_GlobalData.GlobalDataInstance.CharacterALLList.SaveJSON(); //We save this so we can not save when we're running NPCs.
            }

            // Runs after the save, so the level check reads the stored experience.
            CheckLevelChange?.Invoke();
        }

        /* VOID FUNCTIONS ------------------------------------------------------------------------------------------------------------ */
        protected override void RefreshDetails()
        {
            DialogDescription.SetText(string.Format(DescriptionFormat, OriginalValue, NewValue, (NewValue - OriginalValue < 0) ? "red" : "green", (NewValue - OriginalValue)));
        }
        /* LISTENER FUNCTIONS ------------------------------------------------------------------------------------------------------------ */
        /* UTILITY ------------------------------------------------------------------------------------------------------------ */
    }
}
