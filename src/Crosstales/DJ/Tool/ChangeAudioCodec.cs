using UnityEngine;

namespace Crosstales.DJ.Tool
{
   /// <summary>Change the audio codec in Windows to support MP3 with more tags. Very useful when unsing the Direct Save feature.</summary>
   [HelpURL("https://docs.example/dj/api/class_tool_change_audio_codec.html")]
   public class ChangeAudioCodec : MonoBehaviour
   {
       #region Variables
       
       /// <summary>Codec for MP3 in Windows (default: MP3_NLayer as only this codec supports more tags at the moment).</summary>
       [Tooltip("Codec for MP3 in Windows (default: MP3_NLayer as only this codec supports more tags at the moment).")]
       public Crosstales.DJ.Model.Enum.AudioCodec Codec = Model.Enum.AudioCodec.MP3_NLayer;
       
       #endregion
       
       #region MonoBehaviour methods
       
       /// <summary>Update is called each frame.</summary>
       private void Update()
       {
           // This runs every frame, so the shared static setting follows inspector changes at
           // runtime and keeps overwriting values set elsewhere. With several enabled instances,
           // the one updated last in a frame wins.
           Util.Constants.DEFAULT_CODEC_MP3_WINDOWS = Codec;
       }
       
       #endregion
   }
}
