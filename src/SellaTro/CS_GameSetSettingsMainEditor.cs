/*
 * Edits the currently loaded game set's image, name, subtitle, description and stats, and writes
 * them into both the single game set data and the matching entry in the game sets list. SetData
 * stores the table data and wires each edit button to a text-input dialog whose confirm callback
 * only writes the typed text back into that editor. PopulateDisplay fills the editors from global
 * single game set data and starts an image load. SaveData, in Edit mode, copies the editors into
 * global data and saves both stores. In every mode it then reloads both from disk, rebuilds the
 * game sets lookup and reports through Finished.
 */
namespace SellaTro
{

    /// <summary>
    /// Provides display of attribute
    /// </summary>
    public class CS_GameSetSettingsMainEditor : BC_GameSetSettingsEditor
    {
        // STORED DATA


        // CLASS VARIABLES


        // PRESENTATION


        [UnityEngine.Header("Rule Specific Fields")]
        [UnityEngine.SerializeField] private UnityEngine.UI.Button GameSetImageButton = null;
        /// <summary>
        /// Target of both the image picked through SelectImage and the current image loaded in
        /// PopulateDisplay.
        /// </summary>
        [UnityEngine.SerializeField] private UnityEngine.UI.Image GameSetImage = null;
        /// <summary>
        /// Gets no click listener in SetData, and PopulateDataForSaving does not copy it back, so
        /// the ID is display only here.
        /// </summary>
        [UnityEngine.SerializeField] private CS_EditWithButton GameSetIDEditor = null;
        [UnityEngine.SerializeField] private CS_EditWithButton GameSetNameEditor = null;
        [UnityEngine.SerializeField] private CS_EditWithButton GameSetSubtitleEditor = null;
        [UnityEngine.SerializeField] private CS_EditWithButton GameSetDescriptionEditor = null;
        [UnityEngine.SerializeField] private CS_EditWithButton GameSetStatsEditor = null;

        // BUILD DISPLAYS --------------------------------------------------

        /// <summary>
        /// Opens the modal dialog
        /// </summary>
        /// <param name="_TableData">Any data only needed when creating a modal from a table</param>
        public override void SetData(SellaTro.Data.DS_RulesReferencesJSON.DS_RulesReferenceIDIntDetailData _TableData)
        {
            // Kept so SaveData can pass OriginalData.Detail to Finished.
            OriginalData = _TableData;

            // SETUP BUTTONS
            GameSetImageButton.onClick.AddListener(() =>
            {
                // string.Format puts the current game set ID into any placeholder in the game set
                // folder constant, with "gsimage.png" added on. The ID is read when the button is
                // clicked. PopulateDisplay builds the same name, so a newly picked image is stored
                // where it is later reloaded from.
                string imageFileName = string.Format(CS_GlobalConst.__JSON_GAMESET__ + "gsimage.png", CS_GlobalData.GlobalDataInstance.GameSetSingleData.GameSetSingleJSON.ID);
                // SelectImage is a coroutine, so the picker opens after its one-frame wait rather
                // than inside the click handler.
                StartCoroutine(SelectImage(GameSetImage, "Pick New Game Set Image", imageFileName));
            });

            // Cancel does nothing. Update Name's string callback sets only the editor, so global
            // data is untouched until SaveData. ContentType.Name makes the TMP input field
            // capitalize each word.
            GameSetNameEditor.InputFieldButton.onClick.AddListener(() =>
            {
                SellaTro.ModalPanelDetails newDetails = new SellaTro.ModalPanelDetails("Change Game Set Name", GameSetNameEditor.GetDisplayText());
                newDetails.Button1Details = new SellaTro.EventButtonDetails("Cancel", () => { });
                newDetails.Button2Details = new SellaTro.EventButtonDetails("Update Name", () => { }, (string x) => { GameSetNameEditor.AssignValues(x); });
                CS_DialogModule.DialogController.GetInput(newDetails, true, TMPro.TMP_InputField.ContentType.Name, TMPro.TMP_InputField.LineType.SingleLine);
            });

            // Same pattern as the name dialog, but with Standard content type, so the text is
            // taken as typed.
            GameSetSubtitleEditor.InputFieldButton.onClick.AddListener(() =>
            {
                SellaTro.ModalPanelDetails newDetails = new SellaTro.ModalPanelDetails("Change Game Set Subtitle", GameSetSubtitleEditor.GetDisplayText());
                newDetails.Button1Details = new SellaTro.EventButtonDetails("Cancel", () => { });
                newDetails.Button2Details = new SellaTro.EventButtonDetails("Update Subtitle", () => { }, (string x) => { GameSetSubtitleEditor.AssignValues(x); });
                CS_DialogModule.DialogController.GetInput(newDetails, true, TMPro.TMP_InputField.ContentType.Standard, TMPro.TMP_InputField.LineType.SingleLine);
            });

            // The description dialog is single line, so the user cannot enter line breaks here.
            GameSetDescriptionEditor.InputFieldButton.onClick.AddListener(() =>
            {
                SellaTro.ModalPanelDetails newDetails = new SellaTro.ModalPanelDetails("Change Game Set Description", GameSetDescriptionEditor.GetDisplayText());
                newDetails.Button1Details = new SellaTro.EventButtonDetails("Cancel", () => { });
                newDetails.Button2Details = new SellaTro.EventButtonDetails("Update Description", () => { }, (string x) => { GameSetDescriptionEditor.AssignValues(x); });
                CS_DialogModule.DialogController.GetInput(newDetails, true, TMPro.TMP_InputField.ContentType.Standard, TMPro.TMP_InputField.LineType.SingleLine);
            });

            // Stats is plain text here, with no numeric content type or checks.
            GameSetStatsEditor.InputFieldButton.onClick.AddListener(() =>
            {
                SellaTro.ModalPanelDetails newDetails = new SellaTro.ModalPanelDetails("Change Game Set Stats", GameSetStatsEditor.GetDisplayText());
                newDetails.Button1Details = new SellaTro.EventButtonDetails("Cancel", () => { });
                newDetails.Button2Details = new SellaTro.EventButtonDetails("Update Stats", () => { }, (string x) => { GameSetStatsEditor.AssignValues(x); });
                CS_DialogModule.DialogController.GetInput(newDetails, true, TMPro.TMP_InputField.ContentType.Standard, TMPro.TMP_InputField.LineType.SingleLine);
            });
        }

