/*
 * Main menu view: its buttons switch views through UIController, and the VIP button is hidden for
 * VIP players via PlayerData.VipStateChanged. On enable, if the player carrier is not active and
 * enabled, it starts a faux game and moves the avatar 20 units against its heading. Then it calls
 * ResetAvatarOffset and enables the carrier. The opening and closing coroutines slide header items
 * from 300 above, footer items from 350 below and the title from 400 above, fading the title, over
 * 0.5 s with a sine ease-out.
 */
using Selbevex.Scripts.Controllers;
using Selbevex.Scripts.DataContainers;
using Selbevex.Scripts.Managers;

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Selbevex.Scripts.Views
{
    public class MainMenuPanelView : BaseView
    {
        [SerializeField] private GameObject _noAdsButton;
        [SerializeField] private GameObject _restoreButton; // restore purchase button
        [SerializeField] private GameObject _vipButton;

        private void Start()
        {
        }

        private void OnDestroy()
        {
        }

        private void Update()
        {
        }

        private void OnEnable()
        {
            // Removed again in OnDisable.
            PlayerData.VipStateChanged += OnVipStateChange;

            var playerCarrier = Game.Instance.GameSceneController.PlayerCarrier;

            if (!playerCarrier.isActiveAndEnabled)
            {
                Game.Instance.GameSceneController.FauxStartGame(true);

                // Same offset of 20 units against the heading that the Challenges and
                // Customization buttons apply through SetAvatarOffset.
                playerCarrier.Avatar.transform.localPosition = -playerCarrier.Heading * 20;
                playerCarrier.ResetAvatarOffset(0.5f);
                playerCarrier.enabled = true;
            }
        }

        private void OnDisable()
        {
            PlayerData.VipStateChanged -= OnVipStateChange;
        }

        public void OnPlayButtonClicked()
        {
            // Switches to no content view and passes StartGame(Endless) as the change's callback.
            Game.Instance.UIController.ChangeView(global::Views.ContentType.None, null, () =>
            {
                Game.Instance.StartGame(GameMode.Endless);
            });
        }

        public void OnChallangesButtonClicked()
        {
            Game.Instance.UIController.ChangeView(global::Views.ContentType.Challenges);
            Game.Instance.GameSceneController.PlayerCarrier.SetAvatarOffset(-Game.Instance.GameSceneController.PlayerCarrier.Heading * 20, 1);
        }

        public void OnCustomizationButtonClicked()
        {
            Game.Instance.UIController.ChangeView(global::Views.ContentType.Customization);
            Game.Instance.GameSceneController.PlayerCarrier.SetAvatarOffset(-Game.Instance.GameSceneController.PlayerCarrier.Heading * 20, 1);
        }

        public void OnVIPButtonClicked()
        {
            Game.Instance.UIController.SubscriptionPopup.Open();
        }

        private void OnVipStateChange(bool isVip)
        {
            // The VIP button shows only while the player is not VIP.
            _vipButton.SetActive(!isVip);
        }

        /// <summary>
        /// The resting anchored positions read at the start are the targets, and items are moved to
        /// their offset start before animating. Example: at 0.25 s, t = sin(π/4) ≈ 0.707, so a
        /// header item 300 above sits about 88 above its rest.
        /// </summary>
        protected override IEnumerator OpeningCoroutine()
        {
            float headerOffset = 300;
            float footerOffset = 350;
            float duration = 0.5f;
            float timer = 0f;

            // Dictionary.Add throws on a repeated key, so TitleItem must not also be in
            // HeaderItems or FooterItems, and no item may appear in both lists.
            Dictionary<RectTransform, Vector3> initialPositions = new Dictionary<RectTransform, Vector3>();
            Dictionary<RectTransform, Vector3> targetPositions = new Dictionary<RectTransform, Vector3>();

            targetPositions.Add(TitleItem, TitleItem.anchoredPosition);
            initialPositions.Add(TitleItem, TitleItem.anchoredPosition + Vector2.up * (headerOffset + 100));

            foreach (var item in HeaderItems)
            {
                Vector2 targetPos = item.anchoredPosition;

                targetPositions.Add(item, targetPos);

                Vector2 initPos = targetPos;
                initPos.y += headerOffset;

                initialPositions.Add(item, initPos);

                item.anchoredPosition = initPos;
            }

            foreach (var item in FooterItems)
            {
                Vector2 targetPos = item.anchoredPosition;

                targetPositions.Add(item, targetPos);

                Vector2 initPos = targetPos;
                initPos.y -= footerOffset;

                initialPositions.Add(item, initPos);

                item.anchoredPosition = initPos;
            }

            // The title fades in from alpha 0 alongside the slide.
            var titleRenderer = TitleItem.GetComponent<UnityEngine.UI.Image>();
            Color titleColor = titleRenderer.color;
            titleColor.a = 0f;
            titleRenderer.color = titleColor;
            while(timer < duration)
            {
                float t = timer / duration;
                t = Mathf.Sin(t * Mathf.PI * 0.5f);

                foreach (var item in initialPositions.Keys)
                {
                    item.anchoredPosition = Vector3.Lerp(initialPositions[item], targetPositions[item], t);
                }

                titleColor.a = Mathf.Lerp(0, 1, t);
                titleRenderer.color = titleColor;

                yield return null;

                timer += Time.deltaTime;
            }

            // Snaps alpha and positions to their final values, since the loop exits before t
            // reaches 1.
            titleColor.a = 1f;
            titleRenderer.color = titleColor;

            foreach (var item in initialPositions.Keys)
            {
                item.anchoredPosition = targetPositions[item];
            }
        }

        /// <summary>
        /// Same offsets as opening, but each item lerps from its resting position out to its offset
        /// while the title fades to clear.
        /// </summary>
        protected override IEnumerator ClosingCoroutine()
        {
            float headerOffset = 300;
            float footerOffset = 350;
            float duration = 0.5f;
            float timer = 0f;

            Dictionary<RectTransform, Vector3> initialPositions = new Dictionary<RectTransform, Vector3>();
            Dictionary<RectTransform, Vector3> targetPositions = new Dictionary<RectTransform, Vector3>();

            targetPositions.Add(TitleItem, TitleItem.anchoredPosition);
            initialPositions.Add(TitleItem, TitleItem.anchoredPosition + Vector2.up * (headerOffset + 100));

            foreach (var item in HeaderItems)
            {
                Vector2 targetPos = item.anchoredPosition;

                targetPositions.Add(item, targetPos);

                Vector2 initPos = targetPos;
                initPos.y += headerOffset;

                initialPositions.Add(item, initPos);

                item.anchoredPosition = initPos;
            }

            foreach (var item in FooterItems)
            {
                Vector2 targetPos = item.anchoredPosition;

                targetPositions.Add(item, targetPos);

                Vector2 initPos = targetPos;
                initPos.y -= footerOffset;

                initialPositions.Add(item, initPos);

                item.anchoredPosition = initPos;
            }

            var titleRenderer = TitleItem.GetComponent<UnityEngine.UI.Image>();
            Color titleColor = titleRenderer.color;
            titleColor.a = 0f;
            titleRenderer.color = titleColor;
            while (timer < duration)
            {
                float t = timer / duration;
                t = Mathf.Sin(t * Mathf.PI * 0.5f);

                foreach (var item in initialPositions.Keys)
                {
                    item.anchoredPosition = Vector3.Lerp(targetPositions[item], initialPositions[item], t);
                }

                titleColor.a = Mathf.Lerp(1, 0, t);
                titleRenderer.color = titleColor;

                yield return null;

                timer += Time.deltaTime;
            }

            // Puts items back at their resting positions, so the next OpeningCoroutine reads the
            // layout as its targets.
            foreach (var item in initialPositions.Keys)
            {
                item.anchoredPosition = targetPositions[item];
            }
        }
    }
}
