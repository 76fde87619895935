/*
 * Copies the colours and special image of one EventStateThemeSetting onto the page's serialized UI
 * parts. ApplyTheme walks each group of parts in turn and keeps no state of its own, so it can be
 * called again whenever the theme changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.Events
{
	/// <summary>
	/// Sits on the event info page and colours its parts from a theme setting, the way
	/// EventBanner colours a banner.
	/// </summary>
	public class EventInfoThemeUpdater : MonoBehaviour
	{
		[SerializeField] private Lorsalio.UI.Gradient[] m_backgroundGradients;
		[SerializeField] private Lorsalio.UI.Gradient[] m_gradients;
		[SerializeField] private Graphic[] m_insets;
		[SerializeField] private Graphic[] m_typeIcons;
		[SerializeField] private Text[] m_texts;
		[SerializeField] private Text[] m_secondaryTexts;
		[SerializeField] private Text[] m_tertiaryTexts;
		[SerializeField] private Image m_specialImage;

		public void ApplyTheme(EventStateThemeSetting settings)
		{
			for (int i = 0; i < m_backgroundGradients.Length; ++i)
			{
				m_backgroundGradients[i].StartColour = settings.m_banner_background_StartColour;
				m_backgroundGradients[i].EndColour = settings.m_banner_background_EndColour;
			}
			for (int i = 0; i < m_gradients.Length; ++i)
			{
				m_gradients[i].StartColour = settings.m_banner_startColour;
				m_gradients[i].EndColour = settings.m_banner_endColour;
			}
			for (int i = 0; i < m_insets.Length; ++i)
			{
				m_insets[i].color = settings.m_banner_insetColour;
			}
			for (int i = 0; i < m_typeIcons.Length; ++i)
			{
				m_typeIcons[i].color = settings.m_banner_typeColour;
			}
			for (int i = 0; i < m_texts.Length; ++i)
			{
				m_texts[i].color = settings.m_banner_textColour;
				// Only the main texts get their outline recoloured, and only when a BetterOutline
				// sits on the same object; the others are skipped.
				Lorsalio.UI.BetterOutline outline = m_texts[i].GetComponent<Lorsalio.UI.BetterOutline>();
				if (outline != null)
				{
					outline.effectColor = settings.m_banner_textEffectColour;
				}
			}
			for (int i = 0; i < m_secondaryTexts.Length; ++i)
			{
				m_secondaryTexts[i].color = settings.m_banner_textSecondaryColour;
			}
			for (int i = 0; i < m_tertiaryTexts.Length; ++i)
			{
				m_tertiaryTexts[i].color = settings.m_banner_textTertiaryColour;
			}
			if (m_specialImage != null)
			{
				// The image shows only when the setting enables it and also supplies a sprite, so
				// an enabled setting with a null sprite still hides it.
				m_specialImage.gameObject.SetActive(settings.m_banner_specialImageActive && settings.m_banner_specialImage != null);
				// With a null sprite, the image keeps its old sprite but stays hidden.
				if (settings.m_banner_specialImage != null)
				{
					m_specialImage.sprite = settings.m_banner_specialImage;
				}
			}
		}
	}
}
