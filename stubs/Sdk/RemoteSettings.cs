/*
 * Stand-in for Unity Analytics' RemoteSettings component (UnityEngine.Analytics.RemoteSettings),
 * which copies values set on the remote-settings server onto fields of the scene. No server is
 * reached here and no remote value arrives, so every field keeps the value the scene gave it.
 */
namespace UnityEngine.Analytics
{
    public class RemoteSettings : MonoBehaviour
    {
        /// <summary>
        /// Applies the remote values received; with none received it changes nothing.
        /// </summary>
        public void RemoteSettingsUpdated()
        {
        }
    }
}
