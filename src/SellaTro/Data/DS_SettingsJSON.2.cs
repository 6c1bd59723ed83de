/*
 * Stores user settings, keeping each size, volume and reverb value twice: as a serialized integer
 * in thousandths and as a non-serialized float used at runtime. Unity's serialization callbacks
 * convert between each pair. OnBeforeSerialize multiplies each float by 1000 into its integer, and
 * OnAfterDeserialize divides each integer back into its float. Login credentials are never
 * serialized, and RebuildLookup fills them from ObscuredPrefs.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using System;

namespace SellaTro.Data
{
    [Serializable]
    public class DS_SettingsJSON : I_JSONable, ISerializationCallbackReceiver
    {
        [Header("Global")]
        public bool SettingsAreValid = false;
        public bool DisplayNetworkPlayPrompt = true;
        /// <summary>
        /// This flag is NonSerialized, so it is not written out with the other settings.
        /// </summary>
        [NonSerialized] public bool DisplayBundleUpdatesAvailablePrompt = true;
        public CS_GlobalCollections.ENUM_RollingType RollingType = CS_GlobalCollections.ENUM_RollingType.AnimatedAll;

        [Header("Campaign Track Sizes")]
        public int Track1Percentage = 70;
        public int Track2Percentage = 30;
        public int Track3Percentage = 30;

        [Header("Graphics Settings")]
        public int GraphicsQuality = 0;
        public string UGMTheme = "";
        [Space]
        [SerializeField] private int MaxSizeMaps = 2048000;
        /// <summary>
        /// Runtime code reads and edits this value in place of MaxSizeMaps. Edits reach the
        /// serialized field only through OnBeforeSerialize.
        /// </summary>
        [NonSerialized] public float MaxSizeMaps_Int = 2048;
        [SerializeField] private int MaxSizeImages = 512000;
        [NonSerialized] public float MaxSizeImages_Int = 512;
        [SerializeField] private int MaxSizeThumb = 256000;
        [NonSerialized] public float MaxSizeThumb_Int = 256;
        [SerializeField] private int MaxSizeCard = 512000;
        [NonSerialized] public float MaxSizeCard_Int = 512;
        [SerializeField] private int MaxSizeSpecImage = 2048000;
        [NonSerialized] public float MaxSizeSpecImage_Int = 2048;

        [Header("Sound Settings")]
        public int SoundQuality = 0;
        /// <summary>
        /// Volumes and reverbs use the same scale, so -2000 here reads back as -2 and -80000 as
        /// -80.
        /// </summary>
        [SerializeField] private int OverallVolume = -2000;
        [NonSerialized] public float OverallVolume_Int = -2;
        [SerializeField] private int MusicVolume = -6000;
        [NonSerialized] public float MusicVolume_Int = -6;
        [SerializeField] private int SFXVolume = -8000;
        [NonSerialized] public float SFXVolume_Int = -8;
        [SerializeField] private int MaxSFXChannels = 5000;
        [NonSerialized] public float MaxSFXChannels_Int = 5;
        [Space]
        [SerializeField] private int MusicReverb = -80000;
        [NonSerialized] public float MusicReverb_Int = -80;
        [SerializeField] private int SFXReverb = -80000;
        [NonSerialized] public float SFXReverb_Int = -80;

        [Header("General Settings")]
        public string BroadcastName = "";
        public int AllowedConnections = 0;
        public int ConnectionMethod = 0;
        public bool ReceiveNetworkSoundCues = true;
        public bool EnableDebugMode = false;

        [Header("Advanced Settings")]
        public int CompressionMethod = 0;

        [Header("Encounter Settings")]
        public bool EncounterSkipDeadBadGuys = false;
        public bool EncounterHideDeadBadGuys = false;
        public bool EncounterAutoRollBadGuys = false;
        public bool EncounterAlwaysRerollTies = false;

        // Needs to have a lookup rebuilt for login data
        [NonSerialized] public ObscuredString UGMLoginUserName = "";
        [NonSerialized] public ObscuredString UGMLoginPassword = "";

        /// <summary>
        /// Dividing by 1000f is float division, which keeps fractions, so a stored 1500 becomes 1.5
        /// rather than 1.
        /// </summary>
        public void OnAfterDeserialize()
        {
            MaxSizeMaps_Int = (MaxSizeMaps / 1000f);
            MaxSizeImages_Int = (MaxSizeImages / 1000f);
            MaxSizeThumb_Int = (MaxSizeThumb / 1000f);
            MaxSizeCard_Int = (MaxSizeCard / 1000f);
            MaxSizeSpecImage_Int = (MaxSizeSpecImage / 1000f);

            OverallVolume_Int = (OverallVolume / 1000f);
            MusicVolume_Int = (MusicVolume / 1000f);
            SFXVolume_Int = (SFXVolume / 1000f);
            MaxSFXChannels_Int = (MaxSFXChannels / 1000f);

            MusicReverb_Int = (MusicReverb / 1000f);
            SFXReverb_Int = (SFXReverb / 1000f);
        }

        /// <summary>
        /// Convert.ToInt32 rounds the scaled float to the nearest integer rather than truncating
        /// it. It throws OverflowException if a float above about 2147483.647 is scaled past the
        /// int range.
        /// </summary>
        public void OnBeforeSerialize()
        {
            MaxSizeMaps = Convert.ToInt32(MaxSizeMaps_Int * 1000);
            MaxSizeImages = Convert.ToInt32(MaxSizeImages_Int * 1000);
            MaxSizeThumb = Convert.ToInt32(MaxSizeThumb_Int * 1000);
            MaxSizeCard = Convert.ToInt32(MaxSizeCard_Int * 1000);
            MaxSizeSpecImage = Convert.ToInt32(MaxSizeSpecImage_Int * 1000);

            OverallVolume = Convert.ToInt32(OverallVolume_Int * 1000);
            MusicVolume = Convert.ToInt32(MusicVolume_Int * 1000);
            SFXVolume = Convert.ToInt32(SFXVolume_Int * 1000);
            MaxSFXChannels = Convert.ToInt32(MaxSFXChannels_Int * 1000);

            MusicReverb = Convert.ToInt32(MusicReverb_Int * 1000);
            SFXReverb = Convert.ToInt32(SFXReverb_Int * 1000);
        }

        /// <summary>
        /// Reads the saved user name and password from ObscuredPrefs under the two key constants,
        /// falling back to an empty string when a key is absent. These fields are NonSerialized, so
        /// this call is what populates them after loading.
        /// </summary>
        public void RebuildLookup()
        {
            UGMLoginUserName = ObscuredPrefs.GetString(CS_GlobalConst.__USERNAMEPREFSKEY__, "");
            UGMLoginPassword = ObscuredPrefs.GetString(CS_GlobalConst.__USERPASSPREFSKEY__, "");
        }
    }
}
