namespace Crosstales.DJ.Model.Enum
{
   /// <summary>Audio formats of a record, as Record.Format derives them from the file extension.</summary>
   public enum AudioFormat
   {
      MP3,
      OGG,
      WAV,
      AIFF,
      XM,
      IT,
      MOD,
      S3M,
      UNKNOWN,
      ALL
   }
}
