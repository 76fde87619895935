using System;
using UnityEngine;

namespace SonicDash.Utils
{
    /// <summary>
    /// Steps through an AnimationCurve using scaled frame time. The curve needs at least one key.
    /// </summary>
    public class CurveRunner
    {
        public CurveRunner(AnimationCurve pattern)
        {
            m_pattern = pattern;

            // The end time is the time of the final keyframe.
            Keyframe endKeyFrame = pattern[pattern.length - 1];
            m_endTime = endKeyFrame.time;
            // Example: a last key at 2 s gives 0.5, so Progress is 0.25 at 0.5 s in.
            m_oneOverEndTime = 1.0f/m_endTime; // OPTIMISATION: Avoid per-frame divide.
        }
        public CurveRunner(AnimationCurve pattern, float clampEndFrameValue) : this(pattern)
        {
            // Keyframe is a struct, so the changed copy is written back into the curve.
            Keyframe endKeyFrame = pattern[pattern.length - 1];
            endKeyFrame.value = clampEndFrameValue;
            pattern.MoveKey(pattern.length - 1, endKeyFrame);
        }

        public CurveRunner(AnimationCurve pattern, float clampStartFrameValue, float clampEndFrameValue) : this(pattern, clampEndFrameValue)
        {
            Keyframe startKeyFrame = pattern[0];
            startKeyFrame.value = clampStartFrameValue;
            pattern.MoveKey(0, startKeyFrame);
        }

        public bool Finished
        {
            get
            {
                return m_currentTime >= m_endTime;
            }
        }

        public float Progress
        {
            get
            {
                return m_currentTime * m_oneOverEndTime;
            }
        }

        /// <summary>
        /// Any start time is accepted, including one past the end.
        /// </summary>
        public void Reset(float startTime)
        {
            // Set to 0 for most reset scenarios.
            m_currentTime = startTime;
        }

        /// <summary>
        /// Uses Time.deltaTime, so the runner slows or stops with Time.timeScale.
        /// </summary>
        public void Update()
        {
            // Keep track of when we started. We also don't want Time.time, since it has an arbitrary start.
            m_currentTime += Time.deltaTime;
        }

        public float Evaluate()
        {
            // Past the last key, the value follows the curve's post-wrap mode.
            return m_pattern.Evaluate(m_currentTime);
        }

        /// <summary>
        /// Mirrors time about the end, e.g. 0.5 s into a 2 s curve becomes 1.5 s.
        /// </summary>
        public void Invert()
        {
            // When running the curve backwards, we want to end at 0.
            m_currentTime = m_endTime - m_currentTime;
        }

        // Accessors for debug and monitoring tools.
        public float GetTime()
        {
            return m_currentTime;
        }

        public float GetDuration()
        {
            return m_endTime;
        }

        private AnimationCurve m_pattern;
        private float m_currentTime = 0.0f;
        private float m_oneOverEndTime = 0.0f;
        private float m_endTime = 0.0f;
    }
}
