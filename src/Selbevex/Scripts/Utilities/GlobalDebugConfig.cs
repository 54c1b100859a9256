/*
 * Compile-time debug switches; camera skew is off.
 */
namespace Selbevex.Scripts.Utilities
{
    public static class GlobalDebugConfig
    {
        public const bool UseCameraSkew = false;
    }
}
