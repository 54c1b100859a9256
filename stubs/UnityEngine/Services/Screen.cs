// Stands in for UnityEngine.Screen: a 1080x1920 phone screen at 420 dpi.
// Host side: SetResolution(width, height, fullscreen) and the settable dpi.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; private set; } = 1080;

        public static int height { get; private set; } = 1920;

        public static float dpi { get; set; } = 420f;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }
}
