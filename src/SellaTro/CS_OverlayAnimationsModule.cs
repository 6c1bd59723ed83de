/*
 * Drives a set of full-screen UI overlays: a tinted blackout panel, a spinning busy indicator, a
 * progress line and a progress box (both drawn over the blackout), timed scene-title transitions,
 * and a tumbleweed image that rolls across the screen. Every overlay shares one raycast blocker,
 * which is switched on while an overlay runs and off when it ends. The blackout fade is tracked
 * through CanvasTween so that a new fade cancels the running one. The scene-change and animation
 * coroutines share SceneChangeCanvas, and an active canvas makes later calls return early. Update
 * turns the spinner and the custom image every frame while their flags are set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_OverlayAnimationsModule : MonoBehaviour
    {
        /// <summary>
        /// Puts every overlay in its hidden state at startup, so the first Show or Fade call starts
        /// from an inactive canvas and takes the branch that resets alpha to 0 before fading in.
        /// </summary>
        public void Start()
        {
            //Blockers Setup
            if (gameObject.activeSelf == false) gameObject.SetActive(true);
            RaycastBlocker.gameObject.SetActive(false);

            //Backout
            BackoutCanvas.gameObject.SetActive(false);

            RaycastBlocker.gameObject.SetActive(false);

            //Busy
            BusyCanvas.gameObject.SetActive(false);

            //Scene Change
            SceneChangeCanvas.gameObject.SetActive(false);

            //Cache Tweeners
            CanvasTween = -1;
        }

        #region Headers and Data
        /// <summary>
        /// Touch blocker whose active state decides whether input behind the overlays is stopped;
        /// each overlay path turns it on or off.
        /// </summary>
        [Header("Blocker")]
        [SerializeField] private CS_Touchable RaycastBlocker = null;

        [Header("Blackout")]

        [SerializeField] private CanvasGroup BackoutCanvas = null;
        /// <summary>
        /// Rect mask whose anchors and softness FadeToBlack rewrites, so the same tinted image
        /// covers either the whole screen or only a bottom strip.
        /// </summary>
        [SerializeField] private RectMask2D BackoutMask = null;
        [SerializeField] private Image BlackoutColour = null;

        /// <summary>
        /// LeanTween id of the blackout fade now running, or -1 when none runs. FadeToBlack and
        /// FadeBackToGame cancel it before starting their own fade, so only one of them tweens
        /// BackoutCanvas at a time.
        /// </summary>
        private int CanvasTween = -1;

        [Header("Busy Components")]

        [SerializeField] private CanvasGroup BusyCanvas = null;
        [SerializeField] private GameObject BusyRotator = null;
        [SerializeField] private CS_TMPThemeable BusyMessage = null;

        /// <summary>
        /// Set while the busy canvas is shown; Update spins BusyRotator only while this is true.
        /// </summary>
        private bool RotateTheRotator = false;

        [Header("Progress Components")]

        [SerializeField] private GameObject ProgressGameObject = null;
        [SerializeField] private CS_TMPThemeable ProgressMessage = null;

        [Header("Progress Box Components")]

        [SerializeField] private GameObject ProgressBoxGameObject = null;
        [SerializeField] private CS_TMPThemeable ProgressBoxTitle = null;
        [SerializeField] private CS_TMPThemeable ProgressBoxDetail = null;

        /// <summary>
        /// Divisor used by UpdateProgress. It defaults to 100, so raw values read as percentages
        /// until ShowProgress sets another maximum, and HideProgress puts it back to 100.
        /// </summary>
        private float ProgressMax = 100f;

        [Header("Scene Change Components")]

        [SerializeField] private CanvasGroup SceneChangeCanvas = null;
        [SerializeField] private Image TopBlack = null;
        [SerializeField] private Image BottomBlack = null;
        [SerializeField] private CanvasGroup AllTextCanvas = null;
        [SerializeField] private CS_TMPThemeable SceneTitle = null;
        [SerializeField] private CS_TMPThemeable SceneDescription = null;
        [SerializeField] private Image CustomImage = null;

        /// <summary>
        /// Set only during the tumbleweed animation; Update spins CustomImage while it is true.
        /// </summary>
        private bool RotateTheCustomImage = false;

        public enum ENUM_AnimationType : byte
        {
            Tumbleweed,
        }
        public enum ENUM_BlackoutType
        {
            Full,
            Bottom
        }
        public enum ENUM_FadeSpeed
        {
            None,
            Normal,
            Slow,
            Fast,
        }
        /// <summary>
        /// None is not the first member, so a default-valued field of this type is Full (opacity
        /// 1), not 0.
        /// </summary>
        public enum ENUM_FadeAmount : byte
        {
            Full,
            None,
            AlmostDark,
            ThreeQuarters,
            Half,
            Quarter,
        }
        /// <summary>
        /// Random is replaced in ActivateSceneChange by one of the other four members before the
        /// switch.
        /// </summary>
        public enum ENUM_SceneChangeType : byte
        {
            Random,
            FlyIn,
            ZoomCrash,
            GentleReveal,
            RedAlert,
        }
        #endregion
        #region Update
        /// <summary>
        /// Rotation uses degrees per second times Time.deltaTime, so speed does not depend on frame
        /// rate: the spinner turns 360 degrees a second with a negative z (clockwise on screen),
        /// and the custom image turns 250 degrees a second the other way.
        /// </summary>
        private void Update()
        {
            if (RotateTheRotator == true)
            {
                BusyRotator.transform.Rotate(new Vector3(0, 0, -360) * Time.deltaTime);
            }

            if (RotateTheCustomImage == true)
            {
                CustomImage.transform.Rotate(new Vector3(0, 0, 250) * Time.deltaTime);
            }
        }
        #endregion

        #region Backout
        /// <summary>
        /// Fades the blackout canvas to the opacity chosen by _FadeAmount over the time chosen by
        /// _FadeSpeed. The fade starts from the canvas's current alpha, so a second call while a
        /// fade is running carries on from the point it reached. _Finished runs only if the tween
        /// completes; a fade cancelled by a later call never invokes it.
        /// </summary>
        public void FadeToBlack(ENUM_FadeSpeed _FadeSpeed, ENUM_FadeAmount _FadeAmount, ENUM_BlackoutType _BlackoutType, bool BlockRaycasts, UnityEngine.Events.UnityAction _Finished, Color _BlackoutColour)
        {
            BlackoutColour.color = _BlackoutColour;

            if (_BlackoutType == ENUM_BlackoutType.Full)
            {
                // Full mode stretches the mask to its parent's whole rect (anchors 0..1, no size
                // delta) with no soft edge.
                BackoutMask.softness = Vector2Int.zero;

                BackoutMask.rectTransform.anchorMin = Vector2.zero;
                BackoutMask.rectTransform.anchorMax = Vector2.one;
                BackoutMask.rectTransform.anchoredPosition = Vector2.zero;
                BackoutMask.rectTransform.sizeDelta = Vector2.zero;
                BackoutMask.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            }
            else
            {
                // Bottom mode anchors the mask to the bottom edge with its pivot at the bottom. It
                // is 180 units tall and shifted 50 down, so it spans from -50 to 130 above the
                // edge, with a 40-unit soft edge vertically.
                BackoutMask.softness = new Vector2Int(0, 40);

                BackoutMask.rectTransform.anchorMin = Vector2.zero;
                BackoutMask.rectTransform.anchorMax = new Vector2(1, 0);
                BackoutMask.rectTransform.anchoredPosition = new Vector2(0, -50);
                BackoutMask.rectTransform.sizeDelta = new Vector2(0, 180);
                BackoutMask.rectTransform.pivot = new Vector2(0.5f, 0);
            }

            // Cancel the running fade first, or both tweens would write BackoutCanvas.alpha and
            // the older one's completion callback would clear the new CanvasTween.
            if (!(CanvasTween == -1))
            {
                LeanTween.cancel(CanvasTween);
                CanvasTween = -1;
            }

            RaycastBlocker.gameObject.SetActive(BlockRaycasts);

            // Start from alpha 0 only when the canvas was hidden. An already visible blackout
            // fades from its current opacity, for example from 0.9 down to 0.5, instead of
            // blinking.
            if (!BackoutCanvas.gameObject.activeSelf)
            {
                BackoutCanvas.alpha = 0;
                BackoutCanvas.gameObject.SetActive(true);
            }

            CanvasTween = LeanTween.alphaCanvas(BackoutCanvas, GetFadeAmount(_FadeAmount), GetFadeSpeed(_FadeSpeed))
                .setEase(LeanTweenType.easeInCubic)
                .setOnComplete(() =>
                {
                    // Snaps to the exact target after the eased tween, then clears the id before
                    // the caller's callback runs, so a callback that starts a new fade is not
                    // cancelled by this one.
                    BackoutCanvas.alpha = GetFadeAmount(_FadeAmount);
                    CanvasTween = -1;

                    _Finished?.Invoke();
                })
                .id;
        }

        /// <summary>
        /// Fades the blackout to transparent, hides it, runs _Finished and only then releases the
        /// raycast blocker, so the callback still runs with input blocked. When the blackout is
        /// already hidden, only its alpha is zeroed. On that path _Finished is not called and the
        /// blocker is left as it is.
        /// </summary>
        public void FadeBackToGame(ENUM_FadeSpeed _FadeSpeed, UnityEngine.Events.UnityAction _Finished)
        {
            if (!(CanvasTween == -1))
            {
                LeanTween.cancel(CanvasTween);
                CanvasTween = -1;
            }

            if (BackoutCanvas.gameObject.activeSelf)
            {
                BackoutCanvas.gameObject.SetActive(true);

                CanvasTween = LeanTween.alphaCanvas(BackoutCanvas, 0, GetFadeSpeed(_FadeSpeed))
                    .setEase(LeanTweenType.easeInCubic)
                    .setOnComplete(() =>
                    {
                        BackoutCanvas.alpha = 0;
                        BackoutCanvas.gameObject.SetActive(false);
                        CanvasTween = -1;

                        _Finished?.Invoke();

                        RaycastBlocker.gameObject.SetActive(false);
                    })
                    .id;
            }
            else
            {
                BackoutCanvas.alpha = 0;
            }
        }

        /// <summary>
        /// Maps a speed to a tween duration in seconds: Fast 0.1, Normal 0.5, Slow 1. None and any
        /// unlisted value give 0.
        /// </summary>
        private float GetFadeSpeed(ENUM_FadeSpeed _FadeSpeed)
        {
            switch (_FadeSpeed)
            {
                case ENUM_FadeSpeed.Normal: return 0.5f;
                case ENUM_FadeSpeed.Slow: return 1;
                case ENUM_FadeSpeed.Fast: return 0.1f;

                default: return 0;
            }
        }

        /// <summary>
        /// Maps a fade amount to a CanvasGroup alpha. For example, AlmostDark gives 0.9, so 10% of
        /// the game shows through the blackout. Any value outside the enum falls back to 1, fully
        /// opaque.
        /// </summary>
        private float GetFadeAmount(ENUM_FadeAmount _FadeAmount)
        {
            switch (_FadeAmount)
            {
                case ENUM_FadeAmount.Full: return 1;
                case ENUM_FadeAmount.AlmostDark: return 0.9f;
                case ENUM_FadeAmount.ThreeQuarters: return 0.75f;
                case ENUM_FadeAmount.Half: return 0.5f;
                case ENUM_FadeAmount.Quarter: return 0.25f;
                case ENUM_FadeAmount.None: return 0;

                default: return 1;
            }
        }
        #endregion

        #region Busy Rotator
        /// <summary>
        /// Shows the spinner with a message. A repeated call while it is visible only replaces the
        /// text and resets the spinner's angle to zero, and it returns before starting another
        /// fade-in. _InstantShow sets full opacity at once and skips the 0.5-second fade.
        /// </summary>
        public void ShowBusyRotator(string _Message, bool _InstantShow = false)
        {
            bool IsAlreadyActive = BusyCanvas.gameObject.activeSelf;

            BusyRotator.transform.localEulerAngles = Vector3.zero;

            if (!IsAlreadyActive)
            {
                BusyCanvas.alpha = 0;
                BusyCanvas.gameObject.SetActive(true);
            }

            // The text is set before the early return, so calls made while the spinner is already
            // up still update the message.
            BusyMessage.SetText(_Message);

            if (IsAlreadyActive)
            {
                return;
            }

            if (_InstantShow == true)
            {
                BusyCanvas.alpha = 1;
            }
            else
            {
                LeanTween.alphaCanvas(BusyCanvas, 1, 0.5f);
            }

            RotateTheRotator = true;
        }

        /// <summary>
        /// The spinner keeps turning through the 0.5-second fade-out, and its flag is cleared only
        /// in the completion callback. This fade is not stored in CanvasTween, so blackout calls do
        /// not cancel it.
        /// </summary>
        public void HideBusyRotator()
        {
            if (BusyCanvas.gameObject.activeSelf)
            {
                LeanTween.alphaCanvas(BusyCanvas, 0, 0.5f)
                    .setOnComplete(() =>
                    {
                        BusyCanvas.alpha = 0;
                        BusyCanvas.gameObject.SetActive(false);
                        RotateTheRotator = false;
                    });
            }
        }
        #endregion

        #region Progress Bar
        /// <summary>
        /// ProgressMax must be set before UpdateProgress runs so the first line shows 0% against
        /// the new maximum. The progress text then sits on a 90% black strip along the bottom edge,
        /// with input blocked.
        /// </summary>
        public void ShowProgress(string _Message, float _ProgressMax)
        {
            ProgressMax = _ProgressMax;
            UpdateProgress(_Message, 0);

            FadeToBlack(ENUM_FadeSpeed.Normal, CS_OverlayAnimationsModule.ENUM_FadeAmount.AlmostDark, CS_OverlayAnimationsModule.ENUM_BlackoutType.Bottom, true, null, Color.black);
            ProgressGameObject.SetActive(true);
        }

        /// <summary>
        /// The percentage is current / max * 100, printed without rounding. For example, with max
        /// 50 and current 25 it prints (50%), and with max 3 and current 1 it prints a long
        /// decimal. A max of 0 makes the float division give Infinity, or NaN when the current
        /// value is also 0, and that value is printed.
        /// </summary>
        public void UpdateProgress(string _Message, float _CurrentProgress)
        {
            ProgressMessage.SetText($"{_Message}\n({(_CurrentProgress / ProgressMax) * 100}%)");
        }

        /// <summary>
        /// The text hides at once while the blackout fades out. ProgressMax returns to 100 only
        /// when that fade completes.
        /// </summary>
        public void HideProgress()
        {
            ProgressGameObject.SetActive(false);
            FadeBackToGame(ENUM_FadeSpeed.Normal, new UnityEngine.Events.UnityAction(() => { ProgressMax = 100; }));
        }
        #endregion

        #region Progress Box
        /// <summary>
        /// Same flow as ShowProgress, but with a full-screen 90% blackout and a title plus detail
        /// text instead of a percentage.
        /// </summary>
        public void ShowProgressBox(string _Title, string _Detail)
        {
            ProgressBoxTitle.SetText(_Title);
            ProgressBoxDetail.SetText(_Detail);

            FadeToBlack(ENUM_FadeSpeed.Normal, CS_OverlayAnimationsModule.ENUM_FadeAmount.AlmostDark, CS_OverlayAnimationsModule.ENUM_BlackoutType.Full, true, null, Color.black);
            ProgressBoxGameObject.SetActive(true);
        }

        public void HideProgressBox()
        {
            ProgressBoxGameObject.SetActive(false);
            // Passes an empty callback, so nothing runs after the fade beyond the blackout's own
            // cleanup.
            FadeBackToGame(ENUM_FadeSpeed.Normal, new UnityEngine.Events.UnityAction(() => { }));
        }
        #endregion

        #region Scene Change Animations
        /// <summary>
        /// Plays one scene-title transition and holds its text for _HoldTime seconds. Being an
        /// iterator, none of its body runs, including the text setting, until the caller runs it as
        /// a coroutine. Each variant turns the raycast blocker off and hides the scene-change
        /// canvas when it ends.
        /// </summary>
        public IEnumerator ActivateSceneChange(string _SceneTitle, string _SceneDescription, float _HoldTime, bool _PlaySound, ENUM_SceneChangeType _SceneChangeType)
        {
            SceneTitle.SetText(_SceneTitle);
            SceneDescription.SetText(_SceneDescription);

            // The texts are set before this check. A call made while another transition or the
            // tumbleweed runs therefore still changes the shown title and description, but starts
            // no second animation and leaves the blocker alone.
            if (SceneChangeCanvas.gameObject.activeSelf) yield break;

            RaycastBlocker.gameObject.SetActive(true);

            // The integer Range excludes its upper bound, so this gives 0 to 3, one per concrete
            // transition. It is drawn on every call but used only for Random.
            int _Random = UnityEngine.Random.Range(0, 4);

            if (_SceneChangeType == CS_OverlayAnimationsModule.ENUM_SceneChangeType.Random)
            {
                _SceneChangeType = _Random switch
                {
                    0 => ENUM_SceneChangeType.FlyIn,
                    1 => ENUM_SceneChangeType.ZoomCrash,
                    2 => ENUM_SceneChangeType.GentleReveal,
                    3 => ENUM_SceneChangeType.RedAlert,
                    _ => ENUM_SceneChangeType.FlyIn,
                };
            }

            // Yielding the nested iterator makes Unity run the chosen transition to its end before
            // this coroutine finishes, so a caller that waits on ActivateSceneChange waits for the
            // whole transition.
            switch (_SceneChangeType)
            {
                case CS_OverlayAnimationsModule.ENUM_SceneChangeType.FlyIn: yield return SceneChangeFlyIn(_HoldTime, _PlaySound); break;
                case CS_OverlayAnimationsModule.ENUM_SceneChangeType.ZoomCrash: yield return SceneChangeZoomCrash(_HoldTime, _PlaySound); break;
                case CS_OverlayAnimationsModule.ENUM_SceneChangeType.GentleReveal: yield return SceneChangeGentleReveal(_HoldTime, _PlaySound); break;
                case CS_OverlayAnimationsModule.ENUM_SceneChangeType.RedAlert: yield return SceneChangeRedAlert(_HoldTime, _PlaySound); break;
                default: yield return SceneChangeFlyIn(_HoldTime, _PlaySound); break;
            }
        }
        #endregion

        #region Animation
        /// <summary>
        /// Starts a text-free overlay animation. The texts are cleared even when the early return
        /// below is taken, so a running scene transition loses its title if this is called during
        /// it. Unlike scene changes, whether input is blocked is up to the caller.
        /// </summary>
        public IEnumerator ActivateAnimation(bool _PlaySound, ENUM_AnimationType _AnimationType, ENUM_FadeAmount _FadeAmount, bool _BlockRaycasts)
        {
            SceneTitle.ClearText();
            SceneDescription.ClearText();

            if (SceneChangeCanvas.gameObject.activeSelf) yield break;

            RaycastBlocker.gameObject.SetActive(_BlockRaycasts);

            switch (_AnimationType)
            {
                case ENUM_AnimationType.Tumbleweed: yield return AnimationTumbleweed(_PlaySound, _FadeAmount); break;
                default: yield return AnimationTumbleweed(_PlaySound, _FadeAmount); break;
            }
        }
        #endregion

        #region Scene Change Animations Engines
        /// <summary>
        /// Two black panels slide in from the right, one screen width plus 10 units off the edge
        /// (1930 on a 1920-wide screen). Both reach the centre after 1 second, then the top panel
        /// slides off to the left while the bottom panel stays. After the hold, the top panel comes
        /// back from the right, and then both slide off left together. The blocker is released once
        /// they are gone.
        /// </summary>
        private IEnumerator SceneChangeFlyIn(float _HoldTime, bool _PlaySound)
        {
            SceneTitle.SetText(SceneTitle.text);
            SceneDescription.SetText(SceneDescription.text);

            RectTransform _AllTextRT = AllTextCanvas.GetComponent<RectTransform>();

            TopBlack.rectTransform.anchorMin = Vector2.zero;
            TopBlack.rectTransform.anchorMax = Vector2.one;
            TopBlack.rectTransform.anchoredPosition = new Vector2(Screen.width + 10, 0);
            TopBlack.rectTransform.sizeDelta = Vector2.zero;
            TopBlack.rectTransform.pivot = new Vector2(0.5f, 0.5f);

            _AllTextRT.localScale = Vector3.one;
            _AllTextRT.gameObject.SetActive(true);

            BottomBlack.rectTransform.anchorMin = Vector2.zero;
            BottomBlack.rectTransform.anchorMax = Vector2.one;
            BottomBlack.rectTransform.anchoredPosition = new Vector2(Screen.width + 10, 0);
            BottomBlack.rectTransform.sizeDelta = Vector2.zero;
            BottomBlack.rectTransform.pivot = new Vector2(0.5f, 0.5f);

            AllTextCanvas.alpha = 1;
            SceneChangeCanvas.alpha = 1;
            SceneChangeCanvas.gameObject.SetActive(true);
            CustomImage.gameObject.SetActive(false);

            int _TweenID = LeanTween.moveX(TopBlack.rectTransform, 0, 1f)
                .setEase(LeanTweenType.easeInCubic)
                .setOnUpdateVector3(
                    vec =>
                    {
                        // Keeps the bottom panel at the same x as the top panel on every tween
                        // frame, so the pair moves as one.
                        BottomBlack.rectTransform.anchoredPosition = new Vector2(TopBlack.rectTransform.anchoredPosition.x, 0);
                    }
                )
                .id;
            while (LeanTween.isTweening(_TweenID))
            {
                yield return null;
            }
            _TweenID = LeanTween.moveX(TopBlack.rectTransform, (Screen.width + 10) * -1, 1f)
                .setEase(LeanTweenType.easeInCubic)
                .id;
            while (LeanTween.isTweening(_TweenID))
            {
                yield return null;
            }

            // The hold starts only after both slides have finished, so the whole run lasts about
            // _HoldTime plus 4 seconds.
            yield return new WaitForSeconds(_HoldTime);

            TopBlack.rectTransform.anchorMin = Vector2.zero;
            TopBlack.rectTransform.anchorMax = Vector2.one;
            TopBlack.rectTransform.anchoredPosition = new Vector2(Screen.width + 10, 0);
            TopBlack.rectTransform.sizeDelta = Vector2.zero;
            TopBlack.rectTransform.pivot = new Vector2(0.5f, 0.5f);

            _TweenID = LeanTween.moveX(TopBlack.rectTransform, 0, 1f)
                .setEase(LeanTweenType.easeInCubic)
                .id;
            while (LeanTween.isTweening(_TweenID))
            {
                yield return null;
            }
            _TweenID = LeanTween.moveX(TopBlack.rectTransform, (Screen.width + 10) * -1, 1f)
                .setEase(LeanTweenType.easeInCubic)
                .setOnUpdateVector3(
                    vec =>
                    {
                        BottomBlack.rectTransform.anchoredPosition = new Vector2(TopBlack.rectTransform.anchoredPosition.x, 0);
                    }
                )
                .id;
            while (LeanTween.isTweening(_TweenID))
            {
                yield return null;
            }

            SceneChangeCanvas.gameObject.SetActive(false);
            RaycastBlocker.gameObject.SetActive(false);
        }

        /// <summary>
        /// The text starts hidden at ten times its size. The black background fades in over 1
        /// second, and after a 0.5-second pause the text appears and snaps to normal size with an
        /// elastic ease in 0.3 seconds. It then drifts smaller during the hold, and the text and
        /// background fade out one after the other.
        /// </summary>
        private IEnumerator SceneChangeZoomCrash(float _HoldTime, bool _PlaySound)
        {
            SceneTitle.SetText(SceneTitle.text);
            SceneDescription.SetText(SceneDescription.text);

            RectTransform _AllTextRT = AllTextCanvas.GetComponent<RectTransform>();

            TopBlack.rectTransform.anchorMin = Vector2.zero;
            TopBlack.rectTransform.anchorMax = Vector2.one;
            TopBlack.rectTransform.anchoredPosition = new Vector2(Screen.width + 10, 0);
            TopBlack.rectTransform.sizeDelta = Vector2.zero;
            TopBlack.rectTransform.pivot = new Vector2(0.5f, 0.5f);

            _AllTextRT.gameObject.SetActive(false);
            _AllTextRT.localScale = new Vector3(10, 10, 10);

            BottomBlack.rectTransform.anchorMin = Vector2.zero;
            BottomBlack.rectTransform.anchorMax = Vector2.one;
            BottomBlack.rectTransform.anchoredPosition = Vector2.zero;
            BottomBlack.rectTransform.sizeDelta = Vector2.zero;
            BottomBlack.rectTransform.pivot = new Vector2(0.5f, 0.5f);

            AllTextCanvas.alpha = 1;
            SceneChangeCanvas.alpha = 0;
            SceneChangeCanvas.gameObject.SetActive(true);
            CustomImage.gameObject.SetActive(false);

            int _TweenID = LeanTween.alphaCanvas(SceneChangeCanvas, 1, 1f)
                .setEase(LeanTweenType.easeInCubic)
                .id;
            while (LeanTween.isTweening(_TweenID))
            {
                yield return null;
            }

            yield return new WaitForSeconds(0.5f);

            _AllTextRT.gameObject.SetActive(true);
            _TweenID = LeanTween.scale(_AllTextRT, Vector3.one, 0.3f)
                .setEase(LeanTweenType.easeOutElastic)
                .id;
            while (LeanTween.isTweening(_TweenID))
            {
                yield return null;
            }

            // Not awaited. It lasts _HoldTime + 1 seconds, which is the hold plus the 1-second
            // text fade that follows, so the shrink to 0.9 ends as the text disappears. With a
            // hold of 2, the text shrinks over 3 seconds.
            _TweenID = LeanTween.scale(_AllTextRT, new Vector3(0.9f, 0.9f, 0.9f), _HoldTime + 1f)
                .setEase(LeanTweenType.easeInCubic)
                .id;

            yield return new WaitForSeconds(_HoldTime);

            _TweenID = LeanTween.alphaCanvas(AllTextCanvas, 0, 1f)
                .setEase(LeanTweenType.easeInCubic)
                .id;
            while (LeanTween.isTweening(_TweenID))
            {
                yield return null;
            }

            _TweenID = LeanTween.alphaCanvas(SceneChangeCanvas, 0, 1f)
                .setEase(LeanTweenType.easeInCubic)
                .id;
            while (LeanTween.isTweening(_TweenID))
            {
                yield return null;
            }

            SceneChangeCanvas.gameObject.SetActive(false);
            RaycastBlocker.gameObject.SetActive(false);
        }

        /// <summary>
        /// Like ZoomCrash but without scaling: the text fades in slowly over 3 seconds after the
        /// background is up. The total run is about _HoldTime plus 6.5 seconds.
        /// </summary>
        private IEnumerator SceneChangeGentleReveal(float _HoldTime, bool _PlaySound)
        {
            SceneTitle.SetText(SceneTitle.text);
            SceneDescription.SetText(SceneDescription.text);

            RectTransform _AllTextRT = AllTextCanvas.GetComponent<RectTransform>();

            TopBlack.rectTransform.anchorMin = Vector2.zero;
            TopBlack.rectTransform.anchorMax = Vector2.one;
            TopBlack.rectTransform.anchoredPosition = new Vector2(Screen.width + 10, 0);
            TopBlack.rectTransform.sizeDelta = Vector2.zero;
            TopBlack.rectTransform.pivot = new Vector2(0.5f, 0.5f);

            _AllTextRT.gameObject.SetActive(false);
            _AllTextRT.localScale = Vector3.one;

            BottomBlack.rectTransform.anchorMin = Vector2.zero;
            BottomBlack.rectTransform.anchorMax = Vector2.one;
            BottomBlack.rectTransform.anchoredPosition = Vector2.zero;
            BottomBlack.rectTransform.sizeDelta = Vector2.zero;
            BottomBlack.rectTransform.pivot = new Vector2(0.5f, 0.5f);

            AllTextCanvas.alpha = 0;
            SceneChangeCanvas.alpha = 0;
            SceneChangeCanvas.gameObject.SetActive(true);
            CustomImage.gameObject.SetActive(false);

            int _TweenID = LeanTween.alphaCanvas(SceneChangeCanvas, 1, 1f)
                .setEase(LeanTweenType.easeInCubic)
                .id;
            while (LeanTween.isTweening(_TweenID))
            {
                yield return null;
            }

            yield return new WaitForSeconds(0.5f);

            _AllTextRT.gameObject.SetActive(true);
            _TweenID = LeanTween.alphaCanvas(AllTextCanvas, 1, 3f)
                .setEase(LeanTweenType.easeInCubic)
                .id;
            while (LeanTween.isTweening(_TweenID))
            {
                yield return null;
            }

            yield return new WaitForSeconds(_HoldTime);

            _TweenID = LeanTween.alphaCanvas(AllTextCanvas, 0, 1f)
                .setEase(LeanTweenType.easeInCubic)
                .id;
            while (LeanTween.isTweening(_TweenID))
            {
                yield return null;
            }

            _TweenID = LeanTween.alphaCanvas(SceneChangeCanvas, 0, 1f)
                .setEase(LeanTweenType.easeInCubic)
                .id;
            while (LeanTween.isTweening(_TweenID))
            {
                yield return null;
            }

            SceneChangeCanvas.gameObject.SetActive(false);
            RaycastBlocker.gameObject.SetActive(false);
        }

        /// <summary>
        /// Wraps both texts in TextMeshPro red-bold rich-text tags and blinks them once per second
        /// of hold time over a background that fades in over 0.25 seconds.
        /// </summary>
        private IEnumerator SceneChangeRedAlert(float _HoldTime, bool _PlaySound)
        {
            SceneTitle.SetText("<color=red><b>" + SceneTitle.text + "</b></color>");
            SceneDescription.SetText("<color=red><b>" + SceneDescription.text + "</b></color>");

            RectTransform _AllTextRT = AllTextCanvas.GetComponent<RectTransform>();

            TopBlack.rectTransform.anchorMin = Vector2.zero;
            TopBlack.rectTransform.anchorMax = Vector2.one;
            TopBlack.rectTransform.anchoredPosition = new Vector2(Screen.width + 10, 0);
            TopBlack.rectTransform.sizeDelta = Vector2.zero;
            TopBlack.rectTransform.pivot = new Vector2(0.5f, 0.5f);

            _AllTextRT.gameObject.SetActive(false);
            _AllTextRT.localScale = Vector3.one;

            BottomBlack.rectTransform.anchorMin = Vector2.zero;
            BottomBlack.rectTransform.anchorMax = Vector2.one;
            BottomBlack.rectTransform.anchoredPosition = Vector2.zero;
            BottomBlack.rectTransform.sizeDelta = Vector2.zero;
            BottomBlack.rectTransform.pivot = new Vector2(0.5f, 0.5f);

            SceneChangeCanvas.gameObject.SetActive(true);

            AllTextCanvas.alpha = 0;
            SceneChangeCanvas.alpha = 0;
            SceneChangeCanvas.gameObject.SetActive(true);
            _AllTextRT.gameObject.SetActive(true);
            CustomImage.gameObject.SetActive(false);

            // Convert.ToInt32 rounds half to even, so a hold of 2.5 gives 2 blinks, 2.6 gives 3
            // and 3.5 gives 4. A hold under 0.5 gives none, which skips the loop and starts the
            // closing fade at once.
            int _BlinksLeft = Convert.ToInt32(_HoldTime);

            // Not awaited, so the background fades in during the first text fade-in.
            int _TweenID = LeanTween.alphaCanvas(SceneChangeCanvas, 1, 0.25f)
                .setEase(LeanTweenType.easeInCubic)
                .id;

            // Each blink fades the text in over 0.25 seconds, holds it 1 second and fades it out
            // over 0.25 seconds. Between blinks there is a further 0.5-second pause. For example,
            // a hold of 3 gives 3 blinks lasting about 2 + 2 + 1.25 = 5.25 seconds, then a
            // 0.5-second closing fade.
            while (_BlinksLeft > 0)
            {
                int _TweenID2 = LeanTween.alphaCanvas(AllTextCanvas, 1, 0.25f)
                    .setEase(LeanTweenType.easeInCubic)
                    .id;
                while (LeanTween.isTweening(_TweenID2))
                {
                    yield return null;
                }

                yield return new WaitForSeconds(1f);

                _TweenID2 = LeanTween.alphaCanvas(AllTextCanvas, 0, 0.25f)
                    .setEase(LeanTweenType.easeInCubic)
                    .id;
                
                _BlinksLeft -= 1;

                // The last blink's fade-out is not awaited, so it overlaps the closing fade of the
                // whole canvas.
                if (_BlinksLeft > 0)
                {
                    while (LeanTween.isTweening(_TweenID2))
                    {
                        yield return null;
                    }

                    yield return new WaitForSeconds(0.5f);
                }
            }

            _TweenID = LeanTween.alphaCanvas(SceneChangeCanvas, 0, 0.5f)
                .setEase(LeanTweenType.easeInCubic)
                .id;
            while (LeanTween.isTweening(_TweenID))
            {
                yield return null;
            }

            SceneChangeCanvas.gameObject.SetActive(false);
            RaycastBlocker.gameObject.SetActive(false);
        }
        #endregion

        #region Animation Engines
        /// <summary>
        /// Rolls the spinning custom image from just past the right edge to just past the left edge
        /// over 4 seconds. The black panel behind it is faded to the opacity set by _FadeAmount
        /// before the roll and back to 0 after. The blocker, set by ActivateAnimation, is released
        /// at the end.
        /// </summary>
        private IEnumerator AnimationTumbleweed(bool _PlaySound, ENUM_FadeAmount _FadeAmount)
        {
            ProgressBoxTitle.SetText(ProgressBoxTitle.text);
            ProgressBoxDetail.SetText(ProgressBoxDetail.text);

            RectTransform _AllTextRT = AllTextCanvas.GetComponent<RectTransform>();

            TopBlack.rectTransform.anchorMin = Vector2.zero;
            TopBlack.rectTransform.anchorMax = Vector2.one;
            TopBlack.rectTransform.anchoredPosition = new Vector2(Screen.width + 10, 0);
            TopBlack.rectTransform.sizeDelta = Vector2.zero;
            TopBlack.rectTransform.pivot = new Vector2(0.5f, 0.5f);

            _AllTextRT.gameObject.SetActive(false);
            _AllTextRT.localScale = Vector3.one;

            BottomBlack.rectTransform.anchorMin = Vector2.zero;
            BottomBlack.rectTransform.anchorMax = Vector2.one;
            BottomBlack.rectTransform.anchoredPosition = Vector2.zero;
            BottomBlack.rectTransform.sizeDelta = Vector2.zero;
            BottomBlack.rectTransform.pivot = new Vector2(0.5f, 0.5f);

            SceneChangeCanvas.gameObject.SetActive(true);

            AllTextCanvas.alpha = 0;
            SceneChangeCanvas.alpha = 0;
            SceneChangeCanvas.gameObject.SetActive(true);
            CustomImage.gameObject.SetActive(false);
            CustomImage.rectTransform.anchorMin = new Vector3(0.5f, 0.5f);
            CustomImage.rectTransform.anchorMax = new Vector3(0.5f, 0.5f);
            // The image is a square half the screen height on a side, centred on its anchor. On a
            // 1920 by 1080 screen it is 540 by 540.
            CustomImage.rectTransform.sizeDelta = new Vector3(Screen.height / 2f, Screen.height / 2f);
            // Because the anchor is the screen centre, half the screen width plus half the image
            // width plus 10 places it fully off the right edge. On 1920 by 1080 that is 960 + 270
            // + 10 = 1240.
            CustomImage.rectTransform.anchoredPosition = new Vector3((Screen.width / 2f) + (CustomImage.rectTransform.sizeDelta.x / 2) + 10, 0);
            CustomImage.rectTransform.pivot = new Vector2(0.5f, 0.5f);

            RotateTheCustomImage = true;
            CustomImage.gameObject.SetActive(true);

            int _TweenID;

            // With None the background fade is skipped in both directions. The canvas is then
            // shown at once with the black panel hidden, so only the image appears.
            BottomBlack.enabled = !(_FadeAmount == ENUM_FadeAmount.None);
            if (_FadeAmount == ENUM_FadeAmount.None) SceneChangeCanvas.alpha = 1;
            if (!(_FadeAmount == ENUM_FadeAmount.None))
            {
                _TweenID = LeanTween.alphaCanvas(SceneChangeCanvas, GetFadeAmount(_FadeAmount), 1)
                    .setEase(LeanTweenType.easeInCubic)
                    .id;
                while (LeanTween.isTweening(_TweenID))
                {
                    yield return null;
                }
            }

            // The end point mirrors the start, for example -1240 on 1920 by 1080, so the image
            // leaves fully off the left edge. Update turns it by about 1000 degrees during the
            // 4-second move.
            _TweenID = LeanTween.moveX(CustomImage.rectTransform, ((Screen.width / 2f) + (CustomImage.rectTransform.sizeDelta.x / 2) + 10) * -1, 4f)
                .setEase(LeanTweenType.easeInCubic)
                .id;
            while (LeanTween.isTweening(_TweenID))
            {
                yield return null;
            }

            if (!(_FadeAmount == ENUM_FadeAmount.None))
            {
                _TweenID = LeanTween.alphaCanvas(SceneChangeCanvas, 0, 1)
                    .setEase(LeanTweenType.easeInCubic)
                    .id;
                while (LeanTween.isTweening(_TweenID))
                {
                    yield return null;
                }
            }

            RotateTheCustomImage = false;
            // Re-enables the black panel that the None case turned off, since the scene-change
            // transitions reuse it and expect it visible.
            BottomBlack.enabled = true;
            CustomImage.gameObject.SetActive(false);
            SceneChangeCanvas.gameObject.SetActive(false);
            RaycastBlocker.gameObject.SetActive(false);
        }
        #endregion
    }
}
