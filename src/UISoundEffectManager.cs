/*
 * Singleton that plays each clip as a one-shot on a single serialized AudioSource; nothing plays
 * if no source is assigned.
 */
using UnityEngine;

public class UISoundEffectManager : MonoSingleton<UISoundEffectManager>
{
    [SerializeField] private AudioSource m_audioSource = null;

    public void PlayAudioClip(AudioClip clip)
    {
        if (m_audioSource != null)
        {
            m_audioSource.PlayOneShot(clip);
        }
    }
}
