/*
 * Edits a map element's title, description, image and send-to-players flag. Loading runs as a
 * coroutine so it can wait for the bundle item list before it selects the stored bundle item. The
 * image comes either from a file in the campaign images folder or from an asset bundle item chosen
 * in two dropdowns. Saving keeps the bundle choice when both dropdowns are past index 0, and
 * otherwise keeps the file name relative to that folder.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    //--CLASS TO MANAGE EDITING A MAP ELEMENT-->
    public class CS_MapEditor : BC_CampaignEditor
    {
        [Header("----- DERIVED CLASS -----")]
        [SerializeField]
        TMP_InputField TitleInput = null;           //<-- INPUT FIELD TO ALLOW EDITING THE BUTTON TITLE
        [SerializeField]
        TMP_InputField DescriptionInput = null;     //<-- INPUT FIELD TO ALLOW EDITING THE ELEMENT DESCRIPTION
        [SerializeField]
        Button ElementImageButton = null;            //<-- BUTTON TO PICK A DIFFERENT MAP IMAGE
        [SerializeField]
        Image ElementImage = null;
        [SerializeField]
        Toggle SendToPlayers = null;

        /// <summary>
        /// Full path of the file-based image: the formatted campaign images folder followed by the
        /// stored Image name. It is empty when no file image is chosen.
        /// </summary>
        string ImageFileName;

        //--->
        protected override void LoadExistingElementData()
        {
            StartCoroutine(_LoadExistingElementDataIEnumerator());
        }
        IEnumerator _LoadExistingElementDataIEnumerator()
        {
            //--DEFINE ELEMENT TYPE-->
            ElementData.ElementType = CS_GlobalCollections.ENUM_ElementType.Map;

            //-->
            GenerateAvailableBundles("campaignpacks");

            //-POPULATE EXISTING ELEMENT DATA-->
            TitleInput.text = ElementData.Title;
            DescriptionInput.text = ElementData.Text;
            ImageFileName = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_IMAGES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID) + ElementData.Image;
            // The flag is read with Contains, but saving rewrites Options as exactly "SEND_P" or
            // an empty string.
            SendToPlayers.isOn = !string.IsNullOrEmpty(ElementData.Options) && ElementData.Options.Contains("SEND_P");
            StartCoroutine(CS_UtilitiesModule.UtilitiesModuleInstance.GetCurrentImage(ElementImage, ImageFileName,
                                                                                        ElementData.BundleID, ElementData.BundleItemID,
                                                                                        CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle, "newcampaignicon"));

            //-POPULATE USER ASSET BUNDLE-->
            BundleDropDown.DropDownField.value = 0;
            // Index 0 stays selected when the stored bundle ID is not found. If several entries
            // match, the last one wins.
            for (int i = 0; i < AvailableBundleID.Count; i++)
            {
                if (AvailableBundleID[i] == ElementData.BundleID)
                    BundleDropDown.DropDownField.value = i;
            }

            //-DETERMINE BUNDLE AND BUNDLE ITEM-->
            if (BundleDropDown.DropDownField.value != 0)
            {
                // Waits for the item lists of the chosen bundle to be filled before matching the
                // stored item ID against them.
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

            //-LOAD OTHER ASSET BUNDLE DATA-->
            BundleDropDown.DropDownField.onValueChanged.AddListener(delegate (int _NewBundleID)
            {
                // Index 0 means no bundle, so the item list is rebuilt with an empty bundle ID.
                if (_NewBundleID != 0)
                    StartCoroutine(GenerateAvailableBundleItems(AvailableBundleID[_NewBundleID], "bundleindex"));
                else
                    StartCoroutine(GenerateAvailableBundleItems("", "bundleindex"));
            });
            BundleItemDropDown.DropDownField.onValueChanged.AddListener(delegate (int _NewBundleItemID) 
            {
                // Picking a bundle item reloads the preview from the bundle and passes no file
                // name.
                StartCoroutine(CS_UtilitiesModule.UtilitiesModuleInstance.GetCurrentImage(ElementImage, null, 
                                                                                            AvailableBundleID[BundleDropDown.DropDownField.value], 
                                                                                            AvailableBundleItemID[BundleItemDropDown.DropDownField.value],
                                                                                            CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle, "newcampaignicon"));
            });

            //-LETS USER PICK A DIFFERENT IMAGE-->
            ElementImageButton.onClick.AddListener(delegate () {
                // The picker callback stores the chosen file path, or clears it when the result is
                // empty.
                CS_UtilitiesModule.UtilitiesModuleInstance.SelectElementImage(ElementImage, ElementData.ElementID, BundleDropDown, BundleItemDropDown,
                        "Pick New Map Image", delegate (string _NewImage) {

                            if (!string.IsNullOrEmpty(_NewImage))
                                ImageFileName = _NewImage;
                            else
                                ImageFileName = "";

                        }, true);
            });
        }

        //--->
        protected override void PopulateNewElementData()
        {
            //-SAVE EDITABLE FIELDS-->
            ElementData.Title = TitleInput.text;
            ElementData.Text = DescriptionInput.text;

            //-->
            if (BundleDropDown.DropDownField.value > 0 && BundleItemDropDown.DropDownField.value > 0)
            {
                // A bundle image takes over only when both dropdowns are past index 0, and then
                // any file image name is cleared.
                ElementData.Image = "";
                ElementData.BundleID = AvailableBundleID[BundleDropDown.DropDownField.value];
                ElementData.BundleItemID = AvailableBundleItemID[BundleItemDropDown.DropDownField.value];
            }
            else
            {
                // Strips the campaign images folder prefix by its length. Folder prefix +
                // "map.png" stores "map.png", which works only while ImageFileName starts with
                // that same prefix.
                if (string.IsNullOrEmpty(ImageFileName))
                    ElementData.Image = "";
                else
                    ElementData.Image = ImageFileName.Remove(0, string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_IMAGES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID).Length);
                ElementData.BundleID = "";
                ElementData.BundleItemID = "";
            }

            //-->
            ElementData.Options = SendToPlayers.isOn ? "SEND_P" : "";
        }

        protected override void AddApplicableBundleItems(Data.DS_BundlePackIndex _BundleContent)
        {
            // Adds each campaign entry's ID and Name at matching positions in the two parallel
            // lists, so a dropdown index maps back to its ID.
            foreach (Data.DS_BundlePackIndex.DS_MoodCommon _CampBundleData in _BundleContent.CampaignData)
            {
                AvailableBundleItemID.Add(_CampBundleData.ID);
                AvailableBundleItemDisplayList.Add(_CampBundleData.Name);
            }
        }


    }
}
