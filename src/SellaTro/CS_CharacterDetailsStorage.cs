/*
 * Shows one panel for each storage entry of the active character. Each panel is labelled with the
 * storage name and shows its max load, followed by a text entry from the rules reference data.
 * Clicking a panel's max-load field opens an integer dialog whose result updates only that panel.
 * SaveToDataTable later copies each panel's value back into the storage object that Populate
 * linked to the panel. PageHeight grows by a fixed step per storage.
 */
using UnityEngine;
using UnityEngine.UI;


using static SellaTro.CS_DialogModule;

using static SellaTro.CS_GlobalData;

namespace SellaTro
{
    public class CS_CharacterDetailsStorage : BC_CharacterCreatorDetail
    {
        [Header("Child Class")]
        [SerializeField] private VerticalLayoutGroup StorageLayout = null;
        [SerializeField] private GameObject StorageHeaderPrefab = null;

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
            // With Populated false nothing is written, so the storage data stays as it was.
            if (!Populated) return;

            // Panels are looked up as children of the layout at save time, so the write-back
            // covers whatever panels sit there now.
            CS_CharacterDetailsStoragePanel[] _StoragePanelList = StorageLayout.GetComponentsInChildren<CS_CharacterDetailsStoragePanel>();
            for (int _StoragePanelIndex = 0; _StoragePanelIndex < _StoragePanelList.Length; _StoragePanelIndex++)
            {
                _StoragePanelList[_StoragePanelIndex].StorageData.MaxLoad_Int = _StoragePanelList[_StoragePanelIndex].StorageMaxLoad.GetDBValueFloat();
            }
        }

        private void Populate()
        {
            // Height is 115 plus 80 per storage entry. For example, three storages give 115 + 3 ×
            // 80 = 355, and an empty Storage list leaves 115.
            float _PageHeight = 115;
            for (int _StorageIndex = 0; _StorageIndex < GlobalDataInstance.ActiveCharacterNPCSingle.Storage.Count; _StorageIndex++)
            {
                _PageHeight += 80;

                CS_CharacterDetailsStoragePanel _CurrentStoragePanel = Instantiate(StorageHeaderPrefab, StorageLayout.transform).GetComponent<CS_CharacterDetailsStoragePanel>();
                // The panel holds the same storage object as the character's list, which is what
                // lets SaveToDataTable write back through it without searching.
                _CurrentStoragePanel.StorageData = GlobalDataInstance.ActiveCharacterNPCSingle.Storage[_StorageIndex];

                _CurrentStoragePanel.StorageText.text = GlobalDataInstance.ActiveCharacterNPCSingle.Storage[_StorageIndex].StorageName;
                // The first argument is the shown text with the rules-reference suffix appended;
                // the second is the bare number.
                _CurrentStoragePanel.StorageMaxLoad.AssignValues(GlobalDataInstance.ActiveCharacterNPCSingle.Storage[_StorageIndex].MaxLoad_Int.ToString() + GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[2], GlobalDataInstance.ActiveCharacterNPCSingle.Storage[_StorageIndex].MaxLoad_Int.ToString());

                // _CurrentStoragePanel is declared inside the loop body, so each listener captures
                // its own panel rather than the last one created.
                _CurrentStoragePanel.StorageMaxLoad.InputFieldButton.onClick.AddListener(delegate
                {
                    ModalPanelDetails<UnityEngine.Events.UnityAction<int>> _ModalPanelDetails = new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>("", "What do you want to change the Max Load to?<br>New \"Max Storage\" value <color=yellow>{0}</color>" + GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[2]);
                    _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Cancel", delegate { });
                    _ModalPanelDetails.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Change Max Load", delegate (int x)
                    {
                        _CurrentStoragePanel.StorageMaxLoad.AssignValues(x.ToString() + GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[2], x.ToString());
                    });

                    // The dialog starts at the panel's current value and accepts 1 up to
                    // int.MaxValue. Cancel does nothing, and a confirmed value changes only the
                    // panel until SaveToDataTable runs.
                    DialogController.GetQuickIntAdv(_ModalPanelDetails, _CurrentStoragePanel.StorageMaxLoad.GetDBValueInt(), 1, int.MaxValue);
                });
            }

            PageHeight = _PageHeight;
        }
    }
}
