/*
 * Checks the screen size each frame and raises ScreenResolutionChanged once for each change. Awake
 * records the starting size, so nothing fires on the first frame.
 */
using System;
using Selbevex.Scripts.Controllers;
using UnityEngine;

namespace Selbevex.Scripts.Utilities
{
    // The screen's dpi and size; raises ScreenResolutionChanged when the size changes.
    public class ScreenUtility : Singleton<ScreenUtility>
    {
        /// <summary>
        /// Last size seen in pixels, compared against Screen on each Update.
        /// </summary>
        private int _width;
        private int _height;

        public event Action ScreenResolutionChanged;

        public float Dpi => Screen.dpi;

        /// <summary>
        /// Half the screen in pixels: 1080 by 1920 gives (540, 960).
        /// </summary>
        public Vector2 CurrentHalfResolution => new Vector2(Screen.width, Screen.height) * 0.5f;

        private void Awake()
        {
            _width = Screen.width;
            _height = Screen.height;
        }

        private void Update()
        {
            if (_width != Screen.width || _height != Screen.height)
            {
                _width = Screen.width;
                _height = Screen.height;
                ScreenResolutionChanged?.Invoke();
            }
        }
    }
}
