using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Propagates <c>OnEnable</c> and <c>OnDisable</c> Messages to all attached <code>UnityEvents</code>
/// </summary>
public class MonoBehaviourEvents : MonoBehaviour
{
    [SerializeField]
    private UnityEvent m_onEnable = new UnityEvent();
    [SerializeField]
    private UnityEvent m_onDisable = new UnityEvent();

    protected void OnEnable()
    {
        m_onEnable.Invoke();
    }

    protected void OnDisable()
    {
        m_onDisable.Invoke();
    }
}
