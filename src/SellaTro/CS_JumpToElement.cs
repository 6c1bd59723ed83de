/*
 * A campaign player element that jumps to another chapter, location or area, with an optional peek
 * at the target area. Its options string gives up to three target IDs, which SetUpElementDisplay
 * stores and which both buttons later read; until then they are null. Jump asks for confirmation
 * and offers to save or discard unsaved campaign edits, then loads the target's data and switches
 * scene. Peek reads the campaign areas file and shows the target area's overview, GM note and
 * story text. The static PeekAtArea also serves, with its last flag set, as a check that decides
 * whether the peek button is shown.
 */
using SellaTro.Data;
using SellaTro.Utilities.FileIO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using static SellaTro.CS_GlobalCollections;
using static SellaTro.CS_GlobalConst;
using static SellaTro.CS_GlobalData;
using static SellaTro.CS_CampaignPlayerController;
using static SellaTro.CS_CampaignPlayerFunctions;

namespace SellaTro
{
  public class CS_JumpToElement : BC_CampaignPlayerElement
  {
    #region Enums
    #endregion
    #region Classes
    #endregion
    #region Delegates
    #endregion
    #region Actions
    #endregion
    #region Events
    #endregion
    #region Constants
    #endregion
    #region Structs
    #endregion
    #region Inspector Variables
    [Header("Mood Element Specific Components")]
    public Button JumpButton;

    [SerializeField]
    private Button PeekButton = null;

    [SerializeField]
    private RectTransform JumpButtonRect = null;
    [SerializeField]
    private RectTransform PeekButtonRect = null;
    #endregion
    #region Exposed Variables
    /// <summary>
    /// Target IDs read from the JUMPC:, JUMPL: and JUMPA: options, or null when an option is
    /// absent. Which of them hold values decides both what PeekAtArea can show and which scene
    /// JumpTo loads.
    /// </summary>
    private uint? CurrentJumpToChapter = null;
    private uint? CurrentJumpToLocation = null;
    private uint? CurrentJumpToArea = null;
    #endregion
    #region Variables

    #endregion
    #region Properties
    #endregion
    #region Methods

    #region Unity Methods
    #endregion

    #region Main Methods
    /// <summary>
    /// Wires the buttons once the element's asset bundle has loaded, then yields a single frame.
    /// </summary>
    internal override IEnumerator AfterAssetBundleIsLoaded()
    {
      SetUpListeners();

      yield return null;
    }

    private void SetUpListeners()
    {
      // On an update the old handlers are removed first, so repeated setup does not stack
      // duplicate handlers that would each fire on one click.
      if (IsBeingUpdated)
      {
        //Remove All Listeners From Buttons
        JumpButton.onClick.RemoveAllListeners();
        PeekButton.onClick.RemoveAllListeners();
      }

      // With empty element text no handler is added, so clicking either button does nothing.
      if (!String.IsNullOrEmpty(ElementData.Text))
      {
        //Add new Listener to button
        JumpButton.onClick.AddListener(() =>
        {
          // Only "Yes" goes on to the save prompt and the jump; the empty "No" handler just lets
          // the dialog close.
          ModalPanelDetails modalPanelDetails = new ModalPanelDetails("", "Jump To Area<br>\"" + ElementData.Text + "\"?");
          modalPanelDetails.Button1Details = new EventButtonDetails("Yes", () =>
          {
            SaveBeforeJump();
          });
          modalPanelDetails.Button2Details = new EventButtonDetails("No", () =>
          {
          });

          CS_DialogModule.DialogController.AskQuestion(modalPanelDetails, true);
        });

        PeekButton.onClick.AddListener(() =>
        {
          // Peek does nothing while the element cannot be activated.
          if (!CanElementBeActivated()) return;

          PeekAtArea(CurrentJumpToChapter, CurrentJumpToLocation, CurrentJumpToArea);
        });
      }
    }

