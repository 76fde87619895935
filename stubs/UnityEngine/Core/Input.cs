// Stand-in for the engine: Input, fed by the host or a test (touches, keys, gyro).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Menu = 319
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public class Gyroscope
    {
        public bool enabled { get; set; }
        public Quaternion attitude { get; internal set; } = Quaternion.identity;
        public Vector3 rotationRate { get; internal set; }
        public Vector3 gravity { get; internal set; } = new Vector3(0.0f, -1.0f, 0.0f);
        public Vector3 userAcceleration { get; internal set; }
    }

    public static class Input
    {
        static readonly List<Touch> s_queuedTouches = new List<Touch>();
        static Touch[] s_touches = new Touch[0];
        static readonly HashSet<KeyCode> s_queuedKeys = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>();
        static Gyroscope s_gyro = new Gyroscope();

        internal static void Reset()
        {
            s_queuedTouches.Clear();
            s_touches = new Touch[0];
            s_queuedKeys.Clear();
            s_keysDown.Clear();
            s_gyro = new Gyroscope();
            acceleration = new Vector3(0.0f, -1.0f, 0.0f);
        }

        internal static void QueueTouch(Touch touch)
        {
            s_queuedTouches.Add(touch);
        }

        internal static void QueueKey(KeyCode key)
        {
            s_queuedKeys.Add(key);
        }

        internal static void SetTilt(Vector3 accel, Quaternion attitude)
        {
            acceleration = accel;
            s_gyro.attitude = attitude;
        }

        internal static void BeginFrame()
        {
            s_touches = s_queuedTouches.ToArray();
            s_queuedTouches.Clear();
            s_keysDown.Clear();
            s_keysDown.UnionWith(s_queuedKeys);
            s_queuedKeys.Clear();
        }

        internal static void EndFrame()
        {
        }

        public static Touch[] touches
        {
            get { return (Touch[])s_touches.Clone(); }
        }

        public static int touchCount
        {
            get { return s_touches.Length; }
        }

        public static Touch GetTouch(int index)
        {
            return s_touches[index];
        }

        public static bool touchSupported
        {
            get { return true; }
        }

        public static bool multiTouchEnabled { get; set; } = true;

        public static Vector3 acceleration { get; private set; } = new Vector3(0.0f, -1.0f, 0.0f);

        public static Gyroscope gyro
        {
            get { return s_gyro; }
        }

        public static Vector3 mousePosition
        {
            get { return s_touches.Length > 0 ? (Vector3)s_touches[0].position : Vector3.zero; }
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_keysDown.Contains(key);
        }

        /// <summary>
        /// Unlike Unity, where GetKey stays true for every frame the key is held, this stub reports
        /// only keys queued for the current frame, the same set GetKeyDown uses.
        /// </summary>
        public static bool GetKey(KeyCode key)
        {
            return s_keysDown.Contains(key);
        }

        /// <summary>
        /// Always false in this stub; Unity returns true in the frame a key is released.
        /// </summary>
        public static bool GetKeyUp(KeyCode key)
        {
            return false;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && s_touches.Length > 0 && s_touches[0].phase == TouchPhase.Began;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && s_touches.Length > 0 && s_touches[0].phase == TouchPhase.Ended;
        }

        public static bool GetMouseButton(int button)
        {
            return button == 0 && s_touches.Length > 0 && s_touches[0].phase != TouchPhase.Ended;
        }
    }
}