        /// <summary>
        /// Populate display with data from the diplay model
        /// </summary>
        protected override void PopulateDisplay()
        {
            // Must match the file name built in the image button handler so the image saved by a
            // pick is the one found on reload.
            string imageFileName = string.Format(CS_GlobalConst.__JSON_GAMESET__ + "gsimage.png", CS_GlobalData.GlobalDataInstance.GameSetSingleData.GameSetSingleJSON.ID);
            // This runs as a coroutine, so the image may appear after the text editors below are
            // already filled.
            StartCoroutine(CS_UtilitiesModule.UtilitiesModuleInstance.GetCurrentImage(GameSetImage, imageFileName, CS_GlobalData.GlobalDataInstance.GameSetSingleData.GameSetSingleJSON.BundleID,
                "gsimage", "freshinstall/ugm_core_fresh_install", "newgameseticon"));

            // Shown for reference only, as the ID is the key PopulateDataForSaving uses to find
            // the list entry.
            GameSetIDEditor.AssignValues(CS_GlobalData.GlobalDataInstance.GameSetSingleData.GameSetSingleJSON.ID);
            GameSetNameEditor.AssignValues(CS_GlobalData.GlobalDataInstance.GameSetSingleData.GameSetSingleJSON.Name);
            GameSetSubtitleEditor.AssignValues(CS_GlobalData.GlobalDataInstance.GameSetSingleData.GameSetSingleJSON.SubTitle);
            GameSetDescriptionEditor.AssignValues(CS_GlobalData.GlobalDataInstance.GameSetSingleData.GameSetSingleJSON.Description);
            GameSetStatsEditor.AssignValues(CS_GlobalData.GlobalDataInstance.GameSetSingleData.GameSetSingleJSON.Stats);
        }

        /// <summary>
        /// Clear display
        /// </summary>
        protected override void ClearDisplay()
        {
            // Only the text editors are cleared, and GameSetImage keeps whatever sprite it had.
            GameSetIDEditor.Clear();
            GameSetNameEditor.Clear();
            GameSetSubtitleEditor.Clear();
            GameSetDescriptionEditor.Clear();
            GameSetStatsEditor.Clear();
        }

        /// <summary>
        /// This typically will disable GameSet and Source options
        /// that are not a part of the standard game set.
        /// IMPORTANT NOTE: DON'T CALL BASE METHOD
        /// </summary>
        protected override void SetWhatIsAvailableForThisGameSet()
        { }

