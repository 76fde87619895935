/*
 * Invokes the serialized event after m_delayTime seconds from a coroutine that waits through
 * Utilities.WaitForRealSeconds. With a zero or negative delay there is no yield, so the event
 * fires during Trigger itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using SonicDash.Audio;

namespace SonicDash.UI
{
    [AddComponentMenu("Boom UI/Events/Delayed Event")]
    public class DelayedUnityEvent : MonoBehaviour
    {
        [SerializeField]
        private float m_delayTime = 0f;
        [SerializeField]
        private UnityEvent m_event = new UnityEvent();

        public void Trigger()
        {
            // Each call starts its own coroutine, so repeated triggers each fire once.
            StartCoroutine(DoTrigger());
        }

        System.Collections.IEnumerator DoTrigger()
        {
            if (m_delayTime > 0.0f)
            {
                yield return StartCoroutine(Utilities.WaitForRealSeconds(m_delayTime));
            }
            m_event.Invoke();
        }
    }
}
