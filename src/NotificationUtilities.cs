/*
 * Bridges the game to a native Android notification plugin through one static AndroidJavaClass
 * handle. RegisterForNotifications must run first, because every public method here does nothing
 * while the handle is null, and that includes the case where creating it threw. Scheduling sends
 * any optional key/value parameters first, then the message with a millisecond Unix fire time.
 * HandleReceivedNotifications copies the native key/value pairs into a dictionary and passes its
 * "type" and "action" entries on to telemetry and DeepLinkingUtilities.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SonicDash;
using AlleLor;

public class NotificationUtilities
{
	static readonly DateTime m_unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	static AndroidJavaClass m_notificationHandler = null;

	public static void RegisterForNotifications()
	{
		try
		{
			m_notificationHandler = new AndroidJavaClass("com.dorbetor.sonicboomandroid.plugin.notifications.HLNotificationInterface");
		}
		catch(AndroidJavaException)
		{
			// A null handle turns every later call into a silent no-op rather than another
			// exception.
			m_notificationHandler = null;
		}
	}

	public static void ScheduleLocalNotification(string message, DateTime fireDate, string type, string id, Dictionary<string, string> actionAndParams)
	{
		if(m_notificationHandler != null)
		{
			if(actionAndParams != null)
			{
				foreach(KeyValuePair<string, string> entry in actionAndParams)
				{
					// Each pair goes over in its own call ahead of the ScheduleNotification call
					// for the same message. Dictionary enumeration order is not guaranteed, so the
					// pairs arrive in no set order.
					m_notificationHandler.CallStatic("ScheduleNotificationParams", entry.Key, entry.Value);
				}
			}

			// The fire date goes over as milliseconds since the epoch, e.g. ten seconds after the
			// epoch becomes 10000.
			m_notificationHandler.CallStatic("ScheduleNotification", message, DateTimeToUnixTimestamp(fireDate), type, id);
		}
	}

	public static void CancelAllNotifications()
	{
		if(m_notificationHandler != null)
		{
			m_notificationHandler.CallStatic("CancelAllNotifications");
		}
	}

	public static void CancelNotifications(string type)
	{
		if(m_notificationHandler != null)
		{
			m_notificationHandler.CallStatic("CancelNotificationByType", type);
		}
	}

	public static void CancelNotification(string type, string id)
	{
		if(m_notificationHandler != null)
		{
			m_notificationHandler.CallStatic("CancelNotification", type, id);
		}
	}

	public static void HandleReceivedNotifications(bool booting)
	{
		if(m_notificationHandler != null)
		{
			// Get keys and values from native layer
			int notificationSize = m_notificationHandler.CallStatic<int>("GetNotificationsSize");
			if(notificationSize > 0)
			{
				IDictionary notificationData = new Dictionary<string, string>();
				for(int i = 0; i < notificationSize; ++i)
				{
					string key = m_notificationHandler.CallStatic<string>("GetNotificationsKey", i);
					string value = m_notificationHandler.CallStatic<string>("GetNotificationsValue", i);
					// Dictionary.Add throws ArgumentException if the native side reports the same
					// key twice, which ends the handling before either entry below is read.
					notificationData.Add(key, value);
				}

				// Handle notification with deeplink
				if(notificationData.Contains("type"))
				{
					// The "type" value is given to telemetry as the deep-link id whether or not an
					// "action" entry is also present.
					string deepLinkId = notificationData["type"].ToString();
					SonicDash.Analytics.Telemetry.Instance.SetDeepLinkId(deepLinkId);
				}
				if (notificationData.Contains("action"))
				{
					string action = notificationData["action"].ToString();
					// Only an "action" entry leads to deep-link handling. The whole dictionary
					// goes along with the booting flag, including "type" and any extra parameters.
					DeepLinkingUtilities.HandleReceivedNotifications(booting, action, notificationData);
				}
			}
		}
	}

	/// <summary>
	/// Returns milliseconds since the Unix epoch. The subtraction ignores the time's kind, so
	/// callers pass UTC times.
	/// </summary>
	private static long DateTimeToUnixTimestamp(DateTime time)
	{
		return (long)(time - m_unixEpoch).TotalMilliseconds;
	}
}
