/*
 * Holds one track read from an m3u playlist: the file path, and the title and length taken from a
 * preceding #EXTINF line when the playlist is extended. RecordProviderPlaylist fills it and passes
 * it to a Record; ToString lists the three fields and Equals compares them by value.
 */
using System;
using System.Text;
using Crosstales.Common.Util;

namespace Crosstales.DJ.Model
{
    /// <summary>Model for a m3u playlist entry.</summary>
    [Serializable]
    public class M3UEntry
    {
        #region Variables

        public string FilePath;

        public string Title;

        /// <summary>
        /// Integer duration from #EXTINF; stays 0 when there is no such line or the number does not
        /// parse.
        /// </summary>
        public int Length;

        #endregion


        #region Overridden methods

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            result.Append(GetType().Name);
            result.Append(BaseConstants.TEXT_TOSTRING_START);

            result.Append("FilePath='");
            result.Append(FilePath);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("Title='");
            result.Append(Title);
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("Length='");
            result.Append(Length);
            
            result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER_END);
            result.Append(BaseConstants.TEXT_TOSTRING_END);

            return result.ToString();
        }
        
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            
            M3UEntry other = (M3UEntry)obj;

            // String == compares by value, and two null fields count as equal.
            return FilePath == other.FilePath && Title == other.Title && Length == other.Length;
        }
        
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        
        #endregion
    }
}
