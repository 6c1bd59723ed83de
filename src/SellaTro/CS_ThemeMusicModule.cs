/*
 * Plays theme music while the component is enabled and stops it on disable. On enable a coroutine
 * waits until the global bundles are loaded, fades out current audio and starts an intro effect.
 * It then waits two seconds and plays the first theme override file found, or else the bundled
 * theme.
 */
using System.Collections;
using System.IO;
using SellaTro.Utilities.FileIO;
using UnityEngine;

namespace SellaTro {
    public class CS_ThemeMusicModule : MonoBehaviour {
        /// <summary>
        /// When true, disabling the component leaves the music playing.
        /// </summary>
        public bool IgnoreDestroy = false;

        private void OnEnable() {
            StartCoroutine(PlayThemeMusic());
        }

        /// <summary>
        /// Override files are checked in the order wav, mp3, ogg, and only the first one found is
        /// played; the bundle music is used only when none exists.
        /// </summary>
        private IEnumerator PlayThemeMusic() {
            //Wait For Bundles To Load
            while (!CS_GlobalData.GlobalDataInstance.GlobalBundlesLoaded) yield return null;
            //Stop Audio
            CS_GlobalAudio.GlobalAudioInstance.StopAudioWithFadeout(0.5f, false, true);
            //Play Intro Sound
            StartCoroutine(CS_GlobalAudio.GlobalAudioInstance.PlaySFXFromBundle("freshinstall/ugm_core_fresh_install", "the_ugm", false, 1f, false));
            //Wait To Allow Fadeout
            yield return new WaitForSeconds(2f);
            //If File Override Available Use This
            if (CS_UtilitiesFileIO.FileExists(CS_GlobalConst.__JSON_OVERRIDES__ + "theme.wav")) CS_GlobalAudio.GlobalAudioInstance.PlayMusic(null, CS_GlobalConst.__JSON_OVERRIDES__ + "theme.wav", CS_GlobalCollections.ENUM_AudioChangeMode.None, false, 1f, false, 2f);
            else if (CS_UtilitiesFileIO.FileExists(CS_GlobalConst.__JSON_OVERRIDES__ + "theme.mp3")) CS_GlobalAudio.GlobalAudioInstance.PlayMusic(null, CS_GlobalConst.__JSON_OVERRIDES__ + "theme.mp3", CS_GlobalCollections.ENUM_AudioChangeMode.None, false, 1f, false, 2f);
            else if (CS_UtilitiesFileIO.FileExists(CS_GlobalConst.__JSON_OVERRIDES__ + "theme.ogg")) CS_GlobalAudio.GlobalAudioInstance.PlayMusic(null, CS_GlobalConst.__JSON_OVERRIDES__ + "theme.ogg", CS_GlobalCollections.ENUM_AudioChangeMode.None, false, 1f, false, 2f);
            //If Not Play Bundle
            else StartCoroutine(CS_GlobalAudio.GlobalAudioInstance.PlayMusicFromBundle("freshinstall/ugm_core_fresh_install", "theme_music_full", CS_GlobalCollections.ENUM_AudioChangeMode.None, false, 1f, false));
        }

        /// <summary>
        /// Fades out over half a second unless IgnoreDestroy is set.
        /// </summary>
        private void OnDisable() {
            if(!IgnoreDestroy) CS_GlobalAudio.GlobalAudioInstance.StopAudioWithFadeout(0.5f, true, true);
        }
    }
}
