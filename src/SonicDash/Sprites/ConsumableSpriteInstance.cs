/*
 * Owned copy of a ConsumableSprite: its image and effect level both come from the parent, so
 * effect values are read at the parent's rank.
 */
namespace SonicDash.Sprites
{
	public class ConsumableSpriteInstance : SpriteInstance
	{
		public ConsumableSpriteInstance( ConsumableSprite parent ) : base( parent )
		{
		}

		/// <summary>
		/// Hides the base Parent; the cast holds because the only constructor takes a
		/// ConsumableSprite.
		/// </summary>
		public new ConsumableSprite Parent
		{
			get { return (ConsumableSprite)base.Parent; }
		}

		public override UnityEngine.Sprite DisplayImage
		{
			get { return Parent.DisplayImage; }
		}

		public override int GetAbstractLevel()
		{
			return Parent.Rank;
		}

		//! A consumable has no state of its own.
		public override int PackData()
		{
			return 0;
		}

		public override void UnpackData( int packedData )
		{
		}
	}
}
