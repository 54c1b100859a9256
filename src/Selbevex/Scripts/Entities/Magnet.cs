/*
 * A pickup that lives for a fixed time. It returns to the pool when the player touches it or when
 * its lifetime ends, and a pickup raises the static MagnetCollected event. While it is active, a
 * warning sign is placed near the edge of the player camera's view whenever the helper returns an
 * offset for its position.
 */
namespace Selbevex.Scripts.Entities
{
	using System;
	using System.Collections;

	using Helpers;

	using UnityEngine;
	using UnityEngine.UI;

	using Controllers;
	using Avatars;
	using Avatars.Components;

	public class Magnet : Entity
	{
        #region Constants

        public const float MagnetEffectDuration = 10f;

        #endregion

        #region Fields

        [SerializeField] protected Transform WarningSign;

        private int _duration = 15;

        /// <summary>
        /// Kept so that a pickup can cancel the lifetime countdown before the object is released.
        /// </summary>
        private Coroutine _expireCoroutine;

        #endregion

        #region Events

        public static event Action MagnetCollected;

		#endregion

		#region Mono

		private void OnEnable()
		{
            _expireCoroutine = CoroutineController.Instance.StartCoroutine(Expire());
        }

        private void OnTriggerEnter2D(Collider2D other)
		{

			if(other.gameObject.layer == (int)GameLayersEnum.Player)
			{
				if (_expireCoroutine != null)
				{
					CoroutineController.Instance.StopCoroutine(_expireCoroutine);
					_expireCoroutine = null;
				}
                PoolManager.Instance.releaseObject(this.gameObject);

                if (MagnetCollected != null)
				{
					MagnetCollected();
				}	
			}
		}

        protected override void UpdateEntity(float deltaTime)
        {
            base.UpdateEntity(deltaTime);

            var playerCamera = Game.Instance.GameSceneController.CameraController.PlayerCamera;

            Vector2? offset = ScreenBorderHelper.CalculateScreenBorderOffsetFromPosition(playerCamera, transform.position, true);

            // A null offset hides the sign.
            if (offset == null)
            {
                WarningSign.gameObject.SetActive(false);
            }
            else
            {
                // Pulls the sign 2 units back from the border toward the camera centre, so it sits
                // inside the view.
                var inset = (-offset.Value).normalized * 2f;
                var position = (Vector2)playerCamera.transform.position + offset.Value + inset;
                WarningSign.position = position;
                WarningSign.gameObject.SetActive(true);
            }
        }

        #endregion


        #region Static

        /// <summary>
        /// Raises MagnetCollected without any magnet object being picked up.
        /// </summary>
        public static void FireCollected()
        {
            if (MagnetCollected != null)
            {
                MagnetCollected();
            }
        }
        #endregion

        #region Private

        private IEnumerator Expire()
		{
            var timer = 0f;

            // Adds up frame deltas against _duration, which is 15 seconds by default, and checks
            // after each frame.
            while(timer < _duration)
            {
                yield return null;

                timer += Time.deltaTime;
            }

            PoolManager.ReleaseObject(this.gameObject);
        }

		#endregion
	}
}
