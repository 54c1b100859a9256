using UnityEngine;

namespace Selbevex.Scripts.Utilities
{
    // Conversions between world units and screen pixels for an orthographic camera.
    public static class CameraExtensions
    {
        public static Vector2 WorldUnitsToPixels(this Camera camera, Vector3 worldUnits)
        {
            return (Vector2)worldUnits * (camera.pixelHeight / (2f * camera.orthographicSize));
        }

        public static float PixelsToWorldUnits(this Camera camera, float pixels)
        {
            return pixels * 2f * camera.orthographicSize / camera.pixelHeight;
        }
    }
}
