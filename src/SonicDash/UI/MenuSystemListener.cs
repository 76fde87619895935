/*
 * Relays MenuSystem opened and closed notifications to inspector-configured UnityEvents, only
 * while this component is enabled. OnEnable and OnDisable both access MenuSystem.Instance, so the
 * singleton must exist at those times.
 */
using UnityEngine;
using UnityEngine.Events;

namespace SonicDash.UI
{
    [AddComponentMenu("Boom UI/Events/Menu System Listener")]
    public class MenuSystemListener : MonoBehaviour 
    {
        [SerializeField]
        protected UnityEvent m_onMenuSystemOpened = new UnityEvent();
        [SerializeField]
        protected UnityEvent m_onMenuSystemClosed = new UnityEvent();

        protected void OnEnable()
        {
            MenuSystem.Instance.OnSystemOpened += MenuSystemOpenedHandler;
            MenuSystem.Instance.OnSystemClosed += MenuSystemClosedHandler;
        }

        protected void OnDisable()
        {
            // Removes the same named handlers that OnEnable added, so disabled listeners receive
            // nothing.
            MenuSystem.Instance.OnSystemOpened -= MenuSystemOpenedHandler;
            MenuSystem.Instance.OnSystemClosed -= MenuSystemClosedHandler;
        }

        void MenuSystemOpenedHandler()
        {
            m_onMenuSystemOpened.Invoke();
        }
        void MenuSystemClosedHandler()
        {
            m_onMenuSystemClosed.Invoke();
        }
    }
}
