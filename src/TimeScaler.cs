using UnityEngine;

/// <summary>
/// 
/// This singleton object is responsible for affecting the current time scalar of the application,
/// regardless of whether Dash has lost delta time.
/// 
/// The system time scale is affected by two variables:-
/// 
///		1. TimeScaler.Game: This is used by such moments as the Tutorial and such like, to set in slow motion.
/// 
///		2. TimeScaler.Pause: This is used purely for pausing the game when requested.
/// 
/// </summary>
public class TimeScaler : MonoSingleton<TimeScaler>
{
	[SerializeField, Range(0.0f,4.0f)]
	private float m_systemScale		= 1.0f;
	
	[SerializeField, Range(0.0f,4.0f)]
	private float m_gamePlayScale	= 1.0f;

	private static float	s_gameScale	= 1.0f;
	private static float	s_pauseScale	= 1.0f;

	/// <summary>
	/// Set/Get for the timescale of the game.
	/// </summary>
	public static float Game
	{
		get
		{
			return s_gameScale;
		}
		
		set
		{
			s_gameScale = value;
			MonoSingleton<TimeScaler>.Instance.SetTimeScale();
		}
	}

	/// <summary>
	/// Set/Get for the timescale of the game, use this to pause the game.
	/// </summary>
	public static float Pause
	{
		get
		{
			return s_pauseScale;
		}
		
		set
		{
			s_pauseScale = value;
			MonoSingleton<TimeScaler>.Instance.SetTimeScale();
		}
	}

	/// <summary>
	/// Set/Get for the timescale that governs the game as a whole.
	/// </summary>
	public static float System
	{
		get
		{
			// Read through the singleton instance, which is available before Start has run.
			return MonoSingleton<TimeScaler>.Instance.m_systemScale;
		}
	}

	
	/// <summary>
	/// This function is called when the object becomes enabled and active.
	/// </summary>
	private void Start()
	{
		SetTimeScale();
	}

	/// <summary>
	/// This function is called every frame, after Update has been called on all scripts.
	/// </summary>
	private void LateUpdate ()
	{
		// Reapplied every frame so inspector changes to the serialized scales take effect.
		SetTimeScale();
	}

	/// <summary>
	/// Set the time scalar.
	/// </summary>
	private void SetTimeScale()
	{
		// Any factor at 0 stops time; for example system 1, game 0.5, pause 1, gameplay 1 gives
		// 0.5.
		Time.timeScale = m_systemScale * s_gameScale * s_pauseScale * m_gamePlayScale;
	}

	/// <summary>
	/// Reset the time scales to freeze the game.
	/// </summary>
	public static void FreezeGame()
	{
		// The scale is only stored here; it takes effect at the next SetTimeScale, at the latest
		// in LateUpdate.
		MonoSingleton<TimeScaler>.Instance.m_gamePlayScale = 0.0f;
	}

	/// <summary>
	/// Reset the time scales to unfreeze the game.
	/// </summary>
	public static void UnfreezeGame()
	{
		MonoSingleton<TimeScaler>.Instance.m_gamePlayScale = 1.0f;
	}
}
