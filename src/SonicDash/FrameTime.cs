namespace SonicDash
{
	using SonicDash.UI;
	using UnityEngine;

	/// <summary>
	/// Handles limiting the game/menu framerate.
	/// </summary>
	public class FrameTime : MonoSingleton<FrameTime>
	{
		/// <summary>
		/// Game target frame rate.
		/// </summary>
		private int m_gameFrameRate;

		/// <summary>
		/// Menu target frame rate.
		/// </summary>
		private int m_menuFrameRate;
		
		/// <summary>
		/// Registers interests with the event dispatch system.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			
			// Rates are chosen before the menu events are registered, so the first menu open or
			// close already has values to apply.
			this.ResetTargetFrameRates();
			
			HLEventDispatch.RegisterInterest( "MenuSystemOpened", this );
			HLEventDispatch.RegisterInterest( "MenuSystemClosed", this );
		}
		
		/// <summary>
		/// Apply the provided target frame rate.
		/// </summary>
		/// <param name="frameRate">Target frame rate.</param>
		private void ApplyTargetFrameRate( int frameRate )
		{
			Application.targetFrameRate = frameRate;
		}
		
		/// <summary>
		/// Applies target menu frame rate.
		/// </summary>
		private void Event_MenuSystemOpened()
		{
			this.ApplyTargetFrameRate( this.m_menuFrameRate );
		}
		
		/// <summary>
		/// Applies target game frame rate.
		/// </summary>
		private void Event_MenuSystemClosed()
		{
			this.ApplyTargetFrameRate( this.m_gameFrameRate );
		}
		
		/// <summary>
		/// Determines target game/menu frame rate on current device and applies it.
		/// </summary>
		public void ResetTargetFrameRates()
		{
			// Check if we are running on a high-end or low-end device
			if (SupportedFeatures.IsFeatureSupported(SupportedFeatures.FeatureType.Target60FPS))
			{
				this.m_gameFrameRate = 60;
			}
			else
			{
				this.m_gameFrameRate = 30;
			}

			// GameFlow.Awake() has encoded Time.fixedDeltaTime to match the target game frame rate, but the iOS MainPlayer.cs overrides Time.fixedDeltaTime (hardcoded to 30fps).
			// We need to reapply the correct fixedDeltaTime.
			Time.fixedDeltaTime = 1f / this.m_gameFrameRate;
			
			// Menus always target 30 fps, whatever the device can reach in game.
			this.m_menuFrameRate = 30;
			
			// Applies the rate that fits the current menu state instead of waiting for the next
			// open or close event.
			if( MenuSystem.Instance.IsOpen )
			{
				this.ApplyTargetFrameRate( this.m_menuFrameRate );
			}
			else
			{
				this.ApplyTargetFrameRate( this.m_gameFrameRate );
			}
		}
		
		/// <summary>
		/// Hard override the target game/menu frame rates to the provided value.
		/// </summary>
		/// <param name="frameRate">Target frame rate.</param>
		public void DebugOverrideTargetFrameRates( int frameRate )
		{
			// Both rates take the value until ResetTargetFrameRates runs again; fixedDeltaTime is
			// left unchanged.
			this.m_menuFrameRate = this.m_gameFrameRate = frameRate;
			this.ApplyTargetFrameRate( frameRate );
		}
	}
}
