/*
 * Captures a screenshot when a result screen appears, shows it as a preview and lets the player
 * enlarge and share it. On ChallengeResult (after the score count-up, if that is running) or
 * SkirmishResult it asks TakeAndShareScreenshot for a capture. The ScreenShotCaptured event then
 * starts ProcessScreenshot, which waits for the file, decodes it into a sprite and scales the
 * container in, retrying small decodes up to _maximumTries. When a non-result view starts opening,
 * the preview is hidden and its texture and file are released. ScaleUp and Shrink tween the
 * container between its resting layout and a near full-screen preview.
 */
using System.Collections;
using System.IO;
using Controllers;
using Selbevex.Scripts.Views;
using UnityEngine;
using UnityEngine.UI;
using UnityNativeShareKit;
using Views;

namespace Selbevex.Scripts.Controllers
{
    public class ScreenshotController : MonoBehaviour
    {
        /// <summary>
        /// Cached by the Screenshot property from a component on the same GameObject.
        /// </summary>
        private TakeAndShareScreenshot _screenshot;
        /// <summary>
        /// True from ScaleUp until Shrink. While it is true, ShareScreenshot does nothing, so the
        /// enlarge tweens cannot be started twice.
        /// </summary>
        private bool _isPreviewing;

        private TakeAndShareScreenshot Screenshot {
            get {
                if (_screenshot == null) _screenshot = GetComponent<TakeAndShareScreenshot>();

                return _screenshot;
            }
        }
        [SerializeField] private Image _ssImage;
        [SerializeField] private Image _shareImage;
        [SerializeField] private Image _borderImage;
        [SerializeField] private GameObject _screenshotContainer;
        [SerializeField] private GameObject _screenshotOverlay;
        /// <summary>
        /// Total captures allowed when decoding keeps failing. With 3, failures one and two each
        /// request a new capture, and the third failure stops.
        /// </summary>
        [SerializeField] private int _maximumTries;
        [SerializeField] private Button _shareButton;
        [SerializeField] private Button _closeButton;
        [SerializeField] private Button _previewButton;

        private RectTransform _rectTransform;
        /// <summary>
        /// The rotation, position and size in the rows below are recorded in Awake, and
        /// Shrink/ScaleToDefault tween the container back to them.
        /// </summary>
        private Quaternion _defaultRotation;
        private Vector2 _defaultPosition;
        private Coroutine _processScreenshotCoroutine;
        private int _currentTries;
        private Vector2 _defaultSize;

        /// <summary>
        /// Subscribes to static events. OnDestroy removes the same four handlers; otherwise the
        /// static events would keep calling into a destroyed component.
        /// </summary>
        private void Awake()
        {
            TakeAndShareScreenshot.ScreenShotCaptured += OnScreenShotCaptured;
            UIController.ViewChanged += OnViewChanged;
            UIController.ViewChangeStarted += OnViewChangeStarted;
            SubscriptionPopup.Closed += SubscriptionPopupOnClosed;
            _rectTransform = _screenshotContainer.GetComponent<RectTransform>();
            _defaultRotation = _rectTransform.rotation;
            _defaultPosition = _rectTransform.localPosition;
            _defaultSize = _rectTransform.sizeDelta;
        }

        /// <summary>
        /// Stops any capture still being decoded, so a screenshot of the previous screen cannot pop
        /// in after leaving it.
        /// </summary>
        private void OnViewChangeStarted(ContentType type) {
            Game.Instance.AdController.ToggleBanner(false);

            if (_processScreenshotCoroutine != null)
            {
                // Stopped on CoroutineController's instance because that is the MonoBehaviour that
                // started it in OnScreenShotCaptured.
                CoroutineController.Instance.StopCoroutine(_processScreenshotCoroutine);
                _processScreenshotCoroutine = null;
            }
            
            CoroutineController.DoAfterFixedUpdate(() => {
                // Result screens keep the preview state, because OnViewChanged will start a fresh
                // capture for them.
                if (type == ContentType.ChallengeResult || type == ContentType.SkirmishResult) return;
                _screenshotOverlay.SetActive(false);
                _screenshotContainer.transform.localScale = Vector3.zero;
                // The try counter and the stored file are reset only when a sprite had been
                // loaded.
                if(_ssImage.sprite != null)
                {
                    Destroy(_ssImage.sprite.texture);
                    _ssImage.sprite = null;
                    _currentTries = 0;
                    Screenshot.DeleteScreenshot();
                }
            });
        }

