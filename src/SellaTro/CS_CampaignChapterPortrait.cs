using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SellaTro.Utilities.FileIO;
using SellaTro.Utilities.ImageUtils;
using SellaTro.Utilities.FilePickingUtils;
using SellaTro.Data;

namespace SellaTro {
	/// <summary>
	/// The behaviour for my CampaignChapter portrait item class.
	/// </summary>
	/// <seealso cref="BC_Portrait" />
	public class CS_CampaignChapterPortrait : BC_Portrait {

		#region "--------------------OVERRIDES--------------------"

		/// <summary>
		/// Populates the portrait - 'internal' access level only as can be set in any script, returning nothing.
		/// <para>Any specific assignment of UI for this Portrait.</para>
		/// </summary>
		/// <param name="_PortraitImage">The portrait image.</param>
		internal override void PopulatePortrait(Sprite _PortraitImage) {
			// Only mission or quest cards show the campaign-wide mission title; every other card
			// type clears it so a reused tile shows no stale text.
			if (CampaignChapterData.CardType == CS_GlobalCollections.ENUM_CampaignCardTypes.MissionOrQuest) { BottomTitle.text = CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.QuestMissionTitle; } else { BottomTitle.text = ""; }
			Title.text			= CampaignChapterData.Name;
			Description.text	= CampaignChapterData.SubTitle;
			PortraitImage.sprite = _PortraitImage;
			switch (CampaignChapterData.Status) {
			case CS_GlobalCollections.ENUM_CampaignStatus.InDevelopment:
				// Each status label goes above the subtitle, separated by a blank line, or stands
				// alone when the subtitle is empty; Ready adds no label.
				Description.text = string.IsNullOrEmpty(Description.text) ? "<size=20><color=yellow>IN DEVELOPMENT</color></size>" : "<size=20><color=yellow>IN DEVELOPMENT</color></size><br><br>" + Description.text;
				break;
			case CS_GlobalCollections.ENUM_CampaignStatus.NotReady:
				Description.text = string.IsNullOrEmpty(Description.text) ? "<size=20><color=red>NOT READY</color></size>" : "<size=20><color=red>NOT READY</color></size><br><br>" + Description.text;
				break;
			case CS_GlobalCollections.ENUM_CampaignStatus.Ready:
				//Don't show anything for this status
				break;
			case CS_GlobalCollections.ENUM_CampaignStatus.Active:
				Description.text = string.IsNullOrEmpty(Description.text) ? "<size=20><color=green>ACTIVE</color></size>" : "<size=20><color=green>ACTIVE</color></size><br><br>" + Description.text;
				break;
			case CS_GlobalCollections.ENUM_CampaignStatus.Completed:
				Description.text = string.IsNullOrEmpty(Description.text) ? "<size=20><color=grey>COMPLETED</color></size>" : "<size=20><color=grey>COMPLETED</color></size><br><br>" + Description.text;
				break;
			case CS_GlobalCollections.ENUM_CampaignStatus.Archived:
				Description.text = string.IsNullOrEmpty(Description.text) ? "<size=20><color=grey>ARCHIVED</color></size>" : "<size=20><color=grey>ARCHIVED</color></size><br><br>" + Description.text;
				break;
			}
			// The base populate runs last so it sees the final title, description and sprite.
			base.PopulatePortrait(_PortraitImage);
		}

		/// <summary>
		/// Populates the portrait - 'internal' access level only as can be set in any script, returning nothing.
		/// </summary>
		/// <param name="_PortraitImage">The portrait image.</param>
		/// <param name="_ScrollableArea">The scrollable area.</param>
		internal void PopulatePortrait(Sprite _PortraitImage, ScrollRect _ScrollableArea) {
			//Sets local variables for later use
			ScrollableArea = _ScrollableArea;
			// Routes through the override so both overloads fill the tile the same way.
			PopulatePortrait(_PortraitImage);
		}

