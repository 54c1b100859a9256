/*
 * Stand-in for the Vibrator device plugin (global namespace): there is no vibration motor here, so
 * each call is logged with its length and intensity.
 */
using UnityEngine;

public static class Vibrator
{
    public enum Intensity
    {
        Default,
        Light,
        Normal,
        Strong
    }

    public static void Vibrate(long milliseconds, Intensity intensity)
    {
        Debug.Log(string.Format("[Vibrator] {0} ms, {1}", milliseconds, intensity));
    }
}
