/*
 * Downloads a playlist file from a URL with UnityWebRequest, parses it as m3u or pls depending on
 * the URL's ending, and refills the inherited Records list with one Record per usable entry before
 * raising onRecordsChange once. The URL is kept in CTPlayerPrefs under a key built from uid: Awake
 * reads it back, OnDestroy writes it, and assigning the URL property reloads when the auto-update
 * flag for the current mode is set. Download failures set errorMessage and call onErrorProvider;
 * parse problems only log warnings and may leave the previous Records in place.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using Crosstales.Common.Util;
using Crosstales.DJ.Model;
using Crosstales.DJ.Model.Enum;
using Crosstales.DJ.Util;

namespace Crosstales.DJ.Provider
{
    /// <summary>RecordProvider for playlist (.pls or .m3u).</summary>
    [HelpURL("https://docs.example/dj/api/record_provider_playlist.html")]
    public class RecordProviderPlaylist : BaseRecordProviderDB
    {
        #region Variables

        /// <summary>
        /// Serialized backing field; data saved under the name URL still loads here, and Awake may
        /// replace it with a value stored in CTPlayerPrefs.
        /// </summary>
        [FormerlySerializedAs("URL")] [Header("Specific Settings")] [Tooltip("URL to a playlist file containing the records.")] [SerializeField] private string url;

        #endregion


        #region Events

        /// <summary>
        /// Handed to the base class through the onRecordsChanged override below.
        /// </summary>
        [Header("Events")] public RecordsChangeEvent OnRecordsChanged;

        public ErrorProviderEvent OnErrorProviderInfo;

        #endregion


        #region Properties

        /// <summary>URL to a playlist file containing the records.</summary>
        public string URL
        {
            get => url;
            set
            {
                url = value;

                // AutoUpdate applies outside editor mode and AutoUpdateInEditor inside it; when
                // the flag for the current mode is off, the new URL is only stored.
                if ((AutoUpdate && !BaseHelper.isEditorMode) || (AutoUpdateInEditor && BaseHelper.isEditorMode))
                    Load(false);
            }
        }

        protected override RecordsChangeEvent onRecordsChanged => OnRecordsChanged;

        protected override ErrorProviderEvent onErrorProviderInfo => OnErrorProviderInfo;

        /// <summary>
        /// Chosen only from the URL's ending, compared case-insensitively: 'list.PLS' gives PLS,
        /// 'mix.m3u8' gives M3U, while 'list.pls?x=1' or 'list.txt' give UNKNOWN because the ending
        /// does not match.
        /// </summary>
        public PlayListFormat Format
        {
            get
            {
                if (!string.IsNullOrEmpty(url))
                {
                    if (url.EndsWith(".pls", StringComparison.OrdinalIgnoreCase))
                        return PlayListFormat.PLS;

                    if (url.EndsWith(".m3u", StringComparison.OrdinalIgnoreCase) || url.EndsWith(".m3u8", StringComparison.OrdinalIgnoreCase))
                        return PlayListFormat.M3U;
                }
                else
                {
                    Debug.LogWarning("'URL' is null or empty! Could not determine playlist format!", this);
                }

                return PlayListFormat.UNKNOWN;
            }
        }

        #endregion


        #region Private variables

        private string KEY_URL;

        /// <summary>
        /// Separator arrays for string.Split, created once and shared by both parsers.
        /// </summary>
        private static readonly char[] splitCharColon  = {':'};
        private static readonly char[] splitCharComma  = {','};
        private static readonly char[] splitCharEquals = {'='};

        /// <summary>
        /// UnityWebRequest.timeout is in seconds, so each playlist download is abandoned after 20
        /// seconds.
        /// </summary>
        private const int timeout = 20;

        #endregion


        #region MonoBehaviour methods

        protected override void Awake()
        {
            base.Awake();

            KEY_URL = "DJ_CFG_" + uid + "_URL";

            // A stored value overrides the URL serialized in the scene or prefab.
            if (CTPlayerPrefs.HasKey(KEY_URL))
                url = CTPlayerPrefs.GetString(KEY_URL);
        }

        private void OnDestroy()
        {
            // Whatever url holds when the component is destroyed becomes the value Awake restores
            // next time.
            CTPlayerPrefs.SetString(KEY_URL, url);
            CTPlayerPrefs.Save();
        }

        #endregion


        #region Protected methods

        /// <summary>Initiate the load.</summary>
        protected override void load()
        {
            // Anything not recognized as M3U, including UNKNOWN, goes to the pls reader, whose
            // header check then rejects text that is not pls.
            StartCoroutine(Format == PlayListFormat.M3U ? readFileM3U() : readFilePLS());
        }

        /// <summary>Load the 'm3u'-playlist file with the records.</summary>
        private IEnumerator readFileM3U()
        {
            if (!string.IsNullOrEmpty(url))
            {
                if (Config.DEBUG)
                    Debug.Log("URL: " + url, this);

                // The request uses the trimmed URL, while Format and the m3u path resolution use
                // url as stored.
                using (UnityWebRequest www = UnityWebRequest.Get(url.Trim()))
                {
                    www.timeout = timeout;
                    www.downloadHandler = new DownloadHandlerBuffer();

                    yield return www.SendWebRequest();

                    // Only protocol and connection errors count as failure; for any other result
                    // the downloaded text is parsed.
                    if (www.result != UnityWebRequest.Result.ProtocolError && www.result != UnityWebRequest.Result.ConnectionError)
                    {
                        parseM3U(www.downloadHandler.text);
                    }
                    else
                    {
                        // errorMessage is overwritten with this text before onErrorProvider
                        // reports it; Records are left unchanged.
                        errorMessage = "Could not load playlist file: '" + url + "'" + Environment.NewLine + www.error + Environment.NewLine + "Did you set the correct 'Url'?";
                        Debug.LogError(errorMessage, this);
                        onErrorProvider(errorMessage);
                    }
                }
            }
            else
            {
                Debug.LogWarning("'Url' is null or empty!" + Environment.NewLine + "Please add a valid url.", this);
            }
        }

        /// <summary>
        /// Turns m3u text into records: resolves the playlist's own directory for local URLs,
        /// checks for an #EXTM3U header, then walks the lines pairing each path line with the
        /// #EXTINF data above it.
        /// </summary>
        private void parseM3U(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                string     playlistPath      = null;
                string     playlistDirectory = null;

                if (url != null)
                {
                    try
                    {
                        // Remote http and https URLs skip resolution, leaving both variables null
                        // so every entry path is used exactly as written.
                        if (!url.StartsWith("http://") && !url.StartsWith("https://"))
                        {
                            // playlistPath only serves as a flag that resolution succeeded;
                            // relative entries are combined with the directory of the local
                            // path (a file URL is converted first), not the full path.
                            string localPath = url.StartsWith("file://") ? new Uri(url).LocalPath : url;
                            playlistPath      = Path.GetFullPath(localPath);
                            playlistDirectory = Path.GetDirectoryName(localPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.LogWarning($"Failed to determine parent directory for .m3u file: {url} - {ex}");
                        // This return happens before Records.Clear, so a URL that cannot be
                        // resolved keeps the previous records and raises no change.
                        return;
                    }
                }

                List<string> playList           = BaseHelper.SplitStringToLines(text, false, 0, 0);
                // Also returns before clearing, so text that yields no lines keeps the old
                // Records.
                if (playList.Count == 0)
                {
                    Debug.LogWarning("Url'" + url + "' does not contain records!", this);
                    return;
                }

                bool isExtended = false;

                // Only the first line decides: without #EXTM3U there, #EXTINF lines are skipped
                // like ordinary comments and entries get no title or length.
                if (playList[0].Trim().CTEquals("#EXTM3U", StringComparison.OrdinalIgnoreCase))
                {
                    isExtended = true;

                    if (Config.DEBUG)
                        Debug.Log("Reading 'extended' m3u playlist...");
                }

                // Cleared only once the text is known to be usable, so the earlier exits keep the
                // old list.
                Records.Clear();
                
                // Each pass builds one entry: the inner loop moves i across the # lines before a
                // path, and the outer i++ then steps past the path line itself.
                for (int i = 0; i < playList.Count; i++)
                {
                    M3UEntry entry     = new M3UEntry();
                    string    fileEntry;

                    // go through extended tracks info
                    for (; i < playList.Count; i++)
                    {
                        fileEntry = playList[i];
                        // Stops at the first empty or non-# line, the candidate path; an empty
                        // line is then skipped by the continue below.
                        if (string.IsNullOrEmpty(fileEntry) || !fileEntry.StartsWith("#"))
                            break;

                        if (isExtended && fileEntry.StartsWith("#EXTINF"))
                        {
                            // Example: '#EXTINF:215,Artist - Song' splits into '#EXTINF' and
                            // '215,Artist - Song', which splits again into length 215 and title
                            // 'Artist - Song'; with several complete #EXTINF lines before one
                            // path, the last one wins.
                            string[] info = fileEntry.Split(splitCharColon, StringSplitOptions.RemoveEmptyEntries);
                            if (info.Length > 1)
                            {
                                string[] trackInfo = info[1].Split(splitCharComma, StringSplitOptions.RemoveEmptyEntries);
                                if (trackInfo.Length > 1)
                                {
                                    // A failed parse sets Length to 0; '-1' parses and is kept as
                                    // -1.
                                    int.TryParse(trackInfo[0], out entry.Length);
                                    entry.Title = trackInfo[1];
                                }
                            }
                        }
                    }

                    // Comment lines at the end of the text with no path after them produce no
                    // entry.
                    if (i >= playList.Count)
                        break;
                    
                    fileEntry = playList[i];
                    if (string.IsNullOrEmpty(fileEntry))
                        continue;

                    string path = fileEntry.Trim();
                    if (string.IsNullOrEmpty(path))
                        continue;
                    // For local playlists, relative paths are joined to the playlist's directory:
                    // with url '/music/list.m3u', 'a/b.mp3' becomes '/music/a/b.mp3', while a
                    // rooted path is kept as is.
                    if (playlistPath != null && playlistDirectory != null)
                    {
                        if (Path.IsPathRooted(path))
                        {
                            entry.FilePath = path;
                        }
                        else
                        {
                            entry.FilePath = Path.Combine(playlistDirectory, path);
                        }
                    }
                    else
                    {
                        entry.FilePath = path;
                    }

                    // Only entries whose Record reports a known AudioFormat are added; the rest
                    // are logged when Config.DEBUG is on and dropped.
                    Record track = new Record(entry, LoadTag, ReadFileSize);
                    if (track.Format != AudioFormat.UNKNOWN)
                    {
                        Records.Add(track);

                        if (BaseConstants.DEV_DEBUG)
                            Debug.Log("Record added: " + track, this);
                    }
                    else
                    {
                        if (Config.DEBUG)
                            Debug.LogWarning("Record was invalid: " + track, this);
                    }
                }

                // Raised once after the whole list, even when no entry was valid and Records ends
                // up empty.
                onRecordsChange();
            }
            else
            {
                Debug.LogWarning("'text' is null!", this);
            }
        }

        /// <summary>Load the 'pls'-playlist file with the records.</summary>
        private IEnumerator readFilePLS()
        {
            if (!string.IsNullOrEmpty(url))
            {
                if (Config.DEBUG)
                    Debug.Log("URL: " + url, this);

                using (UnityWebRequest www = UnityWebRequest.Get(url.Trim()))
                {
                    www.timeout = timeout;
                    www.downloadHandler = new DownloadHandlerBuffer();

                    yield return www.SendWebRequest();

                    if (www.result != UnityWebRequest.Result.ProtocolError && www.result != UnityWebRequest.Result.ConnectionError)
                    {
                        parsePLS(www.downloadHandler.text);
                    }
                    else
                    {
                        errorMessage = "Could not load playlist file: '" + url + "'" + Environment.NewLine + www.error + Environment.NewLine + "Did you set the correct 'Url'?";
                        Debug.LogError(errorMessage, this);
                        onErrorProvider(errorMessage);
                    }
                }
            }
            else
            {
                Debug.LogWarning("'Url' is null or empty!" + Environment.NewLine + "Please add a valid url.", this);
            }
        }

        /// <summary>
        /// Parses pls text as a [playlist] header followed by FileN lines, each optionally followed
        /// by TitleN and LengthN in either order, adding a Record per file.
        /// </summary>
        private void parsePLS(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                List<string> lines = BaseHelper.SplitStringToLines(text, true, 0, 0);

                if (lines.Count > 0)
                {
                    // Cleared before the header check, so text without a [playlist] first line
                    // ends with an empty Records list and still raises onRecordsChange.
                    Records.Clear();

                    // i is advanced inside the body: each branch either moves past the lines it
                    // consumed or leaves i on a line to be examined again on the next pass.
                    for (int i = 0; i < lines.Count;)
                    {
                        string line = lines[i].Trim();

                        // Only the first line, after trimming, must equal [playlist] in any case;
                        // otherwise parsing stops.
                        if (i == 0 && !line.CTEquals("[playlist]", StringComparison.OrdinalIgnoreCase))
                        {
                            Debug.LogWarning("File is not in the PLS-format!", this);
                            break;
                        }

                        // A case-insensitive substring test, so it matches File1=... and any other
                        // line containing 'file'; NumberOfEntries and Version lines do not match
                        // and are stepped over by the final else.
                        if (line.CTContains("file", StringComparison.OrdinalIgnoreCase))
                        {
                            PLSEntry entry = new PLSEntry();

                            // Only the first '=' separates key and value, so a path or URL
                            // containing '=' is kept whole.
                            string[] infos = line.Split(splitCharEquals, 2, StringSplitOptions.RemoveEmptyEntries);

                            if (infos.Length > 1)
                            {
                                // Keeps the value after the first '=' as the path; the whole line
                                // was trimmed, but the value is not trimmed again.
                                entry.FilePath = infos[1];

                                if (i + 1 < lines.Count)
                                {
                                    i++;
                                    // Lines after the file line are read untrimmed, unlike the
                                    // line taken at the top of the loop.
                                    line = lines[i];

                                    // TitleN followed by LengthN is handled here; the else-if
                                    // below accepts LengthN before TitleN.
                                    if (line.CTContains("title", StringComparison.OrdinalIgnoreCase))
                                    {
                                        // This split has no count, so infos[1] is only the text
                                        // between the first and second '=': 'Title1=A=B' gives the
                                        // title 'A'.
                                        infos = line.Split(splitCharEquals, StringSplitOptions.RemoveEmptyEntries);
                                        if (infos.Length > 1)
                                        {
                                            entry.Title = infos[1];

                                            if (i + 1 < lines.Count)
                                            {
                                                i++;
                                                line = lines[i];

                                                if (line.CTContains("length", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    string[] times = line.Split(splitCharEquals, StringSplitOptions.RemoveEmptyEntries);

                                                    if (times.Length > 1)
                                                    {
                                                        int.TryParse(times[1], out entry.Length);

                                                        // Steps past the length line; if the line after the
                                                        // title is not a length, i stays on it and the next
                                                        // pass treats it as a new line.
                                                        i++;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else if (line.CTContains("length", StringComparison.OrdinalIgnoreCase))
                                    {
                                        infos = line.Split(splitCharEquals, StringSplitOptions.RemoveEmptyEntries);
                                        if (infos.Length > 1)
                                        {
                                            int.TryParse(infos[1], out entry.Length);

                                            if (i + 1 < lines.Count)
                                            {
                                                i++;
                                                line = lines[i];

                                                if (line.CTContains("title", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    string[] times = line.Split(splitCharEquals, StringSplitOptions.RemoveEmptyEntries);

                                                    if (times.Length > 1)
                                                    {
                                                        entry.Title = times[1];

                                                        i++;
                                                    }
                                                }
                                                else
                                                {
                                                    Debug.Log("titlenot found: " + line, this);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The file is still added below with only its path; i
                                        // stays on this line so the next pass reads it, for
                                        // example as the next FileN line.
                                        Debug.Log("No entries found: " + line, this);
                                    }
                                }
                                else
                                {
                                    // The file line is the last line, so step past it and end the
                                    // loop.
                                    i++;
                                }

                                if (!string.IsNullOrEmpty(entry.FilePath))
                                {
                                    // Same rule as for m3u: only entries with a known AudioFormat
                                    // are kept.
                                    Record track = new Record(entry, LoadTag, ReadFileSize);
                                    if (track.Format != AudioFormat.UNKNOWN)
                                    {
                                        Records.Add(track);

                                        if (BaseConstants.DEV_DEBUG)
                                            Debug.Log("Record added: " + track, this);
                                    }
                                    else
                                    {
                                        if (Config.DEBUG)
                                            Debug.LogWarning("Record was invalid: " + track, this);
                                    }
                                }
                            }
                            else
                            {
                                // A file line with no value after '=' yields no record; step on to
                                // the next line.
                                Debug.LogWarning(entry + ": No path found for 'file': " + line, this);
                                i++;
                            }
                        }
                        else
                        {
                            i++;
                        }
                    }

                    // Raised once after all lines, including after a failed header check.
                    onRecordsChange();
                }
                else
                {
                    // Text that yields no lines leaves Records untouched and raises no event.
                    Debug.LogWarning("Url '" + url + "' does not contain records!", this);
                }
            }
            else
            {
                Debug.LogWarning("'text' is null!", this);
            }
        }

        #endregion
    }
}
