/*
 * Destroys its GameObject m_delayBeforeDestroy seconds after Awake by invoking the private Destroy
 * method.
 */
using UnityEngine;

public class DestroyAfterTime : MonoBehaviour {

	[SerializeField] private float m_delayBeforeDestroy = 5;
	
	private void Awake() {
		Invoke("Destroy", m_delayBeforeDestroy);
	}
	
	private void Destroy() {
		Destroy(this.gameObject);
	}


}
