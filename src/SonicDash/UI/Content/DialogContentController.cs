using System;
using System.Collections.Generic;
using SonicDash.Events;
using UnityEngine;
using UnityEngine.Events;

namespace SonicDash.UI.Content
{
    [RequireComponent(typeof(ABTesting))]
    public class DialogContentController : MonoBehaviour
    {
        [SerializeField]
        private bool m_updateContentOnEnable;

        [SerializeField]
        private string m_contentToShow = "shadow";

        [SerializeField]
        private List<DialogContent> m_contentList;

        [SerializeField]
        private UnityEvent m_failSafeClosePage;
        
        /// <summary>
        /// Event that this dialog was generated with (could be null)
        /// </summary>
        private SonicDash.Events.Event m_currentEvent = null;

        /// <summary>
        /// One named content entry, with the events that show and hide it.
        /// </summary>
        [Serializable]
        public class DialogContent
        {
            [SerializeField]
            public string m_contentName = String.Empty;
            [SerializeField]
            public UnityEvent m_showContent;
            [SerializeField]
            public UnityEvent m_hideContent;
        }


        private void OnEnable()
        {
            // Applies the serialized default content every time the object is enabled, when that
            // option is set.
            if (m_updateContentOnEnable)
                SetContent(m_contentToShow);
        }

        /// <summary>
        /// Get the event that corresponds to this dialog
        /// </summary>
        public SonicDash.Events.Event CurrentEvent { get { return m_currentEvent; } }

        /// <summary>
        /// Actually sets the content and registers the event for possible payload
        /// </summary>
        /// <param name="contentId">The content to show</param>
        /// <param name="newEvent">The event that corresponds to this dialog (NULL is allowed)</param>
        public void SetContent(string contentId, SonicDash.Events.Event newEvent = null)
        {
            // A null or empty id leaves the content and m_currentEvent unchanged.
            if (!string.IsNullOrEmpty(contentId))
            {
                int targetObjectKey = -1;
                // Every non-matching entry is hidden. If names repeat, the last match wins and the
                // earlier ones stay neither shown nor hidden.
                for (int i = 0; i < m_contentList.Count; ++i)
                {
                    if (m_contentList[i].m_contentName.Equals(contentId))
                        targetObjectKey = i;
                    else
                        m_contentList[i].m_hideContent.Invoke();
                }

                if (targetObjectKey > -1)
                    m_contentList[targetObjectKey].m_showContent.Invoke();
                else
                    m_failSafeClosePage.Invoke();

                // The event is replaced even when the content was not found, and a null event
                // clears it.
                m_currentEvent = newEvent;
            }
        }
    }
}
