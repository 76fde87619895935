using UnityEngine;
using SonicDash.Constants;

namespace SonicDash.Sprites
{
	/// <summary>
	/// A sprite used up by one run. Its strength is fixed by its rank.
	/// </summary>
	public class ConsumableSprite : Sprite
	{
		[SerializeField]
		private int m_rank;
		[SerializeField]
		private UnityEngine.Sprite m_displayImage;

		public override SpriteDefines.SpriteType Type
		{
			get { return SpriteDefines.SpriteType.Consumable; }
		}

		//! Zero-based strength of the sprite.
		public int Rank
		{
			get { return m_rank; }
		}

		public UnityEngine.Sprite DisplayImage
		{
			get { return m_displayImage; }
		}

		public override SpriteInstance CreateInstance()
		{
			return new ConsumableSpriteInstance( this );
		}
	}
}
