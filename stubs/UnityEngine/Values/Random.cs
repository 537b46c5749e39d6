// Stand-in for Unity's Random: one shared generator; the int Range never returns max (unless min == max).
namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random generator = new System.Random();

        public static int Range(int min, int max)
        {
            if (min == max)
            {
                return min;
            }
            return min < max ? (int)(min + (long)(generator.NextDouble() * ((long)max - min))) : (int)(min - (long)(generator.NextDouble() * ((long)min - max)));
        }

        public static float Range(float min, float max)
        {
            return min + (max - min) * (float)generator.NextDouble();
        }
    }
}
