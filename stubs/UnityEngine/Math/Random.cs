// Stand-in for the engine: Random, a seedable xorshift128 generator shared by the whole game.
using System;

namespace UnityEngine
{
    public static class Random
    {
        /// The generator's whole state; save it and set it back to repeat a sequence.
        [Serializable]
        public struct State
        {
            internal uint s0;
            internal uint s1;
            internal uint s2;
            internal uint s3;
        }

        private static State s_state;

        static Random()
        {
            // A fixed start so that runs repeat exactly unless the game reseeds.
            InitState(0);
        }

        public static State state
        {
            get { return s_state; }
            set { s_state = value; }
        }

        /// Restarts the sequence from seed; the same seed gives the same numbers.
        public static void InitState(int seed)
        {
            uint s = (uint)seed;
            s_state.s0 = s;
            s_state.s1 = s_state.s0 * 1812433253u + 1u;
            s_state.s2 = s_state.s1 * 1812433253u + 1u;
            s_state.s3 = s_state.s2 * 1812433253u + 1u;
        }

        private static uint NextUInt()
        {
            uint t = s_state.s0 ^ (s_state.s0 << 11);
            s_state.s0 = s_state.s1;
            s_state.s1 = s_state.s2;
            s_state.s2 = s_state.s3;
            s_state.s3 = s_state.s3 ^ (s_state.s3 >> 19) ^ t ^ (t >> 8);
            return s_state.s3;
        }

        /// A float in 0..1, both ends included.
        public static float value
        {
            get { return (NextUInt() & 0x7FFFFFu) / 8388607f; }
        }

        /// A float between min and max, both included.
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive + (maxInclusive - minInclusive) * t;
        }

        /// An int from min up to but not including max; min when the two are equal; when max is
        /// below min, a value above max up to min.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
            {
                long span = (long)maxExclusive - minInclusive;
                return (int)(minInclusive + (long)(NextUInt() % (ulong)span));
            }
            if (minInclusive > maxExclusive)
            {
                long span = (long)minInclusive - maxExclusive;
                return (int)(minInclusive - (long)(NextUInt() % (ulong)span));
            }
            return minInclusive;
        }
    }
}
