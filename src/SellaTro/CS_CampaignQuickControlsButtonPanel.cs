/*
 * Edits one quick-control button in a Unity panel. The panel loads the button's name, title,
 * description and its pipe-separated Options string (keys such as FILETYPE:, FILESRC:, ANI:, GAP:
 * and the bare SOUND flag) into dropdowns and inputs. SetUpDisplay then shows or hides widgets for
 * the chosen source and type. On Save it writes the widget values back into the same button,
 * rebuilds Options with the same keys, and calls the return callback with true; Cancel calls it
 * with false. OpenCampaignQuickControlsPanel is a coroutine, since it waits for bundle lists, and
 * it wires the shared listeners only on its first run.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using SellaTro.Data;
using SellaTro.Utilities.FileIO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro {
	/// <summary>
	/// Widget references come from the Inspector; QuickButton and ReturnAction are replaced on
	/// every opening and read later by the listeners, so each listener acts on the button of the
	/// latest opening.
	/// </summary>
	public class CS_CampaignQuickControlsButtonPanel : MonoBehaviour {

		[SerializeField] private TMP_InputField ButtonNameInput = null;

		[SerializeField] private CS_DropDownWithButtonNew ControlTypeDropDown = null;
		[SerializeField] private CS_DropDownWithButtonNew ControlSourceDropDown = null;
		[SerializeField] private CS_DropDownWithButtonNew ControlAnimationDropDown = null;

		[SerializeField] private TMP_InputField TitleInput = null;
		[SerializeField] private TMP_InputField DescriptionInput = null;

		[SerializeField] private CS_EditWithButton FileNameEdit = null;

		[SerializeField] private CS_IncDecControl HoldTimeIncDec = null;
		[SerializeField] private Toggle PlaySoundToggle = null;

		[SerializeField] private CS_DropDownWithButtonNew BundleDropDown = null;
		[SerializeField] private CS_DropDownWithButtonNew BundleItemDropDown = null;

		[Header("Preview")]
		[SerializeField] private Button PreviewStartButton = null;
		[SerializeField] private Button PreviewStopButton = null;

		[Header("Save / Cancel")]
		[SerializeField] private Button SaveCampaignQuickControlPanel = null;
		[SerializeField] private Button CancelCampaignQuickControlPanel = null;

		/// <summary>
		/// Receives true after the button has been saved, false on cancel.
		/// </summary>
		private UnityAction<bool> ReturnAction;
		/// <summary>
		/// Save assigns the edited values into this button's fields; nothing else is copied back.
		/// </summary>
		private CS_CampaignQuickControlsQuickControls.QuickControlButton QuickButton;

		/// <summary>
		/// Scratch value for the file pickers: the picked name is checked here before it reaches
		/// FileNameEdit.
		/// </summary>
		private string SoundFileName;
		private bool ListenersAdded = false;

		/// <summary>
		/// Must be run with StartCoroutine or yielded from another coroutine; it only waits when
		/// the source index is 1, where the bundle and item lists must be built before an entry can
		/// be selected.
		/// </summary>
		public IEnumerator OpenCampaignQuickControlsPanel (CS_CampaignQuickControlsQuickControls.QuickControlButton _QuickButton, UnityAction<bool> _Return) {
			ReturnAction = _Return;
			QuickButton = _QuickButton;

			// The int values 0 and 1 are cast to ENUM_ControlType elsewhere, so their order must
			// match that enum; 0 is compared against Scene.
			ControlTypeDropDown.SetUpDropdown (new List<string> { "Scene Text", "Special Animation" }, null, null, new List<int> { 0, 1 });
			// The source list has a single entry, Internal, with value 0.
			ControlSourceDropDown.SetUpDropdown (new List<string> { "Internal" }, null, null, new List<int> { 0 });

			string _TempOption = "";
			// Empty or null Options becomes one empty element, text without '|' one element,
			// otherwise a split; e.g. "ANI:2|SOUND|" gives "ANI:2", "SOUND" and a trailing empty
			// string.
			string[] _AllOptions = string.IsNullOrEmpty(QuickButton.Options) ? new string[] { "" } : QuickButton.Options.Contains("|") ? QuickButton.Options.Split('|') : new string[] { QuickButton.Options };

			ButtonNameInput.text = QuickButton.Name;

			TitleInput.text = QuickButton.Title;
			DescriptionInput.text = QuickButton.Desc;

			// When GetOption reports the key, the text it returns goes through int.Parse, which
			// throws on non-numeric text, then GetIntValueByIndex; with no key the first entry is
			// chosen.
			if (CS_CampaignPlayerFunctions.GetOption (_AllOptions, "FILETYPE:", ref _TempOption)) ControlTypeDropDown.DropDownField.value = ControlTypeDropDown.GetIntValueByIndex (int.Parse (_TempOption));
			else ControlTypeDropDown.DropDownField.value = 0;

			if (CS_CampaignPlayerFunctions.GetOption (_AllOptions, "FILESRC:", ref _TempOption)) ControlSourceDropDown.DropDownField.value = ControlSourceDropDown.GetIntValueByIndex (int.Parse (_TempOption));
			else ControlSourceDropDown.DropDownField.value = 0;
			// Builds the animation options for the current type before ANI: is applied below, so
			// that value has a list to index into.
			if (ControlSourceDropDown.DropDownField.value == 0) {
				FileNameEdit.AssignValues ("");
				SetAnimationDropdown ((CS_GlobalCollections.ENUM_ControlType)ControlTypeDropDown.GetIntValueByIndex (ControlTypeDropDown.DropDownField.value));
			}
			else if (ControlSourceDropDown.DropDownField.value == 1) {
				// Only bundles whose ID starts with "moodpacks" are offered.
				yield return GenerateAvailableBundles ("moodpacks");
				FileNameEdit.AssignValues ("");
				// An empty BundleID selects index 0, the "No Bundle Selected" placeholder.
				BundleDropDown.DropDownField.value = string.IsNullOrEmpty (QuickButton.BundleID) ? 0 : BundleDropDown.GetIndex (QuickButton.BundleID);
				if (BundleDropDown.DropDownField.value != 0) {
					// Reads the item list from the TextAsset named "bundleindex" inside the chosen
					// bundle.
					yield return GenerateAvailableBundleItems (BundleDropDown.GetStringValueByIndex (BundleDropDown.DropDownField.value), "bundleindex");
					int _NumberOfVariants = 0;
					// TryParse leaves the count at 0 when the VAR: text is not a number.
					if (CS_CampaignPlayerFunctions.GetOption (_AllOptions, "VAR:", ref _TempOption)) int.TryParse (_TempOption, out _NumberOfVariants);
					List<string> _StringList = BundleItemDropDown.GetStringList ();
					// Picks the first item whose text matches BundleItemID ignoring case and whose
					// int value agrees with the variant state. For example, VAR:2 needs a value
					// above 0, while no VAR needs exactly 0. With no match the item dropdown keeps
					// its current value.
					for (int i = 0; i < _StringList.Count; i++) {
						if (_NumberOfVariants > 0 && QuickButton.BundleItemID.Equals (_StringList [i], System.StringComparison.OrdinalIgnoreCase) && BundleItemDropDown.GetIntList () [i] > 0) {
							BundleItemDropDown.DropDownField.value = i;
							break;
						} else if (_NumberOfVariants == 0 && QuickButton.BundleItemID.Equals (_StringList [i], System.StringComparison.OrdinalIgnoreCase) && BundleItemDropDown.GetIntList () [i] == 0) {
							BundleItemDropDown.DropDownField.value = i;
							break;
						}
					}
				}
				else {
					// No bundle chosen, so the item list is rebuilt holding only its placeholder.
					yield return GenerateAvailableBundleItems ("", "bundleindex");
					BundleItemDropDown.DropDownField.value = 0;
				}
			}
			else {
				// Both source values load the stored URL; the bundle dropdowns fall back to their
				// first entries.
				if (ControlSourceDropDown.DropDownField.value == 1) FileNameEdit.AssignValues (QuickButton.URL); 
				else FileNameEdit.AssignValues (QuickButton.URL);

				BundleDropDown.DropDownField.value = 0;
				BundleItemDropDown.DropDownField.value = 0;
			}

			if (CS_CampaignPlayerFunctions.GetOption (_AllOptions, "ANI:", ref _TempOption)) ControlAnimationDropDown.DropDownField.value = ControlAnimationDropDown.GetIntValueByIndex (int.Parse (_TempOption));
			else ControlAnimationDropDown.DropDownField.value = 0;

			// Hold time defaults to 2; PlayPreview multiplies this value by 1000 before sending
			// it.
			if (CS_CampaignPlayerFunctions.GetOption (_AllOptions, "GAP:", ref _TempOption)) HoldTimeIncDec.AssignValues (int.Parse (_TempOption));
			else HoldTimeIncDec.AssignValues (2);

			// SOUND carries no value, so finding the key alone turns the toggle on.
			PlaySoundToggle.isOn = CS_CampaignPlayerFunctions.GetOption (_AllOptions, "SOUND", ref _TempOption);

			// Runs after every value is set, so visibility and the Preview button match the loaded
			// button.
			SetUpDisplay ();

			// Listeners are added only the first time the panel opens on this object; they read
			// the current fields, so later openings reuse them.
			if (ListenersAdded) yield break;
			ListenersAdded = true;
			// Saving runs before the callback so the caller sees the updated button.
			SaveCampaignQuickControlPanel.onClick.AddListener (() => {
				SaveQuickButtonAndInvoke ();
				ReturnAction.Invoke (true);
			});

			CancelCampaignQuickControlPanel.onClick.AddListener (() => {
				ReturnAction.Invoke (false);
			});

			// A type change rebuilds the animation options as well as the layout.
			ControlTypeDropDown.DropDownField.onValueChanged.AddListener (_ => {
				SetUpDisplay ();
				SetAnimationDropdown ((CS_GlobalCollections.ENUM_ControlType)ControlTypeDropDown.GetIntValueByIndex (ControlTypeDropDown.DropDownField.value));
			});
			ControlSourceDropDown.DropDownField.onValueChanged.AddListener (_ => {
				SetUpDisplay ();
			});
			PlaySoundToggle.onValueChanged.AddListener (x => {
			});

			// GenerateAvailableBundleItems yields on every path before rebuilding the list, so the
			// reset to index 0 just below runs against the old item list.
			BundleDropDown.DropDownField.onValueChanged.AddListener (_NewBundleID => {
				if (_NewBundleID >= 0) StartCoroutine (GenerateAvailableBundleItems (BundleDropDown.GetStringValueByIndex (BundleDropDown.DropDownField.value), "bundleindex"));
				else StartCoroutine (GenerateAvailableBundleItems ("", "bundleindex"));
				BundleItemDropDown.DropDownField.value = 0;
			});

			// Re-evaluates whether Preview can start, since for source 1 that needs a chosen item.
			BundleItemDropDown.DropDownField.onValueChanged.AddListener (_ => {
				SetUpDisplay ();
			});

			FileNameEdit.InputFieldButton.onClick.AddListener (() => {
				GetFileNameInformation ();
			});

			PreviewStartButton.onClick.AddListener (() => {
				StartCoroutine (PlayPreview ());
			});
			PreviewStopButton.onClick.AddListener (() => {
			});
		}

		/// <summary>
		/// Visibility depends on the source index: 0 hides the file and bundle widgets, 1 shows the
		/// bundle dropdowns, any other value shows the file field.
		/// </summary>
		private void SetUpDisplay () {
			if (ControlSourceDropDown.DropDownField.value == 0) {
				FileNameEdit.gameObject.SetActive (false);

				BundleDropDown.gameObject.SetActive (false);
				BundleItemDropDown.gameObject.SetActive (false);

				PreviewStartButton.interactable = true;
			} else if (ControlSourceDropDown.DropDownField.value == 1) {
				FileNameEdit.gameObject.SetActive (false);

				BundleDropDown.gameObject.SetActive (true);
				BundleItemDropDown.gameObject.SetActive (true);

				// Both dropdowns must be past index 0, their placeholders, before a bundle preview
				// can start.
				PreviewStartButton.interactable = BundleDropDown.DropDownField.value > 0 && BundleItemDropDown.DropDownField.value > 0;
			} else {
				FileNameEdit.gameObject.SetActive (true);
				FileNameEdit.SetTitleText (ControlSourceDropDown.DropDownField.value == 1 ? "Local Filename:" : "Remote Internet Filename:");
				BundleDropDown.gameObject.SetActive (false);
				BundleItemDropDown.gameObject.SetActive (false);

				// A file source can only be previewed once a file name has been entered.
				PreviewStartButton.interactable = !string.IsNullOrEmpty (FileNameEdit.GetDBValue ());
			}

			// Stop is disabled on every refresh.
			PreviewStopButton.interactable = false;

			// The source label follows the type value: 0 gives "Scene Source:", 1 gives "Animation
			// Source:", and other values leave it unchanged.
			if (ControlTypeDropDown.GetIntValueByIndex (ControlTypeDropDown.DropDownField.value) == 0)
				ControlSourceDropDown.SetTitle ("Scene Source:");
			else if (ControlTypeDropDown.GetIntValueByIndex (ControlTypeDropDown.DropDownField.value) == 1)
				ControlSourceDropDown.SetTitle ("Animation Source:");
		}

		/// <summary>
		/// Sends the current settings to the server without saving them to the button, then waits
		/// one frame.
		/// </summary>
		private IEnumerator PlayPreview () {
			//	Setup all data to send to server side.
			CS_ConnectedInstructionData _ConnectedInstructionData = new CS_ConnectedInstructionData ();

			// Scene type sends title and description, bools {true, sound} and ints {hold time
			// times 1000, animation}; e.g. a hold of 2 with animation 3 sends {2000, 3}.
			if (ControlTypeDropDown.GetIntValueByIndex (ControlTypeDropDown.DropDownField.value) == 0) {
				_ConnectedInstructionData.StringArray = new string[] { TitleInput.text, DescriptionInput.text };
				_ConnectedInstructionData.BoolArray = new bool[] { true, PlaySoundToggle.isOn };
				_ConnectedInstructionData.IntArray = new int[] { System.Convert.ToInt32 (HoldTimeIncDec.GetDBValue () * 1000), ControlAnimationDropDown.GetIntValueByIndex (ControlAnimationDropDown.DropDownField.value) };

				//	Send the custom control to the server.
				CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.SendSceneChangeEvent (_ConnectedInstructionData, false, false);
			} else {
				// Other types send no strings, bools {false, sound, true} and ints {animation, 1}.
				_ConnectedInstructionData.BoolArray = new bool[] { false, PlaySoundToggle.isOn, true };
				_ConnectedInstructionData.IntArray = new int[] { ControlAnimationDropDown.GetIntValueByIndex (ControlAnimationDropDown.DropDownField.value), 1 };

				//	Send the custom control to the server.
				CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.SendSceneChangeEvent (_ConnectedInstructionData, false, false);
			}

			yield return null;
		}

		/// <summary>
		/// Only the Scene type uses title, description and hold time, so they are hidden for the
		/// other types. The int values set here are what ANI: stores and what PlayPreview sends.
		/// </summary>
		private void SetAnimationDropdown (CS_GlobalCollections.ENUM_ControlType _ControlType) {
			if (_ControlType == CS_GlobalCollections.ENUM_ControlType.Scene) {
				TitleInput.gameObject.SetActive (true);
				DescriptionInput.gameObject.SetActive (true);
				HoldTimeIncDec.gameObject.SetActive (true);

				// Scene animations carry the values 0 to 4 in list order.
				ControlAnimationDropDown.SetUpDropdown (new List<string> { "Random", "Side Fly In", "Zoom Crash", "Gentle Reveal", "Red Alert" }, null, null, new List<int> { 0, 1, 2, 3, 4 });
			}
			else {
				TitleInput.gameObject.SetActive (false);
				DescriptionInput.gameObject.SetActive (false);
				HoldTimeIncDec.gameObject.SetActive (false);

				// Non-scene types offer one animation with value 0.
				ControlAnimationDropDown.SetUpDropdown (new List<string> { "Tumbleweed" }, null, null, new List<int> { 0 });
			}
		}

		/// <summary>
		/// Only source indexes 1 and 2 open a picker; any other value does nothing.
		/// </summary>
		private void GetFileNameInformation () {
			if (ControlSourceDropDown.DropDownField.value == 1) {
				// Global buttons pick from the global sound list, others from the campaign's own
				// list; both callbacks apply the same checks.
				if (QuickButton.IsGlobal) {
					CS_UtilitiesModule.UtilitiesModuleInstance.SelectGlobalSound ("Select Global Control File", (string _NewAudio) => {
						// An empty result, such as a cancelled picker, leaves the field unchanged.
						if (!string.IsNullOrEmpty (_NewAudio)) {
							CS_DebugModule.Debug ("LOCAL CONTROL SELECTION: " + _NewAudio);
							SoundFileName = _NewAudio;

							// Names under 5 characters are rejected with a message and cleared.
							if (SoundFileName.Length < 5) {
								CS_DialogModule.DialogController.DisplayInformationBox ("The Control File is invalid:  Too Short.", 0f);
								SoundFileName = "";
							}

							// Only the file name part is kept, not the full path.
							SoundFileName = string.IsNullOrEmpty (SoundFileName) ? "" : CS_UtilitiesFileIO.FileGetFileName (SoundFileName);

							FileNameEdit.AssignValues (SoundFileName);
							// Refreshing after assignment lets Preview follow whether a name is
							// now set.
							SetUpDisplay ();
						}
					});
				} else {
					CS_UtilitiesModule.UtilitiesModuleInstance.SelectCampaignSound ("Select Campaign Control File", (string _NewAudio) => {
						if (!string.IsNullOrEmpty (_NewAudio)) {
							CS_DebugModule.Debug ("LOCAL CONTROL SELECTION: " + _NewAudio);
							SoundFileName = _NewAudio;

							if (SoundFileName.Length < 5) {
								CS_DialogModule.DialogController.DisplayInformationBox ("The Control File is invalid:  Too Short.", 0f);
								SoundFileName = "";
							}

							SoundFileName = string.IsNullOrEmpty (SoundFileName) ? "" : CS_UtilitiesFileIO.FileGetFileName (SoundFileName);

							FileNameEdit.AssignValues (SoundFileName);
							SetUpDisplay ();
						}
					});
				}
			} else if (ControlSourceDropDown.DropDownField.value == 2) {
				// The input box is prefilled with the current value only when that value starts
				// with HTTP, ignoring case; otherwise it shows a prompt text.
				ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails ("Select Remote Sound File", FileNameEdit.GetDBValue ().StartsWith ("HTTP", System.StringComparison.OrdinalIgnoreCase) ? FileNameEdit.GetDBValue () : "Type in the URL of the remote sound file");
				_ModalPanelDetails.Button1Details = new EventButtonDetails ("Cancel", () => {});
				_ModalPanelDetails.Button2Details = new EventButtonDetails ("Add Remote", () => {}, (string x) => {
					CS_DebugModule.Debug ("SOUND SELECTION: " + x);
					SoundFileName = x;

					// Rejected entries are cleared, so the field becomes empty and Preview is
					// disabled by SetUpDisplay.
					if (SoundFileName.Length < 5) {
						CS_DialogModule.DialogController.DisplayInformationBox ("The Sound File is invalid:  Too Short.", 0f);
						SoundFileName = "";
					} else if (SoundFileName.Length > 5 && !SoundFileName.StartsWith ("HTTP", System.StringComparison.OrdinalIgnoreCase)) {
						CS_DialogModule.DialogController.DisplayInformationBox ("The Sound File is invalid:  Must contain HTTP or HTTPS at the beginning.", 0f);
						SoundFileName = "";
					}

					FileNameEdit.AssignValues (SoundFileName);
					SetUpDisplay ();
				});

				CS_DialogModule.DialogController.GetInput (_ModalPanelDetails);
			}
		}

		/// <summary>
		/// Options is rebuilt from scratch as key:value entries, each ending with '|'. For example,
		/// a Scene type with Internal source, animation 2, hold 2 and sound on, and no VAR entry,
		/// gives "FILETYPE:0|FILESRC:0|ANI:2|GAP:2|FADE:1|SOUND|BLK|SEND_P|".
		/// </summary>
		private void SaveQuickButtonAndInvoke () {
			QuickButton.Name = ButtonNameInput.text;
			QuickButton.Title = TitleInput.text;
			QuickButton.Desc = DescriptionInput.text;
			QuickButton.URL = FileNameEdit.GetDBValue ();

			// The bundle IDs are read at the dropdowns' current indexes; index 0 is the
			// placeholder.
			QuickButton.BundleID = BundleDropDown.GetStringValueByIndex (BundleDropDown.DropDownField.value);
			QuickButton.BundleItemID =BundleItemDropDown.GetStringValueByIndex (BundleItemDropDown.DropDownField.value);
			
			StringBuilder _Options = new StringBuilder ();
			_Options.Append ("FILETYPE:");
			_Options.Append (ControlTypeDropDown.GetIntValueByIndex (ControlTypeDropDown.DropDownField.value));
			_Options.Append ("|");

			_Options.Append ("FILESRC:");
			_Options.Append (ControlSourceDropDown.GetIntValueByIndex (ControlSourceDropDown.DropDownField.value));
			_Options.Append ("|");

			_Options.Append ("ANI:");
			_Options.Append (ControlAnimationDropDown.GetIntValueByIndex (ControlAnimationDropDown.DropDownField.value));
			_Options.Append ("|");

			// GAP and FADE are written only for the Scene type, matching the fields
			// SetAnimationDropdown shows.
			if ((CS_GlobalCollections.ENUM_ControlType)ControlTypeDropDown.GetIntValueByIndex (ControlTypeDropDown.DropDownField.value) == CS_GlobalCollections.ENUM_ControlType.Scene) {
				_Options.Append ("GAP:");
				_Options.Append (HoldTimeIncDec.GetDBValue ());
				_Options.Append ("|");

				_Options.Append ("FADE:");
				_Options.Append (1);
				_Options.Append ("|");
			}

			if (PlaySoundToggle.isOn) {
				_Options.Append ("SOUND");
				_Options.Append ("|");
			}

			// VAR is written only when the source value is 0 and the chosen item's int value is
			// above 0.
			if (ControlSourceDropDown.GetIntValueByIndex (ControlSourceDropDown.DropDownField.value) == 0 && BundleItemDropDown.GetIntValueByIndex (BundleItemDropDown.DropDownField.value) > 0) {
				_Options.Append ("VAR:");
				_Options.Append (BundleItemDropDown.GetIntValueByIndex (BundleItemDropDown.DropDownField.value));
				_Options.Append ("|");
			}

			// BLK and SEND_P are always appended as bare flags with no value.
			_Options.Append ("BLK");
			_Options.Append ("|");
			_Options.Append ("SEND_P");
			_Options.Append ("|");

			QuickButton.Options = _Options.ToString ();
		}

		/// <summary>
		/// With _OnlyCurrentCampaign set but no current campaign bundle, the list stays empty and
		/// the dropdown holds only its placeholder.
		/// </summary>
		private IEnumerator GenerateAvailableBundles (string _Filter, bool _OnlyCurrentCampaign = false) {
			List<DS_BundlesJSON.DS_BundleData> _AvailableBundles = new List<DS_BundlesJSON.DS_BundleData> ();

			//	If only the current campaign, add to the list.
			if (_OnlyCurrentCampaign && !string.IsNullOrEmpty (CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle)) {
				foreach (DS_BundlesJSON.DS_BundleData _BundleID in CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData)
					if (_BundleID.BundleID == CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle)
						_AvailableBundles.Add (_BundleID);
			} else if (!_OnlyCurrentCampaign) {
				// The prefix match is ordinal, so it is case-sensitive.
				foreach (DS_BundlesJSON.DS_BundleData _BundleID in CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData)
					if (_BundleID.BundleID.StartsWith (_Filter, System.StringComparison.Ordinal))
						_AvailableBundles.Add (_BundleID);
			}

			//	UPDATE	2018.01.23	Add the "No Selected" option to the beginning of the list.
			BundleDropDown.SetUpDropdown (_AvailableBundles.OrderBy (_BundleList => _BundleList.Name).Select (_BundleList => _BundleList.Name).Prepend ("No Bundle Selected").ToList (), null, _AvailableBundles.OrderBy (_BundleList => _BundleList.Name).Select (_BundleList => _BundleList.BundleID).Prepend ("").ToList (), null);

			// Waits one frame after filling the dropdown.
			yield return null;
		}

		/// <summary>
		/// An empty ID or "None" produces a list holding only the placeholder.
		/// </summary>
		private IEnumerator GenerateAvailableBundleItems (string _BundleID, string _FileIndexName) {
			List<BundleItems> _AvailableBundleItems = new List<BundleItems> ();

			if (!string.IsNullOrEmpty (_BundleID) && _BundleID != "None") {
				AssetBundleRequest _BundleRequest = null;

				// A bundle known to LoadedAssetBundles but not yet loaded is loaded first, and
				// this coroutine waits for it.
				if (!string.IsNullOrEmpty (_BundleID) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey (_BundleID) && CS_GlobalBundles.LoadedAssetBundles [_BundleID].LoadedAssetBundle == null)
					yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle (_BundleID);

				// IDs missing from LoadedAssetBundles skip the index read and end with the
				// placeholder-only list.
				if (!string.IsNullOrEmpty (_BundleID) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey (_BundleID) && CS_GlobalBundles.LoadedAssetBundles [_BundleID].LoadedAssetBundle != null) {
					_BundleRequest = CS_GlobalBundles.LoadedAssetBundles [_BundleID].LoadedAssetBundle.LoadAssetAsync<TextAsset> (_FileIndexName);
					yield return _BundleRequest;

					// If the asset is missing or not a TextAsset, no items are added.
					if (_BundleRequest.asset as TextAsset != null) {
						TextAsset _BundleItemJSON = _BundleRequest.asset as TextAsset;
						// JsonUtility needs the index text to match DS_BundlePackIndex's
						// serializable fields.
						DS_BundlePackIndex _BundleContents = JsonUtility.FromJson<DS_BundlePackIndex> (_BundleItemJSON.text);

						AddApplicableBundleItems (_BundleContents, _AvailableBundleItems);
					}
				}
				else yield return null;
			}
			else yield return null;

			//	UPDATE	2018.01.23	Add the "No Selected" option to the beginning of the list.
			BundleItemDropDown.SetUpDropdown (_AvailableBundleItems.Select (_BundleItemList => _BundleItemList.Name).Prepend ("No Bundle Item Selected").ToList (), null, _AvailableBundleItems.Select (_BundleItemList => _BundleItemList.ID).Prepend ("").ToList (), null);
		}
		private void AddApplicableBundleItems (DS_BundlePackIndex _BundleContent, List<BundleItems> _AvailableBundleItems) {
		}

		/// <summary>
		/// Name and ID go, in matching order after the placeholder, into the first and third lists
		/// passed to the item dropdown's SetUpDropdown.
		/// </summary>
		public class BundleItems {
			public string ID;
			public string Name;

			public BundleItems (string _ID, string _Name) {
				ID = _ID;
				Name = _Name;
			}
		}
	}
}
