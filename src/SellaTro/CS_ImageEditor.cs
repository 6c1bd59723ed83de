using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SellaTro.Data;

namespace SellaTro
{
/// <summary>
/// Image editor: title, description, an image from a bundle item or local file, and a flag for
/// showing it to players.
/// </summary>
public class CS_ImageEditor : BC_CampaignEditor
{
   [Header("----- DERIVED CLASS -----")]
   [SerializeField] TMP_InputField TitleInput = null;
   [SerializeField] TMP_InputField DescriptionInput = null;
   [SerializeField] Button ElementImageButton = null;
   [SerializeField] Image ElementImage = null;
   [SerializeField] Toggle SendToPlayers = null;

   string ImageFileName; // use this to temporarily track the new image selected when loading an new image in to the editor

   protected override void LoadExistingElementData()
   {
      StartCoroutine(_LoadExistingElementDataIEnumerator());
   }

   IEnumerator _LoadExistingElementDataIEnumerator()
   {
      ElementData.ElementType = CS_GlobalCollections.ENUM_ElementType.Image;
      GenerateAvailableBundles("campaignpacks", false);

      TitleInput.text = ElementData.Title;
      DescriptionInput.text = ElementData.Text;
      // The full path is rebuilt from the current game set and campaign; PopulateNewElementData
      // strips the same prefix back off.
      ImageFileName = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_IMAGES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID) + ElementData.Image;
      // The send flag is found by substring, so any options containing "SEND_P" turn it on.
      SendToPlayers.isOn = !string.IsNullOrEmpty(ElementData.Options) && ElementData.Options.Contains("SEND_P");

      StartCoroutine(
        CS_UtilitiesModule.UtilitiesModuleInstance.GetCurrentImage
         (ElementImage, // current element image reference
         ImageFileName, // image that is local to this profile
         ElementData.BundleID, // ID of the bundle
         ElementData.BundleItemID, // specific element ID within the bundle
         CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle, // the current gameset's Asset image Bundle
         "newcampaignicon" // name of the image in the bundle for this Editor
         ));

      //Set up the bundle selection
      BundleDropDown.DropDownField.value = 0;

      for (int bidLookup = 0; bidLookup < AvailableBundleID.Count; bidLookup++)
      {
         // Index 0 of the bundle lists is the "none" entry, so a no-match leaves the selection
         // empty.
         if (AvailableBundleID[bidLookup] == ElementData.BundleID)
            BundleDropDown.DropDownField.value = bidLookup;
      }

      if (BundleDropDown.DropDownField.value != 0)
      {
         // Waits for the item list before matching the stored item, since that index only exists
         // once the list is built.
         yield return GenerateAvailableBundleItems(AvailableBundleID[BundleDropDown.DropDownField.value],
            "bundleindex");

         BundleItemDropDown.DropDownField.value = 0;
         for (int bidLookup = 0; bidLookup < AvailableBundleItemID.Count; bidLookup++)
         {
            if (AvailableBundleItemID[bidLookup] == ElementData.BundleItemID)
               BundleItemDropDown.DropDownField.value = bidLookup;
         }
      }
      else
         yield return GenerateAvailableBundleItems("", "bundleindex");

      //Event handling for other bundle selection changes 
      BundleDropDown.DropDownField.onValueChanged.AddListener((_NewBundleID) => {
         // Index 0 means no bundle, so the item list is rebuilt empty.
         if (_NewBundleID != 0)
         {
            StartCoroutine(GenerateAvailableBundleItems(AvailableBundleID[_NewBundleID], "bundleindex"));
         }
         else
         {
            StartCoroutine(GenerateAvailableBundleItems("", "bundleindex"));
         }
      });
      BundleItemDropDown.DropDownField.onValueChanged.AddListener((_) => {
         StartCoroutine(
            CS_UtilitiesModule.UtilitiesModuleInstance.GetCurrentImage
             (ElementImage,
             null,
             AvailableBundleID[BundleDropDown.DropDownField.value],
             AvailableBundleItemID[BundleItemDropDown.DropDownField.value],
             CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle,
             "newcampaignicon"
             ));
      });

      //Handling for manually changing the icon button
      ElementImageButton.onClick.AddListener(() => {
         CS_UtilitiesModule.UtilitiesModuleInstance.SelectElementImage
          (
          ElementImage,
          ElementData.ElementID,
          BundleDropDown,
          BundleItemDropDown,
          "Pick New Image",
          (string _NewImage) =>
          {
             if (!string.IsNullOrEmpty(_NewImage))
                ImageFileName = _NewImage;
             else
                ImageFileName = "";
             // none of the bundle stuff gets set because it's just a file handling only function
          },
          false
          );
      });
   }

   protected override void PopulateNewElementData()
   {
      ElementData.Title = TitleInput.text;
      ElementData.Text = DescriptionInput.text;
      // Either set bundle image OR just the file name
      if (BundleDropDown.DropDownField.value > 0 && BundleItemDropDown.DropDownField.value > 0)
      {
         // Using a selected Basic Image
         ElementData.Image = "";
         ElementData.BundleID = AvailableBundleID[BundleDropDown.DropDownField.value];
         ElementData.BundleItemID = AvailableBundleItemID[BundleItemDropDown.DropDownField.value];
      } else
      {
         // Using a new image
         ElementData.Image = string.IsNullOrEmpty(ImageFileName) ?
         "" :
         ImageFileName.Remove(0, string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_IMAGES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID).Length); // remove the path
         ElementData.BundleID = "";
         ElementData.BundleItemID = "";
      }

      // store any option flags
      ElementData.Options = SendToPlayers.isOn ? "SEND_P" : "";
   }

   protected override void AddApplicableBundleItems(DS_BundlePackIndex _BundleContent)
   {
      // Only the bundle's campaign entries are offered as items, with IDs and display names kept
      // at matching indexes.
      foreach (DS_BundlePackIndex.DS_MoodCommon _CampaignData in _BundleContent.CampaignData)
      {
         AvailableBundleItemID.Add(_CampaignData.ID);
         AvailableBundleItemDisplayList.Add(_CampaignData.Name);
      }
   }
}
}
