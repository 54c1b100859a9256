/*
 * Shows a purchase status popup in one of three states chosen by Init: please-wait with a pending
 * animation, failed, or successful. Each state has its own status sprite, texts and accent color.
 * In the two result states the texts slide out sideways, change while off to the side, and slide
 * back. The lower text's color is tweened to the state color, and each frame of that tween is
 * copied onto the border and status images. The color map is built on the first Init call, and the
 * accept button, shown only in the result states, just hides the popup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Views;

namespace Selbevex.Scripts.Views
{
    public class PurchaseResultPopup : MonoBehaviour
    {
        [SerializeField] private Sprite _successSprite;
        [SerializeField] private Sprite _deniedSprite;
        [SerializeField] private Text _resultText1;
        [SerializeField] private Text _resultText2;
        [SerializeField] private Image _backgroundBorderImage;
        [SerializeField] private Image _statusImage;
        [SerializeField] private Image _statusBorderImage;
        [SerializeField] private GameObject _pendingAnimGameObject;
        [SerializeField] private Button _acceptButton;

        /// <summary>
        /// Built once on the first Init call; SetColorInTween looks up state colors here, so Init
        /// must run before it.
        /// </summary>
        private Dictionary<ContentType, Color> _contentColors;

        /// <summary>
        /// Home positions captured at the start of each slide; the return tweens move back to their
        /// x.
        /// </summary>
        private Vector3 _text1AnchoredPosition;
        private Vector3 _text2AnchoredPosition;

        /// <summary>
        /// Non-null while a slide is running; SlideTexts ignores new calls until both are cleared.
        /// </summary>
        private LTDescr _upperTextTween;
        private LTDescr _lowerTextTween;

        private Color _successColor = Color.green;
        private Color _failureColor = new Color32(255, 52, 102, 255);
        private Color _pendingColor = Color.cyan;

        private bool _isInitialized;

        public void Init(ContentType contentType)
        {
            if(!_isInitialized)
            {
                _contentColors = new Dictionary<ContentType, Color>
                {
                    { ContentType.PleaseWait, _pendingColor },
                    { ContentType.PurchaseFailed, _failureColor},
                    { ContentType.PurchaseSuccessful, _successColor}
                };

                _isInitialized = true;
            }

            switch (contentType)
            {
                case ContentType.PleaseWait:
                    {
                        _statusImage.gameObject.SetActive(false);
                        _pendingAnimGameObject.SetActive(true);
                        _acceptButton.gameObject.SetActive(false);

                        // Please-wait sets its texts at once without sliding, and the 0-second
                        // color tween applies the cyan right away.
                        _resultText2.alignment = TextAnchor.MiddleCenter;
                        _resultText2.text = "WAIT";
                        _resultText1.text = "PLEASE";

                        SetColorInTween(contentType, 0);
                    }
                    break;
                case ContentType.PurchaseFailed:
                    {
                        _statusImage.sprite = _deniedSprite;

                        _pendingAnimGameObject.SetActive(false);
                        _statusImage.gameObject.SetActive(true);
                        _acceptButton.gameObject.SetActive(true);

                        _resultText2.alignment = TextAnchor.MiddleCenter;

                        // If a slide is still running, SlideTexts returns without changing the
                        // texts, but the color tween below still runs.
                        SlideTexts("PURCHASE", "FAILED");
                        SetColorInTween(contentType);
                    }
                    break;
                case ContentType.PurchaseSuccessful:
                    {
                        _statusImage.sprite = _successSprite;

                        _pendingAnimGameObject.SetActive(false);
                        _statusImage.gameObject.SetActive(true);
                        _acceptButton.gameObject.SetActive(true);

                        // Only the successful state aligns the lower text to the right.
                        _resultText2.alignment = TextAnchor.MiddleRight;

                        SlideTexts("PURCHASE", "SUCCESSFUL");
                        SetColorInTween(contentType);
                    }
                    break;
            }
        }

        /// <summary>
        /// Example: the upper text at x=0 moves to -450 over 0.5 s, takes its new text, then eases
        /// back to 0 over 0.5 s. The lower text mirrors this out to +450.
        /// </summary>
        private void SlideTexts(string text1, string text2)
        {
            if (_upperTextTween != null || _lowerTextTween != null)
                return;

            _text1AnchoredPosition = _resultText1.rectTransform.anchoredPosition;
            _text2AnchoredPosition = _resultText2.rectTransform.anchoredPosition;

            _upperTextTween = LeanTween.moveLocalX(_resultText1.gameObject, _resultText1.rectTransform.localPosition.x - 450, .5f).setEaseInOutCirc().setOnComplete(() =>
            {
                _resultText1.text = text1;
                _upperTextTween = LeanTween.moveLocalX(_resultText1.gameObject, _text1AnchoredPosition.x, .5f).setEaseInCirc().setOnComplete(() =>
                {
                    _upperTextTween = null;
                });
            });

            _lowerTextTween = LeanTween.moveLocalX(_resultText2.gameObject, _resultText2.rectTransform.localPosition.x + 450, .5f).setEaseInOutCirc().setOnComplete(() =>
            {
                _resultText2.text = text2;
                _lowerTextTween = LeanTween.moveLocalX(_resultText2.gameObject, _text2AnchoredPosition.x, .5f).setEaseInCirc().setOnComplete(() =>
                {
                    _lowerTextTween = null;
                });
            });
        }

        /// <summary>
        /// With the default 0.9 s, the onUpdate callback copies each interpolated color onto three
        /// images so they fade in step with the text.
        /// </summary>
        private void SetColorInTween(ContentType contentType, float time = .9f)
        {
            LeanTween.textColor(_resultText2.rectTransform, _contentColors[contentType], time).setOnUpdate(color =>
            {
                _backgroundBorderImage.color = color;
                _statusImage.color = color;
                _statusBorderImage.color = color;
            });
        }

        public void OnAcceptButtonClick()
        {
            // Hiding is all it does; text positions and colors stay as the last Init left them.
            gameObject.SetActive(false);
        }
    }
}