		/// <summary>
		/// Gets the campaign chapter portrait.
		/// </summary>
		private void GetCampaignChapterPortrait() {
			//Add the full path to the file
			string FileName = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_PORTRAITS__ + "chap_" + CampaignChapterData.ChapterID.ToString() + ".png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
			//Check for existance
			if (CS_UtilitiesFileIO.FileExists(FileName)) { PortraitImage.sprite = CS_UtilitiesImages.LoadImageFromFile(FileName).ConvertToSprite(); }
		}

		/// <summary>
		/// Selects this portrait, returning nothing.
		/// </summary>
		/// <returns>IEnumerator - used so that the calling function can run as a co-routine.</returns>
		protected override IEnumerator SelectPortrait() {
			// The move-left button being visible is how edit mode is detected here, so in edit
			// mode a tap edits the image instead of opening the chapter.
			if (MoveLeftButton.gameObject.activeSelf) {
				//Ask whether to change the portrait image
				ModalPanelDetails _ModelDetails = new ModalPanelDetails("", "Do you want to change the image?");
				// Each answer runs as a callback from the dialog; "No Way" passes an empty action
				// so the dialog only closes.
				_ModelDetails.Button1Details = new EventButtonDetails("Yes Please", () => StartCoroutine(DoFilePicking()));
				// Passing null tells AssignNewImage to delete the saved image and reload whatever
				// portrait remains.
				_ModelDetails.Button2Details = new EventButtonDetails("Remove Image", () => AssignNewImage(null));
				_ModelDetails.Button3Details = new EventButtonDetails("No Way", () => {});
				CS_DialogModule.DialogController.AskQuestion(_ModelDetails, true);
			}
			else {
				//Story text cards only display their text
				if (CampaignChapterData.CardType == CS_GlobalCollections.ENUM_CampaignCardTypes.SimpleStoryText) {
					// Story text cards stop here, so they never store a scroll position, load
					// chapter data or change scene.
					CS_DialogModule.DialogController.DisplayInformationScroller($"<align=\"center\"><b><u>{CampaignChapterData.Name}</u></b></align>\n\n{CampaignChapterData.Description}", 0f);
					yield break;
				}
				//Save the current position into the current game state
				CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterScrollPos = ScrollableArea.horizontalNormalizedPosition;
				//Response to click
				CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowBusyRotator("", false);
				// The chapter data must finish loading before either location scene is loaded,
				// since the busy rotator is only hidden once this yield returns.
				yield return CS_GlobalData.GlobalDataInstance.LoadCampaignChapterData(CampaignChapterData.ChapterID);
				CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideBusyRotator();
				//Carry on to the level?
				if (CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationMapMode) { CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignLocationMapSelect", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true); }
				else { CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignLocationSelection", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true); }
			}
		}

		/// <summary>
		/// Does the file picking.
		/// </summary>
		private IEnumerator DoFilePicking() {
			// Waiting one fixed update before opening the picker lets the dialog that started this
			// coroutine finish its button handling first.
			yield return new WaitForFixedUpdate();
			CS_UtilitiesFilePicking.FilePicker("Pick New Chapter Portrait", (string _ImagePath) => { AssignNewImage(_ImagePath); }, "", CS_GlobalCollections.ENUM_FilePickerType.Images);
		}

		/// <summary>
		/// Assigns the new image.
		/// </summary>
		/// <param name="_NewImage">The new portrait image.</param>
		private void AssignNewImage(string _NewImage) {
			//Add the full path to the file
			string FileName = string.Format($"{CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_PORTRAITS__}chap_" + CampaignChapterData.ChapterID.ToString() + ".png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
			//Check if user wants the image removing
			if (string.IsNullOrEmpty(_NewImage)) {
				//Delete existing image and its meta file (if any) - then revert back to original
				if (CS_UtilitiesFileIO.FileExists(FileName)) { CS_UtilitiesFileIO.FileDelete(FileName); }
				// The .meta file sits beside the image under the same name, so it is removed too
				// and no stale companion is left behind.
				if (CS_UtilitiesFileIO.FileExists(FileName.Replace(".png", ".meta"))) { CS_UtilitiesFileIO.FileDelete(FileName.Replace(".png", ".meta")); }
				//Reload the original
				StartCoroutine(CampaignChapterSelectionController.UpdatePortraitImage(FileName, this, (Sprite x) => { PortraitImage.sprite = x; }));
			}
			else {
				//Check the directory then create it is not there
				if (!CS_UtilitiesFileIO.DirectoryExists(CS_UtilitiesFileIO.FileGetFolderName(FileName))) {  CS_UtilitiesFileIO.DirectoryCreate(CS_UtilitiesFileIO.FileGetFolderName(FileName)); }
				//Save the image to the new location
				CS_UtilitiesImages.SaveAndResizeImageToFile(_NewImage, FileName, Mathf.Min(CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MaxSizeCard_Int, CS_GlobalConst.__IMAGE_MAX_SIZE__));
				//Reload the new image
				StartCoroutine(CampaignChapterSelectionController.UpdatePortraitImage(FileName, this, (Sprite x) => { PortraitImage.sprite = x; }));
			}
		}

		/// <summary>
		/// Move left button press in the Campaigns editing screens
		/// <para>This is a runtime change for the 'CampaignChapterData.DisplayOrder' - so that Campaigns are ordered in a specific order (as chosen by author)</para>
		/// </summary>
		protected override void _MoveLeft() {
			//Swapsies
			if(PreviousPortrait == null) { return; }
			// Only the DisplayOrder values and the on-screen positions are swapped, so each
			// portrait keeps its own chapter data; the base call then updates the neighbour links.
			var TempOrder = CampaignChapterData.DisplayOrder;
			CampaignChapterData.DisplayOrder = ((CS_CampaignChapterPortrait)PreviousPortrait).CampaignChapterData.DisplayOrder;
			((CS_CampaignChapterPortrait)PreviousPortrait).CampaignChapterData.DisplayOrder = TempOrder;
			var cacheRect = PortraitRectTransform.anchoredPosition;
			PortraitRectTransform.anchoredPosition = PreviousPortrait.PortraitRectTransform.anchoredPosition;
			PreviousPortrait.PortraitRectTransform.anchoredPosition = cacheRect;
			base._MoveLeft();
			// The new order is saved before the lookup is rebuilt, so the lookup always reflects
			// what is on disk.
			CS_GlobalData.GlobalDataInstance.CampaignChaptersData.SaveJSON();
			CS_GlobalData.GlobalDataInstance.CampaignChaptersData.CampaignChaptersJSON.RebuildLookup();
		}

		/// <summary>
		/// Move right button press in the Campaigns editing screens
		/// <para>This is a runtime change for the 'CampaignChapterData.DisplayOrder' - so that Campaigns are ordered in a specific order (as chosen by author)</para>
		/// </summary>
		protected override void _MoveRight() {
			//Swapsies
			if(NextPortrait == null) { return; }
			// Mirrors _MoveLeft with the next portrait; a null neighbour means this is the last
			// tile and nothing moves.
			var TempOrder = CampaignChapterData.DisplayOrder;
			CampaignChapterData.DisplayOrder = ((CS_CampaignChapterPortrait)NextPortrait).CampaignChapterData.DisplayOrder;
			((CS_CampaignChapterPortrait)NextPortrait).CampaignChapterData.DisplayOrder = TempOrder;
			var cacheRect = PortraitRectTransform.anchoredPosition;
			PortraitRectTransform.anchoredPosition = NextPortrait.PortraitRectTransform.anchoredPosition;
			NextPortrait.PortraitRectTransform.anchoredPosition = cacheRect;
			base._MoveRight();
			CS_GlobalData.GlobalDataInstance.CampaignChaptersData.SaveJSON();
			CS_GlobalData.GlobalDataInstance.CampaignChaptersData.CampaignChaptersJSON.RebuildLookup();
		}

		/// <summary>
		/// Delete function - a module called from this class.
		/// <para>The role of this module is to manage how the portrait is deleted, on the Edit Mode screen.</para>
		/// </summary>
		protected override void _Delete() {
			// Removal asks twice, and only the second "Yes Please" calls the controller, so one
			// stray tap cannot delete a chapter.
			ModalPanelDetails _ModelDetails1 = new ModalPanelDetails("", "Remove: " + CampaignChapterData.Name + "?");
			_ModelDetails1.Button1Details = new EventButtonDetails("Yes Please", () => {
				ModalPanelDetails _ModelDetails2 = new ModalPanelDetails("", "Are you sure you want to remove: " + CampaignChapterData.Name + "?");
				_ModelDetails2.Button1Details = new EventButtonDetails("Yes Please", () => { CampaignChapterSelectionController.RemoveCampaignChapter(CampaignChapterData); });
				_ModelDetails2.Button2Details = new EventButtonDetails("No Way", () => {});
				CS_DialogModule.DialogController.AskQuestion(_ModelDetails2, true);
			});
			_ModelDetails1.Button2Details = new EventButtonDetails("No Way", () => {});
			CS_DialogModule.DialogController.AskQuestion(_ModelDetails1, true);
		}

		/// <summary>
		/// Change function - a module called from this class.
		/// <para>The role of this module is to manage how the portrait is changed, on the Edit Mode screen.</para>
		/// </summary>
		protected override void _Change() {
			// Editing is handed to the controller, which owns the chapter list.
			CampaignChapterSelectionController.ChangeCampaignChapter(CampaignChapterData);
		}

		/// <summary>
		/// Duplicate function - a module called from this class.
		/// <para>The role of this module is to manage how the portrait is duplicated, on the Edit Mode screen.</para>
		/// </summary>
		protected override void _Duplicate() {
			// Duplication needs one confirmation; the controller creates the copy.
			ModalPanelDetails _ModelDetails = new ModalPanelDetails("", "Duplicate: " + CampaignChapterData.Name + "?");
			_ModelDetails.Button1Details = new EventButtonDetails("Yes Please", () => { CampaignChapterSelectionController.DuplicateCampaignChapter(CampaignChapterData); });
			_ModelDetails.Button2Details = new EventButtonDetails("No Way", () => {});
			CS_DialogModule.DialogController.AskQuestion(_ModelDetails, true);
		}

		/// <summary>
		/// Information function - a module called from this class.
		/// <para>The role of this module is to manage how the portrait displays information, on the Edit Mode screen.</para>
		/// </summary>
		protected override void _Information() {
			// The controller shows the chapter's information.
			CampaignChapterSelectionController.InformationCampaignChapter(CampaignChapterData);
		}

		/// <summary>
		/// Rotates the portrait image.
		/// </summary>
		/// <param name="_RotateClockwise">if set to <c>true</c> [rotate clockwise].</param>
		protected override void _RotateImage(bool _RotateClockwise) {
			// After the base rotation the saved portrait file is reloaded, if it exists, so the
			// tile shows the stored image; when no file exists the sprite is left as it is.
			base._RotateImage(_RotateClockwise);
			GetCampaignChapterPortrait();
		}

		#endregion

		#region "--------------------LOCAL FIELDS--------------------"

		/// <summary>
		/// Campaign chapter data reference field
		/// <para>Local to this instance</para>
		/// </summary>
		internal DS_CampaignChapterJSON.DS_CampaignChapterData CampaignChapterData = null;

		/// <summary>
		/// The campaign chapter selection controller.
		/// </summary>
		internal CS_CampaignChapterSelectionController CampaignChapterSelectionController = null;

		/// <summary>
		/// The scrollable area
		/// </summary>
		private ScrollRect ScrollableArea = null;
		#endregion
	} // class CS_CampaignChapterPortrait
} // namespace SellaTro
