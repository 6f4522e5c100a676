/*
 * Holds the signed-in player's profile as process-wide static state: display labels and a token,
 * ranked statistics, and roguelike progression points. ApplyRankedInfo and ApplyAccountInfo copy
 * server results in, and each sets its own Has…Data flag. Reset returns every field to its
 * starting value. The read-only properties derive the rank title and roguelike level from the
 * stored fields each time they are read, so they never go stale.
 */
using Microsoft.Xna.Framework;
using EvvaBex.Leaderboard;
using Effects2;
using Hud;
using App.Strings;

namespace Menus
{
    internal static class PlayerProfile
    {
        public static string PrimaryLabel = StringTable.t();
        public static string SecondaryLabel = StringTable.t();
        public static string Token = StringTable.t();

        public static bool HasRankData = false;
        public static int Division = 0; // 0..5
        public static int Tier = 5; // 1..5
        public static int Rp = 0;
        public static int Wins = 0;
        public static int Losses = 0;

        public static readonly string[] RankNames = { StringTable.aGH(), StringTable.aGh(), StringTable.FA(), StringTable.aGI(), StringTable.aGi(), StringTable.aGg() };
        private static readonly string[] TierNames = { StringTable.t(), StringTable.aGJ(), StringTable.aGj(), StringTable.aGK(), StringTable.aGk(), StringTable.aGL() };

        public static bool HasAccountData = false;
        public static long RoguelikePoints = 0L;

        /// <summary>
        /// Computed from RoguelikePoints on every read, so it follows ApplyAccountInfo and Reset
        /// without a separate update.
        /// </summary>
        public static int RoguelikeLevel => ProgressionTable.LevelOf(RoguelikePoints);
        public static int RoguelikeSubLevel => ProgressionTable.StarsWithinLevel(RoguelikePoints);
        // Token starts as t(), the empty text, which the hidden-text placeholder does not keep
        // empty, so it is compared as well.
        public static bool HasToken => Token.Length > 0 && Token != StringTable.t();
        /// <summary>
        /// Clamps out-of-range values before indexing. Division 5 returns a single name with no
        /// tier. For example, Division 2 and Tier 3 give RankNames[2], then the DL() separator,
        /// then TierNames[3]. A Tier of 0 is read as 1.
        /// </summary>
        public static string RankTitle { get { int division = System.Math.Clamp(Division, 0, 5); if (division == 5) return StringTable.aGg(); return RankNames[division] + StringTable.DL() + TierNames[System.Math.Clamp(Tier, 1, 5)]; } }
        public static string RoguelikeLabel => ProgressionTable.LevelTitle(RoguelikePoints);

        public static void SetLabels(string primary, string secondary, string token) { PrimaryLabel = primary; SecondaryLabel = secondary; Token = token; }

        public static void ApplyRankedInfo(RankedInfo info)
        {
            // A null result or one without data leaves every earlier value, and HasRankData, as it
            // was.
            if (info == null || !info.HasData) return;
            HasRankData = true;
            Division = info.Division;
            Tier = info.Tier;
            Rp = info.Rp;
            Wins = info.Wins;
            Losses = info.Losses;
        }

        public static void ApplyAccountInfo(AccountApiResult result)
        {
            // Failed calls and negative point totals are dropped, so RoguelikePoints keeps its
            // last accepted value.
            if (result == null || !result.Success || result.RoguelikePoints < 0) return;
            HasAccountData = true;
            RoguelikePoints = result.RoguelikePoints;
        }

        public static void Reset()
        {
            PrimaryLabel = StringTable.t();
            SecondaryLabel = StringTable.t();
            Token = StringTable.t();
            HasRankData = false;
            Division = 0;
            // Tier goes back to 5, the same starting value as its declaration, not to 0.
            Tier = 5;
            Rp = 0;
            Wins = 0;
            Losses = 0;
            HasAccountData = false;
            RoguelikePoints = 0L;
        }
    }
}
