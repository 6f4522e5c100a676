/*
 * Holds a titled entry with priority, level, owner, enabled flag and UTC creation time, and builds
 * its display text from StringTable pieces.
 */
using System;
using App.Strings;

namespace App.Rendering
{
    public class TraceRecord
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Source { get; set; }
        public int Priority { get; set; }
        public int Level { get; set; }
        public string Owner { get; set; }
        public string Description { get; set; }
        public bool IsEnabled { get; set; }
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// With the defaults this gives 1, the separator, then 4.
        /// </summary>
        public string BuildSummary => $"{Priority}{StringTable.cp()}{Level}";
        public string DescribeState => IsEnabled ? StringTable.aQm() : StringTable.aQM();

        public TraceRecord()
        {
            Timestamp = DateTime.UtcNow;
            Level = 4;
            Priority = 1;
            Owner = StringTable.aQN();
            Description = StringTable.aQN();
            Subtitle = StringTable.aQn();
        }

        /// <summary>
        /// Title, Source, Description and Timestamp are left out of this text.
        /// </summary>
        public override string ToString() => $"{Subtitle}{StringTable.aQO()}{Owner}{StringTable.FJ()}{BuildSummary}{StringTable.cd()}";
    }
}
