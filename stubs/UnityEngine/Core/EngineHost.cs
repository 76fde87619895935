// Stand-in for the engine: the small public way for a host or a test to run it
// (step the player loop, register scene content and resources, feed input).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        /// <summary>Seconds of game time each frame advances (before Time.timeScale).</summary>
        public static float FrameTime = 1.0f / 30.0f;

        /// <summary>The device's id (SystemInfo.deviceUniqueIdentifier); a host playing several devices sets it.</summary>
        public static string DeviceId = "0123456789abcdef0123456789abcdef";

        /// <summary>Exceptions thrown by the game's messages and coroutines, logged and carried on from as the engine does.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        /// <summary>Told the name of each scene that loads with no registered content (it loads empty).</summary>
        public static Action<string> SceneMissing;

        /// <summary>True once the loop has stepped (Application.isPlaying).</summary>
        public static bool IsRunning { get; private set; }

        /// <summary>Destroys every object and forgets time, scenes' loaded state, resources and input.</summary>
        public static void Reset()
        {
            PlayerLoop.Reset();
            SceneManager.Reset(false);
            Resources.Reset();
            Physics.Reset();
            Input.Reset();
            Time.Reset();
            StandInStatics.Reset();
            Exceptions.Clear();
            SceneMissing = null;
            IsRunning = false;
        }

        public static void Step()
        {
            IsRunning = true;
            PlayerLoop.Step(FrameTime);
        }

        public static void Step(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                Step();
            }
        }

        /// <summary>Steps frames until this many seconds of unscaled time have passed.</summary>
        public static void Run(float seconds)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime));
            Step(frames);
        }

        /// <summary>Steps frames until the condition holds or the seconds run out; returns whether it held.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            float end = Time.unscaledTime + maxSeconds;
            while (!condition())
            {
                if (Time.unscaledTime >= end)
                {
                    return false;
                }
                Step();
            }
            return true;
        }

        /// <summary>What SceneManager builds when the scene of this name loads.</summary>
        public static void RegisterScene(string name, Action build)
        {
            SceneManager.Register(name, build);
        }

        /// <summary>What a UnityEvent calls, as a host pressing a widget sees it: each listener's method name and fixed argument (null when none), persistent calls first.</summary>
        public static List<KeyValuePair<string, object>> Listeners(UnityEngine.Events.UnityEventBase unityEvent)
        {
            return unityEvent.Listeners();
        }

        public static void RegisterResource(string path, Object asset)
        {
            Resources.Register(path, asset);
        }

        /// <summary>A device plugin's Java class played by a stand-in; every other class stays refused as off a device.</summary>
        public static void RegisterJavaClass(string className, AndroidJavaMethod methods)
        {
            AndroidJavaObject.RegisterClass(className, methods);
        }

        /// <summary>A GameObject that lives outside the scenes, as a prefab asset: it gets no messages until instantiated.</summary>
        public static GameObject CreatePrefab(string name)
        {
            return new GameObject(name, true, null);
        }

        /// <summary>Builds objects as a scene load does: every Awake and OnEnable runs after the build returns.</summary>
        public static void Build(Action build)
        {
            PlayerLoop.BeginDeferred();
            try
            {
                build();
            }
            finally
            {
                PlayerLoop.EndDeferred();
            }
        }

        public static void Touch(int fingerId, TouchPhase phase, Vector2 position, int tapCount = 1)
        {
            Input.QueueTouch(new Touch { fingerId = fingerId, phase = phase, position = position, tapCount = tapCount, deltaTime = FrameTime });
        }

        public static void PressKey(KeyCode key)
        {
            Input.QueueKey(key);
        }

        public static void Tilt(Vector3 acceleration, Quaternion attitude)
        {
            Input.SetTilt(acceleration, attitude);
        }

        public static void ApplicationPause(bool paused)
        {
            PlayerLoop.BroadcastAll("OnApplicationPause", paused);
        }

        public static void ApplicationQuit()
        {
            PlayerLoop.BroadcastAll("OnApplicationQuit", null);
        }
    }
}
