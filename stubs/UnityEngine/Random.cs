/*
 * Part of the stand-in for the Unity engine: UnityEngine.Random, one global seeded xorshift128
 * generator. InitState(seed) and saving/restoring `state` reproduce a sequence. Until InitState is
 * called the generator starts from a fixed seed, so runs of the stand-in repeat exactly.
 */
using System;

namespace UnityEngine
{
    public static class Random
    {
        /// <summary>The generator's whole state: assign it back to resume the sequence from that point.</summary>
        [Serializable]
        public struct State
        {
            internal uint s0, s1, s2, s3;
        }

        static State current = Seeded(0);

        /// <summary>A new game in the same process starts from the same fixed seed again.</summary>
        static Random() { Engine.Cleared += () => current = Seeded(0); }

        static State Seeded(int seed)
        {
            // Spread the seed over the four words (the Mersenne Twister initialisation recurrence);
            // xorshift128 needs at least one non-zero word, and this never gives four zeros.
            State s;
            s.s0 = (uint)seed;
            s.s1 = 1812433253u * (s.s0 ^ (s.s0 >> 30)) + 1u;
            s.s2 = 1812433253u * (s.s1 ^ (s.s1 >> 30)) + 2u;
            s.s3 = 1812433253u * (s.s2 ^ (s.s2 >> 30)) + 3u;
            return s;
        }

        public static State state
        {
            get => current;
            set => current = value;
        }

        public static void InitState(int seed) => current = Seeded(seed);

        static uint Next()
        {
            uint t = current.s0 ^ (current.s0 << 11);
            current.s0 = current.s1;
            current.s1 = current.s2;
            current.s2 = current.s3;
            current.s3 = current.s3 ^ (current.s3 >> 19) ^ t ^ (t >> 8);
            return current.s3;
        }

        /// <summary>A random float in 0..1, both ends included.</summary>
        public static float value => (Next() >> 9) / 8388607f;

        /// <summary>A random int from min (included) to max (excluded); min when they are equal.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive)
                return minInclusive;
            if (minInclusive < maxExclusive)
                return (int)(minInclusive + (long)(Next() % (ulong)((long)maxExclusive - minInclusive)));
            return (int)(minInclusive - (long)(Next() % (ulong)((long)minInclusive - maxExclusive)));
        }

        /// <summary>A random float from min to max, both ends included.</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            float r = (1f - t) * minInclusive + t * maxInclusive;
            float lo = Math.Min(minInclusive, maxInclusive), hi = Math.Max(minInclusive, maxInclusive);
            return r < lo ? lo : r > hi ? hi : r;
        }

        /// <summary>A random point inside or on the sphere of radius 1.</summary>
        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f)
                        return p;
                }
            }
        }

        /// <summary>A uniformly distributed random rotation.</summary>
        public static Quaternion rotation
        {
            get
            {
                double u1 = value, u2 = value * 2.0 * Math.PI, u3 = value * 2.0 * Math.PI;
                double a = Math.Sqrt(1.0 - u1), b = Math.Sqrt(u1);
                return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)),
                    (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
            }
        }
    }
}