        private void OnViewChanged(ContentType type) {
            switch (type)
            {
                case ContentType.ChallengeResult:
                    // While the count-up animation runs, the capture waits for
                    // ScoreCountupFinished so it shows the final score.
                    if(Game.Instance.UIController.ChallengesResultPopupView.ScoreCountup)
                        ChallengeResultPopupView.ScoreCountupFinished += ChallengeResultPopupViewOnScoreCountupFinished;
                    else TakeScreenShot();
                    break;
                case ContentType.SkirmishResult:
                    TakeScreenShot();
                    break;
            }
        }

        private void ChallengeResultPopupViewOnScoreCountupFinished()
        {
            // Unsubscribes itself, so one count-up yields exactly one capture.
            ChallengeResultPopupView.ScoreCountupFinished -= ChallengeResultPopupViewOnScoreCountupFinished;
            TakeScreenShot();
        }

        private void OnDestroy()
        {
            TakeAndShareScreenshot.ScreenShotCaptured -= OnScreenShotCaptured;
            UIController.ViewChanged -= OnViewChanged;
            UIController.ViewChangeStarted -= OnViewChangeStarted;
            SubscriptionPopup.Closed -= SubscriptionPopupOnClosed;
        }

        public void TakeScreenShot() {
            // The banner is turned off before the capture is requested.
            Game.Instance.AdController.ToggleBanner(false);
            Screenshot.TakeScreenshot(string.Empty);
        }

        /// <summary>
        /// Unlike the view-change cleanup, this leaves the overlay active and keeps the try
        /// counter.
        /// </summary>
        public void ClearScreenShot() {
            _screenshotOverlay.SetActive(true);
            _screenshotContainer.transform.localScale = Vector3.zero;
            if (_ssImage.sprite != null) Destroy(_ssImage.sprite.texture);
            _ssImage.sprite = null;
            Screenshot.DeleteScreenshot();
        }

        private void OnScreenShotCaptured(string path) {
            // Kept so that OnViewChangeStarted can cancel it. It is cleared at the end of
            // ProcessScreenshot.
            _processScreenshotCoroutine = CoroutineController.Instance.StartCoroutine(ProcessScreenshot(path));
        }

        private IEnumerator ProcessScreenshot(string path) {
            // Polls every frame until the file exists. There is no timeout, so the coroutine runs
            // until the file appears or it is stopped.
            yield return new WaitUntil(() => File.Exists(path));

            var bytes = File.ReadAllBytes(path);
            // The screen-sized texture is only an initial allocation, since LoadImage resizes the
            // texture to the decoded image.
            var texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, true);
            texture.LoadImage(bytes);
            texture.Apply();
            // A height of 8 or less is treated as a failed decode and counted as a try.
            if (texture.height > 8)
            {
                // Frees the previous screenshot's texture before its sprite is replaced.
                if (_ssImage.sprite != null) Destroy(_ssImage.sprite.texture);
                _ssImage.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height),
                    new Vector2(0.5f, 0.5f));
                _ssImage.preserveAspect = true;
                var type = Game.Instance.UIController.CurrentView;
                // The overlay shows only if a result screen is still current when decoding
                // finishes.
                _screenshotOverlay.SetActive(type == ContentType.ChallengeResult || type == ContentType.SkirmishResult);


