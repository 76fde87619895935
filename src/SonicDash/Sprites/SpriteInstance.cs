using SonicDash.Constants;
using SonicDash.Inventory;

namespace SonicDash.Sprites
{
	/// <summary>
	/// One sprite the player owns: the database sprite it is of, plus its own state. The state
	/// is saved as one int (PackData) next to the definition in the player state.
	/// </summary>
	public abstract class SpriteInstance
	{
		private bool m_effectActive;

		protected SpriteInstance( Sprite parent )
		{
			Parent = parent;
		}

		public Sprite Parent
		{
			get;
			private set;
		}

		public SpriteDefines.SpriteType Type
		{
			get { return Parent.Type; }
		}

		//! The effect component the sprite carries.
		public SpriteBehaviour.BaseSpriteBehaviour Behaviour
		{
			get { return Parent.GetComponent<SpriteBehaviour.BaseSpriteBehaviour>(); }
		}

		public int RingBreakdownValue
		{
			get { return Parent.RingBreakdownValue; }
		}

		//! Whether the sprite's effect is working right now (a run sets it as effects start and end).
		public bool EffectActive
		{
			get { return m_effectActive; }
		}

		public abstract UnityEngine.Sprite DisplayImage { get; }

		//! The level the effect values are read at: a durable sprite's level or a consumable's rank.
		public abstract int GetAbstractLevel();

		public abstract int PackData();

		public abstract void UnpackData( int packedData );

		public void SetEffectActive( bool active )
		{
			m_effectActive = active;
		}

		//! Puts the sprite back to its starting state and saves the inventory.
		public virtual void Reset( PlayerStateWriter writer )
		{
			UnpackData( 0 );
			m_effectActive = false;
			SpriteInventory.Instance.Save( writer );
		}
	}
}
