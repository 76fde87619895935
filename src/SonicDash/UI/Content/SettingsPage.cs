/*
 * Keeps a settings menu in step with stored audio volumes and per-type notification flags, and
 * writes the player's changes back. Show reads GlobalSettings and PlayerState into the toggles,
 * fills the version, build and account labels, and only then sets m_pageActive. Every toggle
 * handler returns early while that flag is false, so if the handlers are bound to the toggles'
 * value-changed events, setting isOn in Show writes nothing back. Each notification handler saves
 * its flag through a PlayerStateWriter, then prompts for or cancels notifications, then recomputes
 * the warning marker, which is also rechecked when the app resumes.
 */
using System;
using Lorsalio.Localisation;
using AlleLor;
using SonicDash.FTUE;
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.UI.Content
{
	/// <summary>
	/// This is the page that contains all of the functionality for managing in game settings.
	/// </summary>
	public class SettingsPage : MenuPage
	{
		#region Fields

		/// <summary>
		/// Show and UpdateNotificationAlert skip any of these references left unassigned.
		/// </summary>
		[SerializeField]
		private Toggle m_MusicToggle = null;
		[SerializeField]
		private Toggle m_SFXToggle = null;
		[SerializeField]
		private Toggle m_SpriteNotification = null;
		[SerializeField]
		private Toggle m_TicketNotification = null;
		[SerializeField]
		private Toggle m_EventNearlyOverNotification = null;
		[SerializeField]
		private Toggle m_EventOverNotification = null;
		[SerializeField]
		private Toggle m_PushNotification = null;
		/// <summary>
		/// Shown only when the device reports notifications disabled while at least one of the five
		/// notification toggles is on.
		/// </summary>
		[SerializeField]
		private GameObject m_NotificationAlert = null;
		[SerializeField]
		private Button m_resetTutorialButton = null;
		[SerializeField]
		private Text m_VersionText = null;
		[SerializeField]
		private Text m_buildNumber = null;
		[SerializeField]
		private Text m_AccountNumText = null;

		/// <summary>
		/// True from the end of Show until Hide, and checked by every Toggle handler before it
		/// changes anything.
		/// </summary>
		private bool m_pageActive = false;

		#endregion

		#region Properties

		/// <summary>
		/// Read live from the social plugin on every access; the setter discards the value, so
		/// assigning to it changes nothing.
		/// </summary>
		[DefaultPropertyValue(false)]
		public bool IsLoggedInToGameCenter {
			get {
				return SLPluginSocial.LocalLoggedIn (SLSocialNetworkType.GameCenter);
			}
			set {
			}
		}

		/// <summary>
		/// Always the negation of IsLoggedInToGameCenter, using the same plugin query.
		/// </summary>
		[DefaultPropertyValue (true)]
		public bool IsLoggedOutOfGameCenter {
			get {
				return !SLPluginSocial.LocalLoggedIn (SLSocialNetworkType.GameCenter);
			}
			set {
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Refreshes every bound widget from stored state each time the page opens, so values
		/// changed elsewhere show up here.
		/// </summary>
		public override void Show(object parameters)
		{
			base.Show (parameters);

			if( m_MusicToggle != null )
			{
				// Any volume above zero counts as on. For example, 0.3 shows as on, and switching
				// off then on again through ToggleMusicVolume stores 1.0, not 0.3.
				m_MusicToggle.isOn = (MonoSingleton<GlobalSettings>.Instance.MusicVolume > 0.0f);
			}

			if( m_SFXToggle != null )
			{
				m_SFXToggle.isOn = (MonoSingleton<GlobalSettings>.Instance.SfxVolume > 0.0f);
			}

			if( m_VersionText != null )
			{
				m_VersionText.text = string.Format (HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_SETTINGS_VERSION_NUMBER), "1.4.0");
			}

			if( m_buildNumber != null )
			{
				if (MonoSingleton<ServerDispatch>.Instance != null)
				{
					// Appends the dispatcher's sync state as its integer enum value in
					// parentheses, and falls back to the bare label when no dispatcher instance
					// exists.
					m_buildNumber.text = string.Format("{0} ({1})", "1601221403", ((int)MonoSingleton<ServerDispatch>.Instance.GetSynchState()).ToString());

				}
				else
				{
					m_buildNumber.text = "1601221403";
				}
			}

			if( m_AccountNumText != null )
			{
				m_AccountNumText.text = string.Format (HLLanguage.Strings.GetString (LanguageStringIdentifier.LABEL_SETTINGS_ACCOUNT_ID), ServerDispatch.SafeLocalPlayerID.ToString ());
			}

			if( m_SpriteNotification != null )
			{
				m_SpriteNotification.isOn = PlayerState.Instance.IsNotificationEnabled (NotificationManager.NotificationType.FreeSpriteDrop);
			}

			if( m_TicketNotification != null )
			{
				m_TicketNotification.isOn = PlayerState.Instance.IsNotificationEnabled (NotificationManager.NotificationType.TicketsRefilled);
			}

			if( m_EventNearlyOverNotification != null )
			{
				m_EventNearlyOverNotification.isOn = PlayerState.Instance.IsNotificationEnabled (NotificationManager.NotificationType.EventIsEnding);
			}

			if( m_EventOverNotification != null )
			{
				m_EventOverNotification.isOn = PlayerState.Instance.IsNotificationEnabled (NotificationManager.NotificationType.CollectPrize);
			}

			if( m_PushNotification != null )
			{
				m_PushNotification.isOn = PlayerState.Instance.IsNotificationEnabled (NotificationManager.NotificationType.PushNotifications);
			}

			if (m_resetTutorialButton != null)
			{
				// The reset button is only usable once the FTUE manager reports the combined
				// gameplay and junction tutorial phase flags as complete.
				m_resetTutorialButton.interactable = MonoSingleton<FTUEManager>.Instance.IsPhaseComplete(FTUEManager.Phase.Tutorial_Gameplay | FTUEManager.Phase.Tutorial_Junction);
			}

			// Runs after the toggles are set because the alert is derived from their isOn values.
			UpdateNotificationAlert ();

			// Set last, so handler calls triggered by the assignments above are ignored.
			m_pageActive = true;
		}

		public override void Hide()
		{
			// Cleared before base.Hide so any handler calls made while the page hides are ignored.
			m_pageActive = false;

			base.Hide ();
		}


		public void SendSupportEmail()
		{
			// EscapeURL encodes spaces as '+', which mailto readers do not turn back into spaces,
			// so each '+' becomes %20. For example, "a b" becomes "a+b" and then "a%20b".
			string subject = WWW.EscapeURL ("Sonic Dash 2: Sonic Boom Customer Service Request").Replace("+","%20");

			// Placeholders are filled with the version label, the player ID, and the device model
			// and OS from SystemInfo.
			string formatString = "Sonic Boom Version: {0} \nAccount Number: {1} \nDevice: {2} \nOperating System: {3} \nPlease add feedback below:\n\n";

			string body = string.Format(formatString, "1.4.0",
				ServerDispatch.SafeLocalPlayerID.ToString(), 
				SystemInfo.deviceModel, 
				SystemInfo.operatingSystem);

			body = WWW.EscapeURL (body).Replace("+","%20");

			Application.OpenURL(string.Format("mailto:help@support.example?subject={0}&body={1}", subject, body));
		}

		/// <summary>
		/// Maps the toggle to full volume or silence only; no volume in between is kept.
		/// </summary>
		public void ToggleMusicVolume()
		{
			if (m_pageActive == false)
			{
				return;
			}

			if( MonoSingleton<GlobalSettings>.Instance != null && m_MusicToggle != null )
			{
				if( m_MusicToggle.isOn == true )
				{
					MonoSingleton<GlobalSettings>.Instance.ChangeMusicVolume(1.0f);
				}
				else
				{
					MonoSingleton<GlobalSettings>.Instance.ChangeMusicVolume(0.0f);
				}
			}
		}

		public void ToggleSfxVolume()
		{
			if( m_pageActive == false)
			{
				return;
			}

			if (MonoSingleton<GlobalSettings>.Instance != null && m_SFXToggle != null)
			{
				if (m_SFXToggle.isOn == true)
				{
					MonoSingleton<GlobalSettings>.Instance.ChangeSfxVolume(1.0f);
				}
				else
				{
					MonoSingleton<GlobalSettings>.Instance.ChangeSfxVolume(0.0f);
				}
			}
		}

		/// <summary>
		/// Saves the flag inside the using block so the writer's scope closes before the
		/// notification manager runs. Switching on asks for permission; switching off cancels only
		/// the free sprite drop type.
		/// </summary>
		public void ToggleSpriteNotification()
		{
			if (m_pageActive == false)
			{
				return;
			}

			bool isEnabled = m_SpriteNotification.isOn;

			using (var writer = new PlayerStateWriter("Toggling sprite notification enabled"))
			{
				writer.PlayerState.SetNotificationEnabled(NotificationManager.NotificationType.FreeSpriteDrop, isEnabled);
			}

			if (isEnabled) {
				MonoSingleton<NotificationManager>.Instance.TryPromptForNotifications ();
			} else {
				MonoSingleton<NotificationManager>.Instance.CancelNotifications (NotificationManager.NotificationType.FreeSpriteDrop);
			}

			UpdateNotificationAlert ();
		}

		public void ToggleTicketNotification()
		{
			if (m_pageActive == false)
			{
				return;
			}

			bool isEnabled = m_TicketNotification.isOn;

			using (var writer = new PlayerStateWriter("Toggling ticket notification enabled"))
			{
				writer.PlayerState.SetNotificationEnabled(NotificationManager.NotificationType.TicketsRefilled, isEnabled);
			}

			if (isEnabled) {
				MonoSingleton<NotificationManager>.Instance.TryPromptForNotifications ();
			} else {
				MonoSingleton<NotificationManager>.Instance.CancelNotifications (NotificationManager.NotificationType.TicketsRefilled);
			}

			UpdateNotificationAlert ();
		}

		public void ToggleventNearlyOverNotification()
		{
			if (m_pageActive == false)
			{
				return;
			}

			bool isEnabled = m_EventNearlyOverNotification.isOn;

			using (var writer = new PlayerStateWriter("Toggling event nearly over notification enabled"))
			{
				writer.PlayerState.SetNotificationEnabled(NotificationManager.NotificationType.EventIsEnding, isEnabled);
			}

			if (isEnabled) {
				MonoSingleton<NotificationManager>.Instance.TryPromptForNotifications ();
			} else {
				MonoSingleton<NotificationManager>.Instance.CancelNotifications (NotificationManager.NotificationType.EventIsEnding);
			}

			UpdateNotificationAlert ();
		}

		public void ToggleEventOverNotification()
		{
			if (m_pageActive == false)
			{
				return;
			}

			bool isEnabled = m_EventOverNotification.isOn;

			using (var writer = new PlayerStateWriter("Toggling event over notification enabled"))
			{
				writer.PlayerState.SetNotificationEnabled(NotificationManager.NotificationType.CollectPrize, isEnabled);
			}

			if (isEnabled) {
				MonoSingleton<NotificationManager>.Instance.TryPromptForNotifications ();
			} else {
				MonoSingleton<NotificationManager>.Instance.CancelNotifications (NotificationManager.NotificationType.CollectPrize);
			}

			UpdateNotificationAlert ();
		}

		/// <summary>
		/// Unlike the other handlers, switching off cancels nothing. The push token resend is
		/// requested in both cases.
		/// </summary>
		public void TogglePushNotification()
		{
			if (m_pageActive == false)
			{
				return;
			}

			bool isEnabled = m_PushNotification.isOn;

			using (var writer = new PlayerStateWriter("Toggling friends notification enabled"))
			{
				writer.PlayerState.SetNotificationEnabled(NotificationManager.NotificationType.PushNotifications, isEnabled);
			}

			if (isEnabled) {
				MonoSingleton<NotificationManager>.Instance.TryPromptForNotifications ();
			}

			MonoSingleton<ServerDispatch>.Instance.RequestResendPushToken();

			UpdateNotificationAlert ();
		}

		public void ReplayTutorial()
		{
			MonoSingleton<FTUEManager>.Instance.ReplayTutorial();
		}

		/// <summary>
		/// Reports all achievement progress before opening the platform achievements view.
		/// </summary>
		public void DisplayAchievements()
		{
			MonoSingleton<AchievementsManager>.Instance.ReportAllProgress ();

			SLPluginSocial.DisplayAchievements ();
		}

		/// <summary>
		/// Prompts for notification permission first, then opens the app's system settings page.
		/// </summary>
		public void OpenAppSettings()
		{
			MonoSingleton<NotificationManager>.Instance.TryPromptForNotifications ();

			AlleLor.Utils.OpenAppSettings();
		}

		/// <summary>
		/// Hides the marker whenever device notifications are enabled. Otherwise the else-if chain
		/// stops at the first toggle that is on. For example, sprite off and ticket on makes
		/// shouldBeActive true without checking the rest.
		/// </summary>
		public void UpdateNotificationAlert()
		{
			if (m_NotificationAlert != null) {
				if (AlleLor.Utils.AreNotificationsEnabled ()) {
					m_NotificationAlert.SetActive (false);
				} else {
					bool shouldBeActive = false;

					if (m_SpriteNotification != null && m_SpriteNotification.isOn) {
						shouldBeActive = true;
					} else if (m_TicketNotification != null && m_TicketNotification.isOn) {
						shouldBeActive = true;
					} else if (m_EventNearlyOverNotification != null && m_EventNearlyOverNotification.isOn) {
						shouldBeActive = true;
					} else if (m_EventOverNotification != null && m_EventOverNotification.isOn) {
						shouldBeActive = true;
					} else if (m_PushNotification != null && m_PushNotification.isOn) {
						shouldBeActive = true;
					}

					if (shouldBeActive) {
						m_NotificationAlert.SetActive (true);
					} else {
						m_NotificationAlert.SetActive (false);
					}
				}
			}
		}

		/// <summary>
		/// Unity pause message: on resume the notification permission may have changed in the
		/// system settings, for example after OpenAppSettings, so the marker is recomputed.
		/// </summary>
		public void OnApplicationPause(bool paused)
		{
			if (paused == false) {
				UpdateNotificationAlert ();
			}
		}

		#endregion
	}
}
