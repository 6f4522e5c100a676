using System.Collections.Generic;

namespace EvvaBex.Leaderboard
{
    /// <summary>
    /// The answer to one account call. Success is false when the server refused the call or could
    /// not be reached, and Error then says why; the other members are filled by the calls that
    /// return them and keep their empty defaults otherwise, so callers never meet a null.
    /// </summary>
    public class AccountApiResult
    {
        public bool   Success  { get; set; }
        public string Error    { get; set; } = "";

        // Account (login, register, session check)
        public string     Username        { get; set; } = "";
        public string     Email           { get; set; } = "";
        public string     Token           { get; set; } = "";
        public long       RoguelikePoints { get; set; }
        public RankedInfo Ranked          { get; set; } = new RankedInfo();

        // Roguelike characters (list, load, save, delete)
        public List<RoguelikeCharacterInfo> Characters { get; set; } = new List<RoguelikeCharacterInfo>();
        public int    MaxCharacters   { get; set; }
        public long   CharacterId     { get; set; }
        public long   CharacterPoints { get; set; }
        public bool   HasSave         { get; set; }
        public string SaveJson        { get; set; } = "";

        // Ranked match (start)
        public int MatchId { get; set; }
    }

    /// <summary>
    /// The account's rank: Division 0..5 (5 has no tiers), Tier 5 (lowest) to 1, Rp within the
    /// tier. A match result also carries the change it made.
    /// </summary>
    public class RankedInfo
    {
        public bool HasData   { get; set; }
        public int  Division  { get; set; }
        public int  Tier      { get; set; } = 5;
        public int  Rp        { get; set; }
        public int  Wins      { get; set; }
        public int  Losses    { get; set; }
        public int  RpChange  { get; set; }
        public bool Promoted  { get; set; }
        public bool Demoted   { get; set; }
        public bool Forfeited { get; set; }
    }

    /// <summary>One saved roguelike character as the character list shows it.</summary>
    public class RoguelikeCharacterInfo
    {
        public long   Id          { get; set; }
        public bool   Ranked      { get; set; }
        public string Status      { get; set; } = "";
        public string UpdatedAt   { get; set; } = "";
        public int    Planet      { get; set; } = -1;
        public int    Difficulty  { get; set; }
        public int    Contracts   { get; set; }
        public int    HeroClass   { get; set; }
        public int    Wave        { get; set; }
        public int    Lives       { get; set; }
        public int    Gold        { get; set; }
        public int    Level       { get; set; }
        public bool   Victory     { get; set; }
        public long   Points      { get; set; }
        public string SummaryJson { get; set; } = "";
    }
}
