// Stand-in for the device's analytics plugin (the game's Android plugin package, its analytics interface and event classes, reached through the Java bridge): each event the game sends is kept and printed with its values; nothing is uploaded.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DevicePlugins
{
    public static class Analytics
    {
        public const string InterfaceClass = "com.dorbetor.sonicboomandroid.plugin.analytics.HLAnalyticsInterface";
        public const string EventClass = "com.dorbetor.sonicboomandroid.plugin.analytics.AnalyticsEvent";

        static readonly Dictionary<AndroidJavaObject, List<string>> s_events = new Dictionary<AndroidJavaObject, List<string>>();

        /// <summary>Each event sent since the start, as "Type: name=value, ...".</summary>
        public static readonly List<string> Sent = new List<string>();

        /// <summary>The plugin is on the device from now on.</summary>
        public static void Start()
        {
            Sent.Clear();
            s_events.Clear();
            EngineHost.RegisterJavaClass(EventClass, Event);
            EngineHost.RegisterJavaClass(InterfaceClass, Interface);
        }

        /// <summary>The first event of that type sent, else null.</summary>
        public static string Find(string type)
        {
            return Sent.Find(e => e.StartsWith(type + ": ", StringComparison.Ordinal));
        }

        static object Event(AndroidJavaObject target, string methodName, object[] args)
        {
            if (methodName == "<init>")
            {
                s_events[target] = new List<string> { (string)args[0] };
            }
            else if (methodName == "AddParameter")
            {
                s_events[target].Add(args[0] + "=" + args[1]);
            }
            return null;
        }

        static object Interface(AndroidJavaObject target, string methodName, object[] args)
        {
            switch (methodName)
            {
                case "SendEvent":
                    List<string> e = s_events[(AndroidJavaObject)args[0]];
                    s_events.Remove((AndroidJavaObject)args[0]);
                    Record(e[0] + ": " + string.Join(", ", e.GetRange(1, e.Count - 1)));
                    break;
                case "SendTrackingEvent":
                    Record(args[0] + ": " + args[1]);
                    break;
            }
            return null;
        }

        static void Record(string line)
        {
            Sent.Add(line);
            Console.WriteLine("[analytics] " + line);
        }
    }
}
