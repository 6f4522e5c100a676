/*
 * Keeps a fixed table of ten biome records and exposes the record chosen by CurrentKind as many
 * read-only values, each with a neutral default when no biome is active. CurrentBiome is the
 * single gate. It returns null unless a game session exists with an active layout and CurrentKind
 * converts to an index inside the table. In those null cases every derived property falls back to
 * its default: 1 for multipliers, and otherwise 0, false, white, WeatherType.None, null or an
 * empty array. RandomElement and RandomPhrase draw from the active record using a Random supplied
 * by the caller. The static constructor fills the table and sets CurrentKind to None before any
 * member can be read.
 */
using System;
using App.Rendering;
using App.Strings;
using Core;
using EvvaBex;
using Microsoft.Xna.Framework;

namespace Effects2;

/// <summary>
/// All state here is static and global, so every caller sees the same active biome, and a change to
/// CurrentKind shows up immediately in every property below.
/// </summary>
internal static class BiomeData
{
	/// <summary>
	/// CurrentBiome uses the integer value of CurrentKind as a position in this array, so the order
	/// of entries decides which record each kind selects. The field is readonly, but its elements
	/// and their members can still be changed.
	/// </summary>
	public static readonly Modifiers[] Biomes;

	/// <summary>
	/// Equals the 0.6 probability that RandomElement uses for drawing from the biome's own Elements
	/// list.
	/// </summary>
	public const float ElementBiasChance = 0.6f;

	/// <summary>
	/// Any value whose integer form falls outside 0 to Biomes.Length - 1 selects no record, and
	/// CurrentBiome then returns null.
	/// </summary>
	public static BiomeKind CurrentKind;

	public const float SpawnSpacing = 3.5f;

	public const float MinFogDensity = 0.05f;

	public const float ShimmerAmount = 0.45f;

	public const float DriftStrength = 0.05f;

	public const float FlickerRate = 0.3f;

	public const float PulsePeriod = 3f;

	public const float EchoDamping = 0.4f;

	public const float ViewDistance = 320f;

	public const float HazeLevel = 0.35f;

	public const float GlowRadius = 2.5f;

	public const float RippleScale = 0.08f;

	public const float TrailLength = 4f;

	public const float CrackChance = 0.4f;

	public const float SparkInterval = 4f;

	public const float MistDensity = 0.35f;

	public const float ShadowSoftness = 0.3f;

	public const float SinkRate = 0.01f;

	public const float WindSway = 0.2f;

	public const float SoilMoisture = 0.2f;

	public const float RootSpread = 0.6f;

	public const float DustFall = 0.02f;

	public const float BeaconRange = 8f;

	public const float SteamPressure = 0.35f;

	public const float LeafShimmer = 0.85f;

	public const float EmberWarmth = 0.6f;

	/// <summary>
	/// Reads as null in two cases: when there is no session with an active layout, and when
	/// CurrentKind is out of range. Every derived member below relies on this null to choose its
	/// default.
	/// </summary>
	public static Modifiers CurrentBiome
	{
		get
		{
			// If GetInstance returns null, the null-conditional makes the whole expression null,
			// and "?? true" turns that into the early return. A session without an active layout
			// also returns null, whatever CurrentKind holds.
			if (!GameSession.GetInstance()?.HasActiveLayout() ?? true)
			{
				return null;
			}
			// The range check keeps an out-of-range kind from throwing. Example: integer value 3
			// gives Biomes[3], the record whose Behavior is Frost, while 10 or -1 gives null.
			int index = (int)CurrentKind;
			Modifiers result;
			if (index >= 0 && index < Biomes.Length)
			{
				result = Biomes[index];
			}
			else
			{
				result = null;
			}
			return result;
		}
	}

	/// <summary>
	/// Converts a table position back into a kind and returns None for any position outside the
	/// table. Example: 4 gives (BiomeKind)4, while 10 or -1 gives None. Unlike CurrentBiome, this
	/// method does not check the session.
	/// </summary>
	public static BiomeKind BiomeKindAt(int index)
	{
		BiomeKind result = BiomeKind.None;
		if (index >= 0)
		{
			Modifiers[] array = Biomes;
			if (index < array.Length)
			{
				return (BiomeKind)index;
			}
		}
		return result;
	}

