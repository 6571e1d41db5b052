// Plain stand-in for Unity's device APIs (Screen, SystemInfo, Input, Touch, SleepTimeout) and the Android Java
// bridge, written for this port. Values are plain and fixed; tests may set the Screen, Input and SystemInfo values.
// There is no Java VM, so AndroidJavaClass/AndroidJavaObject constructors throw and the game's fall-backs run;
// the one exception is the system log class android.util.Log, whose static calls are written to the console.
using System;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; }
        public static int height { get; set; }
        public static float dpi { get; set; }
        public static int sleepTimeout { get; set; }

        static Screen()
        {
            ResetState();
        }

        internal static void ResetState()
        {
            width = 1080;
            height = 1920;
            dpi = 420f;
            sleepTimeout = SleepTimeout.SystemSetting;
        }
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public enum DeviceType
    {
        Unknown = 0,
        Handheld = 1,
        Console = 2,
        Desktop = 3
    }

    public static class SystemInfo
    {
        public static string deviceModel { get; set; } = "Stand-in Phone";
        public static string deviceName { get; set; } = "stand-in";
        public static DeviceType deviceType { get; set; } = DeviceType.Handheld;
        public static string graphicsDeviceVendor { get; set; } = "None";
        public static string deviceUniqueIdentifier { get; set; } = "00000000000000000000000000000000";
        public static string operatingSystem { get; set; } = Environment.OSVersion.ToString();
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
    }

    public class Gyroscope
    {
        public Vector3 rotationRate { get; set; }
    }

    /// <summary>No device input: empty touches, zero acceleration and rotation rate unless a test sets them.</summary>
    public static class Input
    {
        private static Gyroscope _gyro = new Gyroscope();

        public static Touch[] touches { get; set; } = new Touch[0];

        public static Vector3 acceleration { get; set; }

        public static Gyroscope gyro
        {
            get { return _gyro; }
        }

        internal static void ResetState()
        {
            touches = new Touch[0];
            acceleration = Vector3.zero;
            _gyro = new Gyroscope();
        }
    }

    public static class AndroidJNIHelper
    {
        public static bool debug { get; set; }
    }

    /// <summary>Always throws: there is no Java VM here (android.util.Log aside, see AndroidJavaClass).</summary>
    public class AndroidJavaObject : IDisposable
    {
        internal bool IsSystemLog;

        public AndroidJavaObject(string className, params object[] args)
        {
            throw new UnityException("AndroidJavaObject: there is no Java VM (" + className + ")");
        }

        internal AndroidJavaObject()
        {
        }

        public void Call(string methodName, params object[] args)
        {
            throw new UnityException("AndroidJavaObject: there is no Java VM");
        }

        public T Call<T>(string methodName, params object[] args)
        {
            throw new UnityException("AndroidJavaObject: there is no Java VM");
        }

        public void CallStatic(string methodName, params object[] args)
        {
            throw new UnityException("AndroidJavaObject: there is no Java VM");
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            if (IsSystemLog)
            {
                Console.WriteLine("[android.util.Log." + methodName + "] " + string.Join(": ", Array.ConvertAll(args, a => Convert.ToString(a))));
                return default(T);
            }
            throw new UnityException("AndroidJavaObject: there is no Java VM");
        }

        public T GetStatic<T>(string fieldName)
        {
            throw new UnityException("AndroidJavaObject: there is no Java VM");
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Throws (there is no Java VM here), except for android.util.Log, whose static log calls
    /// (e, d, ...) write to the console.</summary>
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
            if (className != "android.util.Log")
            {
                throw new UnityException("AndroidJavaClass: there is no Java VM (" + className + ")");
            }
            IsSystemLog = true;
        }
    }
}
