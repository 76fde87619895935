using System.Collections.Generic;
using UnityEngine;

namespace SonicDash.Events
{
	/// <summary>
	/// Holds the event themes: per theme id (an event's SpecialTheme), one setting per state.
	/// </summary>
	public class EventThemeController : MonoSingleton<EventThemeController>
	{
		/// <summary>
		/// The state the event info page asks for.
		/// </summary>
		public static string m_eventInfoMenuStateId = "info";

		public const string DefaultThemeId = "default";

		[System.Serializable]
		public class EventTheme
		{
			public string m_themeId = DefaultThemeId;
			public List<EventStateThemeSetting> m_stateSettings = new List<EventStateThemeSetting>();
		}

		[SerializeField]
		private List<EventTheme> m_themes = new List<EventTheme>();

		public List<EventTheme> Themes { get { return m_themes; } }

		/// <summary>
		/// The setting for the state in the named theme. A theme id that is empty or unknown, or a
		/// theme without that state, falls back to the default theme; null when neither has it.
		/// </summary>
		public EventStateThemeSetting GetThemeSettings(string state, string themeId)
		{
			EventStateThemeSetting setting = null;
			if (!string.IsNullOrEmpty(themeId))
			{
				setting = FindSetting(state, themeId);
			}
			if (setting == null && themeId != DefaultThemeId)
			{
				setting = FindSetting(state, DefaultThemeId);
			}
			return setting;
		}

		private EventStateThemeSetting FindSetting(string state, string themeId)
		{
			for (int i = 0; i < m_themes.Count; ++i)
			{
				if (m_themes[i].m_themeId == themeId)
				{
					List<EventStateThemeSetting> settings = m_themes[i].m_stateSettings;
					for (int j = 0; j < settings.Count; ++j)
					{
						if (settings[j].m_stateId == state)
						{
							return settings[j];
						}
					}
				}
			}
			return null;
		}
	}
}
