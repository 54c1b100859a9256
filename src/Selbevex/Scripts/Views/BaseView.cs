/*
 * Subclasses supply the animations by overriding OpeningCoroutine and ClosingCoroutine, which do
 * nothing here. Animate runs the chosen animation as a nested coroutine to its end, then sets the
 * active state and calls back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Selbevex.Scripts.Views
{
    // A full-screen view: opened (activated, then its opening animation) and closed (its closing animation, then deactivated).
    public class BaseView : MonoBehaviour
    {
        public RectTransform TitleItem;
        public List<RectTransform> HeaderItems = new List<RectTransform>();
        public List<RectTransform> FooterItems = new List<RectTransform>();
        public List<RectTransform> Content = new List<RectTransform>();

        public void Open(Action onOpened)
        {
            // The object is activated first because Unity cannot start a coroutine on an inactive
            // object.
            gameObject.SetActive(true);
            StartCoroutine(Animate(OpeningCoroutine(), true, onOpened));
        }

        public void Close(Action onClosed)
        {
            // Close needs the object to be active; on an inactive object the coroutine cannot
            // start, and onClosed never comes.
            StartCoroutine(Animate(ClosingCoroutine(), false, onClosed));
        }

        protected virtual IEnumerator OpeningCoroutine()
        {
            yield break;
        }

        protected virtual IEnumerator ClosingCoroutine()
        {
            yield break;
        }

        private IEnumerator Animate(IEnumerator animation, bool active, Action onFinished)
        {
            // Unity runs a yielded IEnumerator to its end before going on, so the state change
            // waits for the whole animation.
            yield return animation;
            gameObject.SetActive(active);
            // The callback runs after SetActive, so it sees the final active state.
            onFinished?.Invoke();
        }
    }
}
