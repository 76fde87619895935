// Stand-in for the engine: AnimationCurve, keys joined by cubic Hermite segments; before the first key and after the last the value is held (the default clamp wrap).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve : IEquatable<AnimationCurve>
    {
        private Keyframe[] m_Keys;

        public AnimationCurve()
        {
            m_Keys = new Keyframe[0];
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        /// A copy of the keys, sorted by time; setting replaces them all (they are sorted by time).
        public Keyframe[] keys
        {
            get { return (Keyframe[])Keys.Clone(); }
            set
            {
                Keyframe[] copy = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                // Stable sort by time.
                Keyframe[] sorted = new Keyframe[copy.Length];
                int[] order = new int[copy.Length];
                for (int i = 0; i < order.Length; i++)
                    order[i] = i;
                Array.Sort(order, (p, q) =>
                {
                    int c = copy[p].time.CompareTo(copy[q].time);
                    return c != 0 ? c : p.CompareTo(q);
                });
                for (int i = 0; i < order.Length; i++)
                    sorted[i] = copy[order[i]];
                m_Keys = sorted;
            }
        }

        public int length { get { return Keys.Length; } }

        /// A copy of the key at index; changing it does not change the curve.
        public Keyframe this[int index]
        {
            get { return Keys[index]; }
        }

        private Keyframe[] Keys
        {
            get
            {
                if (m_Keys == null)
                    m_Keys = new Keyframe[0];
                return m_Keys;
            }
        }

        /// The curve's value at time: held at the first key's value before it and the last key's
        /// after it, 0 for a curve with no keys.
        public float Evaluate(float time)
        {
            Keyframe[] k = Keys;
            if (k.Length == 0)
                return 0f;
            if (k.Length == 1 || time <= k[0].time)
                return k[0].value;
            if (time >= k[k.Length - 1].time)
                return k[k.Length - 1].value;

            // Last key whose time is not after 'time'.
            int lo = 0;
            int hi = k.Length - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (k[mid].time <= time)
                    lo = mid;
                else
                    hi = mid;
            }
            return EvaluateSegment(k[lo], k[hi], time);
        }

        private static float EvaluateSegment(Keyframe k0, Keyframe k1, float time)
        {
            float dt = k1.time - k0.time;
            if (dt <= 0f)
                return k1.value;
            float m0 = k0.outTangent;
            float m1 = k1.inTangent;
            if (float.IsInfinity(m0) || float.IsInfinity(m1) || float.IsNaN(m0) || float.IsNaN(m1))
                return k0.value;

            float t = (time - k0.time) / dt;
            float t2 = t * t;
            float t3 = t2 * t;
            float h00 = 2f * t3 - 3f * t2 + 1f;
            float h10 = t3 - 2f * t2 + t;
            float h01 = -2f * t3 + 3f * t2;
            float h11 = t3 - t2;
            return h00 * k0.value + h10 * dt * m0 + h01 * k1.value + h11 * dt * m1;
        }

        /// Inserts the key in time order and returns its index, or -1 when a key already has that time.
        public int AddKey(Keyframe key)
        {
            List<Keyframe> list = new List<Keyframe>(Keys);
            int index = 0;
            while (index < list.Count && list[index].time < key.time)
                index++;
            if (index < list.Count && list[index].time == key.time)
                return -1;
            list.Insert(index, key);
            m_Keys = list.ToArray();
            return index;
        }

        /// Adds a key whose tangents follow the slope between its neighbours (flat at either end).
        public int AddKey(float time, float value)
        {
            int index = AddKey(new Keyframe(time, value));
            if (index < 0)
                return index;
            Keyframe[] k = m_Keys;
            if (index > 0 && index < k.Length - 1)
            {
                float slope = (k[index + 1].value - k[index - 1].value) / (k[index + 1].time - k[index - 1].time);
                k[index].inTangent = slope;
                k[index].outTangent = slope;
            }
            return index;
        }

        /// Replaces the key at index and returns its new index after re-sorting.
        public int MoveKey(int index, Keyframe key)
        {
            RemoveKey(index);
            int newIndex = AddKey(key);
            return newIndex;
        }

        public void RemoveKey(int index)
        {
            List<Keyframe> list = new List<Keyframe>(Keys);
            list.RemoveAt(index);
            m_Keys = list.ToArray();
        }

        /// A straight line from (timeStart, valueStart) to (timeEnd, valueEnd).
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(
                new Keyframe(timeStart, valueStart, 0f, slope),
                new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        /// An S-shaped curve with flat tangents at both ends.
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            return new AnimationCurve(
                new Keyframe(timeStart, valueStart, 0f, 0f),
                new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
        {
            return Linear(timeStart, value, timeEnd, value);
        }

        public override bool Equals(object o)
        {
            return Equals(o as AnimationCurve);
        }

        public bool Equals(AnimationCurve other)
        {
            if (ReferenceEquals(other, null))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            Keyframe[] a = Keys;
            Keyframe[] b = other.Keys;
            if (a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i].time != b[i].time || a[i].value != b[i].value
                    || a[i].inTangent != b[i].inTangent || a[i].outTangent != b[i].outTangent)
                    return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            int h = 17;
            foreach (Keyframe k in Keys)
                h = h * 31 + k.time.GetHashCode() ^ k.value.GetHashCode();
            return h;
        }
    }
}
