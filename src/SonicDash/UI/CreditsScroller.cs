/*
 * Scrolls this object upward at m_scrollSpeed units per second while activated, and puts it back
 * at its start once the tracked y of its End child reaches 8. OnScreenActivated records the start
 * position and the End child's y, so it must run before scrolling starts.
 */
using UnityEngine;

namespace SonicDash.UI
{
    [AddComponentMenu("Boom UI/Navigation/Credits Scroller")]
    public class CreditsScroller : MonoBehaviour
    {       
        public float m_scrollSpeed = 1.0f;

        #region Private Variables

        private bool m_bActivated;
        private Vector3 m_originalPos;
        private float m_originalEndY;
        private float m_endY;

        #endregion // Private Variables

        public bool Activated
        {
            get { return m_bActivated; }
            set { m_bActivated = value; }
        }

        public void OnScreenActivated()
        {
            Activated = true;
            m_originalPos = this.gameObject.transform.position;
            // A child named End must exist, or reading its position fails.
            Transform tr = this.gameObject.transform.FindChild("End");
            m_originalEndY = m_endY = tr.position.y;
        }

        public void OnScreenDeactivated()
        {
            Activated = false;

            // Deactivating also restores the recorded start, so the next activation begins from
            // there.
            Reset();
        }

        private void Update() 
        {
            if (Activated)
            {
                float delta = m_scrollSpeed * Time.deltaTime;
                Vector3 p = this.gameObject.transform.position;
                p.y += delta;
                this.gameObject.transform.position = p;

                // The end y is advanced by the same amount instead of being read again, because
                // the child moves with this object.
                m_endY += delta;
                if (m_endY >= 8.0f)
                {
                    Reset();
                }
            }
        }

        private void Reset()
        {
            this.gameObject.transform.position = m_originalPos;
            m_endY = m_originalEndY;
        }
    }
}
