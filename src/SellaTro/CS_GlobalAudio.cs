/*
 * Plays music and sound effects through four music turntables and six effect turntables, and
 * copies five saved settings into mixer parameters, snapping any value at -30 or below to -80.
 * PlayMusic picks a change mode and either swaps turntable 1 at once or fades playing turntables
 * out while a free one fades in; PlaySFX takes the first idle effect turntable. Fades are
 * LeanTween value tweens whose ids sit in one int field per turntable, -1 meaning none, and each
 * update writes the turntable's source volume. The bundle coroutines load a clip asynchronously
 * and pass it to those play methods.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using SellaTro.Utilities.FileIO;

using static SellaTro.CS_GlobalControllers;
using static SellaTro.CS_GlobalData;
using static SellaTro.CS_GlobalCollections;

using Crosstales.DJ;
using Crosstales.DJ.Model;

namespace SellaTro
{
    //This class handles all of our audio processing, I made it so the mixer controls could be super easy if we needed to update them or turn on/off effects, this also keeps the audio controls in one place
    public class CS_GlobalAudio : MonoBehaviour
    {
        //Typical instance
        public static CS_GlobalAudio GlobalAudioInstance;

        //Master Mixer
        [Header("Master Mixer")]
        public AudioMixer MasterMixer;

        //Music Turntables
        [Header("Main Audio Sources")]
        public Turntable TurntableMusic1;
        public Turntable TurntableMusic2;
        public Turntable TurntableMusic3;
        public Turntable TurntableMusic4;

        //SFX Turntables
        public Turntable TurntableSFX1;
        public Turntable TurntableSFX2;
        public Turntable TurntableSFX3;
        public Turntable TurntableSFX4;
        public Turntable TurntableSFX5;
        public Turntable TurntableSFX6;

        //Typical grab on awake
        private void Awake()
        {          
            // The first instance becomes the shared GlobalAudioInstance; a later copy destroys its
            // own game object and returns, so it does not replace the one already registered.
            if (GlobalAudioInstance == null)
            {
                GlobalAudioInstance = this;
            }
            else if (GlobalAudioInstance != this)
            {
                Destroy(gameObject);
                return;
            }
        }

        //Used to set all our audio controls from our settings
        public void SetAudioSettings()
        {
            //Set our overall volume
            MasterMixer.SetFloat("OverallVolume", GlobalDataInstance.SettingsData.SettingsJSON.OverallVolume_Int <= -30 ? -80 : GlobalDataInstance.SettingsData.SettingsJSON.OverallVolume_Int);

            //Set our Music Volume
            MasterMixer.SetFloat("MusicVolume", GlobalDataInstance.SettingsData.SettingsJSON.MusicVolume_Int <= -30 ? -80 : GlobalDataInstance.SettingsData.SettingsJSON.MusicVolume_Int);

            //Set our SFX Volume
            MasterMixer.SetFloat("SFXVolume", GlobalDataInstance.SettingsData.SettingsJSON.SFXVolume_Int <= -30 ? -80 : GlobalDataInstance.SettingsData.SettingsJSON.SFXVolume_Int);

            //Set our Music Reverb
            MasterMixer.SetFloat("MusicReverb", GlobalDataInstance.SettingsData.SettingsJSON.MusicReverb_Int <= -30 ? -80 : GlobalDataInstance.SettingsData.SettingsJSON.MusicReverb_Int);

            //Set our SFX Reverb
            MasterMixer.SetFloat("SFXReverb", GlobalDataInstance.SettingsData.SettingsJSON.SFXReverb_Int <= -30 ? -80 : GlobalDataInstance.SettingsData.SettingsJSON.SFXReverb_Int);
        }

        //Panic Kill all audio
        public void PanicStopAllAudio()
        {
            // Tweens are cancelled before the turntables are stopped, so no pending fade keeps
            // writing a source volume afterwards and no fade-out completion stops a turntable
            // later. Each id goes back to -1 so the fade helpers see that slot as having no tween.
            if(Music1Tween != -1)
            {
                LeanTween.cancel(Music1Tween);
                Music1Tween = -1;
            }
            if (Music2Tween != -1)
            {
                LeanTween.cancel(Music2Tween);
                Music2Tween = -1;
            }
            if (Music3Tween != -1)
            {
                LeanTween.cancel(Music3Tween);
                Music3Tween = -1;
            }
            if (Music4Tween != -1)
            {
                LeanTween.cancel(Music4Tween);
                Music4Tween = -1;
            }

            if (SFX1Tween != -1)
            {
                LeanTween.cancel(SFX1Tween);
                SFX1Tween = -1;
            }
            if (SFX2Tween != -1)
            {
                LeanTween.cancel(SFX2Tween);
                SFX2Tween = -1;
            }
            if (SFX3Tween != -1)
            {
                LeanTween.cancel(SFX3Tween);
                SFX3Tween = -1;
            }
            if (SFX4Tween != -1)
            {
                LeanTween.cancel(SFX4Tween);
                SFX4Tween = -1;
            }
            if (SFX5Tween != -1)
            {
                LeanTween.cancel(SFX5Tween);
                SFX5Tween = -1;
            }
            if (SFX6Tween != -1)
            {
                LeanTween.cancel(SFX6Tween);
                SFX6Tween = -1;
            }

            // Each turntable is null-checked and only stopped if it is playing, so an unassigned
            // slot is skipped rather than touched.
            if (TurntableMusic1 != null && TurntableMusic1.isAudioPlaying) TurntableMusic1.Stop();
            if (TurntableMusic2 != null && TurntableMusic2.isAudioPlaying) TurntableMusic2.Stop();
            if (TurntableMusic3 != null && TurntableMusic3.isAudioPlaying) TurntableMusic3.Stop();
            if (TurntableMusic4 != null && TurntableMusic4.isAudioPlaying) TurntableMusic4.Stop();

            if (TurntableSFX1 != null && TurntableSFX1.isAudioPlaying) TurntableSFX1.Stop();
            if (TurntableSFX2 != null && TurntableSFX2.isAudioPlaying) TurntableSFX2.Stop();
            if (TurntableSFX3 != null && TurntableSFX3.isAudioPlaying) TurntableSFX3.Stop();
            if (TurntableSFX4 != null && TurntableSFX4.isAudioPlaying) TurntableSFX4.Stop();
            if (TurntableSFX5 != null && TurntableSFX5.isAudioPlaying) TurntableSFX5.Stop();
            if (TurntableSFX6 != null && TurntableSFX6.isAudioPlaying) TurntableSFX6.Stop();
        }

        //Handles audio stopping with a fadeout
        public void StopAudioWithFadeout(float _FadeTime, bool _StopMusic, bool _StopSFX = false)
        {
            // Music and effects are selected separately by the two flags, and _StopSFX defaults to
            // false, so a call such as StopAudioWithFadeout(1f, true) fades only music. Each
            // playing turntable gets its own fade of the same length that ends by stopping it
            // through _OnComplete; silent turntables are left alone.
            if (TurntableMusic1 != null && TurntableMusic1.isAudioPlaying && _StopMusic) StopTurntableWithFade(ref Music1Tween, TurntableMusic1, _FadeTime);
            if (TurntableMusic2 != null && TurntableMusic2.isAudioPlaying && _StopMusic) StopTurntableWithFade(ref Music2Tween, TurntableMusic2, _FadeTime);
            if (TurntableMusic3 != null && TurntableMusic3.isAudioPlaying && _StopMusic) StopTurntableWithFade(ref Music3Tween, TurntableMusic3, _FadeTime);
            if (TurntableMusic4 != null && TurntableMusic4.isAudioPlaying && _StopMusic) StopTurntableWithFade(ref Music4Tween, TurntableMusic4, _FadeTime);

            if (TurntableSFX1 != null && TurntableSFX1.isAudioPlaying && _StopSFX) StopTurntableWithFade(ref SFX1Tween, TurntableSFX1, _FadeTime);
            if (TurntableSFX2 != null && TurntableSFX2.isAudioPlaying && _StopSFX) StopTurntableWithFade(ref SFX2Tween, TurntableSFX2, _FadeTime);
            if (TurntableSFX3 != null && TurntableSFX3.isAudioPlaying && _StopSFX) StopTurntableWithFade(ref SFX3Tween, TurntableSFX3, _FadeTime);
            if (TurntableSFX4 != null && TurntableSFX4.isAudioPlaying && _StopSFX) StopTurntableWithFade(ref SFX4Tween, TurntableSFX4, _FadeTime);
            if (TurntableSFX5 != null && TurntableSFX5.isAudioPlaying && _StopSFX) StopTurntableWithFade(ref SFX5Tween, TurntableSFX5, _FadeTime);
            if (TurntableSFX6 != null && TurntableSFX6.isAudioPlaying && _StopSFX) StopTurntableWithFade(ref SFX6Tween, TurntableSFX6, _FadeTime);
        }

        //Loads a Music from an AssetBundle
        public IEnumerator PlayMusicFromBundle(string _BundleID, string _BundleItemID, ENUM_AudioChangeMode _ChangeMode, bool _Loop, float _Volume, bool _OverrideSystemVolume = false)
        {
            // Covers a bundle that is registered but not yet loaded: the loader coroutine is
            // yielded first so the bundle is in memory before the asset request is made. A null or
            // empty _BundleID never takes this branch.
            if (!string.IsNullOrEmpty(_BundleID) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(_BundleID) && CS_GlobalBundles.LoadedAssetBundles[_BundleID].LoadedAssetBundle == null)
            {
                yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(_BundleID);

                AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[_BundleID].LoadedAssetBundle.LoadAssetAsync(_BundleItemID, typeof(AudioClip));

                yield return _BundleRequest;

                // The asset is cast with as, so an item that is missing or is not an AudioClip
                // gives null and nothing is played.
                AudioClip _AssetBundleAudio = _BundleRequest.asset as AudioClip;

                // Music loaded from a bundle always passes a 2 second fade, whatever change mode
                // is given.
                if (_AssetBundleAudio != null) PlayMusic(_AssetBundleAudio, null, _ChangeMode, _Loop, _Volume, _OverrideSystemVolume, 2f);
            }
            else if (CS_GlobalBundles.LoadedAssetBundles.ContainsKey(_BundleID))
            {
                // The bundle is already loaded, so the clip is requested directly. If the ID is
                // not a key of LoadedAssetBundles, neither branch runs and the coroutine ends with
                // no sound.
                AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[_BundleID].LoadedAssetBundle.LoadAssetAsync(_BundleItemID, typeof(AudioClip));

                yield return _BundleRequest;

                AudioClip _AssetBundleAudio = _BundleRequest.asset as AudioClip;

                if (_AssetBundleAudio != null) PlayMusic(_AssetBundleAudio, null, _ChangeMode, _Loop, _Volume, _OverrideSystemVolume, 2f);
            }
        }

        //Fade Tweens
        int Music1Tween = -1;
        int Music2Tween = -1;
        int Music3Tween = -1;
        int Music4Tween = -1;
        int SFX1Tween = -1;
        int SFX2Tween = -1;
        int SFX3Tween = -1;
        int SFX4Tween = -1;
        int SFX5Tween = -1;
        int SFX6Tween = -1;

        //Handles all audio processing and changing handling for music, supports multiple ways to handle music
        public void PlayMusic(AudioClip _Clip, string _ClipFileName, ENUM_AudioChangeMode _ChangeMode, bool _Loop, float _Volume, bool _OverrideSystemVolume = false, float _FadeTime = 2.0f)
        {
            //No cross fade, hard stopping and startup
            if(_ChangeMode == ENUM_AudioChangeMode.None)
            {
                // Turntable 1 is about to be restarted at once, so any fade still running on it is
                // cancelled first; otherwise its updates would keep overwriting the new volume, or
                // a fade-out would stop the new track on completion.
                if (!Music1Tween.Equals(-1)) LeanTween.cancel(Music1Tween);

                // Turntables 2 to 4 are stopped at once with no fade, and the new track always
                // lands on turntable 1.
                TurntableMusic2.Stop();
                TurntableMusic3.Stop();
                TurntableMusic4.Stop();
                StopStartTurnTable(TurntableMusic1, _Clip, _ClipFileName, _Volume, _Loop);
            }

            //Cross fade between tracks, working on the first turntable that isn't playing
            else if (_ChangeMode == ENUM_AudioChangeMode.CrossFade)
            {
                // Every playing music turntable starts fading to silence. StopTurntableWithFade
                // only starts a tween, so isAudioPlaying stays true until each fade ends and the
                // checks below still treat these turntables as busy.
                if (TurntableMusic1.isAudioPlaying) StopTurntableWithFade(ref Music1Tween, TurntableMusic1, _FadeTime);
                if (TurntableMusic2.isAudioPlaying) StopTurntableWithFade(ref Music2Tween, TurntableMusic2, _FadeTime);
                if (TurntableMusic3.isAudioPlaying) StopTurntableWithFade(ref Music3Tween, TurntableMusic3, _FadeTime);
                if (TurntableMusic4.isAudioPlaying) StopTurntableWithFade(ref Music4Tween, TurntableMusic4, _FadeTime);

                // The first idle turntable takes the new track and fades in over the same time, so
                // old and new overlap. Example: 1 playing and 2 idle means 1 eases from its volume
                // to 0 over 2 seconds while 2 rises from 0 to _Volume in those 2 seconds. If all
                // four are playing, turntable 1 is reused: its fade-out is cancelled and it is
                // stopped and restarted.
                if (!TurntableMusic1.isAudioPlaying) StartTurntableWithFade(ref Music1Tween, _Clip, _ClipFileName, TurntableMusic1, _FadeTime, _Loop, _Volume);
                else if (!TurntableMusic2.isAudioPlaying) StartTurntableWithFade(ref Music2Tween, _Clip, _ClipFileName, TurntableMusic2, _FadeTime, _Loop, _Volume);
                else if (!TurntableMusic3.isAudioPlaying) StartTurntableWithFade(ref Music3Tween, _Clip, _ClipFileName, TurntableMusic3, _FadeTime, _Loop, _Volume);
                else if (!TurntableMusic4.isAudioPlaying) StartTurntableWithFade(ref Music4Tween, _Clip, _ClipFileName, TurntableMusic4, _FadeTime, _Loop, _Volume);
                else StartTurntableWithFade(ref Music1Tween, _Clip, _ClipFileName, TurntableMusic1, _FadeTime, _Loop, _Volume);
            }

            //Fadeout all tracks, then fadein the selected one
            else if (_ChangeMode == ENUM_AudioChangeMode.FadeOutIn)
            {
                // The same fade-out as the cross fade mode; the start below is delayed so the old
                // tracks are already silent before the new one rises.
                if (TurntableMusic1.isAudioPlaying) StopTurntableWithFade(ref Music1Tween, TurntableMusic1, _FadeTime);
                if (TurntableMusic2.isAudioPlaying) StopTurntableWithFade(ref Music2Tween, TurntableMusic2, _FadeTime);
                if (TurntableMusic3.isAudioPlaying) StopTurntableWithFade(ref Music3Tween, TurntableMusic3, _FadeTime);
                if (TurntableMusic4.isAudioPlaying) StopTurntableWithFade(ref Music4Tween, TurntableMusic4, _FadeTime);

                // The new track goes on the first turntable that was idle to begin with, as in the
                // cross fade mode. Its fade-in is delayed by the fade time plus half a second, so
                // with the default 2 second fade the new track rises from 2.5 seconds to 4.5 seconds.
                if (!TurntableMusic1.isAudioPlaying) StartTurntableWithFade(ref Music1Tween, _Clip, _ClipFileName, TurntableMusic1, _FadeTime, _Loop, _Volume, _FadeTime + 0.5f);
                else if (!TurntableMusic2.isAudioPlaying) StartTurntableWithFade(ref Music2Tween, _Clip, _ClipFileName, TurntableMusic2, _FadeTime, _Loop, _Volume, _FadeTime + 0.5f);
                else if (!TurntableMusic3.isAudioPlaying) StartTurntableWithFade(ref Music3Tween, _Clip, _ClipFileName, TurntableMusic3, _FadeTime, _Loop, _Volume, _FadeTime + 0.5f);
                else if (!TurntableMusic4.isAudioPlaying) StartTurntableWithFade(ref Music4Tween, _Clip, _ClipFileName, TurntableMusic4, _FadeTime, _Loop, _Volume, _FadeTime + 0.5f);
                else StartTurntableWithFade(ref Music1Tween, _Clip, _ClipFileName, TurntableMusic1, _FadeTime, _Loop, _Volume, _FadeTime + 0.5f);
            }

            //Any other mode, fade out the music if it is playing, otherwise set the new song and fade it in
            else 
            {
                // Other modes use only turntable 1. When it is playing, this call fades all music
                // turntables out over a fixed 2 seconds and starts nothing, so the new clip plays
                // only on a later call that finds turntable 1 idle.
                if(TurntableMusic1.isAudioPlaying) 
                {
                    StopAudioWithFadeout(2f, true, false);
                }
                else
                {
                    // Volume is zeroed before Play so the clip starts silent and the tween raises
                    // it to _Volume over 2 seconds. Only the clip is replaced; the existing Record
                    // and loop setting of turntable 1 are kept.
                    TurntableMusic1.Source.volume = 0;
                    TurntableMusic1.Record.Clip = _Clip;

                    LeanTween.value(gameObject, 0, _Volume, 2.0f).setEase(LeanTweenType.easeInOutSine).setOnUpdate(_OnUpdateProgress).setOnUpdateParam(TurntableMusic1);
                    TurntableMusic1.Play();
                }
            }
        }

        //Loads an SFX audio from an asset bundle
        public IEnumerator PlaySFXFromBundle(string _BundleID, string _BundleItemID, bool _Loop, float _Volume, bool _OverrideSystemVolume = false)
        {
            // Same two-branch loading as PlayMusicFromBundle, ending in PlaySFX instead of
            // PlayMusic.
            if (!string.IsNullOrEmpty(_BundleID) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(_BundleID) && CS_GlobalBundles.LoadedAssetBundles[_BundleID].LoadedAssetBundle == null)
            {
                yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(_BundleID);

                AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[_BundleID].LoadedAssetBundle.LoadAssetAsync(_BundleItemID, typeof(AudioClip));

                yield return _BundleRequest;

                AudioClip _AssetBundleAudio = _BundleRequest.asset as AudioClip;

                if (_AssetBundleAudio != null) PlaySFX(_AssetBundleAudio, null, _Loop, _Volume, _OverrideSystemVolume);
            }
            else if (CS_GlobalBundles.LoadedAssetBundles.ContainsKey(_BundleID))
            {
                AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[_BundleID].LoadedAssetBundle.LoadAssetAsync(_BundleItemID, typeof(AudioClip));

                yield return _BundleRequest;

                AudioClip _AssetBundleAudio = _BundleRequest.asset as AudioClip;

                if (_AssetBundleAudio != null) PlaySFX(_AssetBundleAudio, null, _Loop, _Volume, _OverrideSystemVolume);
            }
        }

        //Plays an SFX sound
        public void PlaySFX(AudioClip _Clip, string _ClipFileName, bool _Loop, float _Volume, bool _OverrideSystemVolume = false)
        {
            //None available, just overwrite the first track
            if (TurntableSFX1.isAudioPlaying && TurntableSFX2.isAudioPlaying && TurntableSFX3.isAudioPlaying && 
                TurntableSFX4.isAudioPlaying && TurntableSFX5.isAudioPlaying && TurntableSFX6.isAudioPlaying)
            {
                // When all six effect turntables are busy, the sound on turntable 1 is cut off and
                // replaced. Example: six effects playing and a seventh requested means turntable 1
                // stops and the seventh starts there at _Volume.
                StopStartTurnTable(TurntableSFX1, _Clip, _ClipFileName, _Volume, _Loop);
            }

            //Work on the first que not playing
            else if (!TurntableSFX1.isAudioPlaying)
            {
                // Otherwise the lowest-numbered idle turntable is used, checked from 1 to 6.
                // StopStartTurnTable sets the volume directly, so effects start at the requested
                // volume with no fade.
                StopStartTurnTable(TurntableSFX1, _Clip, _ClipFileName, _Volume, _Loop);
            }
            else if (!TurntableSFX2.isAudioPlaying)
            {
                StopStartTurnTable(TurntableSFX2, _Clip, _ClipFileName, _Volume, _Loop);
            }
            else if (!TurntableSFX3.isAudioPlaying)
            {
                StopStartTurnTable(TurntableSFX3, _Clip, _ClipFileName, _Volume, _Loop);
            }
            else if (!TurntableSFX4.isAudioPlaying)
            {
                StopStartTurnTable(TurntableSFX4, _Clip, _ClipFileName, _Volume, _Loop);
            }
            else if (!TurntableSFX5.isAudioPlaying)
            {
                StopStartTurnTable(TurntableSFX5, _Clip, _ClipFileName, _Volume, _Loop);
            }
            else if (!TurntableSFX6.isAudioPlaying)
            {
                StopStartTurnTable(TurntableSFX6, _Clip, _ClipFileName, _Volume, _Loop);
            }

            //Lastly, just play on turn table 1 since looping is possible
            else
            {
                // Falls back to turntable 1, matching the branch where every turntable is busy.
                StopStartTurnTable(TurntableSFX1, _Clip, _ClipFileName, _Volume, _Loop);
            }
        }

        //Handles stopping a turntable with a fade out
        void StopTurntableWithFade(ref int _Tween, Turntable _TurnTable, float _FadeTime)
        {
            // A fade already running on this turntable is cancelled so two tweens never write the
            // same volume; the slot is reset to -1 before the new id is stored.
            if (!_Tween.Equals(-1))
            {
                LeanTween.cancel(_Tween);
                _Tween = -1;
            }

            // The fade starts from the current volume, so a track caught halfway through a fade-in
            // goes down from where it is. Example: volume 0.6 with _FadeTime 2 eases to 0 over 2
            // seconds, then _OnComplete stops the turntable. The id is written back through ref
            // into the caller's field.
            _Tween = LeanTween.value(gameObject, _TurnTable.Source.volume, 0, _FadeTime).setEase(LeanTweenType.easeInOutSine).setOnUpdate(_OnUpdateProgress).setOnUpdateParam(_TurnTable).setOnComplete(_OnComplete).setOnCompleteParam(_TurnTable).id;
        }
        
        //Handles starting a turntable with a quick fade in
        void StartTurntableWithFade(ref int _Tween, AudioClip _Clip, string _ClipFileName, Turntable _TurnTable, float _FadeTime, bool _Loop, float _Volume, float _DelayTime = 0.0f)
        {
            // Cancelling also drops a fade-out's completion callback, which would otherwise stop
            // the track started here. The id is not reset because it is overwritten at the end of
            // the method.
            if (!_Tween.Equals(-1)) LeanTween.cancel(_Tween);

            if (_TurnTable.isAudioPlaying) _TurnTable.Stop();

            // A fresh Record drops the previous clip or path, and volume 0 is set before Play so
            // the track starts silent until the tween below raises it.
            _TurnTable.Record = new Record();
            _TurnTable.Source.volume = 0;
            _TurnTable.isLoop = _Loop;
            // A clip takes priority and the file path is cleared. With no clip, _ClipFileName is
            // used as the source, and since StartsWith is called on it, it must not be null.
            if (_Clip != null)
            {
                _TurnTable.Record.Clip = _Clip;
                _TurnTable.Record.FilePath = "";

                _TurnTable.Play();
            }
            else
            {
                _TurnTable.Record.Clip = null;
                _TurnTable.Record.FilePath = _ClipFileName;

                //Local File
                if (!_ClipFileName.StartsWith("HTTP", System.StringComparison.OrdinalIgnoreCase) && CS_UtilitiesFileIO.FileExists(_ClipFileName)) _TurnTable.Play();
                else if (_ClipFileName.StartsWith("HTTP", System.StringComparison.OrdinalIgnoreCase))
                {
                    // A name starting with HTTP in any letter case is treated as a remote URL. Its
                    // size is fetched first and Play runs only in the callback when the size is
                    // not negative, so the fade-in tween set up below may already be running
                    // before sound starts. A negative size shows a dialog with the URL and nothing
                    // plays.
                    StartCoroutine(CS_UtilitiesFileIO.GetURLFileSize(_ClipFileName, (long _Size, string _Detail) =>
                    {
                        if(_Size < 0) 
                        {
                            CS_DialogModule.DialogController.DisplayInformationScroller("Remote URL Sound File", string.Format("The remote sound file doesn't seem to exist at the specified url.  The url is:<br><style=GMBold><size=18>{0}</size></style>", _ClipFileName));
                            _ClipFileName = null;
                        }
                        else _TurnTable.Play();
                    }));
                }
                else if (GameMode == ENUM_GameMode.GamesMaster || GameMode == ENUM_GameMode.None) CS_DialogModule.DialogController.DisplayInformationScroller("Missing Sound File", string.Format("You seem to be missing the file associated with this button.  The filename missing is:<br><style=GMBold><size=18>{0}</size></style>", _ClipFileName));
            }

            // With no delay the fade starts now; with a delay, such as _FadeTime + 0.5 from the
            // fade out and in mode, the turntable is already playing at volume 0 during the wait.
            // Both paths store the id so later calls and PanicStopAllAudio can cancel it.
            if (_DelayTime <= 0)
            {
                _Tween = LeanTween.value(gameObject, 0, _Volume, _FadeTime).setEase(LeanTweenType.easeInOutSine).setOnUpdate(_OnUpdateProgress).setOnUpdateParam(_TurnTable).id;
            }
            else
            {
                _Tween = LeanTween.value(gameObject, 0, _Volume, _FadeTime).setEase(LeanTweenType.easeInOutSine).setOnUpdate(_OnUpdateProgress).setOnUpdateParam(_TurnTable).setDelay(_DelayTime).id;
            }
        }

        //Handles changing streams and starting new audio
        void StopStartTurnTable(Turntable _TurnTable, AudioClip _Clip, string _ClipFileName, float _InitialVolume, bool _Loop)
        {
            // Hard switch with no fade: the turntable is stopped and restarted at _InitialVolume.
            // No tween is cancelled here, so a fade still running on this turntable would keep
            // changing its volume, which is why the None mode of PlayMusic cancels turntable 1's
            // tween before calling this.
            _TurnTable.Stop();
            _TurnTable.Record = new Record();
            _TurnTable.Source.volume = _InitialVolume;
            _TurnTable.isLoop = _Loop;
            if (_Clip != null)
            {
                _TurnTable.Record.Clip = _Clip;
                _TurnTable.Record.FilePath = "";

                _TurnTable.Play();
            }
            else
            {
                // The path handling matches StartTurntableWithFade: a local file plays only if it
                // exists, an HTTP name plays after a successful size check, and a missing local
                // file shows a dialog only when GameMode is GamesMaster or None.
                _TurnTable.Record.Clip = null;
                _TurnTable.Record.FilePath = _ClipFileName;

                //Local File
                if (!_ClipFileName.StartsWith("HTTP", System.StringComparison.OrdinalIgnoreCase) && CS_UtilitiesFileIO.FileExists(_ClipFileName)) _TurnTable.Play();
                else if (_ClipFileName.StartsWith("HTTP", System.StringComparison.OrdinalIgnoreCase))
                {
                    StartCoroutine(CS_UtilitiesFileIO.GetURLFileSize(_ClipFileName, (long _Size, string _Detail) =>
                    {
                        if (_Size < 0)
                        {
                            CS_DialogModule.DialogController.DisplayInformationScroller("Remote URL Sound File", string.Format("The remote sound file doesn't seem to exist at the specified url.  The url is:<br><style=GMBold><size=18>{0}</size></style>", _ClipFileName));
                            _ClipFileName = null;
                        }
                        else _TurnTable.Play();
                    }));
                }
                else if (GameMode == ENUM_GameMode.GamesMaster || GameMode == ENUM_GameMode.None) CS_DialogModule.DialogController.DisplayInformationScroller("Missing Sound File", string.Format("You seem to be missing the file associated with this button.  The filename missing is:<br><style=GMBold><size=18>{0}</size></style>", _ClipFileName));
            }
        }

        //Updates the volume of a turntable during a fade
        void _OnUpdateProgress(float _thisNewvalue, object _Turntable)
        {
            (_Turntable as Turntable).Source.volume = _thisNewvalue;
        }

        //Stops a turntable once its fade out completes
        void _OnComplete(object _Turntable)
        {
            (_Turntable as Turntable).Stop();
        }      
    }
}
