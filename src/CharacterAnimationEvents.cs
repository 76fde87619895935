/*
 * Switches between a ball form and a skeleton form by turning three serialized GameObjects on and
 * off, and passes freeze and transition-finished signals on to the Team singleton.
 */
using SonicDash.Player;
using UnityEngine;

public class CharacterAnimationEvents : MonoBehaviour
{
    [SerializeField] private GameObject m_ballObject;
    [SerializeField] private GameObject m_skeletonObject;
    [SerializeField] private GameObject m_faceObject;

    private void SwitchToBall()
    {
        if (m_ballObject != null)
        {
            m_ballObject.SetActive(true);
        }
        
        // The ball and face objects are null-checked but the skeleton object is not, so the
        // skeleton must be assigned in the inspector.
        m_skeletonObject.SetActive(false);
        if (m_faceObject != null)
        {
            m_faceObject.SetActive(false);
        }
    }

    private void SwitchToSkeleton()
    {
        if (m_ballObject != null)
        {
            m_ballObject.SetActive(false);
        }
        m_skeletonObject.SetActive(true);
        if (m_faceObject != null)
        {
            m_faceObject.SetActive(true);
        }
    }

    private void FreezeFrame()
    {
        MonoSingleton<Team>.Instance.FreezeGame();
    }

    private void FinishedTransitionAnim()
    {
        MonoSingleton<Team>.Instance.FinishedTransitionAnim();
    }
}
