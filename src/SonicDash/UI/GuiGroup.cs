/*
 * Drives a CanvasGroup-based UI group through four states: Hidden, Opening, Showing and Closing.
 * Show and Hide set the in-between state, stop running coroutines and fire their events. They then
 * finish either through the transition object that GetTransition returns or, when it returns null,
 * after a wait of m_showDuration or m_hideDuration. Completion sets Showing or Hidden, toggles
 * interactability and m_objectsToActivate, and fires the completion events. Subclasses override
 * GetTransition and the completion hooks to add behaviour.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

namespace SonicDash.UI
{
    [AddComponentMenu("Boom UI/Other/GUI Group")]
    [RequireComponent(typeof(CanvasGroup))]
    public class GuiGroup : MonoBehaviour
    {
        private enum State 
        {
            Hidden,
            Opening,
            Showing,
            Closing
        }

        [SerializeField]
        protected float m_showDuration;
        [SerializeField]
        [Tooltip("The time after which it is safe to hide all group objects")]
        protected float m_hideDuration;
        [SerializeField]
        [Tooltip("Whether group elements should be interactable as soon as the show animation starts playing")]
        protected bool m_immediatelyInteractable;
        [SerializeField]
        public UnityEvent m_onShow = new UnityEvent();
        [SerializeField]
        public UnityEvent m_onShowComplete = new UnityEvent();
        [SerializeField]
        public UnityEvent m_onHide = new UnityEvent();
        [SerializeField]
        public UnityEvent m_onHideComplete = new UnityEvent();
        [SerializeField]
        public List<GameObject> m_objectsToActivate = new List<GameObject>();

        private CanvasGroup m_canvasGroup;
        /// <summary>
        /// Starts as Hidden. IsTranstioning, IsShowing, IsHidden and IsClosing all read this one
        /// field.
        /// </summary>
        private State m_state = State.Hidden;

        public CanvasGroup PageCanvasGroup
        {
            get
            {
                return m_canvasGroup;
            }
        }

        public float ShowDuration
        {
            get
            {
                return m_showDuration;
            }
        }

        public float HideDuration
        {
            get
            {
                return m_hideDuration;
            }
        }

        public bool IsTranstioning
        {
            get
            {
                return (m_state == State.Closing || m_state == State.Opening);
            }
        }

        public bool IsShowing
        {
            get
            {
                return m_state == State.Showing;
            }
        }

        public bool IsHidden
        {
            get
            {
                return m_state == State.Hidden;
            }
        }

        public bool IsClosing
        {
            get
            {
                return m_state == State.Closing;
            }
        }

        protected virtual void Awake()
        {
            // SetInteractable depends on this cached component, so subclasses that override Awake
            // must call the base method.
            m_canvasGroup = GetComponent<CanvasGroup>();
        }

        [HideInInspector]
        public virtual void Show(object parameters)
        {
            // The state is set first, so m_onShow listeners already see Opening.
            m_state = State.Opening;
            // On the timed path this cancels a pending DoHideComplete. A Show during a hide
            // therefore never reaches HideComplete, and the objects stay active.
            StopAllCoroutines();

            if (m_immediatelyInteractable)
            {
                // Otherwise interactability waits for ShowComplete.
                SetInteractable(true);
            }

            SetObjectsActive(true);

            m_onShow.Invoke();

            MenuBloomTransition.Instance.FinishTransition();

            //If there is a transition available - use it otherwise do the coroutine
            if (GetTransition() != null)
            {
                // The callback runs ShowComplete, so the transition object decides when the state
                // becomes Showing.
                GetTransition().StartTransitionIn(this, () => { ShowComplete(); } );
            }
            else
            {
                StartCoroutine(DoShowComplete());
            }
        }
        
        [HideInInspector]
        public virtual void Hide()
        {
            m_state = State.Closing;
            StopAllCoroutines();

            m_onHide.Invoke();

            // Input is blocked when hiding starts, not when it ends, so taps during the close
            // animation are ignored.
            SetInteractable(false);

            //If there is a transition available - use it otherwise do the coroutine
            if (GetTransition() != null)
            {
                GetTransition().StartTransitionOut(this, () => { HideComplete(); } );
            }
            else
            {
                StartCoroutine(DoHideComplete());
            }
        }

        public void SetInteractable(bool interactable)
        {
            m_canvasGroup.interactable = interactable;
        }

        public virtual void Close()
        {
            Hide();
        }

        /// <summary>
        /// Showing is set before m_onShowComplete fires, so listeners see the final state.
        /// </summary>
        protected virtual void ShowComplete()
        {
            m_state = State.Showing;
            if (!m_immediatelyInteractable)
            {
                SetInteractable(true);
            }
            m_onShowComplete.Invoke();
        }

        protected IEnumerator DoShowComplete()
        {
            // With a zero or negative duration there is no yield, so ShowComplete runs at once
            // inside Show's StartCoroutine call.
            if(m_showDuration > 0.0f)
            {
                yield return StartCoroutine(Utilities.WaitForRealSeconds(m_showDuration));
            }

            ShowComplete();
        }

        protected virtual void HideComplete()
        {
            // Objects are turned off and m_onHideComplete fires before the state becomes Hidden,
            // so those listeners still see Closing.
            SetObjectsActive(false);

            m_onHideComplete.Invoke();

            m_state = State.Hidden;
        }
        
        protected IEnumerator DoHideComplete()
        {
            if(m_hideDuration > 0.0f)
            {
                yield return StartCoroutine(Utilities.WaitForRealSeconds(m_hideDuration));
            }

            HideComplete();
        }

        protected void SetObjectsActive(bool active)
        {
            // Null entries are skipped, so unassigned or destroyed objects in the list cause no
            // error.
            for(int i = 0; i < m_objectsToActivate.Count; ++i)
            {
                if(m_objectsToActivate[i] != null)
                {
                    m_objectsToActivate[i].SetActive(active);
                }
            }
        }

        protected virtual GuiPageTransition GetTransition()
        {
            // Null by default, which sends Show and Hide down the timed coroutine path.
            return null;
        }
    }
}
