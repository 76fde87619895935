/*
 * Forwards analytics calls from C# to one native Android Java class through Unity's
 * AndroidJavaClass bridge. Each public method builds a new bridge object and calls one static Java
 * method, passing its arguments in order, so their order and types must match the Java side. Any
 * AndroidJavaException is swallowed, so a failing native call does nothing and the caller learns
 * nothing. Init holds no setup, and no state is kept between calls.
 */
using UnityEngine;
  using System.Collections;//AndroidJavaClass

namespace AlleLor {

	//Wrap the AndroidJavaClass here so there is a single interface betwen the UnityEngine and the underlying native interface
public class Analytics {
	public static void Init() {
	}

	public static void SetTouchMetricsScreenAndActivity(bool active, string currentScreen)
	{
		try {
			AndroidJavaClass jc = new AndroidJavaClass("com.dorbetor.sonicboomandroid.plugin.analytics.HLAnalyticsInterface");
			jc.CallStatic("SetTouchMetricsScreenAndActivity", active, currentScreen);
		}
		catch(AndroidJavaException) {
		}
	}

    public static void SendTelemetryEvent(TelemetryEvent telemetryEvent) {
        try {

            AndroidJavaClass jc = new AndroidJavaClass("com.dorbetor.sonicboomandroid.plugin.analytics.HLAnalyticsInterface");

            // Convert the C# TelemetryEvent object to the Java equivalent
            AndroidJavaObject javaEvent = new AndroidJavaObject("com.dorbetor.sonicboomandroid.plugin.analytics.AnalyticsEvent", telemetryEvent.EventType);
            // Each entry is copied by key and value into the Java event through AddParameter
            // before SendEvent runs, so the event carries every entry present at this point.
            foreach (var parameter in telemetryEvent.Parameters)
            {
                javaEvent.Call("AddParameter", parameter.Key, parameter.Value);
            }
            jc.CallStatic("SendEvent", javaEvent);
        }
        catch(AndroidJavaException) {
        }
    }

    /// <summary>
    /// Session values other than the flag are passed as strings, which the Java method must accept
    /// in this exact order.
    /// </summary>
    public static void InitialSLSessionInfo(bool isDistribution, string playerID, string facebookID, string gamecenterID, string vipTimeRemaining, string sessionIndex, string deepLinkId) {

        try
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.dorbetor.sonicboomandroid.plugin.analytics.HLAnalyticsInterface");
            jc.CallStatic("InitialSLSessionInfo", isDistribution, playerID, facebookID, gamecenterID, vipTimeRemaining, sessionIndex, deepLinkId);
        }
        catch(AndroidJavaException) {
        }
    }

    public static void FinalSLSessionInfo(string playerID, string facebookID, string gamecenterID, string sessionLength, string playTime, string graphicSettings, string inboxVisits, string age) {

        try
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.dorbetor.sonicboomandroid.plugin.analytics.HLAnalyticsInterface");
            jc.CallStatic("FinalSLSessionInfo", playerID, facebookID, gamecenterID, sessionLength, playTime, graphicSettings, inboxVisits, age);
        }
        catch(AndroidJavaException) {
        }
    }
}
}// namespace AlleLor
