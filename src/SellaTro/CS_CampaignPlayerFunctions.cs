/*
 * Builds and drives the campaign player's three element tracks and routes element types to their
 * prefabs, default titles and editor dialogs. LoadTracks sorts the global campaign element list by
 * Order and runs LoadTrack for tracks 1, 2 and 3 in turn. Each pass instantiates one prefab per
 * matching element under that track and links the elements into a previous/next chain.
 * SetCampaignModeDisplay switches the layout and every element between designer and play mode.
 * ReorderExistingElements renumbers and relinks elements from their current hierarchy order. The
 * GetOption overloads read prefixed values out of option string arrays.
 */
namespace SellaTro
{
    using SellaTro.Data;

    using System.Collections;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Scene component that other classes reach through the static CampaignPlayerFunctionsInstance,
    /// which Awake sets to the first instance. Apart from that static field, all of its fields are
    /// inspector-assigned references. The runtime state it changes lives elsewhere: in the chain
    /// links and Order values of the spawned BC_CampaignPlayerElement components, and in the active
    /// state of the UI objects it holds.
    /// </summary>
    public class CS_CampaignPlayerFunctions : MonoBehaviour
    {
        #region Variables
        // My Static Instance
        public static CS_CampaignPlayerFunctions CampaignPlayerFunctionsInstance = null;

        [Header("Sprites")]
        [SerializeField]
        internal Sprite[] SeparatorSprites = null;
        #endregion Variables

        #region Variables
        /// <summary>
        /// Container whose descendants, inactive ones included, are searched for every
        /// BC_CampaignPlayerElement when the display mode changes. Its vertical size and position
        /// are what SetCampaignModeDisplay adjusts.
        /// </summary>
        [Header("Track Cache")]
        [SerializeField]
        internal RectTransform TrackRoot = null;
        /// <summary>
        /// Parent for track 1. LoadTrack instantiates track 1 elements as its children, and
        /// ReorderExistingElements reads their hierarchy order back to renumber them, so sibling
        /// order under this transform is the element order. Track2 and Track3 play the same role
        /// for tracks 2 and 3.
        /// </summary>
        [SerializeField]
        internal RectTransform Track1 = null;
        [SerializeField]
        internal RectTransform Track2 = null;
        [SerializeField]
        internal RectTransform Track3 = null;

        /// <summary>
        /// Shown only while CS_CampaignPlayerController.DesignerMode is true;
        /// SetCampaignModeDisplay toggles it.
        /// </summary>
        [SerializeField]
        private RectTransform ElementButtonBar = null;
        #endregion Variables

        #region Variables
        /// <summary>
        /// One prefab per element type, chosen by GetElementPrefab and instantiated by LoadTrack. A
        /// prefab's root needs a BC_CampaignPlayerElement component for LoadTrack to link it into
        /// the track chain and set it up. Without one, the object is still created but is left
        /// unlinked and without data.
        /// </summary>
        [Header("Element Prefabs")]
        [SerializeField]
        private GameObject AbilityCheckPrefab = null;
        [SerializeField]
        private GameObject CluePrefab = null;
        [SerializeField]
        private GameObject EncounterPrefab = null;
        [SerializeField]
        private GameObject ExperiencePrefab = null;
        [SerializeField]
        private GameObject GMNotePrefab = null;
        [SerializeField]
        private GameObject HardwarePresetPrefab = null;
        [SerializeField]
        private GameObject ILMAPrefab = null;
        [SerializeField]
        private GameObject ImagePrefab = null;
        /// <summary>
        /// Chosen for the JumpTo element type.
        /// </summary>
        [SerializeField]
        private GameObject JumpToAreaPrefab = null;
        /// <summary>
        /// Chosen for the Loot element type.
        /// </summary>
        [SerializeField]
        private GameObject LootListPrefab = null;
        [SerializeField]
        private GameObject MapPrefab = null;
        [SerializeField]
        private GameObject MoodPrefab = null;
        [SerializeField]
        private GameObject MusicPrefab = null;
        /// <summary>
        /// Chosen for the NPCMonsterContainer element type.
        /// </summary>
        [SerializeField]
        private GameObject NPCPrefab = null;
        [SerializeField]
        private GameObject OverviewPrefab = null;
        [SerializeField]
        private GameObject POIPrefab = null;
        [SerializeField]
        private GameObject PreparedMessagePrefab = null;
        [SerializeField]
        private GameObject PreparedQuestionPrefab = null;
        [SerializeField]
        private GameObject PuzzlePrefab = null;
        [SerializeField]
        private GameObject QuestPrefab = null;
        [SerializeField]
        private GameObject RestURLPrefab = null;
        /// <summary>
        /// Chosen for the SceneAnimation element type.
        /// </summary>
        [SerializeField]
        private GameObject ScenePrefab = null;
        [SerializeField]
        private GameObject SeparatorPrefab = null;
        [SerializeField]
        private GameObject SFXPrefab = null;
        [SerializeField]
        private GameObject SpecialToolPrefab = null;
        [SerializeField]
        private GameObject SpacerPrefab = null;
        [SerializeField]
        private GameObject SpotifyPrefab = null;
        [SerializeField]
        private GameObject StoryTextPrefab = null;
        [SerializeField]
        private GameObject SyrinscapePrefab = null;
        [SerializeField]
        private GameObject TimerPrefab = null;
        [SerializeField]
        private GameObject TrapPrefab = null;
        [SerializeField]
        private GameObject WrapUpPointPrefab = null;


