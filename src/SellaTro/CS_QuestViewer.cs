/*
 * Edits one quest of a character, with the same flow as the note viewer. OpenViewer records the
 * quest and the character's data, calls the base OpenViewerInternal with the read-only flag and
 * callbacks, then starts SetUpComponents. LoadViewer copies the quest into the input fields and
 * toggle, and SaveViewer copies them back. For a new quest, SaveViewer first builds and appends a
 * user-created quest. DeleteQuest asks for confirmation, removes the quest and its image files,
 * and reloads the sheet's quest list. Field edits mark the viewer Dirty.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SellaTro.Utilities.FileIO;
using static SellaTro.Data.DS_CharacterSingleJSON;


namespace SellaTro
{
	public class CS_QuestViewer : BC_ViewerChar
	{
		[Header("Quest Panel Controls")]
		[SerializeField] TMP_InputField QuestTitle = null;
		[SerializeField] TMP_InputField QuestDescription = null;
		[SerializeField] TMP_InputField QuestGMNotes = null;
		[SerializeField] Button QuestImageButton = null;
		[SerializeField] Image QuestImage = null;
		[SerializeField] Toggle QuestArchived = null;
		[Header("Other Controls")]
		[SerializeField] Button SaveButton = null;
		[SerializeField] Button DeleteButton = null;


		/// <summary>
		/// Stays null for a new quest until SaveViewer creates one; BeforeClose treats null as
		/// unsaved and deletes the image files.
		/// </summary>
		public DS_QuestData QuestData = null;
		public DS_CharacterDetailData CharacterDetailData = null;


		public void OpenViewer(bool _ReadOnly, DS_QuestData _QuestData, DS_CharacterDetailData _CharacterDetailData, UnityEngine.Events.UnityAction _onCloseAction, UnityEngine.Events.UnityAction _onSaveAction)
		{
			//	Setup Classwide Variables
			QuestData = _QuestData;
			CharacterDetailData = _CharacterDetailData;

			//	Call Base Open
			base.OpenViewerInternal(_ReadOnly, _onCloseAction, _onSaveAction, QuestData, CharacterDetailData);

			//	Kick off Async Setup
			StartCoroutine(SetUpComponents());
		}


		protected override IEnumerator SetUpComponents()
		{
			//	Base Functions
			StartCoroutine(base.SetUpComponents());

			//	Events
			QuestTitle.onValueChanged.AddListener((_) =>
			{
				Dirty = true;
			});

			QuestDescription.onValueChanged.AddListener((_) =>
			{
				Dirty = true;
			});

			QuestGMNotes.onValueChanged.AddListener((_) =>
			{
				Dirty = true;
			});

			QuestArchived.onValueChanged.AddListener((_) =>
			{
				Dirty = true;
			});

			QuestImageButton.onClick.AddListener(() =>
			{
				//	Show the image
				if (!(!IsNew && QuestData.FromGM != CS_GlobalCollections.ENUM_QuestType.UserCreated) ||
				     QuestData.FromGM == CS_GlobalCollections.ENUM_QuestType.None)
				{
					ImageClick(QuestImage, QuestTitle.text);
				}
				else
				{
					CS_DialogModule.DialogController.OpenImagePreview(QuestTitle.text, QuestImage, ImageFilename);
				}
			});

			SaveButton.onClick.AddListener(() =>
			{
				// Save, then clear Dirty, then close with true.
				SaveViewer();
				Dirty = false;
				ForceClose(true);
			});

			DeleteButton.onClick.AddListener(() =>
			{
				DeleteQuest();
			});

			//	FUNCTIONALITY
			if(!IsNew && QuestData.FromGM != CS_GlobalCollections.ENUM_QuestType.UserCreated && QuestData.FromGM != CS_GlobalCollections.ENUM_QuestType.None)
			{
				QuestTitle.interactable = false;
			}
			else
			{
				QuestTitle.interactable = true;
			}

			yield return null;
		}


		protected override void SaveViewer()
		{
			if (IsNew)
			{
				//	Create new
				QuestData = new DS_QuestData();
				// Appended before its fields are set and filled below through the same reference;
				// FromGM marks it as user-created.
				CharacterDetailData.QuestData.Add(QuestData);
				
				QuestData.UniqueID = UniqueID;
				QuestData.FromGM = CS_GlobalCollections.ENUM_QuestType.UserCreated;
			}			

			QuestData.Name = QuestTitle.text;
			QuestData.UserNotes = QuestDescription.text;
			QuestData.DMNotes = QuestGMNotes.text;
			QuestData.IsArchived = QuestArchived.isOn;

			//	Call The Viewer
			StartCoroutine(CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.LoadQuests(CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.ShowArchivedQuests, true));
		}


		protected override void LoadViewer()
		{
			if (!IsNew)
			{
				StartCoroutine(LoadTheImage(ImageFilename, QuestImage));
				QuestTitle.text = QuestData.Name;
				QuestDescription.text = QuestData.UserNotes;
				QuestGMNotes.text = QuestData.DMNotes;
				QuestArchived.isOn = QuestData.IsArchived;
			}
			else
			{
				StartCoroutine(LoadTheImage("", QuestImage));
			}

			QuestTitle.interactable = !ReadOnly;
			QuestDescription.interactable = !ReadOnly;
			// The GM notes field stays locked whatever ReadOnly is.
			QuestGMNotes.interactable = false;
			QuestArchived.interactable = !ReadOnly;

			base.LoadViewer();
		}


		void DeleteQuest()
		{
			if (!IsNew)
			{
				ModalPanelDetails _modalPanelDetails = new ModalPanelDetails("", "Delete Quest?  This cannot be undone.");
				_modalPanelDetails.Button1Details = new EventButtonDetails("Cancel", () =>
				{
				});
				_modalPanelDetails.Button2Details = new EventButtonDetails("Delete Quest", () =>
				{
					// Walks backward and removes just the first matching reference found, that is,
					// the last occurrence in the list.
					for (int i = CharacterDetailData.QuestData.Count - 1; i >= 0; --i)
					{
						if (CharacterDetailData.QuestData[i] == QuestData)
						{
							CharacterDetailData.QuestData.RemoveAt(i);
							break;
						}
					}

					//	Delete the image
					CS_UtilitiesFileIO.FileDelete(ImageFilename);
					// Derives the .meta name from the .png name, so quests/q7.png becomes
					// quests/q7.meta.
					CS_UtilitiesFileIO.FileDelete(ImageFilename.Replace(".png", ".meta"));

					//	Re-Render
					StartCoroutine(CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.LoadQuests(CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.ShowArchivedQuests, true));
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
				// An unsaved quest is not in the list yet, so the viewer only clears Dirty and
				// closes with false.
				ForceClose(false);
			}
		}


		protected override void BeforeClose()
		{
			//	Cleanup any temp files
			if (QuestData == null)
			{
				// Only when QuestData is still null, meaning a new quest was never saved, are its
				// image file and .meta file removed.
				CS_UtilitiesFileIO.FileDelete(ImageFilename);
				CS_UtilitiesFileIO.FileDelete(ImageFilename.Replace(".png", ".meta"));
			}
		}
	}
}
