/*
 * Two coroutines bracket a run. PerformSpriteLoading calls the inventory's StartRun, then walks
 * the slots' running sprites, and PerformSpriteUnloading calls EndRun. Event_StartRunning is
 * reached through the StartRunning event registered in Awake, and walks the same slots to raise
 * the player's usage stats.
 */
using System.Collections;
using UnityEngine;
using SonicDash.Analytics;
using SonicDash.Constants;
using SonicDash.Inventory;
using SonicDash.SpriteBehaviour;

namespace SonicDash.Sprites
{
	/// <summary>
	/// Readies the equipped sprites for a run and lets them go after it. Loading keeps them as
	/// the running sprites, fills their free revives and uses up the consumables (they leave the
	/// inventory and their slots); their use is counted once the run starts.
	/// </summary>
	public class SpriteLoader : Singleton<SpriteLoader>
	{
		private void Awake()
		{
			HLEventDispatch.RegisterInterest( EventNames.StartRunning, this );
		}

		private void OnDestroy()
		{
			HLEventDispatch.UnregisterAllInterests( this );
		}

		public IEnumerator PerformSpriteLoading()
		{
			SpriteInventory inventory = SpriteInventory.Instance;
			inventory.StartRun();

			// All consumable removals in the loop go through this one writer.
			using ( PlayerStateWriter writer = new PlayerStateWriter( "Sprites Taken On Run" ) )
			{
				for ( int slot = 0; slot < SpriteInventory.NumSlots; ++slot )
				{
					SpriteInstance sprite = inventory.GetRunningSpriteInSlot( slot );
					if ( sprite == null )
					{
						continue;
					}

					// Each run starts with the sprite's effect off.
					sprite.SetEffectActive( false );

					FreeReviveBehaviour freeRevive = sprite.Parent.GetComponent<FreeReviveBehaviour>();
					if ( freeRevive != null )
					{
						freeRevive.ResetRevives( sprite );
					}

					Telemetry.A10_SpriteUsed( sprite, Telemetry.A10_SpriteUsedType.Run );

					if ( sprite.Type == SpriteDefines.SpriteType.Consumable )
					{
						// The inventory index is looked up from the player state's slot mapping,
						// not taken from the slot number itself.
						inventory.Remove( PlayerState.Instance.GetSpriteInventoryIndexInSlot( slot ), writer );
					}
				}
			}

			// Waits one frame before the caller's coroutine goes on.
			yield return null;
		}

		public IEnumerator PerformSpriteUnloading()
		{
			SpriteInventory.Instance.EndRun();
			yield return null;
		}

		private void Event_StartRunning()
		{
			for ( int slot = 0; slot < SpriteInventory.NumSlots; ++slot )
			{
				SpriteInstance sprite = SpriteInventory.Instance.GetRunningSpriteInSlot( slot );
				if ( sprite == null )
				{
					continue;
				}

				PlayerStats.Instance.IncreaseStatBy( PlayerStats.GenericStat.UsedSprite, 1 );
				if ( sprite.Type == SpriteDefines.SpriteType.Durable )
				{
					PlayerStats.Instance.IncreaseStatBy( PlayerStats.GenericStat.UsedDurableSprite, 1 );
					// A durable sprite past its teen level counts as evolved. With the default
					// Level5 (index 4), index 5 and up, shown as level 6 and up, counts.
					if ( sprite.GetAbstractLevel() > (int)( (DurableSpriteInstance)sprite ).Parent.EvolveToTeenLevel )
					{
						PlayerStats.Instance.IncreaseStatBy( PlayerStats.GenericStat.UsedEvolvedSprite, 1 );
					}
				}
				else
				{
					PlayerStats.Instance.IncreaseStatBy( PlayerStats.GenericStat.UsedConsumableSprite, 1 );
				}
			}
		}
	}
}