        /// <summary>
        /// Per-track objects whose active state simply follows DesignerMode in
        /// SetCampaignModeDisplay. Whether the track actually holds elements is not checked there.
        /// </summary>
        [SerializeField]
        private GameObject Track1NoItemsAdd = null;
        [SerializeField]
        private GameObject Track2NoItemsAdd = null;
        [SerializeField]
        private GameObject Track3NoItemsAdd = null;
        /// <summary>
        /// Supplies Track3Root, which LoadTracks hides once all tracks are built, and
        /// RefreshConnectedMode, which ReorderExistingElements calls after relinking.
        /// </summary>
        [SerializeField]
        private CS_CampaignPlayerSizer CampaignDesignerSizer = null;
        #endregion Variables

        #region Variables
        /// <summary>
        /// Large detail popup, hidden in Start and closed by BigViewCloseButton. It is internal, so
        /// other classes in the assembly can reach it and the viewers below.
        /// </summary>
        [Header("Big View")]
        [SerializeField]
        internal GameObject BigViewPopup = null;
        [SerializeField]
        private Button BigViewCloseButton = null;
        /// <summary>
        /// Viewers for NPC and monster details. Start deactivates both, so whichever one is shown
        /// has to be activated explicitly.
        /// </summary>
        [SerializeField]
        internal CS_SpectatorCharacterPanel NPCViewerNew = null;
        [SerializeField]
        internal CS_MonsterDetailPanel MonsterViewer = null;
        #endregion Variables

