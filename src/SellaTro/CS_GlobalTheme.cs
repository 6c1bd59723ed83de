/*
 * Builds the list of available UI themes, picks the current one and pushes its colours and images
 * to every themeable text and image in the scene. LoadTheme is the usual entry point. On its first
 * run it calls GenerateAvailableThemes, which puts a built-in default theme first and then appends
 * themes read from asset bundles and from loose folders. It then hides the screen behind a fade to
 * black, picks the theme, calls ReloadTheme and fades back. The image helpers split splash screens
 * and door sprite sheets into sprites stored in ThemeImages.
 */
using System.Collections;

using UnityEngine;

using TMPro;

using SellaTro.Data;
using SellaTro.Utilities.FileIO;
using SellaTro.Utilities.ImageUtils;
using UnityEngine.Events;
using static SellaTro.Data.DS_ThemesJSON;
using System.IO;
using System.Collections.Generic;
using System;

namespace SellaTro
{

    /// <summary>
    /// Scene singleton holding the active theme; other code reaches it through GlobalThemeInstance.
    /// </summary>
    public class CS_GlobalTheme : MonoBehaviour
    {
        #region Static Public Fields and Enensions

        /// <summary>
        /// Set by the first instance to run Awake; stays null until then.
        /// </summary>
        public static CS_GlobalTheme GlobalThemeInstance;

        #endregion

        #region Public Editor Fields and Extensions

        public TMP_StyleSheet UGMStyleSheet = null;
        public TMP_SpriteAsset UGMEmojiSprites = null;
        

        #endregion

        #region Public Fields and Extensions

        /// <summary>
        /// Assigned inside LoadTheme's fade callback. ReloadTheme and the image loaders read its
        /// Name, FolderID and BundleTheme, so it must be set before they run.
        /// </summary>
        public DS_ThemeData CurrentTheme = null;
        public ThemeImages ThemeImages = new ThemeImages();

        #endregion

        #region Private Fields

        /// <summary>
        /// Makes LoadTheme rebuild the theme list only once per instance. Later LoadTheme calls
        /// reuse the saved list unless GenerateAvailableThemes is called directly.
        /// </summary>
        private bool ThemesGenerated = false;

        #endregion

        #region Enums

        /// <summary>
        /// Ignore is declared first, so it is value 0 and the default for an unset field of this
        /// type.
        /// </summary>
        public enum ENUM_ImageType
        {
            Ignore,
            SplashScreen,
            PlayerDoor,
            GMDoor,
            SpectatorDoor,
            GeneralDoor,
            SelectionScreenScroll
        }

        /// <summary>
        /// As with ENUM_ImageType, Ignore is value 0 and the default.
        /// </summary>
        public enum ENUM_TextType
        {
            Ignore,
            TitleText,
            SubTitleText,
            DoorText,
            OnDoorText,
            DialogHeaderText,
            DialogText,
            DialogButtonText
        }

        #endregion


        #region MonoBehaviour Implementation

        private void Awake()
        {
            if (GlobalThemeInstance == null)      //Check if instance already exists
            {
                GlobalThemeInstance = this;                //if not, set instance to this

                return;
            }
            else if (GlobalThemeInstance != this) //If instance already exists and it's not this:
                Destroy(gameObject);              //Then destroy this. This enforces our singleton pattern, meaning there can only ever be one instance of a manager.
        }
        #endregion

        #region Public Methods

        public System.Collections.IEnumerator LoadTheme()
        {
            CS_DebugModule.Debug("Generate Available Themes");
            if (!ThemesGenerated)
                yield return GenerateAvailableThemes();

            // Set only by the fade-back callback; the loop at the end polls it once per frame so
            // callers can yield on this coroutine until the screen is visible again.
            bool _Continue = false;
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.FadeToBlack(CS_OverlayAnimationsModule.ENUM_FadeSpeed.Normal, CS_OverlayAnimationsModule.ENUM_FadeAmount.Full, CS_OverlayAnimationsModule.ENUM_BlackoutType.Full, true,
                new UnityAction(() =>
                {
                    // Index 0 is always the default theme added first by GenerateAvailableThemes.
                    // It is used when no other theme exists or when the saved CurrentTheme name is
                    // not found by GetTheme.
                    if (CS_GlobalData.GlobalDataInstance.ThemeData.ThemesJSON.ThemeData.Count == 1 || CS_GlobalData.GlobalDataInstance.ThemeData.GetTheme(CS_GlobalData.GlobalDataInstance.ThemeData.ThemesJSON.CurrentTheme) == null)
                        CurrentTheme = CS_GlobalData.GlobalDataInstance.ThemeData.ThemesJSON.ThemeData[0];
                    else
                        CurrentTheme = CS_GlobalData.GlobalDataInstance.ThemeData.GetTheme(CS_GlobalData.GlobalDataInstance.ThemeData.ThemesJSON.CurrentTheme);

                    // Runs while the screen is fully black, so the swap of colours and sprites is
                    // not seen.
                    ReloadTheme();
                    CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.FadeBackToGame(CS_OverlayAnimationsModule.ENUM_FadeSpeed.Normal,
                        new UnityAction(() =>
                        {
                            _Continue = true;
                        })
                    );
                }), Color.black
            );

            while (!_Continue)
                yield return null;
        }

