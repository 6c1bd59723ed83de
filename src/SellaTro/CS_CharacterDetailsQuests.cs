/*
 * Builds a read-only list of the character's quests, grouped under six headers: five quest
 * statuses and one Archived group. Populate calls DisplayItems once per status in a fixed order
 * and then DisplayItemsArchived. It passes a running height through each call by reference and
 * finally stores that total as PageHeight. Each call makes one header panel under the layout and
 * one item panel under that header for each matching quest.
 */
using SellaTro.Data;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{

    /// <summary>
    /// Child logic for Character details Quests section.
    /// </summary>
    public class CS_CharacterDetailsQuests : BC_CharacterCreatorDetail
    {
        [Header("Child Class")]

        /// <summary>The Quests Layout</summary>
        [SerializeField]
        private VerticalLayoutGroup QuestsLayout = null;

        /// <summary>The Quests Header Prefab</summary>
        [SerializeField]
        private GameObject QuestsHeaderPrefab = null;

        /// <summary>The Quests Item Prefab</summary>
        [SerializeField]
        private GameObject QuestsItemPrefab = null;

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public CS_CharacterDetailsQuests() : base() { }

        #endregion

        /// <summary>
        /// Function to add listeners to controls
        /// </summary>
        internal override void SetUpControllers()
        {
        }

        /// <summary>
        /// Function to add behaviour to always do when opening
        /// </summary>
        internal override void AlwaysOnOpen()
        {
        }

        /// <summary>
        /// Function to populate child items
        /// </summary>
        internal override void PopulateAndResize()
        {
            Populate();
        }

        /// <summary>
        /// Function to validate child items for a data table
        /// </summary>
        /// <returns>True if data table is valid</returns>
        internal override bool ValidateDataTable()
        {
            return true;
        }

        /// <summary>
        /// Function to validate child items to save to the data table
        /// </summary>
        internal override void SaveToDataTable()
        {
            // The section has no editable controls, so saving writes nothing whether or not it was
            // populated.
            if (!Populated)
                return;
        }

        /// <summary>
        /// Function to populate
        /// </summary>
        private void Populate()
        {
            // The running height starts at 115, and each header and each listed quest adds 80. For
            // example, 3 quests listed across the six sections give 115 + 6×80 + 3×80 = 835.
            float _Size = 115.0f;

            // The list is read from CharacterSingleData. The " (None)" suffix is decided by the
            // total quest count, not by how many quests have this status. It is added to every
            // header only when the character has no quests at all.
            DisplayItems(CS_GlobalCollections.ENUM_QuestStatusType.None, $"Open{(CS_GlobalData.GlobalDataInstance.CharacterSingleData.CharacterSingleJSON.CharacterSingleData.QuestData.Count > 0 ? "" : " (None)")}", CS_GlobalData.GlobalDataInstance.CharacterSingleData.CharacterSingleJSON.CharacterSingleData.QuestData, ref _Size);
            DisplayItems(CS_GlobalCollections.ENUM_QuestStatusType.InProgress, $"In Progress{(CS_GlobalData.GlobalDataInstance.CharacterSingleData.CharacterSingleJSON.CharacterSingleData.QuestData.Count > 0 ? "" : " (None)")}", CS_GlobalData.GlobalDataInstance.CharacterSingleData.CharacterSingleJSON.CharacterSingleData.QuestData, ref _Size);
            DisplayItems(CS_GlobalCollections.ENUM_QuestStatusType.Failed, $"Failed{(CS_GlobalData.GlobalDataInstance.CharacterSingleData.CharacterSingleJSON.CharacterSingleData.QuestData.Count > 0 ? "" : " (None)")}", CS_GlobalData.GlobalDataInstance.CharacterSingleData.CharacterSingleJSON.CharacterSingleData.QuestData, ref _Size);
            DisplayItems(CS_GlobalCollections.ENUM_QuestStatusType.OnHold, $"On Hold{(CS_GlobalData.GlobalDataInstance.CharacterSingleData.CharacterSingleJSON.CharacterSingleData.QuestData.Count > 0 ? "" : " (None)")}", CS_GlobalData.GlobalDataInstance.CharacterSingleData.CharacterSingleJSON.CharacterSingleData.QuestData, ref _Size);
            DisplayItems(CS_GlobalCollections.ENUM_QuestStatusType.Completed, $"Completed{(CS_GlobalData.GlobalDataInstance.CharacterSingleData.CharacterSingleJSON.CharacterSingleData.QuestData.Count > 0 ? "" : " (None)")}", CS_GlobalData.GlobalDataInstance.CharacterSingleData.CharacterSingleJSON.CharacterSingleData.QuestData, ref _Size);
            // Archived quests appear only under the final header and never under their status
            // headers, because DisplayItems skips anything marked archived.
            DisplayItemsArchived($"Archived{(CS_GlobalData.GlobalDataInstance.CharacterSingleData.CharacterSingleJSON.CharacterSingleData.QuestData.Count > 0 ? "" : " (None)")}", CS_GlobalData.GlobalDataInstance.CharacterSingleData.CharacterSingleJSON.CharacterSingleData.QuestData, ref _Size);

            // The total includes all six headers even when a section lists no quests.
            PageHeight = _Size;
        }

        /// <summary>
        /// Function to display items
        /// </summary>
        private void DisplayItems(
            CS_GlobalCollections.ENUM_QuestStatusType Status, string _Header, List<DS_CharacterSingleJSON.DS_QuestData> _ItemList,
            ref float _Size)
        {
            // The header is counted before any items, so an empty section still adds 80.
            _Size += 80;

            CS_CharacterDetailsQuestsPanel _QuestHeaderPanel =
                GameObject.Instantiate(
                    QuestsHeaderPrefab, QuestsLayout.transform).GetComponent<CS_CharacterDetailsQuestsPanel>();
            _QuestHeaderPanel.QuestsText.text = _Header;

            for (int i = 0; i < _ItemList.Count; i++)
            {
                // A quest must match the status and must not be archived, so each non-archived
                // quest appears in at most one status section.
                if ((_ItemList[i].Status == Status) && (!_ItemList[i].IsArchived))
                {
                    _Size += 80;

                    // Item panels are made children of the header panel, not of the vertical
                    // layout, so each section's items stay grouped under their own header.
                    CS_CharacterDetailsQuestsItemPanel _QuestItemPanel =
                        GameObject.Instantiate(
                            QuestsItemPrefab, _QuestHeaderPanel.transform).GetComponent<CS_CharacterDetailsQuestsItemPanel>();
                    _QuestItemPanel.ItemText.text = _ItemList[i].Name;
                }
            }
        }

        /// <summary>
        /// Function to display archived items
        /// </summary>
        private void DisplayItemsArchived(string _Header, List<DS_CharacterSingleJSON.DS_QuestData> _ItemList, ref float _Size)
        {
            _Size += 80;

            CS_CharacterDetailsQuestsPanel _QuestHeaderPanel =
                GameObject.Instantiate(
                    QuestsHeaderPrefab, QuestsLayout.transform).GetComponent<CS_CharacterDetailsQuestsPanel>();
            _QuestHeaderPanel.QuestsText.text = _Header;

            for (int i = 0; i < _ItemList.Count; i++)
            {
                // Status is not checked here, so archived quests of every status are gathered into
                // this one section.
                if (_ItemList[i].IsArchived)
                {
                    _Size += 80;

                    CS_CharacterDetailsQuestsItemPanel _QuestItemPanel =
                        GameObject.Instantiate(
                            QuestsItemPrefab, _QuestHeaderPanel.transform).GetComponent<CS_CharacterDetailsQuestsItemPanel>();
                    _QuestItemPanel.ItemText.text = _ItemList[i].Name;
                }
            }
        }
    }
}
