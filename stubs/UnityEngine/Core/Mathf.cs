// Stand-in for the engine's Mathf and Random: plain float maths and a seeded generator.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float Deg2Rad = MathF.PI / 180f;
        public const float Rad2Deg = 180f / MathF.PI;
        public static readonly float Epsilon = float.Epsilon;
        public const float Infinity = float.PositiveInfinity;

        public static float Abs(float f) => Math.Abs(f);
        public static int Abs(int value) => Math.Abs(value);
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;

        public static float Max(params float[] values)
        {
            float max = values.Length > 0 ? values[0] : 0f;
            foreach (float v in values)
            {
                max = v > max ? v : max;
            }
            return max;
        }

        public static int Max(params int[] values)
        {
            int max = values.Length > 0 ? values[0] : 0;
            foreach (int v in values)
            {
                max = v > max ? v : max;
            }
            return max;
        }

        public static float Min(params float[] values)
        {
            float min = values.Length > 0 ? values[0] : 0f;
            foreach (float v in values)
            {
                min = v < min ? v : min;
            }
            return min;
        }

        public static int Min(params int[] values)
        {
            int min = values.Length > 0 ? values[0] : 0;
            foreach (int v in values)
            {
                min = v < min ? v : min;
            }
            return min;
        }

        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float LerpUnclamped(float a, float b, float t) => a + (b - a) * t;
        public static float Sign(float f) => f >= 0f ? 1f : -1f;
        public static float Sqrt(float f) => MathF.Sqrt(f);
        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static float Log(float f) => MathF.Log(f);
        public static float Log(float f, float p) => MathF.Log(f, p);
        public static float Log10(float f) => MathF.Log10(f);
        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
        public static float Tan(float f) => MathF.Tan(f);
        public static float Atan(float f) => MathF.Atan(f);
        public static float Atan2(float y, float x) => MathF.Atan2(y, x);
        public static float Floor(float f) => MathF.Floor(f);
        public static float Round(float f) => MathF.Round(f);
        public static int RoundToInt(float f) => (int)MathF.Round(f);
        public static int FloorToInt(float f) => (int)MathF.Floor(f);
        public static int CeilToInt(float f) => (int)MathF.Ceiling(f);

        public static bool Approximately(float a, float b)
        {
            return Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8f);
        }
    }

    /// <summary>A xorshift generator; InitState seeds it, so a seed gives the same sequence every run.</summary>
    public static class Random
    {
        private static uint _x;
        private static uint _y;
        private static uint _z;
        private static uint _w;

        /// <summary>
        /// Not the engine's: a test's fixed seed. While it is set, each InitState takes it, and the next
        /// call the one after it, in place of the seed it is given (the game seeds its dungeon generation
        /// from the clock), so a test's run is the same every time.
        /// </summary>
        public static int? FixedSeed;

        static Random()
        {
            InitState(Environment.TickCount);
        }

        public static void InitState(int seed)
        {
            if (FixedSeed.HasValue)
            {
                seed = FixedSeed.Value;
                FixedSeed = seed + 1;
            }
            // splitmix32 spreads the seed over the four words
            uint s = (uint)seed;
            _x = Mix(ref s);
            _y = Mix(ref s);
            _z = Mix(ref s);
            _w = Mix(ref s);
            if ((_x | _y | _z | _w) == 0)
            {
                _w = 1;
            }
        }

        private static uint Mix(ref uint s)
        {
            s += 0x9E3779B9u;
            uint z = s;
            z = (z ^ (z >> 16)) * 0x85EBCA6Bu;
            z = (z ^ (z >> 13)) * 0xC2B2AE35u;
            return z ^ (z >> 16);
        }

        private static uint Next()
        {
            uint t = _x ^ (_x << 11);
            _x = _y;
            _y = _z;
            _z = _w;
            _w = _w ^ (_w >> 19) ^ t ^ (t >> 8);
            return _w;
        }

        /// <summary>A float in [0, 1], both ends included.</summary>
        public static float value => (Next() & 0x7FFFFF) / (float)0x7FFFFF;

        /// <summary>An int in [minInclusive, maxExclusive); minInclusive when the range is empty.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive >= maxExclusive)
            {
                return minInclusive;
            }
            return (int)(minInclusive + (long)(Next() % (ulong)((long)maxExclusive - minInclusive)));
        }

        /// <summary>A float in [minInclusive, maxInclusive].</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }
    }
}
