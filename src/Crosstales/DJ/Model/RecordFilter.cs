/*
 * Holds the criteria for filtering records: text fragments matched against file path, name, title,
 * artist, album, genres and format; ranges for rating, year and bitrate; and a result limit.
 * Numeric bounds live in serialized private fields, and their public properties clamp every
 * assignment to the same range the inspector slider allows. isFiltering reports whether anything
 * differs from the defaults, so a default instance counts as no filter at all. Equals compares
 * every criterion by value, with a small tolerance for the float ratings, and the copy constructor
 * duplicates every criterion through the clamping setters.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Serialization;

namespace Crosstales.DJ.Model
{
    /// <summary>Model for filters of records.</summary>
    [Serializable]
    public class RecordFilter
    {
        #region Variables

        #region Private variables

        /// <summary>
        /// FormerlySerializedAs keeps values saved under the older public names loading into these
        /// private fields. The Range attributes only constrain the inspector, so the matching
        /// setters repeat the same limits for code.
        /// </summary>
        [FormerlySerializedAs("RatingMin")]
        [Tooltip("Minimal rating (default: 0).")]
        [Range(0, 4.9f)]
        [SerializeField]
        private float ratingMin;

        /// <summary>
        /// The lower limit of 0.1 keeps the maximum rating above zero, just as the minimum is
        /// capped at 4.9.
        /// </summary>
        [FormerlySerializedAs("RatingMax")]
        [Tooltip("Maximal rating (default: 5).")]
        [Range(0.1f, 5)]
        [SerializeField]
        private float ratingMax = 5f;

        [FormerlySerializedAs("YearMin")]
        [Tooltip("Minimal year of the record (default: 0).")]
        [Range(0, 9998)]
        [SerializeField]
        private int yearMin;

        [FormerlySerializedAs("YearMax")]
        [Tooltip("Maximal year of the record (default: 9999).")]
        [Range(1, 9999)]
        [SerializeField]
        private int yearMax = 9999;

        /// <summary>
        /// The default of 32 is also the lowest value the setter accepts, so BitrateMin can never
        /// drop below the "unfiltered" threshold checked by isFiltering.
        /// </summary>
        [FormerlySerializedAs("BitrateMin")]
        [Tooltip("Minimal bitrate in kbit/s (default: 32).")]
        [Range(32, 499)]
        [SerializeField]
        private int bitrateMin = 32;

        [FormerlySerializedAs("BitrateMax")]
        [Tooltip("Maximal bitrate in kbit/s (default: 500).")]
        [Range(33, 500)]
        [SerializeField]
        private int bitrateMax = 500;

        #endregion

        #region Public variables

        /// <summary>Minimal rating (default: 0)</summary>
        public float RatingMin
        {
            get => ratingMin;
            // Clamps rather than rejects input: assigning 7 stores 4.9 and assigning -1 stores 0.
            set => ratingMin = Mathf.Clamp(value, 0, 4.9f);
        }

        /// <summary>Maximal rating (default: 5)</summary>
        public float RatingMax
        {
            get => ratingMax;
            // Assigning 0 stores 0.1 and assigning 9 stores 5.
            set => ratingMax = Mathf.Clamp(value, 0.1f, 5);
        }

        /// <summary>Minimal year of the record (default: 0)</summary>
        public int YearMin
        {
            get => yearMin;
            // The upper bound of 9998 leaves room for YearMax, which accepts at most 9999.
            set => yearMin = Mathf.Clamp(value, 0, 9998);
        }

        /// <summary>Maximal year of the record (default: 9999)</summary>
        public int YearMax
        {
            get => yearMax;
            set => yearMax = Mathf.Clamp(value, 1, 9999);
        }

        /// <summary>Minimal bitrate in kbit/s (default: 32)</summary>
        public int BitrateMin
        {
            get => bitrateMin;
            // Out-of-range input is pulled to the nearest bound: 16 becomes 32 and 640 becomes
            // 499.
            set => bitrateMin = Mathf.Clamp(value, 32, 499);
        }

        /// <summary>Maximal bitrate in kbit/s (default: 500)</summary>
        public int BitrateMax
        {
            get => bitrateMax;
            // A value of 20 becomes 33, one above the lowest value BitrateMin accepts.
            set => bitrateMax = Mathf.Clamp(value, 33, 500);
        }

        /// <summary>Part of the record file path.</summary>
        [Tooltip("Part of the record file path.")]
        public string FilePath = string.Empty;

        /// <summary>Part of the record names.</summary>
        [Tooltip("Part of the record names.")]
        public string Name = string.Empty;

        /// <summary>Part of the record title.</summary>
        [Tooltip("Part of the record title.")]
        public string Title = string.Empty;

        /// <summary>Part of the record artist</summary>
        [Tooltip("Part of the record artist")]
        public string Artist = string.Empty;

        /// <summary>Part of the record album.</summary>
        [Tooltip("Part of the record album.")]
        public string Album = string.Empty;

        /// <summary>Part of the record genres.</summary>
        [Tooltip("Part of the record genres.")]
        public string Genres = string.Empty;

        /// <summary>Part of the record formats.</summary>
        [Tooltip("Part of the record formats.")]
        public string Format = string.Empty;

        /// <summary>Limit number of results (default: 0 = unlimited).</summary>
        [Tooltip("Limit number of results (default: 0 = unlimited).")]
        [Range(0, 500)]
        public int Limit;

        /// <summary>Is one or more filter variables set?</summary>
        public bool isFiltering => !(string.IsNullOrEmpty(FilePath) && string.IsNullOrEmpty(Name) && string.IsNullOrEmpty(Title) && string.IsNullOrEmpty(Artist) && string.IsNullOrEmpty(Album) && string.IsNullOrEmpty(Genres) && ratingMin <= 0 && ratingMax >= 5 && yearMin <= 0 && yearMax >= 9999 && Limit == 0 && bitrateMin <= 32 && bitrateMax >= 500) || !string.IsNullOrEmpty(Format);

        #endregion

        #endregion

        #region Constructor

        /// <summary>Default constructor.</summary>
        public RecordFilter()
        {
        }

        /// <summary>Copy constructor.</summary>
        public RecordFilter(RecordFilter filter)
        {
            // A null source leaves every criterion at its default, giving an unfiltered instance.
            if (filter != null)
            {
                FilePath = filter.FilePath;
                Name = filter.Name;
                Title = filter.Title;
                Artist = filter.Artist;
                Album = filter.Album;
                Genres = filter.Genres;
                // Values are read from the source's fields but written through the setters, so
                // they are clamped again on the way in.
                RatingMin = filter.ratingMin;
                RatingMax = filter.ratingMax;
                YearMin = filter.yearMin;
                YearMax = filter.yearMax;
                Format = filter.Format;
                BitrateMin = filter.BitrateMin;
                BitrateMax = filter.BitrateMax;
                Limit = filter.Limit;
            }
        }

        #endregion
        
        #region Landmark methods

        /// <summary>Serves as a hash function for a particular type.</summary>
        /// <returns>A hash code for the current filter.</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>Determines whether the specified filter is equal to the current filter.</summary>
        /// <param name="obj">The filter to compare with the current filter.</param>
        /// <returns>true if the specified filter is equal to the current filter; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            // The exact-type check means an instance of a derived type never equals a plain
            // RecordFilter, even when every criterion matches.
            if (obj == null || GetType() != obj.GetType())
                return false;

            RecordFilter t = (RecordFilter)obj;
            // Strings are compared by value and case-sensitively, so "Rock" and "rock" differ.
            bool result = FilePath == t.FilePath &&
                          Name == t.Name &&
                          Title == t.Title &&
                          Artist == t.Artist &&
                          Album == t.Album &&
                          Genres == t.Genres &&
                          Math.Abs(ratingMin - t.ratingMin) < 0.0001f &&
                          Math.Abs(ratingMax - t.ratingMax) < 0.0001f &&
                          yearMin == t.yearMin &&
                          yearMax == t.yearMax &&
                          Limit == t.Limit &&
                          bitrateMin == t.bitrateMin &&
                          bitrateMax == t.bitrateMax &&
                          Format == t.Format;

            return result;
        }

        /// <summary>Returns a String that represents the current filter.</summary>
        /// <returns>A String that represents the current filter.</returns>
        public override string ToString()
        {
            // Builds the type name followed by quoted name=value pairs separated by the shared
            // delimiter constants. FilePath is not included in the text.
            StringBuilder result = new StringBuilder();
            result.Append(GetType().Name);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_START);
            result.Append("Name='");
            result.Append(Name);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);
            result.Append("Title='");
            result.Append(Title);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);
            result.Append("Artist='");
            result.Append(Artist);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);
            result.Append("Album='");
            result.Append(Album);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);
            result.Append("Genres='");
            result.Append(Genres);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);
            result.Append("RatingMin='");
            result.Append(ratingMin);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);
            result.Append("RatingMax='");
            result.Append(ratingMax);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);
            result.Append("YearMin='");
            result.Append(yearMin);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);
            result.Append("YearMax='");
            result.Append(yearMax);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);
            result.Append("Format='");
            result.Append(Format);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);
            result.Append("BitrateMin='");
            result.Append(BitrateMin);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);
            result.Append("BitrateMax='");
            result.Append(BitrateMax);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);
            result.Append("Limit='");
            result.Append(Limit);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);
            // Appends the computed isFiltering flag last, so the log shows at a glance whether the
            // filter is active.
            result.Append("isFiltering='");
            result.Append(isFiltering);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER_END);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_END);

            return result.ToString();
        }

        #endregion
    }
}
