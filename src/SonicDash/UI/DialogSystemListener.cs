/*
 * Relays DialogSystem opened and closed notifications to inspector-configured UnityEvents. It
 * subscribes in OnEnable and unsubscribes in OnDisable, so the events only fire while this
 * component is enabled. Both methods access DialogSystem.Instance, so the singleton must exist at
 * those times.
 */
using UnityEngine;
using UnityEngine.Events;

namespace SonicDash.UI
{
    [AddComponentMenu("Boom UI/Events/Dialog System Listener")]
    public class DialogSystemListener : MonoBehaviour 
    {
        [SerializeField]
        protected UnityEvent m_onDialogSystemOpened = new UnityEvent();
        [SerializeField]
        protected UnityEvent m_onDialogSystemClosed = new UnityEvent();

        protected void OnEnable()
        {
            DialogSystem.Instance.OnSystemOpened += DialogSystemOpenedHandler;
            DialogSystem.Instance.OnSystemClosed += DialogSystemClosedHandler;
        }

        protected void OnDisable()
        {
            // Named handler methods are used so that -= removes exactly the delegates added in
            // OnEnable.
            DialogSystem.Instance.OnSystemOpened -= DialogSystemOpenedHandler;
            DialogSystem.Instance.OnSystemClosed -= DialogSystemClosedHandler;
        }

        void DialogSystemOpenedHandler()
        {
            m_onDialogSystemOpened.Invoke();
        }
        void DialogSystemClosedHandler()
        {
            m_onDialogSystemClosed.Invoke();
        }
    }
}
