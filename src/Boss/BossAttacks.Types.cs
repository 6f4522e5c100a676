/*
 * Declares the shared enums, small value structs, tile pattern tables and static state of the
 * BossAttacks partial class. Because the class is static and partial, every field here exists as
 * one copy shared by all members of BossAttacks in every partial part, and lives for the whole
 * process. The state is mutable: lists, Point-keyed dictionaries, fixed-length arrays and
 * enum-valued current settings that change at run time. The structs are value types, so an item
 * read from one of these lists is a copy and must be written back by index for a change to stick.
 */
using System;
using System.Collections.Generic;
using Game;
using Microsoft.Xna.Framework;

namespace Boss;

internal static partial class BossAttacks
{
	public enum Quality : int
	{
		Low = 0,
		LowAlt = 1,
		Medium = 2,
		MediumAlt = 3,
		High = 4,
		HighAlt = 5,
		Ultra = 6
	}

	/// <summary>
	/// Values come in base/Dark pairs on consecutive numbers, base even and Dark odd, so 0 through
	/// 47 form 24 pairs; Cedar at 48 is the only value without a Dark partner.
	/// </summary>
	private enum Tile : int
	{
		Grass = 0,
		GrassDark = 1,
		Dirt = 2,
		DirtDark = 3,
		Clay = 4,
		ClayDark = 5,
		Ice = 6,
		IceDark = 7,
		Snow = 8,
		SnowDark = 9,
		Rock = 10,
		RockDark = 11,
		Sand = 12,
		SandDark = 13,
		Moss = 14,
		MossDark = 15,
		Reed = 16,
		ReedDark = 17,
		Coral = 18,
		CoralDark = 19,
		Brine = 20,
		BrineDark = 21,
		Ash = 22,
		AshDark = 23,
		Ember = 24,
		EmberDark = 25,
		Lava = 26,
		LavaDark = 27,
		Mud = 28,
		MudDark = 29,
		Pine = 30,
		PineDark = 31,
		Oak = 32,
		OakDark = 33,
		Birch = 34,
		BirchDark = 35,
		Cactus = 36,
		CactusDark = 37,
		Fern = 38,
		FernDark = 39,
		Vine = 40,
		VineDark = 41,
		Lotus = 42,
		LotusDark = 43,
		Willow = 44,
		WillowDark = 45,
		Maple = 46,
		MapleDark = 47,
		Cedar = 48
	}

	/// <summary>
	/// Each pattern table lists whole base/Dark pairs in ascending enum order, and the seven tables
	/// together cover Tile values 0 through 47 exactly once; Cedar appears in none of them.
	/// </summary>
	private static readonly Tile[] patternsDefault = new Tile[6]
	{
		Tile.Grass,
		Tile.GrassDark,
		Tile.Dirt,
		Tile.DirtDark,
		Tile.Clay,
		Tile.ClayDark
	};

	private static readonly Tile[] patternsFireA = new Tile[6]
	{
		Tile.Ice,
		Tile.IceDark,
		Tile.Snow,
		Tile.SnowDark,
		Tile.Rock,
		Tile.RockDark
	};

	private static readonly Tile[] patternsFrostA = new Tile[6]
	{
		Tile.Sand,
		Tile.SandDark,
		Tile.Moss,
		Tile.MossDark,
		Tile.Reed,
		Tile.ReedDark
	};

	private static readonly Tile[] patternsStormA = new Tile[6]
	{
		Tile.Coral,
		Tile.CoralDark,
		Tile.Brine,
		Tile.BrineDark,
		Tile.Ash,
		Tile.AshDark
	};

	private static readonly Tile[] patternsNatureA = new Tile[6]
	{
		Tile.Ember,
		Tile.EmberDark,
		Tile.Lava,
		Tile.LavaDark,
		Tile.Mud,
		Tile.MudDark
	};

	private static readonly Tile[] patternsHolyA = new Tile[6]
	{
		Tile.Pine,
		Tile.PineDark,
		Tile.Oak,
		Tile.OakDark,
		Tile.Birch,
		Tile.BirchDark
	};

	/// <summary>
	/// This table is twice the length of the others, holding six pairs (Cactus through MapleDark)
	/// instead of three.
	/// </summary>
	private static readonly Tile[] patternsVoidA = new Tile[12]
	{
		Tile.Cactus,
		Tile.CactusDark,
		Tile.Fern,
		Tile.FernDark,
		Tile.Vine,
		Tile.VineDark,
		Tile.Lotus,
		Tile.LotusDark,
		Tile.Willow,
		Tile.WillowDark,
		Tile.Maple,
		Tile.MapleDark
	};

	/// <summary>
	/// A single generator shared by every member of the class, seeded once when the type
	/// initializes.
	/// </summary>
	private static readonly Random random = new Random();

