using UnityEngine;

namespace SonicDash.UI
{
	/// <summary>
	/// The buttons that buy the sprite slots, one per slot; each shows only while its slot is
	/// locked.
	/// </summary>
	public class SpriteSlotLock : MonoBehaviour
	{
		[SerializeField]
		private GameObject[] m_slotButtons = new GameObject[ 3 ];

		private void OnEnable()
		{
			ReassessSlotButtons();
		}

		public void ReassessSlotButtons()
		{
			for ( int i = 0; i < m_slotButtons.Length; ++i )
			{
				if ( m_slotButtons[ i ] != null )
				{
					m_slotButtons[ i ].SetActive( !SpriteSlotImageSelector.IsThisSlotUnlocked( i ) );
				}
			}
		}
	}
}
