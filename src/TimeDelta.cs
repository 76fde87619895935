using UnityEngine;

/// <summary>
/// This class provides access to convenient time delta properties
/// </summary>
public class TimeDelta : MonoBehaviour
{
	private static float	s_maximumTimeStep = 0.1f;
	private static float	s_timeDelta;
	private static float	s_previousTime;

	/// <summary>
	/// Gets the time delta using the independent (max dt 0.1s) time delta provided by this class.
	/// </summary>
	/// <value>
	/// The time delta in seconds.
	/// </value>
	public static float Independent
	{
		get
		{
			return s_timeDelta;
		}
	}

	/// <summary>
	/// Gets the time delta since the last frame.
	/// </summary>
	/// <value>
	/// The time delta in seconds.
	/// </value>
	public static float Delta
	{
		get
		{
			return Time.deltaTime;
		}
	}

	/// <summary>
	/// Gets the time delta since the last physics event.
	/// </summary>
	/// <value>
	/// The time delta in seconds.
	/// </value>
	public static float Fixed
	{
		get
		{
			return Time.fixedDeltaTime;
		}
	}


	/// <summary>
	/// Called on the first frame of a scene (start). 
	/// Unity scene will call this after Awake() method call for all instances of a MonoBehaviour class.
	/// </summary>
	public void Start()
	{
		s_timeDelta = 0;
		// Starting from the current real time keeps the first frame's step from covering the whole
		// load time.
		s_previousTime = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// Called every frame, if the MonoBehaviour is enabled.
	/// The delta time is calculated using the real time. THIS DELTA IS NOT AFFECTED BY TIME.TIMESCALE but is 
	/// affected by the TimeScaler.System variable.
	/// </summary>
	public void Update()
	{
		float timenow = Time.realtimeSinceStartup;
		// Uses real time so the step keeps going when Time.timeScale is 0; only the system scale
		// applies.
		s_timeDelta = (timenow - s_previousTime) * TimeScaler.System;

		// Clamped to 0 to 0.1 s: a two-second stall gives 0.1, and a negative scale gives 0.
		s_timeDelta = Mathf.Clamp(s_timeDelta, 0.0f, s_maximumTimeStep);

		s_previousTime = timenow;
	}
}
