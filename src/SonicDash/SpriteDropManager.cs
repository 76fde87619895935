using System;
using UnityEngine;
using Lorsalio.Localisation;
using SonicDash.Constants;
using SonicDash.Inventory;

namespace SonicDash
{
	/// <summary>
	/// Hands out a free sprite every m_spriteDropRefreshTime seconds: when one comes due a sprite
	/// drop is put in the inbox, the clock restarts and "OnSpriteDropRefresh" is raised. The clock
	/// is the player state's LastSpriteDropRefresh.
	/// </summary>
	public class SpriteDropManager : MonoSingleton<SpriteDropManager>
	{
		[SerializeField]
		private float m_spriteDropRefreshTime = 28800f;

		[SerializeField]
		private string m_dropProductId = "SpriteDrop";

		public TimeSpan GetTimeUntilNextSpriteDrop()
		{
			HLTime.HLDateTime lastRefresh = PlayerState.Instance.LastSpriteDropRefresh;
			if ( lastRefresh == null )
			{
				return TimeSpan.Zero;
			}

			// Negative once the drop is due but Update has not handed it out yet.
			return lastRefresh.CurrentTime.AddSeconds( m_spriteDropRefreshTime ).Subtract( HLTime.GetCurrentTime().CurrentTime );
		}

		//! Brings the next drop closer by moving the clock's start back.
		public void DecreaseSpriteDropTime( TimeSpan time )
		{
			HLTime.HLDateTime lastRefresh = PlayerState.Instance.LastSpriteDropRefresh ?? HLTime.GetCurrentTime();

			using ( NonCriticalPlayerStateWriter writer = new NonCriticalPlayerStateWriter() )
			{
				writer.PlayerState.SetLastSpriteDropRefresh( new HLTime.HLDateTime( lastRefresh.CurrentTime.Subtract( time ), lastRefresh.IsTrustedTime ) );
			}
		}

		protected void Update()
		{
			if ( PlayerState.Instance == null || InboxManager.Instance == null )
			{
				return;
			}

			if ( PlayerState.Instance.LastSpriteDropRefresh == null )
			{
				// No clock yet: start it now without a drop.
				using ( NonCriticalPlayerStateWriter writer = new NonCriticalPlayerStateWriter() )
				{
					writer.PlayerState.SetLastSpriteDropRefresh( HLTime.GetCurrentTime() );
				}
				HLEventDispatch.GenerateEvent( EventNames.OnSpriteDropRefresh );
			}
			else if ( GetTimeUntilNextSpriteDrop() <= TimeSpan.Zero )
			{
				using ( PlayerStateWriter writer = new PlayerStateWriter( "Free Sprite Drop" ) )
				{
					InboxManager.Instance.AddItem( LanguageStringIdentifier.INBOX_SPRITE_DROP_TITLE, LanguageStringIdentifier.INBOX_SPRITE_DROP_DESC, m_dropProductId, 1, writer );
					writer.PlayerState.SetLastSpriteDropRefresh( HLTime.GetCurrentTime() );
				}
				HLEventDispatch.GenerateEvent( EventNames.OnSpriteDropRefresh );
			}
		}
	}
}
