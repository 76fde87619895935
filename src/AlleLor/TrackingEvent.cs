using UnityEngine;
using System.Collections;//AndroidJavaClass

namespace AlleLor {
//--------------------------------------------------------------------------------------------------
// Represents an event that an analytics server can process (e.g. MobClix in the US or Kochava in EU)
public class TrackingEvent {
	
	// To be called when the application starts up	
	public static void Initialise() {
	}
	
	// Send an event
	// The data should be specific to the analytics service being used (e.g. JSON-encoded)
	public static void Send(string eventName, string eventData) {
		// Any Java exception is swallowed, so a send that fails leaves no trace.
		SLAnalyticsTrackEvent(eventName, eventData);
	}

	private static void SLAnalyticsTrackEvent(string eventName, string data)
	{
		try {
			AndroidJavaClass jc = new AndroidJavaClass("com.dorbetor.sonicboomandroid.plugin.analytics.HLAnalyticsInterface");
			jc.CallStatic("SendTrackingEvent", eventName, data);
		}
		catch(AndroidJavaException) {
		}
	}
}

}// namespace AlleLor
