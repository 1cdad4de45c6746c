namespace MELLAFEN
{
    /// <summary>
    /// Whole-number range with both bounds included; parsed from "min max".
    /// </summary>
    public struct IntRange
    {
        public int Min;
        public int Max;

        public IntRange(int min, int max)
        {
            Min = min;
            Max = max;
        }

        /// <summary>
        /// A new roll on every read, from Min to Max inclusive.
        /// </summary>
        public int RandomValue => UnityEngine.Random.Range(Min, Max + 1);

        public bool Contains(int value) => value >= Min && value <= Max;
    }
}
