/*
 * Defines display records for units and abilities, plus a registry that builds them all once and
 * indexes them by name. Each MinionDefinition stores a name, a title, a colour, body text and
 * keyword lines. The constructor rewrites the title, text and keywords to printable ASCII.
 * MinionRegistry fills a private dictionary from string-table entries during static initialization
 * and then only reads it in Find and Contains. Nothing writes to the dictionary after Build
 * returns.
 */
using System.Collections.Generic;
using App.Strings;
using Microsoft.Xna.Framework;
using Myra.Graphics2D.UI;

namespace Effects2
{
	/// <summary>
	/// All fields are public and writable. IsUnique has no constructor parameter, so rows that need
	/// it set it with an object initializer after construction.
	/// </summary>
	public sealed class MinionDefinition
	{
		/// <summary>
		/// Name stores Label exactly as given, with no sanitizing. It is the registry key, so it
		/// must match the strings that callers pass to Find and Contains.
		/// </summary>
		public string Name;
		public string Title;
		public Color  Color;
		public string Text;
		/// <summary>
		/// Holds the params array itself, which the constructor rewrites in place. A caller that
		/// passes its own array will see that array's elements replaced.
		/// </summary>
		public string[] Keywords;
		public bool   IsUnique;

		/// <summary>
		/// Argument mapping: Label becomes Name, Value becomes Title, Description becomes Text, and
		/// the trailing strings become Keywords. details must not be null, because its Length is
		/// read; an empty params list is fine.
		/// </summary>
		public MinionDefinition(string Label, string Value, Color ValueColor, string Description, params string[] details)
		{
			this.Name = Label;
			this.Title = SanitizeAscii(Value);
			this.Color = ValueColor;
			this.Text = SanitizeAscii(Description);
			this.Keywords = details;
			for (int i = 0; i < this.Keywords.Length; i++)
			{
				this.Keywords[i] = SanitizeAscii(this.Keywords[i]);
			}
		}

		/// <summary>
		/// Keeps each char from ' ' to '~' and replaces every other char. En and em dashes become
		/// '-', curly single quotes become an apostrophe, curly double quotes become a straight
		/// quote, and anything else becomes '?'. For example, "A—B é" becomes "A-B ?". Null and
		/// empty input are returned unchanged.
		/// </summary>
		private static string SanitizeAscii(string Str)
		{
			if (string.IsNullOrEmpty(Str))
			{
				return Str;
			}

			// The builder is created only at the first char that needs replacing. Input that is
			// already in range is returned as the same instance, with no allocation.
			System.Text.StringBuilder Sb = null;
			for (int i = 0; i < Str.Length; i++)
			{
				char C = Str[i];
				if (C >= ' ' && C <= '~')
				{
					// While the builder is still null, in-range chars are not copied one by one.
					// The Substring below copies that whole prefix at once when the first
					// replacement is needed.
					Sb?.Append(C);
					continue;
				}

				if (Sb == null)
				{
					// Copies Str[0..i), the part that needed no change. From here on, every char
					// is appended individually.
					Sb = new System.Text.StringBuilder(Str.Substring(0, i));
				}

				// Works on single UTF-16 chars. A surrogate pair therefore becomes "??", and tabs
				// or newlines, which are below ' ', become '?'.
				Sb.Append(C switch
				{
					'–' or '—' => '-',
					'‘' or '’' => '\'',
					'“' or '”' => '"',
					_ => '?',
				});
			}

			return Sb == null ? Str : Sb.ToString();
		}
	}

	public static class MinionRegistry
	{
		/// <summary>
		/// AttackTriggerInterval and TriggerText both encode 3. Changing one without the other
		/// makes the displayed text disagree with the value.
		/// </summary>
		public const int AttackTriggerInterval = 3;
		public const string TriggerText = "Triggers every 3rd attack.";
		public const string RangeText = "Range: this minion's attack range.";

		/// <summary>
		/// Returns null for a null key or an unknown key rather than throwing. Keys are compared
		/// with the default string comparer, which is ordinal and case-sensitive.
		/// </summary>
		public static MinionDefinition Find(string Key)
		{
			return Key != null && All.TryGetValue(Key, out MinionDefinition D) ? D : null;
		}

		/// <summary>
		/// Handles null the same way as Find: a null key returns false instead of reaching the
		/// dictionary, which would throw.
		/// </summary>
		public static bool Contains(string Key)
		{
			return Key != null && All.ContainsKey(Key);
		}

