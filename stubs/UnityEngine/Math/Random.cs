// Stand-in of the Unity engine for headless runs: Random, backed by System.Random (InitState gives a repeatable sequence).
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static System.Random rng = new System.Random();

        public static void InitState(int seed)
        {
            rng = new System.Random(seed);
        }

        // A number in [0, 1], both ends included.
        public static float value => (float)(rng.Next() / (double)(int.MaxValue - 1));

        // min inclusive, max exclusive; min when both are equal; (max, min] when max < min.
        public static int Range(int min, int max)
        {
            if (min < max) return min + (int)(NextUInt() % (uint)(max - min));
            if (min > max) return min - (int)(NextUInt() % (uint)(min - max));
            return min;
        }

        // Both ends included.
        public static float Range(float min, float max) => min + (max - min) * value;

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f) return p;
                }
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    var p = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f) return p;
                }
            }
        }

        private static readonly byte[] bytes = new byte[4];

        private static uint NextUInt()
        {
            rng.NextBytes(bytes);
            return BitConverter.ToUInt32(bytes, 0);
        }
    }
}
