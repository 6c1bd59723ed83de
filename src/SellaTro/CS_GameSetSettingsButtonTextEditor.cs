namespace SellaTro
{

    /// <summary>
    /// Provides display of attribute
    /// </summary>
    public class CS_GameSetSettingsButtonTextEditor : BC_GameSetSettingsEditor
    {
        // STORED DATA


        // CLASS VARIABLES


        // PRESENTATION


        [UnityEngine.Header("Rule Specific Fields")]
        [UnityEngine.SerializeField] private CS_EditWithButton GameSet0Editor = null;
        /// <summary>
        /// The four editors map by position to MainCommonButtons[0] to [3]; that list must hold at
        /// least four entries or the index throws.
        /// </summary>
        [UnityEngine.SerializeField] private CS_EditWithButton GameSet1Editor = null;
        [UnityEngine.SerializeField] private CS_EditWithButton GameSet2Editor = null;
        [UnityEngine.SerializeField] private CS_EditWithButton GameSet3Editor = null;

        // BUILD DISPLAYS --------------------------------------------------

        /// <summary>
        /// Opens the modal dialog
        /// </summary>
        /// <param name="_TableData">Any data only needed when creating a modal from a table</param>
        public override void SetData(SellaTro.Data.DS_RulesReferencesJSON.DS_RulesReferenceIDIntDetailData _TableData)
        {
            // OriginalData is used only for the Detail passed to Finished; the button texts come
            // from the global data.
            OriginalData = _TableData;

            // SETUP BUTTONS
            SetupTextButton(GameSet0Editor);
            SetupTextButton(GameSet1Editor);
            SetupTextButton(GameSet2Editor);
            SetupTextButton(GameSet3Editor);
        }

        /// <summary>
        /// Sets up the individual button calls
        /// </summary>
        private void SetupTextButton(CS_EditWithButton _Button)
        {
            // The lambda captures _Button, so each of the four dialogs writes back to the editor
            // that opened it.
            _Button.InputFieldButton.onClick.AddListener(() =>
            {
                SellaTro.ModalPanelDetails newDetails = new SellaTro.ModalPanelDetails("Change Text", _Button.GetDisplayText());
                newDetails.Button1Details = new SellaTro.EventButtonDetails("Cancel", () => { });
                newDetails.Button2Details = new SellaTro.EventButtonDetails("Update Text", () => { }, (string x) => { _Button.AssignValues(x); });
                // ContentType.Name is used for button texts, as for the game set name.
                CS_DialogModule.DialogController.GetInput(newDetails, true, TMPro.TMP_InputField.ContentType.Name, TMPro.TMP_InputField.LineType.SingleLine);
            });
        }

        /// <summary>
        /// Populate display with data from the diplay model
        /// </summary>
        protected override void PopulateDisplay()
        {
            // Shows the current global texts, not a copy kept in OriginalData.
            GameSet0Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonButtons[0]);
            GameSet1Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonButtons[1]);
            GameSet2Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonButtons[2]);
            GameSet3Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonButtons[3]);
        }

        /// <summary>
        /// Clear display
        /// </summary>
        protected override void ClearDisplay()
        {
            GameSet0Editor.Clear();
            GameSet1Editor.Clear();
            GameSet2Editor.Clear();
            GameSet3Editor.Clear();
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
                CS_GlobalData.GlobalDataInstance.RulesReferenceData.SaveJSON();
            }

            // REBUILD DATA
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.LoadJSON();

            // CALL DELEGATES
            Finished?.Invoke(true, OriginalData.Detail);
        }

        /// <summary>
        /// Populate data for saving
        /// </summary>
        protected override void PopulateDataForSaving()
        {
            // Writes straight into the shared JSON object, so the values change in memory even
            // before SaveJSON runs.
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonButtons[0] = GameSet0Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonButtons[1] = GameSet1Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonButtons[2] = GameSet2Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonButtons[3] = GameSet3Editor.GetDBValue();

            // DrillDownSave is empty here, and its note says the base version must not be called.
            DrillDownSave();
        }

        /// <summary>
        /// DO NOT CALL BASE!!!!!  Used to do drill down saving.  Should call other DrillDown methonds of controls under the file and directory levels
        /// </summary>
        protected override void DrillDownSave()
        {
        }
    }
}
