namespace SonicDash.Sprites
{
	public class DurableSpriteInstance : SpriteInstance
	{
		private DurableSprite.Level m_level;

		public DurableSpriteInstance( DurableSprite parent ) : base( parent )
		{
		}

		public new DurableSprite Parent
		{
			get { return (DurableSprite)base.Parent; }
		}

		public override UnityEngine.Sprite DisplayImage
		{
			get { return Parent.DisplayImage( (int)m_level ); }
		}

		public DurableSprite.Level GetLevel()
		{
			return m_level;
		}

		public void SetLevel( DurableSprite.Level level )
		{
			m_level = level;
		}

		public bool IsMaxLevel()
		{
			return m_level >= DurableSprite.MaxLevel;
		}

		//! Raises the level by one, up to the maximum. The caller saves the inventory.
		public void Upgrade()
		{
			if ( !IsMaxLevel() )
			{
				++m_level;
			}
		}

		//! True when the current level is the first of a new evolve stage.
		public bool EvolvedLastLevel()
		{
			int level = (int)m_level;
			return level > 0 && Parent.GetStage( level ) != Parent.GetStage( level - 1 );
		}

		public override int GetAbstractLevel()
		{
			return (int)m_level;
		}

		public override int PackData()
		{
			return (int)m_level;
		}

		public override void UnpackData( int packedData )
		{
			m_level = (DurableSprite.Level)UnityEngine.Mathf.Clamp( packedData, 0, (int)DurableSprite.MaxLevel );
		}
	}
}
