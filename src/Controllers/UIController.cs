/*
 * Switches which full-screen UI panel is visible and announces each switch through two static
 * events. ChangeViewInstant swaps panels at once, using a ContentType-to-object map that is built
 * on first use. ChangeView picks the panel in a switch and hides the gameplay overlay for most
 * types. It then runs SwitchViewsAsync, which waits for the old panel's BaseView.Close and the new
 * panel's Open callbacks before raising ViewChanged. In ChangeView, ViewChangeStarted always comes
 * before ViewChanged, while ChangeViewInstant raises only ViewChanged. CurrentView changes at call
 * time, before any animation ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Selbevex.Scripts.Views;
using UnityEngine;
using UnityEngine.UI;
using Views;

namespace Controllers
{
    public class UIController : MonoBehaviour
    {
        /// <summary>
        /// Raised once the switch is finished. On the animated path that is after the new panel's
        /// Open callback has fired. Being static, listeners subscribe without holding a reference
        /// to this component.
        /// </summary>
        public static event Action<ContentType> ViewChanged;
        /// <summary>
        /// Raised only from ChangeView: before the old panel starts closing on the animated path,
        /// or right after the callbacks on the path with no panel.
        /// </summary>
        public static event Action<ContentType> ViewChangeStarted;

        public MainMenuPanelView MainMenuPanelView;
        public ChallengesPopupView ChallengesPopupView;
        public CustomizationPopupView CustomizationPopupView;
        public ChallengeResultPopupView ChallengesResultPopupView;
        public SkirmishResultPopupView SkirmishResultPopupView;
        public WatchAdPopupView WatchAdPopupView;
        public GameplayOverlay GameplayOverlay;
        public PurchaseResultPopup PurchaseResultPopup;
        public SubscriptionPopup SubscriptionPopup;

        [SerializeField] private GameObject FPSCounter;
        [SerializeField] private Canvas _canvas;
        [SerializeField] private CanvasScaler _canvasScaler;

        /// <summary>
        /// Filled on demand by PopulateViews, and only while it is empty. A content type with no
        /// entry here makes ChangeViewInstant throw when it indexes the map.
        /// </summary>
        [SerializeField] public Dictionary<ContentType, GameObject> Views = new Dictionary<ContentType, GameObject>();

        /// <summary>
        /// The panel now on screen. It is null before the first switch and after ContentType.None.
        /// On the animated path it changes only when the new panel's Open completes, so during the
        /// transition it still refers to the old panel.
        /// </summary>
        private GameObject _currentViewGameObject;

        private Dictionary<GameObject, Vector2> _viewGrid;
        
        public GameObject CurrentViewObject => _currentViewGameObject;

        public Canvas Canvas => _canvas;

        public bool FPSCounterEnabled
        {
            // Reads activeSelf, so this reports true even when a parent object is inactive.
            get => FPSCounter.activeSelf;
            set => FPSCounter.SetActive(value);
        }

        /// <summary>
        /// Set as soon as a change is requested. Code that reads it during an animated transition
        /// sees the target view, not the one still on screen.
        /// </summary>
        public ContentType CurrentView { get; private set; }
        
        private void Start()
        {
            PopulateGridObjects();
        }

        private void PopulateGridObjects()
        {
            _viewGrid = new Dictionary<GameObject, Vector2>();
            _viewGrid.Add(MainMenuPanelView.gameObject, Vector2.zero);
            _viewGrid.Add(ChallengesPopupView.gameObject, Vector2.left);
            _viewGrid.Add(CustomizationPopupView.gameObject, Vector2.right);
        }

        public void ToggleOverlay(ContentType contentType, bool toggle)
        {
            // Init runs on every call, including when the popup is being hidden.
            PurchaseResultPopup.Init(contentType);
            PurchaseResultPopup.gameObject.SetActive(toggle);
        }

        public void ChangeViewInstant(ContentType contentType)
        {
            // The Count check keeps PopulateViews from running twice, which would throw on the
            // duplicate keys passed to Add.
            if (Views.Count == 0)
                PopulateViews();
            CurrentView = contentType;
            // Instant swap with no Close/Open animation. ContentType.None has no entry in the map,
            // so passing it throws here.
            SwitchViews(Views[contentType]);
            ViewChanged?.Invoke(CurrentView);
        }

        private void PopulateViews()
        {
            Views.Add(ContentType.MainMenu, MainMenuPanelView.gameObject);
            Views.Add(ContentType.Challenges, ChallengesPopupView.gameObject);
            Views.Add(ContentType.Customization, CustomizationPopupView.gameObject);
            Views.Add(ContentType.ChallengeResult, ChallengesResultPopupView.gameObject);
            Views.Add(ContentType.SkirmishResult, SkirmishResultPopupView.gameObject);
            Views.Add(ContentType.WatchAd, WatchAdPopupView.gameObject);
        }

        /// <summary>
        /// intermissionCallback runs once the new panel has been made active or its opening has
        /// begun. finishCallback runs after everything is done. Both are optional.
        /// </summary>
        public void ChangeView(ContentType contentType, Action intermissionCallback = null, Action finishCallback = null)
        {
            GameObject newView = null;
            switch (contentType)
            {
                case ContentType.MainMenu:
                    newView = MainMenuPanelView.gameObject;
                    GameplayOverlay.gameObject.SetActive(false);
                    break;
                case ContentType.Challenges:
                    newView = ChallengesPopupView.gameObject;
                    GameplayOverlay.gameObject.SetActive(false);
                    break;
                case ContentType.ChallengeResult:
                    newView = ChallengesResultPopupView.gameObject;
                    GameplayOverlay.gameObject.SetActive(false);
                    break;
                case ContentType.Customization:
                    newView = CustomizationPopupView.gameObject;
                    GameplayOverlay.gameObject.SetActive(false);
                    break;
                case ContentType.SkirmishResult:
                    newView = SkirmishResultPopupView.gameObject;
                    GameplayOverlay.gameObject.SetActive(false);
                    break;
                // WatchAd leaves the gameplay overlay as it is, so this popup can appear over
                // gameplay without hiding it.
                case ContentType.WatchAd:
                    newView = WatchAdPopupView.gameObject;
                    break;
                // None hides the current panel immediately, with no close animation, and shows the
                // gameplay overlay. newView stays null, so the synchronous branch below handles
                // the rest.
                case ContentType.None:
                    if (_currentViewGameObject != null) _currentViewGameObject.gameObject.SetActive(false);
                    _currentViewGameObject = null;
                    GameplayOverlay.gameObject.SetActive(true);
                    break;
            }

            CurrentView = contentType;

            // Any type this switch does not handle also leaves newView null. It then takes the
            // synchronous branch, which changes no panel but still updates CurrentView and raises
            // both events.
            if (newView != null)
                StartCoroutine(SwitchViewsAsync(newView, intermissionCallback, finishCallback));
            else {
                // On this path the callbacks run before either event fires. On the animated path,
                // finishCallback runs after ViewChanged.
                intermissionCallback?.Invoke();
                finishCallback?.Invoke();
                ViewChangeStarted?.Invoke(CurrentView);
                ViewChanged?.Invoke(CurrentView);
            }
        }
        
        /// <summary>
        /// Two-phase coroutine. The shared moving flag is set to true before each BaseView
        /// animation and cleared by that animation's completion callback, and the loops poll it
        /// once per frame. Objects without a BaseView are toggled directly, with no waiting.
        /// </summary>
        private IEnumerator SwitchViewsAsync(GameObject view, Action intermissionCallback, Action finishCallback) {
            ViewChangeStarted?.Invoke(CurrentView);
            var moving = false;
            if (_currentViewGameObject != null) {
                var baseView = _currentViewGameObject.GetComponent<BaseView>();
                if (baseView != null) {
                    moving = true;
                    // The lambda captures the local moving, so the close animation's completion
                    // releases the wait loop below.
                    baseView.Close(()=> moving = false);
                }
                else {
                    // Without a BaseView there is nothing to wait for, so the object is just
                    // deactivated and moving stays false.
                    _currentViewGameObject.SetActive(false);
                }
            }
                
            while (moving) yield return null;
            
            // Opening starts only after the old panel has fully closed.
            var newBaseView = view.GetComponent<BaseView>();
            if (newBaseView != null) {
                moving = true;
                newBaseView.Open(() => {
                    moving = false;
                    // The current-panel reference moves only when opening completes, so it never
                    // points at a half-opened panel.
                    _currentViewGameObject = view;
                });
            }
            else {
                view.SetActive(true);
                _currentViewGameObject = view;
            }
            
            // Runs while the new panel is still animating in, before the second wait. If Open
            // calls back at once, moving is already false and the second wait ends immediately.
            intermissionCallback?.Invoke();

            while (moving) yield return null;
            
            // ViewChanged fires before finishCallback.
            ViewChanged?.Invoke(CurrentView);
            finishCallback?.Invoke();
        }

        /// <summary>
        /// Plain swap used by ChangeViewInstant: it deactivates the current panel, activates the
        /// new one and records it.
        /// </summary>
        private void SwitchViews(GameObject view) {
            if (_currentViewGameObject != null)
                _currentViewGameObject.gameObject.SetActive(false);
            view.SetActive(true);
            _currentViewGameObject = view;
        }

        private IEnumerator SlideViews(RectTransform view, Vector2 slideDirection, float duration, Action callback) {
            view.gameObject.SetActive(true);
            var canvasRect = _canvas.GetComponent<RectTransform>();

            view.anchoredPosition =
                new Vector2(-slideDirection.x * canvasRect.sizeDelta.x, -slideDirection.y * canvasRect.sizeDelta.y);

            var targetPos = new Vector2(slideDirection.x * canvasRect.sizeDelta.x,
                slideDirection.y * canvasRect.sizeDelta.y);

            var startPos = view.anchoredPosition;
            var timer = 0f;

            var currentViewRect = _currentViewGameObject.GetComponent<RectTransform>();

            while (timer < duration) {
                var t = timer / duration;
                t = Mathf.Sin(t * Mathf.PI * 0.5f);

                view.anchoredPosition = Vector2.Lerp(startPos, Vector2.zero, t);
                currentViewRect.anchoredPosition = Vector2.Lerp(Vector2.zero, targetPos, t);
                yield return null;
                timer += Time.deltaTime;
            }

            view.anchoredPosition = Vector2.zero;
            _currentViewGameObject.SetActive(false);
            currentViewRect.anchoredPosition = Vector2.zero;
            _currentViewGameObject = view.gameObject;

            callback?.Invoke();
        }
    }
}
