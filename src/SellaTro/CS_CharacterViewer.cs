/*
 * Shows and edits one character. The ID fields are always read-only, while the name, portrait
 * image and roleplay notes are editable unless the viewer is read-only. OpenViewer keeps the
 * caller's record, loads the character's own JSON file into a second record, then hands over to
 * OpenViewerInternal. Each edit sets Dirty. SaveViewer copies ID, name and notes into both
 * records, saves CharactersData, rebuilds its lookup and rewrites the character's JSON file.
 */
using static SellaTro.Data.DS_CharacterSingleJSON;
using SellaTro.Utilities.FileIO;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_CharacterViewer : BC_Viewer
    {
        [Header("ReadOnly Components")]
        [SerializeField] private CS_EditWithButton                  ID                      = null;
        [SerializeField] private CS_EditWithButton                  BaseID                  = null;
        [SerializeField] private CS_EditWithButton                  CharacterID             = null;

        [Header("Child Components")]
        [SerializeField] private CS_ClickableLabel                  NameLabel               = null;
        [SerializeField] private Button                             IconImageButton         = null;
        [SerializeField] private Image                              IconImage               = null;
        [SerializeField] private CS_EditWithButton                  RoleplayDetails         = null;

        /// <summary>
        /// Record passed in by OpenViewer; SaveViewer updates it in place before saving
        /// CharactersData.
        /// </summary>
        private DS_CharacterData                                    ViewerData          = null;
        /// <summary>
        /// Copy loaded from the character's own JSON file; it receives the same edits as
        /// ViewerData, so the two stay in step.
        /// </summary>
        private DS_CharacterData                                    ViewerSingleData    = null;

        protected override IEnumerator SetUpComponents()
        {
            // Started without waiting, so the base setup runs up to its first yield before the
            // listeners below are wired.
            StartCoroutine(base.SetUpComponents());

            NameLabel.onClickActions                    = delegate
            {
                ModalPanelDetails _ModalPanelDetails    = new ModalPanelDetails("Change Name", NameLabel.TMProText.text);
                _ModalPanelDetails.Button1Details       = new EventButtonDetails("Cancel", delegate { });
                _ModalPanelDetails.Button2Details       = new EventButtonDetails("Update", delegate { }, delegate (string x)
                {
                    // Unlike the add-new panel, the name is stored exactly as typed, with no
                    // character filtering or Trim.
                    Dirty                                   = true;
                    NameLabel.TMProText.text                = x;
                });
                CS_DialogModule.DialogController.GetInput(_ModalPanelDetails, true);
            };
            
            IconImageButton.onClick.AddListener(delegate
            {
                // Dirty is set as soon as the picker starts, before any image is chosen.
                Dirty                                       = true;

                // The portrait path is the character JSON path with ".png" instead of ".json" and
                // "char_" replaced by "img_", so an ID "char_bob" gives "img_bob.png" under the
                // __JSON_GAMESET_CHARACTERS__ path.
                string _NewIconImageFilename                = $"{string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)}{ViewerData.CharacterID}.png".ReplaceIgnoreCase("char_", "img_");
                StartCoroutine(SelectImage(IconImage, "Pick New Portrait Image", _NewIconImageFilename));
            });

            RoleplayDetails.InputFieldButton.onClick.AddListener(delegate
            {
                ModalPanelDetails _ModalPanelDetails    = new ModalPanelDetails("Change Roleplay Notes", RoleplayDetails.GetDisplayText());
                _ModalPanelDetails.Button1Details       = new EventButtonDetails("Cancel", delegate { });
                _ModalPanelDetails.Button2Details       = new EventButtonDetails("Update", delegate { }, delegate (string x)
                {
                    Dirty                                   = true;
                    RoleplayDetails.AssignValues(x);
                });
                CS_DialogModule.DialogController.GetInput(_ModalPanelDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            yield return null;
        }

        public void OpenViewer(bool _ReadOnly, DS_CharacterData _CharacterData, UnityAction _onCloseAction)
        {
            ViewerData                                      = _CharacterData;

            // The per-character file is named after the ID in ViewerData, so ViewerData must be
            // assigned first.
            string _JSON_FILENAME                           = $"{string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)}{ViewerData.CharacterID}.json";
            ViewerSingleData                                = JsonUtility.FromJson<DS_CharacterData>(CS_UtilitiesFileIO.FileReadAllText(_JSON_FILENAME));

            OpenViewerInternal(_ReadOnly, _onCloseAction);
        }

        protected override void SaveViewer()
        {
            base.SaveViewer();

            // The file name is built from the ID before the fields below are copied back, so the
            // write goes to the same file that OpenViewer read.
            string _JSON_FILENAME                       = $"{string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)}{ViewerData.CharacterID}.json";

            ViewerData.CharacterID                      = CharacterID.GetDBValue();
            ViewerData.CharacterName                    = NameLabel.TMProText.text;
            ViewerData.PersonalDetails.RoleplayNotes    = RoleplayDetails.GetDBValue();

            ViewerSingleData.CharacterID                = CharacterID.GetDBValue();
            ViewerSingleData.CharacterName              = NameLabel.TMProText.text;
            ViewerSingleData.PersonalDetails.RoleplayNotes = RoleplayDetails.GetDBValue();

            // RebuildLookup runs after the edits have been copied in, so it sees the new name and
            // ID.
            CS_GlobalData.GlobalDataInstance.CharactersData.SaveJSON();
            CS_GlobalData.GlobalDataInstance.CharactersData.CharactersAllJSON.RebuildLookup();
            CS_UtilitiesFileIO.FileWriteAllText(_JSON_FILENAME, JsonUtility.ToJson(ViewerSingleData, true));
        }

        protected override void LoadViewer()
        {
            string _JSON_ICONIMAGE_FILENAME             = $"{string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)}{ViewerData.CharacterID}.png".ReplaceIgnoreCase("char_", "img_");
                
            ID.AssignValues(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID);
            BaseID.AssignValues(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetBaseID);
            CharacterID.AssignValues(ViewerData.CharacterID);

            // Runs as a coroutine, so the portrait may arrive after LoadViewer has returned; the
            // asset bundle name and "newcharactericon" are passed on to GetCurrentImage.
            StartCoroutine(CS_UtilitiesModule.UtilitiesModuleInstance.GetCurrentImage(IconImage, _JSON_ICONIMAGE_FILENAME, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle, CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_JSON_ICONIMAGE_FILENAME), CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle, "newcharactericon"));

            NameLabel.TMProText.text                    = ViewerData.CharacterName;
            RoleplayDetails.AssignValues(ViewerData.PersonalDetails.RoleplayNotes);

            // The three ID fields are never editable here, whether or not the viewer is read-only.
            ID.InputFieldButton.interactable            =
            BaseID.InputFieldButton.interactable        =
            CharacterID.InputFieldButton.interactable   = false;

            // Chained assignment: all three editable controls take the value !ReadOnly.
            IconImageButton.interactable				=
            NameLabel.Interactable					    =
            RoleplayDetails.InputFieldButton.interactable = !ReadOnly;

            // The base load runs only after every control has been filled.
            base.LoadViewer();
        }
    }
}
