using UnityEngine;

namespace SonicDash.UI
{
    /// <summary>
    /// Copies a source member (a page's read-only property, a converter's Output) into a target
    /// member (a Text's text, an Image's sprite) each frame while enabled, and on UpdateTarget.
    /// </summary>
    public class PropertyBinding : MonoBehaviour
    {
        [SerializeField]
        private PropertyReference m_source;
        [SerializeField]
        private PropertyReference m_target;

        public PropertyReference Source
        {
            get { return m_source; }
            set { m_source = value; }
        }

        public PropertyReference Target
        {
            get { return m_target; }
            set { m_target = value; }
        }

        public void UpdateTarget()
        {
            if (m_source != null && m_target != null && m_source.isValid && m_target.isValid)
            {
                m_target.Set(m_source.Get());
            }
        }

        private void OnEnable()
        {
            UpdateTarget();
        }

        private void LateUpdate()
        {
            UpdateTarget();
        }
    }
}
