using UnityEngine;

/// <summary>
/// Simple component that destroys the GameObject it is attached to on update when m_destroyGameObject is set.
/// Attach this to any AB test object that may need to be destroyed by an override.
/// </summary>
public class ABGameObjectDestroyer : MonoBehaviour
{
    [SerializeField]
    private bool m_destroyGameObject;

    /// <summary>
    /// This is checked every frame, so an override that sets m_destroyGameObject removes the object
    /// on its next Update.
    /// </summary>
    private void Update()
    {
        if (m_destroyGameObject)
        {
            Destroy(gameObject);
        }
    }
}
