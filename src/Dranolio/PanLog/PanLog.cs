/*
 * A named logger for the company libraries. Each message carries its level; it reaches Unity's
 * console only when that level is at or above the level the logger was made with. The optional
 * method name is put before the message.
 */
namespace Dranolio.PanLog
{
    public enum DebugLevels
    {
        Debug,
        Info,
        Warning,
        Error
    }

    public class PanLog
    {
        private readonly string _name;
        private readonly DebugLevels _level;

        public PanLog(string name, DebugLevels level = DebugLevels.Debug)
        {
            _name = name;
            _level = level;
        }

        public void Debug(string message, string method = "")
        {
            Write(DebugLevels.Debug, message, method);
        }

        public void Info(string message, string method = "")
        {
            Write(DebugLevels.Info, message, method);
        }

        public void Warning(string message, string method = "")
        {
            Write(DebugLevels.Warning, message, method);
        }

        public void Error(string message, string method = "")
        {
            Write(DebugLevels.Error, message, method);
        }

        private void Write(DebugLevels level, string message, string method)
        {
            if (level < _level)
                return;

            var text = string.IsNullOrEmpty(method)
                ? string.Format("[{0}] {1}", _name, message)
                : string.Format("[{0}] {1}: {2}", _name, method, message);

            if (level == DebugLevels.Error)
                UnityEngine.Debug.LogError(text);
            else if (level == DebugLevels.Warning)
                UnityEngine.Debug.LogWarning(text);
            else
                UnityEngine.Debug.Log(text);
        }
    }
}
