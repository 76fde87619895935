// Stand-in for the ad network: its SDK (rewarded videos) and the device's adverts plugin that the game reaches through the Java bridge. A video is always ready and completes when shown; an interstitial is reported closed once shown; no real ad.
using System;
using UnityEngine;

namespace AdNetwork
{
    public static class Sdk
    {
        /// <summary>The Java class of the device's adverts plugin, which this stand-in plays once started.</summary>
        public const string AdvertsPluginClass = "com.dorbetor.sonicboomandroid.plugin.adverts.HLAdvertsInterface";

        /// <summary>The object the adverts plugin reports back to by name.</summary>
        public const string ReportObject = "AlleLorController";

        static bool s_Started;

        /// <summary>Rewarded videos shown since the start.</summary>
        public static int VideosShown { get; private set; }

        /// <summary>Interstitials the adverts plugin was asked to display since the start.</summary>
        public static int InterstitialsShown { get; private set; }

        /// <summary>Starts the SDK; the adverts plugin is on the device from now on.</summary>
        public static void Start()
        {
            s_Started = true;
            VideosShown = 0;
            InterstitialsShown = 0;
            EngineHost.RegisterJavaClass(AdvertsPluginClass, AdvertsPlugin);
        }

        public static bool IsVideoReady
        {
            get { return s_Started; }
        }

        /// <summary>Plays a rewarded video to its end at once; onClosed hears whether it was watched through.</summary>
        public static void ShowVideo(Action<bool> onClosed)
        {
            if (!s_Started)
            {
                onClosed(false);
                return;
            }
            VideosShown++;
            Console.WriteLine("[ads] rewarded video watched");
            onClosed(true);
        }

        static object AdvertsPlugin(AndroidJavaObject target, string methodName, object[] args)
        {
            switch (methodName)
            {
                case "Display":
                    InterstitialsShown++;
                    Console.WriteLine("[ads] interstitial shown and closed");
                    GameObject report = GameObject.Find(ReportObject);
                    if (report != null)
                    {
                        report.SendMessage("Ads3rdPartyInactive", "Interstitial");
                    }
                    return null;
                case "IsMoreGamesReady":
                    return false;
                default:
                    return null;
            }
        }
    }
}
