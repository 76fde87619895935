using UnityEngine;
using SonicDash.SpriteBehaviour;

namespace SonicDash.Sprites
{
	/// <summary>
	/// Sits beside a sprite's effect component and writes the effect's value for the UI, into
	/// the {0} of m_effectFormat; the result fills the {0} of the sprite's ability string.
	/// </summary>
	public class SpriteUIData : MonoBehaviour
	{
		[SerializeField]
		private string m_effectFormat = "{0}";

		public string GetDurableEffectString( DurableSprite.Level level )
		{
			return GetEffectString( (int)level );
		}

		public string GetConsumableEffectString()
		{
			ConsumableSprite sprite = GetComponent<ConsumableSprite>();
			return GetEffectString( sprite != null ? sprite.Rank : 0 );
		}

		private string GetEffectString( int level )
		{
			BaseSpriteBehaviour behaviour = GetComponent<BaseSpriteBehaviour>();
			if ( behaviour == null )
			{
				return string.Empty;
			}

			return string.Format( m_effectFormat, behaviour.GetValueAtLevel( level ) );
		}
	}
}
