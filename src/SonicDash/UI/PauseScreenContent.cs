/*
 * Runs the pause screen, which shows one of three panels at a time: the event panel when the
 * player is enrolled in an event, otherwise the missions panel, or the settings panel. Enable must
 * run first. It picks event or missions, remembers the choice in m_showingEvent, returns to that
 * panel with settings hidden, syncs the sound and on/off toggles from global settings and stores
 * mission progress. SettingsPressed swaps to settings and shows a button back to the remembered
 * panel, and MissionsPressed and EventsPressed swap back. The toggle handlers write each toggle's
 * state into global settings.
 */
using SonicDash.Events;
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.UI
{
	public class PauseScreenContent : MonoBehaviour {
        [SerializeField] private ConfirmationButton m_quitConfirmation;
        [SerializeField] private GameObject m_event;
        [SerializeField] private GameObject m_mission;
        [SerializeField] private GameObject m_settings;
        [SerializeField] private GameObject m_eventsButton;
        [SerializeField] private GameObject m_missionsButton;
        [SerializeField] private GameObject m_settingsButton;
        [SerializeField] private GameObject m_quitButton;
        [SerializeField] private Toggle m_kamcordMusicToggleOn;
        [SerializeField] private Toggle m_kamcordSfxToggleOn;
        [SerializeField] private Toggle m_kamcordToggleOn;
        [SerializeField] private Toggle m_musicToggleOn;
        [SerializeField] private Toggle m_sfxToggleOn;

        /// <summary>
        /// Set once per Enable; SettingsPressed relies on it to know which panel settings replaces
        /// and which return button to show.
        /// </summary>
        private bool m_showingEvent;

        public void Enable()
        {
            m_showingEvent = false;
            if (m_event != null)
            {
                // Only an existing EventsController with an enrolled event shows the event panel;
                // when m_event is not assigned the flag stays false and missions are shown
                // instead.
                if (EventsController.Instance != null && EventsController.Instance.HasEnrolledEvent())
                {
                    m_showingEvent = true;
                }

                m_event.SetActive(m_showingEvent);
            }
            if (m_eventsButton != null)
            {
                // Both return buttons start hidden and appear only after SettingsPressed.
                m_eventsButton.SetActive(false);
            }

            // Quitting needs confirmation only while the event panel is shown; Unity's object
            // truth test also skips a destroyed reference.
            if (m_quitConfirmation)
            {
                m_quitConfirmation.m_confirmRequired = m_showingEvent;
            }

            if (m_mission != null)
            {
                // Missions are refreshed, inactive ones included, even when the panel is about to
                // be hidden, so they are up to date if the player switches to them.
                Content.MissionBox[]  missions = m_mission.GetComponentsInChildren<SonicDash.UI.Content.MissionBox>(true);
                for (int i = 0; i < missions.Length; ++i)
                {
                    missions[i].Refresh(true);
                }
                if (!m_showingEvent)
                {
                    m_mission.SetActive(true);
                }
                else
                {
                    m_mission.SetActive(false);
                }
            }
            if (m_missionsButton != null)
            {
                m_missionsButton.SetActive(false);
            }

            if (m_settings != null)
            {
                m_settings.SetActive(false);
            }
            if (m_settingsButton != null)
            {
                m_settingsButton.SetActive(true);
            }

            if (m_quitButton != null)
            {
                // Whether quitting is offered at all is decided by PauseSystem, not by this
                // screen.
                m_quitButton.SetActive(PauseSystem.Instance.ShowQuitButton);
            }

            if (m_kamcordMusicToggleOn != null)
            {
                // A toggle shows on for any volume above zero, e.g. 0.3 shows on; switching it off
                // and on again through the handlers sets 1.0, not 0.3.
                m_kamcordMusicToggleOn.isOn = GlobalSettings.Instance.MusicVolume > 0 ? true : false;
            }
            if (m_kamcordSfxToggleOn != null)
            {
                m_kamcordSfxToggleOn.isOn = GlobalSettings.Instance.SfxVolume > 0 ? true : false;
            }
            if (m_kamcordToggleOn != null)
            {
                m_kamcordToggleOn.isOn = GlobalSettings.Instance.GetKamcordEnabled();
            }
            if (m_musicToggleOn != null)
            {
                m_musicToggleOn.isOn = GlobalSettings.Instance.MusicVolume > 0 ? true : false;
            }
            if (m_sfxToggleOn != null)
            {
                m_sfxToggleOn.isOn = GlobalSettings.Instance.SfxVolume > 0 ? true : false;
            }

            Missions.MissionManager.Instance.StoreCompletedMissionProgress(null);
        }

        /// <summary>
        /// Settings replaces whichever panel Enable chose, and that panel's button appears as the
        /// way back.
        /// </summary>
        public void SettingsPressed()
        {
            if (m_settingsButton != null)
            {
                m_settingsButton.SetActive(false);
            }
            if (m_settings != null)
            {
                m_settings.SetActive(true);
            }

            if (m_showingEvent)
            {
                if (m_eventsButton != null)
                {
                    m_eventsButton.SetActive(true);
                }
                if (m_event != null)
                {
                    m_event.SetActive(false);
                }
            }
            else
            {
                if (m_missionsButton != null)
                {
                    m_missionsButton.SetActive(true);
                }
                if (m_mission != null)
                {
                    m_mission.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Return path: hides the pressed button, shows its panel and puts settings back behind its
        /// button. The other panel is not touched, because Enable already hid it.
        /// </summary>
        public void MissionsPressed()
        {
            if (m_missionsButton != null)
            {
                m_missionsButton.SetActive(false);
            }
            if (m_mission != null)
            {
                m_mission.SetActive(true);
            }

            if (m_settingsButton != null)
            {
                m_settingsButton.SetActive(true);
            }
            if (m_settings != null)
            {
                m_settings.SetActive(false);
            }
        }

        public void EventsPressed()
        {

            if (m_eventsButton != null)
            {
                m_eventsButton.SetActive(false);
            }
            if (m_event != null)
            {
                m_event.SetActive(true);
            }

            if (m_settingsButton != null)
            {
                m_settingsButton.SetActive(true);
            }
            if (m_settings != null)
            {
                m_settings.SetActive(false);
            }
        }

        /// <summary>
        /// Writes full or zero volume from the toggle; nothing happens if the settings singleton or
        /// the toggle is missing.
        /// </summary>
        public void ToggleMusicVolume()
        {
            if (GlobalSettings.Instance != null && m_musicToggleOn != null)
            {
                if (m_musicToggleOn.isOn)
                {
                    GlobalSettings.Instance.ChangeMusicVolume(1.0f);
                }
                else if (!m_musicToggleOn.isOn)
                {
                    GlobalSettings.Instance.ChangeMusicVolume(0.0f);
                }
            }
        }

        public void ToggleSfxVolume()
        {
            if (GlobalSettings.Instance != null && m_sfxToggleOn != null)
            {
                if (m_sfxToggleOn.isOn)
                {
                    GlobalSettings.Instance.ChangeSfxVolume(1.0f);
                }
                else if (!m_sfxToggleOn.isOn)
                {
                    GlobalSettings.Instance.ChangeSfxVolume(0.0f);
                }
            }
        }

        /// <summary>
        /// The second pair of sound toggles writes the same music and sound settings as the first
        /// pair, so the two pairs share one value; the other pair's display is refreshed only by
        /// the next Enable.
        /// </summary>
        public void ToggleKamcordMusicVolume()
        {
            if (GlobalSettings.Instance != null && m_kamcordMusicToggleOn != null)
            {
                if (m_kamcordMusicToggleOn.isOn)
                {
                    GlobalSettings.Instance.ChangeMusicVolume(1.0f);
                }
                else if (!m_kamcordMusicToggleOn.isOn)
                {
                    GlobalSettings.Instance.ChangeMusicVolume(0.0f);
                }
            }
        }

        public void ToggleKamcordSfxVolume()
        {
            if (GlobalSettings.Instance != null && m_kamcordSfxToggleOn != null)
            {
                if (m_kamcordSfxToggleOn.isOn)
                {
                    GlobalSettings.Instance.ChangeSfxVolume(1.0f);
                }
                else if (!m_kamcordSfxToggleOn.isOn)
                {
                    GlobalSettings.Instance.ChangeSfxVolume(0.0f);
                }
            }
        }

        /// <summary>
        /// Copies the toggle's state straight into global settings.
        /// </summary>
        public void ToggleKamcord()
        {
            if (GlobalSettings.Instance != null && m_kamcordToggleOn != null)
            {
                GlobalSettings.Instance.SetKamcordEnabled(m_kamcordToggleOn.isOn);
            }
        }

        public void ReplayTutorial()
        {
            FTUE.FTUEManager.Instance.ReplayTutorial();
        }
    }
}
