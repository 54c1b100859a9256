/*
 * Turns raw touch input into pointer and drag events, tracking a single pointer. Update reads only
 * the first touch each frame unless input is blocked. A press records its position, and a drag
 * begins once the finger has moved a DPI-scaled distance from it. Drag then reports either
 * per-frame movement or the offset from the press, depending on UsePerFrameDelta. Presses that
 * land on UI still start tracking but do not raise PointerDown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Selbevex.Scripts.Controllers
{
    public class InputController : MonoBehaviour
    {
        public event Action<int> DragStarted;
        public event Action<int> DragFinished;

        public event Action<int> PointerDown;
        public event Action<int> PointerUp;

        public event Action<int, Vector2> Drag;

        public bool UsePerFrameDelta;

        /// <summary>
        /// Inch size of drag threshold in pixels (depends on resolution) to start drag or scroll view (dependent on resolution)
        /// Read more about:
        /// https://developer.android.com/guide/topics/ui/gestures#TaskStart
        /// </summary>
        public float DragThresholdMultiplier = 0.15f;

        /// <summary>
        /// With the default multiplier of 0.15 this is 0.06 inch.
        /// </summary>
        public float InchDragThreshold => DragThresholdMultiplier * 0.4f;

        /// <summary>
        /// Converted to pixels through the screen DPI: at 400 DPI, 0.06 inch is 24 pixels, and the
        /// checks compare squared distances against 576.
        /// </summary>
        private float PixelDragThreshold =>
            InchDragThreshold * Singleton<Utilities.ScreenUtility>.Instance.Dpi;

        /// <summary>
        /// Updated on press and on each tracked move; it keeps the last position after release.
        /// </summary>
        public Vector2 CursorPosition => _latestPosition;

        private bool _blocked;

        private bool _dragStarted;
        private bool _pointerDown;
        private Vector2 _pressPosition;
        private Vector2 _previousPosition;
        private Vector2 _latestPosition;

        private void Update()
        {
            if (_blocked == false)
            {
                HandleTouchInput();
            }
        }

        public void Dispose()
        {
            ClearHandlers();
        }

        public void Initialize()
        {
            Debug.Log("Pixel drag threshold is set to: " + PixelDragThreshold);
            Singleton<Utilities.ScreenUtility>.Instance.ScreenResolutionChanged += OnScreenResolutionChanged;
        }

        public void ClearHandlers()
        {
            Singleton<Utilities.ScreenUtility>.Instance.ScreenResolutionChanged -= OnScreenResolutionChanged;
        }

        private void OnScreenResolutionChanged()
        {
            Debug.Log("Pixel drag threshold is set to: " + PixelDragThreshold);
        }

        /// <summary>
        /// Blocks or unblocks Update and subscribes or unsubscribes the resolution-change handler
        /// along with it.
        /// </summary>
        public void ToggleInput(bool on)
        {
            _blocked = !on;

            if (on)
            {
                Initialize();
            }
            else
            {
                Dispose();
            }
        }

        /// <summary>
        /// Positions are reset even when the press is over UI, so tracking and drags still happen;
        /// only the PointerDown event is withheld.
        /// </summary>
        private void OnPointerDown(Vector2 position, int id)
        {
            _pressPosition = position;
            _previousPosition = position;
            _latestPosition = position;
            _pointerDown = true;

            if (IsPointerOverUIObject(id))
            {
                return;
            }

            PointerDown?.Invoke(id);
        }

        /// <summary>
        /// Always raises PointerUp, including for presses that began over UI and for releases
        /// synthesized by HandleTouchInput.
        /// </summary>
        private void OnPointerUp(Vector2 position, int id)
        {
            _pointerDown = false;
            _dragStarted = false;

            PointerUp?.Invoke(id);
        }
        private void OnDrag(Vector2 delta, int id)
        {
            Drag?.Invoke(id, delta);
        }

        private void HandleMouseInput()
        {
            var pos = (Vector2)Input.mousePosition;

            if (Input.GetMouseButtonDown(0))
            {
                OnPointerDown(pos, 0);
            }
            else if (Input.GetMouseButtonUp(0))
            {
                OnPointerUp(pos, 0);
            }
            else if (_pointerDown)
            {
                // In per-frame mode the base is the previous position, so the drag start check
                // needs the threshold crossed within a single frame.
                var basePos = UsePerFrameDelta ? _previousPosition : _pressPosition;
                if (!_dragStarted)
                {
                    _dragStarted = (basePos - pos).sqrMagnitude >= PixelDragThreshold * PixelDragThreshold;
                }

                var delta = pos - basePos;

                // In per-frame mode any movement is reported; otherwise the offset from the press
                // must itself reach the threshold.
                if (_dragStarted && (UsePerFrameDelta ? delta != Vector2.zero : delta.sqrMagnitude >= PixelDragThreshold * PixelDragThreshold))
                {
                    OnDrag(delta, 0);
                }

                _previousPosition = pos;
                _latestPosition = pos;
            }
        }

        private void HandleTouchInput()
        {
            // If touches vanish without an Ended or Canceled phase, a release is synthesized at
            // the zero position with id 0.
            if (Input.touchCount == 0 && _pointerDown)
            {
                OnPointerUp(Vector2.zero, 0);
            }
            else if (Input.touchCount > 0)
            {
                // Only the first touch is tracked; other fingers are ignored.
                var touch = Input.GetTouch(0);

                if (touch.phase == TouchPhase.Began)
                {
                    OnPointerDown(touch.position, touch.fingerId);
                }
                else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                {
                    OnPointerUp(touch.position, touch.fingerId);
                }
                else if (_pointerDown)
                {
                    if (!_dragStarted)
                    {
                        // Unlike the mouse path, the start is always measured from the press
                        // position, whatever UsePerFrameDelta is.
                        _dragStarted = (_pressPosition - touch.position).sqrMagnitude >=
                                       PixelDragThreshold * PixelDragThreshold;
                        if (_dragStarted)
                        {
                            Debug.Log("Threshold in inches: " +
                                      PixelDragThreshold / Singleton<Utilities.ScreenUtility>.Instance.Dpi);
                        }
                    }

                    // Per-frame mode uses the touch's own movement since the last frame; otherwise
                    // the delta is the total offset from the press, e.g. a press at (100,100) now
                    // at (130,100) gives (30,0).
                    var delta = UsePerFrameDelta
                        ? touch.deltaPosition
                        : touch.position - _pressPosition;

                    // With the cumulative delta, Drag fires only while the finger stays at least
                    // the threshold away from the press point.
                    if (_dragStarted && (UsePerFrameDelta ? delta != Vector2.zero : delta.sqrMagnitude >= PixelDragThreshold * PixelDragThreshold))
                    {
                        OnDrag(delta, touch.fingerId);
                    }

                    _previousPosition = touch.position;
                    _latestPosition = touch.position;
                }
            }
        }

        /// <summary>
        /// Raycasts through every raycaster in the current EventSystem at the given position; any
        /// hit counts as over UI.
        /// </summary>
        private bool IsPointerOverUIObject(Vector2 pos)
        {
            PointerEventData eventDataCurrentPosition =
                new PointerEventData(EventSystem.current) { position = pos };
            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventDataCurrentPosition, results);

            return results.Count > 0;
        }

        /// <summary>
        /// Used by OnPointerDown with the touch's finger id; when there is no EventSystem, nothing
        /// counts as UI.
        /// </summary>
        private bool IsPointerOverUIObject(int id = 0)
        {
            if (EventSystem.current == null)
            {
                return false;
            }

            return EventSystem.current.IsPointerOverGameObject(id);
        }
    }
}