	/// <summary>
	/// Both strings are fetched from Localization once, during static initialization, so a later
	/// language change does not update them unless they are reassigned.
	/// </summary>
	private static string bossNamePrefix = Localization.LocalizedText.BossNamePrefix();

	private static string footerText = Localization.LocalizedText.FooterText();

	private static Layer attackMode = Layer.Back;

	/// <summary>
	/// Starts at -1, which lies outside the index range of every pattern table.
	/// </summary>
	private static int lastPatternIndex = -1;

	private static readonly List<Drop> PendingBursts = new List<Drop>();

	private static readonly List<Spark> hazards = new List<Spark>();

	private static readonly List<Puff> PendingWaves = new List<Puff>();

	private static Phase currentPhase = Phase.Idle;

	private static readonly Dictionary<Point, float> cellWeights = new Dictionary<Point, float>();

	private static readonly List<Flake> flakes = new List<Flake>();

	/// <summary>
	/// The row arrays below are parallel, each holding five entries, so index i in one refers to
	/// the same row in the others.
	/// </summary>
	private static readonly float[] rowOffsets = new float[5];

	private static readonly float[] rowScales = new float[5];

	private static readonly List<Creature> ActiveBolts = new List<Creature>();

	private static readonly List<Mote> EmberSpots = new List<Mote>();

	/// <summary>
	/// Built with the three-component Color constructor, so alpha is fully opaque; the same holds
	/// for every color field below.
	/// </summary>
	private static readonly Color paleFrost = new Color(230, 230, 245);

	private static Vector2 windDirection = new Vector2(1f, 0f);

	private static readonly Vector2[] rowPositions = new Vector2[5];

	private static readonly Vector2[] rowVelocities = new Vector2[5];

	private static readonly Dictionary<Point, float> cellDensity = new Dictionary<Point, float>();

	private static Shape currentShape = Shape.Round;

	private static Vector2 heading = new Vector2(1f, 0f);

	private static readonly List<Streak> orbs = new List<Streak>();

	/// <summary>
	/// The four corner arrays are parallel, with index i describing the same corner in each.
	/// </summary>
	private static readonly Vector2[] cornerPoints = new Vector2[4];

	private static readonly Vector2[] cornerVelocities = new Vector2[4];

	private static readonly float[] cornerAngles = new float[4];

	private static readonly bool[] cornerFlags = new bool[4];

	private static readonly Dictionary<Point, float> cellHeat = new Dictionary<Point, float>();

	private static Vector2 gravity = new Vector2(1f, 0f);

	private static Mood phaseState = Mood.Calm;

	private static int SpinDirection = 1;

	/// <summary>
	/// Starts at the smallest long value, so any tick count compared against it is larger.
	/// </summary>
	private static long lastHealTick = long.MinValue;

	private static readonly Color AccentColor = new Color(235, 60, 45);

	private static readonly Color MainColor = new Color(255, 140, 40);

	private static readonly Color LightColor = new Color(170, 90, 255);

	private static readonly Color FlashColor = new Color(140, 220, 255);

	private static readonly Color mintGreen = new Color(110, 255, 130);

	private static readonly Color seaFoam = new Color(170, 245, 210);

	private static readonly Color DarkColor = new Color(255, 205, 95);

	private static readonly List<Point> cellKeysBuffer = new List<Point>();

	/// <summary>
	/// Public and mutable, so code outside this class can read and change it.
	/// </summary>
	public static long FrameCount = 0L;

	private enum Layer : int
	{
		Back = 0,
		BackAlt = 1,
		Middle = 2,
		MiddleAlt = 3
	}

	private enum Phase : int
	{
		Idle = 0,
		IdleAlt = 1,
		Active = 2,
		ActiveAlt = 3
	}

	private enum Tint : int
	{
		Plain = 0,
		PlainAlt = 1,
		Bright = 2
	}

	private enum Shape : int
	{
		Round = 0,
		RoundAlt = 1,
		Square = 2
	}

	private enum Mood : int
	{
		Calm = 0,
		CalmAlt = 1,
		Stormy = 2
	}

	/// <summary>
	/// A mutable struct: fields changed on a copy taken from a List do not reach the stored element
	/// until the copy is assigned back.
	/// </summary>
	private struct Drop
	{
		public Vector2 Position;

		public float Age;

		public float Speed;

		public bool IsSplash;

		public bool IsFalling;

		public bool IsHidden;
	}

	private struct Spark
	{
		public Vector2 Position;

		public float Life;

		public bool IsVisible;

		public bool IsFlipped;

		public bool IsLocked;
	}

	private struct Puff
	{
		public Vector2 Position;

		public float Radius;

		public float Opacity;
	}

	private struct Flake
	{
		public Vector2 Position;

		public float Size;

		public int Frame;
	}

	private struct Mote
	{
		public Vector2 Position;

		public float Brightness;

		public bool IsLit;
	}

	private struct Streak
	{
		public Vector2 Start;

		public Vector2 End;

		public float Width;
	}
}
