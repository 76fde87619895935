/*
 * Plays a serialized AudioClip through UISoundEffectManager when Play is called, and on every
 * enable when m_playOnAwake is set; a null clip plays nothing.
 */
using UnityEngine;

public class UISoundEffect : MonoBehaviour
{
	#region Editor exposed variables

	[SerializeField] private AudioClip m_audioClip = null;
	[SerializeField] private bool m_playOnAwake = false;

	#endregion

	private void OnEnable()
	{
		if (m_playOnAwake)
		{
			Play();
		}
	}

	public void Play()
	{
		if (m_audioClip != null)
		{
            UISoundEffectManager.Instance.PlayAudioClip(m_audioClip);
		}
	}
}
