namespace Crosstales.DJ.Model.Enum
{
   /// <summary>Codecs a Turntable decodes with: the internal MP3/OGG decoders or the engine's (FMOD).</summary>
   public enum AudioCodec
   {
      MP3_NLayer,
      MP3_NAudio,
      OGG_NVorbis,
      FMOD
   }
}
