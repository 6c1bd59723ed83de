/*
 * Edits one campaign chapter record in a viewer panel built on BC_Viewer. SetUpComponents fills
 * the status and card-type dropdowns and wires each editable control to either a modal text-input
 * dialog or an image picker, and each of these sets Dirty. OpenViewer stores the record, and it
 * must be set before LoadViewer runs, because LoadViewer reads it to fill the controls, start
 * image loading and enable controls according to ReadOnly. SaveViewer writes the control values
 * back onto ViewerData, saves the chapter JSON and rebuilds its lookup. Parallel ID and display
 * lists map dropdown indices to enum values in both directions.
 */
using SellaTro.Data;
using SellaTro.Utilities.FileIO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using TMPro;

using static SellaTro.CS_DialogModule;

namespace SellaTro
{
	public class CS_CampaignChapterViewer : BC_Viewer
	{
		/// <summary>
		/// These four fields are display-only: LoadViewer fills them and disables their buttons
		/// whatever ReadOnly is.
		/// </summary>
		[Header ("ReadOnly Components")]

		[SerializeField]
		private CS_EditWithButton ID = null;

		[SerializeField]
		private CS_EditWithButton BaseID = null;

		[SerializeField]
		private CS_EditWithButton CampaignID = null;

		[SerializeField]
		private CS_EditWithButton CampaignChapterID = null;

		[Header ("Child Components")]

		[SerializeField]
		private CS_ClickableLabel NameLabel = null;

		[SerializeField]
		private CS_EditWithButton MapLabel = null;

		[Space]

		[SerializeField]
		private CS_DropDownWithButton StatusDropDown = null;

		[SerializeField]
		private CS_DropDownWithButton CardTypeDropDown = null;

		[Space]

		[SerializeField]
		private Button IconImageButton = null;

		[SerializeField]
		private Image IconImage = null;

		[SerializeField]
		private Button MapImageButton = null;

		[SerializeField]
		private Image MapImage = null;

		[Space]

		[SerializeField]
		private CS_EditWithButton SubTitle = null;

		[SerializeField]
		private CS_EditWithButton Description = null;

		[SerializeField]
		private CS_EditWithButton Stats = null;

		// Available

		private List<string> AvailableStatusesDisplayList = new List<string> ();
		/// <summary>
		/// Kept parallel with AvailableStatusesDisplayList, so dropdown index i stands for
		/// AvailableStatusesID[i]; with the order built in GenerateAvailableStatuses, index 3 is
		/// Ready.
		/// </summary>
		private List<int> AvailableStatusesID = new List<int> ();

		private List<string> AvailableCardTypeDisplayList = new List<string> ();
		/// <summary>
		/// Parallel with AvailableCardTypeDisplayList: index 0 is Normal and index 1 is
		/// SimpleStoryText.
		/// </summary>
		private List<int> AvailableCardTypeID = new List<int> ();

		// Internal

		private DS_CampaignChapterJSON.DS_CampaignChapterData ViewerData;

