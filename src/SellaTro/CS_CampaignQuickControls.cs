using System.Collections;
using System.Linq;
using SellaTro.Data;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// The GM's quick-controls side panel. It lists the quick audio and quick control buttons of the game set (global) and of the current
    /// campaign, keeps the "return to" state for a character or NPC sheet opened from a campaign or encounter, and opens NPC sheets. Engines
    /// that cover the screen move its canvas behind them while they run.
    /// </summary>
    public class CS_CampaignQuickControls : MonoBehaviour
    {
        #region Variables
        public static CS_CampaignQuickControls CampaignQuickControlsInstance = null;

        /// <summary>
        /// ElementID of the encounter to reopen when the campaign player loads again; 0 means none.
        /// </summary>
        public static uint EncounterToReturnOpen = 0;
        /// <summary>
        /// Set when a sheet was opened from another screen, so leaving the sheet goes back to that screen.
        /// </summary>
        public static bool ReturnCharSheetToPreviousScreen = false;

        [Header("Panel")]
        public Button OpenQuickControlsButton = null;
        [SerializeField] private Canvas PanelCanvas = null;
        [SerializeField] private CanvasGroup DetailPanel = null;
        [SerializeField] private int FrontSortingOrder = 10;
        [SerializeField] private int BackSortingOrder = 0;

        [Header("Button Images")]
        public Sprite SFXImage = null;
        public Sprite MusicImage = null;
        public Sprite SceneImage = null;
        public Sprite AnimationImage = null;

        [Header("Quick Buttons")]
        [SerializeField] private ScrollRect QuickAudioScroll = null;
        [SerializeField] private Transform QuickAudioParent = null;
        [SerializeField] private GameObject QuickAudioPrefab = null;
        [SerializeField] private Button AddQuickAudioButton = null;
        [SerializeField] private ScrollRect QuickControlsScroll = null;
        [SerializeField] private Transform QuickControlsParent = null;
        [SerializeField] private GameObject QuickControlPrefab = null;
        [SerializeField] private Button AddQuickControlButton = null;

        [Header("Engines")]
        [SerializeField] private Button DicePollingButton = null;

        private bool DetailPanelOpen = true;
        #endregion Variables

        #region Unity Functions
        private void Awake()
        {
            if (CampaignQuickControlsInstance == null)
                CampaignQuickControlsInstance = this;
            else if (CampaignQuickControlsInstance != this)
                Destroy(gameObject);
        }

        private void OnDestroy()
        {
            if (CampaignQuickControlsInstance == this)
                CampaignQuickControlsInstance = null;
        }

        private void Start()
        {
            OpenQuickControlsButton.onClick.AddListener(() => { ToggleDetailPanel(0.5f); });
            AddQuickAudioButton.onClick.AddListener(() => { AskGlobalOrCampaign("quick audio", NewQuickAudio); });
            AddQuickControlButton.onClick.AddListener(() => { AskGlobalOrCampaign("quick control", NewQuickControl); });
            DicePollingButton.onClick.AddListener(() => { OpenDicePolling(); });

            ToggleDetailPanel(0f, true);
        }
        #endregion Unity Functions

        #region Panel
        /// <summary>
        /// Opens the detail panel when it is closed and closes it when it is open, fading over _TweenTime seconds (0 is at once). _ForceClose
        /// always closes it. Opening rebuilds the button lists from the current game set and campaign.
        /// </summary>
        public void ToggleDetailPanel(float _TweenTime, bool _ForceClose = false)
        {
            DetailPanelOpen = !_ForceClose && !DetailPanelOpen;

            if (DetailPanelOpen)
            {
                PopulateQuickButtons();
                DetailPanel.gameObject.SetActive(true);
            }

            if (_TweenTime <= 0f)
            {
                DetailPanel.alpha = DetailPanelOpen ? 1f : 0f;
                DetailPanel.gameObject.SetActive(DetailPanelOpen);
            }
            else
                LeanTween.alphaCanvas(DetailPanel, DetailPanelOpen ? 1f : 0f, _TweenTime).setOnComplete(() => { DetailPanel.gameObject.SetActive(DetailPanelOpen); });
        }

        /// <summary>
        /// False puts the panel behind the full-screen engines (encounter, dice polling, trading, XP), true brings it back in front.
        /// </summary>
        public void SetCanvasOrderToFront(bool alwaysFront)
        {
            PanelCanvas.sortingOrder = alwaysFront ? FrontSortingOrder : BackSortingOrder;
        }

        /// <summary>
        /// Called when the return has been made. False keeps the encounter to reopen, because the campaign player still has to reopen it.
        /// </summary>
        public void ClearReturnFlags(bool _ClearEncounter = true)
        {
            ReturnCharSheetToPreviousScreen = false;
            if (_ClearEncounter) EncounterToReturnOpen = 0;
        }

        /// <summary>
        /// Loads the NPC and opens its sheet in campaign mode. Leaving the sheet returns to this screen; from an encounter, the campaign player
        /// reopens that encounter (its ElementID).
        /// </summary>
        public IEnumerator OpenNPCSheet(DS_CharacterSingleJSON.DS_CharacterData _NPCData, bool _FromEncounter = false, uint _EncounterElementID = 0)
        {
            yield return CS_GlobalData.GlobalDataInstance.LoadNPCData(_NPCData.CharacterID, _NPCData.CharacterName);
            CS_GlobalControllers.CharacterSheetMode = CS_GlobalCollections.ENUM_CharacterSheetMode.CampaignPlayerNPC;
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList = _NPCData;

            ReturnCharSheetToPreviousScreen = true;
            EncounterToReturnOpen = _FromEncounter ? _EncounterElementID : 0;

            CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CharacterSheet", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
        }
        #endregion Panel

        #region Quick Buttons
        /// <summary>
        /// Game set buttons are global; campaign buttons are listed only while a campaign is loaded. IsGlobal is not saved, so it is set here.
        /// </summary>
        private void PopulateQuickButtons()
        {
            foreach (Transform _Child in QuickAudioParent) Destroy(_Child.gameObject);
            foreach (Transform _Child in QuickControlsParent) Destroy(_Child.gameObject);

            bool _HasCampaign = !string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);

            foreach (CS_CampaignQuickControlsQuickAudio.QuickAudioButton _Data in CS_GlobalData.GlobalDataInstance.GameSetSingleData.GameSetSingleJSON.QuickAudioButtons) { _Data.IsGlobal = true; AddQuickAudio(_Data); }
            if (_HasCampaign)
                foreach (CS_CampaignQuickControlsQuickAudio.QuickAudioButton _Data in CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.QuickAudioButtons) { _Data.IsGlobal = false; AddQuickAudio(_Data); }

            foreach (CS_CampaignQuickControlsQuickControls.QuickControlButton _Data in CS_GlobalData.GlobalDataInstance.GameSetSingleData.GameSetSingleJSON.QuickControlButtons) { _Data.IsGlobal = true; AddQuickControl(_Data); }
            if (_HasCampaign)
                foreach (CS_CampaignQuickControlsQuickControls.QuickControlButton _Data in CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.QuickControlButtons) { _Data.IsGlobal = false; AddQuickControl(_Data); }
        }

        private CS_CampaignQuickControlsQuickAudio AddQuickAudio(CS_CampaignQuickControlsQuickAudio.QuickAudioButton _Data)
        {
            CS_CampaignQuickControlsQuickAudio _Button = Instantiate(QuickAudioPrefab, QuickAudioParent).GetComponent<CS_CampaignQuickControlsQuickAudio>();
            StartCoroutine(_Button.SetQuickButton(_Data, QuickAudioScroll));
            return _Button;
        }

        private CS_CampaignQuickControlsQuickControls AddQuickControl(CS_CampaignQuickControlsQuickControls.QuickControlButton _Data)
        {
            CS_CampaignQuickControlsQuickControls _Button = Instantiate(QuickControlPrefab, QuickControlsParent).GetComponent<CS_CampaignQuickControlsQuickControls>();
            StartCoroutine(_Button.SetQuickButton(_Data, QuickControlsScroll));
            return _Button;
        }

        /// <summary>
        /// A new button goes into the list only when its editor saves; a cancelled add removes the button again.
        /// </summary>
        private void NewQuickAudio(bool _IsGlobal)
        {
            CS_CampaignQuickControlsQuickAudio _Button = AddQuickAudio(new CS_CampaignQuickControlsQuickAudio.QuickAudioButton(_IsGlobal));
            _Button.EditQuickAudioButton(true, () => { Destroy(_Button.gameObject); });
        }

        private void NewQuickControl(bool _IsGlobal)
        {
            CS_CampaignQuickControlsQuickControls _Button = AddQuickControl(new CS_CampaignQuickControlsQuickControls.QuickControlButton(_IsGlobal));
            _Button.EditQuickControlButton(true, () => { Destroy(_Button.gameObject); });
        }

        /// <summary>
        /// Without a loaded campaign the new button can only be global.
        /// </summary>
        private void AskGlobalOrCampaign(string _What, UnityEngine.Events.UnityAction<bool> _Add)
        {
            if (string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID))
            {
                _Add(true);
                return;
            }

            ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("", string.Format("Add a <style=GMBold>global</style> {0} for the game set or one for this <style=GMBold>campaign</style> only?", _What));
            _ModalPanelDetails.Button1Details = new EventButtonDetails("Global", () => _Add(true));
            _ModalPanelDetails.Button2Details = new EventButtonDetails("Campaign", () => _Add(false));
            _ModalPanelDetails.Button3Details = new EventButtonDetails("Cancel", () => { });
            CS_DialogModule.DialogController.AskQuestion(_ModalPanelDetails, true);
        }
        #endregion Quick Buttons

        #region Dice Polling
        /// <summary>
        /// Opens the dice polling engine (a group check) with the game set's first four difficulty classes as its DC columns. Ask To Roll asks
        /// each connected player with an active character to make the game set's main roll on their own device.
        /// </summary>
        private void OpenDicePolling()
        {
            DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrWithIntLookupDataWithInt[] _DCs = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.DifficultyClassTable.Take(4).ToArray();
            string[] _DCHeaders = new string[4];
            int[] _DCValues = new int[4];
            for (int i = 0; i < _DCs.Length; i++) { _DCHeaders[i] = _DCs[i].Name; _DCValues[i] = _DCs[i].Lookup; }

            ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("Dice Polling", "");
            _ModalPanelDetails.Button1Details = new EventButtonDetails("Close", () => { });
            _ModalPanelDetails.Button2Details = new EventButtonDetails("Ask To Roll", () =>
            {
                foreach (CS_ConnectedPlayerData _Player in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
                    if ((_Player.ClientType == CS_GlobalCollections.ENUM_ClientType.Player || _Player.ClientType == CS_GlobalCollections.ENUM_ClientType.Traditional) && _Player.CharacterIsActive)
                        CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.AskPlayerToRoll(_Player.NetworkID, _Player.CharacterUniqueID, "Dice Polling", CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain[0].Value, 1, false, false, false);
            });
            CS_DialogGameModule.DialogController.OpenDicePollingEngine(_ModalPanelDetails, 0, _DCHeaders, _DCValues, null);
        }
        #endregion Dice Polling
    }
}
