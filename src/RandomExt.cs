namespace MELLAFEN
{
    /// <summary>
    /// Random numbers from the engine's seeded generator.
    /// </summary>
    public static class RandomExt
    {
        public static float Range(float min, float max) => UnityEngine.Random.Range(min, max);
    }
}
