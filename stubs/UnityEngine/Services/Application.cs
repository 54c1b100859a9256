// Stands in for UnityEngine.Application (a mobile player: Android, online) and its enums.
// Host side: SetPersistentDataPath(string).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        private static string _persistentDataPath;

        /// <summary>
        /// Fixed at Android whatever the host runs on, where Unity reports the platform actually
        /// running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;

        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

        public static string persistentDataPath
        {
            get
            {
                var path = _persistentDataPath ?? Path.Combine(Directory.GetCurrentDirectory(), "unity-data");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void SetPersistentDataPath(string path)
        {
            _persistentDataPath = Path.GetFullPath(path);
        }

        public static void OpenURL(string url)
        {
            // Only prints the link, where Unity hands it to the system to open.
            Console.WriteLine("[OpenURL] " + url);
        }
    }
}