	/// <summary>
	/// With no active biome, every element in AllElements is equally likely. With an active biome,
	/// a draw below 0.6 picks one of its Elements, so each of a two-entry list has a 30% chance.
	/// Otherwise the method draws from all elements and replaces any draw equal to the biome's
	/// Element. Example for Frost (Element Fire, Elements Ice and Radiation): a draw of 0.7 falls
	/// through, and a Fire result is swapped for Ice or Radiation.
	/// </summary>
	public static ElementType RandomElement(Random random)
	{
		Modifiers biome = CurrentBiome;
		if (biome == null)
		{
			return ElementalEffects.AllElements[random.Next(ElementalEffects.AllElements.Length)];
		}
		// The biome path uses a different number of Random calls: one, two or three. Because of
		// this, the sequence drawn from a seeded Random depends on which biome is active and on
		// the earlier outcomes.
		if (biome.Elements.Length != 0 && random.NextDouble() < 0.6f)
		{
			return biome.Elements[random.Next(biome.Elements.Length)];
		}
		ElementType elementType = ElementalEffects.AllElements[random.Next(ElementalEffects.AllElements.Length)];
		// This keeps the biome's Element out of fallback draws whenever Elements is non-empty.
		// With an empty list the substitute is Fire, which is the same value when Element itself
		// is Fire.
		if (elementType == biome.Element)
		{
			elementType = ((biome.Elements.Length == 0) ? ElementType.Fire : biome.Elements[random.Next(biome.Elements.Length)]);
		}
		return elementType;
	}

	/// <summary>
	/// The fallback is used only when CurrentBiome is null. When a record is active, its Jitter
	/// member is returned.
	/// </summary>
	public static float BiomeValueOr(float fallback)
	{
		return CurrentBiome?.Jitter ?? fallback;
	}

	/// <summary>
	/// Returns null when there is no biome, when the record's Tags list is empty, or when the
	/// chance roll fails. Otherwise it returns one Tags entry, with each entry equally likely.
	/// </summary>
	public static string RandomPhrase(Random random)
	{
		Modifiers biome = CurrentBiome;
		if (biome == null || biome.Tags.Length == 0)
		{
			return null;
		}
		// Only draws below 0.35 continue, so about 35% of calls with a tagged biome return a
		// phrase. The second Random call happens only on that branch. Example: 0.2 returns a tag,
		// and 0.5 returns null.
		if (random.NextDouble() >= 0.35f)
		{
			return null;
		}
		return biome.Tags[random.Next(biome.Tags.Length)];
	}

	/// <summary>
	/// Each of these properties reads a record member whose name differs from the property name;
	/// for example, MoveSpeed reads Intensity and Density reads Scale. Check the pairing before
	/// renaming or repurposing either side. Float multipliers default to 1, so a missing biome
	/// leaves the value it scales unchanged.
	/// </summary>
	public static float MoveSpeed => CurrentBiome?.Intensity ?? 1f;

	public static float Density => CurrentBiome?.Scale ?? 1f;

	public static float Resistance => CurrentBiome?.Density ?? 1f;

	public static bool IsHazardous => CurrentBiome?.IsEnabled ?? false;

	public static float Volatility => CurrentBiome?.Duration ?? 1f;

	public static float Weight => CurrentBiome?.Drift ?? 1f;

	public static float Stamina => CurrentBiome?.Glow ?? 1f;

	public static float Reach => CurrentBiome?.Spread ?? 1f;

	public static float Range => CurrentBiome?.Sway ?? 1f;

	public static float Damage => CurrentBiome?.Flicker ?? 1f;

	public static float Armor => CurrentBiome?.Radius ?? 1f;

	public static float Potency => CurrentBiome?.Pulse ?? 1f;

	public static float Frequency => CurrentBiome?.Falloff ?? 1f;

	/// <summary>
	/// Defaults to 0 rather than 1. Among the entries below, only Toxic and Void set Cooldown, both
	/// to 1.
	/// </summary>
	public static int SpawnCount => CurrentBiome?.Cooldown ?? 0;

