/*
 * Crossfades between two SimplePlayers. When one player is playing and its remaining time falls
 * within the fade time plus a 0.3 second reserve, Update starts a coroutine that loads the next
 * record on the other player, starts it silent, and ramps the two AudioSource volumes in opposite
 * directions. Only one fade runs at a time, because FadeA and FadeB stop every running coroutine
 * before starting their own, and fadeA/fadeB record which direction is active. The volumes
 * captured in Start are the targets the fades ramp toward and the values restored afterwards. A
 * fade time below 2 disables automatic fading and lets players that started with PlayEndless keep
 * repeating.
 */
using UnityEngine;
using UnityEngine.Serialization;
using Crosstales.DJ.Util;
using Crosstales.DJ.Model;
using System.Collections;
using Crosstales.Common.Util;

namespace Crosstales.DJ.Tool
{
    /// <summary>Fades between audio records.</summary>
    [HelpURL("https://www.vendor.example/media/data/assets/DJ/api/class_vendor_1_1_d_j_1_1_tool_1_1_record_fader.html")]
    public class RecordFader : MonoBehaviour
    {
        #region Variables

        /// <summary>Player A (e.g. left) to fade.</summary>
        [Tooltip("Player A (e.g. left) to fade.")]
        [FormerlySerializedAs("PlayerA")]
        [SerializeField]
        private SimplePlayer playerA;

        /// <summary>Player B (e.g. right) to fade.</summary>
        [Tooltip("Player B (e.g. right) to fade.")]
        [FormerlySerializedAs("PlayerB")]
        [SerializeField]
        private SimplePlayer playerB;

        /// <summary>Fade time in seconds between the two records (1 = disabled, default: 15).</summary>
        [Tooltip("Fade time in seconds between the two records (1 = disabled, default: 15).")]
        [Range(1f, 90f)]
        [FormerlySerializedAs("FadeTime")]
        [SerializeField]
        private float fadeTime = 15f;

        /// <summary>Automatically fade to next track (default: true).</summary>
        [Tooltip("Automatically fade to next track (default: true).")]
        [FormerlySerializedAs("AutoFade")]
        [SerializeField]
        private bool autoFade = true;

        /// <summary>
        /// Direction flags: fadeA means A is fading in and B out, and fadeB means the reverse; each
        /// is cleared when its coroutine finishes or when onPlaybackEnd cancels the fade.
        /// </summary>
        private bool fadeA;
        private bool fadeB;

        /// <summary>
        /// Widens the trigger window slightly, e.g. with Duration 200, Elapsed 184.7 and fadeTime
        /// 15, the remaining 15.3 seconds already triggers the fade.
        /// </summary>
        private const float reserveTime = 0.3f;

        /// <summary>
        /// Full volume of each source as read in Start; fades lerp to and from these values and
        /// restore them on the player that gets stopped.
        /// </summary>
        private float volumeA = 1f;
        private float volumeB = 1f;

        /// <summary>
        /// True only when the player's exact type is SimplePlayer and its PlayEndless was on at
        /// Start; only then does Update change PlayEndless.
        /// </summary>
        private bool initialEndlessA;
        private bool initialEndlessB;

        #endregion


        #region Properties    

        /// <summary>Player A (e.g. left) to fade.</summary>
        public SimplePlayer PlayerA
        {
            get {
                return playerA;
            }
            set {
                if (playerA != null)
                    playerA.OnPlaybackEnd -= onPlaybackEnd;

                playerA = value;

                if (playerA != null)
                    playerA.OnPlaybackEnd += onPlaybackEnd;
            }
        }

        /// <summary>Player B (e.g. right) to fade.</summary>
        public SimplePlayer PlayerB
        {
            get {
                return playerB;
            }
            set {
                if (playerB != null)
                    playerB.OnPlaybackEnd -= onPlaybackEnd;

                playerB = value;

                if (playerB != null)
                    playerB.OnPlaybackEnd += onPlaybackEnd;
            }
        }

        /// <summary>Fade time in seconds between the two records (1 = disabled, default: 15).</summary>
        public float FadeTime
        {
            get {
                return fadeTime;
            }
            set {
                // Same 1..90 range that the inspector Range attribute and OnValidate enforce.
                fadeTime = Mathf.Clamp(value, 1f, 90f);
            }
        }

        /// <summary>Automatically fade to next track (default: true).</summary>
        public bool AutoFade
        {
            get {
                return autoFade;
            }
            set {
                autoFade = value;
            }
        }

        /// <summary>Returns fading-state for both players (true = at least one player is fading).</summary>
        /// <returns>True if at least one player is fading.</returns>
        public bool isFading
        {
            get {
                return fadeA || fadeB;
            }
        }

        /// <summary>Returns progress of fading process (range from 0 for max. 1)</summary>
        /// <returns>Progress of fading process (range from 0 for max. 1)</returns>
        public float Progress
        {
            get;
            private set;
        }

        /// <summary>Returns the elapsed time.</summary>
        /// <returns>Elapsed time.</returns>
        public float Elapsed
        {
            get;
            private set;
        }

        #endregion


        #region MonoBehaviour methods

        private void Start()
        {
            // Subscribing and capturing volumes require two distinct players; otherwise nothing is
            // wired up and, outside editor mode, an error is logged.
            if (playerA != null && playerB != null && playerA != playerB)
            {
                playerA.OnPlaybackEnd += onPlaybackEnd;
                playerB.OnPlaybackEnd += onPlaybackEnd;

                volumeA = playerA.Source.volume;
                volumeB = playerB.Source.volume;

                if (playerA.GetType() == typeof(SimplePlayer))
                    initialEndlessA = playerA.PlayEndless;

                if (playerB.GetType() == typeof(SimplePlayer))
                    initialEndlessB = playerB.PlayEndless;
            }
            else
            {
                if (!BaseHelper.isEditorMode)
                    Debug.LogError("'PlayerA' or 'PlayerB' are null or equals!", this);
            }
        }

