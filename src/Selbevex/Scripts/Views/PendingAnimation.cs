/*
 * Bounces each listed RectTransform up by _bounceHeight and back down to a shared baseline, one
 * element at a time, in an endless loop. The loop is a coroutine started through
 * CoroutineController whenever the object is enabled. _ltDescr holds the tween in progress and is
 * also the signal the coroutine waits on; it is cleared only when a down tween finishes. Disabling
 * the object or calling HideView stops the loop and cancels the tween in flight.
 */
using Selbevex.Scripts.Controllers;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Selbevex.Scripts.Views
{
    public class PendingAnimation : MonoBehaviour
    {
        private Coroutine _bounceCoroutine;

        [SerializeField] private List<RectTransform> _bouncingElementList = new List<RectTransform>();
        [SerializeField] private float _upTime = 0.6f;
        [SerializeField] private float _downTime = 0.6f;
        [SerializeField] private float _bounceHeight = 20;
        [SerializeField] private LeanTweenType _bouncingLeanTweenType = LeanTweenType.easeInOutBack;
        [SerializeField] private LeanTweenType _fallingLeanTweenType = LeanTweenType.easeInOutBack;

        /// <summary>
        /// Baseline Y is read from the first element in Awake, and every element bounces around
        /// this one value.
        /// </summary>
        private float _anchoredPositionY;
        private LTDescr _ltDescr;

        private void Awake()
        {
            _anchoredPositionY = _bouncingElementList.FirstOrDefault().anchoredPosition.y;
        }

        private void OnEnable()
        {
            _bounceCoroutine = CoroutineController.Instance.StartChildCoroutine(StartBouncing());
        }

        private void OnDisable()
        {
            CoroutineController.Instance.StopChildCoroutine(_bounceCoroutine);

            // Cancelling by rect and uniqueId stops only the bounce tween that is currently
            // running.
            if (_ltDescr != null)
                LeanTween.cancel(_ltDescr._optional.ltRect, _ltDescr.uniqueId);
        }

        public void HideView()
        {
            // An object that is already inactive has had OnDisable stop its loop, so there is
            // nothing left to do.
            if (!gameObject.activeInHierarchy)
                return;

            CoroutineController.Instance.StopChildCoroutine(_bounceCoroutine);

            if (_ltDescr != null)
                LeanTween.cancel(_ltDescr._optional.ltRect, _ltDescr.uniqueId);

            foreach (var element in _bouncingElementList)
            {
                // Elements are left 20 units above the baseline, a fixed offset independent of
                // _bounceHeight.
                element.anchoredPosition = new Vector2(element.anchoredPosition.x, _anchoredPositionY + 20);
            }

            gameObject.SetActive(false);
        }

        private IEnumerator StartBouncing()
        {
            while (true)
            {
                foreach (var element in _bouncingElementList)
                {
                    // The up tween's completion starts the down tween and replaces _ltDescr, so
                    // the field stays non-null across both halves. With the defaults each element
                    // takes 0.6 + 0.6 s before the next one starts.
                    _ltDescr = LeanTween
                        .moveY(element, _anchoredPositionY + _bounceHeight, _upTime)
                        .setEase(_bouncingLeanTweenType)
                        .setOnComplete(() =>
                        {
                            _ltDescr = LeanTween.moveY(element, _anchoredPositionY, _downTime)
                                .setEase(_fallingLeanTweenType)
                                .setOnComplete(() =>
                                {
                                    _ltDescr = null;
                                });
                        });

                    // Waiting until _ltDescr is null keeps the bounces in sequence.
                    yield return new WaitWhile(() => _ltDescr != null);
                }
            }
        }
    }
}