        public void ReloadTheme()
        {
            CS_DebugModule.Debug($"Loading Theme: {CurrentTheme.Name}");

            // The graphics quality setting is applied on every theme reload, not only when
            // settings change.
            QualitySettings.SetQualityLevel(CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.GraphicsQuality);

            int _Count = 0;
            // FindObjectsOfType returns only active objects, so themeables on inactive objects
            // keep their old look until they are themed some other way.
            CS_TMPThemeable[] _ThemeableTexts = FindObjectsOfType<CS_TMPThemeable>();
            foreach (CS_TMPThemeable _TMPThemeable in _ThemeableTexts)
            {
                _TMPThemeable.SetTheme();
                _Count++;
            }

            // The count exists only for this debug message.
            CS_DebugModule.Debug($"Theme Text Objects: {_Count}");

            _Count = 0;
            CS_ImageThemeable[] _ImageThemeable = FindObjectsOfType<CS_ImageThemeable>();
            foreach (CS_ImageThemeable _ThemeableImages in _ImageThemeable)
            {
                _ThemeableImages.SetTheme();
                _Count++;
            }

            CS_DebugModule.Debug($"Theme Image Objects: {_Count}");

            CS_DebugModule.Debug($"Finished Loading Theme: {CurrentTheme.Name}");
        }

        private DS_ThemeData CreateUGMDefaultTheme()
        {
            // FolderID is empty and BundleTheme is false, so PopulateGlobalImages takes its
            // Resources branch for this theme.
            DS_ThemeData _Theme = new DS_ThemeData
            {
                ThemeID = "",
                Name = "UGM Fantasy Default Theme",
                FolderID = "",
                Description = "Default UGM Fantasy Default Theme",

                CanRemove = true,
                BundleTheme = false,

                ThemeDetails = new ThemeDetails
                {
                    TitleText = "#FEB72C".ToColor(),
                    SubTitleText = Color.white,
                    DoorText = "#FFBA85".ToColor(),
                    OnDoorText = "#FFBA85".ToColor(),
                    ScrollText = "#3F1900".ToColor(),
                    DialogHeaderText = "#FEB72C".ToColor(),
                    DialogText = Color.white,
                    DialogButtonText = "#3F1900".ToColor(),

                    PlayerDetails = new PlayerDetails(),
                    GMDetails = new GMDetails()
                }
            };

            return _Theme;
        }

        public System.Collections.IEnumerator GenerateAvailableThemes()
        {
            DS_ThemeData _ThemeData;

            // The list is rebuilt from scratch each time, so removed bundles or folders drop out
            // and the default is always at index 0.
            CS_GlobalData.GlobalDataInstance.ThemeData.ThemesJSON.ThemeData.Clear();

            CS_GlobalData.GlobalDataInstance.ThemeData.ThemesJSON.ThemeData.Add(CreateUGMDefaultTheme());

            for (int _BundleIndex = 0; _BundleIndex < CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData.Count; _BundleIndex++)
            {
                // Only bundles whose name contains the prefix, in any letter case, are treated as
                // theme packs.
                if (CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData[_BundleIndex].BundleName.Contains("ugm_tp_", System.StringComparison.OrdinalIgnoreCase))
                {
                    // Each bundle is awaited in turn. If the "Theme" asset cannot be loaded, the
                    // callback never runs and that bundle adds no entry.
                    yield return GetBundleText(CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData[_BundleIndex].BundleID, "Theme", new UnityAction<TextAsset>(_ReturnJson =>
                    {
                        _ThemeData = JsonUtility.FromJson<DS_ThemeData>(_ReturnJson.text);
                        CS_GlobalData.GlobalDataInstance.ThemeData.ThemesJSON.ThemeData.Add(_ThemeData);
                    }));
                }
            }

            // Each subfolder of the themes root counts as a theme only if it holds a Theme.json
            // file; other folders are skipped.
            foreach (string _ExternalTheme in CS_UtilitiesFileIO.DirectoryGetAll(CS_GlobalConst.__JSON_THEMES_ROOT__))
            {
                if (CS_UtilitiesFileIO.FileExists($"{_ExternalTheme}/Theme{".json"}"))
                {
                    _ThemeData = JsonUtility.FromJson<DS_ThemeData>(CS_UtilitiesFileIO.FileReadAllText($"{_ExternalTheme}/Theme{".json"}"));
                    CS_GlobalData.GlobalDataInstance.ThemeData.ThemesJSON.ThemeData.Add(_ThemeData);
                }
            }

            // Persists the rebuilt list so that GetTheme and the saved CurrentTheme work against
            // it.
            CS_GlobalData.GlobalDataInstance.ThemeData.SaveJSON();

            ThemesGenerated = true;
        }

