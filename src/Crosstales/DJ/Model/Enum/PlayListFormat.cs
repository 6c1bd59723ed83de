namespace Crosstales.DJ.Model.Enum
{
   /// <summary>Playlist formats, from the playlist file's extension.</summary>
   public enum PlayListFormat
   {
      PLS,
      M3U,
      UNKNOWN
   }
}
