/*
 * Controls local and push notifications. Whether each type is enabled lives in PlayerState, while
 * whether the device prompt was already requested is persisted through the property store load and
 * save events. New profiles enable the play-reminder and push types, and two specific profile
 * migrations map older settings onto the per-type flags. After the initial game load it registers
 * or prompts for notifications and handles received ones, and does so again on each resume.
 * Scheduling is skipped for disabled types, and each type reaches NotificationUtilities as its
 * enum name.
 */
using System;
using System.Collections.Generic;
using SonicDash;
using UnityEngine;

namespace SonicDash
{
    public class NotificationManager : MonoSingleton<NotificationManager>
    {
        public enum NotificationType
        {
            PlayReminder,
            TicketsRefilled,
            FreeSpriteDrop,
            EventIsEnding,
            CollectPrize,
    		PushNotifications
        }

    	/// <summary>
    	/// Persisted as PromptedForNotifications. Nothing here sets it back to false, so
    	/// TryPromptForNotifications registers only while it is still false.
    	/// </summary>
    	bool m_promptedForNotifications;

        void Start()
        {
            HLEventDispatch.RegisterInterest("OnPropertyStoreLoad", this);
            HLEventDispatch.RegisterInterest("OnPropertyStoreSave", this);
            HLEventDispatch.RegisterInterest("PlayerStateCreated", this);
            HLEventDispatch.RegisterInterest("PlayerStateMigrated", this);
    		HLEventDispatch.RegisterInterest("InitialGameLoadCompletePreGui", this);
        }

    	void Event_OnPropertyStoreLoad(HLPropertyList propertyList)
    	{
    		// Keeps the current value when the property is absent from the store.
    		if (propertyList.PropertyValid("PromptedForNotifications"))
    		{
    			m_promptedForNotifications = propertyList.AsBool("PromptedForNotifications");
    		}
    	}
    	
    	void Event_OnPropertyStoreSave(HLPropertyList propertyList)
    	{
    		propertyList.AddProperty<bool>("PromptedForNotifications", m_promptedForNotifications);
    	}

        void Event_PlayerStateCreated(PlayerStateWriter writer)
        {
    		// The assumption is all notifications are enabled for a new user instance
    		writer.PlayerState.SetNotificationEnabled(NotificationType.PlayReminder, true);
    		writer.PlayerState.SetNotificationEnabled(NotificationType.PushNotifications, true);
    		writer.PlayerState.SetDeviceNotificationPromptShown(false);
        }

        /// <summary>
        /// Only the exact 1-to-2 and 4-to-5 steps are handled. In the first step, settings for
        /// popups the user never saw are left untouched.
        /// </summary>
        void Event_PlayerStateMigrated(PlayerStateWriter writer, PlayerState migrationState, int newVersion)
        {
    		// Convert migrated old path notifications to the new notification system
    		if (migrationState.ProfileAPIVersion == 1 && newVersion == 2)
    		{
    			if (migrationState.SeenEventRewardPopup)
    			{
    				writer.PlayerState.SetNotificationEnabled(NotificationType.CollectPrize, migrationState.EventOverNotificationEnabled);
    			}
    			if (migrationState.SeenTicketsOverPopup)
    			{
    				writer.PlayerState.SetNotificationEnabled(NotificationType.TicketsRefilled, migrationState.TicketNotificationEnabled);
    			}
    			if (migrationState.SeenEventNearlyOverPopup)
    			{
    				writer.PlayerState.SetNotificationEnabled(NotificationType.EventIsEnding, migrationState.EventNearlyOverNotificationEnabled);
    			}
    			writer.PlayerState.SetNotificationEnabled(NotificationType.FreeSpriteDrop, migrationState.SpriteNotificationEnabled);
    			writer.PlayerState.SetNotificationEnabled(NotificationType.PlayReminder, true);
    			writer.PlayerState.SetDeviceNotificationPromptShown(true);
    		}

    		// Account for new push notification enable state
    		if (migrationState.ProfileAPIVersion == 4 && newVersion == 5)
    		{
    			writer.PlayerState.SetNotificationEnabled(NotificationType.PushNotifications, true);
    		}
        }

    	/// <summary>
    	/// A stored prompt flag leads to registering straight away. Otherwise the prompt is tried
    	/// only when the profile records the device prompt as shown: the 1-to-2 migration sets this
    	/// to true and new profiles set it to false. Received notifications are handled in every
    	/// case.
    	/// </summary>
    	void Event_InitialGameLoadCompletePreGui()
        {
            if (m_promptedForNotifications)
            {
                NotificationUtilities.RegisterForNotifications();
            }
    		else if (PlayerState.Instance.DeviceNotificationPromptShown)
            {
                TryPromptForNotifications();
            }

            NotificationUtilities.HandleReceivedNotifications(true);
        }

        /// <summary>
        /// Unity calls this on both pause and resume, but only a resume handles received
        /// notifications.
        /// </summary>
        public void OnApplicationPause(bool paused)
        {
            if (!paused)
            {
                NotificationUtilities.HandleReceivedNotifications(false);
            }
        }

        public void TryPromptForNotifications()
        {
            if (!m_promptedForNotifications)
            {
                NotificationUtilities.RegisterForNotifications();
    			m_promptedForNotifications = true;
            }
        }

        public bool HasPromptedForNotifications()
        {
            return m_promptedForNotifications;
        }

    	/// <summary>
    	/// Returns an empty string when push notifications are disabled in the profile.
    	/// </summary>
    	public static string GetDevicePushNotificationToken()
    	{
    		if (PlayerState.Instance.IsPushNotificationEnabled())
    		{
    			return AlleLor.Utils.GetPushNotificationToken();
    		}
    		return string.Empty;
    	}

    	public static bool IsDevicePushNotificationTokenAvailable()
    	{
    		if (PlayerState.Instance.IsPushNotificationEnabled())
    		{
    			return AlleLor.Utils.IsPushNotificationTokenAvailable();
    		}
    		// We return true because there is no point waiting for a token in the WebAPI
    		return true;
    	}

    	// Schedule a local notification. Exposes simple and complicated forms for general notification scheduling.
    	// NOTE: To cancel a notification it must have a unique id and an id must be provided when scheduling.
    	// For a example a collect prize notification needs a different id for each event notification
    	public void ScheduleNotification(string message, DateTime fireDate, NotificationType notificationType)
    	{
    		ScheduleNotification(message, fireDate, notificationType, string.Empty, null);
    	}

    	/// <summary>
    	/// Skipped entirely for disabled types. The type's enum name becomes the category, and the
    	/// cancel methods match on that same name, so renaming an enum member changes which
    	/// scheduled notifications they find.
    	/// </summary>
    	public void ScheduleNotification(string message, DateTime fireDate, NotificationType notificationType, string id, Dictionary<string, string> actionAndParams)
    	{
    		if (PlayerState.Instance.IsNotificationEnabled(notificationType))
    		{
    			NotificationUtilities.ScheduleLocalNotification(message, fireDate, notificationType.ToString(), id, actionAndParams);
    		}
    	}

        public void CancelAllNotifications()
        {
            NotificationUtilities.CancelAllNotifications();
        }

        public void CancelNotifications(NotificationType type)
        {
            // Cancel notifications with specific type (no unique id check)
            NotificationUtilities.CancelNotifications(type.ToString());
        }

        public void CancelNotification(NotificationType type, string id)
        {
            // Cancel notification with specific type and unique id
            NotificationUtilities.CancelNotification(type.ToString(), id);
        }
    }
}