        /// <summary>
        /// Only calls _ReturnText when a TextAsset is found. When the ID is empty, the bundle is
        /// not registered or the asset is missing, the coroutine just ends and the caller sees no
        /// callback.
        /// </summary>
        static private System.Collections.IEnumerator GetBundleText(string _BundleID, string _BundleFilename, UnityAction<TextAsset> _ReturnText)
        {
            if (!String.IsNullOrEmpty(_BundleID) && !String.IsNullOrEmpty(_BundleFilename))
            {
                // A bundle that is registered but not yet loaded is loaded first. The second check
                // then confirms the load worked before any asset is read.
                if (CS_GlobalBundles.LoadedAssetBundles.ContainsKey(_BundleID) && CS_GlobalBundles.LoadedAssetBundles[_BundleID].LoadedAssetBundle == null)
                    yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(_BundleID);

                if (CS_GlobalBundles.LoadedAssetBundles.ContainsKey(_BundleID) && CS_GlobalBundles.LoadedAssetBundles[_BundleID].LoadedAssetBundle != null)
                {
                    AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[_BundleID].LoadedAssetBundle.LoadAssetAsync<TextAsset>(_BundleFilename);

                    yield return _BundleRequest;

                    if (_BundleRequest != null)
                    {
                        TextAsset _TextFile = _BundleRequest.asset as TextAsset;

                        if (_TextFile != null)
                            _ReturnText(_TextFile);
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as GetBundleText but loads a Sprite; the callback runs only on success.
        /// </summary>
        private System.Collections.IEnumerator GetBundleImage(string _BundleID, string _BundleFilename, UnityAction<Sprite> _ReturnSprite)
        {
            if (!String.IsNullOrEmpty(_BundleID) && !String.IsNullOrEmpty(_BundleFilename))
            {
                if (CS_GlobalBundles.LoadedAssetBundles.ContainsKey(_BundleID) && CS_GlobalBundles.LoadedAssetBundles[_BundleID].LoadedAssetBundle == null)
                    yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(_BundleID);

                if (CS_GlobalBundles.LoadedAssetBundles.ContainsKey(_BundleID) && CS_GlobalBundles.LoadedAssetBundles[_BundleID].LoadedAssetBundle != null)
                {
                    AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[_BundleID].LoadedAssetBundle.LoadAssetAsync<Sprite>(_BundleFilename);

                    yield return _BundleRequest;

                    if (_BundleRequest != null)
                    {
                        Sprite _Sprite = _BundleRequest.asset as Sprite;

                        if (_Sprite != null)
                            _ReturnSprite(_Sprite);
                    }
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Starts the splash loading without waiting for it, so ThemeImages.SplashScreen may still
        /// be unset when this method returns.
        /// </summary>
        private void LoadThemeSpritesheets()
        {
            StartCoroutine(PopulateGlobalImages());
        }
        #endregion

        #region Private Methods
        
        /// <summary>
        /// Chooses the splash source from two flags. A non-empty FolderID with BundleTheme false
        /// loads a PNG from the themes folder on disk. A non-empty FolderID with BundleTheme true
        /// uses FolderID as the bundle ID. An empty FolderID with BundleTheme false loads from
        /// Resources. An empty FolderID with BundleTheme true matches no branch and leaves
        /// SplashScreen unchanged.
        /// </summary>
        private IEnumerator PopulateGlobalImages()
        {
            if (!string.IsNullOrEmpty(CurrentTheme.FolderID) && !CurrentTheme.BundleTheme)
            {
                Texture2D _Splash = null;

                string _TempFilenameToLoad = $"{CS_GlobalConst.__JSON_THEMES_ROOT__}{ CurrentTheme.FolderID}/SplashScreen{".png"}";

                if (CS_UtilitiesFileIO.FileExists(_TempFilenameToLoad))
                    _Splash = CS_UtilitiesImages.LoadImageFromFile(_TempFilenameToLoad);

                if (_Splash != null)
                    _Splash.Compress(true);

                ThemeImages.SplashScreen = _Splash.ConvertToSprite();
            }
            else if (!string.IsNullOrEmpty(CurrentTheme.FolderID) && CurrentTheme.BundleTheme)
            {
                yield return GetBundleImage(CurrentTheme.FolderID, "SplashScreen",
                                                                        new UnityAction<Sprite>(_ReturnJson =>
                                                                        {
                                                                            // Only the sprite's texture is kept; ConvertToSprite
                                                                            // builds the stored sprite from it.
                                                                            Texture2D _Return = _ReturnJson.texture;
                                                                            ThemeImages.SplashScreen = _Return.ConvertToSprite();
                                                                        }));
            }
            else if (string.IsNullOrEmpty(CurrentTheme.FolderID) && !CurrentTheme.BundleTheme)
            {
                Texture2D _Splash = Resources.Load<Texture2D>(CS_UtilitiesFileIO.ReplaceFolderSeparator($"{CurrentTheme.FolderID}/SplashScreen"));

                ThemeImages.SplashScreen = _Splash.ConvertToSprite();
            }
        }

        /// <summary>
        /// Walks the sheet as a grid, column by column with rows inside, and counts cells until the
        /// IsEmpty check stops it. For example, a 512x256 texture with 4 columns and 2 rows gives
        /// 128x128 cells, and cell column 1, row 1 starts at x=128, y=128, measured from the
        /// texture's bottom-left as Sprite.Create expects. The most it can return is columns times
        /// rows, here 8.
        /// </summary>
        private int GetNumberOfSprites(ref Texture2D _Texture, float _Columns, float _Rows)
        {
            int _NumberOfSprites = 0;

            bool _FoundEnd = false;

            // The loop visits every column, so with 4 columns columns 0 to 3 are visited.
            for (int _Col = 0; _Col < _Columns; _Col++)
            {
                for (int _Row = 0; _Row < _Rows; _Row++)
                {
                    Sprite _Sprite = Sprite.Create(_Texture, new Rect((_Texture.width / _Columns) * _Col, (_Texture.height / _Rows) * _Row, _Texture.width / _Columns, _Texture.height / _Rows), new Vector2(0.5f, 0.5f), 100);

                    if (_Sprite.texture == null || _Sprite.texture.IsEmpty())
                    {
                        _FoundEnd = true;
                        break;
                    }

                    _NumberOfSprites++;
                }

                if (_FoundEnd)
                {
                    break;
                }
            }

            return _NumberOfSprites;
        }

        /// <summary>
        /// Slices the door sheet from Resources into ThemeImages.DoorSprites. It uses the same
        /// column-major order and cell size as GetNumberOfSprites, so array index 0 is the
        /// bottom-left cell, index 1 the cell above it, and so on.
        /// </summary>
        private void PopulateDoorSprites(float _Columns, float _Rows)
        {
            Texture2D _Texture = Resources.Load<Texture2D>(CS_UtilitiesFileIO.ReplaceFolderSeparator($"{CurrentTheme.FolderID}/SS_Doors"));

            int _NumberOfSprites = GetNumberOfSprites(ref _Texture, _Columns, _Rows);

            if (_NumberOfSprites > 0)
            {
                // Cell sizes are float divisions, so a texture width that does not divide evenly
                // gives fractional rect edges.
                float _Width = _Texture.width / _Columns;
                float _Height = _Texture.height / _Rows;
                int _NumberOfNeededSprites = 0;

                // The array is replaced only when at least one cell was counted; otherwise the
                // previous DoorSprites stays.
                ThemeImages.DoorSprites = new Sprite[_NumberOfSprites];

                for (int _Col = 0; _Col < _Columns; _Col++)
                {
                    for (int _Row = 0; _Row < _Rows; _Row++)
                    {
                        // Each sprite has a centred pivot and 100 pixels per unit, matching the
                        // sprites built while counting.
                        ThemeImages.DoorSprites[_NumberOfNeededSprites] = Sprite.Create(_Texture, new Rect(_Col * _Width, _Row * _Height, _Width, _Height), new Vector2(0.5f, 0.5f), 100);
                        _NumberOfNeededSprites++;

                        if (_NumberOfNeededSprites > _NumberOfSprites)
                        {
                            break;
                        }
                    }

                    if (_NumberOfNeededSprites > _NumberOfSprites)
                    {
                        break;
                    }
                }
            }
        }
        #endregion
    }
}
