using System;
using System.Collections.Generic;
using UnityEngine;
using SonicDash.Constants;
using SonicDash.Sprites;

namespace SonicDash.Inventory
{
	/// <summary>
	/// The sprites the player owns and the three slots they are equipped in. Both live in the
	/// player state (SpriteInventoryState holds each sprite's definition and packed state,
	/// SpriteSlots the inventory index in each slot, -1 for none); this keeps the instances built
	/// from it and writes the whole inventory back on every change.
	/// When a run is loaded the equipped sprites are also kept as the running sprites, so a
	/// consumable still works (and shows in the run's results) after the run has used it up.
	/// </summary>
	public class SpriteInventory : MonoSingleton<SpriteInventory>
	{
		public const int NumSlots = 3;

		//! The slot a new profile starts with unlocked; the others are bought.
		[SerializeField]
		private int m_initialUnlockedSlot = 1;

		private List<SpriteInstance> m_sprites = new List<SpriteInstance>();
		private SpriteInstance[] m_runningSprites = new SpriteInstance[ NumSlots ];

		//! The slots unlocked in the player state (a new profile's first one, then those bought).
		public int NumUnlockedSlots
		{
			get
			{
				int unlocked = 0;
				for ( int slot = 0; slot < NumSlots; ++slot )
				{
					if ( PlayerState.Instance.GetSpriteSlotUnlocked( slot ) )
					{
						++unlocked;
					}
				}

				return unlocked;
			}
		}

		protected override void Awake()
		{
			base.Awake();

			HLEventDispatch.RegisterInterest( EventNames.PlayerStateCreated, this );
			HLEventDispatch.RegisterInterest( EventNames.PlayerStateLoadComplete, this );
		}

		private void OnDestroy()
		{
			HLEventDispatch.UnregisterAllInterests( this );
		}

		private void Event_PlayerStateCreated( PlayerStateWriter writer )
		{
			m_sprites.Clear();
			writer.PlayerState.SetSpriteInventory( m_sprites, new int[] { -1, -1, -1 } );
			writer.PlayerState.SetSpriteSlotUnlocked( m_initialUnlockedSlot, true );
		}

		private void Event_PlayerStateLoadComplete( PlayerState state )
		{
			m_sprites.Clear();
			for ( int i = 0; i < state.SpriteInventoryState.Count; ++i )
			{
				PackedSpriteState packed = state.SpriteInventoryState[ i ];
				SpriteInstance instance = CreateSpriteInstance( packed.Sprite );
				if ( instance != null )
				{
					instance.UnpackData( packed.PackedData );
					m_sprites.Add( instance );
				}
			}
		}

		//! The first equipped (or running) sprite that carries a T, with that sprite; null when none does.
		public T GetEquippedBehaviour<T>( out SpriteInstance spriteInstance ) where T : Component
		{
			for ( int slot = 0; slot < NumSlots; ++slot )
			{
				SpriteInstance sprite = GetSpriteInSlot( slot ) ?? GetRunningSpriteInSlot( slot );
				if ( sprite != null )
				{
					T behaviour = sprite.Parent.GetComponent<T>();
					if ( behaviour != null )
					{
						spriteInstance = sprite;
						return behaviour;
					}
				}
			}

			spriteInstance = null;
			return null;
		}

		//! Null when the database has no such sprite.
		public SpriteInstance CreateSpriteInstance( SpriteDefinition definition )
		{
			Sprites.Sprite sprite = SpriteDatabase.Instance.GetSprite( definition );
			return ( sprite != null ) ? sprite.CreateInstance() : null;
		}

		public SpriteInstance CreateRandomDurableSpriteInstance( DurableSprite.Level level )
		{
			DurableSpriteInstance instance = (DurableSpriteInstance)CreateRandomSpriteInstance( sprite => sprite.Type == SpriteDefines.SpriteType.Durable );
			if ( instance != null )
			{
				instance.SetLevel( level );
			}

			return instance;
		}

		public SpriteInstance CreateRandomConsumableSpriteInstance()
		{
			return CreateRandomSpriteInstance( sprite => sprite.Type == SpriteDefines.SpriteType.Consumable );
		}

		public SpriteInstance CreateRandomConsumableSpriteInstance( int rank )
		{
			return CreateRandomSpriteInstance( sprite => sprite is ConsumableSprite && ( (ConsumableSprite)sprite ).Rank == rank );
		}

