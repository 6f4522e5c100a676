using EvvaBex.Interfaces;
using Menus;

namespace DifficultyProfiles
{
    /// <summary>
    /// What the auto builder asks of the active difficulty: its level and the wave settings for a
    /// given tier.
    /// </summary>
    internal abstract class LevelProviderBase
    {
        public abstract DifficultyLevel Difficulty { get; }

        public abstract WaveSettings BuildSettings(int k);
    }
}