    /// <summary>
    /// Returns false at once when any of the three IDs is missing. With _CheckPeekExist set, it
    /// returns true as soon as the area is listed and element data exists for it, without looking
    /// at element types. Without the flag it shows a dialog and returns false.
    /// </summary>
    public static bool PeekAtArea(uint? _ChapterID, uint? _LocationID, uint? _AreaID, bool _CheckPeekExist = false)
    {
      bool isPeekDone = false;

      if (!_ChapterID.HasValue || !_LocationID.HasValue || !_AreaID.HasValue)
        return false;

      // Get Name Of Campaign Areas File
      string campaignAreaFilePath = string.Format(__JSON_GAMESET_CAMPAIGN_FILES__ + "CampaignAreas.json", GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
      // The path template is filled with the current game set and campaign IDs; if that file is
      // absent nothing is shown.
      if (CS_UtilitiesFileIO.FileExists(campaignAreaFilePath))
      {
        // Load Campaign Areas Data
        DS_CampaignAreasJSON campaignAreasJSON = JsonUtility.FromJson<DS_CampaignAreasJSON>(CS_UtilitiesFileIO.FileReadAllText(campaignAreaFilePath));
        // Only the first area that matches all three IDs is used, and the break ends the scan
        // there. An unlisted area shows nothing and returns false.
        foreach (DS_CampaignAreasJSON.DS_CampaignAreaData campaignArea in campaignAreasJSON.CampaignAreaData)
        {
          if (campaignArea.ChapterID == _ChapterID && campaignArea.LocationID == _LocationID && campaignArea.AreaID == _AreaID)
          {
            DS_CampaignElementsJSON campaignElementsJSON = GlobalDataInstance.CampaignElementsData.GetElementData(_ChapterID.Value, _LocationID.Value, _AreaID.Value);
            if (campaignElementsJSON != null)
            {
              if (_CheckPeekExist)
                return true;

              StringBuilder areaText = new StringBuilder();
              // Only Overview, GM note and story text elements are added, in file order, each as a
              // bold heading over its text followed by two line breaks; all other element types
              // are skipped.
              foreach(DS_CampaignElementsJSON.DS_CampaignElementData element in campaignElementsJSON.CampaignElementData)
              {
                if(element.ElementType == ENUM_ElementType.Overview)
                {
                  areaText.AppendLine("<style=GMBold><size=24>Overview:</size></style>");
                  areaText.AppendFormat("<size=18>{0}</size><br><br>", element.Text);
                } 
                else if (element.ElementType == ENUM_ElementType.GMNote)
                {
                  areaText.AppendLine("<style=GMBold><size=24>GM Note:</size></style>");
                  areaText.AppendFormat("<size=18>{0}</size><br><br>", element.Text);
                }
                else if (element.ElementType == ENUM_ElementType.StoryText)
                {
                  areaText.AppendLine("<style=GMBold><size=24>Story Text:</size></style>");
                  areaText.AppendFormat("<size=18>{0}</size><br><br>", element.Text);
                }
              }

              // If the area holds none of those three types, an information box says there is
              // nothing to peek at.
              if (areaText.Length > 0)
                CS_DialogModule.DialogController.DisplayInformationScroller("Peek Into \"" + campaignArea.Name + "\"", areaText.ToString(), 0);
              else
              {
                if (_CheckPeekExist)
                  return false;

                CS_DialogModule.DialogController.DisplayInformationBox("<b><u>Peek Into \"" + campaignArea.Name + "\"</u></b>" + "<br>There is no peek into information for this area.", 0f);
              }
            }
            else
            {
              // Missing element data for a listed area is reported the same way, or yields false
              // in check mode.
              if (_CheckPeekExist)
                return false;

              CS_DialogModule.DialogController.DisplayInformationBox("<b><u>Peek Into \"" + campaignArea.Name + "\"</u></b>" + "<br>There is no peek into information for this area.", 0f);
            }

            break;
          }
        }
      }

      return isPeekDone;
    }

    internal override void SizeElement()
    {
      // An x delta of 0 makes the width follow the anchors; the height is fixed at 85.
      ElementRectTransform.sizeDelta = new Vector2(0f, 85f);
    }

    internal override void SetUpElementDisplay()
    {
      Description.SetText(ElementData.Text + "<br><size=12>(Jump To)</size>");

      string realOption = "";
      string[] splitOptions;
      // The options are split on '|' into segments, and an empty string becomes one empty segment.
      // For example, "JUMPC:2|JUMPL:5" gives two segments, so no area option is found and
      // CurrentJumpToArea is null.
      if (String.IsNullOrEmpty(ElementData.Options))
        splitOptions = new[] { "" };
      else if (ElementData.Options.Contains("|"))
        splitOptions = ElementData.Options.Split('|');
      else
        splitOptions = new[] { ElementData.Options };

      // realOption is reused by ref across the three lookups. Each value is passed to uint.Parse,
      // so a non-numeric or negative value throws.
      if (GetOption(splitOptions, "JUMPC:", ref realOption))
        CurrentJumpToChapter = uint.Parse(realOption);
      else
        CurrentJumpToChapter = null;

      if (GetOption(splitOptions, "JUMPL:", ref realOption))
        CurrentJumpToLocation = uint.Parse(realOption);
      else
        CurrentJumpToLocation = null;

      if (GetOption(splitOptions, "JUMPA:", ref realOption))
        CurrentJumpToArea = uint.Parse(realOption);
      else
        CurrentJumpToArea = null;

      // The peek button appears only when a check-mode PeekAtArea finds the area and element data
      // for the target.
      PeekButton.gameObject.SetActive(PeekAtArea(CurrentJumpToChapter, CurrentJumpToLocation, CurrentJumpToArea, true));           
    }

    /// <summary>
    /// The layout depends on designer mode and on whether the peek button is active. That active
    /// state is set by SetUpElementDisplay, so the layout is only right if that method has already
    /// run.
    /// </summary>
    internal override void SetDesigner()
    {
      base.SetDesigner();

      if (DesignerMode)
      {
        if (PeekButton.gameObject.activeSelf)
        {
          // With the peek button shown, the jump button is narrowed and shifted left, and the peek
          // button takes the right-hand slot.
          JumpButtonRect.transform.localPosition = new Vector3(-28.31f, -42.5f, 0f);
          JumpButtonRect.anchoredPosition = new Vector2(-28.31f, 0f);
          JumpButtonRect.sizeDelta = new Vector2(-156.62f, -20f);

          PeekButtonRect.transform.localPosition = new Vector3(343.5f, -42.5f, 0f);
          PeekButtonRect.anchoredPosition = new Vector2(-40f, 0f);
          PeekButtonRect.sizeDelta = new Vector2(65f, -20f);
        }
        else
        {
          // Without the peek button, the jump button is centred and spans more of the row.
          JumpButtonRect.transform.localPosition = new Vector3(0f, -42.5f, 0f);
          JumpButtonRect.anchoredPosition = new Vector2(0f, 0f);
          JumpButtonRect.sizeDelta = new Vector2(-100f, -20f);
        }
      }
      else
      {
        if (PeekButton.gameObject.activeSelf)
        {
          JumpButtonRect.transform.localPosition = new Vector3(-14.34f, -42.5f, 0f);
          JumpButtonRect.anchoredPosition = new Vector2(-14.34f, 0f);
          JumpButtonRect.sizeDelta = new Vector2(-128.69f, -20f);

          PeekButtonRect.transform.localPosition = new Vector3(373.5f, -42.5f, 0f);
          PeekButtonRect.anchoredPosition = new Vector2(-10f, 0f);
          PeekButtonRect.sizeDelta = new Vector2(65f, -20f);
        }
        else
        {
          JumpButtonRect.transform.localPosition = new Vector3(20f, -42.5f, 0f);
          JumpButtonRect.anchoredPosition = new Vector2(20f, 0f);
          JumpButtonRect.sizeDelta = new Vector2(-60f, -20f);
        }
      }
    }
    /// <summary>
    /// With unsaved changes, the user can choose among three answers. Cancel does nothing. "No
    /// Thanks" reloads elements, loot and encounters from JSON and so drops the edits. "Yes Please"
    /// saves all three. Both of these clear IsDirty before calling this method again, so the second
    /// call goes straight to JumpTo; without the reset the question would repeat.
    /// </summary>
    private void SaveBeforeJump()
    {
      // If There Are Unsaved Changes
      if(IsDirty)
      {
        // Setup Question
        ModalPanelDetails modalPanelDetails = new ModalPanelDetails("", "You have made some changes. Do you want to save them?");
        modalPanelDetails.Button1Details = new EventButtonDetails("Cancel", () =>
        {
        });
        modalPanelDetails.Button2Details = new EventButtonDetails("No Thanks", () =>
        {
          // Reload Campaign Data
          GlobalDataInstance.CampaignElementsData.LoadJSON();
          GlobalDataInstance.CampaignLootData.LoadJSON();
          GlobalDataInstance.CampaignEncountersData.LoadJSON();

          IsDirty = false;
          SaveBeforeJump();
        });
        modalPanelDetails.Button3Details = new EventButtonDetails("Yes Please", () =>
        {
          // Save Campaign Data
          GlobalDataInstance.CampaignElementsData.SaveJSON();
          GlobalDataInstance.CampaignLootData.SaveJSON();
          GlobalDataInstance.CampaignEncountersData.SaveJSON();
          IsDirty = false;
          SaveBeforeJump();
        });

        CS_DialogModule.DialogController.AskQuestion(modalPanelDetails, true);
      }
      else 
        StartCoroutine(JumpTo());
    }

    /// <summary>
    /// Does nothing in designer mode. Otherwise it takes the most specific target given. All three
    /// IDs open the campaign player scene. Chapter and location open area selection, chapter alone
    /// opens location selection, and no chapter opens chapter selection. An ID set without its
    /// parent is ignored. For example, chapter 3 with area 7 but no location loads chapter 3 and
    /// opens location selection.
    /// </summary>
    private IEnumerator JumpTo()
    {
      if (DesignerMode)
        yield break;

      if (CurrentJumpToChapter.HasValue && CurrentJumpToLocation.HasValue && CurrentJumpToArea.HasValue)
      {
        // Each load is yielded to completion, so the chapter, location and area data are in place
        // before the scene switch.
        yield return GlobalDataInstance.LoadCampaignChapterData((uint)CurrentJumpToChapter);
        yield return GlobalDataInstance.LoadCampaignLocationData((uint)CurrentJumpToLocation);
        yield return GlobalDataInstance.LoadCampaignAreaData((uint)CurrentJumpToArea);

        CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignPlayer", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
      }
      else if (CurrentJumpToChapter.HasValue && CurrentJumpToLocation.HasValue)
      {
        yield return GlobalDataInstance.LoadCampaignChapterData((uint)CurrentJumpToChapter);
        yield return GlobalDataInstance.LoadCampaignLocationData((uint)CurrentJumpToLocation);

        // The saved game state chooses between the map view and the list view of the selection
        // scene.
        if (GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaMapMode)
          CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignAreaMapSelect", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
        else
          CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignAreaSelection", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
      }
      else if (CurrentJumpToChapter.HasValue)
      {
        yield return GlobalDataInstance.LoadCampaignChapterData((uint)CurrentJumpToChapter);

        if (GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationMapMode)
          CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignLocationMapSelect", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
        else
          CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignLocationSelection", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
      }
      else
      {
        if (GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterMapMode)
          CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignChapterMapSelect", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
        else
          CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignChapterSelection", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
      }

      // Yields one last frame after the scene load has been requested.
      yield return null;
    }
    #endregion

    #region Events Subscribers
    #endregion
    #endregion
  }
}
