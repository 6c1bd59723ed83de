/*
 * Lets a user view and edit one non-player character: its name, portrait, roleplay notes and two
 * flags. OpenViewer keeps the given character record, reads that character's own JSON file from
 * the current game set and campaign NPC folder, and then calls OpenViewerInternal. LoadViewer
 * copies the record into the widgets and sets which of them can be used. The edit handlers set
 * Dirty, and SaveViewer copies the widget values into both the record and the per-character data,
 * saves the characters JSON, rebuilds its lookup and rewrites the per-character file.
 */
using SellaTro.Data;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_NPCViewer : BC_Viewer
    {
        #region --- UNITY COMPONENTS ------------------------------------------------
        [Header("ReadOnly Components")]
        [SerializeField] private CS_EditWithButton ID = null;
        [SerializeField] private CS_EditWithButton BaseID = null;
        /// <summary>
        /// Shows the character ID; SaveViewer reads CharacterID back from it, so whatever it holds
        /// becomes the saved ID.
        /// </summary>
        [SerializeField] private CS_EditWithButton NPCID = null;

        [Header("Child Components")]
        [SerializeField] private CS_ClickableLabel NameLabel = null;
        [SerializeField] private Button IconImageButton = null;
        [SerializeField] private Image IconImage = null;
        [SerializeField] private CS_EditWithButton RoleplayDetails = null;
        [SerializeField] private Toggle CanBePlayerCharacer = null;
        [SerializeField] private Toggle IsPreRolledOnlyCharacter = null;
        #endregion

        #region --- VARIABLES -------------------------------------------------------
        /// <summary>
        /// The record handed to OpenViewer; LoadViewer reads from it and SaveViewer writes every
        /// edited field into it before the characters JSON is saved.
        /// </summary>
        private DS_CharacterSingleJSON.DS_CharacterData ViewerData;
        /// <summary>
        /// Contents of the per-character JSON file read in OpenViewer. On save only the ID, name
        /// and roleplay notes are copied into it; the two toggles are stored in ViewerData alone.
        /// </summary>
        private DS_NPCSingleJSON ViewerSingleData;
        #endregion

        #region --- SETUP -----------------------------------------------------------
        protected override IEnumerator SetUpComponents()
        {
            // The base coroutine is started, not yielded, so this one goes on to wire its handlers
            // without waiting for the base setup to finish.
            StartCoroutine(base.SetUpComponents());

            // The dialog opens with the current name. Cancel does nothing, and only Update's input
            // callback changes the label and sets Dirty, so the new name is stored only when
            // SaveViewer runs.
            NameLabel.onClickActions = () =>
            {
                ModalPanelDetails modalPanelDetails = new ModalPanelDetails("Change Name", NameLabel.TMProText.text);
                modalPanelDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                modalPanelDetails.Button2Details = new EventButtonDetails("Update",
                () => { },
                x =>
                {
                    Dirty = true;
                    NameLabel.TMProText.text = x;
                });

                CS_DialogModule.DialogController.GetInput(modalPanelDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.SingleLine);
            };
            IconImageButton.onClick.AddListener(() =>
            {
                Dirty = true;
                // The portrait path is the NPC folder pattern, with the game set and campaign IDs
                // as its format arguments, plus the character ID with "npc_" swapped for "img_"
                // and then ".png". For ID "npc_guard" the file is img_guard.png in that folder.
                // Dirty is set as soon as the button is pressed.
                string imagePath = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_NPCS__ + ViewerData.CharacterID.ReplaceIgnoreCase("npc_", "img_") + ".png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
                StartCoroutine(SelectImage(IconImage, "Pick New Portrait Image", imagePath, null));
            });
            RoleplayDetails.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails modalPanelDetails = new ModalPanelDetails("Change Roleplay Notes", RoleplayDetails.GetDisplayText());
                modalPanelDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                modalPanelDetails.Button2Details = new EventButtonDetails("Update",
                () => { },
                x =>
                {
                    Dirty = true;
                    RoleplayDetails.AssignValues(x);
                });

                // MultiLineNewline lets the notes hold line breaks, unlike the single-line name
                // dialog.
                CS_DialogModule.DialogController.GetInput(modalPanelDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            yield return null;
        }

        public void OpenViewer(bool _ReadOnly, DS_CharacterSingleJSON.DS_CharacterData _NPCData, UnityAction _onCloseAction)
        {
            ViewerData = _NPCData;
            // ViewerData is set first because this path uses its CharacterID. The folder pattern
            // is formatted with the current game set and campaign IDs, and then the ID and ".json"
            // are appended, so "npc_guard" gives npc_guard.json in that folder.
            string filePath = string.Format("{0}{1}{2}", string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_NPCS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID), ViewerData.CharacterID, ".json");
            ViewerSingleData = JsonUtility.FromJson<DS_NPCSingleJSON>(Utilities.FileIO.CS_UtilitiesFileIO.FileReadAllText(filePath));

            OpenViewerInternal(_ReadOnly, _onCloseAction);
        }

        protected override void SaveViewer()
        {
            base.SaveViewer();

            // The path is built before CharacterID is overwritten from NPCID below, so the file
            // rewritten is the one OpenViewer read.
            string filePath = string.Format("{0}{1}{2}", string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_NPCS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID), ViewerData.CharacterID, ".json");

            ViewerData.CharacterID = NPCID.GetDBValue();
            ViewerData.CharacterName = NameLabel.TMProText.text;
            ViewerData.PersonalDetails.RoleplayNotes = RoleplayDetails.GetDBValue();
            ViewerData.IsCanBePlayableCharacter = CanBePlayerCharacer.isOn;
            ViewerData.IsPreRolledOnlyCharacter = IsPreRolledOnlyCharacter.isOn;

            ViewerSingleData.NPCSingleData.CharacterID = NPCID.GetDBValue();
            ViewerSingleData.NPCSingleData.CharacterName = NameLabel.TMProText.text;
            ViewerSingleData.NPCSingleData.PersonalDetails.RoleplayNotes = RoleplayDetails.GetDBValue();

            // The characters JSON is saved and its lookup rebuilt after the record changed, so
            // later lookups see the new ID and name; the per-character file is written last as
            // indented JSON.
            CS_GlobalData.GlobalDataInstance.CharactersData.SaveJSON();
            CS_GlobalData.GlobalDataInstance.CharactersData.CharactersAllJSON.RebuildLookup();

            Utilities.FileIO.CS_UtilitiesFileIO.FileWriteAllText(filePath, JsonUtility.ToJson(ViewerSingleData, true));
        }

        protected override void LoadViewer()
        {
            // This is the same portrait path the icon button builds. Its file name without
            // extension and both asset bundles go to GetCurrentImage along with "newnpcicon".
            string iconImage = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_NPCS__ + ViewerData.CharacterID.ReplaceIgnoreCase("npc_", "img_") + ".png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);

            ID.AssignValues(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID);
            BaseID.AssignValues(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetBaseID);
            NPCID.AssignValues(ViewerData.CharacterID);
            StartCoroutine(CS_UtilitiesModule.UtilitiesModuleInstance.GetCurrentImage(IconImage, iconImage, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle, Utilities.FileIO.CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(iconImage), CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle, "newnpcicon"));
            NameLabel.TMProText.text = ViewerData.CharacterName;
            RoleplayDetails.AssignValues(ViewerData.PersonalDetails.RoleplayNotes);
            CanBePlayerCharacer.isOn = ViewerData.IsCanBePlayableCharacter;
            IsPreRolledOnlyCharacter.isOn = ViewerData.IsPreRolledOnlyCharacter;

            // The three ID fields stay locked even when the viewer is editable; the remaining
            // controls follow ReadOnly, and the base LoadViewer runs only after every widget is
            // filled.
            ID.InputFieldButton.interactable = false;
            BaseID.InputFieldButton.interactable = false;
            NPCID.InputFieldButton.interactable = false;
            IconImageButton.interactable = !ReadOnly;
            NameLabel.Interactable = !ReadOnly;
            RoleplayDetails.InputFieldButton.interactable = !ReadOnly;
            CanBePlayerCharacer.interactable = !ReadOnly;
            IsPreRolledOnlyCharacter.interactable = !ReadOnly;

            base.LoadViewer();
        }
        #endregion
    }
}
