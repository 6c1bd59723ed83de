/*
 * Edits a clue element: its title, its text, an image taken either from a campaign image file or
 * from an asset-bundle item, and a flag that sends the clue to players. Loading fills the controls
 * from ElementData, selects the stored bundle, waits for that bundle's item list, selects the
 * stored item, and only then attaches listeners. The image source is decided at save time by the
 * dropdowns: with both set it is the bundle item, otherwise the file name. Options carries only
 * the "SEND_P" marker.
 */
using SellaTro.Data;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_ClueEditor : BC_CampaignEditor
    {
        [HeaderAttribute("----- DERIVED CLASS -----")]
        [SerializeField]
        private TMP_InputField TitleInput = null;

        [SerializeField]
        private TMP_InputField DescriptionInput = null;

        [SerializeField]
        private Button ElementImageButton = null;

        [SerializeField]
        private Image ElementImage = null;

        [SerializeField]
        private Toggle SendToPlayers = null;

        /// <summary>
        /// Holds the full campaign-image path including the game-set and campaign folder prefix;
        /// PopulateNewElementData strips that prefix again before saving.
        /// </summary>
        private string ImageFileName;

        protected override void LoadExistingElementData()
        {
            StartCoroutine(_LoadExistingElementDataIEnumerator());
        }

        private IEnumerator _LoadExistingElementDataIEnumerator()
        {
            ElementData.ElementType = CS_GlobalCollections.ENUM_ElementType.Clue;
            GenerateAvailableBundles("campaignpacks", false);
            TitleInput.text = ElementData.Title;
            DescriptionInput.text = ElementData.Text;
            // If ElementData.Image is empty, this is the prefix alone, which saving turns back
            // into an empty name.
            ImageFileName = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_IMAGES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID) + ElementData.Image;
            // Any Options containing "SEND_P" turns the toggle on; null or empty Options leaves it
            // off.
            SendToPlayers.isOn = (!string.IsNullOrEmpty(ElementData.Options) && ElementData.Options.Contains("SEND_P"));
            StartCoroutine(CS_UtilitiesModule.UtilitiesModuleInstance.GetCurrentImage(
                ElementImage,
                ImageFileName,
                ElementData.BundleID,
                ElementData.BundleItemID,
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle,
                "newcampaignicon"));
            // Picks the bundle whose ID equals the stored one, falling back to 0 ("None") when
            // none matches; with duplicate IDs the last match wins.
            BundleDropDown.DropDownField.value = 0;
            for (int i = 0; i < AvailableBundleID.Count; i++)
            {
                if (AvailableBundleID[i] == ElementData.BundleID)
                    BundleDropDown.DropDownField.value = i;
            }
            if (BundleDropDown.DropDownField.value != 0)
            {
                // Waits for the chosen bundle's item list to be generated before looking up the
                // stored item, since the item IDs exist only once this finishes.
                yield return GenerateAvailableBundleItems(AvailableBundleID[BundleDropDown.DropDownField.value], "bundleindex");
                BundleItemDropDown.DropDownField.value = 0;
                for (int i = 0; i < AvailableBundleItemID.Count; i++)
                {
                    if (AvailableBundleItemID[i] == ElementData.BundleItemID)
                        BundleItemDropDown.DropDownField.value = i;
                }
            } else
            {
                // With no bundle selected, items are generated for an empty bundle ID.
                yield return GenerateAvailableBundleItems("", "bundleindex");
            }
            // Listeners come after the initial selections so loading does not regenerate items or
            // reload the image. A later bundle change rebuilds the item list for the new bundle,
            // or for none at index 0.
            BundleDropDown.DropDownField.onValueChanged.AddListener(delegate (int _NewBundleID) {
                if (_NewBundleID != 0)
                {
                    StartCoroutine(GenerateAvailableBundleItems(AvailableBundleID[_NewBundleID], "bundleindex"));
                } else
                {
                    StartCoroutine(GenerateAvailableBundleItems("", "bundleindex"));
                }
            });
            // Previews the selected bundle item by passing no file name together with the current
            // bundle and item IDs.
            BundleItemDropDown.DropDownField.onValueChanged.AddListener(delegate (int _) {
                StartCoroutine(CS_UtilitiesModule.UtilitiesModuleInstance.GetCurrentImage(
                    ElementImage,
                    null,
                    AvailableBundleID[BundleDropDown.DropDownField.value],
                    AvailableBundleItemID[BundleItemDropDown.DropDownField.value],
                    CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle,
                    "newcampaignicon"));
            });
            // The image picker reports the chosen file through the callback; a null or empty
            // result clears ImageFileName.
            ElementImageButton.onClick.AddListener(delegate {
                CS_UtilitiesModule.UtilitiesModuleInstance.SelectElementImage(
                        ElementImage,
                        ElementData.ElementID,
                        BundleDropDown,
                        BundleItemDropDown,
                        "Pick New Clue Image",
                        delegate (string _NewImage) { 
                            if (!string.IsNullOrEmpty(_NewImage))
                            {
                                ImageFileName = _NewImage;
                            } else
                            {
                                ImageFileName = "";
                            }},
                        false);
            });
        }

        /// <summary>
        /// Copies the controls into ElementData, storing either a file image or a bundle reference
        /// and blanking the other.
        /// </summary>
        protected override void PopulateNewElementData()
        {
            ElementData.Title = TitleInput.text;
            ElementData.Text = DescriptionInput.text;
            // If either dropdown is at "None", the file image is used. The prefix, built exactly
            // as on load, is removed from ImageFileName, so a path of prefix plus "a.png" saves as
            // "a.png".
            if (BundleDropDown.DropDownField.value <= 0 || BundleItemDropDown.DropDownField.value <= 0)
            {
                ElementData.Image = (string.IsNullOrEmpty(ImageFileName)) ? "" : ImageFileName.Remove(0, string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_IMAGES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID).Length);
                ElementData.BundleID = "";
                ElementData.BundleItemID = "";
            } else
            {
                ElementData.Image = "";
                ElementData.BundleID = AvailableBundleID[BundleDropDown.DropDownField.value];
                ElementData.BundleItemID = AvailableBundleItemID[BundleItemDropDown.DropDownField.value];
            }
            ElementData.Options = (SendToPlayers.isOn) ? "SEND_P" : "";
        }

        /// <summary>
        /// Fills this editor's bundle item lists from a bundle pack: each campaign-data entry adds
        /// its ID and name to the parallel item lists at the same index.
        /// </summary>
        protected override void AddApplicableBundleItems(DS_BundlePackIndex _BundleContent)
        {
            foreach (DS_BundlePackIndex.DS_MoodCommon Item in _BundleContent.CampaignData)
            {
                AvailableBundleItemID.Add(Item.ID);
                AvailableBundleItemDisplayList.Add(Item.Name);
            }
        }
    }
}
