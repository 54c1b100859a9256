/*
 * Runs a coin-attraction field. Each frame the trigger is polled for colliders on layer 18. The
 * first overlap starts a repeating shrink-and-fade pulse on the sprite, and losing every overlap
 * asks that pulse to stop. Toggle plays an open animation that grows the sprite and sets the
 * radius to 3, or a close animation that shrinks the sprite and deactivates the object. All
 * animations run on CoroutineController rather than on this component, so they keep running while
 * this GameObject is inactive. The coroutine handles and _abortPulse coordinate the animations:
 * opening waits for a pulse to finish, and pulsing waits for an open or close to finish.
 */
using System;
using System.Collections;
using Selbevex.Scripts.Controllers;
using UnityEngine;

namespace Selbevex.Scripts.Entities.Avatars.Components 
{
    public class CoinMagnet : MonoBehaviour
    {
        [SerializeField]
        private CircleCollider2D _trigger;

        [SerializeField]
        private SpriteRenderer _pulse;

        [SerializeField]
        private AnimationCurve _alphaCurve;
        
        [SerializeField]
        private AnimationCurve _scaleCurve;
        
        [SerializeField]
        private AnimationCurve _scaleCurveInverse;
        
        [SerializeField]
        private AnimationCurve _pulseCurve;

        private float _radius;
        private Coroutine _pulseAnimation;

        private Coroutine _openCloseAnimation;

        private bool _abortPulse;
        
        private readonly Collider2D[] _colBuffer = new Collider2D[10];

        /// <summary>
        /// Bit 18 limits the query to one layer, and trigger colliders are included in the results.
        /// </summary>
        private readonly ContactFilter2D _filter = new ContactFilter2D {layerMask = 1 << 18, useLayerMask = true, useTriggers = true};

        public event Action<Transform> CaughtItem;
        
        private bool _hasCoins;
        
        public SpriteRenderer Pulse => _pulse;
        
        public float Radius => _radius;

        private void Update()
        {
            // _hasCoins holds last frame's result, so TogglePulse is called only when the state
            // changes between no overlaps and some overlaps, not on every frame.
            int colNum = _trigger.OverlapCollider(_filter, _colBuffer);
            if (!_hasCoins && colNum > 0)
            {
                TogglePulse(true);
            }
            
            if (_hasCoins && colNum == 0)
            {
                TogglePulse(false);
            }
            _hasCoins = colNum > 0;
        }

        public void Toggle(bool on)
        {
            // Skips the request when the active state already matches and no open or close is
            // playing; an animation that is still in progress is always restarted.
            if (gameObject.activeSelf == on && _openCloseAnimation == null)
            {
                return;
            }
            enabled = on;
            if (_pulseAnimation != null)
            {
                // The pulse loop checks this flag only between cycles, so a running pulse ends
                // after its current shrink.
                _abortPulse = true;
            }
            if (_openCloseAnimation != null)
            {
                CoroutineController.Instance.StopCoroutine(_openCloseAnimation);
                _openCloseAnimation = null;
            }
            if (on)
            {
                _openCloseAnimation = CoroutineController.Instance.StartCoroutine(OpenAnimation());
            }
            else
            {
                // Closing stops the pulse at once and clears its handle, so a later OpenAnimation
                // does not wait on it.
                if (_pulseAnimation != null)
                {
                    CoroutineController.Instance.StopCoroutine(_pulseAnimation);
                    _pulseAnimation = null;
                }
                _openCloseAnimation = CoroutineController.Instance.StartCoroutine(CloseAnimation(false));
            }
        }

        public void TogglePulse(bool on)
        {
            if (on)
            {
                _abortPulse = false;
                
                // Clearing the abort flag first lets a running pulse that was told to stop carry
                // on instead of ending.
                if (enabled && _pulseAnimation == null)
                {
                    _pulseAnimation =  CoroutineController.Instance.StartCoroutine(PulseAnimation());
                }
            }
            else
            {
                _abortPulse = true;
            }
        }

