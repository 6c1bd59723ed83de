/*
 * Opens a quest in the quest viewer: each click creates the viewer prefab under the dialog
 * controller's transform and passes it this panel's QuestData and CharacterDetailData. The
 * character sheet list is saved when the viewer's completion callback fires.
 */
using SellaTro.Data;
using TMPro;
using UnityEngine.UI;
using UnityEngine;

namespace SellaTro
{
    public class CS_QuestPanel : MonoBehaviour
    {
        #region VARIABLE DEFINITION
        [SerializeField] private Button QuestButton = null;
        [SerializeField] internal TextMeshProUGUI QuestHeader = null;
        [SerializeField] internal TextMeshProUGUI QuestStatus = null;
        [SerializeField] internal TextMeshProUGUI QuestDetails = null;
        [SerializeField][TextArea] private string QuestHelp;
        /// <summary>
        /// QuestData and CharacterDetailData are read when the button is clicked, not in Start, so
        /// they can be assigned after Start has run.
        /// </summary>
        public DS_CharacterSingleJSON.DS_QuestData QuestData = null;
        public DS_CharacterSingleJSON.DS_CharacterDetailData CharacterDetailData = null;
        #endregion

        #region MONO
        private void Start()
        {
            QuestButton.onClick.AddListener(delegate
            {
                GameObject QuestViewerGameObject = Instantiate(CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.QuestViewer, CS_DialogModule.DialogController.transform);
                QuestViewerGameObject.GetComponent<CS_QuestViewer>().OpenViewer(false, QuestData, CharacterDetailData, null, delegate
                { CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON(); });
            });
        }
        #endregion

    }
}
