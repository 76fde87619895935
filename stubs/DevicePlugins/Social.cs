// Stand-in for the device's social network plugin (the game's Android plugin package, its social interface class, reached through the Java bridge): signing in succeeds at once as one player, the achievements the game reports are printed, and the answers go back by name to the game's social object, as the plugin sends them.
using System;
using UnityEngine;

namespace DevicePlugins
{
    public static class Social
    {
        public const string InterfaceClass = "com.dorbetor.sonicboomandroid.plugin.social.HLSocialInterface";

        /// <summary>The player the network signs in.</summary>
        public const string UserId = "1001", UserName = "Player One";

        static string s_receiver;

        /// <summary>True once the game has started the network's SDK.</summary>
        public static bool Initialised { get; private set; }

        public static bool LoggedIn { get; private set; }

        /// <summary>The plugin is on the device from now on; it answers the object of that name.</summary>
        public static void Start(string receiver)
        {
            s_receiver = receiver;
            Initialised = false;
            LoggedIn = false;
            EngineHost.RegisterJavaClass(InterfaceClass, Interface);
        }

        static object Interface(AndroidJavaObject target, string methodName, object[] args)
        {
            switch (methodName)
            {
                case "SocialInitialise":
                    Initialised = true;
                    return null;
                case "SocialAuthenticate":
                    LoggedIn = true;
                    Console.WriteLine("[social] logged in as " + UserName + " (" + UserId + ")");
                    Answer("OnLoginSuccess", "fb\n" + UserId + "\n" + UserName);
                    return null;
                case "SocialLogout":
                    LoggedIn = false;
                    Console.WriteLine("[social] logged out");
                    return null;
                case "SocialIsLoggedIn":
                    return LoggedIn ? 1 : 0;
                case "SocialReportAchievement":
                    Console.WriteLine("[social] achievement " + args[0] + ": " + Convert.ToString(args[1], System.Globalization.CultureInfo.InvariantCulture) + "%");
                    return null;
                case "DisplayAchievements":
                    Console.WriteLine("[social] the network's achievements shown");
                    return null;
                case "SocialRequestFriendsList":
                    Answer("OnGetFriends", args[0] + "\n0");
                    return null;
                default:
                    return null;
            }
        }

        static void Answer(string methodName, string data)
        {
            GameObject receiver = GameObject.Find(s_receiver);
            if (receiver != null)
            {
                receiver.SendMessage(methodName, data);
            }
        }
    }
}