		/// <summary>
		/// The base coroutine is started rather than yielded, so this method does not wait for it.
		/// The dropdowns are filled before their listeners are added, so resetting their value to 0
		/// during generation does not set Dirty.
		/// </summary>
		protected override IEnumerator SetUpComponents ()
		{
			StartCoroutine (base.SetUpComponents ());

			GenerateAvailableStatuses ();
			GenerateAvailableSpecialCardTypes ();

			// The name label takes a single assigned delegate instead of a listener, so assigning
			// it again replaces this handler.
			NameLabel.onClickActions = delegate
			{
				ModalPanelDetails _modalPanelDetails = new ModalPanelDetails (
				_Title: "Change Name",
				_Text: NameLabel.TMProText.text);

				_modalPanelDetails.Button1Details = new EventButtonDetails (
				_buttonText: "Cancel",
				_buttonAction: delegate
				{
				});
				_modalPanelDetails.Button2Details = new EventButtonDetails (
				_buttonText: "Update",
				_buttonActionString: delegate (string x)
				{
					// Only the Update button changes the label and sets Dirty; Cancel leaves both
					// untouched.
					Dirty = true;
					NameLabel.TMProText.text = x;
				},
				_buttonAction: delegate
				{
				});

				DialogController.GetInput (_modalPanelDetails, true);
			};

			StatusDropDown.DropDownField.onValueChanged.AddListener (delegate (int _)
			{
				Dirty = true;
			});

			CardTypeDropDown.DropDownField.onValueChanged.AddListener (delegate (int _)
			{
				Dirty = true;
			});

			IconImageButton.onClick.AddListener (delegate
			{
				// Dirty is set as soon as the button is pressed, before the picker has returned
				// anything.
				Dirty = true;

				// The chapter part is joined to the template first, then string.Format fills the
				// template's placeholders with the current game set and campaign IDs; chapter 7
				// gives a path ending in chap_7.png. LoadViewer builds the same path, so the
				// picked image and the loaded image use one file.
				string _ImageFileName = string.Format (CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_PORTRAITS__ + "chap_" + ViewerData.ChapterID.ToString () + ".png",
				CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID,
				CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);

				StartCoroutine (SelectImage (IconImage, "Pick New Portrait Image", _ImageFileName));
			});

			MapImageButton.onClick.AddListener (delegate
			{
				Dirty = true;

				// Same construction as the portrait path, but under the maps template.
				string _MapFileName = string.Format (CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_MAPS__ + "chap_" + ViewerData.ChapterID.ToString () + ".png",
				CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID,
				CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);

				StartCoroutine (SelectImage (MapImage, "Pick New Map Image", _MapFileName));
			});

			// Map label, subtitle, description and stats all follow the same pattern: open a
			// dialog seeded with the current display text, then on Update set Dirty and assign the
			// typed value.
			MapLabel.InputFieldButton.onClick.AddListener (delegate
			{
				ModalPanelDetails _modalPanelDetails = new ModalPanelDetails (
				_Title: "Change Map Label",
				_Text: MapLabel.GetDisplayText ());

				_modalPanelDetails.Button1Details = new EventButtonDetails (
				_buttonText: "Cancel",
				_buttonAction: delegate
				{
				});
				_modalPanelDetails.Button2Details = new EventButtonDetails (
				_buttonText: "Update",
				_buttonActionString: delegate (string x)
				{
					Dirty = true;
					MapLabel.AssignValues (x);
				},
				_buttonAction: delegate
				{
				});

				DialogController.GetInput (_modalPanelDetails, true);
			});

			SubTitle.InputFieldButton.onClick.AddListener (delegate
			{
				ModalPanelDetails _modalPanelDetails = new ModalPanelDetails (
				_Title: "Change Sub Title",
				_Text: SubTitle.GetDisplayText ());

				_modalPanelDetails.Button1Details = new EventButtonDetails (
				_buttonText: "Cancel",
				_buttonAction: delegate
				{
				});
				_modalPanelDetails.Button2Details = new EventButtonDetails (
				_buttonText: "Update",
				_buttonActionString: delegate (string x)
				{
					Dirty = true;
					SubTitle.AssignValues (x);
				},
				_buttonAction: delegate
				{
				});

				DialogController.GetInput (_modalPanelDetails, true);
			});

			Description.InputFieldButton.onClick.AddListener (delegate
			{
				ModalPanelDetails _modalPanelDetails = new ModalPanelDetails (
				_Title: "Change Description",
				_Text: Description.GetDisplayText ());

				_modalPanelDetails.Button1Details = new EventButtonDetails (
				_buttonText: "Cancel",
				_buttonAction: delegate
				{
				});
				_modalPanelDetails.Button2Details = new EventButtonDetails (
				_buttonText: "Update",
				_buttonActionString: delegate (string x)
				{
					Dirty = true;
					Description.AssignValues (x);
				},
				_buttonAction: delegate
				{
				});

				// Description and Stats ask for a multi-line input with newlines; the name and map
				// label dialogs use the shorter call.
				DialogController.GetInput (_modalPanelDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
			});

			Stats.InputFieldButton.onClick.AddListener (delegate
			{
				ModalPanelDetails _modalPanelDetails = new ModalPanelDetails (
				_Title: "Change Stats",
				_Text: Stats.GetDisplayText ());

				_modalPanelDetails.Button1Details = new EventButtonDetails (
				_buttonText: "Cancel",
				_buttonAction: delegate
				{
				});
				_modalPanelDetails.Button2Details = new EventButtonDetails (
				_buttonText: "Update",
				_buttonActionString: delegate (string x)
				{
					Dirty = true;
					Stats.AssignValues (x);
				},
				_buttonAction: delegate
				{
				});

				DialogController.GetInput (_modalPanelDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
			});

			yield return null;
		}

		/// <summary>
		/// Keeps the record that SaveViewer later writes edits onto, then hands off to the base
		/// opening logic.
		/// </summary>
		public void OpenViewer (bool _ReadOnly, DS_CampaignChapterJSON.DS_CampaignChapterData _CampaignChapterData, UnityEngine.Events.UnityAction _onCloseAction)
		{
			ViewerData = _CampaignChapterData;

			OpenViewerInternal (_ReadOnly, _onCloseAction);
		}

		/// <summary>
		/// Each field is copied from its control, with the dropdown values turned back into enums
		/// through the parallel ID lists.
		/// </summary>
		protected override void SaveViewer ()
		{
			base.SaveViewer ();

			ViewerData.Name = NameLabel.TMProText.text;
			ViewerData.MapLabel = MapLabel.GetDBValue ();
			// The dropdown index selects the stored enum value, for example index 3 gives
			// (int)Ready. This requires the list order to match the dropdown options built in
			// GenerateAvailableStatuses.
			ViewerData.Status = (CS_GlobalCollections.ENUM_CampaignStatus) AvailableStatusesID [StatusDropDown.DropDownField.value];
			ViewerData.CardType = (CS_GlobalCollections.ENUM_CampaignCardTypes) AvailableCardTypeID [CardTypeDropDown.DropDownField.value];
			ViewerData.SubTitle = SubTitle.GetDBValue ();
			ViewerData.Description = Description.GetDBValue ();
			ViewerData.Stats = Stats.GetDBValue ();

			// The file is saved first and the lookup rebuilt afterwards, so later lookups see the
			// edited record.
			CS_GlobalData.GlobalDataInstance.CampaignChaptersData.SaveJSON ();
			CS_GlobalData.GlobalDataInstance.CampaignChaptersData.CampaignChaptersJSON.RebuildLookup ();
		}

		protected override void LoadViewer ()
		{
			// Same paths the image buttons build, so loading reads the files those buttons write.
			string _ImageFileName = string.Format (CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_PORTRAITS__ +  "chap_" + ViewerData.ChapterID.ToString() + ".png",
			CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID,
			CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);

			string _MapFileName = string.Format (CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_MAPS__ + "chap_" + ViewerData.ChapterID.ToString () + ".png",
			CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID,
			CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);

			// The ID field shows the current game set ID and BaseID its base ID; only
			// CampaignChapterID comes from the record.
			ID.AssignValues (CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID);
			BaseID.AssignValues (CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetBaseID);
			CampaignID.AssignValues (CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
			CampaignChapterID.AssignValues (ViewerData.ChapterID.ToString ());

			// Runs as a separate coroutine, so the rest of LoadViewer fills the controls without
			// waiting for the images.
			StartCoroutine (LoadTheImages (_ImageFileName, _MapFileName));

			// The outer loop matches only when Status is a defined enum value; the inner loop then
			// finds its dropdown index. If either search fails, the dropdown keeps whatever value
			// it already had.
			foreach (int _value in System.Enum.GetValues (typeof (CS_GlobalCollections.ENUM_CampaignStatus)).Cast <int> ())
			{
				if (_value == (int) ViewerData.Status)
				{
					for (int i = 0; i < AvailableStatusesID.Count; i++)
					{
						if (AvailableStatusesID [i] == _value)
						{
							StatusDropDown.DropDownField.value = i;
							break;
						}
					}
				}
			}

			// Same two-step search for the card type, over the two-entry card type list.
			foreach (int _value in System.Enum.GetValues (typeof (CS_GlobalCollections.ENUM_CampaignCardTypes)).Cast <int> ())
			{
				if (_value == (int) ViewerData.CardType)
				{
					for (int i = 0; i < AvailableCardTypeID.Count; i++)
					{
						if (AvailableCardTypeID [i] == _value)
						{
							CardTypeDropDown.DropDownField.value = i;
							break;
						}
					}
				}
			}

			NameLabel.TMProText.text = ViewerData.Name;
			MapLabel.AssignValues (ViewerData.MapLabel);
			SubTitle.AssignValues (ViewerData.SubTitle);
			Description.AssignValues (ViewerData.Description);
			Stats.AssignValues (ViewerData.Stats);


			// The identifier buttons stay disabled even when the viewer is editable.
			ID.InputFieldButton.interactable = false;
			BaseID.InputFieldButton.interactable = false;
			CampaignID.InputFieldButton.interactable = false;
			CampaignChapterID.InputFieldButton.interactable = false;

			// Every editing control follows ReadOnly, so a read-only viewer shows values but opens
			// no dialogs or pickers.
			IconImageButton.interactable = !ReadOnly;
			MapImageButton.interactable = !ReadOnly;
			StatusDropDown.DropDownField.interactable = !ReadOnly;
			CardTypeDropDown.DropDownField.interactable = !ReadOnly;

			NameLabel.Interactable = !ReadOnly;
			MapLabel.InputFieldButton.interactable = !ReadOnly;
			SubTitle.InputFieldButton.interactable = !ReadOnly;
			Description.InputFieldButton.interactable = !ReadOnly;
			Stats.InputFieldButton.interactable = !ReadOnly;

			// The base load runs last, after every control has been filled.
			base.LoadViewer ();
		}

		/// <summary>
		/// Loads the icon first and then the map, one after the other. The icon's bundle asset name
		/// is the file name without its extension (chap_7 for chapter 7), while the map uses
		/// BundleMapImageID from the record; both pass the same final name argument.
		/// </summary>
		private IEnumerator LoadTheImages (string _ImageFileName, string _MapFileName)
		{
			yield return CS_UtilitiesModule.UtilitiesModuleInstance.GetCurrentImage (
				IconImage,
				_ImageFileName,
				ViewerData.BundleID,
				CS_UtilitiesFileIO.FileGetFileNameWithoutExtension (_ImageFileName),
				CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle,
				"newcampaignicon");

			yield return CS_UtilitiesModule.UtilitiesModuleInstance.GetCurrentImage (
				MapImage,
				_MapFileName,
				ViewerData.BundleID,
				ViewerData.BundleMapImageID,
				CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle,
				"newcampaignicon");
		}

		/// <summary>
		/// Clears both lists and the dropdown before refilling, so repeated calls do not duplicate
		/// options. The order of the Add calls sets the indices 0 to 6 that SaveViewer relies on,
		/// and the value is reset to 0, which is None.
		/// </summary>
		private void GenerateAvailableStatuses ()
		{
			AvailableStatusesID.Clear ();
			AvailableStatusesDisplayList.Clear ();

			StatusDropDown.DropDownText.text = "";
			StatusDropDown.DropDownField.ClearOptions ();

			AvailableStatusesID.Add ((int) CS_GlobalCollections.ENUM_CampaignStatus.None);
			AvailableStatusesDisplayList.Add ("None");

			AvailableStatusesID.Add ((int) CS_GlobalCollections.ENUM_CampaignStatus.InDevelopment);
			AvailableStatusesDisplayList.Add ("In Development");

			AvailableStatusesID.Add ((int) CS_GlobalCollections.ENUM_CampaignStatus.NotReady);
			AvailableStatusesDisplayList.Add ("Not Ready");

			AvailableStatusesID.Add ((int) CS_GlobalCollections.ENUM_CampaignStatus.Ready);
			AvailableStatusesDisplayList.Add ("Ready");

			AvailableStatusesID.Add ((int) CS_GlobalCollections.ENUM_CampaignStatus.Active);
			AvailableStatusesDisplayList.Add ("Active");

			AvailableStatusesID.Add ((int) CS_GlobalCollections.ENUM_CampaignStatus.Completed);
			AvailableStatusesDisplayList.Add ("Completed");

			AvailableStatusesID.Add ((int) CS_GlobalCollections.ENUM_CampaignStatus.Archived);
			AvailableStatusesDisplayList.Add ("Archived");

			StatusDropDown.DropDownField.AddOptions (AvailableStatusesDisplayList);
			StatusDropDown.SetUpControl ();

			StatusDropDown.DropDownField.value = 0;
			StatusDropDown.RefreshSizes ();
		}

		/// <summary>
		/// Builds the two card-type options in the same way; after it runs, index 0 (Normal) is
		/// selected.
		/// </summary>
		private void GenerateAvailableSpecialCardTypes ()
		{
			AvailableCardTypeID.Clear ();
			AvailableCardTypeDisplayList.Clear ();

			CardTypeDropDown.DropDownText.text = "";
			CardTypeDropDown.DropDownField.ClearOptions ();

			AvailableCardTypeID.Add ((int) CS_GlobalCollections.ENUM_CampaignCardTypes.Normal);
			AvailableCardTypeDisplayList.Add ("Normal");

			AvailableCardTypeID.Add ((int) CS_GlobalCollections.ENUM_CampaignCardTypes.SimpleStoryText);
			AvailableCardTypeDisplayList.Add ("Simple Story Text");

			CardTypeDropDown.DropDownField.AddOptions (AvailableCardTypeDisplayList);
			CardTypeDropDown.SetUpControl ();

			CardTypeDropDown.DropDownField.value = 0;
			CardTypeDropDown.RefreshSizes ();
		}
	}
}
