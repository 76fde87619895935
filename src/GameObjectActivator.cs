/// <summary>
/// Turns on the assigned GameObject when this component starts, and does nothing if none is
/// assigned.
/// </summary>
public class GameObjectActivator : UnityEngine.MonoBehaviour
{
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject m_objectToActivate;

	private void Start()
	{
		if (m_objectToActivate != null)
		{
			m_objectToActivate.SetActive(true);
		}
	}
}
