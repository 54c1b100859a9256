/*
 * A pickup with a time limit. OnEnable starts a countdown on the shared CoroutineController, and
 * each frame the sign is kept at the screen edge while the screen-border helper returns an offset.
 * A touch by the player layer stops that countdown before the shield goes back to the pool, so
 * only one of the two paths releases it.
 */
namespace Selbevex.Scripts.Entities
{
    using System;
    using System.Collections;

    using Helpers;

    using UnityEngine;

    using Controllers;

    // A pickup like Magnet: touched by the plane it raises ShieldCollected (the next rocket hit is absorbed);
    // not taken, it expires back to the pool.
    public class Shield : Entity
    {
        [SerializeField] protected Transform WarningSign;

        /// <summary>
        /// Lifetime in seconds of scaled game time, counted by Expire from Time.deltaTime.
        /// </summary>
        private int _duration = 15;

        private Coroutine _expireCoroutine;

        public static event Action ShieldCollected;

        private void OnEnable()
        {
            // OnEnable runs on each activation, so a pooled shield gets a full countdown each time
            // it is reused; the handle is kept so a touch can stop it.
            _expireCoroutine = CoroutineController.Instance.StartCoroutine(Expire());
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.gameObject.layer == (int)GameLayersEnum.Player)
            {
                // Stopping the countdown keeps Expire from releasing this object a second time
                // after the touch has released it.
                if (_expireCoroutine != null)
                {
                    CoroutineController.Instance.StopCoroutine(_expireCoroutine);
                    _expireCoroutine = null;
                }
                PoolManager.Instance.releaseObject(gameObject);

                ShieldCollected?.Invoke();
            }
        }

        protected override void UpdateEntity(float deltaTime)
        {
            base.UpdateEntity(deltaTime);

            var playerCamera = Game.Instance.GameSceneController.CameraController.PlayerCamera;
            Vector2? offset = ScreenBorderHelper.CalculateScreenBorderOffsetFromPosition(playerCamera, transform.position, true);

            // The sign is shown only while the helper gives an offset, and hidden as soon as it
            // gives null.
            WarningSign.gameObject.SetActive(offset != null);
            if (offset != null)
            {
                // The sign sits at the camera position plus the offset, drawn 2 units back toward
                // the camera centre: an offset of (10, 0) puts it at camera + (8, 0).
                WarningSign.position = (Vector2)playerCamera.transform.position + offset.Value + (-offset.Value).normalized * 2f;
            }
        }

        private IEnumerator Expire()
        {
            var timer = 0f;

            while (timer < _duration)
            {
                // Waiting before adding means the first frame's time counts only after one frame
                // has passed.
                yield return null;

                timer += Time.deltaTime;
            }

            PoolManager.ReleaseObject(gameObject);
        }
    }
}
