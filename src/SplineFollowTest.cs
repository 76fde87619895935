using UnityEngine;
using SonicDash.Splines;

public class SplineFollowTest : MonoBehaviour
{
	/// <summary>
	/// The Sonic instance.
	/// </summary>
	public GameObject m_sonic;

	/// <summary>
	/// The spline that the game object will be moved along.
	/// </summary>
	public Spline m_theSpline;

	/// <summary>
	/// The spline tracker to use to move the game object.
	/// </summary>
	private Tracker m_splineTracker;

	/// <summary>
	/// The speed that Sonic should move along the spline at.
	/// </summary>
	public float m_speed = 2.0f;

	// Use this for initialization
	void Start()
	{
		// The tracker starts from the point on the spline nearest to where the object was placed.
		BaseSpline.SplinePosition nearestPointOnSpline = m_theSpline.FindNearestPointOnSpline(m_sonic.transform.position);

		m_splineTracker = new Tracker();
		m_splineTracker.Reset(nearestPointOnSpline);
		UpdateSonic();
	}
	
	// Update is called once per frame
	void Update()
	{
		// The speed is passed every frame as is, not scaled by frame time here.
		m_splineTracker.AdvanceAlongSpline(m_speed, null);
		UpdateSonic();
	}

	/// <summary>
	/// Updates the Sonic position and rotation.
	/// </summary>
	private void UpdateSonic()
	{
		Vector3 newPosition = Vector3.zero;
		Quaternion newRotation = Quaternion.identity;
		// Position and rotation start at zero and identity in case the tracker leaves them unset.
		m_splineTracker.GetTransform(ref newPosition, ref newRotation);
		m_sonic.transform.position = newPosition;
		m_sonic.transform.rotation = newRotation;
	}
}
