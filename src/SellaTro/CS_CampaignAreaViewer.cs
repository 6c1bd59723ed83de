/*
 * Provides an editor panel for one campaign area record, covering its name, map label, status,
 * card type, portrait and map images, subtitle, description and stats. SetUpComponents builds the
 * two dropdowns and wires every control once. OpenViewer stores the record for the viewer to load,
 * and LoadViewer copies it into the controls and applies the read-only state. Each user edit sets
 * the shared Dirty flag. SaveViewer writes the control values back into the same record object,
 * then saves and re-indexes the campaign area JSON. Images are kept as PNG files whose names are
 * built from the chapter, location and area IDs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using SellaTro.Data;
using SellaTro.Utilities.FileIO;

namespace SellaTro
{
	public class CS_CampaignAreaViewer : BC_Viewer
	{
		//=========================================================================================
		[Header("ReadOnly Components")]
		[SerializeField] private CS_EditWithButton ID								= null;
		[SerializeField] private CS_EditWithButton BaseID							= null;
		[SerializeField] private CS_EditWithButton CampaignID						= null;
		[SerializeField] private CS_EditWithButton CampaignChapterID				= null;
		[SerializeField] private CS_EditWithButton CampaignLocationID				= null;
		[SerializeField] private CS_EditWithButton CampaignAreaID					= null;
		[Header("Child Components")]
		[SerializeField] private CS_ClickableLabel NameLabel						= null;
		[SerializeField] private CS_EditWithButton MapLabel                         = null;
		[SerializeField] private CS_DropDownWithButton StatusDropDown				= null;
		[SerializeField] private CS_DropDownWithButton CardTypeDropDown				= null;
		[SerializeField] private Button IconImageButton                             = null;
		[SerializeField] private Image IconImage                                    = null;
		[SerializeField] private Button IconImageRemoveButton                       = null;
		[SerializeField] private Button MapImageButton                              = null;
		[SerializeField] private Image MapImage                                     = null;
		[SerializeField] private Button MapImageRemoveButton                        = null;
		[SerializeField] private CS_EditWithButton SubTitle                         = null;
		[SerializeField] private CS_EditWithButton Description						= null;
		[SerializeField] private CS_EditWithButton Stats							= null;
		//=========================================================================================
		private List<string> AvailableStatusesDisplayList							= new List<string>();
		private List<int> AvailableStatusesID										= new List<int>();
		private List<string> AvailableCardTypeDisplayList							= new List<string>();
		private List<int> AvailableCardTypeID										= new List<int>();
		/// <summary>
		/// This is the record being edited. OpenViewer sets it, and LoadViewer, SaveViewer and
		/// every image handler read it, so none of them should run before OpenViewer.
		/// </summary>
		private DS_CampaignAreasJSON.DS_CampaignAreaData ViewerData					= null;
		//=========================================================================================
		protected override IEnumerator SetUpComponents()
		{
			// The base coroutine is started but not awaited, so the base setup can still be
			// running while the steps below execute.
			StartCoroutine(base.SetUpComponents());

			// The dropdown options are built before the onValueChanged listeners are added below.
			// Because of this, the value = 0 assignments inside these methods do not set Dirty.
			GenerateAvailableStatuses();
			GenerateAvailableSpecialCardTypes();

			// Clicking the name opens a single-line input dialog seeded with the current name.
			// Cancel does nothing. Update receives the typed text as x, marks the viewer dirty and
			// shows the text on the label. ViewerData.Name is only written in SaveViewer.
			NameLabel.onClickActions = () => 
			{
				ModalPanelDetails modalPanelDetails = new ModalPanelDetails("Change Name",NameLabel.TMProText.text);
				modalPanelDetails.Button1Details = new EventButtonDetails("Cancel", () =>
				{
				});
				modalPanelDetails.Button2Details = new EventButtonDetails("Update", () =>
				{
				}, (x) =>
				{
					Dirty = true;
					NameLabel.TMProText.text = x;
				});
				CS_DialogModule.DialogController.GetInput(modalPanelDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.SingleLine);
			};

			// Now that they Exist, I do not want to trigger the dirty status if I do any manual assignments
			StatusDropDown.DropDownField.onValueChanged.AddListener((_) =>
			{
				Dirty = true;
			});
			CardTypeDropDown.DropDownField.onValueChanged.AddListener((_) =>
			{
				Dirty = true;
			});
			IconImageButton.onClick.AddListener(() =>
			{
				Dirty = true;
				// The file name is the portrait folder constant followed by chap_, loc_ and area_
				// segments. For example, chapter 2, location 3 and area 1 give
				// chap_2_loc_3_area_1.png. The same pattern appears in the remove handler and in
				// LoadViewer, so all three must change together.
				string _ImagePath = CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_PORTRAITS__ + 
									"chap_" + ViewerData.ChapterID.ToString() + 
									"_loc_" + ViewerData.LocationID.ToString() + 
									"_area_" + ViewerData.AreaID.ToString() + ".png";
				// string.Format fills any {0} and {1} placeholders in the folder constant with the
				// current game set ID and campaign ID, in that order.
				string _GameSetID = string.Format(_ImagePath, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
				// SelectImage receives the target Image, the dialog title and the destination path
				// built above.
				StartCoroutine(SelectImage(IconImage, "Pick New Portrait Image", _GameSetID, null));
			});
			IconImageRemoveButton.onClick.AddListener(() =>
			{
				Dirty = true;
				string _ImagePath = CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_PORTRAITS__ +
									"chap_" + ViewerData.ChapterID.ToString() +
									"_loc_" + ViewerData.LocationID.ToString() +
									"_area_" + ViewerData.AreaID.ToString() + ".png";
				string _GameSetID = string.Format(_ImagePath, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
				// The portrait file is deleted only if it exists, so removing an image that was
				// never set does not fail on the delete step.
				if (CS_UtilitiesFileIO.FileExists(_GameSetID)) CS_UtilitiesFileIO.FileDelete(_GameSetID);
				// After deletion, the image is reloaded with empty file, bundle and asset
				// arguments, passing only the game set asset bundle and the name newcampaignicon.
				StartCoroutine(CS_UtilitiesModule.UtilitiesModuleInstance.GetCurrentImage(IconImage, "", "", "",CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle,"newcampaignicon"));
			});
			MapImageButton.onClick.AddListener(() =>
			{
				Dirty = true;
				// This uses the same chap_/loc_/area_ naming as the portrait, but under the maps
				// folder constant. A portrait and a map for the same area therefore share a file
				// name and differ only by folder.
				string _MapPath = CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_MAPS__ +
									"chap_" + ViewerData.ChapterID.ToString() +
									"_loc_" + ViewerData.LocationID.ToString() +
									"_area_" + ViewerData.AreaID.ToString() + ".png";
				string _GameSetID = string.Format(_MapPath, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
				StartCoroutine(SelectImage(MapImage, "Pick New Map Image", _GameSetID, null));
			});
			MapImageRemoveButton.onClick.AddListener(() =>
			{
				Dirty = true;
				string _MapPath = CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_MAPS__ +
									"chap_" + ViewerData.ChapterID.ToString() +
									"_loc_" + ViewerData.LocationID.ToString() +
									"_area_" + ViewerData.AreaID.ToString() + ".png";
				string _GameSetID = string.Format(_MapPath, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
				// This works like the portrait removal: it deletes the map file if present, then
				// reloads through GetCurrentImage with the newcampaignicon name.
				if (CS_UtilitiesFileIO.FileExists(_GameSetID)) CS_UtilitiesFileIO.FileDelete(_GameSetID);
				StartCoroutine(CS_UtilitiesModule.UtilitiesModuleInstance.GetCurrentImage(MapImage, "", "", "", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle, "newcampaignicon"));
			});
			// The map label, subtitle, description and stats editors share one pattern. Each opens
			// an input dialog seeded from GetDisplayText, and only Update changes anything, by
			// setting Dirty and calling AssignValues with the text. SaveViewer later reads the
			// value back with GetDBValue.
			MapLabel.InputFieldButton.onClick.AddListener(() =>
			{
				ModalPanelDetails modalPanelDetails = new ModalPanelDetails("Change Map Label",MapLabel.GetDisplayText());
				modalPanelDetails.Button1Details = new EventButtonDetails("Cancel", () =>
				{
				});
				modalPanelDetails.Button2Details = new EventButtonDetails("Update", () =>
				{
				}, (x) =>
				{
					Dirty = true;
					MapLabel.AssignValues(x);
				});
				CS_DialogModule.DialogController.GetInput(modalPanelDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.SingleLine);
			});
			SubTitle.InputFieldButton.onClick.AddListener(() =>
			{
				ModalPanelDetails modalPanelDetails = new ModalPanelDetails("Change Sub Title",SubTitle.GetDisplayText());
				modalPanelDetails.Button1Details = new EventButtonDetails("Cancel", () =>
				{
				});
				modalPanelDetails.Button2Details = new EventButtonDetails("Update", () =>
				{
				}, (x) =>
				{
					Dirty = true;
					SubTitle.AssignValues(x);
				});
				CS_DialogModule.DialogController.GetInput(modalPanelDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.SingleLine);
			});
			Description.InputFieldButton.onClick.AddListener(() =>
			{
				ModalPanelDetails modalPanelDetails = new ModalPanelDetails("Change Description",Description.GetDisplayText());
				modalPanelDetails.Button1Details = new EventButtonDetails("Cancel", () =>
				{
				});
				modalPanelDetails.Button2Details = new EventButtonDetails("Update", () =>
				{
				}, (x) =>
				{
					Dirty = true;
					Description.AssignValues(x);
				});
				// Description and Stats use MultiLineNewline so that the entered text can contain
				// line breaks. The name, map label and subtitle are limited to a single line.
				CS_DialogModule.DialogController.GetInput(modalPanelDetails,true,TMP_InputField.ContentType.Standard,TMP_InputField.LineType.MultiLineNewline);
			});
			Stats.InputFieldButton.onClick.AddListener(() =>
			{
				ModalPanelDetails modalPanelDetails = new ModalPanelDetails("Change Stats", Stats.GetDisplayText());
				modalPanelDetails.Button1Details = new EventButtonDetails("Cancel", () =>
				{
				});
				modalPanelDetails.Button2Details = new EventButtonDetails("Update", () =>
				{
				}, (x) =>
				{
					Dirty = true;
					Stats.AssignValues(x);
				});
				CS_DialogModule.DialogController.GetInput(modalPanelDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
			});
			yield return null;
		}
		/// <summary>
		/// ViewerData is assigned before OpenViewerInternal because the loading and saving code
		/// reads it directly.
		/// </summary>
		public void OpenViewer(bool _ReadOnly, DS_CampaignAreasJSON.DS_CampaignAreaData _CampaignAreaData, UnityAction _onCloseAction)
		{
			ViewerData = _CampaignAreaData;
			OpenViewerInternal(_ReadOnly, _onCloseAction);
		}
		protected override void SaveViewer()
		{
			// The base save runs first. The record is then updated from the controls and written
			// to disk.
			base.SaveViewer();

			ViewerData.Name = NameLabel.TMProText.text;
			ViewerData.MapLabel = MapLabel.GetDBValue();
			// The dropdown index is mapped back through the parallel ID list. For example, index 3
			// gives AvailableStatusesID[3], which is ENUM_CampaignStatus.Ready, and card type
			// index 2 gives MissionOrQuest.
			ViewerData.Status = (CS_GlobalCollections.ENUM_CampaignStatus)AvailableStatusesID[StatusDropDown.DropDownField.value];
			ViewerData.CardType = (CS_GlobalCollections.ENUM_CampaignCardTypes)AvailableCardTypeID[CardTypeDropDown.DropDownField.value];
			ViewerData.SubTitle = SubTitle.GetDBValue();
			ViewerData.Description = Description.GetDBValue();
			ViewerData.Stats = Stats.GetDBValue();

			// Saving comes before RebuildLookup, so the lookup is rebuilt from the updated and
			// saved data.
			CS_GlobalData.GlobalDataInstance.CampaignAreasData.SaveJSON();
			CS_GlobalData.GlobalDataInstance.CampaignAreasData.CampaignAreasJSON.RebuildLookup();
		}
		protected override void LoadViewer()
		{
			string _ImagePath = CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_PORTRAITS__ +
								"chap_" + ViewerData.ChapterID.ToString() +
								"_loc_" + ViewerData.LocationID.ToString() +
								"_area_" + ViewerData.AreaID.ToString() + ".png";
			// These are the same portrait and map paths that the image buttons build. They are
			// computed here so LoadTheImages can fetch both images.
			string _imageFileName = string.Format(_ImagePath, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
			string _MapImagePath = CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_MAPS__ +
								"chap_" + ViewerData.ChapterID.ToString() +
								"_loc_" + ViewerData.LocationID.ToString() +
								"_area_" + ViewerData.AreaID.ToString() + ".png";
			string _mapImageFileName = string.Format(_MapImagePath, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);

			ID.AssignValues(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID);
			BaseID.AssignValues(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetBaseID);
			CampaignID.AssignValues(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
			CampaignChapterID.AssignValues(ViewerData.ChapterID.ToString());
			CampaignLocationID.AssignValues(ViewerData.LocationID.ToString());
			CampaignAreaID.AssignValues(ViewerData.AreaID.ToString());

			// Image loading runs as its own coroutine, so the rest of LoadViewer does not wait for
			// the images to arrive.
			StartCoroutine(LoadTheImages(_imageFileName, _mapImageFileName));

			// This scans every enum value for the one equal to the record's status, then looks up
			// its position in AvailableStatusesID. If the status is absent from that list, the
			// dropdown keeps its current index, which is 0 after setup.
			foreach (int _loopID in Enum.GetValues(typeof(CS_GlobalCollections.ENUM_CampaignStatus)).Cast<int>())
			{
				if (_loopID == (int)ViewerData.Status)
				{
					// Found the ID in the list of possible IDs.
					for (int _FindDropDownListPotisionLoop = 0; _FindDropDownListPotisionLoop < AvailableStatusesID.Count; _FindDropDownListPotisionLoop++)
					{
						if (AvailableStatusesID[_FindDropDownListPotisionLoop] == _loopID) { StatusDropDown.DropDownField.value = _FindDropDownListPotisionLoop; break; }
					}
				}
			}
			// This is the same lookup for the card type, using AvailableCardTypeID. It covers only
			// Normal, SimpleStoryText and MissionOrQuest.
			foreach (int _loopID in Enum.GetValues(typeof(CS_GlobalCollections.ENUM_CampaignCardTypes)).Cast<int>())
			{
				if (_loopID == (int)ViewerData.CardType)
				{
					// Found the ID in the list of possible IDs.
					for (int _FindDropDownListPotisionLoop = 0; _FindDropDownListPotisionLoop < AvailableCardTypeID.Count; _FindDropDownListPotisionLoop++)
					{
						if (AvailableCardTypeID[_FindDropDownListPotisionLoop] == _loopID) { CardTypeDropDown.DropDownField.value = _FindDropDownListPotisionLoop; break; }
					}
				}
			}

			// The text controls are loaded from the record. These assignments bypass the dialogs,
			// so they do not set Dirty.
			NameLabel.TMProText.text = ViewerData.Name;
			MapLabel.AssignValues(ViewerData.MapLabel);
			SubTitle.AssignValues(ViewerData.SubTitle);
			Description.AssignValues(ViewerData.Description);
			Stats.AssignValues(ViewerData.Stats);

			ID.InputFieldButton.interactable = false;
			BaseID.InputFieldButton.interactable = false;
			CampaignID.InputFieldButton.interactable = false;
			CampaignChapterID.InputFieldButton.interactable = false;
			CampaignLocationID.InputFieldButton.interactable = false;
			CampaignAreaID.InputFieldButton.interactable = false;
			// In read-only mode, the image buttons and editors are disabled, while the two remove
			// buttons are hidden entirely rather than just disabled.
			IconImageButton.interactable = !ReadOnly;
			IconImageRemoveButton.gameObject.SetActive(!ReadOnly);
			MapImageButton.interactable = !ReadOnly;
			MapImageRemoveButton.gameObject.SetActive(!ReadOnly);
			StatusDropDown.DropDownField.interactable = !ReadOnly;
			CardTypeDropDown.DropDownField.interactable = !ReadOnly;
			NameLabel.Interactable = !ReadOnly;
			MapLabel.InputFieldButton.interactable = !ReadOnly;
			SubTitle.InputFieldButton.interactable = !ReadOnly;
			Description.InputFieldButton.interactable = !ReadOnly;
			Stats.InputFieldButton.interactable = !ReadOnly;

			// base.LoadViewer runs after every control has been filled and locked.
			base.LoadViewer();
		}
		//=========================================================================================
		private IEnumerator LoadTheImages(string _ImageFileName, string _MapFileName)
		{
			// The portrait loads first and the map second. The portrait uses its file name without
			// the extension as the asset name inside the record's bundle. The map uses the
			// record's BundleMapImageID instead.
			yield return CS_UtilitiesModule.UtilitiesModuleInstance.GetCurrentImage(IconImage, _ImageFileName, ViewerData.BundleID, CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_ImageFileName), CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle, "newcampaignicon");
			yield return CS_UtilitiesModule.UtilitiesModuleInstance.GetCurrentImage(MapImage, _MapFileName, ViewerData.BundleID, ViewerData.BundleMapImageID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle, "newcampaignicon");
		}
		private void GenerateAvailableStatuses()
		{
			// Both lists and the dropdown options are cleared first, so calling this again does
			// not duplicate entries.
			AvailableStatusesID.Clear();
			AvailableStatusesDisplayList.Clear();
			StatusDropDown.DropDownText.text = "";
			StatusDropDown.DropDownField.ClearOptions();
			// Each line adds an ID and its label together, keeping the two lists aligned.
			// Reordering these lines changes which enum value each dropdown index saves.
			AvailableStatusesID.Add((int)CS_GlobalCollections.ENUM_CampaignStatus.None);						AvailableStatusesDisplayList.Add("None");
			AvailableStatusesID.Add((int)CS_GlobalCollections.ENUM_CampaignStatus.InDevelopment);				AvailableStatusesDisplayList.Add("In Development");
			AvailableStatusesID.Add((int)CS_GlobalCollections.ENUM_CampaignStatus.NotReady);					AvailableStatusesDisplayList.Add("Not Ready");
			AvailableStatusesID.Add((int)CS_GlobalCollections.ENUM_CampaignStatus.Ready);						AvailableStatusesDisplayList.Add("Ready");
			AvailableStatusesID.Add((int)CS_GlobalCollections.ENUM_CampaignStatus.Active);						AvailableStatusesDisplayList.Add("Active");
			AvailableStatusesID.Add((int)CS_GlobalCollections.ENUM_CampaignStatus.Completed);					AvailableStatusesDisplayList.Add("Completed");
			AvailableStatusesID.Add((int)CS_GlobalCollections.ENUM_CampaignStatus.Archived);					AvailableStatusesDisplayList.Add("Archived");
			StatusDropDown.DropDownField.AddOptions(AvailableStatusesDisplayList);
			// This fixes seven status options, with index 0 (None) selected before any record is
			// loaded.
			StatusDropDown.SetUpControl();
			StatusDropDown.DropDownField.value = 0;
			StatusDropDown.RefreshSizes();
		}
		private void GenerateAvailableSpecialCardTypes()
		{
			AvailableCardTypeID.Clear();
			AvailableCardTypeDisplayList.Clear();
			CardTypeDropDown.DropDownText.text = "";
			CardTypeDropDown.DropDownField.ClearOptions();
			// Three card types are listed, with Normal at index 0 as the initial selection.
			AvailableCardTypeID.Add((int)CS_GlobalCollections.ENUM_CampaignCardTypes.Normal);					AvailableCardTypeDisplayList.Add("Normal");
			AvailableCardTypeID.Add((int)CS_GlobalCollections.ENUM_CampaignCardTypes.SimpleStoryText);				AvailableCardTypeDisplayList.Add("Simple Story Text");
			AvailableCardTypeID.Add((int)CS_GlobalCollections.ENUM_CampaignCardTypes.MissionOrQuest);			AvailableCardTypeDisplayList.Add("Mission or Quest");
			// Options are added only after both lists are complete. SetUpControl and RefreshSizes
			// then run with the final option set.
			CardTypeDropDown.DropDownField.AddOptions(AvailableCardTypeDisplayList);
			CardTypeDropDown.SetUpControl();
			CardTypeDropDown.DropDownField.value = 0;
			CardTypeDropDown.RefreshSizes();
		}
		//========================================================================================
	}
}
