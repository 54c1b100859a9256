/*
 * Shows the "watch an ad to continue" popup with a five-second countdown. Each activation resets
 * the countdown and starts it on this object. The text shows whole seconds left, while the pie
 * image and glow shrink in about 38 steps. When the countdown ends it raises CountdownFinished.
 * The close button raises the same event, but only after the opening scale animation has finished.
 * ContinueClicked is raised whenever the continue button is pressed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System;
using Selbevex.Scripts.Controllers;

namespace Selbevex.Scripts.Views
{
    public class WatchAdPopupView : BaseView
    {
        public static event Action ContinueClicked;
        public static event Action CountdownFinished;

        #region Inspector Variables

        public Text ScoreText;

        [SerializeField] private Text _countdownText;
        [SerializeField] private GameObject _scoreContainer;
        [SerializeField] private GameObject _fixedGlowImageGameObject;
        [SerializeField] private GameObject _shiftingGlowImageGameObject;
        [SerializeField] private Image _countdownImage;
        [SerializeField] private Transform _glowImagePivotTransform;

        #endregion

        #region Non-Serialized Variables

        float _count;
        private bool _isOpeningAnimationFinished;

        #endregion

        #region MonoBehaviour Functions

        void Start()
        {
        }

        void Update()
        {
        }

        /// <summary>
        /// The score container is shown only in Endless mode. Each activation resets the flag and
        /// restarts the countdown from 5.
        /// </summary>
        private void OnEnable()
        {
            _scoreContainer.SetActive(Game.Instance.Mode == GameMode.Endless);

            _isOpeningAnimationFinished = false;

            _count = 5;
            _countdownText.text = _count.ToString();

            StartCoroutine(StartCounting(_count));
        }

        #endregion

        #region Button Actions

        public void OnContinueClick() 
        {
            ContinueClicked?.Invoke();
        }

        /// <summary>
        /// Taps before OpeningCoroutine finishes, or after ClosingCoroutine begins its reset, are
        /// ignored.
        /// </summary>
        public void OnCloseClick() 
        {
            if (_isOpeningAnimationFinished)
            {
                CountdownFinished?.Invoke();
            }
        }

        #endregion

        #region Private Functions

        private IEnumerator StartCounting(float duration)
        {
            float counter = duration;
            // The pie steps every duration / 38 seconds (5 / 38 ≈ 0.13 s), and each step removes
            // 0.0263 ≈ 1/38 of the fill, so it empties over the countdown.
            float pieCounter = duration / 38f;
            _countdownImage.fillAmount = 1f;

            _shiftingGlowImageGameObject.SetActive(true);
            _fixedGlowImageGameObject.SetActive(true);
            
            while (counter > 0)
            {
                counter -= Time.deltaTime;
                pieCounter -= Time.deltaTime;

                // The counter is rounded up, so 4.2 seconds left shows "5" and the display reads 0
                // only when time is up.
                _countdownText.text = Mathf.CeilToInt(counter).ToString();

                if (pieCounter <= 0)
                {
                    _countdownImage.fillAmount -= 0.0263f;
                    pieCounter = duration / 38f;
                    // The glow pivot turns to 360 × fill around z, for example fill 0.5 gives
                    // 180°, keeping the glow on the pie's edge.
                    _glowImagePivotTransform.rotation = Quaternion.Euler(_glowImagePivotTransform.rotation.eulerAngles.x, _glowImagePivotTransform.rotation.eulerAngles.y, 360 * _countdownImage.fillAmount);
                }

                yield return new WaitForEndOfFrame();
            }

            _countdownImage.fillAmount = 0f;
            _shiftingGlowImageGameObject.SetActive(false);
            _fixedGlowImageGameObject.SetActive(false);

            // Fired when the timer runs out, whether or not the close button was used.
            CountdownFinished?.Invoke();
        }

        protected override IEnumerator OpeningCoroutine()
        {
            float timer = 0;
            float duration = .5f;

            while (timer < duration)
            {
                float t = timer / duration;
                // t² · sin(tπ/2) starts slowly: at t = 0.5 the scale is 0.25 × 0.707 ≈ 0.18.
                t = t * t * Mathf.Sin(t * Mathf.PI * 0.5f);

                foreach (var rt in Content)
                {
                    rt.localScale = Vector2.one * Mathf.Lerp(0f, 1f, t);
                }

                yield return null;
                timer += Time.deltaTime;
            }

            foreach (var rt in Content)
            {
                rt.localScale = Vector2.one;
            }
            
            _isOpeningAnimationFinished = true;
        }

        protected override IEnumerator ClosingCoroutine()
        {
            float timer = 0;
            float duration = .5f;

            while (timer < duration)
            {
                float t = timer / duration;
                t = t * t * Mathf.Sin(t * Mathf.PI * 0.5f);

                foreach (var rt in Content)
                {
                    rt.localScale = Vector2.one * Mathf.Lerp(1f, 0f, t);
                }

                yield return null;
                timer += Time.deltaTime;
            }

            foreach (var rt in Content)
            {
                rt.localScale = Vector2.one;
            }
            // Resetting the flag disables OnCloseClick until the next opening animation completes.
            _isOpeningAnimationFinished = false;
        }

        #endregion
    }
}
