using UnityEngine;
using SonicDash.Sprites;

namespace SonicDash.SpriteBehaviour
{
	/// <summary>
	/// Base of the effect components an equipped sprite carries on its GameObject. The effect's
	/// value is authored per level (a durable sprite's level, a consumable's rank); a level past
	/// the end of the list takes the last value.
	/// </summary>
	public abstract class BaseSpriteBehaviour : MonoBehaviour
	{
		[SerializeField]
		protected float[] m_valuePerLevel = new float[0];

		//! The value for the sprite's level, or for the level after it (as an upgrade would give).
		public float GetValue( SpriteInstance sprite, bool nextLevel = false )
		{
			return GetValueAtLevel( sprite.GetAbstractLevel() + ( nextLevel ? 1 : 0 ) );
		}

		public float GetValueAtLevel( int level )
		{
			if ( m_valuePerLevel == null || m_valuePerLevel.Length == 0 )
			{
				return 0f;
			}

			return m_valuePerLevel[ Mathf.Clamp( level, 0, m_valuePerLevel.Length - 1 ) ];
		}
	}
}