		public SpriteInstance CreateRandomSpriteInstance()
		{
			return CreateRandomSpriteInstance( sprite => true );
		}

		//! Picks among the sprites enabled in game that match; null when none does.
		private SpriteInstance CreateRandomSpriteInstance( Predicate<Sprites.Sprite> match )
		{
			List<Sprites.Sprite> sprites = SpriteDatabase.Instance.GetSpritesEnabledInGame().FindAll( match );
			if ( sprites.Count == 0 )
			{
				return null;
			}

			return sprites[ UnityEngine.Random.Range( 0, sprites.Count ) ].CreateInstance();
		}

		//! A durable sprite is owned once: a second one is not added, and false is returned.
		public bool Add( SpriteInstance sprite, PlayerStateWriter writer )
		{
			if ( sprite.Type == SpriteDefines.SpriteType.Durable && Contains( sprite.Parent.Definition ) )
			{
				return false;
			}

			m_sprites.Add( sprite );
			Save( writer );
			return true;
		}

		//! Removes the sprite at an inventory index; slots holding it empty, later indices move down.
		public void Remove( int index, PlayerStateWriter writer )
		{
			if ( index < 0 || index >= m_sprites.Count )
			{
				return;
			}

			m_sprites.RemoveAt( index );

			int[] slots = (int[])PlayerState.Instance.SpriteSlots.Clone();
			for ( int i = 0; i < slots.Length; ++i )
			{
				if ( slots[ i ] == index )
				{
					slots[ i ] = -1;
				}
				else if ( slots[ i ] > index )
				{
					--slots[ i ];
				}
			}

			writer.PlayerState.SetSpriteInventory( m_sprites, slots );
		}

		public void ClearInventory( PlayerStateWriter writer )
		{
			m_sprites.Clear();
			writer.PlayerState.SetSpriteInventory( m_sprites, new int[] { -1, -1, -1 } );
		}

		//! Equips sprites: each entry is the inventory index for that slot, -1 for none.
		public void SetSpriteSlots( int[] slots, PlayerStateWriter writer )
		{
			writer.PlayerState.SetSpriteInventory( m_sprites, slots );
		}

		//! Writes every sprite's state and the current slots to the player state.
		public void Save( PlayerStateWriter writer )
		{
			writer.PlayerState.SetSpriteInventory( m_sprites, PlayerState.Instance.SpriteSlots );
		}

		//! -1 when no sprite of this definition is owned.
		public int FindFirstIndexOf( SpriteDefinition definition )
		{
			return m_sprites.FindIndex( sprite => sprite.Parent.Definition.Equals( definition ) );
		}

		public bool Contains( SpriteDefinition definition )
		{
			return FindFirstIndexOf( definition ) >= 0;
		}

		//! Null for an index outside the inventory, -1 (an empty slot) included.
		public SpriteInstance GetSprite( int index )
		{
			return ( index >= 0 && index < m_sprites.Count ) ? m_sprites[ index ] : null;
		}

		public DurableSpriteInstance GetSpriteAsDurable( int index )
		{
			return GetSprite( index ) as DurableSpriteInstance;
		}

		public SpriteInstance GetSpriteInSlot( int slot )
		{
			return GetSprite( PlayerState.Instance.GetSpriteInventoryIndexInSlot( slot ) );
		}

		public SpriteInstance GetRunningSpriteInSlot( int slot )
		{
			return ( slot >= 0 && slot < NumSlots ) ? m_runningSprites[ slot ] : null;
		}

		public int GetNumSprites()
		{
			return m_sprites.Count;
		}

		//! Keeps the sprites equipped now as the running sprites of the run being loaded.
		public void StartRun()
		{
			for ( int slot = 0; slot < NumSlots; ++slot )
			{
				m_runningSprites[ slot ] = GetSpriteInSlot( slot );
			}
		}

		//! Switches the running sprites' effects off; they stay as the last run's sprites (its
		//! results and snapshot read them) until the next run is loaded.
		public void EndRun()
		{
			for ( int slot = 0; slot < NumSlots; ++slot )
			{
				if ( m_runningSprites[ slot ] != null )
				{
					m_runningSprites[ slot ].SetEffectActive( false );
				}
			}
		}
	}
}