		/// <summary>
		/// Each row passes, in order: name, title, colour, body text, then any number of keyword
		/// lines. Every row produces one entry keyed by the resolved name string.
		/// </summary>
		private static Dictionary<string, MinionDefinition> Build()
		{
			Dictionary<string, MinionDefinition> Map = new Dictionary<string, MinionDefinition>();

			Add(new MinionDefinition(StringTable.characters_ball,        StringTable.characters_ball_desc,         Color.Orange,                            StringTable.characters_ball_res,        StringTable.characters_ball_p0,       StringTable.characters_ball_p1),  Map);
			Add(new MinionDefinition(StringTable.characters_beholder,    StringTable.characters_beholder_desc,     new Color(180, 40, 60),                  StringTable.characters_beholder_res,    StringTable.characters_beholder_p0,   StringTable.characters_beholder_p1,StringTable.characters_beholder_p2, StringTable.characters_beholder_p3),Map);
			Add(new MinionDefinition(StringTable.characters_assistant,   StringTable.characters_assistant_desc,    Color.SandyBrown,                        StringTable.characters_assistant_res,   StringTable.characters_assistant_p0,  StringTable.characters_assistant_p1), Map);
			Add(new MinionDefinition(StringTable.monsters_imp,           StringTable.monsters_imp_desc,            Color.Cyan,                              StringTable.monsters_imp_res,           StringTable.monsters_imp_p0,          StringTable.monsters_imp_p1),    Map);
			Add(new MinionDefinition(StringTable.monsters_charger,       StringTable.monsters_charger_desc,        Color.Yellow,                            StringTable.monsters_charger_res,       StringTable.monsters_charger_p0,      StringTable.monsters_charger_p1),  Map);
			Add(new MinionDefinition(StringTable.monsters_hellknight,    StringTable.monsters_hellknight_desc,     Color.OrangeRed,                         StringTable.monsters_hellknight_res,    StringTable.monsters_hellknight_p0,   StringTable.monsters_hellknight_p1,StringTable.monsters_hellknight_p2),Map);
			Add(new MinionDefinition(StringTable.monsters_lostsoul,      StringTable.monsters_lostsoul_desc,       Color.LightBlue,                         StringTable.monsters_lostsoul_res,      StringTable.monsters_lostsoul_p0,     StringTable.monsters_lostsoul_p1,  StringTable.monsters_lostsoul_p2),Map);
			Add(new MinionDefinition(StringTable.monsters_chaingunner,   StringTable.monsters_chaingunner_desc,    new Color(160, 120, 70),                 StringTable.monsters_chaingunner_res,   StringTable.monsters_chaingunner_p0,  StringTable.monsters_chaingunner_p1), Map);
			// IsUnique is set after construction. This row and the other rows that carry the
			// initializer are the only definitions with the flag set; all others keep false.
			Add(new MinionDefinition(StringTable.monsters_arachnotron,   StringTable.monsters_arachnotron_desc,    Color.GreenYellow,                       StringTable.monsters_arachnotron_res,   StringTable.monsters_arachnotron_p0,  StringTable.monsters_arachnotron_p1,StringTable.monsters_arachnotron_p2){IsUnique = true}, Map);
			Add(new MinionDefinition(StringTable.monsters_zombieman,     StringTable.monsters_zombieman_desc,      Color.Silver,                            StringTable.monsters_zombieman_res,     StringTable.monsters_zombieman_p0,    StringTable.monsters_zombieman_p1, StringTable.monsters_zombieman_p2),Map);
			Add(new MinionDefinition(StringTable.monsters_revenant,      StringTable.monsters_revenant_desc,       Color.Gold,                              StringTable.monsters_revenant_res,      StringTable.monsters_revenant_p0,     StringTable.monsters_revenant_p1){IsUnique = true}, Map);
			Add(new MinionDefinition(StringTable.monsters_imp_burning,   StringTable.monsters_imp_burning_desc,    Color.Gold,                              StringTable.monsters_imp_burning_res,   StringTable.monsters_imp_burning_p0,  StringTable.monsters_imp_burning_p1),Map);
			Add(new MinionDefinition(StringTable.monsters_mancubus,      StringTable.monsters_mancubus_desc,       Color.OrangeRed,                         StringTable.monsters_mancubus_res,      StringTable.monsters_mancubus_p0,     StringTable.monsters_mancubus_p1), Map);
			// The last two keyword lines here are the beholder's p2 and p3 strings, so this entry
			// shows the same text as the beholder for those lines.
			Add(new MinionDefinition(StringTable.monsters_pain_elemental,StringTable.monsters_pain_elemental_desc, Color.Gray,                              StringTable.monsters_pain_elemental_res,StringTable.monsters_pain_elemental_p0,StringTable.monsters_pain_elemental_p1,StringTable.characters_beholder_p2,StringTable.characters_beholder_p3),Map);
			Add(new MinionDefinition(StringTable.monsters_baron,         StringTable.monsters_baron_desc,          new Color(120, 255, 100),                StringTable.monsters_baron_res,         StringTable.monsters_baron_p0,        StringTable.monsters_baron_p1){IsUnique = true}, Map);
			Add(new MinionDefinition(StringTable.monsters_nightmare,     StringTable.monsters_nightmare_desc,      Color.HotPink,                           StringTable.monsters_nightmare_res,     StringTable.monsters_nightmare_p0,    StringTable.monsters_nightmare_p1),Map);
			Add(new MinionDefinition(StringTable.monsters_shotgunner,    StringTable.monsters_shotgunner_desc,     Color.DarkOrange,                        StringTable.monsters_shotgunner_res,    StringTable.monsters_shotgunner_p0,   StringTable.monsters_shotgunner_p1),Map);
			Add(new MinionDefinition(StringTable.monsters_cyberdemon,    StringTable.monsters_cyberdemon_desc,     Color.White,                             StringTable.monsters_cyberdemon_res,    StringTable.monsters_cyberdemon_p0,   StringTable.monsters_cyberdemon_p1),Map);
			Add(new MinionDefinition(StringTable.monsters_mastermind,    StringTable.monsters_mastermind_desc,     Color.CornflowerBlue,                    StringTable.monsters_mastermind_res,    StringTable.monsters_mastermind_p0,   StringTable.monsters_mastermind_p1,StringTable.monsters_mastermind_p2,StringTable.monsters_mastermind_p3),Map);
			Add(new MinionDefinition(StringTable.monsters_archvile,      StringTable.monsters_archvile_desc,       Color.MediumPurple,                      StringTable.monsters_archvile_res,      StringTable.monsters_archvile_p0,     StringTable.monsters_archvile_p1, StringTable.monsters_archvile_p2),Map);
			Add(new MinionDefinition(StringTable.monsters_watchman,      StringTable.monsters_watchman_desc,       Color.Yellow,                            StringTable.monsters_watchman_res,      StringTable.monsters_watchman_p0,     StringTable.monsters_watchman_p1), Map);
			Add(new MinionDefinition(StringTable.monsters_runner,        StringTable.monsters_runner_desc,         Color.LightGreen,                        StringTable.monsters_runner_res,        StringTable.monsters_runner_p0,       StringTable.monsters_runner_p1),   Map);
			Add(new MinionDefinition(StringTable.monsters_spider_mastermind,StringTable.monsters_spider_mastermind_desc,Color.Violet,                       StringTable.monsters_spider_mastermind_res,StringTable.monsters_spider_mastermind_p0,StringTable.monsters_spider_mastermind_p1),Map);
			Add(new MinionDefinition(StringTable.monsters_flamingskull,  StringTable.monsters_flamingskull_desc,   new Color(140, 210, 255),                StringTable.monsters_flamingskull_res,  StringTable.monsters_flamingskull_p0, StringTable.monsters_flamingskull_p1,StringTable.monsters_flamingskull_p2),Map);
			Add(new MinionDefinition(StringTable.dash_rapiddash,         StringTable.dash_rapiddash_desc,          Color.LimeGreen,                         StringTable.dash_rapiddash_res,         StringTable.dash_rapiddash_p0,          StringTable.dash_rapiddash_p1){IsUnique = true}, Map);
			Add(new MinionDefinition(StringTable.dash_soulcharge,        StringTable.dash_soulcharge_desc,         Color.Gold,                              StringTable.dash_soulcharge_res,        StringTable.dash_soulcharge_p0,         StringTable.dash_soulcharge_p1){IsUnique = true}, Map);
			Add(new MinionDefinition(StringTable.boss_cyberdemon,        StringTable.boss_cyberdemon_desc,         Color.MediumPurple,                      StringTable.boss_cyberdemon_res,        StringTable.boss_cyberdemon_p0,         StringTable.boss_cyberdemon_p1){IsUnique = true}, Map);
			Add(new MinionDefinition(StringTable.monsters_possessedscientist, StringTable.monsters_possessedscientist_desc, Color.LightSkyBlue,             StringTable.monsters_possessedscientist_res, StringTable.monsters_possessedscientist_p0, StringTable.monsters_possessedscientist_p1){IsUnique = true}, Map);
			Add(new MinionDefinition(StringTable.monsters_doomslayer,        StringTable.monsters_doomslayer_desc,          Color.MonoGameOrange,                    StringTable.monsters_doomslayer_res,           StringTable.monsters_doomslayer_p0,           StringTable.monsters_doomslayer_p1, StringTable.monsters_doomslayer_p2){IsUnique = true}, Map);

			return Map;
		}

		/// <summary>
		/// Initialized during the class's static initialization, so the first use of Find or
		/// Contains builds every definition. Any exception thrown inside Build surfaces as a
		/// TypeInitializationException.
		/// </summary>
		private static readonly Dictionary<string, MinionDefinition> All = Build();

		private static void Add(MinionDefinition D, Dictionary<string, MinionDefinition> Out)
		{
			// Assignment through the indexer does not throw on a duplicate. If two rows resolve to
			// the same Name, the later row silently replaces the earlier one.
			Out[D.Name] = D;
		}
	}
}
