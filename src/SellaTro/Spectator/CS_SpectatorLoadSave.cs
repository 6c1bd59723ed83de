/*
 * Runs a load/save dialog for spectator layouts. A main menu switches to a load or a save
 * sub-panel, and the single Close button either hides the dialog or carries out the visible
 * sub-panel's action. Saving walks every BC_SpectatorPanel under the spectator root, turns each
 * into a template content entry and hands the template to the global template store. Loading
 * clears the root, sets the streaming engine's live ID, then recreates panels from stored content
 * in saved order, one coroutine each. OpenLoadSaveDialog must run before save, clear or load,
 * because it supplies the root and canvas those steps use.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using static SellaTro.Data.DS_SpectatorTemplatesJSON;
using static SellaTro.Spectator.BC_SpectatorPanel;

namespace SellaTro.Spectator
{
    public class CS_SpectatorLoadSave : MonoBehaviour
    {
        [Header("Main")]
        [SerializeField] private RectTransform MainPanel = null;
        [Header("Menus")]
        [SerializeField] private RectTransform MainMenuPanel = null;
        [SerializeField] private RectTransform LoadMenuPanel = null;
        [SerializeField] private RectTransform SaveMenuPanel = null;
        [Header("Buttons")]
        [SerializeField] private UI.CS_Button LoadButton = null;
        [SerializeField] private UI.CS_Button SaveButton = null;
        [SerializeField] private UI.CS_Button BackButton = null;
        /// <summary>
        /// Its label and its action follow the visible sub-panel: Close, Load or Save.
        /// </summary>
        [SerializeField] private UI.CS_Button CloseButton = null;
        [SerializeField] private UI.CS_Button ClearButton = null;
        [Header("Panel Prefabs")]
        [SerializeField] private GameObject HolePrefab = null;
        [SerializeField] private GameObject TickerPrefab = null;
        [SerializeField] private GameObject ScrollerPrefab = null;
        [SerializeField] private GameObject ImagePrefab = null;
        [SerializeField] private GameObject BackgroundPrefab = null;
        [SerializeField] private GameObject TemplateImagePrefab = null;

        [Header("Load Menu")]
        [SerializeField] private CS_DropDownWithButtonNew TemplateToLoadDropDown = null;
        [SerializeField] private TextMeshProUGUI DescriptionText = null;

        [Header("Save Menu")]
        [SerializeField] private CS_EditWithButton NameTextBox = null;
        [SerializeField] private CS_EditWithButton DescriptionTextBox = null;

        /// <summary>
        /// Set by OpenLoadSaveDialog; its descendant panels are what gets saved, destroyed and
        /// recreated.
        /// </summary>
        private RectTransform SpectatorRoot = null;
        /// <summary>
        /// Handed to each recreated panel's runtime editor.
        /// </summary>
        private Canvas SpectatorCanvas = null;

        // Start is called before the first frame update
        void Start()
        {
            // Load and Save only switch sub-panels; Close(false) acts on the visible sub-panel,
            // and Clear empties the root and then forces the dialog shut.
            LoadButton.onClick.AddListener(() => LoadMenu());
            SaveButton.onClick.AddListener(() => SaveMenu());
            BackButton.onClick.AddListener(() => MainMenu());
            CloseButton.onClick.AddListener(() => Close(false));
            ClearButton.onClick.AddListener(() => ClearTemplate(true));

            // Built here from the global template list, with names as the labels and IDs as the
            // matching values in the same order.
            TemplateToLoadDropDown.SetUpDropdown(CS_GlobalData.GlobalDataInstance.SpectatorTemplatesData.SpectatorTemplateJSON.SpectatorTemplateData
                                                                                                       .Select(_Templates => _Templates.Name)
                                                                                                       .ToList(),
                                                  null,
                                                  CS_GlobalData.GlobalDataInstance.SpectatorTemplatesData.SpectatorTemplateJSON.SpectatorTemplateData
                                                                                                       .Select(_Templates => _Templates.ID)
                                                                                                       .ToArray());

            // Shows the description of the template whose ID matches the chosen entry; a negative
            // index or an ID with no match keeps the placeholder text.
            TemplateToLoadDropDown.DropDownField.onValueChanged.AddListener((_Index) =>
            {
                DescriptionText.text = "No Template Selected.";

                if (_Index >= 0)
                {
                    // The ID is looked up with a linear search, and the first template with that
                    // ID supplies the text.
                    uint IDToSearch = TemplateToLoadDropDown.GetUIntValueByIndex(_Index).Value;
                    for (int i = 0; i < CS_GlobalData.GlobalDataInstance.SpectatorTemplatesData.SpectatorTemplateJSON.SpectatorTemplateData.Count; i++)
                    {
                        if (CS_GlobalData.GlobalDataInstance.SpectatorTemplatesData.SpectatorTemplateJSON.SpectatorTemplateData[i].ID == IDToSearch)
                        {
                            DescriptionText.text = CS_GlobalData.GlobalDataInstance.SpectatorTemplatesData.SpectatorTemplateJSON.SpectatorTemplateData[i].Description;
                            break;
                        }
                    }
                }
            });

            // The name is edited through a modal input dialog; only Accept's result callback
            // writes back into the box, so Cancel leaves it unchanged.
            NameTextBox.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails ModalDetails = new ModalPanelDetails("Enter Template Name", NameTextBox.GetDisplayText());
                ModalDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                ModalDetails.Button2Details = new EventButtonDetails("Accept", () => { }, (x) => {
                    NameTextBox.AssignValues(x);
                });

                CS_DialogModule.DialogController.GetInput(ModalDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.SingleLine);
            });

            DescriptionTextBox.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails ModalDetails = new ModalPanelDetails("Enter Template Description", DescriptionTextBox.GetDisplayText());
                ModalDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                ModalDetails.Button2Details = new EventButtonDetails("Accept", () => { }, (x) => {
                    DescriptionTextBox.AssignValues(x);
                });

                // The description accepts multi-line input with newlines, unlike the single-line
                // name.
                CS_DialogModule.DialogController.GetInput(ModalDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            MainMenu();
        }

        /// <summary>
        /// Shows or hides the outer panel, records the root and canvas that later save, clear and
        /// load calls use, moves the dialog to the last sibling so it draws on top when shown, and
        /// returns to the main menu.
        /// </summary>
        public void OpenLoadSaveDialog(RectTransform _RootRT, Canvas _MainCanvas, bool _ShowPanel, uint _ID)
        {
            if (MainPanel != null) MainPanel.gameObject.SetActive(_ShowPanel);
            SpectatorRoot = _RootRT;
            SpectatorCanvas = _MainCanvas;
            if (_ShowPanel)
                transform.SetAsLastSibling();
            MainMenu();
        }

        /// <summary>
        /// From the main menu, or when forced, this hides the whole dialog. Otherwise it runs the
        /// visible sub-panel's action, and both actions force-close once they succeed. Save takes
        /// the selected dropdown ID and falls back to 0 when there is none, while Load reads
        /// .Value, so it needs a selected entry with an ID.
        /// </summary>
        private void Close(bool _ForceClose)
        {
            if (MainMenuPanel.gameObject.activeSelf || _ForceClose)
                gameObject.SetActive(false);
            else if (SaveMenuPanel.gameObject.activeSelf)
                SaveTemplate(TemplateToLoadDropDown.GetUIntValueByIndex(TemplateToLoadDropDown.DropDownField.value) ?? 0, NameTextBox.GetDBValue(), DescriptionTextBox.GetDBValue());
            else if (LoadMenuPanel.gameObject.activeSelf)
                LoadTemplate(TemplateToLoadDropDown.GetUIntValueByIndex(TemplateToLoadDropDown.DropDownField.value).Value);
        }

        private void LoadMenu()
        {
            // Preselects the template that is live in the streaming engine, so Load defaults to
            // it.
            TemplateToLoadDropDown.DropDownField.value = TemplateToLoadDropDown.GetIndex(CS_SpectatorStreamingEngine.SpectatorID);
            CloseButton.SetText("Load");

            MainMenuPanel.gameObject.SetActive(false);
            LoadMenuPanel.gameObject.SetActive(true);
            SaveMenuPanel.gameObject.SetActive(false);
            BackButton.gameObject.SetActive(true);
        }

        private void SaveMenu()
        {
            CloseButton.SetText("Save");

            MainMenuPanel.gameObject.SetActive(false);
            LoadMenuPanel.gameObject.SetActive(false);
            SaveMenuPanel.gameObject.SetActive(true);
            BackButton.gameObject.SetActive(true);
        }

        private void MainMenu()
        {
            CloseButton.SetText("Close");

            MainMenuPanel.gameObject.SetActive(true);
            LoadMenuPanel.gameObject.SetActive(false);
            SaveMenuPanel.gameObject.SetActive(false);
            BackButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// A blank name shows a message and returns with the dialog still open. Otherwise this
        /// builds a template with the given ID and adds one entry per BC_SpectatorPanel under the
        /// root, inactive ones included. Order is numbered 0, 1, 2… in the order
        /// GetComponentsInChildren returns them; for example, a background followed by a hole gives
        /// Order 0 and 1. It then stores the template and force-closes.
        /// </summary>
        private void SaveTemplate(uint _SpectatorID, string _Name, string _Description)
        {
            if (string.IsNullOrEmpty(_Name))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Template Name cannot be blank.", 0f);
                return;
            }

            DS_SpectatorTemplateData NewTemplate = new DS_SpectatorTemplateData();

            NewTemplate.ID = _SpectatorID;
            NewTemplate.Name = _Name;
            NewTemplate.Description = _Description;

            int Count = 0;
            foreach (BC_SpectatorPanel SpectatorPanel in SpectatorRoot.GetComponentsInChildren<BC_SpectatorPanel>(true))
            {
                // GetNextContentID is passed the template as built so far, before this entry is
                // added to it.
                NewTemplate.ContentData.Add(new DS_SpectatorTemplateContentData()
                {
                    ContentID = CS_GlobalData.GlobalDataInstance.SpectatorTemplatesData.GetNextContentID(NewTemplate),
                    PanelType = SpectatorPanel.SpectatorPanelType,
                    Name = SpectatorPanel.Name,
                    Description = SpectatorPanel.Description,
                    IsChild = false,
                    Order = Count,
                    Content = SpectatorPanel.SaveToContent()
                });

                Count++;
            }

            CS_GlobalData.GlobalDataInstance.SpectatorTemplatesData.AddUpdateTemplate(NewTemplate);

            Close(true);
        }

        /// <summary>
        /// Resets the live ID to 0 and destroys every panel object under the root, inactive ones
        /// too. Unity defers Destroy to the end of the frame, so the objects still exist for the
        /// rest of this call.
        /// </summary>
        public void ClearTemplate(bool _CloseAfterwards)
        {
            CS_SpectatorStreamingEngine.SpectatorID = 0;

            foreach (BC_SpectatorPanel SpectatorPanel in SpectatorRoot.GetComponentsInChildren<BC_SpectatorPanel>(true))
                Destroy(SpectatorPanel.gameObject);

            if (_CloseAfterwards)
                Close(true);
        }

        public void LoadTemplate(uint _SpectatorID)
        {
            // Set the live ID after clearing, because ClearTemplate resets it to 0; the lookup
            // below then reads the reassigned value.
            ClearTemplate(false);
            CS_SpectatorStreamingEngine.SpectatorID = _SpectatorID;

            DS_SpectatorTemplateData Template = CS_GlobalData.GlobalDataInstance.SpectatorTemplatesData.GetTemplate(CS_SpectatorStreamingEngine.SpectatorID);
            if (Template != null)
            {
                // Sorting by Order recreates panels in saved order. Each coroutine runs
                // synchronously up to its only yield at the end, so all panels are created within
                // this call; an unknown ID leaves the root empty.
                foreach (DS_SpectatorTemplateContentData Content in Template.ContentData.OrderBy(x => x.Order))
                    StartCoroutine(LoadSpectatorPanel(Content));
            }

            // The save-menu fields are prefilled only while the outer panel is visible, so a later
            // save starts with this template's name and description.
            if (Template != null && MainPanel != null && MainPanel.gameObject.activeSelf)
            {
                NameTextBox.AssignValues(Template.Name);
                DescriptionTextBox.AssignValues(Template.Description);
            }

            Close(true);
        }

        /// <summary>
        /// Instantiates the prefab that matches the entry's panel type under the root, restores its
        /// layout and options, and gives its editor the canvas. TemplateImage has its own prefab
        /// but is fetched as CS_SpectatorBackground. A type with no case here, such as Rule,
        /// Rotator or TextBox, leaves the panel null, so nothing is created or restored.
        /// </summary>
        private System.Collections.IEnumerator LoadSpectatorPanel(DS_SpectatorTemplateContentData _ContentToLoad)
        {
            BC_SpectatorPanel SpectatorPanel = null;

            switch (_ContentToLoad.PanelType)
            {
                case ENUM_SpectatorPanelType.Background:
                    SpectatorPanel = Instantiate(BackgroundPrefab, SpectatorRoot).GetComponent<CS_SpectatorBackground>();
                    break;
                case ENUM_SpectatorPanelType.Hole:
                    SpectatorPanel = Instantiate(HolePrefab, SpectatorRoot).GetComponent<CS_SpectatorHole>();
                    break;
                case ENUM_SpectatorPanelType.Image:
                    SpectatorPanel = Instantiate(ImagePrefab, SpectatorRoot).GetComponent<CS_SpectatorImage>();
                    break;
                case ENUM_SpectatorPanelType.Scroller:
                    SpectatorPanel = Instantiate(ScrollerPrefab, SpectatorRoot).GetComponent<CS_SpectatorScroller>();
                    break;
                case ENUM_SpectatorPanelType.TemplateImage:
                    SpectatorPanel = Instantiate(TemplateImagePrefab, SpectatorRoot).GetComponent<CS_SpectatorBackground>();
                    break;
                case ENUM_SpectatorPanelType.Ticker:
                    SpectatorPanel = Instantiate(TickerPrefab, SpectatorRoot).GetComponent<CS_SpectatorTicker>();
                    break;
            }

            if (SpectatorPanel != null)
            {
                // This runs straight after Instantiate and before Unity calls the new panel's
                // Start, so Start's listeners and image load see the restored values.
                SpectatorPanel.LoadFromContent(_ContentToLoad);
                SpectatorPanel.SetMainCanvas(SpectatorCanvas);
            }

            // This yield only ends the coroutine; all the work above happens during
            // StartCoroutine.
            yield return null;
        }
    }
}
