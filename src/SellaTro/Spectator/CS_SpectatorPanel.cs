/*
 * Defines the base for spectator overlay panels and two concrete kinds. Each panel saves itself as
 * one '|'-separated string: the base writes an 'RT:' entry holding its RectTransform layout, and
 * subclasses append their own tagged entries. Loading splits that string, restores the layout,
 * then hands every entry to the subclass's LoadAdditional. CS_SpectatorImage refers to a local
 * file or an asset bundle item and loads it in a coroutine, falling back to a bundled default
 * sprite; CS_SpectatorHole stores a keying colour that tints its runtime editor's image.
 */
using UnityEngine;
using UnityEngine.UI;
using SellaTro.UI;
using static SellaTro.Data.DS_SpectatorTemplatesJSON;

namespace SellaTro.Spectator
{
    //=================================================
    //
    // CS_SpectatorPanel:
    //
    //=================================================
    public abstract class BC_SpectatorPanel : MonoBehaviour
    {
        /// <summary>
        /// Values are saved into templates as PanelType, so renumbering them would change which
        /// kind an existing saved template loads as.
        /// </summary>
        public enum ENUM_SpectatorPanelType : byte
        {
            None = 0,
            Background = 1,
            CharacterNPC = 2,
            Compendium = 3,
            ElementDisplay = 4,
            Encounter = 5,
            Hole = 6,
            Image = 7,
            Organiser = 8,
            Rotator = 9,
            Rule = 10,
            Scroller = 11,
            TextBox = 12,
            Ticker = 13,
            Trade = 14,
            WindowCapture = 15,
            TemplateImage = 16
        }

        public string Name;
        [TextArea(2, 10)]
        public string Description;
        /// <summary>
        /// Defaults to Hole; the serialized value on each prefab sets the type that gets saved.
        /// </summary>
        public ENUM_SpectatorPanelType SpectatorPanelType = ENUM_SpectatorPanelType.Hole;

        /// <summary>
        /// Must be assigned, because SetMainCanvas and CS_SpectatorHole.SetColour dereference it
        /// without a null check.
        /// </summary>
        [SerializeField] public CS_RuntimeEditor RuntimeEditor = null;

        /// <summary>
        /// Writes 'RT:' and eleven colon-separated numbers: anchorMin x/y, anchorMax x/y,
        /// anchoredPosition x/y, sizeDelta x/y, pivot x/y and Z rotation, ending with '|'. For
        /// example, a full-stretch centred panel gives 'RT:0:0:1:1:0:0:0:0:0.5:0.5:0|'. Both
        /// string.Format and float.Parse use the current culture's number format.
        /// </summary>
        private string SaveMainCointrolSize()
        {
            RectTransform SelectedRT = gameObject.GetComponent<RectTransform>();
            return string.Format("RT:{0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}:{8}:{9}:{10}|",
                SelectedRT.anchorMin.x, SelectedRT.anchorMin.y,
                SelectedRT.anchorMax.x, SelectedRT.anchorMax.y,
                SelectedRT.anchoredPosition.x, SelectedRT.anchoredPosition.y,
                SelectedRT.sizeDelta.x, SelectedRT.sizeDelta.y,
                SelectedRT.pivot.x, SelectedRT.pivot.y,
                SelectedRT.eulerAngles.z);
        }

        /// <summary>
        /// Expects the eleven values without the 'RT:' tag, since index 0 is read as anchorMin.x;
        /// with fewer than 11 pieces the layout stays unchanged.
        /// </summary>
        private void LoadMainCointrolSize(string _SizeContent)
        {
            string[] Content = _SizeContent.Split(':');

            if (Content.Length < 11)
                return;

            RectTransform SelectedRT = gameObject.GetComponent<RectTransform>();
            SelectedRT.anchorMin = new Vector2(float.Parse(Content[0]), float.Parse(Content[1]));
            SelectedRT.anchorMax = new Vector2(float.Parse(Content[2]), float.Parse(Content[3]));
            SelectedRT.anchoredPosition = new Vector2(float.Parse(Content[4]), float.Parse(Content[5]));
            SelectedRT.sizeDelta = new Vector2(float.Parse(Content[6]), float.Parse(Content[7]));
            SelectedRT.pivot = new Vector2(float.Parse(Content[8]), float.Parse(Content[9]));
            // Only the Z rotation is restored; X and Y are set to 0.
            SelectedRT.eulerAngles = new Vector3(0.0f, 0.0f, float.Parse(Content[10]));
        }

        /// <summary>
        /// Overrides build on this string and add their own tagged entries, each ending in '|'.
        /// </summary>
        public virtual string SaveToContent()
        {
            return SaveMainCointrolSize();
        }

