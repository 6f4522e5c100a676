/*
 * A fixed catalog of card entries in three groups, with name, label and color arrays indexed by
 * the group number. Lookups scan Items in order and return the first match or null. Each entry's
 * group and position form a chain: FindPrerequisite returns the entry one position earlier in the
 * same group, so each group's first entry has none.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using App.Strings;

namespace Hud
{
    internal static class ItemCatalog
    {
        /// <summary>
        /// Group indices into the three arrays below. Items writes only the first group through
        /// FirstGroup and the other two as literals 1 and 2, so these constants must keep the
        /// values 0, 1 and 2 to line up with the entries.
        /// </summary>
        public const int FirstGroup = 0;
        public const int SecondGroup = 1;
        public const int ThirdGroup = 2;
        
        /// <summary>
        /// Entry i of each of these three arrays belongs to group i, so all three need exactly one
        /// element per group, in group order.
        /// </summary>
        public static readonly string[] GroupNames = { StringTable.BBJ(), StringTable.BBj(), StringTable.BBK() };
        public static readonly string[] GroupLabels = { StringTable.BBk(), StringTable.BBL(), StringTable.BBl() };
        public static readonly Color[] GroupColors = { new Color(185, 110, 255), new Color(255, 90, 90), new Color(255, 200, 80) };
        /// <summary>
        /// The 15 entries hold group 0 at positions 0 to 3, group 1 at 0 to 4 and group 2 at 0 to
        /// 5. Positions must run without gaps from 0, or FindPrerequisite returns null partway
        /// along a chain.
        /// </summary>
        public static readonly PlayerProfile[] Items = {
            new PlayerProfile { Name = StringTable.dM(), Wins = FirstGroup, Losses = 0, Notes = StringTable.BBM(), Title = StringTable.BBm(), Rank = 1, Priority = 10, Summary = StringTable.Cy() },
            new PlayerProfile { Name = StringTable.dN(), Wins = FirstGroup, Losses = 1, Notes = StringTable.BBN(), Title = StringTable.BBn(), Rank = 1, Priority = 15, Summary = StringTable.Ur() },
            new PlayerProfile { Name = StringTable.dm(), Wins = FirstGroup, Losses = 2, Notes = StringTable.BBO(), Title = StringTable.BBo(), Rank = 1, Priority = 20, Summary = StringTable.cc() },
            new PlayerProfile { Name = StringTable.dn(), Wins = FirstGroup, Losses = 3, Notes = StringTable.RH(), Title = StringTable.BBP(), Rank = 1, Priority = 30, Summary = StringTable.Tz() },
            new PlayerProfile { Name = StringTable.dg(), Wins = 1, Losses = 0, Notes = StringTable.BBp(), Title = StringTable.BBQ(), Rank = 5, Priority = 3, Summary = StringTable.TN() },
            new PlayerProfile { Name = StringTable.dH(), Wins = 1, Losses = 1, Notes = StringTable.BBq(), Title = StringTable.BBR(), Rank = 5, Priority = 3, Summary = StringTable.sB() },
            new PlayerProfile { Name = StringTable.di(), Wins = 1, Losses = 2, Notes = StringTable.BBr(), Title = StringTable.BBS(), Rank = 5, Priority = 4, Summary = StringTable.cb() },
            new PlayerProfile { Name = StringTable.dJ(), Wins = 1, Losses = 3, Notes = StringTable.BBs(), Title = StringTable.BBT(), Rank = 5, Priority = 4, Summary = StringTable.Ue() },
            new PlayerProfile { Name = StringTable.dL(), Wins = 1, Losses = 4, Notes = StringTable.sm(), Title = StringTable.BBt(), Rank = 1, Priority = 25, Summary = StringTable.sM() },
            new PlayerProfile { Name = StringTable.dj(), Wins = 2, Losses = 0, Notes = StringTable.BBU(), Title = StringTable.BBu(), Rank = 3, Priority = 2, Summary = StringTable.uE() },
            new PlayerProfile { Name = StringTable.dK(), Wins = 2, Losses = 1, Notes = StringTable.BBV(), Title = StringTable.BBv(), Rank = 3, Priority = 3, Summary = StringTable.Cz() },
            new PlayerProfile { Name = StringTable.dh(), Wins = 2, Losses = 2, Notes = StringTable.BBW(), Title = StringTable.BBw(), Rank = 2, Priority = 4, Summary = StringTable.TV() },
            new PlayerProfile { Name = StringTable.dk(), Wins = 2, Losses = 3, Notes = StringTable.BBX(), Title = StringTable.BBx(), Rank = 1, Priority = 8, Summary = StringTable.tM() },
            new PlayerProfile { Name = StringTable.dl(), Wins = 2, Losses = 4, Notes = StringTable.BBY(), Title = StringTable.BBy(), Rank = 2, Priority = 10, Summary = StringTable.sc() },
            new PlayerProfile { Name = StringTable.dI(), Wins = 2, Losses = 5, Notes = StringTable.BBZ(), Title = StringTable.BBz(), Rank = 1, Priority = 20, Summary = StringTable.tB() }
        };

        /// <summary>
        /// The comparison is exact and case-sensitive, and an unknown name yields null.
        /// </summary>
        public static PlayerProfile FindByName(string w) { foreach (var x in Items) if (x.Name == w) return x; return null; }
        /// <summary>
        /// A null argument throws on the Losses read. For example, group 2 at position 3 returns
        /// the group 2 entry at position 2. Position 0 returns null before any scan.
        /// </summary>
        public static PlayerProfile FindPrerequisite(PlayerProfile w) { if (w.Losses == 0) return null; foreach (var x in Items) if (x.Wins == w.Wins && x.Losses == w.Losses - 1) return x; return null; }
        /// <summary>
        /// The sequence is lazy and follows Items order, which here is ascending position. A group
        /// number outside 0 to 2 yields an empty sequence.
        /// </summary>
        public static IEnumerable<PlayerProfile> ItemsInGroup(int w) { foreach (var x in Items) if (x.Wins == w) yield return x; }

        /// <summary>
        /// One card: Wins is its group and Losses its position in the group, Rank the most copies
        /// that can be bought and Priority the gold each costs. Notes is the name shown in
        /// messages, Title and Summary the card texts.
        /// </summary>
        internal sealed class PlayerProfile
        {
            /// <summary>
            /// This is the key FindByName matches on, so if two entries shared a name, the earlier
            /// one would shadow the later one.
            /// </summary>
            public string Name;
            public int Wins;
            public int Losses;
            public string Notes;
            public string Title;
            public int Rank;
            public int Priority;
            public string Summary;
        }
    }
}
