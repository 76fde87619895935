using UnityEngine;
using SonicDash.Utils;
using System.Collections.Generic;

namespace SonicDash.UI
{
    /// <summary>
    /// Script that can have functions executed by animation.
    /// </summary>
    [AddComponentMenu("Boom UI/Events/Animatable Event")]
    public class AnimatableEvent : MonoBehaviour
    {
        #region local variables
        /// <summary>
        /// List of named events.
        /// </summary>
        [SerializeField]
        protected NamedUnityEvent[] m_namedEvents;
        #endregion

        /// <summary>
        /// Function to trigger event.
        /// </summary>
        /// <param name="eventName">Name of event to trigger.</param>
        public void TriggerEvent(string eventName)
        {
            // Null or empty names are ignored, so an animation event without a string does
            // nothing.
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }

            // Every entry with a matching name fires, so duplicate names invoke several events.
            for (int i = 0; i < m_namedEvents.Length; ++i)
            {
                if (m_namedEvents[i].m_eventName == eventName)
                {
                    m_namedEvents[i].m_event.Invoke();
                }
            }
        }
    }
}
