// Stand-in for UnityEngine's Input, SystemInfo and the devices behind them. Nothing is read from a
// real device: the host sets touches, the mouse, the gyroscope, axes and keys.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        E = 101,
        Q = 113,
        LeftShift = 304,
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
    }

    public class Gyroscope
    {
        public bool enabled { get; set; }
        public Quaternion attitude { get; set; } = Quaternion.identity;
    }

    public class Compass
    {
        public bool enabled { get; set; }
    }

    public static class SystemInfo
    {
        /// <summary>False unless the host says the device has one.</summary>
        public static bool supportsGyroscope { get; set; }
    }

    public static class Input
    {
        /// <summary>Host part: the axes' values by name, and the keys held down.</summary>
        public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();

        public static Touch[] touches { get; set; } = new Touch[0];
        public static Vector3 mousePosition { get; set; }
        public static Gyroscope gyro { get; set; } = new Gyroscope();
        public static Compass compass { get; set; } = new Compass();

        public static int touchCount
        {
            get { return touches.Length; }
        }

        public static float GetAxis(string axisName)
        {
            float value;
            return axes.TryGetValue(axisName, out value) ? value : 0;
        }

        public static bool GetKey(KeyCode key)
        {
            return keys.Contains(key);
        }
    }
}
