/*
 * Awake hides the object after recording whether it was active. SetDebugObjectActive(true) shows
 * it only if that record is set; passing false records the current state and hides it.
 */
using UnityEngine;

namespace SonicDash.DebugToggle
{
	public class DebugToggler : MonoBehaviour
	{
		bool m_enableOnActivate = false;

		private void Awake()
		{
			m_enableOnActivate = gameObject.activeSelf;
			gameObject.SetActive( false );
		}

		public void SetDebugObjectActive( bool isActive )
		{
			if ( isActive )
			{
				if ( m_enableOnActivate )
				{
					gameObject.SetActive( true );
				}
			}
			else
			{
				m_enableOnActivate = gameObject.activeSelf;
				gameObject.SetActive( false );
			}
		}
	}
}