        /// <summary>
        /// Validate controls
        /// </summary>
        protected override bool ValidateData()
        {
            // With no checks, SaveData never stops at validation for this editor.
            return true;
        }

        /// <summary>
        /// Save data from here
        /// </summary>
        protected override void SaveData()
        {
            // VALIDATE DATA
            if (!ValidateData())
                return;

            // UPDATE/SAVE
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit)
            {
                // SAVE
                PopulateDataForSaving();
                // SAVE TO DISK
                CS_GlobalData.GlobalDataInstance.GameSetSingleData.SaveJSON();
                // Both stores are written because PopulateDataForSaving changes the single game
                // set and its copy in the game sets list.
                CS_GlobalData.GlobalDataInstance.GameSetsData.SaveJSON();
            }

            // REBUILD DATA
            CS_GlobalData.GlobalDataInstance.GameSetSingleData.LoadJSON();
            // Reload runs even when nothing was saved, so in a non-Edit mode the in-memory data
            // returns to what is on disk.
            CS_GlobalData.GlobalDataInstance.GameSetsData.LoadJSON();
            // Called after LoadJSON so it works over the freshly loaded GameSetData list.
            CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetsJSON.RebuildLookup();

            // CALL DELEGATES
            Finished?.Invoke(true, OriginalData.Detail);
        }

        /// <summary>
        /// Populate data for saving
        /// </summary>
        protected override void PopulateDataForSaving()
        {
            // The four text fields are copied, and ID stays as loaded because it is the match key
            // below.
            CS_GlobalData.GlobalDataInstance.GameSetSingleData.GameSetSingleJSON.Name = GameSetNameEditor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.GameSetSingleData.GameSetSingleJSON.SubTitle = GameSetSubtitleEditor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.GameSetSingleData.GameSetSingleJSON.Description = GameSetDescriptionEditor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.GameSetSingleData.GameSetSingleJSON.Stats = GameSetStatsEditor.GetDBValue();

            // Linear search for the list entry whose ID matches the current game set, compared
            // with current-culture case-insensitive matching, so "core" matches "CORE".
            for (int i = 0; i < CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetsJSON.GameSetData.Count; i++)
            {
                if (CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetsJSON.GameSetData[i].ID.Equals(CS_GlobalData.GlobalDataInstance.GameSetSingleData.GameSetSingleJSON.ID, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    // The same editor values go into the list entry so list views agree with the
                    // single game set file after both are saved.
                    CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetsJSON.GameSetData[i].Name = GameSetNameEditor.GetDBValue();
                    CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetsJSON.GameSetData[i].SubTitle = GameSetSubtitleEditor.GetDBValue();
                    CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetsJSON.GameSetData[i].Description = GameSetDescriptionEditor.GetDBValue();
                    CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetsJSON.GameSetData[i].Stats = GameSetStatsEditor.GetDBValue();
                    // Only the first matching entry is updated. If none matches, the list is left
                    // unchanged and only the single game set data changes.
                    break;
                }
            }

            // DrillDownSave is empty in this class, so this only keeps the base save sequence.
            DrillDownSave();
        }

        /// <summary>
        /// DO NOT CALL BASE!!!!!  Used to do drill down saving.  Should call other DrillDown methonds of controls under the file and directory levels
        /// </summary>
        protected override void DrillDownSave()
        {
        }

        // MODULE FUNC

        protected System.Collections.IEnumerator SelectImage(UnityEngine.UI.Image _ImageToChange, string _DialogTitle, string _ImageFileName, string _ImageThumbnailFileName = null)
        {
            // Waits for the next fixed update before opening the picker.
            yield return new UnityEngine.WaitForFixedUpdate();

            // On a pick, the chosen path, target image, stored file name and optional thumbnail
            // name (null by default) go to AssignNewImage. Cancelling the picker leaves the image
            // as it was.
            SellaTro.Utilities.FilePickingUtils.CS_UtilitiesFilePicking.FilePicker("Pick New Image", (string _ImagePath) => { CS_UtilitiesModule.UtilitiesModuleInstance.AssignNewImage(_ImagePath, _ImageToChange, _ImageFileName, _ImageThumbnailFileName); }, "", CS_GlobalCollections.ENUM_FilePickerType.Images);
        }
    }
}
