using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.Events
{
	/// <summary>
	/// One marker on an event's progress bar; shows the (one-based) number of its reward.
	/// </summary>
	public class EventRewardProgressMarker : MonoBehaviour
	{
		[SerializeField] private Text m_indexText;

		private int m_rewardIndex;

		public int RewardIndex
		{
			get { return m_rewardIndex; }
			set
			{
				m_rewardIndex = value;
				if (m_indexText != null)
				{
					m_indexText.text = value.ToString();
				}
			}
		}
	}
}