        #region Unity Functions
        /// <summary>
        /// Keeps a single registered instance. The first component to wake stores itself in the
        /// static field, and any later one destroys its entire GameObject, not just this component.
        /// Anything that reads the static field before this Awake runs gets null.
        /// </summary>
        private void Awake()
        {
            if (CampaignPlayerFunctionsInstance == null)
            {
                CampaignPlayerFunctionsInstance = this;
            }
            else if (CampaignPlayerFunctionsInstance != this)
            {
                // Unity carries out Destroy at the end of the current frame, so the duplicate
                // object still exists until then.
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Puts the big view into its closed state at startup: the close button gets its listener,
        /// and the popup and both viewers are deactivated. All four serialized references must be
        /// assigned, or this throws.
        /// </summary>
        private void Start()
        {
            // The listener hides only the popup itself; it leaves the NPC and monster viewers'
            // active states as they are.
            BigViewCloseButton.onClick.AddListener(() => BigViewPopup.SetActive(false));
            // Deactivating here means the popup starts closed even if it was left active in the
            // scene.
            BigViewPopup.SetActive(false);

            NPCViewerNew.gameObject.SetActive(false);

            MonsterViewer.gameObject.SetActive(false);
        }
        #endregion Unity Functions

        #region Init
        /// <summary>
        /// Coroutine that builds all three tracks from the global campaign element data. The list
        /// is sorted once by Order; OrderBy is stable, so elements with equal Order keep their
        /// original list order. Because the LINQ query is deferred, each LoadTrack enumeration
        /// re-sorts the list as it is at that moment. Tracks load strictly one after another,
        /// because yielding a Coroutine waits for it to finish. Track 2 therefore starts only after
        /// every track 1 element, including its bundle loading, is done.
        /// </summary>
        internal IEnumerator LoadTracks()
        {
            // Order The ElementList
            IOrderedEnumerable<DS_CampaignElementsJSON.DS_CampaignElementData> _ElementList = CS_GlobalData.GlobalDataInstance.CampaignElementsData.CampaignElementsJSON.CampaignElementData.OrderBy(s => s.Order);

            // Example: elements (Track 2, Order 5), (Track 1, Order 7) and (Track 2, Order 3)
            // produce the track 1 element first, then the track 2 elements with Order 3 and then
            // Order 5.
            Coroutine _Track1 = StartCoroutine(
                LoadTrack(1, Track1, _ElementList)
            );
            // Without these waits the three LoadTrack coroutines would run interleaved, and
            // LoadTracks would finish before the tracks were built.
            yield return _Track1;

            Coroutine _Track2 = StartCoroutine(
                LoadTrack(2, Track2, _ElementList)
            );
            yield return _Track2;

            Coroutine _Track3 = StartCoroutine(
                LoadTrack(3, Track3, _ElementList)
            );
            // After the third track finishes, the sizer's track 3 root is deactivated, so its
            // elements exist but start hidden. They still receive SetDesigner, because
            // SetCampaignModeDisplay includes inactive children.
            yield return _Track3;

            // Hide Track 3
            CampaignDesignerSizer.Track3Root.gameObject.SetActive(false);
        }

        /// <summary>
        /// Instantiates every element of one track in the given order and builds the previous/next
        /// chain between them. For each element it may first wait for its asset bundle, then
        /// creates the prefab under _Track, links and sets it up, and finally waits for the
        /// element's AfterAssetBundleIsLoaded routine before moving on. Creation order therefore
        /// equals the sorted order, and that also becomes the sibling order ReorderExistingElements
        /// relies on later.
        /// </summary>
        private IEnumerator LoadTrack(
            int _TrackNo,
            RectTransform _Track,
            IOrderedEnumerable<DS_CampaignElementsJSON.DS_CampaignElementData> _ElementList
        )
        {
            // Cache The Previous Element
            BC_CampaignPlayerElement _PreviousElement = null;

            // Loop Through All Elements
            foreach (DS_CampaignElementsJSON.DS_CampaignElementData _Element in _ElementList)
            {
                // Only elements whose Track equals _TrackNo belong here. A Track value other than
                // 1, 2 or 3 is skipped by all three passes and never instantiated.
                if (_Element.Track != _TrackNo)
                    continue;

                // A bundle is loaded on demand only when all three hold: the element names a
                // bundle, that ID is registered in LoadedAssetBundles, and its bundle object is
                // still null. An ID missing from the dictionary is not loaded here. The yield
                // makes instantiation wait until the loader finishes.
                if (!string.IsNullOrEmpty(_Element.BundleID) && 
                    CS_GlobalBundles.LoadedAssetBundles.ContainsKey(_Element.BundleID)
                    && CS_GlobalBundles.LoadedAssetBundles[_Element.BundleID].LoadedAssetBundle == null)
                    yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(_Element.BundleID);

                // Instantiate The Element In The Correct Track
                GameObject _ElementGameObject = Instantiate(
                    GetElementPrefab(_Element.ElementType),
                    _Track.transform
                );

                // Cache This Element
                BC_CampaignPlayerElement _ThisElement = _ElementGameObject.GetComponent<BC_CampaignPlayerElement>();
                // Objects without the component stay in the track but break the chain, because
                // _PreviousElement then becomes null and the next element starts a new chain.
                // Example: A, X (no component), B gives B.PreviousElement null, and this loop
                // never sets A.NextElement.
                if (_ThisElement != null)
                {
                    // The back link is set on each element and the forward link on its
                    // predecessor, so after the loop every adjacent pair points at each other.
                    // This loop does not assign the last element's NextElement.
                    _ThisElement.PreviousElement = _PreviousElement;

                    if (_ThisElement.PreviousElement != null)
                        _ThisElement.PreviousElement.NextElement = _ThisElement;

                    // The data is assigned before SetUpElementDisplay, so the setup call already
                    // has this element's data.
                    _ThisElement.ElementData = _Element;
                    _ThisElement.SetUpElementDisplay();
                }

                // Cache The New Previous Element
                _PreviousElement = _ThisElement;

                // Waits for each element's own bundle-dependent setup before the next one is
                // created, so creation stays in order. It is skipped when _ThisElement is null.
                if (_ThisElement != null)
                    yield return _ThisElement.AfterAssetBundleIsLoaded();
            }

            // One extra frame is yielded at the end, even for a track with no elements, before the
            // caller's wait completes.
            yield return null;
        }
        #endregion Init

        #region Campaign Designer Mode
        /// <summary>
        /// Applies the current CS_CampaignPlayerController.DesignerMode to the layout and to every
        /// element. Only the y parts of TrackRoot's size and position change: designer mode uses
        /// sizeDelta.y -125 and anchored y 12.5, play mode uses -100 and 0. For a vertically
        /// stretched rect with a centred pivot, the top inset stays 50 in both modes. The bottom
        /// inset rises from 50 to 75, freeing 25 units at the bottom.
        /// </summary>
        internal void SetCampaignModeDisplay()
        {
            // Set In Designer Campaign Mode
            TrackRoot.sizeDelta = new Vector2(
                TrackRoot.sizeDelta.x,
                CS_CampaignPlayerController.DesignerMode
                    ? -125f
                    : -100f
            );
            TrackRoot.anchoredPosition = new Vector2(
                TrackRoot.anchoredPosition.x,
                CS_CampaignPlayerController.DesignerMode
                    ? 12.5f
                    : 0f
            );

            // The three add placeholders and the element button bar follow the same flag, so
            // leaving designer mode hides them all.
            Track1NoItemsAdd.SetActive(CS_CampaignPlayerController.DesignerMode);
            Track2NoItemsAdd.SetActive(CS_CampaignPlayerController.DesignerMode);
            Track3NoItemsAdd.SetActive(CS_CampaignPlayerController.DesignerMode);

            ElementButtonBar.gameObject.SetActive(CS_CampaignPlayerController.DesignerMode);

            // The true argument includes inactive objects, so elements in a hidden track such as
            // track 3 also switch mode.
            BC_CampaignPlayerElement[] _Elements =
                TrackRoot.GetComponentsInChildren<BC_CampaignPlayerElement>(true);
            foreach (BC_CampaignPlayerElement _Element in _Elements)
                _Element.SetDesigner();
        }


        /// <summary>
        /// Renumbers and relinks every track from the elements' current hierarchy order. For each
        /// track it walks the elements, skips those flagged IsDestroyed, assigns Order 1, 2, 3 and
        /// rebuilds the previous/next links. Example: children A, B (IsDestroyed), C give A.Order 1
        /// and C.Order 2, with A.NextElement = C and C.PreviousElement = A; B's own fields are left
        /// as they were. Order restarts at 1 in each track. This works with LoadTracks because
        /// LoadTracks filters by Track after sorting.
        /// </summary>
        internal void ReorderExistingElements()
        {
            // Track 1
            int _TrackIndex = 1;
            // GetComponentsInChildren returns components depth-first in hierarchy order and, with
            // true, includes inactive ones. The sibling order under Track1 therefore decides the
            // new Order values.
            BC_CampaignPlayerElement[] _Elements = Track1.GetComponentsInChildren<BC_CampaignPlayerElement>(true);
            BC_CampaignPlayerElement _PreviousElement = null;
            foreach (BC_CampaignPlayerElement _Element in _Elements)
            {
                // Elements flagged IsDestroyed are still returned by the hierarchy search, so they
                // have to be filtered out here explicitly.
                if (_Element.IsDestroyed)
                    continue;

                _Element.ElementData.Order = _TrackIndex;
                _Element.PreviousElement = _PreviousElement;
                // NextElement is cleared first, so the last element of the track ends with null
                // even if it had a successor before. Every other element gets its forward link set
                // again on the following pass.
                _Element.NextElement = null;

                if (_PreviousElement != null)
                    _PreviousElement.NextElement = _Element;

                // _PreviousElement advances only past kept elements, which is how skipped ones
                // drop out of the chain.
                _PreviousElement = _Element;

                // The counter rises only for kept elements, so Order values run from 1 without
                // gaps.
                _TrackIndex++;
            }

            // Track 2
            _TrackIndex = 1;
            // Track 2 repeats the same pass with its own counter and chain, starting again at 1.
            _Elements = Track2.GetComponentsInChildren<BC_CampaignPlayerElement>(true);
            _PreviousElement = null;
            foreach (BC_CampaignPlayerElement _Element in _Elements)
            {
                if (_Element.IsDestroyed)
                    continue;

                _Element.ElementData.Order = _TrackIndex;
                _Element.PreviousElement = _PreviousElement;
                _Element.NextElement = null;

                if (_PreviousElement != null)
                    _PreviousElement.NextElement = _Element;

                _PreviousElement = _Element;

                _TrackIndex++;
            }

            // Track 3
            _TrackIndex = 1;
            // Track 3 is renumbered as well, including elements under a hidden root, since
            // inactive children are included.
            _Elements = Track3.GetComponentsInChildren<BC_CampaignPlayerElement>(true);
            _PreviousElement = null;
            foreach (BC_CampaignPlayerElement _Element in _Elements)
            {
                if (_Element.IsDestroyed)
                    continue;

                _Element.ElementData.Order = _TrackIndex;
                _Element.PreviousElement = _PreviousElement;
                _Element.NextElement = null;

                if (_PreviousElement != null)
                    _PreviousElement.NextElement = _Element;

                _PreviousElement = _Element;

                _TrackIndex++;
            }

            // Runs once, after all three tracks are relinked, with true passed through to the
            // sizer.
            CampaignDesignerSizer.RefreshConnectedMode(true);
        }
        #endregion Campaign Designer Mode

        #region Create / Edit New Element
        /// <summary>
        /// Maps an element type to its prefab for LoadTrack's Instantiate call. Each listed type
        /// has its own serialized prefab. Any type not listed falls through to OverviewPrefab, so
        /// an unrecognised type still produces an element, built from the overview prefab. A prefab
        /// left unassigned in the inspector comes back as null.
        /// </summary>
        public GameObject GetElementPrefab(CS_GlobalCollections.ENUM_ElementType _ElementType)
        {
            // Some enum names differ from their field names: JumpTo uses JumpToAreaPrefab, Loot
            // uses LootListPrefab, NPCMonsterContainer uses NPCPrefab and SceneAnimation uses
            // ScenePrefab.
            switch(_ElementType)
            {
                case CS_GlobalCollections.ENUM_ElementType.AbilityCheck:
                    return AbilityCheckPrefab;

                case CS_GlobalCollections.ENUM_ElementType.Clue:
                    return CluePrefab;

                case CS_GlobalCollections.ENUM_ElementType.Encounter:
                    return EncounterPrefab;

                case CS_GlobalCollections.ENUM_ElementType.Experience:
                    return ExperiencePrefab;

                case CS_GlobalCollections.ENUM_ElementType.GMNote:
                    return GMNotePrefab;

                case CS_GlobalCollections.ENUM_ElementType.HardwarePreset:
                    return HardwarePresetPrefab;

                case CS_GlobalCollections.ENUM_ElementType.ILMA:
                    return ILMAPrefab;

                case CS_GlobalCollections.ENUM_ElementType.Image:
                    return ImagePrefab;

                case CS_GlobalCollections.ENUM_ElementType.JumpTo:
                    return JumpToAreaPrefab;

                case CS_GlobalCollections.ENUM_ElementType.Loot:
                    return LootListPrefab;

                case CS_GlobalCollections.ENUM_ElementType.Map:
                    return MapPrefab;

                case CS_GlobalCollections.ENUM_ElementType.Mood:
                    return MoodPrefab;

                case CS_GlobalCollections.ENUM_ElementType.Music:
                    return MusicPrefab;

                case CS_GlobalCollections.ENUM_ElementType.NPCMonsterContainer:
                    return NPCPrefab;

                case CS_GlobalCollections.ENUM_ElementType.Overview:
                    return OverviewPrefab;

                case CS_GlobalCollections.ENUM_ElementType.POI:
                    return POIPrefab;

                case CS_GlobalCollections.ENUM_ElementType.PreparedMessage:
                    return PreparedMessagePrefab;

                case CS_GlobalCollections.ENUM_ElementType.PreparedQuestion:
                    return PreparedQuestionPrefab;

                case CS_GlobalCollections.ENUM_ElementType.Puzzle:
                    return PuzzlePrefab;

                case CS_GlobalCollections.ENUM_ElementType.Quest:
                    return QuestPrefab;

                case CS_GlobalCollections.ENUM_ElementType.RestURL:
                    return RestURLPrefab;

                case CS_GlobalCollections.ENUM_ElementType.SceneAnimation:
                    return ScenePrefab;

                case CS_GlobalCollections.ENUM_ElementType.Separator:
                    return SeparatorPrefab;

                case CS_GlobalCollections.ENUM_ElementType.SFX:
                    return SFXPrefab;

                case CS_GlobalCollections.ENUM_ElementType.SpecialTool:
                    return SpecialToolPrefab;

                case CS_GlobalCollections.ENUM_ElementType.Spacer:
                    return SpacerPrefab;

                case CS_GlobalCollections.ENUM_ElementType.Spotify:
                    return SpotifyPrefab;

                case CS_GlobalCollections.ENUM_ElementType.StoryText:
                    return StoryTextPrefab;

                case CS_GlobalCollections.ENUM_ElementType.Syrinscape:
                    return SyrinscapePrefab;

                case CS_GlobalCollections.ENUM_ElementType.Timer:
                    return TimerPrefab;

                case CS_GlobalCollections.ENUM_ElementType.Trap:
                    return TrapPrefab;

                case CS_GlobalCollections.ENUM_ElementType.WrapUpPoint:
                    return WrapUpPointPrefab;
            }

            // Else, Return An Overview
            return OverviewPrefab;
        }

        /// <summary>
        /// Returns the default display title for a type. It uses the same case list as
        /// GetElementPrefab and the same overview fallback, so a type not listed returns OVERVIEW.
        /// Most titles are the upper-case type name. A few differ: NPCMonsterContainer gives NPC,
        /// and Clue, GMNote and StoryText carry a short hint in brackets.
        /// </summary>
        public string GetElementDefaultTitle(CS_GlobalCollections.ENUM_ElementType _ElementType)
        {
            switch (_ElementType)
            {
                case CS_GlobalCollections.ENUM_ElementType.AbilityCheck:
                    return "ABILITY CHECK";

                case CS_GlobalCollections.ENUM_ElementType.Clue:
                    return "CLUE (Handout)";

                case CS_GlobalCollections.ENUM_ElementType.Encounter:
                    return "ENCOUNTER";

                case CS_GlobalCollections.ENUM_ElementType.Experience:
                    return "EXPERIENCE";

                case CS_GlobalCollections.ENUM_ElementType.GMNote:
                    return "GM NOTE (For you only)";

                case CS_GlobalCollections.ENUM_ElementType.HardwarePreset:
                    return "HARDWARE PRESET";

                case CS_GlobalCollections.ENUM_ElementType.ILMA:
                    return "ILMA";

                case CS_GlobalCollections.ENUM_ElementType.Image:
                    return "IMAGE";

                case CS_GlobalCollections.ENUM_ElementType.JumpTo:
                    return "JUMP TO AREA";

                case CS_GlobalCollections.ENUM_ElementType.Loot:
                    return "LOOT LIST";

                case CS_GlobalCollections.ENUM_ElementType.Map:
                    return "MAP";

                case CS_GlobalCollections.ENUM_ElementType.Mood:
                    return "MOOD";

                case CS_GlobalCollections.ENUM_ElementType.Music:
                    return "MUSIC";

                case CS_GlobalCollections.ENUM_ElementType.NPCMonsterContainer:
                    return "NPC";

                case CS_GlobalCollections.ENUM_ElementType.Overview:
                    return "OVERVIEW";

                case CS_GlobalCollections.ENUM_ElementType.POI:
                    return "POINT OF INTEREST";

                case CS_GlobalCollections.ENUM_ElementType.PreparedMessage:
                    return "PREPARED MESSAGE";

                case CS_GlobalCollections.ENUM_ElementType.PreparedQuestion:
                    return "PREPARED QUESTION";

                case CS_GlobalCollections.ENUM_ElementType.Puzzle:
                    return "PUZZLE";

                case CS_GlobalCollections.ENUM_ElementType.Quest:
                    return "QUEST";

                case CS_GlobalCollections.ENUM_ElementType.RestURL:
                    return "REST URL";

                case CS_GlobalCollections.ENUM_ElementType.SceneAnimation:
                    return "SCENE ANIMATION";

                case CS_GlobalCollections.ENUM_ElementType.Separator:
                    return "SEPARATOR";

                case CS_GlobalCollections.ENUM_ElementType.SFX:
                    return "SFX"; ;

                case CS_GlobalCollections.ENUM_ElementType.Spacer:
                    return "SPACER";

                case CS_GlobalCollections.ENUM_ElementType.SpecialTool:
                    return "SPECIAL TOOL";

                case CS_GlobalCollections.ENUM_ElementType.Spotify:
                    return "SPOTIFY";

                case CS_GlobalCollections.ENUM_ElementType.StoryText:
                    return "STORY TEXT (to read)";

                case CS_GlobalCollections.ENUM_ElementType.Syrinscape:
                    return "SYRINSCAPE";

                case CS_GlobalCollections.ENUM_ElementType.Timer:
                    return "TIMER";

                case CS_GlobalCollections.ENUM_ElementType.Trap:
                    return "TRAP";

                case CS_GlobalCollections.ENUM_ElementType.WrapUpPoint:
                    return "WRAP UP POINT";
            }

            // Else, Return An Overview
            return "OVERVIEW";
        }

        /// <summary>
        /// Opens the editor dialog for a new element of the given type. Each call passes null as
        /// the first argument, where ChangeExistingElement passes the existing element. The drop
        /// target, the _HotSpotTop flag and the prepared data are passed through unchanged.
        /// HardwarePreset, SpecialTool and any type without its own case open the story text
        /// editor.
        /// </summary>
        public void CreateNewElement(
            CS_GlobalCollections.ENUM_ElementType _ElementType,
            GameObject _DroppedOnGameObject,
            bool _HotSpotTop,
            DS_CampaignElementsJSON.DS_CampaignElementData _NewElement
        )
        {
            // Every case hands the same four arguments to a different CS_DialogElementEditorModule
            // method; only the method differs between cases.
            switch(_ElementType)
            {
                case CS_GlobalCollections.ENUM_ElementType.AbilityCheck:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayAbilityCheckEditor(
                        null,
                        _DroppedOnGameObject,
                        _HotSpotTop,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.Clue:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayClueEditor(
                        null,
                        _DroppedOnGameObject,
                        _HotSpotTop,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.Experience:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayExperienceEditor(
                        null,
                        _DroppedOnGameObject,
                        _HotSpotTop,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.GMNote:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayGMNoteEditor(
                        null,
                        _DroppedOnGameObject,
                        _HotSpotTop,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.ILMA:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayILMAEventEditor(
                        null,
                        _DroppedOnGameObject,
                        _HotSpotTop,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.Image:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayImageEditor(
                        null,
                        _DroppedOnGameObject,
                        _HotSpotTop,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.JumpTo:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayJumpToEditor(
                        null,
                        _DroppedOnGameObject,
                        _HotSpotTop,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.Map:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayMapEditor(
                        null,
                        _DroppedOnGameObject,
                        _HotSpotTop,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.Mood:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayMoodEditor(
                        null,
                        _DroppedOnGameObject,
                        _HotSpotTop,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.Music:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayMusicEditor(
                        null,
                        _DroppedOnGameObject,
                        _HotSpotTop,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.Overview:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayOverviewEditor(
                        null,
                        _DroppedOnGameObject,
                        _HotSpotTop,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.POI:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayPOIEditor(
                        null,
                        _DroppedOnGameObject,
                        _HotSpotTop,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.PreparedMessage:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayPreparedMessageEditor(
                        null,
                        _DroppedOnGameObject,
                        _HotSpotTop,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.PreparedQuestion:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayPreparedQuestionEditor(
                        null,
                        _DroppedOnGameObject,
                        _HotSpotTop,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.Puzzle:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayPuzzleEditor(
                        null,
                        _DroppedOnGameObject,
                        _HotSpotTop,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.Quest:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayQuestEditor(
                        null,
                        _DroppedOnGameObject,
                        _HotSpotTop,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.RestURL:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayRestURLEditor(
                        null,
                        _DroppedOnGameObject,
                        _HotSpotTop,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.SceneAnimation:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplaySceneAnimationEditor(
                        null,
                        _DroppedOnGameObject,
                        _HotSpotTop,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.Separator:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplaySeparatorEditor(
                        null,
                        _DroppedOnGameObject,
                        _HotSpotTop,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.SFX:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplaySFXEditor(
                        null,
                        _DroppedOnGameObject,
                        _HotSpotTop,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.Spacer:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplaySpacerEditor(
                        null,
                        _DroppedOnGameObject,
                        _HotSpotTop,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.Spotify:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplaySpotifyEditor(
                        null,
                        _DroppedOnGameObject,
                        _HotSpotTop,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.StoryText:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayStoryTextEditor(
                        null,
                        _DroppedOnGameObject,
                        _HotSpotTop,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.Syrinscape:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplaySyrinscapeEditor(
                        null,
                        _DroppedOnGameObject,
                        _HotSpotTop,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.Timer:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayTimerEditor(
                        null,
                        _DroppedOnGameObject,
                        _HotSpotTop,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.Trap:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayTrapEditor(
                        null,
                        _DroppedOnGameObject,
                        _HotSpotTop,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.WrapUpPoint:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayWrapUpPointEditor(
                        null,
                        _DroppedOnGameObject,
                        _HotSpotTop,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.NPCMonsterContainer:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayNPCEditor(
                        null,
                        _DroppedOnGameObject,
                        _HotSpotTop,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.Encounter:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayEncounterEditor(
                        null,
                        _DroppedOnGameObject,
                        _HotSpotTop,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.Loot:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayLootEditor(
                        null,
                        _DroppedOnGameObject,
                        _HotSpotTop,
                        _NewElement
                    );
                    break;



                // HardwarePreset shares the story text editor, as does SpecialTool below.
                case CS_GlobalCollections.ENUM_ElementType.HardwarePreset:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayStoryTextEditor(
                        null,
                        _DroppedOnGameObject,
                        _HotSpotTop,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.SpecialTool:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayStoryTextEditor(
                        null,
                        _DroppedOnGameObject,
                        _HotSpotTop,
                        _NewElement
                    );
                    break;

                // Any other value, including one outside the listed cases, also opens the story
                // text editor.
                default:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayStoryTextEditor(
                        null,
                        _DroppedOnGameObject,
                        _HotSpotTop,
                        _NewElement
                    );
                    break;
            }
        }

        /// <summary>
        /// Opens the editor for an existing element. The element itself goes first, the drop target
        /// is null and the flag is always true, with the new data passed through. Type-to-editor
        /// routing matches CreateNewElement case for case. A type with no case in these two
        /// methods, GetElementPrefab and GetElementDefaultTitle falls back to the story text
        /// editor, the overview prefab and the OVERVIEW title.
        /// </summary>
        public void ChangeExistingElement(
            CS_GlobalCollections.ENUM_ElementType _ElementType,
            BC_CampaignPlayerElement _CampaignPlayerElement,
            DS_CampaignElementsJSON.DS_CampaignElementData _NewElement
        )
        {
            // The cases mirror those in CreateNewElement; only the first three arguments differ.
            switch(_ElementType)
            {
                case CS_GlobalCollections.ENUM_ElementType.AbilityCheck:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayAbilityCheckEditor(
                        _CampaignPlayerElement,
                        null,
                        true,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.Clue:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayClueEditor(
                        _CampaignPlayerElement,
                        null,
                        true,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.Experience:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayExperienceEditor(
                        _CampaignPlayerElement,
                        null,
                        true,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.GMNote:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayGMNoteEditor(
                        _CampaignPlayerElement,
                        null,
                        true,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.ILMA:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayILMAEventEditor(
                        _CampaignPlayerElement,
                        null,
                        true,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.Image:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayImageEditor(
                        _CampaignPlayerElement,
                        null,
                        true,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.JumpTo:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayJumpToEditor(
                        _CampaignPlayerElement,
                        null,
                        true,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.Map:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayMapEditor(
                        _CampaignPlayerElement,
                        null,
                        true,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.Mood:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayMoodEditor(
                        _CampaignPlayerElement,
                        null,
                        true,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.Music:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayMusicEditor(
                        _CampaignPlayerElement,
                        null,
                        true,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.Overview:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayOverviewEditor(
                        _CampaignPlayerElement,
                        null,
                        true,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.POI:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayPOIEditor(
                        _CampaignPlayerElement,
                        null,
                        true,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.PreparedMessage:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayPreparedMessageEditor(
                        _CampaignPlayerElement,
                        null,
                        true,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.PreparedQuestion:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayPreparedQuestionEditor(
                        _CampaignPlayerElement,
                        null,
                        true,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.Puzzle:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayPuzzleEditor(
                        _CampaignPlayerElement,
                        null,
                        true,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.Quest:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayQuestEditor(
                        _CampaignPlayerElement,
                        null,
                        true,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.RestURL:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayRestURLEditor(
                        _CampaignPlayerElement,
                        null,
                        true,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.SceneAnimation:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplaySceneAnimationEditor(
                        _CampaignPlayerElement,
                        null,
                        true,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.Separator:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplaySeparatorEditor(
                        _CampaignPlayerElement,
                        null,
                        true,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.SFX:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplaySFXEditor(
                        _CampaignPlayerElement,
                        null,
                        true,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.Spacer:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplaySpacerEditor(
                        _CampaignPlayerElement,
                        null,
                        true,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.Spotify:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplaySpotifyEditor(
                        _CampaignPlayerElement,
                        null,
                        true,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.StoryText:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayStoryTextEditor(
                        _CampaignPlayerElement,
                        null,
                        true,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.Syrinscape:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplaySyrinscapeEditor(
                        _CampaignPlayerElement,
                        null,
                        true,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.Timer:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayTimerEditor(
                        _CampaignPlayerElement,
                        null,
                        true,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.Trap:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayTrapEditor(
                        _CampaignPlayerElement,
                        null,
                        true,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.WrapUpPoint:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayWrapUpPointEditor(
                        _CampaignPlayerElement,
                        null,
                        true,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.NPCMonsterContainer:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayNPCEditor(
                        _CampaignPlayerElement,
                        null,
                        true,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.Encounter:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayEncounterEditor(
                        _CampaignPlayerElement,
                        null,
                        true,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.Loot:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayLootEditor(
                        _CampaignPlayerElement,
                        null,
                        true,
                        _NewElement
                    );
                    break;



                // As in CreateNewElement, HardwarePreset and SpecialTool reuse the story text
                // editor.
                case CS_GlobalCollections.ENUM_ElementType.HardwarePreset:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayStoryTextEditor(
                        _CampaignPlayerElement,
                        null,
                        true,
                        _NewElement
                    );
                    break;

                case CS_GlobalCollections.ENUM_ElementType.SpecialTool:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayStoryTextEditor(
                        _CampaignPlayerElement,
                        null,
                        true,
                        _NewElement
                    );
                    break;




                default:
                    CS_DialogElementEditorModule.DialogElementEditorController.DisplayStoryTextEditor(
                        _CampaignPlayerElement,
                        null,
                        true,
                        _NewElement
                    );
                    break;
            }
        }
        #endregion Create / Edit New Element

        #region Options
        /// <summary>
        /// Finds the first option whose text contains _OptionToCheck and returns true with the rest
        /// of that option in _Return. Matching uses Contains, while removal always takes the first
        /// _OptionToCheck.Length characters, so the remainder is the value part when the key is at
        /// the option's start. Example: options { "Size:12", "Color:Red" } with key "Color:" give
        /// "Red". An option equal to the key returns true with null; no match, or an empty array,
        /// returns false with null.
        /// </summary>
        public static bool GetOption(string[] _AllOptions, string _OptionToCheck, ref string _Return)
        {
            foreach (string _Option in _AllOptions)
            {
                // String.Contains compares ordinally and is case-sensitive. Earlier entries win: {
                // "Speed:1", "Speed:2" } with key "Speed:" returns "1".
                if (_Option.Contains(_OptionToCheck))
                {
                    if (_Option.Length > _OptionToCheck.Length)
                        _Return = _Option.Remove(0, _OptionToCheck.Length);
                    else
                        _Return = null;

                    return true;
                }
            }

            // _Return is reset when nothing matches, so a value the caller passed in does not
            // survive a failed lookup.
            _Return = null;
            return false;
        }

        /// <summary>
        /// Integer form of the lookup, with the same first-Contains match and prefix removal. The
        /// remainder goes through int.TryParse. For example, { "Speed:15" } gives 15 and true,
        /// while an option equal to the key parses "0" and gives 0 and true. "Speed:abc" returns
        /// false with _ReturnInt set to 0 by the out parameter. When no option matches, _ReturnInt
        /// keeps the caller's value and the result is false.
        /// </summary>
        public static bool GetOption(string[] _AllOptions, string _OptionToCheck, ref int _ReturnInt)
        {
            // This string is local, so only the parsed integer reaches the caller.
            string _Return = null;

            foreach (string _Option in _AllOptions)
            {
                if (_Option.Contains(_OptionToCheck))
                {
                    // An option that is exactly the key counts as the value 0 rather than as a
                    // failure.
                    if (_Option.Length > _OptionToCheck.Length)
                        _Return = _Option.Remove(0, _OptionToCheck.Length);
                    else
                        _Return = "0";

                    if (!string.IsNullOrEmpty(_Return))
                    {
                        // int.TryParse without style or culture arguments uses the current culture
                        // and integer style. Leading or trailing white space and a leading sign
                        // are accepted, as in " -3" giving -3. Decimals such as "1.5" and values
                        // outside the int range fail.
                        if (int.TryParse(_Return, out _ReturnInt))
                            return true;
                        else
                            return false;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            // Else
            return false;
        }
        #endregion Options
    }
}
