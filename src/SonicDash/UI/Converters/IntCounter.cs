/*
 * Animates an integer from a start value to an end value over m_counterDuration seconds.
 * StartCounter runs a coroutine that advances m_time each frame, while Calculate derives the
 * current number from m_time whenever Output is read. Start and end come from property references
 * when they are valid, otherwise from the inspector defaults. SkipCounter jumps to the end.
 * ResetCounter clears m_time, which a finished run leaves at the duration, so a new run without it
 * ends at once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace SonicDash.UI.Converters
{
    [AddComponentMenu("Boom UI/Converters/Integer Counter")]
    public class IntCounter : ValueConverter<int>
    {
        [SerializeField]
        private int m_defaultStartValue;
        [SerializeField]
        private int m_defaultEndValue = 100;
        [SerializeField]
        private PropertyReference m_startValue;
        [SerializeField]
        private PropertyReference m_endValue;
        [SerializeField]
        private PropertyReference m_midValue;
        [SerializeField]
        private float m_counterDuration = 1.0f;
        [SerializeField]
        private UnityEvent m_onFinished = new UnityEvent();
        [SerializeField]
        private UnityEvent m_onMidValueReached = new UnityEvent();

        private float m_time;
        private bool m_skip;
        

        public void StartCounter()
        {
            StartCoroutine(DoStartCounter());
        }

        public void ResetCounter()
        {
            m_time = 0;
            m_skip = false;
        }

        public void SkipCounter()
        {
            m_skip = true;
        }

        public override int Calculate()
        {
            int startValue = m_startValue.isValid ? (int)m_startValue.Get() : m_defaultStartValue;
            int endValue = m_endValue.isValid ? (int)m_endValue.Get() : m_defaultEndValue;
            // Example: start 0, end 100, duration 1 and m_time 0.25 give Lerp 25, which rounds to
            // 25. Lerp clamps t to the range 0 to 1.
            int retVal = Mathf.RoundToInt(Mathf.Lerp(startValue, endValue, m_time / m_counterDuration));

            return retVal;
        }

        private IEnumerator DoStartCounter()
        {
            // Reading Output recalculates it, so this holds the value before the first step.
            int prevOutput = Output;
            while (m_time < m_counterDuration)
            {
                if (m_skip)
                {
                    // Jumps straight to the end. The loop exits after this frame, and the
                    // mid-value check and m_onFinished still run.
                    m_time = m_counterDuration;
                    m_skip = false;
                }
                else
                {
                    // Clamped to the duration so the last frame lands exactly on the end value.
                    m_time = Mathf.Min(m_time + TimeDelta.Independent, m_counterDuration);
                }

                if (m_midValue.isValid)
                {
                    int newOutput = Output;
                    // Fires when the value reaches or crosses the midpoint between two frames.
                    // Both bounds are inclusive, so a frame that stays on the midpoint value also
                    // passes the test.
                    if (prevOutput <= (int)m_midValue.Get() && newOutput >= (int)m_midValue.Get())
                    {
                        m_onMidValueReached.Invoke();
                    }
                    prevOutput = newOutput;
                }

                yield return null;
            }

            // Runs after a skip too. It is not reached if the coroutine is stopped, for example
            // when the GameObject is deactivated.
            m_onFinished.Invoke();
        }
    }
}
