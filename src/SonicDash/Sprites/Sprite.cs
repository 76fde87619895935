using UnityEngine;
using Lorsalio.Localisation;
using SonicDash.Constants;

namespace SonicDash.Sprites
{
	/// <summary>
	/// One kind of sprite, as the sprite database holds it. The effect components the sprite
	/// gives (SonicDash.SpriteBehaviour) and its SpriteUIData sit on the same GameObject, whose
	/// name is the sprite's name.
	/// </summary>
	public abstract class Sprite : MonoBehaviour
	{
		[SerializeField]
		private int m_uniqueId;
		[SerializeField]
		private bool m_enabledInGame = true;
		[SerializeField]
		private LanguageStringIdentifier m_nameStringIdentifier;
		[SerializeField]
		private LanguageStringIdentifier m_abilityStringIdentifier;
		[SerializeField]
		private Color m_primaryColour = Color.white;
		//! Gold rings paid for the sprite when it can't be kept.
		[SerializeField]
		private int m_ringBreakdownValue;

		public abstract SpriteDefines.SpriteType Type { get; }

		public string Name
		{
			get { return name; }
		}

		public SpriteDefinition Definition
		{
			get { return new SpriteDefinition( Type, Name ); }
		}

		//! Identifies the sprite in team snapshots and specific sprite products.
		public int UniqueId
		{
			get { return m_uniqueId; }
		}

		public bool EnabledInGame
		{
			get { return m_enabledInGame; }
		}

		public LanguageStringIdentifier NameStringIdentifier
		{
			get { return m_nameStringIdentifier; }
		}

		public LanguageStringIdentifier AbilityStringIdentifier
		{
			get { return m_abilityStringIdentifier; }
		}

		public Color PrimaryColour
		{
			get { return m_primaryColour; }
		}

		public int RingBreakdownValue
		{
			get { return m_ringBreakdownValue; }
		}

		public abstract SpriteInstance CreateInstance();
	}
}
