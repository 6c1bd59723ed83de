/*
 * Holds one track read from a pls playlist: the value of a FileN line and, when they follow it,
 * the TitleN and LengthN values. RecordProviderPlaylist fills it and passes it to a Record;
 * ToString lists the three fields and Equals compares them by value.
 */
using System;
using System.Text;
using Crosstales.Common.Util;

namespace Crosstales.DJ.Model
{
    /// <summary>Model for a pls playlist entry.</summary>
    [Serializable]
    public class PLSEntry
    {
        #region Variables

        public string FilePath;

        public string Title;

        /// <summary>
        /// Read from a LengthN line; stays 0 when that line is absent or its value does not parse.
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
            
            PLSEntry other = (PLSEntry)obj;

            // String == compares by value; a null Title equals only another null Title.
            return FilePath == other.FilePath && Title == other.Title && Length == other.Length;
        }
        
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        
        #endregion
    }
}
