/*
 * Central table of constants: server and bundle locations, local folders and files under Unity's
 * persistent data directory, preference keys, name prefixes, file extensions, event option tokens
 * and display text. Static readonly fields are built in declaration order the first time the class
 * is used, so a composed path may only draw on fields declared above it or on consts. The gameset,
 * campaign, mood, theme and content paths are composite format strings with literal {0}, {1} and
 * {2} placeholders that callers fill through string.Format. Some values use the anti-cheat
 * library's ObscuredString and ObscuredInt types, which keep them encoded in memory.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

namespace SellaTro
{
    public static class CS_GlobalConst
    {
        //CONSTS FOR APP
        internal readonly static ObscuredString __SERVER_ROOT__ = "https://content-server.example/";
        /// <summary>
        /// Built from __SERVER_ROOT__, which has to stay declared above this line because static
        /// readonly fields initialize in textual order; __PLATFORM__ is a const and is therefore
        /// usable here even though it is declared near the bottom, giving a tail of
        /// Data+Versions/19/StandaloneWindows64/.
        /// </summary>
        internal readonly static ObscuredString __BUNDLE_ROOT__ = $"{__SERVER_ROOT__}Data+Versions/{19}/{__PLATFORM__}/";
        /// <summary>
        /// Previews sit in a fixed folder beside the versioned folders, so they do not follow the
        /// number or platform segment used by __BUNDLE_ROOT__.
        /// </summary>
        internal readonly static ObscuredString __BUNDLE_PREVIEWS_ROOT__ = $"{__SERVER_ROOT__}Data+Versions/Previews/";

        //SYRINSCAPE PAUSE
        internal readonly static ObscuredString __SYRINSCAPE_PLAYPAUSE__ = "syrinscape-fantasy:pause/";

        /// <summary>
        /// Maximum pixel sizes; the thumbnail limit is a quarter of the full limit on each side.
        /// </summary>
        public const int __IMAGE_MAX_SIZE__ = 1024;
        public const int __IMAGE_MAX_THUMBNAIL_SIZE__ = 256;

        /// <summary>
        /// Subscription mode codes: FREE is 0 and the rest climb in steps of 100 from 200, so
        /// comparing them by value orders them FREE, PLAYER, GM, TOTALIMMERSION, DEVELOPER.
        /// </summary>
        internal readonly static ObscuredInt ___SUBMODE_FREE__ = 0;
        internal readonly static ObscuredInt ___SUBMODE_PLAYER__ = 200;
        internal readonly static ObscuredInt ___SUBMODE_GM__ = 300;
        internal readonly static ObscuredInt ___SUBMODE_TOTALIMMERSION__ = 400;
        internal readonly static ObscuredInt ___SUBMODE_DEVELOPER__ = 500;

        //FOLDERS
        internal readonly static string __BACKUPRESTORE_ROOT__ = $"{Application.persistentDataPath}/ugm_backups/";
        /// <summary>
        /// Application.persistentDataPath is read only once, when the class is first used, so first
        /// use belongs on Unity's main thread.
        /// </summary>
        internal readonly static string __SCREENIE_ROOT__ = $"{Application.persistentDataPath}/ugm_screenies/";
        /// <summary>
        /// The themes, contents, gamesets, moods, overrides and server folders below all hang off
        /// this root; interpolating a field that is still null yields an empty string, so moving
        /// this line below them would turn them into bare relative paths such as "themes/".
        /// </summary>
        public readonly static string __JSON_ROOT__ = $"{Application.persistentDataPath}/ugm_data/";
        public readonly static string __CACHE_ROOT__ = $"{Application.persistentDataPath}/ugm_cache/";
        internal readonly static string __JSON_THEMES_ROOT__ = $"{__JSON_ROOT__}themes/";
        internal readonly static string __JSON_CONTENTS_ROOT__ = $"{__JSON_ROOT__}contents/";
        internal readonly static string __JSON_GAMESETS_ROOT__ = $"{__JSON_ROOT__}gamesets/";
        internal readonly static string __JSON_MOODS_ROOT__ = $"{__JSON_ROOT__}moods/";
        internal readonly static string __JSON_OVERRIDES__ = $"{__JSON_ROOT__}overrides/";
        internal readonly static string __UGM_SERVERHOST_ROOT__ = $"{__JSON_ROOT__}server/";
        /// <summary>
        /// A fixed file inside the server folder, composed in two steps from __JSON_ROOT__.
        /// </summary>
        internal readonly static string __UGM_SERVERHOST_FILE__ = $"{__UGM_SERVERHOST_ROOT__}ugmserver.dat";
        /// <summary>
        /// No trailing slash, so appending "x.png" gives .../ugm_data/tempx.png, a file beside the
        /// data folders rather than one inside a temp folder.
        /// </summary>
        internal readonly static string __JSON_TEMPIMAGESAVE__ = $"{__JSON_ROOT__}temp";

        //GAMESET PATHS
        internal readonly static string __JSON_GAMESET__ = $"{__JSON_GAMESETS_ROOT__}{{0}}/";
        /// <summary>
        /// Interpolation copies the text of __JSON_GAMESET__ unchanged, so its literal {0} survives
        /// as a placeholder: string.Format(__JSON_GAMESET_LICENSE__, "abc") gives
        /// .../ugm_data/gamesets/abc/license.
        /// </summary>
        internal readonly static string __JSON_GAMESET_LICENSE__ = $"{__JSON_GAMESET__}license";
        internal readonly static string __JSON_GAMESET_TEMPLATES__ = $"{__JSON_GAMESET__}templates/";
        internal readonly static string __JSON_GAMESET_MONSTERS__ = $"{__JSON_GAMESET__}images/monsters/";
        internal readonly static string __JSON_GAMESET_EQUIPMENT__ = $"{__JSON_GAMESET__}images/equipment/";
        internal readonly static string __JSON_GAMESET_SPECTATOR__ = $"{__JSON_GAMESET__}images/spectator/";
        internal readonly static string __JSON_GAMESET_THEME__ = $"{__JSON_GAMESET__}theme/";
        internal readonly static string __JSON_GAMESET_AUDIO__ = $"{__JSON_GAMESET__}audio/";
        internal readonly static string __JSON_GAMESET_CHARACTERS__ = $"{__JSON_GAMESET__}characters/";
        /// <summary>
        /// Takes a second argument: string.Format(this, "gs1", "hero") gives
        /// .../gamesets/gs1/characters/hero/.
        /// </summary>
        internal readonly static string __JSON_GAMESET_CHARACTERIMAGES__ = $"{__JSON_GAMESET__}characters/{{1}}/";
        internal readonly static string __JSON_GAMESET_CAMPAIGNS__ = $"{__JSON_GAMESET__}campaigns/";
        internal readonly static string __JSON_GAMESET_CAMPAIGN_FILES__ = $"{__JSON_GAMESET__}campaigns/{{1}}/";
        /// <summary>
        /// Inherits both placeholders from __JSON_GAMESET_CAMPAIGN_FILES__, so it needs a gameset
        /// id and a campaign id.
        /// </summary>
        internal readonly static string __JSON_GAMESET_CAMPAIGN_LICENSE__ = $"{__JSON_GAMESET_CAMPAIGN_FILES__}license";
        internal readonly static string __JSON_GAMESET_CAMPAIGN_AREA_ELEMENTS__ = $"{__JSON_GAMESET__}campaigns/{{1}}/areaelements/";
        internal readonly static string __JSON_GAMESET_CAMPAIGN_NPCS__ = $"{__JSON_GAMESET__}campaigns/{{1}}/npcs/";
        internal readonly static string __JSON_GAMESET_CAMPAIGN_PORTRAITS__ = $"{__JSON_GAMESET__}campaigns/{{1}}/portraits/";
        internal readonly static string __JSON_GAMESET_CAMPAIGN_MAPS__ = $"{__JSON_GAMESET__}campaigns/{{1}}/maps/";
        internal readonly static string __JSON_GAMESET_CAMPAIGN_IMAGES__ = $"{__JSON_GAMESET__}campaigns/{{1}}/images/";
        internal readonly static string __JSON_GAMESET_CAMPAIGN_AUDIO__ = $"{__JSON_GAMESET__}campaigns/{{1}}/audio/";
        /// <summary>
        /// Needs three arguments: string.Format(this, "g", "c", "n") gives
        /// .../gamesets/g/campaigns/c/npcs/n/; passing fewer than three makes string.Format throw
        /// FormatException.
        /// </summary>
        internal readonly static string __JSON_GAMESET_CAMPAIGN_NPCIMAGES__ = $"{__JSON_GAMESET__}campaigns/{{1}}/npcs/{{2}}/";
        /// <summary>
        /// The saved state file lives inside the campaign's own folder, next to its license.
        /// </summary>
        internal readonly static string __JSON_GAMESET_CAMPAIGNSTATE__ = $"{__JSON_GAMESET_CAMPAIGN_FILES__}gamestate.bytes";

        //MOODPACK PATHS
        internal readonly static string __JSON_MOODPACK__ = $"{__JSON_MOODS_ROOT__}{{0}}/";
        /// <summary>
        /// Same single placeholder pattern as the gameset paths: string.Format(this, "m1") gives
        /// .../ugm_data/moods/m1/license.
        /// </summary>
        internal readonly static string __JSON_MOODPACK_LICENSE__ = $"{__JSON_MOODPACK__}license";

        //THEMEPACK PATHS
        internal readonly static string __JSON_THEMEPACK__ = $"{__JSON_THEMES_ROOT__}{{0}}/";
        internal readonly static string __JSON_THEMEPACK_LICENSE__ = $"{__JSON_THEMEPACK__}license";

        //CONTENT PAK PATHS
        internal readonly static string __JSON_CONTENTPACK__ = $"{__JSON_CONTENTS_ROOT__}{{0}}/";
        internal readonly static string __JSON_CONTENTPACK_LICENSE__ = $"{__JSON_CONTENTPACK__}license";

        //CORE SETUP FILES
        internal const string __JSON_BUNDLE_INDEX_FILE__ = "bundleindex";
        /// <summary>
        /// Plain names with no extension; the per-pack license paths above spell "license" out on
        /// their own instead of using this const, so editing one leaves the others unchanged.
        /// </summary>
        internal const string __JSON_LICENSE_FILE__ = "license";

        //AUDIO DOWNLOAD FILENAMES
        public const string __AUDIO_WAKEUP_FILE__ = "wakeup";
        public const string __AUDIO_THEMESONG_FILE__ = "theme_music_full";
        public const string __AUDIO_THEUGM_FILE__ = "the_ugm";

        //AUDIO NAMED RESOURCES - INBUILT
        public readonly static ObscuredString __PACKINDEXFILE__ = "PackIndex";
        internal readonly static ObscuredString __HELLOFILE__ = "Hello";
        internal readonly static ObscuredString __REGSERVICEFILE__ = "RegService";

        //MESSAGE OF THE DAY
        internal readonly static string __STARTUPMESSAGEFILE__ = $"{__JSON_ROOT__}messages.bytes";

        //USERPREFS KEYS
        internal readonly static ObscuredString __LASTCHANNEL__ = "LastChannel";
        /// <summary>
        /// Storage keys: changing any of these strings means values saved under the old text are no
        /// longer found.
        /// </summary>
        internal readonly static ObscuredString __LASTCHANNELNAME__ = "LastChName";
        internal readonly static ObscuredString __LASTCHANNELDESC__ = "LastChDesc";
        internal readonly static ObscuredString __LASTSUCCESSFULLIP__ = "LastSuccessIP";
        internal readonly static ObscuredString __USERNAMEPREFSKEY__ = "UNForTheAppToUseToday";
        internal readonly static ObscuredString __USERPASSPREFSKEY__ = "LastPLoginTheUltimateGM";
        internal readonly static ObscuredString __USERLASTDATEPREFSKEY__ = "PreviousDateSuccessfullyLoggedIn";
        internal readonly static ObscuredString __USERSUBMODEPREFSKEY__ = "UserFormerSubscriptionMode";

        //DISCORD APP ID
        internal readonly static ObscuredString __DISCORD_APPID__ = "YOUR_DISCORD_APP_ID";

        //TEMPLATE CARD CONSTANTS
        internal const string __UNIQUEID_FORMAT__ = "00000000";
        /// <summary>
        /// With __UNIQUEID_FORMAT__, 42.ToString("00000000") gives "00000042"; this pattern with 1,
        /// 2, 3 and 4 gives "C1L2A3E4".
        /// </summary>
        internal const string __CAMPAIGN_UNIQUEELEMENTID__ = "C{0}L{1}A{2}E{3}";
        internal const string __CAMPAIGNIMAGENAME__ = "cpimage";
        internal const string __GAMESETIMAGENAME__ = "gsimage";
        internal const string __MOODIMAGENAME__ = "mpimage";
        internal const string __THEMEIMAGENAME__ = "tpimage";
        internal const string __LIVINGTABLEIMAGENAME__ = "ltimage";
        internal const string __SPECTATORCONTENTIMAGENAME__ = "scimage";
        internal const string __CONTENTIMAGENAME__ = "tkimage";
        /// <summary>
        /// The digit in each such name equals the prefix length ("char_" 5, "npc_" 4, "img_" 4,
        /// "imgtn_" 6, "ae_" 3, "enc_" 4, "loot_" 5), e.g. "char_hero".Substring(5) gives "hero".
        /// </summary>
        internal const string __CHARACTERPREFIX5___ = "char_";
        internal const string __NPCPREFIX4___ = "npc_";
        internal const string __IMAGEPREFIX4___ = "img_";
        /// <summary>
        /// "imgtn_" and "img_" differ at the fourth character, so a StartsWith("img_") check does
        /// not match thumbnail names.
        /// </summary>
        internal const string __THUMBNAILPREFIX6___ = "imgtn_";
        /// <summary>
        /// Built-in and user pack prefixes differ only in their first four characters, "ugm_"
        /// against "usr_", e.g. "ugm_gs_" and "usr_gs_".
        /// </summary>
        internal const string __GAMESETPREFIX___ = "ugm_gs_";
        internal const string __CAMPAIGNPACKPREFIX___ = "ugm_cp_";
        internal const string __MOODPACKPREFIX___ = "ugm_mp_";
        internal const string __THEMEPACKPREFIX___ = "ugm_tp_";
        internal const string __LIVINGTABLEPREFIX___ = "ugm_lt_";
        internal const string __SPECTATORCONTENTPREFIX___ = "ugm_sc_";
        internal const string __TOOLKITPREFIX___ = "ugm_tk_";
        internal const string __USERGAMESETPREFIX___ = "usr_gs_";
        internal const string __USERCAMPAIGNPACKPREFIX___ = "usr_cp_";
        internal const string __USERMOODPACKPREFIX___ = "usr_mp_";
        internal const string __USERTHEMEPACKPREFIX___ = "usr_tp_";
        internal const string __USERLIVINGTABLEPREFIX___ = "usr_lt_";
        internal const string __USERSPECTATORCONTENTPREFIX___ = "usr_sc_";
        internal const string __USERTOOLKITPREFIX___ = "usr_tk_";
        internal const string __AREAELEMENTPREFIX3___ = "ae_";
        internal const string __AREAENCOUNTERPREFIX4___ = "enc_";
        internal const string __AREALOOTPREFIX5___ = "loot_";
        internal const string __GLOBALAUDIOPREFIX___ = "gbla_";
        internal const string __CAMPAIGNAUDIOPREFIX___ = "cpga_";
        /// <summary>
        /// A complete name rather than a prefix; it has no trailing underscore like the others.
        /// </summary>
        internal const string __CAMPAIGNWORLDPREFIX___ = "wld_world_map";
        internal const string __CAMPAIGNCHAPTERPREFIX___ = "chap_";
        /// <summary>
        /// The leading underscore lets these follow another name directly, e.g. joining "chap_1",
        /// "_loc_" and "2" gives "chap_1_loc_2".
        /// </summary>
        internal const string __CAMPAIGNLOCATIONPREFIX___ = "_loc_";
        internal const string __CAMPAIGNAREAPREFIX___ = "_area_";
        internal const string __TEMPLATENEWGAMESETICON___ = "newgameset";
        internal const string __TEMPLATENEWMOODICON___ = "newmood";
        internal const string __TEMPLATENEWTHEMEICON___ = "newtheme";
        internal const string __TEMPLATENEWCONTENTICON___ = "newcontent";
        internal const string __TEMPLATENEWCHARACTERICON___ = "newcharacter";
        internal const string __TEMPLATENEWNPCICON___ = "newnpc";
        internal const string __TEMPLATENEWCAMPAIGNICON___ = "newcampaign";
        internal const string __TEMPLATENEWMONSTERICON___ = "newmonster";
        internal const string __TEMPLATEICON___ = "icon";
        internal const string __TEMPLATEJSON___ = "json";
        internal const string __TEMPLATETHUMBNAIL___ = "thumbnail";

        //FILE EXTENSIONS
        internal const string __JSON_EXTENSION__ = ".json";
        internal const string __WAV_EXTENSION__ = ".wav";
        internal const string __MP3_EXTENSION__ = ".mp3";
        internal const string __OGG_EXTENSION__ = ".ogg";
        internal const string __PNG_EXTENSION__ = ".png";
        internal const string __META_EXTENSION__ = ".meta";
        internal const string __JPG_EXTENSION__ = ".jpg";
        internal const string __BYTES_EXTENSION__ = ".bytes";
        internal const string __BACKUP_EXTENSION__ = ".n3";
        internal const string __BACKUP_BUNDLEEXTENSION__ = ".n3bundle";

        //FIXED CONSTANTS
        internal const int __TNET_TIMEOUT___ = 300;
        internal const int __SPECIALSYNCCHANNEL__ = 77377;
        // Most remote servers listed from one cloud request.
        internal const int ___UGM_REMOTE_SERVER_MAX_RETURN_AMOUNT___ = 10;

        //FLOATING POINT MULTIPLIER
        internal const int __FLOATMULTIPLIER__ = 1000;

        //EVENT OPTIONS
        internal const string __E_OPTION_SENTTOPLAYER__ = "SEND_P";
        /// <summary>
        /// Tokens ending in a colon are followed by a value, while SEND_P, LOOP, AUTOSTART,
        /// REQUIREACK, TIMESP, TIMEGL, CONTINUOUS, QFREE, SOUND and BLK carry no colon; the colon
        /// also prevents prefix clashes, since "XPLEFT:" does not start with "XP:" and "MON1NAME:"
        /// does not start with "MON1:".
        /// </summary>
        internal const string __E_OPTION_LOOP__ = "LOOP";
        internal const string __E_OPTION_XP__ = "XP:";
        internal const string __E_OPTION_XPLEFT__ = "XPLEFT:";
        internal const string __E_OPTION_XPDC__ = "XPDC:";
        internal const string __E_OPTION_XPMILESTONE__ = "MILESTONE:";
        internal const string __E_OPTION_JUMPCHAPTER__ = "JUMPC:";
        internal const string __E_OPTION_JUMPLOCATION__ = "JUMPL:";
        internal const string __E_OPTION_JUMPAREA__ = "JUMPA:";
        internal const string __E_OPTION_LOOT__ = "LOOT:";
        internal const string __E_OPTION_MAP__ = "MAP:";
        internal const string __E_OPTION_GAP__ = "GAP:";
        internal const string __E_OPTION_VARIANTS__ = "VAR:";
        internal const string __E_OPTION_AUTOSTART__ = "AUTOSTART";
        internal const string __E_OPTION_NPC1__ = "NPC1:";
        internal const string __E_OPTION_NPC2__ = "NPC2:";
        internal const string __E_OPTION_NPC3__ = "NPC3:";
        internal const string __E_OPTION_NPC4__ = "NPC4:";
        internal const string __E_OPTION_MON1__ = "MON1:";
        internal const string __E_OPTION_MON2__ = "MON2:";
        internal const string __E_OPTION_MON3__ = "MON3:";
        internal const string __E_OPTION_MON4__ = "MON4:";
        internal const string __E_OPTION_MON1NAME__ = "MON1NAME:";
        internal const string __E_OPTION_MON2NAME__ = "MON2NAME:";
        internal const string __E_OPTION_MON3NAME__ = "MON3NAME:";
        internal const string __E_OPTION_MON4NAME__ = "MON4NAME:";
        /// <summary>
        /// Indexed tokens: string.Format(this, 2) gives "ABILITY2:"; SKILL and DCVALUE follow the
        /// same pattern.
        /// </summary>
        internal const string __E_OPTION_ABILITY__ = "ABILITY{0}:";
        internal const string __E_OPTION_SKILL__ = "SKILL{0}:";
        internal const string __E_OPTION_DCVALUE__ = "DCVALUE{0}:";
        internal const string __E_OPTION_MESSAGEFROM__ = "MESSAGEFROM:";
        internal const string __E_OPTION_MESSAGEACK__ = "REQUIREACK";
        internal const string __E_OPTION_SEPARATOR__ = "SEPARATOR:";
        internal const string __E_OPTION_SPACER__ = "SPACER:";
        internal const string __E_OPTION_TRAPTYPE__ = "TRAPT:";
        internal const string __E_OPTION_TRAPNAME__ = "TRAPN:";
        internal const string __E_OPTION_RESTURL__ = "RESTURL:";
        internal const string __E_OPTION_TIMER_RT__ = "TIMERRT:";
        /// <summary>
        /// Joins two values with a colon, e.g. string.Format(this, 5, 30) gives "5:30".
        /// </summary>
        internal const string __E_OPTION_TIMER_RTFORMAT__ = "{0}:{1}";
        internal const string __E_OPTION_TIMER_RNDS__ = "TIMERRD:";
        internal const string __E_OPTION_TIMER_RNDSFORMAT__ = "{0}:{1}";
        internal const string __E_OPTION_TIMER_TIMESPLICING__ = "TIMESP";
        internal const string __E_OPTION_TIMER_GLOBAL__ = "TIMEGL";
        internal const string __E_OPTION_TIMER_CONTINUOUS__ = "CONTINUOUS";
        internal const string __E_OPTION_COUNTDOWN__ = "COUNTDOWN:";
        internal const string __E_OPTION_FILESOURCE__ = "FILESRC:";
        internal const string __E_OPTION_FILETYPE__ = "FILETYPE:";
        internal const string __E_OPTION_ILMAEVENT__ = "ILMAEVENT:";
        internal const string __E_OPTION_ILMAEVENT2__ = "ILMAEVENT2:";
        internal const string __E_OPTION_LAYOUTTYPE__ = "LAYOUT:";
        internal const string __E_OPTION_QFREETEXT__ = "QFREE";
        internal const string __E_OPTION_Q1ANSWER__ = "Q1:";
        internal const string __E_OPTION_Q2ANSWER__ = "Q2:";
        internal const string __E_OPTION_Q3ANSWER__ = "Q3:";
        internal const string __E_OPTION_Q4ANSWER__ = "Q4:";
        internal const string __E_OPTION_VOLUME__ = "VOL:";
        internal const string __E_OPTION_SPEED__ = "SPD:";
        internal const string __E_OPTION_SOUND__ = "SOUND";
        internal const string __E_OPTION_SCENECHANGE__ = "SCN:";
        internal const string __E_OPTION_SCENEANIMATION__ = "ANI:";
        internal const string __E_OPTION_FADE__ = "FADE:";
        internal const string __E_OPTION_BLOCK__ = "BLK";
        /// <summary>
        /// Marker strings wrapped in parentheses and underscores, which keeps them apart from
        /// ordinary names.
        /// </summary>
        internal const string __SHAPE_ID__ = "_(SHAPE)_";
        internal const string __POLYMORPH_ID__ = "_(POLYMORPH)";
        internal const string __SELF__ = "Self";
        internal const string __LOADPERC__ = "_LOADPERC_";


        //BOOK CONSTANTS
        internal const string __BOOK_ALLBOOKS__ = "ALLBOOKS";
        internal const string __BOOK_ALLRULES__ = "ALLRULES";
        /// <summary>
        /// Ten dashes.
        /// </summary>
        internal const string __BOOK_SEPARATOR__ = "----------";
        internal const string __BOOK_LOOKUPBOOKID__ = "LOOKUPS";
        internal const string __BOOK_LOOKUPDATACHAPTERID__ = "Gameset Data Lookups";
        internal const string __BOOK_LOOKUPRULESCHAPTERID__ = "Gameset Rule Lookups";

        //STATUSTYPE CONSTANTS
        internal const string __ALL__ = "All";
        internal const string __NOTHINGFOUND__ = "NOTHING FOUND";
        internal const string __NOTHINGSELECTED__ = "Nothing Selected";
        /// <summary>
        /// Rich-text layout: string.Format(this, "+2") puts a small "Mod" label on one line and
        /// "+2" on the next.
        /// </summary>
        internal const string __MODIFIERDISPLAYFORMAT__ = "<size=8>Mod</size>\n{0}";
        internal const string __SAVEDISPLAYFORMAT__ = "<size=8>Save</size>\n{0}";

        //PLATFORM INFO
        public const string __PLATFORM__ = "StandaloneWindows64";

        //TOTAL IMMERSION - TEXT
        internal const string __TOTAL_IMMERSION_ONLY__ = "<color=yellow><b><u>Upgrade for Total Immersion</u></b></color><br>Mood, Music and SFX are only available for the Total Immersion Tier.";
        internal const string __FRESHINSTALLPACK__ = "freshinstall/ugm_core_fresh_install";
    }
}
