#region Using
using SellaTro.Utilities.FileIO;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
#endregion
namespace SellaTro.Utilities.ImageUtils
{
    public class CS_UtilitiesImages : MonoBehaviour
    {
        /// <summary>
        ///     The texture is built with the Texture2D.Format stored in a matching .meta file, if present.
        ///     This format is written by SaveImageToFile when saving that same texture.
        /// </summary>
        public static Texture2D LoadImageFromFile(string _ImageFileName)
        {
            if (CS_UtilitiesFileIO.FileExists(_ImageFileName))
            {
                Texture2D _Texture = null;
                byte[] _FileData = CS_UtilitiesFileIO.FileReadAllBytes(_ImageFileName);

                // The format file's name comes from swapping ".png" for ".meta", so a name without
                // ".png" points back at the image itself, and its contents will not parse as an
                // int.
                if (CS_UtilitiesFileIO.FileExists(_ImageFileName.ReplaceIgnoreCase(".png", ".meta")))
                {
                    // Build texture from width, height, and Texture2D.Format
                    if (int.TryParse(CS_UtilitiesFileIO.FileReadAllText(_ImageFileName.ReplaceIgnoreCase(".png", ".meta")),
                        out int _TextureFormat))
                        _Texture = new Texture2D(2, 2, (TextureFormat)_TextureFormat, false);
                    else
                        _Texture = new Texture2D(2, 2);
                }
                else // No Meta data found, leave texture in original format
                    _Texture = new Texture2D(2, 2);

                // The decode result is not checked, so bad data still returns a texture.
                _Texture.LoadImage(_FileData);
                _Texture.Apply();
                return _Texture;
            }
            else
                return null;
        }

        /// <summary>
        ///     Save the image to file.  Supports alphachannel settings.
        ///     If the texture was loaded natively in a format, you should always assign and save
        ///     assign it in the same format.
        /// </summary>
        public static void SaveImageToFile(Texture2D _Texture, string _ImageSaveToFileName)
        {
            // Textures with alpha go to PNG and the rest to JPG, whatever extension the file name
            // has.
            byte[] _TextureBytes;

            if (_Texture.HasAlpha())
                _TextureBytes = _Texture.EncodeToPNG();
            else
                _TextureBytes = _Texture.EncodeToJPG();

            // Written before the image bytes, so LoadImageFromFile can later rebuild the same
            // TextureFormat.
            CS_UtilitiesFileIO.FileWriteAllText(_ImageSaveToFileName.ReplaceIgnoreCase(".png", ".meta"), ((int)_Texture.format).ToString());
            CS_UtilitiesFileIO.FileWriteAllBytes(_ImageSaveToFileName, _TextureBytes);
        }

        /// <summary>
        ///     Save and resize the image using the maximum size
        /// </summary>
        public static void SaveAndResizeImageToFile(string _ImageLoadFromFileName, string _ImageSaveToFileName, float _MaxSize)
        {
            Texture2D _OriginalTexture = new Texture2D(2, 2);
            // Replaces the placeholder texture. A missing file gives null, and nothing is saved.
            _OriginalTexture = LoadImageFromFile(_ImageLoadFromFileName);
            if (_OriginalTexture != null)
                SaveAndResizeImageToFile(_OriginalTexture, _ImageSaveToFileName, _MaxSize);
        }

        /// <summary>
        ///     Save and resize the image using the maximum size
        /// </summary>
        public static void SaveAndResizeImageToFile(Texture2D _Texture, string _ImageSaveToFileName, float _MaxSize)
        {
            // Do a quick calculation for the largest size of an image
            float _Proportion;

            // The longer side sets the scale factor; for 2000x1000 and 400, the factor is 5 and
            // the result is 400x200.
            if (_Texture.width > _Texture.height)
                _Proportion = _Texture.width / _MaxSize;
            else
                _Proportion = _Texture.height / _MaxSize;

            // Only shrinks. An image already within _MaxSize is copied and saved at its own size.
            if (_Proportion > 1)
            {
                Texture2D _TempLargeTexture = new Texture2D(2, 2);
                // A copy, so Scale leaves the caller's texture as it is.
                _TempLargeTexture.CopyFrom(_Texture);
                int FinalWidth = Mathf.FloorToInt(_Texture.width / _Proportion);
                int FinalHeight = Mathf.FloorToInt(_Texture.height / _Proportion);

                _TempLargeTexture.Scale(FinalWidth, FinalHeight);
                SaveImageToFile(_TempLargeTexture, _ImageSaveToFileName);
            }
            else
            {
                Texture2D _TempLargeTexture = new Texture2D(2, 2);
                _TempLargeTexture.CopyFrom(_Texture);
                SaveImageToFile(_TempLargeTexture, _ImageSaveToFileName);
            }
        }

        /// <summary>
        ///     Download a internet image and assign it to an Image
        /// </summary>
        /// EXAMPLE: StartCoroutine(CS_UtilitiesImages.DownloadAndAssignImage("IMAGE URL", ImageToAssignImageToo, null));
        public static IEnumerator DownloadAndAssignImage(string _ImageURL, Image _Image, UnityAction _Result)
        {
            using (UnityWebRequest request = UnityWebRequestTexture.GetTexture(_ImageURL))
            {
                // The request is released by the using block once the coroutine finishes or is
                // stopped.
                yield return request.SendWebRequest();

                // On failure only a warning is logged and _Result is not called, so callers cannot
                // tell a failure from a pending download.
                if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
                    CS_DebugModule.Warning(request.error, false, false);
                else
                {
                    _Image.sprite = ((DownloadHandlerTexture)request.downloadHandler).texture.ConvertToSprite();
                    _Result?.Invoke();
                }
            }
        }
    }
}
