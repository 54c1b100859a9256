/*
 * Builds a list of challenge buttons and animates it in and out. Awake creates one button per
 * GameMode value except Endless, parents each under _container and tells it its mode. The opening
 * slides header items down from 300 units above and Content in from one canvas width to the left,
 * with a sine ease-out over 0.3 s. The closing plays the same slides in reverse, then restores the
 * resting positions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Selbevex.Scripts.Controllers;
using Selbevex.Scripts.Utilities;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Selbevex.Scripts.Views
{
    public class ChallengesPopupView : BaseView
    { 
        [SerializeField] private RectTransform _container;
        [SerializeField] private GameObject _challengeButtonPrefab;
        
        private void Awake()
        {
            // Enum.GetValues returns the values ordered by their underlying numbers, which sets
            // the button order. Awake runs once, so the buttons are built only once per view
            // instance.
            GameMode[] gameModes = Enum.GetValues(typeof(GameMode)) as GameMode[];
            Initialize(gameModes);
        }

        private void Initialize(GameMode[] gameModes)
        {
            for (int i = 0; i < gameModes.Length; i++)
            {
                // Endless gets no button; every other mode gets one.
                if (gameModes[i] == GameMode.Endless)
                {
                    continue;
                }

                GameObject instance = Instantiate(_challengeButtonPrefab, _container);
                
                // The prefab must carry a ChallengeButton component, or GetComponent returns null
                // and the SetGameMode call throws.
                ChallengeButton button = instance.GetComponent<ChallengeButton>();
                button.SetGameMode(gameModes[i]);
            }
        }

        public void OnBackButtonClicked()
        {
            // global:: is needed because, inside Selbevex.Scripts.Views, a bare Views resolves to
            // Selbevex.Scripts.Views and not the top-level Views namespace that holds ContentType.
            Game.Instance.UIController.ChangeView(global::Views.ContentType.MainMenu);
        }
        
        protected override IEnumerator OpeningCoroutine()
        {
            float headerOffset = 300f;
            float footerOffset = 350f;
            // Canvas width is read each time, so Content starts exactly one canvas width to the
            // left. On a 1080-wide canvas, an item at x 0 starts at -1080.
            float contentOffset = Game.Instance.UIController.Canvas.GetComponent<RectTransform>().sizeDelta.x;
            float duration = .3f;
            float timer = 0;
            
            Dictionary<RectTransform, Vector3> initialPositions = new Dictionary<RectTransform, Vector3>();
            Dictionary<RectTransform, Vector3> targetPositions = new Dictionary<RectTransform, Vector3>();
            List<RectTransform> alphaSubjects = new List<RectTransform>();
            
            foreach (RectTransform item in HeaderItems)
            {
                Vector2 target = item.anchoredPosition;
                targetPositions.Add(item, target);

                Vector2 initialPosition = target;
                initialPosition.y += headerOffset;
                initialPositions.Add(item, initialPosition);
                item.anchoredPosition = initialPosition;
            }

            // Content slides horizontally here instead of scaling, and FooterItems are left where
            // they are.
            foreach (RectTransform item in Content)
            {
                Vector2 target = item.anchoredPosition;
                targetPositions.Add(item, target);

                Vector2 initialPosition = target;
                initialPosition.x -= contentOffset;
                initialPositions.Add(item, initialPosition);
                item.anchoredPosition = initialPosition;
            }
            
            while (timer < duration)
            {
                float t = timer/duration;
                // Sine ease-out: halfway through, t is about 0.71, so most of the travel happens
                // early.
                t = Mathf.Sin(t * Mathf.PI * 0.5f);
                
                foreach (RectTransform item in initialPositions.Keys)
                {
                    item.anchoredPosition = Vector3.Lerp(initialPositions[item], targetPositions[item], t);
                }
                
                yield return null;
                timer += Time.deltaTime;
            }
            // Snaps to exact targets, since the loop ends before t reaches 1.
            foreach (RectTransform item in initialPositions.Keys)
            {
                item.anchoredPosition = targetPositions[item];
            }
        }

        /// <summary>
        /// Snapshots resting positions and eases header items up and Content left, away from them,
        /// over 0.3 s. It then puts everything back at rest so the next opening reads correct
        /// targets.
        /// </summary>
        protected override IEnumerator ClosingCoroutine()
        {
            float headerOffset = 300f;
            float footerOffset = 350f;
            float contentOffset = Game.Instance.UIController.Canvas.GetComponent<RectTransform>().sizeDelta.x;
            float duration = .3f;
            float timer = 0;
            
            Dictionary<RectTransform, Vector3> initialPositions = new Dictionary<RectTransform, Vector3>();
            Dictionary<RectTransform, Vector3> targetPositions = new Dictionary<RectTransform, Vector3>();
            List<RectTransform> alphaSubjects = new List<RectTransform>();
            
            foreach (RectTransform item in HeaderItems)
            {
                Vector2 target = item.anchoredPosition;
                targetPositions.Add(item, target);

                Vector2 initialPosition = target;
                initialPosition.y += headerOffset;
                initialPositions.Add(item, initialPosition);
                item.anchoredPosition = initialPosition;
            }

            foreach (RectTransform item in Content)
            {
                Vector2 target = item.anchoredPosition;
                targetPositions.Add(item, target);

                Vector2 initialPosition = target;
                initialPosition.x -= contentOffset;
                initialPositions.Add(item, initialPosition);
                // Items are parked at the offset, but the first pass with t 0 restores the target
                // before the first yield, so there is no visible jump.
                item.anchoredPosition = initialPosition;
            }
            
            while (timer < duration)
            {
                float t = timer / duration;
                t = Mathf.Sin(t * Mathf.PI * 0.5f);
                
                foreach (RectTransform item in initialPositions.Keys)
                {
                    item.anchoredPosition = Vector3.Lerp(targetPositions[item], initialPositions[item], t);              
                }

                yield return null;
                timer += Time.deltaTime;
            }
            
            foreach (RectTransform item in initialPositions.Keys)
            {
                item.anchoredPosition = targetPositions[item];
            }
        }
    }
}
