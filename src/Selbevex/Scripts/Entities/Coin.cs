using System;
using System.Collections;
using Selbevex.Scripts.Controllers;
using Selbevex.Scripts.Entities.Avatars;
using Selbevex.Scripts.Utilities;
using UnityEngine;
#if UNITY_EDITOR
using UnityEngine.SceneManagement;
#endif

namespace Selbevex.Scripts.Entities 
{
    public class Coin : MonoBehaviour
    {
        [SerializeField]
        private AnimationCurve _floatingCurve;

        [SerializeField] 
        private AnimationCurve _warningFlicker;
        
        private int _duration = 10;

        private SpriteRenderer spriteRenderer;

        private Coroutine _warningCoroutine;

        private Coroutine _expireCoroutine;
        
        public static event Action<int> CoinCollected;
        
        private void Start()
        {
        }

        private void OnEnable()
        {
            _expireCoroutine = CoroutineController.Instance.StartCoroutine(Expire());
            if (spriteRenderer == null)
            {
                spriteRenderer = GetComponent<SpriteRenderer>();
            }
            var clr = spriteRenderer.color;
            clr.a = 1.0f;
            spriteRenderer.color = clr;
        }

        private void OnTriggerEnter2D(Collider2D info)
        {
            if (info.gameObject.layer == (int)GameLayersEnum.Player)
            {
                CoinCollected?.Invoke(1);
                if (_expireCoroutine != null)
                {
                    CoroutineController.Instance.StopCoroutine(_expireCoroutine);
                    _expireCoroutine = null;
                }
                if (_warningCoroutine != null)
                {
                    CoroutineController.Instance.StopCoroutine(_warningCoroutine);
                    _warningCoroutine = null;
                }
                CoroutineController.Instance.StartCoroutine(
                    CollectionCoroutine(info.transform.position));
            }
        }

        private IEnumerator Expire()
        {
            var timer = 0.0f;
            var warningTime = 2.0f;
            while (timer < _duration)
            {
                yield return null;
                timer += Time.deltaTime;

                if (_duration - timer < warningTime && _warningCoroutine == null)
                {
                    _warningCoroutine = CoroutineController.Instance.StartCoroutine(WarningCoroutine());
                }
            }
            CoroutineController.Instance.StopCoroutine(_warningCoroutine);
            _warningCoroutine = null;
            PoolManager.ReleaseObject(gameObject);
        }

        private IEnumerator WarningCoroutine()
        {
            var curve = _warningFlicker;
            curve.postWrapMode = WrapMode.PingPong;
            var duration = 0.25f;
            var timeCounter = 0.0f;
            while (true)
            {
                var t = curve.Evaluate(timeCounter / duration);
                var clr = spriteRenderer.color;
                clr.a = t;
                spriteRenderer.color = clr;
                timeCounter += Time.deltaTime;
                yield return null;
            }
        }

        private IEnumerator CollectionCoroutine(Vector3? startPos = null)
        {
            var timer = 0.0f;
            var animDuration = 0.5f;
            var spriteRenderer = GetComponent<SpriteRenderer>();
            var col = spriteRenderer.color;

            var initialAlpha = spriteRenderer.color.a;
            var initialPosition = startPos ?? transform.position;
            var targetPosition = transform.position + Vector3.up * Game.Instance.GameSceneController.CameraController
                .PlayerCamera.PixelsToWorldUnits(100.0f);

            while (timer < animDuration)
            {
                var t = timer / animDuration;
                var pos = Vector3.Lerp(initialPosition, targetPosition,
                    _floatingCurve.Evaluate(t));
                col.a = Mathf.Lerp(initialAlpha, 0, t);
                spriteRenderer.color = col;
                transform.position = pos;
                yield return null;
                timer += Time.deltaTime;
            }

            col.a = 1.0f;
            PoolManager.ReleaseObject(gameObject);
            spriteRenderer.color = col;
        }
    }
}
