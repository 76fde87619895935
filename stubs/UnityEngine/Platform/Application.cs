// Stand-in for the engine: Application, Screen, SystemInfo, QualitySettings and the platform enums (fixed plain values; paths set by the host).
using System;
using System.Collections.Generic;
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
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum ScreenOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4
    }

    /// <summary>
    /// The running player. The folders are whatever the host (or a test) sets; until then they
    /// are folders under the system's temporary folder, made on first use.
    /// </summary>
    public static class Application
    {
        static string s_PersistentDataPath;
        static string s_StreamingAssetsPath;
        static string s_DataPath;
        static readonly List<string> s_OpenedURLs = new List<string>();

        static string DefaultFolder(string leaf)
        {
            string path = Path.Combine(Path.GetTempPath(), "UnityEngineStandIn", leaf);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>Where the game keeps its saves; set by the host or a test.</summary>
        public static string persistentDataPath
        {
            get { return s_PersistentDataPath ?? (s_PersistentDataPath = DefaultFolder("persistent")); }
            set { s_PersistentDataPath = value; }
        }

        /// <summary>The shipped read-only data; set by the host or a test.</summary>
        public static string streamingAssetsPath
        {
            get { return s_StreamingAssetsPath ?? (s_StreamingAssetsPath = DefaultFolder("StreamingAssets")); }
            set { s_StreamingAssetsPath = value; }
        }

        public static string dataPath
        {
            get { return s_DataPath ?? (s_DataPath = DefaultFolder("Assets")); }
            set { s_DataPath = value; }
        }

        public static string temporaryCachePath
        {
            get { return DefaultFolder("cache"); }
        }

        /// <summary>True while the player loop runs.</summary>
        public static bool isPlaying
        {
            get { return EngineHost.IsRunning; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isMobilePlatform
        {
            get { return false; }
        }

        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.LinuxPlayer; }
        }

        /// <summary>Reachable over a local network unless the host or a test says otherwise.</summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static int targetFrameRate { get; set; } = -1;

        public static bool runInBackground { get; set; }

        public static string version { get; set; } = "1.0";

        public static string unityVersion
        {
            get { return "5.6.0f1"; }
        }

        /// <summary>Set once the game has asked to quit.</summary>
        public static bool quitRequested { get; private set; }

        public static void Quit()
        {
            quitRequested = true;
            Console.WriteLine("Application.Quit");
        }

        /// <summary>Nothing is opened: the address is written to standard output and kept in openedURLs.</summary>
        public static void OpenURL(string url)
        {
            s_OpenedURLs.Add(url);
            Console.WriteLine("Application.OpenURL: " + url);
        }

        internal static void ResetStatics()
        {
            s_OpenedURLs.Clear();
            quitRequested = false;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            targetFrameRate = -1;
            runInBackground = false;
        }

        /// <summary>Every address OpenURL was given, oldest first.</summary>
        public static IList<string> openedURLs
        {
            get { return s_OpenedURLs.AsReadOnly(); }
        }
    }

    /// <summary>A fixed portrait phone screen; orientation and sleep timeout are kept as set.</summary>
    public static class Screen
    {
        public static int width
        {
            get { return 1080; }
        }

        public static int height
        {
            get { return 1920; }
        }

        public static float dpi
        {
            get { return 440.0f; }
        }

        public static bool fullScreen { get; set; } = true;

        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;

        internal static void ResetStatics()
        {
            fullScreen = true;
            orientation = ScreenOrientation.Portrait;
            sleepTimeout = SleepTimeout.SystemSetting;
        }

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    /// <summary>Fixed values for a mid-range phone.</summary>
    public static class SystemInfo
    {
        public static string deviceModel
        {
            get { return "Stand-in Device"; }
        }

        public static string deviceName
        {
            get { return "stand-in"; }
        }

        public static string deviceUniqueIdentifier
        {
            get { return EngineHost.DeviceId; }
        }

        public static string operatingSystem
        {
            get { return "Linux (engine stand-in)"; }
        }

        public static int systemMemorySize
        {
            get { return 4096; }
        }

        public static int processorCount
        {
            get { return 4; }
        }

        public static int graphicsMemorySize
        {
            get { return 1024; }
        }

        public static int graphicsShaderLevel
        {
            get { return 50; }
        }

        public static string graphicsDeviceName
        {
            get { return "Stand-in GPU"; }
        }

        public static string graphicsDeviceVersion
        {
            get { return "OpenGL ES 3.2"; }
        }

        public static bool supportsGyroscope
        {
            get { return true; }
        }

        public static bool supportsAccelerometer
        {
            get { return true; }
        }
    }

    /// <summary>The project's quality levels (the names the game looks for) and the one in use.</summary>
    public static class QualitySettings
    {
        static readonly string[] s_Names = { "MobileLo", "MobileMed", "MobileHi" };
        static int s_Level = 2;

        public static string[] names
        {
            get { return (string[])s_Names.Clone(); }
        }

        public static int GetQualityLevel()
        {
            return s_Level;
        }

        /// <summary>An index outside the names is refused with a warning, as the engine does.</summary>
        public static void SetQualityLevel(int index)
        {
            SetQualityLevel(index, true);
        }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            if (index < 0 || index >= s_Names.Length)
            {
                Debug.LogWarning("QualitySettings.SetQualityLevel: no quality level " + index + ".");
                return;
            }
            s_Level = index;
        }

        internal static void ResetStatics()
        {
            s_Level = 2;
            maximumLODLevel = 0;
            lodBias = 1.0f;
            vSyncCount = 0;
            antiAliasing = 0;
        }

        public static int maximumLODLevel { get; set; }

        public static float lodBias { get; set; } = 1.0f;

        public static int vSyncCount { get; set; }

        public static int antiAliasing { get; set; }
    }
}