	public static bool IsSubmerged => CurrentBiome?.IsStackable ?? false;

	public static bool IsRadiant => CurrentBiome?.ShowsWarning ?? false;

	/// <summary>
	/// Reads IsHeroOnly, which is set only by the Cursed entry in the table below.
	/// </summary>
	public static bool IsBurning => CurrentBiome?.IsHeroOnly ?? false;

	/// <summary>
	/// Returns Weight only when IsHeroOnly is set, so it is nonzero exactly when IsBurning is true
	/// and Weight is nonzero. Example: Cursed has IsHeroOnly true and Weight 0.1, giving 0.1. Every
	/// other entry gives 0.
	/// </summary>
	public static float BurnRate
	{
		get
		{
			Modifiers biome = CurrentBiome;
			if (biome == null || !biome.IsHeroOnly)
			{
				return 0f;
			}
			return biome.Weight;
		}
	}

	/// <summary>
	/// Every entry in the table sets BaseTint, so white appears only when no biome is active.
	/// </summary>
	public static Color AccentColor => CurrentBiome?.BaseTint ?? Color.White;

	/// <summary>
	/// Frost and Radiant set Snow, Tidal sets Rain and Void sets Shadow. Entries that set no
	/// Trigger yield whatever default Modifiers gives that member.
	/// </summary>
	public static WeatherType WeatherKind => CurrentBiome?.Trigger ?? WeatherType.None;

	/// <summary>
	/// Unlike the multipliers above, Opacity and Gloom default to 0. Radiant and Void set Potency
	/// to 1, and only Void sets Reach.
	/// </summary>
	public static float Opacity => CurrentBiome?.Potency ?? 0f;

	public static float Gloom => CurrentBiome?.Reach ?? 0f;

	/// <summary>
	/// Reads ImplodesEnemies, which only the Void entry sets.
	/// </summary>
	public static bool IsSpecial => CurrentBiome?.ImplodesEnemies ?? false;

	/// <summary>
	/// There is no fallback here, so callers must handle null when no biome is active.
	/// </summary>
	public static string Description => CurrentBiome?.Prefix;

	/// <summary>
	/// With no biome this returns an empty array instead of null, so callers can loop over the
	/// result without a null check.
	/// </summary>
	public static string[] Names => CurrentBiome?.Lines ?? Array.Empty<string>();

	/// <summary>
	/// IsCold reads AffectsPlayerTiles and IsDense reads AffectsAllTiles; both are set only by the
	/// Tidal entry.
	/// </summary>
	public static bool IsCold => CurrentBiome?.AffectsPlayerTiles ?? false;

	public static bool IsDense => CurrentBiome?.AffectsAllTiles ?? false;

	/// <summary>
	/// Reads ChillsNearby, which only the Frost entry sets.
	/// </summary>
	public static bool IsElectric => CurrentBiome?.ChillsNearby ?? false;

