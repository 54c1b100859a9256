// Stands in for UnityEngine.Input (touches and mouse) with Touch and TouchPhase.
// Host side: SetTouches(params Touch[]) (kept until changed), SetMouse(position, pressed) and OnFrameEnd(),
// which ends the frame as a device would: Ended/Canceled touches go away, Began/Moved ones become Stationary
// with no delta, and the mouse button down/up edges are cleared.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public int fingerId { get; set; }

        public Vector2 position { get; set; }

        public Vector2 deltaPosition { get; set; }

        public TouchPhase phase { get; set; }

        public int tapCount { get; set; }
    }

    public static class Input
    {
        private static readonly List<Touch> _touches = new List<Touch>();
        private static bool _mousePressed;
        private static bool _mouseDown;
        private static bool _mouseUp;

        public static int touchCount => _touches.Count;

        public static Vector3 mousePosition { get; private set; }

        public static Touch GetTouch(int index)
        {
            return _touches[index];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && _mouseDown;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && _mouseUp;
        }

        public static void SetTouches(params Touch[] touches)
        {
            _touches.Clear();
            _touches.AddRange(touches);
        }

        public static void SetMouse(Vector3 position, bool pressed)
        {
            mousePosition = position;
            if (pressed != _mousePressed)
            {
                _mouseDown = pressed;
                _mouseUp = !pressed;
            }
            _mousePressed = pressed;
        }

        public static void OnFrameEnd()
        {
            _mouseDown = false;
            _mouseUp = false;
            _touches.RemoveAll(touch => touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled);
            for (var i = 0; i < _touches.Count; i++)
            {
                var touch = _touches[i];
                touch.phase = TouchPhase.Stationary;
                touch.deltaPosition = Vector2.zero;
                _touches[i] = touch;
            }
        }
    }
}
