using UnityEngine;

namespace SonicDash.Events
{
	/// <summary>
	/// The look of an event banner (and the event info page) in one state of one theme: colours,
	/// which parts show, and an optional special image. m_stateId names the state ("active",
	/// "finished", EventThemeController.m_eventInfoMenuStateId, ...).
	/// </summary>
	[System.Serializable]
	public class EventStateThemeSetting
	{
		public string m_stateId = "active";

		public Color m_banner_background_StartColour = Color.white;
		public Color m_banner_background_EndColour = Color.white;
		public Color m_banner_startColour = Color.white;
		public Color m_banner_endColour = Color.white;
		public Color m_banner_insetColour = Color.white;
		public Color m_banner_typeColour = Color.white;

		public Color m_banner_textColour = Color.white;
		public Color m_banner_textEffectColour = Color.black;
		public Color m_banner_textSecondaryColour = Color.white;
		public Color m_banner_textTertiaryColour = Color.white;

		public bool m_banner_typeImageActive = true;
		public bool m_banner_prizeImageActive = true;
		public bool m_banner_specialImageActive = false;
		public Sprite m_banner_specialImage = null;
	}
}
