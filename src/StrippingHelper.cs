/*
 * Holds only private field declarations of engine and game component types, giving each of those
 * types a reference from this class. It defines no methods and assigns nothing.
 */
using UnityEngine;

using SonicDash.Audio; 
using SonicDash.Particles;
using SonicDash.Player.Components;
using SonicDash.UI.Content;

public class StrippingHelper : MonoBehaviour
{

    //unite to stop stripping
    private AnimatorClipInfo m_tAnimatorClipInfo;
    facecamera m_Ifacecamera;
    Projector m_IProjector;
    ParticleActivation m_IParticleActivation;
    ParticleInhibitor m_IParticleInhibitor;
    AudioActivation m_IAudioActivation;
    CharacterShadow m_ICharacterShadow;
    CharacterAnimationEvents m_ICharacterAnimationEvents;
    MusicChangeController m_ICMusicChangeController;
    /// <summary>
    /// These fields cover the built-in audio source and filter components alongside the game's own
    /// audio classes.
    /// </summary>
    AudioSource m_ICAudioSource;
    AudioEchoFilter m_ICAudioEchoFilter;
    AudioReverbFilter m_ICAudioReverbFilter;
    TrailRenderer m_ITrailRenderer;
    AnimatorOverrideController m_IAnimatorOverrideController;
    TeamSwapCharacterInformation m_ITeamSwapCharacterInformation;
    TeamSwapInformation m_ITeamSwapInformation;
    CharacterSwapController m_ICharacterSwapController;
}