        public void SetRadius(float radius)
        {
            _trigger.radius = radius;
            _radius = radius;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.CompareTag("Coin"))
            {
                CaughtItem?.Invoke(other.transform);
            }
        }

        private IEnumerator OpenAnimation()
        {
            gameObject.SetActive(true);
            
            // Waits until the pulse loop has seen _abortPulse and cleared its handle, so the two
            // never drive the sprite at the same time.
            while (_pulseAnimation != null)
            {
                yield return null;
            }
            
            _pulse.enabled = true;
            var duration = 0.5f;
            var clr = _pulse.color;
            var currentScale = _pulse.transform.localScale.x;
            // Starting the timer from the current scale resumes a partial state: scale 0.4 gives
            // timer 0.2 and a starting t of 0.4, which leaves 0.3 s of growth.
            var timer = currentScale * duration;
            while (timer < duration)
            {
                var t = timer / duration;
                _pulse.transform.localScale = Vector3.one * _scaleCurve.Evaluate(t);
                clr.a = _alphaCurve.Evaluate(t);
                _pulse.color = clr;
                yield return null;
                timer += Time.deltaTime;
            }
            
            _pulse.transform.localScale = Vector3.one * _scaleCurve.Evaluate(1.0f);
            clr.a = _alphaCurve.Evaluate(1);
            _pulse.color = clr;
            SetRadius(3.0f);

            _openCloseAnimation = null;
        }

        private IEnumerator CloseAnimation(bool pulse)
        {
            var duration = 0.5f;
            var clr = _pulse.color;
            var currentScale = _pulse.transform.localScale.x;
            var currentAlpha = _pulse.color.a;
            var timer = 0.0f;
            // This phase runs for 0.2 s but divides by 0.5, so t only reaches about 0.4 and alpha
            // moves about 40% of the way from its start toward 1.
            while (timer < 0.2f)
            {
                var t = timer / duration;
                clr.a = Mathf.Lerp(currentAlpha, 1, t);
                _pulse.color = clr;
                yield return null;
                timer += Time.deltaTime;
            }
            
            // Scale 1 starts the shrink at t 0, while scale 0.3 starts it at timer 0.35 and t 0.7,
            // which leaves 0.15 s.
            timer = (1.0f - currentScale) * duration;
            while (timer < duration)
            {
                var t = timer / duration;
                _pulse.transform.localScale = Vector3.one * _scaleCurveInverse.Evaluate(t);
                clr.a = 1.0f -  t;
                _pulse.color = clr;
                yield return null;
                timer += Time.deltaTime;
            }
            
            _pulse.transform.localScale = Vector3.one * _scaleCurveInverse.Evaluate(1.0f);
            clr.a = _alphaCurve.Evaluate(0);
            _pulse.color = clr;
            // In pulse mode the object stays active and _openCloseAnimation is left untouched, so
            // PulseAnimation can keep looping.
            if (!pulse)
            {
                gameObject.SetActive(false);
                _pulse.enabled = false;
                _openCloseAnimation = null;
            }
        }

        private IEnumerator PulseAnimation()
        {
            while (_openCloseAnimation != null)
            {
                yield return null;
            }
            
            while (!_abortPulse)
            {
                gameObject.SetActive(true);
                _pulse.transform.localScale = Vector3.one;
                var clr = _pulse.color;
                clr.a = _alphaCurve.Evaluate(1.0f);
                _pulse.color = clr;
                _pulse.enabled = true;   
                // Yielding the enumerator runs the close inline as part of this coroutine, so
                // stopping _pulseAnimation also stops the close.
                yield return CloseAnimation(true);
            }

            // Clearing the handle releases OpenAnimation's wait and lets TogglePulse start a new
            // loop.
            _pulseAnimation = null;
        }
    }
}
