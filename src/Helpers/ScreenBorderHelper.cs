using UnityEngine;

namespace Helpers
{
    // Points on the border of an orthographic camera's view, as offsets from the camera's position.
    public static class ScreenBorderHelper
    {
        // The border point in the direction of the angle (degrees, counter-clockwise from up).
        public static Vector2 CalculateScreenBorderOffsetAtAngle(Camera camera, float angle)
        {
            Vector2 direction = Quaternion.AngleAxis(angle, Vector3.forward) * Vector2.up;
            return ToBorder(camera, direction);
        }

        // Null while the position is on screen; else the border point toward it (alongDirection), or the
        // position clamped to the border.
        public static Vector2? CalculateScreenBorderOffsetFromPosition(Camera camera, Vector3 position, bool alongDirection)
        {
            Vector2 offset = position - camera.transform.position;
            Vector2 halfSize = HalfSize(camera);

            if (Mathf.Abs(offset.x) <= halfSize.x && Mathf.Abs(offset.y) <= halfSize.y)
            {
                return null;
            }

            if (alongDirection)
            {
                return ToBorder(camera, offset);
            }

            return new Vector2(Mathf.Clamp(offset.x, -halfSize.x, halfSize.x), Mathf.Clamp(offset.y, -halfSize.y, halfSize.y));
        }

        private static Vector2 ToBorder(Camera camera, Vector2 direction)
        {
            Vector2 halfSize = HalfSize(camera);
            float scaleX = direction.x != 0f ? halfSize.x / Mathf.Abs(direction.x) : float.MaxValue;
            float scaleY = direction.y != 0f ? halfSize.y / Mathf.Abs(direction.y) : float.MaxValue;
            return direction * Mathf.Min(scaleX, scaleY);
        }

        private static Vector2 HalfSize(Camera camera)
        {
            return new Vector2(camera.orthographicSize * camera.aspect, camera.orthographicSize);
        }
    }
}
