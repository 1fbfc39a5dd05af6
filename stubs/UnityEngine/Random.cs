// Stand-in for UnityEngine.Random (Unity engine): random numbers.
namespace UnityEngine
{
    public static partial class Random
    {
        static readonly System.Random random = new System.Random();

        /// <summary>A float in [0, 1].</summary>
        public static float value { get { return (float)random.NextDouble(); } }

        /// <summary>A float in [min, max].</summary>
        public static float Range(float min, float max) { return min + (max - min) * value; }

        /// <summary>An int in [min, max); min when max is not above min.</summary>
        public static int Range(int min, int max) { return max > min ? random.Next(min, max) : min; }
    }
}
