using System.Collections.Generic;
using UnityEngine;

namespace SonicDash.Sprites
{
	/// <summary>
	/// Holds every sprite the sprites scene provides: the Sprite components under this object.
	/// Sprites whose GameObject is inactive are left out; IsLoaded is set once they are read.
	/// </summary>
	public class SpriteDatabase : MonoSingleton<SpriteDatabase>
	{
		private List<Sprite> m_sprites = new List<Sprite>();

		public bool IsLoaded
		{
			get;
			private set;
		}

		private void Start()
		{
			m_sprites.Clear();
			m_sprites.AddRange( GetComponentsInChildren<Sprite>() );
			IsLoaded = true;
		}

		public SpriteDefinition[] GetAllEnabledSprites()
		{
			SpriteDefinition[] definitions = new SpriteDefinition[ m_sprites.Count ];
			for ( int i = 0; i < m_sprites.Count; ++i )
			{
				definitions[ i ] = m_sprites[ i ].Definition;
			}

			return definitions;
		}

		//! Sprites the game can hand out, in shops, drops and boxes.
		public List<Sprite> GetSpritesEnabledInGame()
		{
			return m_sprites.FindAll( sprite => sprite.EnabledInGame );
		}

		public bool IsSpriteEnabledInGame( SpriteDefinition definition )
		{
			Sprite sprite = GetSprite( definition );
			return sprite != null && sprite.EnabledInGame;
		}

		public Sprite GetSprite( SpriteDefinition definition )
		{
			return m_sprites.Find( sprite => sprite.Type == definition.Type && sprite.Name == definition.Name );
		}

		//! Null when no sprite has this id.
		public Sprite GetSpriteByUniqueId( int uniqueId )
		{
			return m_sprites.Find( sprite => sprite.UniqueId == uniqueId );
		}
	}
}
