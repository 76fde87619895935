// Stand-in for the device's notifications plugin (the game's Android plugin package, its notification interface class, reached through the Java bridge): it keeps what the game schedules and cancels, and hands the game the notification the player opened it from.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DevicePlugins
{
    public static class Notifications
    {
        public const string InterfaceClass = "com.dorbetor.sonicboomandroid.plugin.notifications.HLNotificationInterface";

        public class Notification
        {
            public string Message, Type, Id;
            /// <summary>When it fires, in milliseconds since the Unix epoch, as the game gives it.</summary>
            public long FireTime;
            public List<KeyValuePair<string, string>> Parameters;

            /// <summary>"Type:Message?key=value&amp;..."</summary>
            public override string ToString()
            {
                List<string> parameters = Parameters.ConvertAll(p => p.Key + "=" + p.Value);
                return Type + ":" + Message + (parameters.Count > 0 ? "?" + string.Join("&", parameters) : "");
            }
        }

        /// <summary>What is scheduled and not cancelled.</summary>
        public static readonly List<Notification> Scheduled = new List<Notification>();

        static readonly List<KeyValuePair<string, string>> s_parameters = new List<KeyValuePair<string, string>>();
        static List<KeyValuePair<string, string>> s_opened = new List<KeyValuePair<string, string>>();
        static List<KeyValuePair<string, string>> s_handed = new List<KeyValuePair<string, string>>();

        /// <summary>The plugin is on the device from now on.</summary>
        public static void Start()
        {
            Scheduled.Clear();
            s_parameters.Clear();
            s_opened = new List<KeyValuePair<string, string>>();
            s_handed = new List<KeyValuePair<string, string>>();
            EngineHost.RegisterJavaClass(InterfaceClass, Interface);
        }

        /// <summary>The player opens the game from a notification with these keys and values; the game's next look takes them.</summary>
        public static void Open(IEnumerable<KeyValuePair<string, string>> data)
        {
            s_opened = new List<KeyValuePair<string, string>>(data);
        }

        static object Interface(AndroidJavaObject target, string methodName, object[] args)
        {
            switch (methodName)
            {
                case "ScheduleNotificationParams":
                    s_parameters.Add(new KeyValuePair<string, string>((string)args[0], (string)args[1]));
                    return null;
                case "ScheduleNotification":
                    Notification notification = new Notification { Message = (string)args[0], FireTime = (long)args[1], Type = (string)args[2], Id = (string)args[3], Parameters = new List<KeyValuePair<string, string>>(s_parameters) };
                    s_parameters.Clear();
                    Scheduled.Add(notification);
                    Console.WriteLine("[notifications] scheduled for " + DateTimeOffset.FromUnixTimeMilliseconds(notification.FireTime).UtcDateTime.ToString("u") + ": " + notification);
                    return null;
                case "CancelAllNotifications":
                    Cancel(n => true);
                    return null;
                case "CancelNotificationByType":
                    Cancel(n => n.Type == (string)args[0]);
                    return null;
                case "CancelNotification":
                    Cancel(n => n.Type == (string)args[0] && n.Id == (string)args[1]);
                    return null;
                case "GetNotificationsSize":
                    s_handed = s_opened;
                    s_opened = new List<KeyValuePair<string, string>>();
                    return s_handed.Count;
                case "GetNotificationsKey":
                    return s_handed[(int)args[0]].Key;
                case "GetNotificationsValue":
                    return s_handed[(int)args[0]].Value;
                default:
                    return null;
            }
        }

        static void Cancel(Predicate<Notification> match)
        {
            foreach (Notification notification in Scheduled.FindAll(match))
            {
                Console.WriteLine("[notifications] cancelled " + notification);
            }
            Scheduled.RemoveAll(match);
        }
    }
}
