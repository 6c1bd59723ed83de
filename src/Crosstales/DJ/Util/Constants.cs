using Crosstales.DJ.Model.Enum;

namespace Crosstales.DJ.Util
{
   /// <summary>Collected constants of very general utility for the asset.</summary>
   public class Constants : Crosstales.Common.Util.BaseConstants
   {
      /// <summary>Codec for MP3 on Windows (ChangeAudioCodec sets it).</summary>
      public static AudioCodec DEFAULT_CODEC_MP3_WINDOWS = AudioCodec.MP3_NLayer;

      /// <summary>Delay in seconds before a deferred Play runs.</summary>
      public const float INVOKE_DELAY = 0.1f;

      /// <summary>Minimal time in seconds between two accepted Play calls.</summary>
      public const float PLAY_CALL_SPEED = 0.05f;
   }
}
