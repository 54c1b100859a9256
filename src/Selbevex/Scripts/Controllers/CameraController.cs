/*
 * Eases the player camera's zoom and local offset toward target values each frame, with
 * ChangeCameraDistance setting the target size and SetTarget the target offset.
 */
using UnityEngine;

namespace Selbevex.Scripts.Controllers
{
    public class CameraController : MonoBehaviour
    {
        public Camera PlayerCamera;
        public Camera UiCamera;

        [SerializeField] private float _zoomSpeed = 3f;
        [SerializeField] private float _targetOffsetDistance = 2f;

        private float _targetSize;
        private Vector2 _targetOffset;

        private void Start()
        {
            _targetSize = PlayerCamera.orthographicSize;
        }

        public void ChangeCameraDistance(float factor)
        {
            // Factors compound from the size read in Start: 2 and then 0.5 return to the start
            // size.
            _targetSize *= factor;
        }

        public void SetTarget(Vector2 heading)
        {
            // The offset is heading times _targetOffsetDistance: heading (1, 0) with distance 2
            // aims at (2, 0).
            _targetOffset = heading * _targetOffsetDistance;
        }

        private void LateUpdate()
        {
            // At 60 fps with speed 3, t is 0.05, so each frame closes 5% of the remaining gap.
            float t = Mathf.Clamp01(Time.deltaTime * _zoomSpeed);
            PlayerCamera.orthographicSize = Mathf.Lerp(PlayerCamera.orthographicSize, _targetSize, t);

            Vector3 localPosition = PlayerCamera.transform.localPosition;
            Vector2 offset = Vector2.Lerp(localPosition, _targetOffset, t);
            // The z value is kept so the camera's depth never changes.
            PlayerCamera.transform.localPosition = new Vector3(offset.x, offset.y, localPosition.z);
        }
    }
}