        /// <summary>
        /// Empty or null content becomes a single empty option, content without '|' is one option,
        /// and otherwise a split on '|' gives one entry per tag plus an empty last piece after the
        /// trailing '|'. For example, 'RT:…|KEY:2|' gives 'RT:…', 'KEY:2' and ''. The layout is
        /// applied only when an 'RT:' entry is found, but LoadAdditional always runs, even on empty
        /// content.
        /// </summary>
        public void LoadFromContent(DS_SpectatorTemplateContentData _ContentData)
        {
            string SingleOption = "";
            string[] AllOptions;
            if (string.IsNullOrEmpty(_ContentData.Content))
                AllOptions = new[] { "" };
            else if (_ContentData.Content.Contains("|"))
                AllOptions = _ContentData.Content.Split('|');
            else
                AllOptions = new[] { _ContentData.Content };

            if (CS_CampaignPlayerFunctions.GetOption(AllOptions, "RT:", ref SingleOption))
                LoadMainCointrolSize(SingleOption);

            LoadAdditional(AllOptions);
        }

        /// <summary>
        /// Hook for subclasses to read their own tagged entries; the base ignores them.
        /// </summary>
        public virtual void LoadAdditional(string[] _AllOptions) { }

        public void SetMainCanvas(Canvas _MainCanvas)
        {
            RuntimeEditor.MainCanvas = _MainCanvas;
        }
    }

    /// <summary>
    /// Image panel whose picture comes from a copied local file or from an asset bundle item; the
    /// file name takes priority over the bundle both when saving and when loading.
    /// </summary>
    public class CS_SpectatorImage : BC_SpectatorPanel
    {
        [Header("Spectator Image Specific")]
        public Button SelectImage;
        public Image SpectatorImage;
        private string BundleID;
        private string BundleItemID;
        private string FileName;

        // Start is called before the first frame update
        private void Start()
        {
            SelectImage.onClick.AddListener(() => StartCoroutine(SelectNewImage()));
            // LoadImage clears the sprite first, so each call repeats the whole lookup from
            // scratch.
            StartCoroutine(LoadImage());
        }

        /// <summary>
        /// Fills the three image fields straight from their tagged entries and starts a reload;
        /// aspect preservation is on exactly when a bare PRESERVE entry is present.
        /// </summary>
        public override void LoadAdditional(string[] _AllOptions)
        {
            string SingleOption = "";

            CS_CampaignPlayerFunctions.GetOption(_AllOptions, "FILENAME:", ref FileName);
            CS_CampaignPlayerFunctions.GetOption(_AllOptions, "BUNDLEID:", ref BundleID);
            CS_CampaignPlayerFunctions.GetOption(_AllOptions, "BUNDLEITEM:", ref BundleItemID);
            StartCoroutine(LoadImage());

            SpectatorImage.preserveAspect = CS_CampaignPlayerFunctions.GetOption(_AllOptions, "PRESERVE", ref SingleOption);
        }

        /// <summary>
        /// Gives, for example, 'RT:…||FILENAME:path|PRESERVE|'. The base string already ends in
        /// '|', so the '|' added here leaves an empty entry after it. Bundle fields are written
        /// only when there is no file name and both are non-empty.
        /// </summary>
        public override string SaveToContent()
        {
            System.Text.StringBuilder DescriptionContent = new System.Text.StringBuilder();
            DescriptionContent.Append(base.SaveToContent());
            DescriptionContent.Append('|');

            if (!string.IsNullOrEmpty(FileName))
            {
                DescriptionContent.Append("FILENAME:");
                DescriptionContent.Append(FileName);
                DescriptionContent.Append('|');
            }
            else if (!string.IsNullOrEmpty(BundleID) && !string.IsNullOrEmpty(BundleItemID))
            {
                DescriptionContent.Append("BUNDLEID:");
                DescriptionContent.Append(BundleID);
                DescriptionContent.Append('|');
                DescriptionContent.Append("BUNDLEITEM:");
                DescriptionContent.Append(BundleItemID);
                DescriptionContent.Append('|');
            }

            if (SpectatorImage.preserveAspect)
            {
                DescriptionContent.Append("PRESERVE");
                DescriptionContent.Append('|');
            }

            return DescriptionContent.ToString();
        }

        private string GetImagePath()
        {
            if (!string.IsNullOrEmpty(FileName))
                return string.Format(CS_GlobalConst.__JSON_GAMESET_SPECTATOR__ + "{1}",
                                        CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetSingleData.ID,
                                        SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.FileGetFileName(FileName));
            else
                return null;
        }

