using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SellaTro.Data;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// BC_CampaignEditor inherits from Unity MonoBehaviour and is the editor dialog for one campaign element. CS_DialogElementEditorModule creates
    /// the dialog and calls OpenElementEditor. Every derived editor fills its controls from ElementData in LoadExistingElementData (new elements
    /// too, they just hold empty data) and writes them back in PopulateNewElementData. Save then inserts a new element into the campaign area
    /// next to the item it was dropped on, or refreshes the existing element, and closes the dialog.
    /// </summary>
    public abstract class BC_CampaignEditor : MonoBehaviour
    {
        #region Variable Declarations
        [Header("----- BASE CLASS -----")]
        [SerializeField]
        protected Button SaveButton = null;
        [SerializeField]
        protected Button CancelButton = null;

        [Header("Bundles")]
        [SerializeField]
        protected CS_DropDownWithButton BundleDropDown = null;
        [SerializeField]
        protected CS_DropDownWithButton BundleItemDropDown = null;

        /// <summary>
        /// Parallel lists behind the two bundle dropdowns: the position in each list is the dropdown index. Index 0 is always the
        /// "nothing selected" row with an empty ID (and 0 as its int data).
        /// </summary>
        protected List<string> AvailableBundleID = new List<string>();
        protected List<string> AvailableBundleItemID = new List<string>();
        protected List<string> AvailableBundleItemDisplayList = new List<string>();
        protected List<int> AvailableBundleItemIntDataList = new List<int>();

        protected DS_CampaignElementsJSON.DS_CampaignElementData ElementData = null;
        /// <summary>
        /// True when the editor was opened for a new element (no existing element on a track).
        /// </summary>
        protected bool NewElement = false;

        private BC_CampaignPlayerElement CampaignPlayerElement = null;
        private GameObject DroppedOnItem = null;
        private bool DropAbove = true;
        #endregion

        /// <summary>
        /// v--table methods defined with the derived class' code.
        /// </summary>
        protected abstract void LoadExistingElementData();
        protected abstract void PopulateNewElementData();
        protected virtual void AddApplicableBundleItems(DS_BundlePackIndex _BundleContent) { }
        protected virtual IEnumerator AdditionalFileSave() { yield return null; }
        protected virtual IEnumerator AfterSave() { yield return null; }

        /// <summary>
        /// Stores the element and where a new one goes, then loads the element into the dialog. A new element gets the current chapter,
        /// location and area and its ElementID here, because editors name their image files and match stored encounter/loot records by it.
        /// </summary>
        public void OpenElementEditor(BC_CampaignPlayerElement _CampaignPlayerElement, GameObject _DroppedOnItem, bool _DropAbove, DS_CampaignElementsJSON.DS_CampaignElementData _ElementData)
        {
            CampaignPlayerElement = _CampaignPlayerElement;
            DroppedOnItem = _DroppedOnItem;
            DropAbove = _DropAbove;
            NewElement = (_CampaignPlayerElement == null);
            ElementData = _ElementData ?? new DS_CampaignElementsJSON.DS_CampaignElementData();

            if (NewElement)
            {
                ElementData.ChapterID = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterID;
                ElementData.LocationID = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationID;
                ElementData.AreaID = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaID;
                if (ElementData.ElementID == 0) ElementData.ElementID = CS_GlobalData.GlobalDataInstance.CampaignAreasData.GetNextElementID();
            }

            LoadExistingElementData();

            SaveButton.onClick.AddListener(() => { SaveButton.interactable = false; StartCoroutine(SaveElement()); });
            CancelButton.onClick.AddListener(() => { Destroy(gameObject); });

            gameObject.SetActive(true);
        }

        /// <summary>
        /// Writes the dialog back into ElementData, runs the derived file saves, then adds the element to the campaign area (new) or refreshes
        /// its display (existing) and closes the dialog.
        /// </summary>
        private IEnumerator SaveElement()
        {
            PopulateNewElementData();
            yield return AdditionalFileSave();
            yield return AfterSave();

            // A blank title shows the element type's default title, as generated elements do.
            if (string.IsNullOrEmpty(ElementData.Title))
                ElementData.Title = CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.GetElementDefaultTitle(ElementData.ElementType);

            if (NewElement)
            {
                // The element goes into the track of the item it was dropped on, above or below it; with no drop target it goes to the end of track 1.
                Transform _Track = (DroppedOnItem != null && DroppedOnItem.transform.parent != null) ? DroppedOnItem.transform.parent : CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.Track1.transform;
                ElementData.Track = _Track == CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.Track3.transform ? 3 : _Track == CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.Track2.transform ? 2 : 1;
                // Order is provisional until ReorderExistingElements renumbers from the sibling positions.
                ElementData.Order = int.MaxValue;
                CS_GlobalData.GlobalDataInstance.CampaignElementsData.CampaignElementsJSON.CampaignElementData.Add(ElementData);

                BC_CampaignPlayerElement _NewElement = Instantiate(CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.GetElementPrefab(ElementData.ElementType), _Track).GetComponent<BC_CampaignPlayerElement>();
                if (DroppedOnItem != null && DroppedOnItem.transform.parent == _Track)
                    _NewElement.transform.SetSiblingIndex(DroppedOnItem.transform.GetSiblingIndex() + (DropAbove ? 0 : 1));
                else
                    _NewElement.transform.SetAsLastSibling();
                _NewElement.ElementData = ElementData;
                _NewElement.SetUpElementDisplay();
                _NewElement.SetDesigner();
                yield return _NewElement.AfterAssetBundleIsLoaded();
            }
            else
            {
                // IsBeingUpdated (set when the edit was opened) makes the element drop its old listeners as it sets up again.
                CampaignPlayerElement.ElementData = ElementData;
                CampaignPlayerElement.SetUpElementDisplay();
                yield return CampaignPlayerElement.AfterAssetBundleIsLoaded();
                CampaignPlayerElement.IsBeingUpdated = false;
            }

            // Renumbers Order from the track positions and resizes the tracks to the new content.
            CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.ReorderExistingElements();
            BC_CampaignPlayerElement.IsDirty = true;
            Destroy(gameObject);
        }

        #region Bundles
        /// <summary>
        /// Lists the installed bundles whose ID starts with the filter (for example "campaignpacks"), or only the current campaign's bundle,
        /// sorted by name after the "No Bundle Selected" row.
        /// </summary>
        protected void GenerateAvailableBundles(string _Filter, bool _OnlyCurrentCampaign = false)
        {
            List<DS_BundlesJSON.DS_BundleData> _AvailableBundles = new List<DS_BundlesJSON.DS_BundleData>();
            string _CurrentCampaignBundle = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle;
            foreach (DS_BundlesJSON.DS_BundleData _Bundle in CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData)
            {
                if (_OnlyCurrentCampaign ? (!string.IsNullOrEmpty(_CurrentCampaignBundle) && _Bundle.BundleID == _CurrentCampaignBundle) : _Bundle.BundleID.StartsWith(_Filter, System.StringComparison.Ordinal))
                    _AvailableBundles.Add(_Bundle);
            }

            List<string> _DisplayList = new List<string>();
            AvailableBundleID.Clear();
            AvailableBundleID.Add(""); _DisplayList.Add("No Bundle Selected");
            foreach (DS_BundlesJSON.DS_BundleData _Bundle in _AvailableBundles.OrderBy(x => x.Name))
            {
                AvailableBundleID.Add(_Bundle.BundleID);
                _DisplayList.Add(string.IsNullOrEmpty(_Bundle.Name) ? _Bundle.BundleID : _Bundle.Name);
            }

            BundleDropDown.DropDownText.text = "";
            BundleDropDown.DropDownField.ClearOptions();
            BundleDropDown.DropDownField.AddOptions(_DisplayList);
            BundleDropDown.SetUpControl();
            BundleDropDown.DropDownField.value = 0;
        }

        /// <summary>
        /// Loads the bundle if it is registered but not yet in memory, reads the named index file from it and lets the derived editor add the
        /// items it offers. An empty ID, "None" or a missing index leaves only the "No Bundle Item Selected" row.
        /// </summary>
        protected IEnumerator GenerateAvailableBundleItems(string _BundleID = "", string _FileIndexName = "bundleindex")
        {
            AvailableBundleItemID.Clear();
            AvailableBundleItemDisplayList.Clear();
            AvailableBundleItemIntDataList.Clear();
            AvailableBundleItemID.Add(""); AvailableBundleItemDisplayList.Add("No Bundle Item Selected"); AvailableBundleItemIntDataList.Add(0);

            if (!string.IsNullOrEmpty(_BundleID) && _BundleID != "None" && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(_BundleID))
            {
                if (CS_GlobalBundles.LoadedAssetBundles[_BundleID].LoadedAssetBundle == null)
                    yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(_BundleID);

                if (CS_GlobalBundles.LoadedAssetBundles[_BundleID].LoadedAssetBundle != null)
                {
                    AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[_BundleID].LoadedAssetBundle.LoadAssetAsync<TextAsset>(_FileIndexName);
                    yield return _BundleRequest;

                    TextAsset _BundleItemJSON = _BundleRequest.asset as TextAsset;
                    if (_BundleItemJSON != null)
                        AddApplicableBundleItems(JsonUtility.FromJson<DS_BundlePackIndex>(_BundleItemJSON.text));
                }
            }

            BundleItemDropDown.DropDownText.text = "";
            BundleItemDropDown.DropDownField.ClearOptions();
            BundleItemDropDown.DropDownField.AddOptions(AvailableBundleItemDisplayList);
            BundleItemDropDown.SetUpControl();
            BundleItemDropDown.DropDownField.value = 0;
        }
        #endregion
    }
}
