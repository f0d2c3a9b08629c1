// Stand-in for the Unity engine's Random (seedable uniform random numbers).
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_Rng = new System.Random();

        /// <summary>
        /// Seeds System.Random, so a given seed gives a different sequence from Unity's own
        /// generator; only repeatability within this stub holds.
        /// </summary>
        public static void InitState(int seed) { lock (typeof(Random)) s_Rng = new System.Random(seed); }

        public static int seed { set { InitState(value); } }

        static double Next01() { lock (typeof(Random)) return s_Rng.NextDouble(); }

        public static float value { get { return (float)Next01(); } }

        /// <summary>Float range: inclusive of both ends.</summary>
        public static float Range(float min, float max) { return min + (float)Next01() * (max - min); }

        /// <summary>Int range: max is exclusive (min when max &lt;= min).</summary>
        public static int Range(int min, int max)
        {
            if (max <= min) return min;
            lock (typeof(Random)) return s_Rng.Next(min, max);
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                double a = Next01() * 2 * Math.PI, r = Math.Sqrt(Next01());
                return new Vector2((float)(r * Math.Cos(a)), (float)(r * Math.Sin(a)));
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                double z = Next01() * 2 - 1, a = Next01() * 2 * Math.PI, r = Math.Sqrt(1 - z * z);
                return new Vector3((float)(r * Math.Cos(a)), (float)(r * Math.Sin(a)), (float)z);
            }
        }

        public static Vector3 insideUnitSphere { get { return onUnitSphere * (float)Math.Pow(Next01(), 1.0 / 3.0); } }

        public static Quaternion rotation { get { return Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f)); } }

        public static Color ColorHSV() { return Color.HSVToRGB(value, value, value); }
    }
}
