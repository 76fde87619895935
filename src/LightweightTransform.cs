/// <summary>
/// Holds a position and rotation as a serializable value. It can be copied from a Transform,
/// blended with Lerp or SmoothTowards, and written back with ApplyTo. Because it is a struct it is
/// copied on assignment, so SmoothTowards changes only the copy it is called on.
/// </summary>
[System.Serializable]
public struct LightweightTransform
{
	[UnityEngine.SerializeField]
	private UnityEngine.Vector3 m_location;
	[UnityEngine.SerializeField]
	private UnityEngine.Quaternion m_orientation;

	/// <summary>
	/// Chaining to this() zeroes both fields first, which a struct constructor needs before it may
	/// call property setters.
	/// </summary>
	public LightweightTransform(UnityEngine.Transform fromTransform) : this()
	{
		Location = fromTransform.position;
		Orientation = fromTransform.rotation;
	}

	public LightweightTransform(UnityEngine.Vector3 pos, UnityEngine.Quaternion rot) : this()
	{
		Location = pos;
		Orientation = rot;
	}

	public UnityEngine.Vector3 Location
	{
		get { return m_location; }
		set { m_location = value; }
	}

	public UnityEngine.Quaternion Orientation
	{
		get { return m_orientation; }
		set { m_orientation = value; }
	}

	public UnityEngine.Vector3 Forwards
	{
		get { return (Orientation * UnityEngine.Vector3.forward); }
	}

	public UnityEngine.Vector3 Right
	{
		get { return (Orientation * UnityEngine.Vector3.right); }
	}

	public UnityEngine.Vector3 Up
	{
		get { return (Orientation * UnityEngine.Vector3.up); }
	}

	public static LightweightTransform Lerp(LightweightTransform from, LightweightTransform to, float factor)
	{
		return new LightweightTransform(UnityEngine.Vector3.Lerp(from.Location, to.Location, factor), UnityEngine.Quaternion.Lerp(from.Orientation, to.Orientation, factor));
	}

	/// <summary>
	/// Moves at most maxPositionBlend units, e.g. from the origin toward (0,0,10) with 3 gives
	/// (0,0,3). snapRotation takes precedence over maxRotation, and a maxRotation of zero or less
	/// leaves the orientation as it is.
	/// </summary>
	public void SmoothTowards(LightweightTransform target, float maxPositionBlend, float maxRotation, bool snapRotation)
	{
		Location = UnityEngine.Vector3.MoveTowards(Location, target.Location, maxPositionBlend);

		if (snapRotation)
		{
			Orientation = target.Orientation;
		}
		else if (maxRotation > 0f)
		{
			Orientation = UnityEngine.Quaternion.RotateTowards(Orientation, target.Orientation, maxRotation);
		}
	}

	public void ApplyTo(UnityEngine.Transform t)
	{
		t.position = Location;
		t.rotation = Orientation;
	}
}