        /// <summary>
        /// Looks for an existing local file first, then the named bundle's item loaded
        /// asynchronously, then the default sprite from the fresh-install bundle, loading that
        /// bundle first if its asset bundle is not yet loaded.
        /// </summary>
        protected System.Collections.IEnumerator LoadImage()
        {
            SpectatorImage.sprite = null;

            if (SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.FileExists(FileName))
                SpectatorImage.sprite = SellaTro.Utilities.ImageUtils.CS_UtilitiesImages.LoadImageFromFile(FileName).ConvertToSprite();
            else if (!string.IsNullOrEmpty(BundleID))
            {
                AssetBundleRequest BundleRequest = CS_GlobalBundles.LoadedAssetBundles[BundleID].LoadedAssetBundle.LoadAssetAsync<Sprite>(BundleItemID);
                yield return BundleRequest;
                if (BundleRequest != null)
                    SpectatorImage.sprite = BundleRequest.asset as Sprite;
            }

            if (SpectatorImage.sprite == null)
            {
                if (CS_GlobalBundles.LoadedAssetBundles.ContainsKey("freshinstall/ugm_core_fresh_install")) // check for ugm freshinstall
                {
                    if(CS_GlobalBundles.LoadedAssetBundles["freshinstall/ugm_core_fresh_install"].LoadedAssetBundle == null)
                        yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle("freshinstall/ugm_core_fresh_install");
                }

                AssetBundleRequest BundleRequest = CS_GlobalBundles.LoadedAssetBundles["freshinstall/ugm_core_fresh_install"].LoadedAssetBundle.LoadAssetAsync<Sprite>("newgameseticon");
                yield return BundleRequest;
                if (BundleRequest != null)
                    SpectatorImage.sprite = BundleRequest.asset as Sprite;
            }

            // Runs after the image is settled, so a Background ends up as the first sibling and a
            // TemplateImage as the second, drawing behind the other panels under the same parent.
            if (SpectatorPanelType == ENUM_SpectatorPanelType.Background)
                transform.SetSiblingIndex(0);
            else if (SpectatorPanelType == ENUM_SpectatorPanelType.TemplateImage)
                transform.SetSiblingIndex(1);
        }

        /// <summary>
        /// An empty or null path is ignored. Otherwise the picked image is saved as a PNG named
        /// after the source file, at the path built from the spectator format constant and the
        /// current game set ID. It is resized with the configured limit capped at 2048; for
        /// example, picking sky.jpg stores sky.png there. FileName then points at the copy and the
        /// image reloads.
        /// </summary>
        private void AssignNewImage(string _NewImage)
        {
            if (string.IsNullOrEmpty(_NewImage))
                return;

            string SavedAs = string.Format(CS_GlobalConst.__JSON_GAMESET_SPECTATOR__ + SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_NewImage) + ".png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID);
            SellaTro.Utilities.ImageUtils.CS_UtilitiesImages.SaveAndResizeImageToFile(_NewImage, SavedAs, Mathf.Min(CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MaxSizeSpecImage_Int, 2048f));

            FileName = SavedAs;
            StartCoroutine(LoadImage());
        }

        /// <summary>
        /// Waits for one fixed update before opening the picker, and the chosen path comes back
        /// through the callback into AssignNewImage.
        /// </summary>
        protected System.Collections.IEnumerator SelectNewImage()
        {
            // wait for the next fixed update
            yield return new WaitForFixedUpdate();

            // then do file picker
            SellaTro.Utilities.FilePickingUtils.CS_UtilitiesFilePicking.FilePicker("Pick New Image", 
                                                                                        _ImagePath => 
                                                                                        { 
                                                                                            AssignNewImage(_ImagePath);
                                                                                        },
                                                                                        "",
                                                                                        CS_GlobalCollections.ENUM_FilePickerType.Images);
        }
    }

    /// <summary>
    /// Panel filled with a solid keying colour, which is saved as 'KEY:n|' where n is the colour's
    /// byte value.
    /// </summary>
    public class CS_SpectatorHole : BC_SpectatorPanel
    {
        /// <summary>
        /// Saved as a byte (Green 0, Red 1, Blue 2, Magenta 3), so the member order has to stay
        /// fixed.
        /// </summary>
        public enum ENUM_KeyingColour : byte { Green, Red, Blue, Magenta }

        [Header("Spectator Hole Specific")]
        public ENUM_KeyingColour KeyingColour = ENUM_KeyingColour.Green;

        /// <summary>
        /// A missing KEY entry resets the colour to Green, and a stored value of 2 gives Blue.
        /// </summary>
        public override void LoadAdditional(string[] _AllOptions)
        {
            string SingleOption = "";
            if (CS_CampaignPlayerFunctions.GetOption(_AllOptions, "KEY:", ref SingleOption))
                KeyingColour = (ENUM_KeyingColour)byte.Parse(SingleOption);
            else
                KeyingColour = ENUM_KeyingColour.Green;

            SetColour();
        }

        public override string SaveToContent()
        {
            // The base string already ends in '|', so this appends straight after it; Magenta, for
            // example, gives 'RT:…|KEY:3|'.
            return base.SaveToContent() + string.Format("KEY:{0}|", (byte)KeyingColour);
        }

        public void SetColour()
        {
            // A byte outside the four members falls through to the default branch and shows green.
            switch (KeyingColour)
            {
                case ENUM_KeyingColour.Red: RuntimeEditor.PanelImage.color = Color.red; break;
                case ENUM_KeyingColour.Blue: RuntimeEditor.PanelImage.color = Color.blue; break;
                case ENUM_KeyingColour.Magenta: RuntimeEditor.PanelImage.color = Color.magenta; break;
                case ENUM_KeyingColour.Green:
                default: RuntimeEditor.PanelImage.color = Color.green; break;
            }
            // After tinting the image, the runtime editor is given that colour as its new base
            // colour.
            RuntimeEditor.SetNewBaseColour(RuntimeEditor.PanelImage.color);
        }
    }
}
