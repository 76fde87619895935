/*
 * Serializable pairing of a name string with a UnityEvent for inspector editing.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace SonicDash.UI
{
    [Serializable()]
    public class NamedUnityEvent
    {
        public string m_eventName;
        public UnityEvent m_event;
    }
}
