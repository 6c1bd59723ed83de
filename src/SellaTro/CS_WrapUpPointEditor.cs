/*
 * Edits a campaign wrap-up point by loading its title, text, image source and send-to-players
 * option into the form, then writing them back on save. Loading runs as a coroutine because the
 * bundle item list is awaited before the saved item is searched for in it, and only then are the
 * dropdown and image listeners attached. An image comes either from a campaign image file or from
 * a bundle and bundle item pair, and saving keeps exactly one of the two. ImageFileName carries
 * the full file path between loading, the image picker and saving.
 */
using SellaTro.Data;

using System.Collections;
using System.Collections.Generic;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

using static SellaTro.CS_GlobalCollections;

namespace SellaTro
{
    /* ****************************************************************************************
	Wrap Up Point editor class to control wrap up point data detail entry
	**************************************************************************************** */

    public class CS_WrapUpPointEditor : BC_CampaignEditor
    {
        /// <summary>
        /// Holds the campaign image folder plus the file name while editing. Only the part after
        /// the folder is saved, and an empty value means no file image.
        /// </summary>
        private string ImageFileName;

        #region "Override Methods"

        protected override void LoadExistingElementData()
        {
            // Runs as a coroutine so the nested bundle item generation can be yielded.
            StartCoroutine(_LoadExistingElementDataIEnumerator());
        }

        IEnumerator _LoadExistingElementDataIEnumerator()
        {
            // Sets the element type before the form is filled, whatever value was stored.
            ElementData.ElementType = ENUM_ElementType.WrapUpPoint;

            // Generate Available Targets
            GenerateAvailableBundles("campaignpacks");

            // Set existing field data
            TitleInput.text = ElementData.Title;
            DescriptionInput.text = ElementData.Text;
            // The folder prefix comes from the current game set and campaign IDs.
            // PopulateNewElementData removes a prefix built the same way by its length, so both
            // must see the same IDs.
            ImageFileName = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_IMAGES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID) + ElementData.Image;

            // This is a substring test, so any Options text containing SEND_P turns the toggle on;
            // null or empty leaves it off.
            SendToPlayers.isOn = (!string.IsNullOrEmpty(ElementData.Options) && ElementData.Options.Contains("SEND_P"));

            StartCoroutine(CS_UtilitiesModule.UtilitiesModuleInstance.GetCurrentImage(ElementImage, ImageFileName, ElementData.BundleID, ElementData.BundleItemID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle, "newcampaignicon"));

            // Set dropdown selection from saved IDs
            BundleDropDown.DropDownField.value = 0;
            // Index 0 is the default and is treated below as no bundle. If several entries match,
            // the last one wins.
            for (int i = 0; i < AvailableBundleID.Count; i++)
            {
                if (AvailableBundleID[i] == ElementData.BundleID)
                    BundleDropDown.DropDownField.value = i;
            }

            // Generate Available Bundle Content
            if (BundleDropDown.DropDownField.value != 0)
            {
                // This coroutine is yielded rather than started, so the loop below searches
                // AvailableBundleItemID only after it finishes.
                yield return GenerateAvailableBundleItems(AvailableBundleID[BundleDropDown.DropDownField.value], "bundleindex");
                BundleItemDropDown.DropDownField.value = 0;

                for (int i = 0; i < AvailableBundleItemID.Count; i++)
                {
                    if (AvailableBundleItemID[i] == ElementData.BundleItemID)
                        BundleItemDropDown.DropDownField.value = i;
                }
            }
            else
                yield return GenerateAvailableBundleItems("", "bundleindex");

            // Generate Content Dropdown On Change
            BundleDropDown.DropDownField.onValueChanged.AddListener(delegate (int _NewBundleID)
            {
                // Entry 0 rebuilds with an empty bundle ID, which is the no-bundle state. These
                // listeners are added after the initial selection above, so those programmatic
                // value changes do not trigger them.
                if (_NewBundleID != 0)
                    StartCoroutine(GenerateAvailableBundleItems(AvailableBundleID[_NewBundleID], "bundleindex"));
                else
                    StartCoroutine(GenerateAvailableBundleItems("", "bundleindex"));
            });

            BundleItemDropDown.DropDownField.onValueChanged.AddListener(delegate (int _)
            {
                // Picking a bundle item previews its image from the bundle and passes no file
                // name.
                StartCoroutine(CS_UtilitiesModule.UtilitiesModuleInstance.GetCurrentImage(ElementImage, null, AvailableBundleID[BundleDropDown.DropDownField.value], AvailableBundleItemID[BundleItemDropDown.DropDownField.value], CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle, "newcampaignicon"));
            });

            ElementImageButton.onClick.AddListener(delegate {
                // The callback stores the chosen path, or an empty string when nothing comes back,
                // which saving treats as no file image.
                CS_UtilitiesModule.UtilitiesModuleInstance.SelectElementImage(ElementImage, ElementData.ElementID, BundleDropDown, BundleItemDropDown, "Pick New Wrap Up Image", (string _NewImage) => {
                    if (!string.IsNullOrEmpty(_NewImage))
                        ImageFileName = _NewImage;
                    else
                        ImageFileName = "";
                }, false);
            });
        }

        protected override void PopulateNewElementData()
        {
            ElementData.Title = TitleInput.text;
            ElementData.Text = DescriptionInput.text;

            // Set image file name (drop the campaign folder)
            if (BundleDropDown.DropDownField.value <= 0 || BundleItemDropDown.DropDownField.value <= 0)
            {
                // Either dropdown at index 0 means a file image, so the bundle IDs are cleared.
                // Remove drops as many leading characters as the prefix has, so a 20-character
                // prefix on a 28-character path leaves an 8-character name. A path shorter than
                // the prefix would make Remove throw.
                ElementData.Image = (string.IsNullOrEmpty(ImageFileName)) ? "" : ImageFileName.Remove(0, string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_IMAGES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID).Length);
                ElementData.BundleID = "";
                ElementData.BundleItemID = "";
            }
            else
            {
                // Otherwise the bundle pair is kept and the file image cleared, so saved data
                // never holds both.
                ElementData.Image = "";
                ElementData.BundleID = AvailableBundleID[BundleDropDown.DropDownField.value];
                ElementData.BundleItemID = AvailableBundleItemID[BundleItemDropDown.DropDownField.value];
            }

            // Options is replaced outright, so any other text it held is lost.
            ElementData.Options = (SendToPlayers.isOn ? "SEND_P" : "");
        }

        protected override void AddApplicableBundleItems(Data.DS_BundlePackIndex _BundleContent)
        {
            // Appends each CampaignData entry's ID and name at matching positions, so one dropdown
            // index picks the same entry in both lists. Other pack data is ignored.
            foreach (Data.DS_BundlePackIndex.DS_MoodCommon _PackItem in _BundleContent.CampaignData)
            {
                AvailableBundleItemID.Add(_PackItem.ID);
                AvailableBundleItemDisplayList.Add(_PackItem.Name);
            }
        }

        #endregion

        #region "Unity Editor"

        /// <summary>
        /// Form controls set in the inspector; the code above uses them without null checks.
        /// </summary>
        [Header("----- DERIVED CLASS -----")]
        [SerializeField] private TMP_InputField TitleInput = null;
        [SerializeField] private TMP_InputField DescriptionInput = null;
        [SerializeField] private Button ElementImageButton = null;
        [SerializeField] private Image ElementImage = null;
        [SerializeField] private Toggle SendToPlayers = null;

        #endregion
    }
}
