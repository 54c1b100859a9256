/*
 * Runs coroutines on one shared object and keeps named timers. StartTimerCoroutine replaces any
 * running timer with the same key, and the timer removes its own key before calling onEnd, so
 * onEnd may start a new timer under that key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Selbevex.Scripts.Controllers
{
    public class CoroutineController : Singleton<CoroutineController>
    {
        /// <summary>
        /// Holds at most one running timer per key; entries leave on completion or abort.
        /// </summary>
        private readonly Dictionary<string, Coroutine> _timers = new Dictionary<string, Coroutine>();

        public Coroutine StartChildCoroutine(IEnumerator routine)
        {
            return StartCoroutine(routine);
        }

        public void StopChildCoroutine(Coroutine routine)
        {
            // The null check lets callers pass a handle that was never started.
            if (routine != null)
            {
                StopCoroutine(routine);
            }
        }

        public static void DoAfterGivenTime(float seconds, Action action)
        {
            Instance.StartCoroutine(WaitAndDo(new WaitForSeconds(seconds), action));
        }

        public static void DoAfterFixedUpdate(Action action)
        {
            Instance.StartCoroutine(WaitAndDo(new WaitForFixedUpdate(), action));
        }

        public void StartTimerCoroutine(string key, float seconds, Action onEnd)
        {
            // A second start with the same key cancels the first timer, whose onEnd then never
            // runs.
            AbortTimerCoroutine(key);
            _timers[key] = StartCoroutine(WaitAndDo(new WaitForSeconds(seconds), () =>
            {
                _timers.Remove(key);
                onEnd?.Invoke();
            }));
        }

        public void AbortTimerCoroutine(string key)
        {
            if (_timers.TryGetValue(key, out var timer))
            {
                StopCoroutine(timer);
                _timers.Remove(key);
            }
        }

        private static IEnumerator WaitAndDo(YieldInstruction wait, Action action)
        {
            yield return wait;
            action?.Invoke();
        }
    }
}
