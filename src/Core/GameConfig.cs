using App.Strings;
using Microsoft.Xna.Framework;

namespace Core
{
    /// <summary>
    /// The twelve team upgrades of the two-sided maps: three columns of four, each card unlocked by
    /// a goal (GameSession.TryEvaluateGoal) once the card above it in the same column is owned.
    /// </summary>
    internal static class GameConfig
    {
        /// <summary>
        /// What a goal measures; TryEvaluateGoal reads the progress for each kind.
        /// </summary>
        internal enum Tier
        {
            // Rival units killed (PlayerScore).
            Low,
            // Own units killed by the rival (RivalScore).
            LowMuted,
            // Gold held.
            Mid,
            // Own buildings still standing.
            MidMuted,
            // Damage dealt by own buildings, summed.
            High,
            // The rival's first gate destroyed (0 or 1).
            HighMuted,
            // The rival's second gate destroyed (0 or 1).
            Max,
            // Whole minutes since the round started.
            MaxMuted
        }

        internal sealed class Item
        {
            public string Title;
            public string Subtitle;
            /// <summary>
            /// The goal's name, shown after the cost prefix and in the unmet-goal message.
            /// </summary>
            public string Icon;
            /// <summary>
            /// The progress needed. The gate goals keep 0, which TryEvaluateGoal raises to 1.
            /// </summary>
            public long Cost;
            public Tier Tier;

            public Item(string title, string subtitle, Tier tier, long cost)
            {
                Title = title;
                Subtitle = subtitle;
                Tier = tier;
                Cost = cost;
                Icon = GoalName(tier);
            }
        }

        public static readonly Color[] Palette =
        {
            new Color(235, 95, 80),
            new Color(240, 200, 70),
            new Color(110, 170, 255)
        };

        public static readonly string[] Labels =
        {
            StringTable.GoalColumnOffense(),
            StringTable.GoalColumnEconomy(),
            StringTable.GoalColumnSiege()
        };

        /// <summary>
        /// Indexed as the upgrade bits 0–11: entries 0–3 are the first column top to bottom, 4–7
        /// the second and 8–11 the third.
        /// </summary>
        public static readonly Item[] Entries =
        {
            new Item(StringTable.GoalTitle1(), StringTable.GoalSubtitle1(), Tier.Low, 25L),
            new Item(StringTable.GoalTitle2(), StringTable.GoalSubtitle2(), Tier.Low, 75L),
            new Item(StringTable.GoalTitle3(), StringTable.GoalSubtitle3(), Tier.LowMuted, 10L),
            new Item(StringTable.GoalTitle4(), StringTable.GoalSubtitle4(), Tier.HighMuted, 0L),
            new Item(StringTable.GoalTitle5(), StringTable.GoalSubtitle5(), Tier.Mid, 300L),
            new Item(StringTable.GoalTitle6(), StringTable.GoalSubtitle6(), Tier.MidMuted, 6L),
            new Item(StringTable.GoalTitle7(), StringTable.GoalSubtitle7(), Tier.Mid, 1000L),
            new Item(StringTable.GoalTitle8(), StringTable.GoalSubtitle8(), Tier.MaxMuted, 10L),
            new Item(StringTable.GoalTitle9(), StringTable.GoalSubtitle9(), Tier.High, 20000L),
            new Item(StringTable.GoalTitle10(), StringTable.GoalSubtitle10(), Tier.MaxMuted, 5L),
            new Item(StringTable.GoalTitle11(), StringTable.GoalSubtitle11(), Tier.High, 100000L),
            new Item(StringTable.GoalTitle12(), StringTable.GoalSubtitle12(), Tier.Max, 0L)
        };

        /// <summary>
        /// The column of an entry (UpgradeScreen draws the row from index % 4).
        /// </summary>
        public static int RowOf(int index)
        {
            return index / 4;
        }

        /// <summary>
        /// The card above in the same column, or -1 for the first card of a column.
        /// </summary>
        public static int PreviousIndex(int index)
        {
            return index % 4 == 0 ? -1 : index - 1;
        }

        private static string GoalName(Tier tier)
        {
            switch (tier)
            {
                case Tier.Low:
                    return StringTable.GoalKills();
                case Tier.LowMuted:
                    return StringTable.GoalRivalKills();
                case Tier.Mid:
                    return StringTable.GoalGold();
                case Tier.MidMuted:
                    return StringTable.GoalHeldBuildings();
                case Tier.High:
                    return StringTable.GoalDamage();
                case Tier.HighMuted:
                    return StringTable.GoalFirstGate();
                case Tier.Max:
                    return StringTable.GoalSecondGate();
                default:
                    return StringTable.GoalMinutes();
            }
        }
    }
}