        private void Update()
        {
            // Auto fade needs fadeTime of at least 2, since the ramp lasts fadeTime - 1 seconds.
            // Each player nearing its end makes the other side fade in, unless that direction is
            // already active.
            if (autoFade && fadeTime >= 2f && playerA != playerB)
            {
                if (playerA.isAudioPlaying)
                {
                    if (!fadeB && playerA.Duration - playerA.Elapsed <= fadeTime + reserveTime)
                        FadeB();
                }

                if (playerB.isAudioPlaying)
                {
                    if (!fadeA && playerB.Duration - playerB.Elapsed <= fadeTime + reserveTime)
                        FadeA();
                }
            }

            // Players that started endless keep repeating while auto fading is off (fadeTime below
            // 2) and stop repeating once it is on, so their record can end under the fade.
            if (initialEndlessA)
                playerA.PlayEndless = fadeTime < 2f;

            if (initialEndlessB)
                playerB.PlayEndless = fadeTime < 2f;
        }

        private void OnValidate()
        {
            if (fadeTime < 1f)
                fadeTime = 1f;

            if (fadeTime > 90f)
                fadeTime = 90f;
        }

        private void OnDestroy()
        {
            if (playerA != null)
                playerA.OnPlaybackEnd -= onPlaybackEnd;

            if (playerB != null)
                playerB.OnPlaybackEnd -= onPlaybackEnd;
        }

        #endregion


        #region Public methods

        /// <summary>Fade the player A to the player B.</summary>
        public void FadeA()
        {
            fadeA = true;
            fadeB = false;

            // Stopping all coroutines also cancels a fade in the opposite direction; the new fade
            // then overwrites both volumes from its own starting values.
            StopAllCoroutines();
            StartCoroutine(faderA());
        }

        /// <summary>Fade the player B to the player A.</summary>
        public void FadeB()
        {
            fadeB = true;
            fadeA = false;

            StopAllCoroutines();
            StartCoroutine(faderB());
        }

        #endregion


        #region Private methods

        private IEnumerator faderA()
        {
            playerA.Source.volume = 0f;
            // The next record is chosen relative to B's: B's random or sequential index, depending
            // on A's PlayRandom, plus one, e.g. B at index 4 loads index 5 on A.
            playerA.Record = playerA.RecordFromIndex(playerA.PlayRandom, (playerA.PlayRandom ? playerB.CurrentRandomRecordIndex : playerB.CurrentRecordIndex) + 1, null);
            playerA.Play();

            // One frame passes after Play before the ramp begins.
            yield return null;

            Progress = 0f;
            Elapsed = 0f;
            while (Progress < 1f)
            {
                Elapsed += Time.deltaTime;
                // The ramp lasts about fadeTime - 1 seconds: with fadeTime 15 and 0.02 s frames,
                // Progress grows by 0.02 / 14 per frame, taking about 700 frames. Mathf.Lerp
                // clamps, so a last step that overshoots 1 still yields exactly the target
                // volumes.
                Progress += Time.deltaTime / (fadeTime - 1f);

                playerA.Source.volume = Mathf.Lerp(0f, volumeA, Progress);
                playerB.Source.volume = Mathf.Lerp(volumeB, 0f, Progress);

                yield return null;
            }

            // B is stopped and given back its captured volume so it plays at full level next time,
            // and Progress and Elapsed reset for the next fade.
            playerB.Stop();
            playerB.Source.volume = volumeB;

            Progress = 0f;
            Elapsed = 0f;
            fadeA = false;
        }

        /// <summary>
        /// Mirror of faderA with the players swapped: B loads the record after A's, fades in while
        /// A fades out, and A is then stopped.
        /// </summary>
        private IEnumerator faderB()
        {
            playerB.Source.volume = 0f;
            playerB.Record = playerB.RecordFromIndex(playerB.PlayRandom, (playerB.PlayRandom ? playerA.CurrentRandomRecordIndex : playerA.CurrentRecordIndex) + 1, null);
            playerB.Play();

            yield return null;

            Progress = 0f;
            Elapsed = 0f;
            while (Progress < 1f)
            {
                Elapsed += Time.deltaTime;
                Progress += Time.deltaTime / (fadeTime - 1f);

                playerA.Source.volume = Mathf.Lerp(volumeA, 0f, Progress);
                playerB.Source.volume = Mathf.Lerp(0f, volumeB, Progress);

                yield return null;
            }

            playerA.Stop();
            playerA.Source.volume = volumeA;

            Progress = 0f;
            Elapsed = 0f;
            fadeB = false;
        }

        /// <summary>
        /// Subscribed to both players. If a fade is active but neither player is still playing, the
        /// fade is cancelled and both captured volumes are restored instead of ramping silent
        /// sources.
        /// </summary>
        private void onPlaybackEnd(Record record)
        {
            if (!playerA.isAudioPlaying && !playerB.isAudioPlaying && (fadeA || fadeB))
            {
                StopAllCoroutines();

                fadeA = false;
                fadeB = false;

                playerA.Source.volume = volumeA;
                playerB.Source.volume = volumeB;
            }
        }

        #endregion
    }
}
