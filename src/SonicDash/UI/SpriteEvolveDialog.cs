/*
 * Fills the evolved-sprite dialog's title, ability, level, XP reward and image from a
 * DialogProperties bundle. This is done either directly through SetDialogProperties or through
 * OnShow, which casts its settings argument first.
 */
using UnityEngine;
using Lorsalio.Localisation;

using SonicDash.UI.Content;

namespace SonicDash.UI
{
	public class SpriteEvolveDialog : MonoBehaviour
	{
		public PropertyReference m_title;
		public PropertyReference m_ability;
		public PropertyReference m_level;
		public PropertyReference m_xpReward;
		public PropertyReference m_image;

		public void SetDialogProperties(DialogProperties properties) 
		{
			m_title.Set(string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_SPRITE_EVOLVED), properties.m_name));
			m_ability.Set(properties.m_ability);
			m_level.Set(properties.m_level);
			m_xpReward.Set(properties.m_xpReward); 
			m_image.Set(properties.m_image);
		}

		private void OnShow(object settings)
		{
			// Settings must be a DialogProperties; any other type throws InvalidCastException
			// here.
			DialogProperties properties = (DialogProperties)settings;
			SetDialogProperties( properties );
		}
	
		/// <summary>
		/// Plain data bundle; the name is inserted into the localised LABEL_SPRITE_EVOLVED format.
		/// </summary>
		public class DialogProperties
		{
			public int m_level;

			public string m_name;
			public string m_ability;

			public int m_xpReward;
			public Sprite m_image;
		}
	}
}
