/*
 * Describes installable UI themes: each entry has an ID, folder, name, description and nested sets
 * of Color values for general text, player screens and GM screens. RebuildLookup indexes the
 * ThemeData list by ThemeID, ignoring case, so a theme's record can be found from its ID.
 * CurrentTheme defaults to the string UGMFantasy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SellaTro.Data
{
    [Serializable]
    public class DS_ThemesJSON : I_JSONable
    {
        /// <summary>
        /// One theme record. CanRemove defaults to true, BundleTheme to false and InstalledVersion
        /// to 1 when nothing overrides them.
        /// </summary>
        [Serializable]
        public class DS_ThemeData
        {
            public string ThemeID;
            public string FolderID;
            public string Name;
            public string Description;
            public ThemeDetails ThemeDetails;
            public bool CanRemove = true;
            public bool BundleTheme = false;
            public int InstalledVersion = 1;
        }

        [Serializable]
        public class ThemeDetails
        {
            public PlayerDetails PlayerDetails;
            public GMDetails GMDetails;

            /// <summary>
            /// new Color() has all four channels at zero, so any color a theme's data leaves unset
            /// stays fully transparent black.
            /// </summary>
            public Color TitleText = new Color();
            public Color SubTitleText = new Color();
            public Color DoorText = new Color();
            public Color OnDoorText = new Color();
            public Color ScrollText = new Color();

            public Color DialogHeaderText = new Color();
            public Color DialogText = new Color();
            public Color DialogButtonText = new Color();
        }

        [Serializable]
        public class PlayerDetails
        {
            public Color PortraitText = new Color();
            public Color ButtonText = new Color();

            public Color XPText = new Color();
            public Color HPText = new Color();
            public Color HPFull = new Color();
            public Color HPHalf = new Color();
            public Color HPQuarter = new Color();

            public Color AbilityHeaderText = new Color();
            public Color AbilityText = new Color();

            public Color SkillHeaderText = new Color();
            public Color SkillText = new Color();
            public Color SkillPositiveText = new Color();
            public Color SkillNegativeText = new Color();

            public Color CombatStatsHeaderText = new Color();
            public Color CombatStatsText = new Color();

            public Color CombatActionsHeaderText = new Color();
            public Color CombatActionsText = new Color();

            public Color StorageStatsHeaderText = new Color();
            public Color StorageStatsText = new Color();
            public Color StorageStatsositiveText = new Color();
            public Color StorageStatsNegativeText = new Color();

            public Color EquipmentHeaderText = new Color();
            public Color EquipmentText = new Color();
            public Color EquipmentZeroText = new Color();

            public Color MagicHeaderText = new Color();
            public Color MagicText = new Color();

            public Color SpellsHeaderText = new Color();
            public Color SpellsText = new Color();

            public Color EnhancementsHeaderText = new Color();
            public Color EnhancementsText = new Color();
        }

        [Serializable]
        public class GMDetails
        {
            public Color TitleText = new Color();
        }

        public List<DS_ThemeData> ThemeData;
        public Dictionary<string, int> LookupThemeID;
        public string CurrentTheme = "UGMFantasy";

        /// <summary>
        /// An existing dictionary is reused by clearing it, so one supplied another way keeps its
        /// own comparer. Only a newly created dictionary ignores case.
        /// </summary>
        public void RebuildLookup()
        {
            if (LookupThemeID == null)
                LookupThemeID = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            else
                LookupThemeID.Clear();

            // Entries with a null ThemeID are skipped: they stay in ThemeData but cannot be found
            // by ID, and the indexes of later entries are unchanged. A repeated ThemeID makes Add
            // throw ArgumentException, and under OrdinalIgnoreCase IDs that differ only in case
            // count as repeats.
            for (int i = 0; i < ThemeData.Count; i++)
                if (ThemeData[i].ThemeID != null)
                    LookupThemeID.Add(ThemeData[i].ThemeID, i);
        }
    }
}
