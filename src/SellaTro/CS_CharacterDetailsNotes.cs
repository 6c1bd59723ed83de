/*
 * Builds the notes page of a character detail view from the current character's note list in the
 * global data. Populate calls DisplayItems twice, first for open notes and then for archived ones,
 * and each call adds a header panel with one item panel per matching note. A running height total
 * is passed by reference through both calls and then stored as PageHeight.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;


using SellaTro.Data;

namespace SellaTro
{
    public class CS_CharacterDetailsNotes : BC_CharacterCreatorDetail
    {
        [Header("Child Class")]
        [SerializeField]
        private VerticalLayoutGroup NotesLayout = null;
        [SerializeField]
        private GameObject NotesHeaderPrefab = null;
        [SerializeField]
        private GameObject NotesItemPrefab = null;

        internal override void SetUpControllers()
        {

        }

        internal override void AlwaysOnOpen()
        {

        }

        internal override void PopulateAndResize()
        {
            Populate();
        }

        internal override bool ValidateDataTable()
        {
            return true;
        }

        internal override void SaveToDataTable()
        {
            if (!Populated)
                return;


        }

        private void Populate()
        {
            // Base height. Each header and each item adds 80, so two open notes and one archived
            // note give 115 + 80 + 160 + 80 + 80 = 515.
            float _Size = 115f;

            DisplayItems(false, "Open" + (CS_GlobalData.GlobalDataInstance.CharacterSingleData.CharacterSingleJSON.CharacterSingleData.NoteData.Count > 0 ? "" : " (None)"), CS_GlobalData.GlobalDataInstance.CharacterSingleData.CharacterSingleJSON.CharacterSingleData.NoteData, ref _Size);
            // Runs after the open section so that the archived header is added below it in the
            // layout.
            DisplayItems(true, "Archived" + (CS_GlobalData.GlobalDataInstance.CharacterSingleData.CharacterSingleJSON.CharacterSingleData.NoteData.Count > 0 ? "" : " (None)"), CS_GlobalData.GlobalDataInstance.CharacterSingleData.CharacterSingleJSON.CharacterSingleData.NoteData, ref _Size);


            PageHeight = _Size;
        }

        private void DisplayItems(bool _Archived, string _Header, List<DS_CharacterSingleJSON.DS_NoteData> _ItemList, ref float _Size)
        {
            // The header's height is counted even when no note matches the section.
            _Size += 80f;
            CS_CharacterDetailsNotesPanel _Panel = Instantiate(NotesHeaderPrefab, NotesLayout.transform).GetComponent<CS_CharacterDetailsNotesPanel>();
            _Panel.NotesText.text = _Header;

            for(int i = 0; i < _ItemList.Count; ++i)
            {
                // A note lands in exactly one of the two sections, chosen by its IsArchived flag.
                if (_ItemList[i].IsArchived == _Archived)
                {
                    _Size += 80f;
                    // Items are parented to their section's header panel, not directly to the
                    // layout group.
                    CS_CharacterDetailsNotesItemPanel _CurrentPanel = Instantiate(NotesItemPrefab, _Panel.transform).GetComponent<CS_CharacterDetailsNotesItemPanel>();
                    _CurrentPanel.ItemText.text = _ItemList[i].Name;
                }
            }
        }
    }
}
