using UnityEngine;
using SonicDash.Constants;

namespace SonicDash.Sprites
{
	/// <summary>
	/// A sprite that is kept and levels up. It evolves twice: past EvolveToTeenLevel and past
	/// EvolveToAdultLevel, and each stage has its own image.
	/// </summary>
	public class DurableSprite : Sprite
	{
		//! Zero-based; the UI shows the level plus one.
		public enum Level
		{
			Level1,
			Level2,
			Level3,
			Level4,
			Level5,
			Level6,
			Level7,
			Level8,
			Level9,
			Level10,
			Level11,
			Level12,
			Level13,
			Level14,
		}

		public const Level MaxLevel = Level.Level14;

		[SerializeField]
		private Level m_evolveToTeenLevel = Level.Level5;
		[SerializeField]
		private Level m_evolveToAdultLevel = Level.Level10;
		//! Baby, teen and adult images.
		[SerializeField]
		private UnityEngine.Sprite[] m_stageImages = new UnityEngine.Sprite[3];

		public override SpriteDefines.SpriteType Type
		{
			get { return SpriteDefines.SpriteType.Durable; }
		}

		public Level EvolveToTeenLevel
		{
			get { return m_evolveToTeenLevel; }
		}

		public Level EvolveToAdultLevel
		{
			get { return m_evolveToAdultLevel; }
		}

		//! Evolve stage for a level: 0 up to the teen level, 1 up to the adult level, then 2.
		public int GetStage( int level )
		{
			return ( level > (int)m_evolveToAdultLevel ) ? 2 : ( level > (int)m_evolveToTeenLevel ) ? 1 : 0;
		}

		public UnityEngine.Sprite DisplayImage( int level )
		{
			if ( m_stageImages == null || m_stageImages.Length == 0 )
			{
				return null;
			}

			return m_stageImages[ Mathf.Min( GetStage( level ), m_stageImages.Length - 1 ) ];
		}

		public override SpriteInstance CreateInstance()
		{
			return new DurableSpriteInstance( this );
		}
	}
}