	/// <summary>
	/// Runs once, before the first access to any static member. Each StringTable call is made here,
	/// and the record keeps the result, so the text is fixed at that point.
	/// </summary>
	static BiomeData()
	{
		// The entries sit at positions 0 to 9 in this order: Toxic, Inferno, Bloom, Frost, Cursed,
		// Tidal, Volcanic, Radiant, Dune, Void. Each lists two favoured Elements plus one Element
		// that RandomElement removes from fallback draws. Several entries share ambient phrases,
		// and Void reuses one Toxic cue. Cursed sets no Tags, so RandomPhrase depends on the
		// Modifiers default for that member.
		Biomes = new Modifiers[10]
		{
			new Modifiers
			{
				Behavior = BiomeKind.Toxic,
				DisplayName = StringTable.ToxicName(),
				Summary = StringTable.ToxicSummary(),
				Tag = StringTable.ToxicTag(),
				PrimaryColor = new Color(110, 220, 120),
				SecondaryColor = new Color(10, 36, 18),
				Elements = new ElementType[2]
				{
					ElementType.Earth,
					ElementType.Poison
				},
				Element = ElementType.Radiation,
				Tags = new string[2]
				{
					StringTable.AmbientPhrase1(),
					StringTable.AmbientPhrase2()
				},
				Intensity = 1.1f,
				Scale = 0.95f,
				Biome = RoguelikeBiome.Water,
				Subtitle = StringTable.ToxicSubtitle(),
				Caption = StringTable.ToxicCaption(),
				BaseTint = new Color(150, 255, 150),
				Loot = Kind.Bubbles,
				Duration = 1.15f,
				Cooldown = 1,
				Prefix = StringTable.ToxicPrefix(),
				Lines = new string[2]
				{
					StringTable.ToxicLine1(),
					StringTable.ToxicLine2()
				},
				Cues = new string[5]
				{
					StringTable.ToxicCue1(),
					StringTable.ToxicCue2(),
					StringTable.ToxicCue3(),
					StringTable.ToxicCue4(),
					StringTable.ToxicCue5()
				},
				Hints = new string[2]
				{
					StringTable.ToxicHint1(),
					StringTable.ToxicHint2()
				}
			},
			new Modifiers
			{
				Behavior = BiomeKind.Inferno,
				DisplayName = StringTable.InfernoName(),
				Summary = StringTable.InfernoSummary(),
				Tag = StringTable.InfernoTag(),
				PrimaryColor = new Color(255, 120, 50),
				SecondaryColor = new Color(42, 12, 6),
				Elements = new ElementType[2]
				{
					ElementType.Fire,
					ElementType.Blood
				},
				Element = ElementType.Ice,
				Tags = new string[2]
				{
					StringTable.AmbientPhrase3(),
					StringTable.AmbientPhrase4()
				},
				Intensity = 0.9f,
				Scale = 1.12f,
				Biome = RoguelikeBiome.Lava,
				Subtitle = StringTable.InfernoSubtitle(),
				Caption = StringTable.InfernoCaption(),
				BaseTint = new Color(255, 130, 80),
				Loot = Kind.Embers,
				Falloff = 2f,
				DrainRate = 0.01f,
				Prefix = StringTable.InfernoPrefix(),
				Lines = new string[2]
				{
					StringTable.InfernoLine1(),
					StringTable.InfernoLine2()
				},
				Cues = new string[4]
				{
					StringTable.InfernoCue1(),
					StringTable.InfernoCue2(),
					StringTable.InfernoCue3(),
					StringTable.InfernoCue4()
				},
				Hints = new string[3]
				{
					StringTable.InfernoHint1(),
					StringTable.InfernoHint2(),
					StringTable.InfernoHint3()
				}
			},
			new Modifiers
			{
				Behavior = BiomeKind.Bloom,
				DisplayName = StringTable.BloomName(),
				Summary = StringTable.BloomSummary(),
				Tag = StringTable.BloomTag(),
				PrimaryColor = new Color(255, 150, 220),
				SecondaryColor = new Color(36, 14, 38),
				Elements = new ElementType[2]
				{
					ElementType.Holy,
					ElementType.Lightning
				},
				Element = ElementType.Blood,
				Tags = new string[2]
				{
					StringTable.AmbientPhrase5(),
					StringTable.AmbientPhrase6()
				},
				Jitter = 0.4f,
				Density = 1.1f,
				Biome = RoguelikeBiome.Desert,
				Subtitle = StringTable.BloomSubtitle(),
				Caption = StringTable.BloomCaption(),
				BaseTint = new Color(255, 165, 230),
				Loot = Kind.Motes,
				AltTint = new Color(255, 175, 235),
				Spread = 1.15f,
				Sway = 2f,
				Flicker = 2f / 3f,
				IsTimed = true,
				Prefix = StringTable.BloomPrefix(),
				Lines = new string[2]
				{
					StringTable.BloomLine1(),
					StringTable.BloomLine2()
				},
				Cues = new string[5]
				{
					StringTable.BloomCue1(),
					StringTable.BloomCue2(),
					StringTable.BloomCue3(),
					StringTable.BloomCue4(),
					StringTable.BloomCue5()
				},
				Hints = new string[3]
				{
					StringTable.BloomHint1(),
					StringTable.BloomHint2(),
					StringTable.BloomHint3()
				}
			},
			new Modifiers
			{
				Behavior = BiomeKind.Frost,
				DisplayName = StringTable.FrostName(),
				Summary = StringTable.FrostSummary(),
				Tag = StringTable.FrostTag(),
				PrimaryColor = new Color(140, 210, 255),
				SecondaryColor = new Color(10, 24, 44),
				Elements = new ElementType[2]
				{
					ElementType.Ice,
					ElementType.Radiation
				},
				Element = ElementType.Fire,
				Tags = new string[2]
				{
					StringTable.AmbientPhrase6(),
					StringTable.AmbientPhrase1()
				},
				Intensity = 1.15f,
				Density = 0.88f,
				Biome = RoguelikeBiome.Ice,
				Subtitle = StringTable.FrostSubtitle(),
				Caption = StringTable.FrostCaption(),
				BaseTint = new Color(165, 215, 255),
				Loot = Kind.Snowflakes,
				AltTint = new Color(205, 235, 255),
				Trigger = WeatherType.Snow,
				Drift = 1.3f,
				Glow = 1.3f,
				RegenPerSecond = 0.02f,
				ChillsNearby = true,
				Prefix = StringTable.FrostPrefix(),
				Lines = new string[2]
				{
					StringTable.FrostLine1(),
					StringTable.FrostLine2()
				},
				Cues = new string[4]
				{
					StringTable.FrostCue1(),
					StringTable.FrostCue2(),
					StringTable.FrostCue3(),
					StringTable.FrostCue4()
				},
				Hints = new string[5]
				{
					StringTable.FrostHint1(),
					StringTable.FrostHint2(),
					StringTable.FrostHint3(),
					StringTable.FrostHint4(),
					StringTable.FrostHint5()
				}
			},
			new Modifiers
			{
				Behavior = BiomeKind.Cursed,
				DisplayName = StringTable.CursedName(),
				Summary = StringTable.CursedSummary(),
				Tag = StringTable.CursedTag(),
				PrimaryColor = new Color(200, 80, 235),
				SecondaryColor = new Color(34, 6, 26),
				Elements = new ElementType[2]
				{
					ElementType.Fire,
					ElementType.Blood
				},
				Element = ElementType.Holy,
				IsEnabled = true,
				Intensity = 1.2f,
				Scale = 1.2f,
				Biome = RoguelikeBiome.Lava,
				Subtitle = StringTable.CursedSubtitle(),
				Caption = StringTable.CursedCaption(),
				BaseTint = new Color(185, 95, 235),
				Loot = Kind.Embers,
				AltTint = new Color(205, 115, 240),
				IsHeroOnly = true,
				Weight = 0.1f,
				FreezesTarget = true,
				RegenRatio = 0.01f,
				Prefix = StringTable.CursedPrefix(),
				Lines = new string[2]
				{
					StringTable.CursedLine1(),
					StringTable.CursedLine2()
				},
				Cues = new string[5]
				{
					StringTable.CursedCue1(),
					StringTable.CursedCue2(),
					StringTable.CursedCue3(),
					StringTable.CursedCue4(),
					StringTable.CursedCue5()
				},
				Hints = new string[4]
				{
					StringTable.CursedHint1(),
					StringTable.CursedHint2(),
					StringTable.CursedHint3(),
					StringTable.CursedHint4()
				}
			},
			new Modifiers
			{
				Behavior = BiomeKind.Tidal,
				DisplayName = StringTable.TidalName(),
				Summary = StringTable.TidalSummary(),
				Tag = StringTable.TidalTag(),
				PrimaryColor = new Color(70, 220, 200),
				SecondaryColor = new Color(6, 36, 40),
				Elements = new ElementType[2]
				{
					ElementType.Poison,
					ElementType.Lightning
				},
				Element = ElementType.Earth,
				Tags = new string[2]
				{
					StringTable.AmbientPhrase5(),
					StringTable.AmbientPhrase1()
				},
				Jitter = 0.3f,
				Intensity = 0.9f,
				Density = 1.1f,
				Biome = RoguelikeBiome.Water,
				Subtitle = StringTable.TidalSubtitle(),
				Caption = StringTable.TidalCaption(),
				BaseTint = new Color(110, 240, 190),
				Loot = Kind.Bubbles,
				AltTint = new Color(160, 255, 215),
				Trigger = WeatherType.Rain,
				IsStackable = true,
				BurnsWhenStill = true,
				AffectsPlayerTiles = true,
				AffectsAllTiles = true,
				Prefix = StringTable.TidalPrefix(),
				Lines = new string[2]
				{
					StringTable.TidalLine1(),
					StringTable.TidalLine2()
				},
				Cues = new string[6]
				{
					StringTable.TidalCue1(),
					StringTable.TidalCue2(),
					StringTable.TidalCue3(),
					StringTable.TidalCue4(),
					StringTable.TidalCue5(),
					StringTable.TidalCue6()
				},
				Hints = new string[4]
				{
					StringTable.TidalHint1(),
					StringTable.TidalHint2(),
					StringTable.TidalHint3(),
					StringTable.TidalHint4()
				}
			},
			new Modifiers
			{
				Behavior = BiomeKind.Volcanic,
				DisplayName = StringTable.VolcanicName(),
				Summary = StringTable.VolcanicSummary(),
				Tag = StringTable.VolcanicTag(),
				PrimaryColor = new Color(255, 85, 40),
				SecondaryColor = new Color(30, 8, 10),
				Elements = new ElementType[2]
				{
					ElementType.Fire,
					ElementType.Radiation
				},
				Element = ElementType.Holy,
				Tags = new string[2]
				{
					StringTable.AmbientPhrase3(),
					StringTable.AmbientPhrase6()
				},
				Jitter = 0.35f,
				Scale = 1.15f,
				Density = 1.1f,
				Biome = RoguelikeBiome.Lava,
				Subtitle = StringTable.VolcanicSubtitle(),
				Caption = StringTable.VolcanicCaption(),
				BaseTint = new Color(225, 75, 45),
				Loot = Kind.Embers,
				Duration = 0.5f,
				ExplodesOnDeath = true,
				Radius = 2f,
				Prefix = StringTable.VolcanicPrefix(),
				Lines = new string[2]
				{
					StringTable.VolcanicLine1(),
					StringTable.VolcanicLine2()
				},
				Cues = new string[4]
				{
					StringTable.VolcanicCue1(),
					StringTable.VolcanicCue2(),
					StringTable.VolcanicCue3(),
					StringTable.VolcanicCue4()
				},
				Hints = new string[4]
				{
					StringTable.VolcanicHint1(),
					StringTable.VolcanicHint2(),
					StringTable.VolcanicHint3(),
					StringTable.VolcanicHint4()
				}
			},
			new Modifiers
			{
				Behavior = BiomeKind.Radiant,
				DisplayName = StringTable.RadiantName(),
				Summary = StringTable.RadiantSummary(),
				Tag = StringTable.RadiantTag(),
				PrimaryColor = new Color(255, 225, 130),
				SecondaryColor = new Color(40, 34, 16),
				Elements = new ElementType[2]
				{
					ElementType.Holy,
					ElementType.Ice
				},
				Element = ElementType.Poison,
				Tags = new string[2]
				{
					StringTable.AmbientPhrase2(),
					StringTable.AmbientPhrase6()
				},
				Scale = 0.9f,
				Intensity = 1.12f,
				Biome = RoguelikeBiome.Ice,
				Subtitle = StringTable.RadiantSubtitle(),
				Caption = StringTable.RadiantCaption(),
				BaseTint = new Color(255, 220, 120),
				Loot = Kind.Glints,
				Trigger = WeatherType.Snow,
				Label = StringTable.MarkerLabel(),
				CoreColor = new Color(150, 105, 25),
				GlowColor = new Color(255, 212, 100),
				TrailColor = new Color(255, 246, 205),
				SparkColor = new Color(75, 50, 10),
				ShadowColor = new Color(255, 240, 180),
				RimColor = new Color(255, 200, 80),
				Potency = 1f,
				ShowsWarning = true,
				SpawnsPillars = true,
				Prefix = StringTable.RadiantPrefix(),
				Lines = new string[2]
				{
					StringTable.RadiantLine1(),
					StringTable.RadiantLine2()
				},
				Cues = new string[4]
				{
					StringTable.RadiantCue1(),
					StringTable.RadiantCue2(),
					StringTable.RadiantCue3(),
					StringTable.RadiantCue4()
				},
				Hints = new string[3]
				{
					StringTable.RadiantHint1(),
					StringTable.RadiantHint2(),
					StringTable.RadiantHint3()
				}
			},
			new Modifiers
			{
				Behavior = BiomeKind.Dune,
				DisplayName = StringTable.DuneName(),
				Summary = StringTable.DuneSummary(),
				Tag = StringTable.DuneTag(),
				PrimaryColor = new Color(235, 180, 90),
				SecondaryColor = new Color(40, 24, 8),
				Elements = new ElementType[2]
				{
					ElementType.Earth,
					ElementType.Fire
				},
				Element = ElementType.Ice,
				Tags = new string[2]
				{
					StringTable.AmbientPhrase3(),
					StringTable.AmbientPhrase2()
				},
				Jitter = 0.3f,
				Density = 1.12f,
				Biome = RoguelikeBiome.Desert,
				Subtitle = StringTable.DuneSubtitle(),
				Caption = StringTable.DuneCaption(),
				BaseTint = new Color(235, 190, 115),
				Loot = Kind.Sand,
				MaxStacks = 5,
				Pulse = 1.25f,
				Threshold = 0.02f,
				HitsPerSpawn = 10,
				Prefix = StringTable.DunePrefix(),
				Lines = new string[2]
				{
					StringTable.DuneLine1(),
					StringTable.DuneLine2()
				},
				Cues = new string[4]
				{
					StringTable.DuneCue1(),
					StringTable.DuneCue2(),
					StringTable.DuneCue3(),
					StringTable.DuneCue4()
				},
				Hints = new string[4]
				{
					StringTable.DuneHint1(),
					StringTable.DuneHint2(),
					StringTable.DuneHint3(),
					StringTable.DuneHint4()
				}
			},
			new Modifiers
			{
				Behavior = BiomeKind.Void,
				DisplayName = StringTable.VoidName(),
				Summary = StringTable.VoidSummary(),
				Tag = StringTable.VoidTag(),
				PrimaryColor = new Color(170, 90, 255),
				SecondaryColor = new Color(12, 4, 22),
				Elements = new ElementType[2]
				{
					ElementType.Blood,
					ElementType.Lightning
				},
				Element = ElementType.Holy,
				Tags = new string[2]
				{
					StringTable.AmbientPhrase3(),
					StringTable.AmbientPhrase1()
				},
				Jitter = 0.4f,
				Intensity = 1.5f,
				Scale = 1.5f,
				Density = 1.5f,
				Biome = RoguelikeBiome.Lava,
				Subtitle = StringTable.VoidSubtitle(),
				Caption = StringTable.VoidCaption(),
				BaseTint = new Color(130, 70, 210),
				Loot = Kind.Motes,
				AltTint = new Color(150, 90, 225),
				Trigger = WeatherType.Shadow,
				Label = StringTable.MarkerLabel(),
				CoreColor = new Color(8, 3, 16),
				GlowColor = new Color(70, 30, 125),
				TrailColor = new Color(165, 95, 255),
				SparkColor = new Color(5, 2, 12),
				ShadowColor = new Color(140, 75, 235),
				RimColor = new Color(150, 80, 255),
				Potency = 1f,
				Reach = 1f,
				ImplodesEnemies = true,
				Cooldown = 1,
				Prefix = StringTable.VoidPrefix(),
				Lines = new string[2]
				{
					StringTable.VoidLine1(),
					StringTable.VoidLine2()
				},
				Cues = new string[5]
				{
					StringTable.VoidCue1(),
					StringTable.VoidCue2(),
					StringTable.VoidCue3(),
					StringTable.ToxicCue3(),
					StringTable.VoidCue4()
				},
				Hints = new string[5]
				{
					StringTable.VoidHint1(),
					StringTable.VoidHint2(),
					StringTable.VoidHint3(),
					StringTable.VoidHint4(),
					StringTable.VoidHint5()
				}
			}
		};
		// Without this line, CurrentKind would hold the enum's zero value, which CurrentBiome
		// would read as position 0, the Toxic record.
		CurrentKind = BiomeKind.None;
	}
}
