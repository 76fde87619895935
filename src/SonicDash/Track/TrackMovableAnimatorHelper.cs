using UnityEngine;

namespace SonicDash.Track
{
	public class TrackMovableAnimatorHelper : MonoBehaviour
    {
		TrackMovable m_tMovable;

		/// <summary>
		/// Used the event StartMoving that was added as TrackMovableAnimatorHelper.StartMoving to an animation clip.
		/// </summary>
		public void StartMoving()
        {
			if (m_tMovable != null)
			{
				m_tMovable.HaveConfirmation = true;
			}
		}

		void Start()
        {
			// Expects TrackMovable on the direct parent. Without it, StartMoving does nothing.
			m_tMovable = transform.parent.GetComponent<TrackMovable>();
		}
	}
}
