/*
 * Edits one note of a character in a panel. OpenViewer stores the note and the character's data,
 * passes them with the close and save callbacks to the base viewer, then starts SetUpComponents to
 * wire the controls. LoadViewer fills the fields from the note, SaveViewer writes them back, and
 * DeleteNote removes the note after a confirmation. SaveViewer creates and appends a user-created
 * note when IsNew is set. Any edit sets Dirty, and both saving and deleting refresh the character
 * sheet's note list through LoadNotes.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SellaTro.Utilities.FileIO;
using static SellaTro.Data.DS_CharacterSingleJSON;


namespace SellaTro
{
	public class CS_NoteViewer : BC_ViewerChar
	{
		[Header("Note Panel Controls")]
		[SerializeField] TMP_InputField NoteTitle = null;
		[SerializeField] TMP_InputField NoteDescription = null;
		[SerializeField] TMP_InputField NoteGMNotes = null;
		[SerializeField] Button NoteImageButton = null;
		[SerializeField] Image NoteImage = null;
		[SerializeField] Toggle NoteArchived = null;
		[Header("Other Controls")]
		[SerializeField] Button SaveButton = null;
		[SerializeField] Button DeleteButton = null;


		/// <summary>
		/// Null until a note is passed in or SaveViewer creates one; BeforeClose deletes the image
		/// files while it is still null.
		/// </summary>
		public DS_NoteData NoteData = null;
		public DS_CharacterDetailData CharacterDetailData = null;


		public void OpenViewer(bool _ReadOnly, DS_NoteData _NoteData, DS_CharacterDetailData _CharacterDetailData, UnityEngine.Events.UnityAction _onCloseAction, UnityEngine.Events.UnityAction _onSaveAction)
		{
			//	Setup Classwide Variables
			NoteData = _NoteData;
			CharacterDetailData = _CharacterDetailData;

			//	Call Base Open
			base.OpenViewerInternal(_ReadOnly, _onCloseAction, _onSaveAction, NoteData, CharacterDetailData);

			//	Kick off Async Setup
			StartCoroutine(SetUpComponents());
		}


		protected override IEnumerator SetUpComponents()
		{
			//	Base Functions
			StartCoroutine(base.SetUpComponents());

			//	Events
			NoteTitle.onValueChanged.AddListener((_) =>
			{
				Dirty = true;
			});

			NoteDescription.onValueChanged.AddListener((_) =>
			{
				Dirty = true;
			});

			NoteGMNotes.onValueChanged.AddListener((_) =>
			{
				Dirty = true;
			});

			NoteArchived.onValueChanged.AddListener((_) =>
			{
				Dirty = true;
			});

			NoteImageButton.onClick.AddListener(() =>
			{
				//	Show the image
				if (!(!IsNew && NoteData.NoteType != CS_GlobalCollections.ENUM_NoteType.UserCreated) ||
				     NoteData.NoteType == CS_GlobalCollections.ENUM_NoteType.None)
				{
					ImageClick(NoteImage, NoteTitle.text);
				}
				else
				{
					CS_DialogModule.DialogController.OpenImagePreview(NoteTitle.text, NoteImage, ImageFilename);
				}
			});

			SaveButton.onClick.AddListener(() =>
			{
				// SaveViewer runs before Dirty is cleared and the viewer is closed with true, and
				// the confirmed delete uses the same order.
				SaveViewer();
				Dirty = false;
				ForceClose(true);
			});

			DeleteButton.onClick.AddListener(() =>
			{
				DeleteNote();
			});

			//	FUNCTIONALITY
			if(!IsNew && NoteData.NoteType != CS_GlobalCollections.ENUM_NoteType.UserCreated && NoteData.NoteType != CS_GlobalCollections.ENUM_NoteType.None)
			{
				NoteTitle.interactable = false;
			}
			else
			{
				NoteTitle.interactable = true;
			}

			yield return null;
		}


		protected override void SaveViewer()
		{
			if (IsNew)
			{
				//	Create new
				NoteData = new DS_NoteData();
				// The new object is added to the character's list first and then filled below
				// through the same reference.
				CharacterDetailData.NoteData.Add(NoteData);
				
				NoteData.UniqueID = UniqueID;
				NoteData.NoteType = CS_GlobalCollections.ENUM_NoteType.UserCreated;
			}			

			NoteData.Name = NoteTitle.text;
			NoteData.UserNotes = NoteDescription.text;
			NoteData.DMNotes = NoteGMNotes.text;
			NoteData.IsArchived = NoteArchived.isOn;

			//	Call The Viewer
			StartCoroutine(CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.LoadNotes(CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.ShowArchivedNotes, true));
		}


		protected override void LoadViewer()
		{
			if (!IsNew)
			{
				StartCoroutine(LoadTheImage(ImageFilename, NoteImage));
				NoteTitle.text = NoteData.Name;
				NoteDescription.text = NoteData.UserNotes;
				NoteGMNotes.text = NoteData.DMNotes;
				NoteArchived.isOn = NoteData.IsArchived;
			}
			else
			{
				StartCoroutine(LoadTheImage("", NoteImage));
			}

			NoteTitle.interactable = !ReadOnly;
			NoteDescription.interactable = !ReadOnly;
			// The GM notes field is never editable here, even when ReadOnly is false.
			NoteGMNotes.interactable = false;
			NoteArchived.interactable = !ReadOnly;

			base.LoadViewer();
		}


		void DeleteNote()
		{
			if (!IsNew)
			{
				ModalPanelDetails _modalPanelDetails = new ModalPanelDetails("", "Delete Note?  This cannot be undone.");
				_modalPanelDetails.Button1Details = new EventButtonDetails("Cancel", () =>
				{
				});
				_modalPanelDetails.Button2Details = new EventButtonDetails("Delete Note", () =>
				{
					// Scans from the end and removes only the first reference match it meets, so a
					// note stored twice loses only its last entry.
					for (int i = CharacterDetailData.NoteData.Count - 1; i >= 0; --i)
					{
						if (CharacterDetailData.NoteData[i] == NoteData)
						{
							CharacterDetailData.NoteData.RemoveAt(i);
							break;
						}
					}

					//	Delete the image
					CS_UtilitiesFileIO.FileDelete(ImageFilename);
					// The companion name swaps .png for .meta, for example notes/a1.png becomes
					// notes/a1.meta. Replace swaps every occurrence in the path.
					CS_UtilitiesFileIO.FileDelete(ImageFilename.Replace(".png", ".meta"));

					//	Re-Render
					StartCoroutine(CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.LoadNotes(CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.ShowArchivedNotes, true));

					//	Close and reset
					Dirty = false;
					ForceClose(true);
				});

				CS_DialogModule.DialogController.AskQuestion(_modalPanelDetails, true);
			}
			else
			{
				//	Close and reset
				Dirty = false;
				// A new note was never added to the list, so there is nothing to remove and the
				// viewer just closes with false.
				ForceClose(false);
			}
		}


		protected override void BeforeClose()
		{
			//	Cleanup any temp files
			if (NoteData == null)
			{
				// Reached only when no note was passed in and none was saved, so the image file
				// and its .meta twin picked for the unsaved note are deleted.
				CS_UtilitiesFileIO.FileDelete(ImageFilename);
				CS_UtilitiesFileIO.FileDelete(ImageFilename.Replace(".png", ".meta"));
			}
		}
	}
}
