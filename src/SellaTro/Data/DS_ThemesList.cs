using UnityEngine;

using SellaTro.Utilities.FileIO;

namespace SellaTro.Data
{
    // -----------------------------------------------------------------------------
    // [Data] ThemesList : Collection of all current Themes
    // -----------------------------------------------------------------------------

    [CreateAssetMenu(fileName = "New Themes data", menuName = "N3/Global Data/Themes")]
    public class DS_ThemesList : BC_JSONLists
	{
        public DS_ThemesJSON ThemesJSON = new DS_ThemesJSON();

        public override void LoadJSON()
        {
            // Loads the themes file and passes CheckMainThemeFolder as a callback, so the themes
            // root directory can be created as part of loading rather than being assumed to exist.
            _LoadJSON<DS_ThemesJSON>(ref ThemesJSON, () => CheckMainThemeFolder(), false);
        }

        public override void SaveJSON()
        {
            _SaveJSON<DS_ThemesJSON>(ref ThemesJSON);
        }

        // Return a boolean whether Theme already exist in the LookupThemeID key
        public bool ThemeExists(string _ThemeIndex)
        {
            return (ThemesJSON.LookupThemeID.ContainsKey(_ThemeIndex));
        }

        // Return a boolean if a Theme folder has already previously been created
        public bool ThemeFolderExists(string _ThemeIndex)
        {
            return CS_UtilitiesFileIO.DirectoryExists(string.Format("{0}{1}/", CS_GlobalConst.__JSON_THEMES_ROOT__, _ThemeIndex));
        }

        /// <summary>
        /// Creates the themes root directory only when it is absent, so calling this repeatedly
        /// does nothing after the first time.
        /// </summary>
        public void CheckMainThemeFolder()
        {
            // Make sure there IS a Themes Root directory already
            if (!CS_UtilitiesFileIO.DirectoryExists(CS_GlobalConst.__JSON_THEMES_ROOT__)) { CS_UtilitiesFileIO.DirectoryCreate(CS_GlobalConst.__JSON_THEMES_ROOT__); }
            
        }

        // Create a Theme folder (no checks, just do it)
        public void CreateThemeFolder(string _ThemeIndex)
        {
            // Theme folders are the themes root followed by the theme index and a trailing slash,
            // the same path ThemeFolderExists builds, so both must change together.
            string ThemeRootFolder = string.Format("{0}{1}/", CS_GlobalConst.__JSON_THEMES_ROOT__, _ThemeIndex);

            // Make sure there isn't already a Theme directory (this shouldn't be necessary, but just in case)
            if (!CS_UtilitiesFileIO.DirectoryExists(ThemeRootFolder)) { CS_UtilitiesFileIO.DirectoryCreate(ThemeRootFolder); }
        }

        // Get a specific Theme
        public DS_ThemesJSON.DS_ThemeData GetTheme(string _ThemeIndex)
		{
            if (ThemeExists(_ThemeIndex))
            {
                // The lookup maps a theme index to a position in ThemeData, so it must be rebuilt
                // whenever ThemeData is reordered or changed, or this returns the wrong theme.
                return ThemesJSON.ThemeData[ThemesJSON.LookupThemeID[_ThemeIndex]];
            }

            // Returns null for an unknown theme index, so callers must check before using the
            // result.
            return null;
        }
    };
};
