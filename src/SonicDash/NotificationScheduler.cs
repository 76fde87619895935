/*
 * Keeps local notifications in step with the game's state and asks the player to opt in to each
 * kind. Start registers for four named events. On a sprite-drop or ticket refresh, the handler
 * cancels pending notifications of that type and then schedules one fresh notification only if the
 * player still has the type enabled, so each refresh replaces rather than adds. Play reminders are
 * rebuilt from inspector settings when the initial load completes. Opt-in runs in two steps:
 * EnableNotificationScheduling stores the type in m_whichNotificationToEnable and opens a dialog,
 * and the confirm or decline callback later reads that field, so a second request made before the
 * answer changes which type gets recorded.
 */
using Lorsalio.Localisation;
using SonicDash;
using SonicDash.Analytics;
using SonicDash.UI;
using SonicDash.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace SonicDash
{
	public class NotificationScheduler : MonoSingleton<NotificationScheduler>
	{
		/// <summary>
		/// One inspector-configured reminder: a pool of localized texts, one picked at random each
		/// time it is scheduled, and a delay in whole days.
		/// </summary>
		[System.Serializable]
		public class PlayReminderNotification
		{
			public LanguageStringIdentifier[] m_notificationTextPool;
			public int m_triggerAfterDays = 3;				// Defaults to 3 days
		}

		/// <summary>
		/// Each entry schedules at most one PlayReminder per completed initial load, and entries
		/// with an empty text pool are skipped.
		/// </summary>
		[SerializeField]
		private PlayReminderNotification[] m_playReminderNotifications;

		/// <summary>
		/// When set, accepting any opt-in dialog enables every type not yet requested, not only the
		/// one asked about.
		/// </summary>
		[SerializeField]
		private bool m_enableAllWhenOneAccepted;

		/// <summary>
		/// Type the open opt-in dialog is about, shared between EnableNotificationScheduling and
		/// the two dialog callbacks.
		/// </summary>
		private NotificationManager.NotificationType m_whichNotificationToEnable;

		private void Start()
		{
			HLEventDispatch.RegisterInterest("InitialGameLoadComplete", this);
			HLEventDispatch.RegisterInterest("OnInboxMessageClaimed", this);
			HLEventDispatch.RegisterInterest("OnSpriteDropRefresh", this);
			HLEventDispatch.RegisterInterest("OnTicketsRefreshed", this);
		}

		private void Event_InitialGameLoadComplete()
		{
			// Cancel previously scheduled Play Reminders in case the user didn't play the game for a long time
			NotificationManager.Instance.CancelNotifications(NotificationManager.NotificationType.PlayReminder);

			// Schedule new reminders based on settings
			for (int i = 0; i < m_playReminderNotifications.Length; i++)
			{
				// UTC, as the notification timestamp takes it: a trigger of 3 days fires 72 hours
				// from now.
				DateTime triggerNotificationDate = DateTime.UtcNow.Add(TimeSpan.FromDays(m_playReminderNotifications[i].m_triggerAfterDays));
				
				int notificationsNum = m_playReminderNotifications[i].m_notificationTextPool.Length;
				if (notificationsNum > 0)
				{
					// The int overload of Random.Range excludes its upper bound, so with 4 texts
					// the index is 0 to 3.
					int rndNotificationTextIndex = UnityEngine.Random.Range(0, notificationsNum);
					NotificationManager.Instance.ScheduleNotification(
							Lorsalio.Localisation.HLLanguage.Strings.GetString(m_playReminderNotifications[i].m_notificationTextPool[rndNotificationTextIndex]), 
							triggerNotificationDate,
							NotificationManager.NotificationType.PlayReminder);
				}
			}
		}

		private void Event_OnInboxMessageClaimed(bool wasFromEvent)
		{
			// Check if the player has been gifted with something
			if (wasFromEvent)
			{
				// When receiving a gift from a special event, ask the player to register for notification
				EnableNotificationScheduling(NotificationManager.NotificationType.CollectPrize);
			}
		}

		private void Event_OnSpriteDropRefresh()
		{
			// Re-trigger the Free Sprite Drop notification
			NotificationManager.Instance.CancelNotifications(NotificationManager.NotificationType.FreeSpriteDrop);
		
			// Cancelling comes before the enabled check, so a refresh after the player turns the
			// type off removes the pending notification and schedules nothing.
			if (PlayerState.Instance.IsNotificationEnabled(NotificationManager.NotificationType.FreeSpriteDrop))
			{
				// The notification fires when the next sprite drop is due, measured from now in
				// UTC. The "action" and "pageName" pairs travel with it as its parameters.
				DateTime refreshTime = System.DateTime.UtcNow.Add(SpriteDropManager.Instance.GetTimeUntilNextSpriteDrop());
				Dictionary<string, string> actionDictionary = new Dictionary<string, string>
				{
					{"action", "GoToPage"},
					{"pageName", "sprite_drop"}
				};
				NotificationManager.Instance.ScheduleNotification(Lorsalio.Localisation.HLLanguage.Strings.GetString(LanguageStringIdentifier.NOTIFICATION_NEW_SPRITE_AVAILABLE),
														 			refreshTime,
																   	NotificationManager.NotificationType.FreeSpriteDrop,
																   	string.Empty,
																  	actionDictionary);
			}
		}

		public void Event_OnTicketsRefreshed()
		{
			// Re-trigger the Tickets Refilled notification
			NotificationManager.Instance.CancelNotifications(NotificationManager.NotificationType.TicketsRefilled);
		
			// Nothing is scheduled when tickets are already at the maximum, since no refill is
			// pending.
			if (PlayerState.Instance.Tickets < TicketManager.Instance.MaxPlayerTickets && PlayerState.Instance.IsNotificationEnabled(NotificationManager.NotificationType.TicketsRefilled))
			{
				TimeSpan time = TicketManager.Instance.GetTimeUntilNextTicket();
				// The first missing ticket arrives after GetTimeUntilNextTicket, and each further
				// one takes TicketRefreshTime seconds. For example, with 2 of 5 tickets, 600 s to
				// the next ticket and an 1800 s refresh, 5 - 2 - 1 = 2 more refills give 600 +
				// 3600 = 4200 s.
				int remainingTicketsToFill = Math.Max(TicketManager.Instance.MaxPlayerTickets - PlayerState.Instance.Tickets - 1, 0);
				time = time.Add(TimeSpan.FromSeconds(remainingTicketsToFill * TicketManager.Instance.TicketRefreshTime));
				
				DateTime refreshTime = System.DateTime.UtcNow.Add(time);
	
				Dictionary<string, string> actionDictionary = new Dictionary<string, string>
				{
					{"action", "GoToPage"},
					{"pageName", "events"}
				};
				NotificationManager.Instance.ScheduleNotification(Lorsalio.Localisation.HLLanguage.Strings.GetString(LanguageStringIdentifier.NOTIFICATION_TICKETS_REFILLED),
														 			refreshTime,
																   	NotificationManager.NotificationType.TicketsRefilled,
																   	string.Empty,
																  	actionDictionary);
			}
		}
		
		/// <summary>
		/// Asks the player at most once per type. It returns without a dialog if this type was
		/// already requested, or if the system prompt has already been shown and notifications are
		/// off on the device.
		/// </summary>
		public void EnableNotificationScheduling(NotificationManager.NotificationType notificationType)
		{
			if (PlayerState.Instance.HasNotificationBeenRequested(notificationType))
			{
				return;
			}
			
			// Allow the operation if the player has previously accepted to receive push notifications
			if (NotificationManager.Instance.HasPromptedForNotifications() && !AlleLor.Utils.AreNotificationsEnabled())
			{
				return;
			}
			
			// The type must be stored before the dialog opens, because the callbacks take no
			// argument and read it back to learn which type was answered.
			m_whichNotificationToEnable = notificationType;
			
			DialogGeneralInformation.DisplayProperties displayProperties = new DialogGeneralInformation.DisplayProperties();
			displayProperties.m_confirmationCallback = NotificationConfirm;
			displayProperties.m_declineCallback = NotificationDecline;
			// Only these four types get a title and body here; this method sets neither for any
			// other type.
			switch (notificationType)
			{
			case NotificationManager.NotificationType.FreeSpriteDrop:
				displayProperties.m_titleID = LanguageStringIdentifier.NOTIFICATION_ENABLE_SPRITES_TITLE;
				displayProperties.m_informationLabelID = LanguageStringIdentifier.NOTIFICATION_ENABLE_SPRITES_BODY;
				break;
			case NotificationManager.NotificationType.TicketsRefilled:
				displayProperties.m_titleID = LanguageStringIdentifier.NOTIFICATION_ENABLE_TICKETS_TITLE;
				displayProperties.m_informationLabelID = LanguageStringIdentifier.NOTIFICATION_ENABLE_TICKETS_BODY;
				break;
			case NotificationManager.NotificationType.EventIsEnding:
				displayProperties.m_titleID = LanguageStringIdentifier.NOTIFICATION_ENABLE_EVENTS_TITLE;
				displayProperties.m_informationLabelID = LanguageStringIdentifier.NOTIFICATION_ENABLE_EVENTS_BODY;
				break;
			case NotificationManager.NotificationType.CollectPrize:
				displayProperties.m_titleID = LanguageStringIdentifier.NOTIFICATION_ENABLE_PRIZES_TITLE;
				displayProperties.m_informationLabelID = LanguageStringIdentifier.NOTIFICATION_ENABLE_PRIZES_BODY;
				break;

			default:
				break;
			}
			displayProperties.m_confirmationLabelID = LanguageStringIdentifier.None;
			displayProperties.m_negativeButtonLabelID = LanguageStringIdentifier.ACTION_NOT_NOW;
			displayProperties.m_positiveButtonLabelID = LanguageStringIdentifier.ACTION_YES;
			displayProperties.m_negativeButtonEnabled = true;
			// With the close button off and the negative button on, the dialog is left only
			// through its Yes or Not now button.
			displayProperties.m_closeButtonEnabled = false;

			DialogGeneralInformationHelper.OpenDialogGeneralInformation(displayProperties);
		}
		
		public void NotificationConfirm()
		{
			// The answer is logged with the type's enum name and YES or NO before any player state
			// changes.
			Telemetry.A25_NotificationDialogShown(m_whichNotificationToEnable.ToString(), "YES");
			
			// Changes go through the writer's PlayerState and finish when the writer is disposed
			// at the end of the block, before the native prompt is tried.
			using (PlayerStateWriter pswriter = new PlayerStateWriter("Notification enabling"))
			{
				if (m_enableAllWhenOneAccepted)
				{
					// Casts each index from 0 to count-1 to the enum, so every member is reached
					// only when the values run from zero without gaps.
					int lenght = SonicDash.Utils.EnumUtilities.GetCount<NotificationManager.NotificationType>();
					for (int i = 0; i < lenght; ++i)
					{
						NotificationManager.NotificationType type = (NotificationManager.NotificationType)i;
						// Skip the notifications the player has already been asked about
						if (!PlayerState.Instance.HasNotificationBeenRequested(type))
						{
							pswriter.PlayerState.SetNotificationEnabled(type, true);
						}
					}
				}
				else
				{
					pswriter.PlayerState.SetNotificationEnabled(m_whichNotificationToEnable, true);
				}
			}
			
			// Show the native dialog
			NotificationManager.Instance.TryPromptForNotifications();
		}
		
		public void NotificationDecline()
		{
			Telemetry.A25_NotificationDialogShown(m_whichNotificationToEnable.ToString(), "NO");
			
			using (PlayerStateWriter pswriter = new PlayerStateWriter("Notification enabling"))
			{
				// Declining records only the asked-about type as disabled, even when
				// m_enableAllWhenOneAccepted is set, and tries no native prompt.
				pswriter.PlayerState.SetNotificationEnabled(m_whichNotificationToEnable, false);
			}
		}

		/// <summary>
		/// Receives the result of the device-level registration. A refusal opens a dialog whose
		/// confirmation runs RegistrationConfirm to open the app's settings, and a positive
		/// response needs nothing further.
		/// </summary>
		public void UserRegisteredNotificationSettings(bool positiveResponse)
		{
			if (!positiveResponse)
			{
				DialogGeneralInformation.DisplayProperties displayProperties = new DialogGeneralInformation.DisplayProperties();
				displayProperties.m_confirmationCallback = RegistrationConfirm;
				displayProperties.m_titleID = LanguageStringIdentifier.NOTIFICATION_DEVICE_OFF_TITLE;
				displayProperties.m_informationLabelID = LanguageStringIdentifier.NOTIFICATION_DEVICE_OFF_BODY;
				displayProperties.m_confirmationLabelID = LanguageStringIdentifier.None;
				displayProperties.m_negativeButtonLabelID = LanguageStringIdentifier.ACTION_NO;
				displayProperties.m_positiveButtonLabelID = LanguageStringIdentifier.ACTION_YES;
				displayProperties.m_negativeButtonEnabled = true;
				displayProperties.m_closeButtonEnabled = false;

				DialogGeneralInformationHelper.OpenDialogGeneralInformation(displayProperties);
			}
		}

		public void RegistrationConfirm()
		{
			AlleLor.Utils.OpenAppSettings();
		}
	}
}