                // The container was scaled to zero when cleared, so this pops it up to full size
                // over 0.25 seconds.
                LeanTween.scale(_screenshotContainer, Vector3.one, 0.25f).setEaseInOutQuint();
            }
            else
            {
                Destroy(texture);
                _currentTries++;
                Debug.LogError("Failed to read screenshot image. Current tries: " + _currentTries);
                // Retries while under the limit. The counter is reset only by the view-change
                // cleanup.
                if(_currentTries < _maximumTries)
                    Screenshot.TakeScreenshot(string.Empty);
            }

            // Cleared on both branches, so OnViewChangeStarted never tries to stop a finished
            // coroutine.
            _processScreenshotCoroutine = null;
        }

        public void ShareScreenshot() {
            if (_isPreviewing) return;
            ScaleUp();
        }

        /// <summary>
        /// Straightens and centres the container, then stretches it. The preview button is locked
        /// until ScaleToDefault finishes.
        /// </summary>
        private void ScaleUp() {
            _shareImage.gameObject.SetActive(false);
            LeanTween.rotateZ(_screenshotContainer, 0f, 0.25f).setEaseInOutQuint();
            LeanTween.moveLocal(_screenshotContainer, new Vector3(0f, 0f, 0f), 0.25f).setEaseInOutQuint();
            ScaleToBorders();
            _previewButton.interactable = false;
            _isPreviewing = true;
        }

        /// <summary>
        /// Anchors tween to the full parent, with offsets inset 50 units on every side: offsetMin
        /// (50,50) and offsetMax (-50,-50). All four tweens last 0.25 seconds, so the buttons
        /// appear once, when the last one completes.
        /// </summary>
        private void ScaleToBorders() {
            LeanTween.value(_screenshotContainer, _rectTransform.anchorMax, Vector2.one, 0.25f)
                .setEaseInOutQuint().setOnUpdate(
                    (Vector2 value) => { _rectTransform.anchorMax = value; });
            LeanTween.value(_screenshotContainer, _rectTransform.anchorMin, Vector2.zero, 0.25f)
                .setEaseInOutQuint().setOnUpdate(
                    (Vector2 value) => { _rectTransform.anchorMin = value; });
            LeanTween.value(_screenshotContainer, _rectTransform.offsetMin, Vector2.one * 50, 0.25f)
                .setEaseInOutQuint().setOnUpdate(
                    (Vector2 value) => { _rectTransform.offsetMin = value; });
            LeanTween.value(_screenshotContainer, _rectTransform.offsetMax, Vector2.one * -50, 0.25f)
                .setEaseInOutQuint().setOnUpdate(
                    (Vector2 value) => { _rectTransform.offsetMax = value; }).setOnComplete(
                    ShowButtons);
        }

        /// <summary>
        /// Reverses ScaleUp. _isPreviewing is cleared at once, but the preview button stays locked
        /// until ScaleToDefault's move completes.
        /// </summary>
        private void Shrink() {
            LeanTween.rotate(_screenshotContainer, _defaultRotation.eulerAngles, 0.25f).setEaseInOutQuint();

            ScaleToDefault();
            HideButtons();
            _isPreviewing = false;
        }

        /// <summary>
        /// Anchors return to the centre (0.5,0.5), where sizeDelta is the full size again, and
        /// sizeDelta is tweened back to _defaultSize.
        /// </summary>
        private void ScaleToDefault() {
            LeanTween.value(_screenshotContainer, _rectTransform.anchorMax, Vector2.one * 0.5f, 0.25f)
                .setEaseInOutQuint().setOnUpdate(
                    (Vector2 value) => { _rectTransform.anchorMax = value; });
            LeanTween.value(_screenshotContainer, _rectTransform.anchorMin, Vector2.one * 0.5f, 0.25f)
                .setEaseInOutQuint().setOnUpdate(
                    (Vector2 value) => { _rectTransform.anchorMin = value; });

            LeanTween.value(_screenshotContainer, _rectTransform.sizeDelta, _defaultSize, 0.25f)
                .setEaseInOutQuint().setOnUpdate(
                    (Vector2 value) => { _rectTransform.sizeDelta = value; }).setOnComplete(()=>{});
            // The share icon and preview button return only when the move back finishes.
            LeanTween.moveLocal(_screenshotContainer, _defaultPosition, 0.25f)
                .setEaseInOutQuint().setOnComplete(() => {
                    _shareImage.gameObject.SetActive(true);
                    _previewButton.interactable = true;
                });
        }

        private void ShowButtons() {
            _shareButton.gameObject.SetActive(true);
            _closeButton.gameObject.SetActive(true);
        }

        private void HideButtons() {
            _shareButton.gameObject.SetActive(false);
            _closeButton.gameObject.SetActive(false);
        }

        // Button Callbacks
        public void OnCloseButtonClicked() {
            Shrink();
        }

        public void OnShareButtonClicked() {
            // Starts the share, then tweens the preview back to its resting layout.
            _screenshot.ShareScreenshot(string.Empty);
            Shrink();
        }

        /// <summary>
        /// After the subscription popup closes over a result screen, the overlay is hidden, the old
        /// file is deleted and a new capture is requested after the next fixed update.
        /// </summary>
        private void SubscriptionPopupOnClosed() {
            Debug.Log("Subscription popup closed. current view: " + Game.Instance.UIController.CurrentView);
            var type = Game.Instance.UIController.CurrentView;
            switch (type)
            {
                case ContentType.ChallengeResult:
                case ContentType.SkirmishResult:
                    _screenshotOverlay.SetActive(false);
                    Debug.Log("Screenshot overlay closed");
                    Screenshot.DeleteScreenshot();
                    CoroutineController.DoAfterFixedUpdate(() =>
                    {
                        Screenshot.TakeScreenshot(string.Empty); 
                        Debug.Log("Retook screenshot after sub close.");
                    });
                    break;
            }
        }
    }
}
