namespace Menus
{
    /// <summary>
    /// One spawn rule: the kind to spawn, its count, its limit and its weight.
    /// </summary>
    internal sealed class SpawnEntry
    {
        /// <summary>
        /// The defaults are a count of 1, no limit and full weight, so a new entry only needs Kind
        /// set.
        /// </summary>
        public SpawnKind Kind { get; set; }

        public int Count { get; set; } = 1;

        public int Limit { get; set; } = int.MaxValue;

        public float Weight { get; set; } = 1f;
    }
}
