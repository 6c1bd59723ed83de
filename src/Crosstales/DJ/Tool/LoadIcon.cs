/*
 * Coroutines that download a record's IconUrl as a texture and store it as a sprite in
 * record.Icon. The player overload forwards to the record overload, which hands the URL to the
 * private loader. A null player or record only logs a warning, and a URL that NetworkHelper
 * rejects makes the load end without doing anything. Because the class is static, callers must run
 * these methods through StartCoroutine on some MonoBehaviour.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using Crosstales.Common.Util;
using Crosstales.DJ.Model;

namespace Crosstales.DJ.Tool
{
    /// <summary>Dynamic icon loader for records.</summary>
    public static class LoadIcon
    {

        #region Public static methods

        /// <summary>Loads the icon of a record.</summary>
        /// <param name="player">Player with a record to show the icon for.</param>
        public static IEnumerator Load(BasePlayer player)
        {
            if (player != null)
            {
                // Yielding a nested IEnumerator makes Unity run it to completion before this
                // coroutine resumes.
                yield return Load(player.Record);
            }
            else
            {
                Debug.LogWarning("'player' is null!'");
            }
        }

        /// <summary>Loads the icon of a record.</summary>
        /// <param name="record">Record to load the icon for.</param>
        public static IEnumerator Load(Record record)
        {
            if (record != null)
            {
                yield return load(record.IconUrl, record);
            }
            else
            {
                Debug.LogWarning("'record' is null!'");
            }
        }

        #endregion

        #region Private static methods

        private static IEnumerator load(string url, Record record)
        {
            if (NetworkHelper.isValidURL(url))
            {
                using UnityWebRequest www = new UnityWebRequest(url);
                // Passing true to the handler produces a readable texture.
                DownloadHandlerTexture texDl = new DownloadHandlerTexture(true);
                www.downloadHandler = texDl;
                // Gives up after five seconds, and the failure is then reported through the error
                // branch below.
                www.timeout = 5;

                yield return www.SendWebRequest();

                if (www.result != UnityWebRequest.Result.ConnectionError && www.result != UnityWebRequest.Result.ProtocolError)
                {
                    Texture2D tex = texDl.texture;
                    // The sprite spans the whole texture, with its pivot at the bottom-left
                    // corner.
                    record.Icon = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
                }
                else
                {
                    Debug.LogWarning("Could not load image: " + www.error);
                }
            }
        }

        #endregion
    }
}
