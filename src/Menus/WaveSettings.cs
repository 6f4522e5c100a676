/*
 * Holds the settings for a wave. Every property has a public setter and a default value, so a new
 * instance is usable without further setup. The list properties start as empty lists rather than
 * null.
 */
using System.Collections.Generic;
using App.Strings;

namespace Menus
{
    /// <summary>
    /// Settings for a wave, with defaults.
    /// </summary>
    internal sealed class WaveSettings
    {
        public int Count { get; set; } = 1;

        public float Radius { get; set; } = 8f;

        public float Speed { get; set; } = 6f;

        public int Capacity { get; set; } = 6;

        public int ScoreValue { get; set; } = 400;

        public int Repeats { get; set; } = 1;

        public int Priority { get; set; } = 1;

        public int Cooldown { get; set; } = 3;

        public int Stacks { get; set; } = 1;

        public float Falloff { get; set; } = 0.6f;

        public float Damping { get; set; } = 0.5f;

        public bool IsEnabled { get; set; }

        /// <summary>
        /// The default of 15000 milliseconds is 15 seconds.
        /// </summary>
        public int DurationMs { get; set; } = 15000;

        public bool IsRepeating { get; set; }

        public int MaxTargets { get; set; } = 200;

        public float Tolerance { get; set; } = 0.01f;

        /// <summary>
        /// StringTable.Ek() is called once for each new instance to supply the default name.
        /// </summary>
        public string Name { get; set; } = StringTable.Ek();

        public List<string> Tags { get; set; } = new List<string>();

        public List<string> Exclusions { get; set; } = new List<string>();

        /// <summary>
        /// Holds the same SpawnEntry type that each profile's SpawnRules returns.
        /// </summary>
        public List<SpawnEntry> Entries { get; set; } = new List<SpawnEntry>();
    }
}
