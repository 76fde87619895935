/*
 * Pushes fog and track-bend values to global shader state every frame and drives an Animation
 * component whose clips are chosen by the track difficulty at the character. Clips are copied in
 * from a source Animation by StopAndRegenerate, their names are filtered by a difficulty suffix,
 * and Update plays a random match whenever the previous clip has ended. A ResetRunning event stops
 * playback and makes the next run's first clip start halfway through.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SonicDash;
using SonicDash.Player;
using SonicDash.Track;

[ExecuteInEditMode]
public class GlobalBendShader : MonoBehaviour
{
    public static GlobalBendShader Instance;

    public float DistanceOffset = 10.0f;

    public float HorizontalOffset = 0.0f;

    public float VerticalOffset = 0.0f;

    public float SpeedMultiplier = 1.0f;

    [SerializeField]
    Animation m_defaultAnim;

    /// <summary>
    /// Starts at 1, so clips ending in _1 or _X are used until Update sees another difficulty.
    /// </summary>
    int m_currentDiff = 1;
    List<string> m_allAnimationNames = new List<string>();
    List<string> m_currentDifficultyAnimationNames = new List<string>();

    Animation m_animator;
    bool m_firstAnimInRunStarted = false;

    bool m_trackBendSupportedOnDevice = true;

    public float FogStartDistance { get; set; }
    public float FogFadeDistance { get; set; }
    public Color FogColour { get; set; }

    // Use this for initialization
    void Start()
    {
        Instance = this;
        HLEventDispatch.RegisterInterest("ResetRunning", this, HLEventDispatch.Priority.Highest);
        
        m_animator = GetComponent<Animation>();
        StopAndRegenerate();

        m_trackBendSupportedOnDevice = SonicDash.SupportedFeatures.IsFeatureSupported(SonicDash.SupportedFeatures.FeatureType.TrackBendShader);

        // Default
        FogStartDistance = 60.0f;
        FogFadeDistance = 140.0f;
    }

    // Update is called once per frame
    void Update()
    {
        // The shader receives the reciprocal of the fade distance: with the default 140 the y
        // component is about 0.00714.
        Shader.SetGlobalVector("_FogParameters", new Vector4(FogStartDistance, 1.0f/FogFadeDistance, 0.0f, 0.0f));
        Shader.SetGlobalColor("_FogColor", FogColour);

        if (m_trackBendSupportedOnDevice)
        {
            Shader.EnableKeyword("TRACKBEND_ON");
            // z holds 1/DistanceOffset, e.g. 0.1 for the default 10.
            Shader.SetGlobalVector("_Bend", new Vector4(HorizontalOffset, VerticalOffset, 1.0f / DistanceOffset, 0.0f));
        }
        else
        {
            Shader.DisableKeyword("TRACKBEND_ON");
        }

        if (TracksManager.Instance == null || Team.Instance == null || Team.Instance.CurrentCharacter == null)
            return;

        int diff = TracksManager.Instance.GetDifficultyAtCharacterPoint();
        if (diff != m_currentDiff)
        {
            m_currentDiff = diff;
            GenerateClipsForDifficulty(m_currentDiff);
        }

        float speedMultiplier = SpeedMultiplier * Team.Instance.CurrentCharacter.MainTrackMovementController.SpeedMultiplier;
        // The character's speed scales the current clip, so the bend animation slows and stops
        // with the runner; a zero result also keeps a new clip from starting below.
        m_animator[m_animator.clip.name].speed = speedMultiplier;
        
        if (m_animator.isPlaying == false && speedMultiplier != 0.0f)
        {
            m_animator.Rewind();

            int index = UnityEngine.Random.Range(0, m_currentDifficultyAnimationNames.Count);
            m_animator.clip = m_animator.GetClip(m_currentDifficultyAnimationNames[index]);

            if (m_firstAnimInRunStarted == false)
            {
                // The first clip of a run starts at its midpoint, e.g. at 4 s of an 8 s clip;
                // Event_ResetRunning clears the flag for the next run.
                m_animator[m_animator.clip.name].time = m_animator[m_animator.clip.name].length * 0.5f;
                m_firstAnimInRunStarted = true;
            }

            m_animator.Play();
        }
    }

    /// <summary>
    /// Names are removed before the new clips are added so that clips from an earlier source don't
    /// remain; with no argument the serialized default Animation is copied, and the name list is
    /// then rebuilt from whatever the animator holds.
    /// </summary>
    public void StopAndRegenerate(Animation anim = null)
    {
        m_animator.Stop();

        foreach (string clip in m_allAnimationNames)
        {
            m_animator.RemoveClip(clip);
        }

        Animation source;
        if (anim != null)
            source = anim;
        else
            source = m_defaultAnim;

        if (source != null)
        {
            foreach (AnimationState clip in source)
            {
                m_animator.AddClip(source.GetClip(clip.name), clip.name);
            }
        }

        GenerateClipsNames();
    }

    void GenerateClipsForDifficulty(int difficulty)
    {
        string suffix = "_" + difficulty.ToString();
        string suffixNum = "_X";

        m_currentDifficultyAnimationNames.Clear();
        for (int i = 0; i < m_allAnimationNames.Count; i++)
        {
            if (m_allAnimationNames[i].EndsWith(suffix) || m_allAnimationNames[i].EndsWith(suffixNum))
                m_currentDifficultyAnimationNames.Add(m_allAnimationNames[i]);
        }

        // At least one clip must end in the difficulty suffix or _X, or this index has no element.
        m_animator.clip = m_animator.GetClip(m_currentDifficultyAnimationNames[0]);
    }

    void GenerateClipsNames()
    {
        m_allAnimationNames.Clear();
        foreach (AnimationState clip in m_animator)
        {
            m_allAnimationNames.Add(clip.name);
        }

        GenerateClipsForDifficulty(m_currentDiff);
    }

    private void Event_ResetRunning()
    { 
        m_animator.Stop();

        m_firstAnimInRunStarted = false;
    }
}
