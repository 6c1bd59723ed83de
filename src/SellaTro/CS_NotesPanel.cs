/*
 * Opens a note in the note viewer: each click creates the viewer prefab under the dialog
 * controller's transform and passes it this panel's NoteData and CharacterDetailData. The
 * character sheet list is saved when the viewer's completion callback fires.
 */
using SellaTro.Data;
using TMPro;
using UnityEngine.UI;
using UnityEngine;

namespace SellaTro
{
    public class CS_NotesPanel : MonoBehaviour
    {
        #region VARIABLE DEFINITION
        [SerializeField] private Button NoteButton = null;
        [SerializeField] internal TextMeshProUGUI NoteHeader = null;
        [SerializeField] internal TextMeshProUGUI NoteDetails = null;
        [SerializeField] internal TextMeshProUGUI NoteGM = null;
        [SerializeField][TextArea] private string NoteHelp;
        /// <summary>
        /// NoteData and CharacterDetailData are read when the button is clicked, not in Start, so
        /// they can be assigned after Start has run.
        /// </summary>
        public DS_CharacterSingleJSON.DS_NoteData NoteData=null;
        public DS_CharacterSingleJSON.DS_CharacterDetailData CharacterDetailData = null;
        #endregion

        #region MONO
        private void Start()
        {
            NoteButton.onClick.AddListener(delegate
            {
                GameObject NoteViewerGameObject = Instantiate(CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.NoteViewer, CS_DialogModule.DialogController.transform);
                NoteViewerGameObject.GetComponent<CS_NoteViewer>().OpenViewer(false, NoteData, CharacterDetailData, null, delegate
                { CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON(); });
            });
        }
        #endregion

    }
}
