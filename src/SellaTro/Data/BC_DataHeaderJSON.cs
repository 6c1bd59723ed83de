/*
 * Keeps creation and amendment times as strings in the fixed invariant format dd/MM/yyyy HH:mm:ss
 * so they survive serialization, and parses them back to DateTime on demand. Construction stamps
 * both with local time, and SetAmendedAt is called again by owners before saving.
 */
using System;
using System.Globalization;

namespace SellaTro.Data
{
    [System.Serializable]
    public class BC_DataHeaderJSON
    {
        public String C_At = null;
        public String A_At = null;

        public BC_DataHeaderJSON()
        {
            this.SetCreatedAt();
            this.SetAmendedAt();
        }

        private void SetCreatedAt()
        {
            this.C_At = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        }
        public void SetAmendedAt()
        {
            this.A_At = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public DateTime GetCreatedAt()
        {
            // A header read from JSON without this field returns a fixed fallback timestamp
            // instead of throwing; a non-empty value in any other format still makes ParseExact
            // throw FormatException.
            if (String.IsNullOrEmpty(this.C_At))
                return DateTime.ParseExact("01/01/1990 00:00:00", "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            else
                return DateTime.ParseExact(this.C_At, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        }
        public DateTime GetAmendedAt()
        {
            if (String.IsNullOrEmpty(this.A_At))
                return DateTime.ParseExact("01/01/1990 00:00:00", "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            else
                return DateTime.ParseExact(this.A_At, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
