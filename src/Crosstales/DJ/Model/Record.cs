/*
 * Represents one audio track, identified by a file path, a URL or a Unity AudioClip, and works out
 * its display metadata lazily on first access. parseInfo guesses title, artist and album from the
 * dash-separated file name. Once loadTag has read a local MP3, OGG or AIFF file through TagLib,
 * the tag values override that guess. Size, duration and bitrate feed each other: FileSize reads
 * from disk, from a blocking HEAD request or from a coroutine; Duration estimates from size and
 * bitrate when it has no real value; Bitrate divides size by duration. MusicInfo and
 * MusicInfoLabels render a matching pair of value and label columns.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using TagLib;
using Crosstales.Common.Util;
using Crosstales.DJ.Model.Enum;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using TagLib.Ogg;
using TagLib.Mpeg;
using TagLib.Aiff;
using UnityEngine;

namespace Crosstales.DJ.Model
{
    /// <summary>Record with tag support.</summary>
    [System.Serializable]
    public class Record
    {
        #region Variables

        ///  <summary>File path or URL of the audio record.</summary>
        [Tooltip("File path or URL of the audio record.")]
        public string FilePath;

        /// <summary>AudioClip of the audio record.</summary>
        [XmlIgnore]
        [Tooltip("AudioClip of the audio record.")]
        public AudioClip Clip;

        ///  <summary>Your rating of the audio record.</summary>
        [Range(0, 5)]
        [Tooltip("Your rating of the audio record.")]
        public float Rating;

        /// <summary>Icon representing the audio record.</summary>
        [XmlIgnore]
        [Tooltip("Icon representing the audio record.")]
        public Sprite Icon;

        ///  <summary>Icon url for the audio record.</summary>
        [Tooltip("Icon url for the audio record.")]
        public string IconUrl;

        [HideInInspector]
        public int Samples;

        /// <summary>
        /// Cached display name; null means not yet resolved, and the Name getter fills it from the
        /// clip name or the path.
        /// </summary>
        private string name;
        /// <summary>
        /// title, artist, album and genre stay null until parseInfo runs; the getters use null as
        /// the trigger, and parseInfo first resets all of them to empty strings.
        /// </summary>
        private string title;
        private string artist;
        private string album;
        /// <summary>
        /// Seconds; zero or less tells the Duration getter to estimate from the file size.
        /// </summary>
        private float duration;
        private string genre;
        /// <summary>
        /// Bytes, filled by readFileSize or the readSize coroutine; stays 0 when the size cannot be
        /// read.
        /// </summary>
        private long fileSize = 0;
        /// <summary>
        /// TagLib tag set only by loadTag; stays null for remote files, for formats without tag
        /// support, or after a failed read.
        /// </summary>
        private Tag tag;
        /// <summary>
        /// Guard flags set just before loadTag and readFileSize run and cleared when they finish.
        /// readFileSize clears its flag only inside its Clip/Url check, so when that check fails
        /// the flag stays set and FileSize does not try again.
        /// </summary>
        private bool loadingTag;
        private bool loadingFileSize;
        /// <summary>
        /// -1 marks the year as not yet parsed; parseInfo stores 0 or the tag year, which stops the
        /// Year getter from parsing again.
        /// </summary>
        private int year = -1;
        /// <summary>
        /// Last detected format; the Format getter overwrites it on each read when the extension is
        /// recognised, and otherwise returns this stored value.
        /// </summary>
        private AudioFormat format = AudioFormat.ALL;
        /// <summary>
        /// Kilobits per second; 0 means not yet derived by the Bitrate getter, and the Duration
        /// estimate treats 0 as 128 kbit/s.
        /// </summary>
        private int bitrate = 0;
        private string spotifyUrl;
        private string lyricsUrl;

        /// <summary>
        /// Created on the first cover access that finds picture data, from the first embedded
        /// picture.
        /// </summary>
        private Texture cachedTexture;
        private Sprite cachedSprite;

        #endregion


        #region Properties

        /// <summary>
        /// Set by loadTag after an attempt, successful or not, so the Tag getter does not retry a
        /// failed load.
        /// </summary>
        public bool isTagLoaded { get; set; }

        /// <summary>
        /// Set by readFileSize after its attempt; on web and WSA platforms the size is still
        /// pending in a coroutine when this becomes true.
        /// </summary>
        public bool isFileSizeLoaded { get; set; }

        /// <summary>
        /// Any non-empty path that does not begin with "http" (case-insensitive) counts as local,
        /// so http and https are remote and every other scheme or plain path is local.
        /// </summary>
        public bool isLocalFile
        {
            get
            {
                return !string.IsNullOrEmpty(FilePath) && !FilePath.StartsWith("http", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>Returns the file name with extension.</summary>
        /// <returns>The file name with extension.</returns>
        public string Name
        {
            get
            {
                // Resolution order is the clip name, then the file name of an existing local file,
                // then the text after the last separator. With no clip and an empty FilePath, name
                // stays null and the lookup runs again on the next read.
                if (name == null)
                {
                    if (Clip == null)
                    {
                        if (!string.IsNullOrEmpty(FilePath))
                        {
                            if (isLocalFile)
                            {
                                try
                                {
                                    if (System.IO.File.Exists(FilePath))
                                    {
                                        name = System.IO.Path.GetFileName(FilePath);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Debug.LogWarning("Could not read file name: " + ex);
                                }
                            }

                            if (name == null)
                            {
                                // Prefers the last '/' when it lies past index 0, otherwise uses
                                // the last '\'; with neither found the index is -1+1=0 and the
                                // whole path is kept. Example: "dir/sub/a.mp3" gives "a.mp3",
                                // while "/a.mp3" (slash only at 0) keeps "/a.mp3".
                                int pos = FilePath.CTLastIndexOf("/", StringComparison.OrdinalIgnoreCase) > 0 ? FilePath.CTLastIndexOf("/", StringComparison.OrdinalIgnoreCase) + 1 : FilePath.CTLastIndexOf("\\", StringComparison.OrdinalIgnoreCase) + 1;
                                name = FilePath.Substring(pos);
                            }
                        }
                    }
                    else
                    {
                        name = Clip.name;
                    }
                }

                return name;
            }
            set
            {
                name = value;
            }
        }

        /// <summary>Returns the title without extension.</summary>
        /// <returns>The title without extension.</returns>
        public string Title
        {
            get
            {
                // One parseInfo call fills title, artist, album, genre and year together, so the
                // other lazy getters usually find their field already set.
                if (title == null)
                    parseInfo();

                return title;
            }

            set
            {
                title = value;
            }
        }

        /// <summary>Returns the artist.</summary>
        /// <returns>The artist.</returns>
        public string Artist
        {
            get
            {
                if (artist == null)
                    parseInfo();

                return artist;
            }

            set
            {
                artist = value;
            }
        }

        /// <summary>Returns the album.</summary>
        /// <returns>The album.</returns>
        public string Album
        {
            get
            {
                if (album == null)
                    parseInfo();

                return album;
            }

            set
            {
                album = value;
            }
        }

        /// <summary>Returns the duration in seconds.</summary>
        /// <returns>The duration in seconds.</returns>
        public float Duration
        {
            get
            {
                // With a clip outside the editor the clip length is copied on every read.
                // Otherwise a positive stored value (from a playlist entry or loadTag) is kept,
                // and only a non-positive one is estimated.
                if (BaseHelper.isEditorMode || Clip == null)
                {
                    if (duration <= 0)
                    {
                        switch (Format)
                        {
                            case AudioFormat.MP3:
                            case AudioFormat.OGG:
                                // kbit/s * 125 gives bytes per second; with no bitrate yet 16000
                                // bytes/s (128 kbit/s) is assumed. Example: 4,000,000 bytes at
                                // bitrate 0 gives 250 s. Reading FileSize here may start a disk or
                                // network read.
                                duration = (float)FileSize / ((float)(bitrate == 0 ? 16000 : bitrate * 125));
                                break;

                            case AudioFormat.WAV:
                            case AudioFormat.AIFF:
                                duration = FileSize / (176400f);  // 44100 * 2 * 2
                                break;

                            default:
                                // Other formats use a fixed 3000 bytes per second. A FileSize of 0
                                // yields 0, so the estimate is tried again on the next read.
                                duration = FileSize / 3000f;
                                break;
                        }
                    }
                }
                else
                {
                    duration = Clip.length;
                }

                return duration;
            }

            set
            {
                // Negative values are stored as their magnitude, so -3 becomes 3 seconds.
                duration = Mathf.Abs(value);
            }
        }

        /// <summary>Returns the genre.</summary>
        /// <returns>The genre.</returns>
        public string Genre
        {
            get
            {
                if (genre == null)
                    parseInfo();

                return genre;
            }

            set
            {
                genre = value;
            }
        }

        /// <summary>Returns the year.</summary>
        /// <returns>The year.</returns>
        public int Year
        {
            get
            {
                // Because parseInfo stores at least 0, this triggers a parse only before the first
                // one.
                if (year == -1)
                    parseInfo();

                return year;
            }

            set
            {
                year = value;
            }
        }

        /// <summary>Returns the 'valid' URL of the audio file.</summary>
        /// <returns>The 'valid' URL of the audio file.</returns>
        public string Url
        {
            get
            {
                // Returns an empty string, not null, when there is no path.
                return !string.IsNullOrEmpty(FilePath) ? NetworkHelper.ValidURLFromFilePath(FilePath) : string.Empty;
            }
        }

        /// <summary>Returns the file size in bytes.</summary>
        /// <returns>The file size in bytes.</returns>
        public long FileSize
        {
            get
            {
                // Only the first read starts readFileSize; later reads return the stored value
                // even if it is still 0.
                if (!isFileSizeLoaded)
                {
                    if (!loadingFileSize)
                    {
                        loadingFileSize = true;

                        readFileSize();
                    }
                }

                return fileSize;
            }

            set
            {
                fileSize = value;
            }
        }

        /// <summary>Checks if the record has tag information.</summary>
        /// <returns>True if the record has tag information.</returns>
        public bool HasTag
        {
            get
            {
                // Reflects only the extension-based format (MP3, OGG, AIFF), not whether the file
                // really contains a tag.
                return hasID3Tag || hasXiphComment || hasAiffTag;
            }
        }

        /// <summary>Returns the tag (lazy).</summary>
        /// <returns>The tag.</returns>
        public Tag Tag
        {
            get
            {
                if (!isTagLoaded)
                {
                    // Remote URLs never load a tag, so Tag stays null for them.
                    if (HasTag && isLocalFile)
                    {
                        if (!loadingTag)
                        {
                            loadingTag = true;

                            loadTag();
                        }
                    }
                }

                return tag;
            }
        }

        public Texture CoverAsTexture
        {
            get
            {
                // Tag is read through the lazy property, so the first cover request can load the
                // tag; with no tag the lifted comparison is false. A null cache (no picture) means
                // the check repeats on every read.
                if (cachedTexture == null && Tag?.Pictures.Length > 0 && Tag.Pictures[0].Data.Data != null)
                    cachedTexture = Tag.Pictures[0].Data.Data.CTToTexture();

                return cachedTexture;
            }
        }

        public Sprite CoverAsSprite
        {
            get
            {
                if (cachedSprite == null && Tag?.Pictures.Length > 0 && Tag.Pictures[0].Data.Data != null)
                    cachedSprite = Tag.Pictures[0].Data.Data.CTToSprite();

                return cachedSprite;
            }
        }

        /// <summary>Returns the audio format.</summary>
        /// <returns>The audio format.</returns>
        public AudioFormat Format
        {
            get
            {
                // Evaluated again from the extension on every read. An unrecognised extension or
                // an empty path returns whatever was stored before (initially ALL), and that is
                // the only case in which a value from the setter survives.
                if (!string.IsNullOrEmpty(FilePath))
                {
                    if (FilePath.CTEndsWith(".mp3", StringComparison.OrdinalIgnoreCase))
                    {
                        format = AudioFormat.MP3;
                    }
                    else if (FilePath.CTEndsWith(".ogg", StringComparison.OrdinalIgnoreCase))
                    {
                        format = AudioFormat.OGG;
                    }
                    else if (FilePath.CTEndsWith(".xm", StringComparison.OrdinalIgnoreCase))
                    {
                        format = AudioFormat.XM;
                    }
                    else if (FilePath.CTEndsWith(".it", StringComparison.OrdinalIgnoreCase))
                    {
                        format = AudioFormat.IT;
                    }
                    else if (FilePath.CTEndsWith(".mod", StringComparison.OrdinalIgnoreCase))
                    {
                        format = AudioFormat.MOD;
                    }
                    else if (FilePath.CTEndsWith(".s3m", StringComparison.OrdinalIgnoreCase))
                    {
                        format = AudioFormat.S3M;
                    }
                    else if (FilePath.CTEndsWith(".wav", StringComparison.OrdinalIgnoreCase))
                    {
                        format = AudioFormat.WAV;
                    }
                    else if (FilePath.CTEndsWith(".aif", StringComparison.OrdinalIgnoreCase) || FilePath.CTEndsWith(".aiff", StringComparison.OrdinalIgnoreCase))
                    {
                        format = AudioFormat.AIFF;
                    }
                }
                else
                {
                    // Clip-based records have no path, so the warning is logged only when neither
                    // a path nor a clip is present.
                    if (Clip == null)
                        Debug.LogWarning("'FilePath' is null or empty! Could not determine audio format!");
                }

                return format;
            }

            set
            {
                format = value;
            }
        }

        public string SpotifyUrl
        {
            get
            {
                // A null result (no artist and no title) makes this run again on each read.
                if (spotifyUrl == null)
                    parseSpotifyUrl();

                return spotifyUrl;
            }
        }

        public string LyricsUrl
        {
            get
            {
                if (lyricsUrl == null)
                    parseLyricsUrl();

                return lyricsUrl;
            }
        }

        /// <summary>Returns the track info.</summary>
        /// <returns>The track info.</returns>
        public string TrackInfo
        {
            get
            {
                return Title + " - " + Artist;
            }
        }

        /// <summary>Get the bitrate of the audio record.</summary>
        /// <returns>The bitrate of the audio record.</returns>
        public int Bitrate
        {
            get
            {
                // Derived once from size and duration, then cached; reading Duration can itself
                // read FileSize first.
                if (bitrate == 0 && Duration > 0)
                {
                    // Bytes per second divided by 125 gives kbit/s, then an odd value is rounded
                    // up to the next even one. Example: 5,000,000 bytes over 250 s is 20000 B/s,
                    // or 160 kbit/s; 163 would become 164. When Duration was itself estimated with
                    // bitrate 0, the result is 16000/125 = 128.
                    bitrate = (int)(FileSize / Duration) / 125;

                    if (bitrate % 2 != 0)
                        bitrate += 1;

                    switch (Format)
                    {
                        // For MP3 a result of 0 or 1 falls back to 128, then the value is clamped
                        // to 32–320; OGG does the same with 45–500.
                        case AudioFormat.MP3:
                            if (bitrate <= 1)
                                bitrate = 128;

                            bitrate = Mathf.Clamp(bitrate, 32, 320);
                            break;

                        case AudioFormat.OGG:
                            if (bitrate <= 1)
                                bitrate = 128;

                            bitrate = Mathf.Clamp(bitrate, 45, 500);
                            break;

                        // With the defaults, 2*44100*2/125 gives 1411 after integer division.
                        // Formats not listed here keep the raw computed value.
                        case AudioFormat.WAV:
                            if (bitrate <= 1)
                                bitrate = Channels * SampleRate * 2 / 125;
                            // heuristic bitrate if the header is missing:
                            // SampleRate * Channels * 2 (=16/8 because WAV is PCM16)
                            break;
                    }
                }

                return bitrate;
            }

            set
            {
                bitrate = value;
            }
        }

        /// <summary>
        /// Defaults until loadTag copies the file's channel count and sample rate; the WAV bitrate
        /// fallback also uses them.
        /// </summary>
        [HideInInspector]
        public int Channels = 2;

        [HideInInspector]
        public int SampleRate = 44100;

        #endregion


        #region Constructors

        public Record()
        {
            isFileSizeLoaded = false;
            isTagLoaded = false;
        }

        /// <summary>
        /// Both flags load eagerly by reading the lazy properties: the tag only loads for
        /// tag-capable local files, and the file size read is the same one FileSize would start on
        /// first use.
        /// </summary>
        public Record(string filePath, bool loadTag = false, bool readFileSize = false) : this()
        {
            FilePath = filePath;

            if (loadTag && HasTag)
            {
                Tag t = Tag;

                if (BaseConstants.DEV_DEBUG)
                    Debug.Log(DateTime.Now + " - Record with Tag loaded: " + t);
            }

            if (readFileSize)
            {
                long fs = FileSize;

                if (BaseConstants.DEV_DEBUG)
                    Debug.Log("Record with FileSize loaded: " + fs);
            }
        }

        /// <summary>
        /// The chained constructor runs first, so the entry's length and title replace any duration
        /// or title set by an eager tag load. A null entry title leaves title null, and Title then
        /// falls back to parsing.
        /// </summary>
        public Record(M3UEntry entry, bool loadTag, bool readFileSize) : this(entry.FilePath, loadTag, readFileSize)
        {
            Duration = entry.Length;
            title = entry.Title;
        }

        public Record(PLSEntry entry, bool loadTag, bool readFileSize) : this(entry.FilePath, loadTag, readFileSize)
        {
            Duration = entry.Length;
            title = entry.Title;
        }

        /// <summary>
        /// Name then comes from the clip's name, and at runtime Duration comes from the clip
        /// length.
        /// </summary>
        public Record(AudioClip clip) : this()
        {
            Clip = clip;
        }
        #endregion


        #region Public methods

        /// <summary>Returns a nice formatted info string for this record.</summary>
        /// <param name="maxLength">Max length of a single line (default: 0, everything).</param>
        /// <param name="forceTag">Force the tag loading if false (default: true).</param>
        /// <param name="withLabel">Include labels if true (default: true).</param>
        /// <param name="shortInfo">Only short information is returned (default: false).</param>
        /// <returns>Gets a nice formatted info string for this record.</returns>
        public string MusicInfo(bool forceTag = true, bool withLabel = true, int maxLength = 0, bool shortInfo = false)
        {
            // Output is produced for a remote path, an existing local file or a clip; a missing
            // local file with no clip returns an empty string.
            if ((!string.IsNullOrEmpty(FilePath) && !(isLocalFile && !System.IO.File.Exists(FilePath))) || Clip != null)
            {
                // parseInfo runs again here and rebuilds the fields from the name and any tag
                // already loaded, which replaces values set earlier through setters or playlist
                // entries.
                parseInfo();

                StringBuilder textInfo = new StringBuilder();

                if (withLabel)
                    textInfo.Append("Title:\t\t");

                textInfo.AppendLine(limitLength(Title, maxLength));

                if (withLabel)
                    textInfo.Append("Artist:\t\t");

                // With forceTag the Tag property may load the tag at this point. The joined
                // performers string is preferred, and Artist is used when it is empty.
                if (forceTag && Tag != null)
                {
                    textInfo.AppendLine(limitLength(string.IsNullOrEmpty(tag.JoinedPerformers) ? Artist : tag.JoinedPerformers, maxLength));
                }
                else
                {
                    textInfo.AppendLine(limitLength(Artist, maxLength));
                }

                if (!string.IsNullOrEmpty(Album))
                {
                    if (withLabel)
                        textInfo.Append("Album:\t\t");

                    textInfo.AppendLine(limitLength(Album, maxLength));
                }

                if (!shortInfo)
                {
                    if (Rating > 0f)
                    {
                        if (withLabel)
                            textInfo.Append("Rating:\t\t");

                        textInfo.AppendLine(Rating.ToString("N1"));
                    }
                }

                if (HasTag)
                {
                    if (!string.IsNullOrEmpty(Genre))
                    {
                        if (withLabel)
                            textInfo.Append("Genre:\t\t");

                        textInfo.AppendLine(limitLength(Genre, maxLength));
                    }

                    // Tests the field, which the parseInfo call above has already filled.
                    if (year > 0)
                    {
                        if (withLabel)
                            textInfo.Append("Year:\t\t");

                        textInfo.Append(Year);
                        textInfo.AppendLine();
                    }

                    if (forceTag && Tag != null)
                    {
                        if (!shortInfo)
                        {
                            if (withLabel)
                                textInfo.Append("Track:\t\t");

                            // Example: track 3 of 12 prints "3/12"; a TrackCount of 0 prints just
                            // the track number.
                            textInfo.Append(tag.Track);

                            if (tag.TrackCount != 0)
                            {
                                textInfo.Append("/");
                                textInfo.Append(tag.TrackCount);
                            }

                            textInfo.AppendLine();
                        }
                    }
                }

                if (withLabel)
                    textInfo.Append("Duration:\t");

                textInfo.AppendLine(Duration > 0 ? BaseHelper.FormatSecondsToHRF(Duration) : "n/a");

                // Size, bitrate and format apply only to file-based records, and these getters may
                // start a file size read.
                if (Clip == null)
                {
                    if (withLabel)
                        textInfo.Append("Size:\t\t");

                    textInfo.AppendLine(BaseHelper.FormatBytesToHRF(FileSize, false));

                    if (withLabel)
                        textInfo.Append("Bitrate:\t\t");

                    textInfo.Append(Bitrate);
                    textInfo.Append(" kbit/s");
                    textInfo.AppendLine();

                    if (withLabel)
                        textInfo.Append("Format:\t\t");

                    textInfo.Append(Format);
                    textInfo.AppendLine();
                }

                if (!shortInfo)
                {
                    if (withLabel)
                        textInfo.Append("File:\t\t");

                    textInfo.AppendLine(limitLength(Name, maxLength));
                }

                return textInfo.ToString();
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>Returns a nice formatted info label string for this record.</summary>
        /// <param name="forceTag">Force the tag loading if false (default: true).</param>
        /// <param name="shortInfo">Only short information is returned (default: false).</param>
        /// <returns>Gets a nice formatted info string for this record.</returns>
        public string MusicInfoLabels(bool forceTag = true, bool shortInfo = false)
        {
            // Writes one label per line, in the same order and mostly under the same conditions as
            // MusicInfo, so the two strings can be shown as aligned columns. It does not call
            // parseInfo first, so year is checked as currently stored.
            if ((!string.IsNullOrEmpty(FilePath) && !(isLocalFile && !System.IO.File.Exists(FilePath))) || Clip != null)
            {
                StringBuilder textInfo = new StringBuilder();

                textInfo.AppendLine("Title:");
                textInfo.AppendLine("Artist:");

                if (!string.IsNullOrEmpty(Album))
                    textInfo.AppendLine("Album:");

                if (!shortInfo)
                {
                    if (Rating > 0f)
                        textInfo.AppendLine("Rating:");
                }

                if (HasTag)
                {
                    if (!string.IsNullOrEmpty(Genre))
                        textInfo.AppendLine("Genre:");

                    if (year > 0)
                        textInfo.AppendLine("Year:");

                    if (!shortInfo && forceTag && Tag != null)
                        textInfo.AppendLine("Track:");
                }

                textInfo.AppendLine("Duration:");

                if (Clip == null)
                {
                    textInfo.AppendLine("Size:");
                    textInfo.AppendLine("Bitrate:");
                    textInfo.AppendLine("Format:");
                }

                if (!shortInfo)
                    textInfo.AppendLine("File:");

                return textInfo.ToString();
            }
            else
            {
                return string.Empty;
            }
        }
        #endregion

        /// <summary>Returns a nice formatted string for this record.</summary>
        /// <returns>Gets a nice formatted string for this record.</returns>
        public string ToShortString()
        {
            // Reading Title, Year and Duration can run parseInfo and a file size read. FileSize
            // and Tag are printed only when their fields are already set, so those two entries do
            // not start a load themselves.
            StringBuilder result = new StringBuilder();

            result.Append("Title='");
            result.Append(Title);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("Artist='");
            result.Append(Artist);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("Album='");
            result.Append(Album);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("Genre='");
            result.Append(Genre);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("Rating='");
            result.Append(Rating.ToString("N1"));
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("Year='");
            result.Append(Year);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("Duration='");
            result.Append(Duration);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            if (fileSize > 0)
            {
                result.Append("FileSize='");
                result.Append(FileSize);
                result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);
            }

            result.Append("HasTag='");
            result.Append(HasTag);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            if (tag != null)
            {
                result.Append("Tag='");
                result.Append(Tag);
                result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);
            }

            result.Append("Format='");
            result.Append(Format);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("FilePath='");
            result.Append(FilePath);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("Clip='");
            result.Append((Clip != null));
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("Name='");
            result.Append(Name);

            return result.ToString();
        }

        #region Private methods

        /// <summary>
        /// Works in two stages: splitting the name on '-' gives a baseline, then, for file-based
        /// records whose tag is already loaded, tag values override it. It never loads the tag
        /// itself.
        /// </summary>
        private void parseInfo()
        {
            title = string.Empty;
            artist = string.Empty;
            album = string.Empty;
            genre = string.Empty;
            year = 0;

            if (!string.IsNullOrEmpty(Name))
            {
                // Examples: "Album-01-Artist-Song.mp3" (four or more parts) gives album from part
                // 0, artist from part 2 and title from the last part. "01-Artist-Song.mp3" uses
                // parts 1 and 2, "Artist-Song.mp3" gives artist and title, and a name without '-'
                // becomes the title alone. Underscores become spaces and each part is trimmed.
                string[] tempArray = Name.Split(splitChar);

                if (tempArray.Length > 3)
                {
                    album = tempArray[0].Replace('_', ' ').Trim().CTToTitleCase();
                    artist = tempArray[2].Replace('_', ' ').Trim().CTToTitleCase();
                    // The title ends at the first '.', not the last, so "Mr. X.mp3" yields "Mr"; a
                    // dot at index 0 keeps the whole part.
                    int len = tempArray[tempArray.Length - 1].IndexOf('.') > 0 ? tempArray[tempArray.Length - 1].IndexOf('.') : tempArray[tempArray.Length - 1].Length;
                    title = tempArray[tempArray.Length - 1].Substring(0, len).Replace('_', ' ').Trim().CTToTitleCase();
                }
                else
                {
                    switch (tempArray.Length)
                    {
                        case 3:
                            artist = tempArray[1].Replace('_', ' ').Trim().CTToTitleCase();
                            int l3 = tempArray[tempArray.Length - 1].IndexOf('.') > 0 ? tempArray[tempArray.Length - 1].IndexOf('.') : tempArray[tempArray.Length - 1].Length;
                            title = tempArray[tempArray.Length - 1].Substring(0, l3).Replace('_', ' ').Trim().CTToTitleCase();
                            break;

                        case 2:
                            artist = tempArray[0].Replace('_', ' ').Trim().CTToTitleCase();
                            int l2 = tempArray[1].IndexOf('.') > 0 ? tempArray[1].IndexOf('.') : tempArray[1].Length;
                            title = tempArray[1].Substring(0, l2).Replace('_', ' ').Trim().CTToTitleCase();
                            break;

                        case 1:
                            int l = tempArray[0].IndexOf('.') > 0 ? tempArray[0].IndexOf('.') : tempArray[0].Length;
                            title = tempArray[0].Substring(0, l).Replace('_', ' ').Trim().CTToTitleCase();
                            break;

                        default:
                            Debug.LogError("Could not split: " + Name);
                            break;
                    }
                }
            }

            if (Clip == null)
            {
                // Tag title and performer replace the parsed ones only when non-empty, while album
                // and genre are always taken from the tag, possibly as empty strings.
                if (HasTag && tag != null)
                {
                    if (!string.IsNullOrEmpty(tag.Title))
                        title = tag.Title;

                    if (!string.IsNullOrEmpty(tag.FirstPerformer))
                        artist = tag.FirstPerformer;

                    album = string.IsNullOrEmpty(tag.Album) ? string.Empty : tag.Album;
                    genre = string.IsNullOrEmpty(tag.FirstGenre) ? string.Empty : tag.FirstGenre;
                    year = (int)tag.Year;
                }
            }
        }

        private void parseSpotifyUrl()
        {
            // Spaces become '+'. Example: artist "The Band" and title "Song Title" give
            // "spotify:search:The+Band+Song+Title". If one is empty the other is used alone, and
            // with both empty the result is null.
            string artist2 = Artist?.Replace(' ', '+');
            string title2 = Title?.Replace(' ', '+');

            if (string.IsNullOrEmpty(artist2) && string.IsNullOrEmpty(title2))
            {
                spotifyUrl = null;
            }
            else if (string.IsNullOrEmpty(artist2) || string.IsNullOrEmpty(title2))
            {
                spotifyUrl = "spotify:search:" + artist2 + title2;
            }
            else
            {
                spotifyUrl = "spotify:search:" + artist2 + "+" + title2;
            }
        }

        private void parseLyricsUrl()
        {
            // Artist and title are lowercased and stripped of every run of characters outside A–Z
            // and 0–9, then a leading "the" is dropped, giving an artist/title.html path. Example:
            // "The Band" and "It's Here!" become "band" and "itshere". Reading Title and Artist
            // may run parseInfo first.
            string artist2 = lyricsRegex.Replace(Artist.ToLower(), string.Empty);
            string title2 = lyricsRegex.Replace(Title.ToLower(), string.Empty);

            if (artist2.CTStartsWith("the", StringComparison.OrdinalIgnoreCase))
                artist2 = artist2.Substring(3);

            lyricsUrl = "https://azlyrics.com/lyrics/" + artist2 + "/" + title2 + ".html";
        }

        /// <summary>
        /// These three checks look only at the format derived from the extension.
        /// </summary>
        private bool hasID3Tag
        {
            get
            {
                return Format == AudioFormat.MP3;
            }
        }

        private bool hasXiphComment
        {
            get
            {
                return Format == AudioFormat.OGG;
            }
        }

        private bool hasAiffTag
        {
            get
            {
                return Format == AudioFormat.AIFF;
            }
        }

        private void readFileSize()
        {
            // Nothing is done for clips or for an empty URL, and in that case the flags are left
            // as they were.
            if (Clip == null && !string.IsNullOrEmpty(Url))
            {
                try
                {
                    if (isLocalFile)
                    {
                        fileSize = new System.IO.FileInfo(FilePath).Length;
                    }
                    else
                    {
                        // On web and WSA platforms the size comes later through a coroutine on the
                        // CTHelper instance, so fileSize is still 0 when this method returns.
                        if (BaseHelper.isWebPlatform || BaseHelper.isWSABasedPlatform)
                        {
                            CTHelper.Instance.StartCoroutine(readSize());
                        }
                        else
                        {
                            // Elsewhere a blocking HEAD request reads Content-Length. A missing or
                            // unparsable header leaves fileSize at 0, because TryParse writes 0 on
                            // failure.
                            System.Net.WebRequest req = System.Net.WebRequest.Create(Url);
                            req.Method = "HEAD";
                            using (System.Net.WebResponse resp = req.GetResponse())
                            {
                                if (!long.TryParse(resp.Headers.Get("Content-Length"), out fileSize))
                                    Debug.LogWarning("Could not read file size!");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogWarning("Could not read file size: " + ex);
                }

                // parseInfo runs again after the size attempt, then the flags mark the read as
                // done even if it failed.
                parseInfo();

                loadingFileSize = false;
                isFileSizeLoaded = true;
            }
        }

        /// <summary>
        /// Runs as a Unity coroutine and writes fileSize directly once the HEAD response arrives; a
        /// failed parse sets it to 0.
        /// </summary>
        private IEnumerator readSize()
        {
            using (var www = UnityEngine.Networking.UnityWebRequest.Head(Url))
            {
                yield return www.SendWebRequest();

                if (www.result != UnityEngine.Networking.UnityWebRequest.Result.ProtocolError && www.result != UnityEngine.Networking.UnityWebRequest.Result.ConnectionError)
                {
                    if (!long.TryParse(www.GetResponseHeader("Content-Length"), out fileSize))
                        Debug.LogWarning("Could not read file size!");
                }
                else
                {
                    Debug.Log($"Error while getting file size: {www.error}");
                }
            }
        }

        /// <summary>
        /// Reads tag, duration, channel count and sample rate with TagLib, choosing the reader by
        /// the format derived from the extension. Failures are logged and leave tag as it was.
        /// Every path ends by parsing again and marking the tag as loaded, so a load is not
        /// retried.
        /// </summary>
        private void loadTag()
        {
            if (hasID3Tag)
            {
                try
                {
                    using (AudioFile file = new AudioFile(FilePath))
                    {
                        tag = file.GetTag(TagTypes.Id3v2);
                        Duration = (float)file.Properties.Duration.TotalSeconds;
                        Channels = file.Properties.AudioChannels;
                        SampleRate = file.Properties.AudioSampleRate;
                    }
                }
                catch (Exception)
                {
                    // Any exception from the ID3v2 attempt reopens the file and reads the ID3v1
                    // tag instead.
                    try
                    {
                        using (AudioFile file = new AudioFile(FilePath))
                        {
                            tag = file?.GetTag(TagTypes.Id3v1);
                            Duration = (float)file.Properties.Duration.TotalSeconds;
                            Channels = file.Properties.AudioChannels;
                            SampleRate = file.Properties.AudioSampleRate;
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.LogWarning("Could not read ID3v1: " + FilePath + Environment.NewLine + ex);
                    }
                }
            }
            else if (hasXiphComment)
            {
                try
                {
                    using (TagLib.Ogg.File file = new TagLib.Ogg.File(FilePath))
                    {
                        tag = file.GetTag(TagTypes.Xiph);
                        Duration = (float)file.Properties.Duration.TotalSeconds;
                        Channels = file.Properties.AudioChannels;
                        SampleRate = file.Properties.AudioSampleRate;
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogWarning("Could not read XiphComment: " + FilePath + Environment.NewLine + ex);
                }
            }
            else if (hasAiffTag)
            {
                try
                {
                    using (TagLib.Aiff.File file = new TagLib.Aiff.File(FilePath))
                    {
                        // AIFF asks for all tag types rather than a single one.
                        tag = file.GetTag(TagTypes.AllTags);
                        Duration = (float)file.Properties.Duration.TotalSeconds;
                        Channels = file.Properties.AudioChannels;
                        SampleRate = file.Properties.AudioSampleRate;
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogWarning("Could not read Aiff: " + FilePath + Environment.NewLine + ex);
                }
            }

            parseInfo();
            loadingTag = false;
            isTagLoaded = true;
        }

        /// <summary>
        /// Keeps maxLength - 1 characters and appends "...", so the result is maxLength + 2 long.
        /// Example: "Hello World" with 5 gives "Hell...". A zero or negative maxLength, null text
        /// or short text is returned unchanged.
        /// </summary>
        private static string limitLength(string text, int maxLength)
        {
            if (!string.IsNullOrEmpty(text) && maxLength > 0 && text.Length > maxLength)
            {
                return text.Substring(0, maxLength - 1) + "...";
            }
            else
            {
                return text;
            }
        }
        #endregion

        /// <summary>
        /// Two records are equal when both the path and the clip reference match, so records that
        /// differ only in metadata such as rating are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            else
            {
                Record rec = (Record)obj;
                return FilePath == rec.FilePath && Clip == rec.Clip;
            }
        }

        public override int GetHashCode()
        {
            // Hashes only the path, which stays consistent with Equals because equal records share
            // it; records without a path hash to 0.
            return FilePath?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// Reads Title, Artist, Year and SpotifyUrl, which can run parseInfo. FileSize and Tag are
        /// read only when their fields are already set, so no size read or tag load starts here.
        /// </summary>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            result.Append(GetType().Name);
            result.Append(BaseConstants.TEXT_TOSTRING_START);

            result.Append("FilePath='");
            result.Append(FilePath);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("Rating='");
            result.Append(Rating);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("Name='");
            result.Append(Name);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("Title='");
            result.Append(Title);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("Artist='");
            result.Append(Artist);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("Album='");
            result.Append(Album);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("Genre='");
            result.Append(Genre);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("Year='");
            result.Append(Year);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            if (fileSize > 0)
            {
                result.Append("FileSize='");
                result.Append(FileSize);
                result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);
            }

            result.Append("HasTag='");
            result.Append(HasTag);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            if (tag != null)
            {
                result.Append("Tag='");
                result.Append(Tag);
                result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);
            }

            result.Append("Format='");
            result.Append(Format);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("IconUrl='");
            result.Append(IconUrl);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER_END);

            result.Append("SpotifyUrl='");
            result.Append(SpotifyUrl);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER_END);

            result.Append(BaseConstants.TEXT_TOSTRING_END);

            return result.ToString();
        }

        #region Private static fields

        /// <summary>
        /// Separator that parseInfo uses to split the file name into album, track, artist and title
        /// parts.
        /// </summary>
        private static readonly char[] splitChar = new char[] { '-' };
        /// <summary>
        /// Matches runs of characters outside ASCII letters and digits; parseLyricsUrl removes
        /// them.
        /// </summary>
        private static readonly Regex lyricsRegex = new Regex("[^A-Za-z0-9]+");

        #endregion
    }
}
