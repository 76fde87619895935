/*
 * Debug button that runs the opt-in flow for the inspector-chosen type. Right away, without
 * waiting for the player's answer, it also schedules a test notification ten seconds ahead
 * carrying a sprite_drop page action.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;
using SonicDash;

/// <summary>
/// RequireComponent guarantees the Button that Awake subscribes Click to.
/// </summary>
[RequireComponent(typeof(UnityEngine.UI.Button))]
public class TriggerNotificationDebugHandler : MonoBehaviour
{
	public NotificationManager.NotificationType m_notificationType = NotificationManager.NotificationType.TicketsRefilled;
	
	void Awake ()
	{
		GetComponent<UnityEngine.UI.Button>().onClick.AddListener(Click);
	}

	public void Click()
	{
		NotificationScheduler.Instance.EnableNotificationScheduling(m_notificationType);
		
		Dictionary<string, string> actionDictionary = new Dictionary<string, string>
		{
			{"action", "GoToPage"},
			{"pageName", "sprite_drop"}
		};
		// UTC, as the scheduler passes it.
		DateTime refreshTime = DateTime.UtcNow.AddSeconds(10);
		NotificationManager.Instance.ScheduleNotification("Test Notification!", refreshTime,
		                                                 m_notificationType, string.Empty, actionDictionary);
	}
}
