/*
 * Base for UI value converters. Each read of Output calls the subclass's Calculate, stores the
 * result in m_output and returns it. Assignments to Output are ignored.
 */
using UnityEngine;

namespace SonicDash.UI.Converters
{
    public abstract class ValueConverter<T> : MonoBehaviour
    {
        public T Output
        {
            get
            {
                m_output = Calculate();
                return m_output;
            }
            set
            {

            }
        }

        private T m_output = default(T);

        public abstract T Calculate();
    }
}
