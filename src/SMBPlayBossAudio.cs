/*
 * Plays an optional audio clip through the current boss's effects controller when the animator
 * enters the state, and another when it leaves it.
 */
using UnityEngine;
using SonicDash.Boss;

public class SMBPlayBossAudio : StateMachineBehaviour
{
    [SerializeField]
    private AudioClip m_playOnEnterAudioClip;
    [SerializeField]
    private AudioClip m_playOnExitAudioClip;
    
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Either clip may be left unassigned in the inspector; a null clip skips playback for that
        // transition.
        if (m_playOnEnterAudioClip != null)
        {
            BossLoader.Instance.CurrentBoss.EffectsController.PlayAudioFromAnimationStateMachine(m_playOnEnterAudioClip);
        }
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (m_playOnExitAudioClip != null)
        {
            BossLoader.Instance.CurrentBoss.EffectsController.PlayAudioFromAnimationStateMachine(m_playOnExitAudioClip);
        }
    }
}
