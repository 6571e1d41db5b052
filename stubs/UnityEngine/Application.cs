// Plain stand-in for Unity's Debug, Application, PlayerPrefs and logging types, written for this port.
// Logs go to the console and to Application.logMessageReceived; PlayerPrefs live in a file under persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public class UnityException : Exception
    {
        public UnityException()
        {
        }

        public UnityException(string message) : base(message)
        {
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Fixed to false here; Unity gives true in the Editor and in development builds.
        /// </summary>
        public static bool isDebugBuild
        {
            get { return false; }
        }

        public static void Log(object message)
        {
            Write(LogType.Log, message, null);
        }

        /// <summary>
        /// The context object is ignored here, as in every context overload; Unity uses it to point
        /// at the object in the Editor console.
        /// </summary>
        public static void Log(object message, Object context)
        {
            Write(LogType.Log, message, null);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write(LogType.Log, string.Format(format, args), null);
        }

        public static void LogFormat(Object context, string format, params object[] args)
        {
            Write(LogType.Log, string.Format(format, args), null);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message, null);
        }

        public static void LogWarning(object message, Object context)
        {
            Write(LogType.Warning, message, null);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            Write(LogType.Warning, string.Format(format, args), null);
        }

        public static void LogWarningFormat(Object context, string format, params object[] args)
        {
            Write(LogType.Warning, string.Format(format, args), null);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message, null);
        }

        public static void LogError(object message, Object context)
        {
            Write(LogType.Error, message, null);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Write(LogType.Error, string.Format(format, args), null);
        }

        public static void LogErrorFormat(Object context, string format, params object[] args)
        {
            Write(LogType.Error, string.Format(format, args), null);
        }

        public static void LogException(Exception exception)
        {
            LogException(exception, null);
        }

        public static void LogException(Exception exception, Object context)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, GameFrames(exception.StackTrace));
        }

        /// <summary>The current stack trace from the caller of Debug on.</summary>
        private static string CallerFrames()
        {
            List<string> kept = new List<string>();
            foreach (string line in Environment.StackTrace.Split('\n'))
            {
                string l = line.TrimStart();
                if (!l.StartsWith("at System.Environment.", StringComparison.Ordinal) && !l.StartsWith("at UnityEngine.Debug.", StringComparison.Ordinal))
                {
                    kept.Add(line.TrimEnd('\r'));
                }
            }
            return string.Join("\n", kept);
        }

        /// <summary>The stack trace without the stand-in's reflection frames (those that call the message).</summary>
        private static string GameFrames(string stackTrace)
        {
            if (string.IsNullOrEmpty(stackTrace))
            {
                return string.Empty;
            }
            List<string> kept = new List<string>();
            foreach (string line in stackTrace.Split('\n'))
            {
                if (!line.TrimStart().StartsWith("at System.Reflection.", StringComparison.Ordinal))
                {
                    kept.Add(line.TrimEnd('\r'));
                }
            }
            return string.Join("\n", kept);
        }

        private static void Write(LogType type, object message, string stackTrace)
        {
            string text = message == null ? "Null" : message.ToString();
            string prefix = type == LogType.Log ? string.Empty : "[" + type + "] ";
            Console.WriteLine(type == LogType.Exception ? prefix + text + "\n" + stackTrace : prefix + text);
            Application.RaiseLog(text, stackTrace ?? CallerFrames(), type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>The last URL given to OpenURL (nothing is opened).</summary>
        public static string LastOpenedURL { get; private set; }

        /// <summary>True once Quit has been called.</summary>
        public static bool QuitRequested { get; private set; }

        /// <summary>
        /// Unity picks a platform folder from the company and product names; here it is the
        /// TCG_DATA_DIR setting or .tcg-data in the user's home folder, created on each read.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("TCG_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".tcg-data");
                }
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>
        /// A fixed value here; Unity returns the application identifier set in the Player Settings.
        /// </summary>
        public static string identifier
        {
            get { return "com.studio.cardbattle"; }
        }

        /// <summary>
        /// Only stored here; in Unity it sets the frame rate the player aims for, with -1 as the
        /// platform default.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url)
        {
            LastOpenedURL = url;
        }

        /// <summary>
        /// Unlike Unity, which closes the player, this only sets QuitRequested.
        /// </summary>
        public static void Quit()
        {
            QuitRequested = true;
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            // A listener that throws is reported on the console only, so logging never fails or recurses.
            LogCallback handlers = logMessageReceived;
            if (handlers == null)
            {
                return;
            }
            foreach (LogCallback handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(condition, stackTrace, type);
                }
                catch (Exception e)
                {
                    Console.WriteLine("[Exception in log listener] " + e);
                }
            }
        }

        internal static void ResetState()
        {
            logMessageReceived = null;
            LastOpenedURL = null;
            QuitRequested = false;
            targetFrameRate = -1;
        }
    }

    /// <summary>Kept in memory and written to "PlayerPrefs.txt" in persistentDataPath on every change and on Save;
    /// read again when the data path has changed (after EngineLoop.Reset).</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> _values;
        private static string _loadedFrom;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                string path = FilePath;
                if (_values == null || _loadedFrom != path)
                {
                    _values = Load(path);
                    _loadedFrom = path;
                }
                return _values;
            }
        }

        /// <summary>
        /// Unity keeps preferences in a platform store such as the registry or a plist and writes
        /// them on Save or on quit, not at each setter as here.
        /// </summary>
        public static void SetInt(string key, int value)
        {
            Values[key] = value;
            Save();
        }

        public static void SetFloat(string key, float value)
        {
            Values[key] = value;
            Save();
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value ?? string.Empty;
            Save();
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
        }

        public static float GetFloat(string key)
        {
            return GetFloat(key, 0f);
        }

        public static float GetFloat(string key, float defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue;
        }

        public static string GetString(string key)
        {
            return GetString(key, string.Empty);
        }

        public static string GetString(string key, string defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key))
            {
                Save();
            }
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        public static void Save()
        {
            if (_values == null)
            {
                return;
            }
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in _values)
            {
                string kind = pair.Value is int ? "i" : (pair.Value is float ? "f" : "s");
                string value = pair.Value is float ? ((float)pair.Value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
                sb.Append(kind).Append('\t').Append(Escape(pair.Key)).Append('\t').Append(Escape(value)).Append('\n');
            }
            File.WriteAllText(_loadedFrom ?? FilePath, sb.ToString());
        }

        internal static void Unload()
        {
            _values = null;
            _loadedFrom = null;
        }

        private static Dictionary<string, object> Load(string path)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            if (!File.Exists(path))
            {
                return values;
            }
            foreach (string line in File.ReadAllText(path).Split('\n'))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3)
                {
                    continue;
                }
                string key = Unescape(parts[1]);
                string value = Unescape(parts[2]);
                if (parts[0] == "i")
                {
                    values[key] = int.Parse(value, CultureInfo.InvariantCulture);
                }
                else if (parts[0] == "f")
                {
                    values[key] = float.Parse(value, CultureInfo.InvariantCulture);
                }
                else
                {
                    values[key] = value;
                }
            }
            return values;
        }

        private static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    sb.Append(n == 't' ? '\t' : (n == 'n' ? '\n' : (n == 'r' ? '\r' : n)));
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
