/*
 * Holds the state of one placed building: position, sprite, health, regen, ranges, elements,
 * timers and cached display strings. Most state sits behind get/set method pairs, and several
 * setters clamp negative values to zero. Derived numbers such as survivability, range and outgoing
 * damage multiply base fields by levels from an element profile that Stats() builds once and
 * caches until ResetStats clears it. Target names come from the tooltips of model-bearing items in
 * Effects2. Tint is built in layers over rank colour, hit flash, a group pulse and kind-specific
 * overrides. Construction and field initialisers read the GameSession singleton.
 */
using System;
using System.Collections.Generic;
using App.Strings;
using Core;
using Effects2;
using Items;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ItemDefinition = Items.ItemDefinition;

#nullable disable
namespace App.Rendering
{
  public partial class Building
  {
    /// <summary>
    /// Defaults to -1, but the constructor overwrites it with the local player's level, or 0 when
    /// there is none; ComputeTint gives -500 a pulsing red tint.
    /// </summary>
    public int Group = -1;
    public int CurrentIndex = -1;
    /// <summary>
    /// Starts at int.MinValue so the first RefreshLabels call rebuilds the labels, unless
    /// CurrentIndex has itself been set to int.MinValue.
    /// </summary>
    private int lastIndex = int.MinValue;
    private string headerText;
    private string popupCritText;
    private string nameText;
    private string descriptionText;
    private string ScoreLabel;
    private string HealLabel;
    private string BurstLabel;
    private string captionText;
    public Vector2 Position;
    private Point tilePoint;
    public string Kind;
    public string DisplayName;
    public Texture2D Sprite;
    private int level;
    /// <summary>
    /// Equals long.MaxValue.
    /// </summary>
    public const long NoLimit = 9223372036854775807;
    /// <summary>
    /// maxHealth and health both start at 100, and their setters turn negative input into 0.
    /// </summary>
    private long maxHealth = 100;
    private long health = 100;
    private long cooldownTicks;
    private int tier;
    private int armorValue;
    internal int BaseDamage2 = 50;
    private string targetName;
    private bool targetCleared;
    public Vector2? Destination;
    private long regen = 5;
    /// <summary>
    /// Carries the fractional part of regeneration between frames; ApplyRegeneration applies only
    /// whole units and keeps the remainder here.
    /// </summary>
    private double pendingDamage;
    private long experience;
    private float speed;
    public float Power = 1.75f;
    private float AttackRange2 = 100f;
    private float DetectRange2 = 300f;
    internal bool IsPinned;
    public float Scale = 1f;
    internal List<FloatingText> Effects = new List<FloatingText>();
    private EvvaBex.ElementType PrimaryElement2;
    private EvvaBex.ElementType SecondaryElement2;
    private long PendingBonus;
    private bool isSelected;
    public float NatureBonus;
    public float Height;
    internal Enemy Enemy;
    internal int Attackers;
    private float auraTimer;
    internal float Alpha;
    /// <summary>
    /// Filled lazily by Stats() and set back to null by ResetStats, so profile-based values stay
    /// fixed until the next reset.
    /// </summary>
    private ElementSpread.ElementProfile cachedStats;
    private ElementSpread.ElementProfile cachedBaseStats;
    private float resetTimer;
    private const float HalfSpeed = 0.5f;
    private string lastTypeName;
    private bool isFlagged;
    /// <summary>
    /// While cooldownLeft is positive, EffectiveRange can be raised to burstRange; ApplyBurst sets
    /// both fields.
    /// </summary>
    private float cooldownLeft;
    private float burstRange;
    private const float BurstWindow = 5f;
    private int stacks = 1;
    private double accumulator;
    private float attackCooldown;
    private List<Projectile> Projectiles = new List<Projectile>();
    private bool isHidden;
    private bool isBlocked;
    public int ChargeStacks;
    public float Armor;
    private int NearbyAllies;
    private float NearbyScanTimer;
    private bool IsIsolated;
    private double StructureBonus;
    private float IsolationTimer;
    private bool HasFired;
    internal float Aggro;
    internal const float AggroRadius = 5f;
    private const float FadeRate = 0.2f;
    private const int MaxBounces = 2;
    private float LightningTimer;
    private float RadiationTimer;
    private float EarthTimer;
    private float BloodTimer;
    private bool BloodPrimed;
    private bool SpiritUsed;
    public int Streak;
    private float EtherealTimer;
    public long NatureRegen;
    private double NatureAccumulator;
    private double NatureSmoothed;
    private double NatureHealRemainder;
    /// <summary>
    /// Field initialisers run before the constructor body, so GameSession.GetInstance() must return
    /// an instance whenever a Building is created, or this line throws.
    /// </summary>
    private Texture2D projectileTexture = GameSession.GetInstance().textures.GetTexture282();
    private float RegenTimer;
    private float hitFlash;
    /// <summary>
    /// Matches the 0.2 divisor ComputeTint uses to turn hitFlash into flash progress.
    /// </summary>
    private const float FlashDuration = 0.2f;
    internal long Bonus;
    private float ChargeBonus;
    private const float PlayerReach = 10f;
    public Building Link;
    private float shrink;
    private float Multiplier = 1f;
    public LinkType ActiveArena;
    public float AuraScaling;
    private float GoldTimer;
    private float HealTimer;
    private float SpawnTimer;
    internal int GoldPerTick = 7;
    internal int HealPerTick = 5;
    private float drag;
    private float statusTimer;
    private float brake;
    private int Slot = -1;
    private float BonusMultiplier;
    internal float Resonance;
    private float burnTimer;
    public bool HasSpecialAttack;
    public int Charges;
    public int DamageLevel;
    public int Level2 = 1;
    public long startTick;
    public long endTick;
    public long TotalHealing;
    public long AccumulatedDamage;
    public float HealAmount;
    public float Growth = 0.01f;
    public float Decay = 0.01f;
    public bool IsDisabled;
    public int EnhanceCount;
    public long GoldEarned;
    public int TotalHealed;
    public long Duration;
    private FrameAnimation emitter;
    private int Alpha2 = 128;
    internal float Scale2 = 1f;
    public float IncomeMultiplier = 1f;
    public const int MaxBlinks = 6;
    public int BasePower;
    internal float Glow;
    internal long LinkCount;
    internal float Jump;
    private bool isAirborne;
    private float gravity;
    private int frame;
    private bool isPaused;
    public int Ammo;
    internal List<ItemDefinition> Effects2 = new List<ItemDefinition>();
    public int BonusValue;
    public string Label = StringTable.t();
    private readonly Dictionary<int, int> Counters = new Dictionary<int, int>();
    private float elevation;
    private float depth;
    public float Chance = 0.1f;
    internal int Cost = 1;
    private float glide;
    public bool IsInvulnerable;
    public int Lane;
    private const int TrailLength = 200;
    private long nextActionTick;
    private float Bonus2;
    private float acceleration;
    public int Level3;
    private float RecoilTimer;
    /// <summary>
    /// Matches the 0.4 divisor in GetShakeRatio and GetShakeWave.
    /// </summary>
    private const float ShakeDuration = 0.4f;
    private float effectTimer;
    private float activeTime;
    /// <summary>
    /// Matches the 1.5 threshold in IsFullyCharged and GetChargeRatio.
    /// </summary>
    private const float FullCharge = 1.5f;
    public string MergedFromType = string.Empty;
    public Color AccentColor = Color.Aqua;
    public bool IsBlocking;
    private Color tint = Color.White;
    private float Scale3 = 1f;
    private List<Enemy> Foes;
    private List<Enemy> Allies;
    private bool isCollecting;
    private bool isChaining;
    internal bool IsMoving;
    internal float OrbitRadius;
    internal Seeker Profile;
    private float MinDistance = 9999f;
    private const float Reach = 10f;
    internal const int TicksPerSecond = 60;
    internal HashSet<long> SeenTicks;
    private readonly Stats2 StateMachine = new Stats2();
    internal int cycle;
    internal double sensitivity;
    internal double BuffSpeed;
    internal double BuffRange;
    internal long BuffCoins;
    internal long BuffHealing;
    internal long BuffBonus;
    internal float AuraBonus;
    internal float BuffRecovery;
    private const double DecayRate = 0.027;
    private static Texture2D SharedSprite;
    /// <summary>
    /// The array is cloned so each building can edit its own counts without touching
    /// Presets.Levels; bombard types swap to a clone of Presets.Offsets in the constructor.
    /// </summary>
    public int[] Counts = (int[])Presets.Levels.Clone();
    private DamageLabel HealthStat;
    private DamageLabel AttackStat;
    private DamageLabel DefenseStat;
    private DamageLabel SpeedStat;
    private DamageLabel RangeStat;
    private DamageLabel LuckStat;
    private float rate;
    private const float EaseDuration = 0.4f;
    private float Threshold = 1.45f;
    private bool IsSummoned;
    internal const float MaxDistance = 500f;
    private bool IsGrounded;
    internal double elapsedTime;
    private const float Tolerance = 0.45f;
    public string FallbackLabel = StringTable.aHZ();
    public string CustomLabel;
    internal bool IsVisible;
    internal bool IsCollidable;
    internal HashSet<string> Tags;
    internal int Lives = 1;
    internal const int MaxItems = 100;
    internal const float Epsilon = 0.125f;
    internal const float BounceFactor = 0.6f;
    internal const float Radius = 4f;
    private EvvaBex.ElementType cachedType = (EvvaBex.ElementType) (-1);
    private int cachedLevel = int.MinValue;
    private int cachedIntensity = int.MinValue;
    private long cachedAge = long.MinValue;
    private long cachedScore = long.MinValue;
    internal float ChargeProgress;
    private float chargeTimer;
    internal bool IsCharged;
    private float ShieldAmount;
    private float ShieldDuration;
    private static Dictionary<string, int> ElementCounts;
    private static bool ParsedTagsValid;
    private string cachedDescription;

    /// <summary>
    /// Uses 32 as the frame width and a frame height of 32, or 41 for one specific type, and builds
    /// an animation only when a sheet is supplied. Kind is set before SetElement and IsBombardType
    /// run, so both calls see the new type.
    /// </summary>
    public Building(int x, int y, string type, Texture2D sprite = null, Texture2D animationSheet = null)
    {
      this.Group = GameSession.GetInstance()?.LocalPlayer?.Level ?? 0;
      this.Sprite = sprite;
      if (animationSheet != null)
      {
        int frameHeight = 32;
        if (type == StringTable.HV())
          frameHeight = 41;
        this.Emitter(new FrameAnimation(animationSheet, 32, frameHeight, 14, 0.1f));
      }
      this.Position = new Vector2((float) x, (float) y);
      this.Kind = type;
      this.SetElement(type);
      if (this.IsBombardType())
        this.Counts = (int[]) Presets.Offsets.Clone();
    }

    /// <summary>
    /// Places the building at the origin with no textures, so Emitter() stays null.
    /// </summary>
    public static Building Create(string type) => new Building(0, 0, type, (Texture2D) null, (Texture2D) null);

    /// <summary>
    /// Rebuilds the eight cached label strings only when CurrentIndex changes, so repeated calls
    /// allocate nothing. For example, CurrentIndex 3 makes each label the text "3" followed by its
    /// own suffix.
    /// </summary>
    private void RefreshLabels()
    {
      if (this.lastIndex == this.CurrentIndex)
        return;
      this.lastIndex = this.CurrentIndex;
      this.headerText = $"{this.CurrentIndex}{StringTable.aHL()}";
      this.popupCritText = $"{this.CurrentIndex}{StringTable.aHl()}";
      this.nameText = $"{this.CurrentIndex}{StringTable.aHM()}";
      this.descriptionText = $"{this.CurrentIndex}{StringTable.aEW()}";
      this.ScoreLabel = $"{this.CurrentIndex}{StringTable.aHm()}";
      this.HealLabel = $"{this.CurrentIndex}{StringTable.aHN()}";
      this.BurstLabel = $"{this.CurrentIndex}{StringTable.aHn()}";
      this.captionText = $"{this.CurrentIndex}{StringTable.aHO()}";
    }

    public Point TilePoint() => this.tilePoint;

    public void TilePoint(Point value) => this.tilePoint = value;

    public string ResolveDisplayName() => !string.IsNullOrEmpty(this.DisplayName) ? this.DisplayName : this.Kind;

    public int Level() => this.level;

    public void Level(int value) => this.level = value;

    /// <summary>
    /// Saturates at the bottom: -5 becomes 0, while 0 and positive values pass through unchanged.
    /// </summary>
    private static long ClampNonNegative(long value) => value < 0L ? 0L : value;

    /// <summary>
    /// Truncates toward zero and saturates at both ends. The cut-off 9.2E+18 sits just below
    /// long.MaxValue, so the cast never overflows: 12.9 becomes 12, -3.0 becomes 0, and 1.5E+19
    /// becomes long.MaxValue.
    /// </summary>
    private static long ToSafeLong(double value) => value < 0.0 ? 0L : (value >= 9.2E+18 ? long.MaxValue : (long) value);

    public long MaxHealth() => this.maxHealth;

    public void MaxHealth(long value) => this.maxHealth = value < 0L ? 0L : value;

    internal long Health() => this.health;

    internal void Health(long value) => this.health = value < 0L ? 0L : value;

    public int Tier() => this.tier;

    public void Tier(int value) => this.tier = value;

    public float Potential() => this.BonusMultiplier;

    public long EffectiveHealth() => this.Health() + this.Shield();

    /// <summary>
    /// Effective health is scaled by (1 + EarthLevel + BuffSpeed), the named multiplier and the
    /// rate scale, and then BuffHealing is added. For example, 200 effective health, EarthLevel
    /// 0.5, BuffSpeed 0, both factors 1 and BuffHealing 10 give 200 × 1.5 + 10 = 310.
    /// </summary>
    public long ComputeSurvivability() => ToSafeLong((double) this.EffectiveHealth() * (1.0 + (double) this.Stats().EarthLevel + this.BuffSpeed)
                  * this.GetMultiplier(StringTable.EN()) * (double) this.GetRateScale() + (double) this.BuffHealing);

    public int ArmorValue() => this.armorValue;

    public void ArmorValue(int value) => this.armorValue = value;

    /// <summary>
    /// The multiplied value is truncated to an int: the default base of 50 with a multiplier of 1.5
    /// gives 75.
    /// </summary>
    public int Damage2() => (int) ((double) this.BaseDamage2 * (double) this.GetMultiplier(StringTable.En()));

    public void BaseDamage(int value) => this.BaseDamage2 = value;

    /// <summary>
    /// A stored name that no longer matches any current tooltip is dropped. When no name is stored
    /// and none was explicitly cleared, the first collected name is picked. So with tooltips [A, B]
    /// and a stale name C, the method returns A.
    /// </summary>
    public string TargetName()
    {
      List<string> names = this.CollectTargetNames();
      if (this.targetName != null && !names.Contains(this.targetName))
        this.targetName = (string) null;
      if (this.targetName == null && !this.targetCleared && names.Count > 0)
        this.targetName = names[0];
      return this.targetName;
    }

    /// <summary>
    /// Setting null also marks the target as cleared, which stops the getter from picking the first
    /// name automatically.
    /// </summary>
    public void TargetName(string value)
    {
      this.targetName = value;
      this.targetCleared = value == null;
    }

    /// <summary>
    /// An empty string counts as null. Unless silent is true, the active dialog (if any) receives
    /// the tile, the index, and the name or a fallback string.
    /// </summary>
    public void SetTargetName(string name, bool silent = false)
    {
      this.targetName = string.IsNullOrEmpty(name) ? (string) null : name;
      this.targetCleared = this.targetName == null;
      if (silent)
        return;
      GameSession.GetInstance().ActiveDialog?.SendObjectLabel(this.TilePoint(), this.CurrentIndex, this.targetName ?? StringTable.t());
    }

    /// <summary>
    /// Returns distinct non-empty tooltips of items that have a model, in list order. Returns an
    /// empty list when Effects2 is null.
    /// </summary>
    public List<string> CollectTargetNames()
    {
      List<string> list = new List<string>();
      if (this.Effects2 == null)
        return list;
      foreach (ItemDefinition item in this.Effects2)
      {
        if (item != null && item.HasModel && !string.IsNullOrEmpty(item.Tooltip) && !list.Contains(item.Tooltip))
          list.Add(item.Tooltip);
      }
      return list;
    }

    /// <summary>
    /// Returns the Radius of the first model-bearing item whose tooltip equals the current target
    /// name, and 5 when there is no target or no match.
    /// </summary>
    public float FindTargetRange()
    {
      string name = this.TargetName();
      if (string.IsNullOrEmpty(name) || this.Effects2 == null)
        return 5f;
      foreach (ItemDefinition item in this.Effects2)
      {
        if (item != null && item.HasModel && item.Tooltip == name)
          return item.Radius;
      }
      return 5f;
    }

    public long Regen() => this.regen;

    public void Regen(long value) => this.regen = value < 0L ? 0L : value;

    /// <summary>
    /// Health is set before MaxHealth because ComputeSurvivability reads current health through
    /// EffectiveHealth, so the new maximum reflects the 500. Regen becomes half the caster's
    /// critical damage with a floor of 1: 7 gives 3, and 1 gives 0, which is raised to 1.
    /// </summary>
    internal void ApplyScaledReset(Caster caster)
    {
      this.Health(500L);
      this.MaxHealth(this.ComputeSurvivability());
      if (caster == null)
        return;
      this.Regen(Math.Max(1L, caster.GetCriticalDamage() / 2L));
    }

    /// <summary>
    /// Regen takes the full critical damage with a floor of 1, and is left unchanged when caster is
    /// null.
    /// </summary>
    internal void ApplyStats(Caster caster)
    {
      if (caster == null)
        return;
      this.Regen(Math.Max(1L, caster.GetCriticalDamage()));
    }

    /// <summary>
    /// Without an active layout, or once MaxHealth has reached survivability, the accumulator is
    /// dropped. Otherwise it gains 1% of survivability per second and fires only after at least
    /// max(1, perSecond) has built up. For example, survivability 500 gives perSecond 5; at 0.016 s
    /// per frame it adds 0.08, crosses 5 after about 63 frames, applies 5 and keeps about 0.04. A
    /// positive result from ApplyIncomingDamage is reported to the dialog as pending gold.
    /// </summary>
    private void ApplyRegeneration(float elapsed)
    {
      if (!GameSession.GetInstance().HasActiveLayout() || this.MaxHealth() >= this.ComputeSurvivability())
      {
        this.pendingDamage = 0.0;
      }
      else
      {
        double perSecond = (double) this.ComputeSurvivability() * 0.01;
        this.pendingDamage += perSecond * (double) elapsed;
        if (this.pendingDamage < Math.Max(1.0, perSecond))
          return;
        long whole = (long) this.pendingDamage;
        this.pendingDamage -= (double) whole;
        long applied = this.ApplyIncomingDamage(whole);
        if (applied <= 0L)
          return;
        GameSession.GetInstance().ActiveDialog?.AddPendingGold(this.TilePoint(), applied);
      }
    }

    public long Experience() => this.experience;

    public void Experience(long value) => this.experience = value;

    public float Speed() => this.speed;

    public void Speed(float value) => this.speed = value;

    public float AttackRange() => this.AttackRange2;

    public void AttackRange(float value) => this.AttackRange2 = value;

    public float DetectRange() => this.DetectRange2;

    public void DetectRange(float value) => this.DetectRange2 = value;

    public EvvaBex.ElementType PrimaryElement() => this.PrimaryElement2;

    public void PrimaryElement(EvvaBex.ElementType value) => this.PrimaryElement2 = value;

    public EvvaBex.ElementType SecondaryElement() => this.SecondaryElement2;

    public void SecondaryElement(EvvaBex.ElementType value) => this.SecondaryElement2 = value;

    public long LastHitTime() => this.PendingBonus;

    /// <summary>
    /// True when either the primary or the secondary slot holds the element.
    /// </summary>
    private bool HasElement(EvvaBex.ElementType element) => this.PrimaryElement() == element || this.SecondaryElement() == element;

    public int Stacks() => this.stacks;

    public void Stacks(int value) => this.stacks = value;

    public bool IsSelected() => this.isSelected;

    public void IsSelected(bool value) => this.isSelected = value;

    public bool IsDefaultType() => this.Kind == StringTable.ji();

    /// <summary>
    /// Returns the same string IsDefaultType compares Kind against when there is no primary
    /// element.
    /// </summary>
    public string DescribeElement()
    {
      return this.PrimaryElement() != EvvaBex.ElementType.None ? $"{this.PrimaryElement()}{StringTable.aHo()}" : StringTable.ji();
    }

    /// <summary>
    /// Grows by 0.01 per Level2 step: Level2 1 gives 0.05, and Level2 3 gives 0.07.
    /// </summary>
    public float ScaleBonus() => 0.04f + 0.01f * (float) this.Level2;

    /// <summary>
    /// None and any value not listed fall to the default string.
    /// </summary>
    public static string ElementName(EvvaBex.ElementType element)
    {
      switch (element)
      {
        case EvvaBex.ElementType.Fire:
          return StringTable.aHP();
        case EvvaBex.ElementType.Ice:
          return StringTable.aHp();
        case EvvaBex.ElementType.Poison:
          return StringTable.ZP();
        case EvvaBex.ElementType.Lightning:
          return StringTable.aHQ();
        case EvvaBex.ElementType.Radiation:
          return StringTable.aHq();
        case EvvaBex.ElementType.Energy:
          return StringTable.aHR();
        case EvvaBex.ElementType.Ethereal:
          return StringTable.aHr();
        case EvvaBex.ElementType.Spirit:
          return StringTable.aHS();
        case EvvaBex.ElementType.Blood:
          return StringTable.uY();
        case EvvaBex.ElementType.Holy:
          return StringTable.aHs();
        case EvvaBex.ElementType.Earth:
          return StringTable.aHT();
        case EvvaBex.ElementType.Nature:
          return StringTable.aHt();
        default:
          return StringTable.aHU();
      }
    }

    /// <summary>
    /// Both Height and NatureBonus must be strictly positive.
    /// </summary>
    public bool HasSize() => (double) this.Height > 0.0 && (double) this.NatureBonus > 0.0;

    /// <summary>
    /// The profile is built on first use and reused until ResetStats clears it, so changes to the
    /// inputs show up only after a reset.
    /// </summary>
    public ElementSpread.ElementProfile Stats()
    {
      if (this.cachedStats == null)
        this.cachedStats = ElementSpread.BuildElementProfile(this);
      return this.cachedStats;
    }

    /// <summary>
    /// Also zeroes resetTimer and clears the FenceRenderer cache along with the stats.
    /// </summary>
    public void ResetStats()
    {
      this.cachedStats = (ElementSpread.ElementProfile) null;
      this.resetTimer = 0.0f;
      FenceRenderer.ResetCache();
    }

    /// <summary>
    /// Compares Kind by reference, so the flag is recomputed only when Kind points to a different
    /// string instance. It is true for a non-empty kind that ends with the suffix (ignoring case)
    /// or that GameSession treats as a special key.
    /// </summary>
    internal bool IsFlagged()
    {
      string kind = this.Kind;
      if ((object) kind != (object) this.lastTypeName)
      {
        this.lastTypeName = kind;
        this.isFlagged = !string.IsNullOrEmpty(kind) && (kind.EndsWith(StringTable.aHu(), StringComparison.OrdinalIgnoreCase) || GameSession.IsSpecialKey(kind));
      }
      return this.isFlagged;
    }

    /// <summary>
    /// Base range is scaled by (1 + LightningLevel), the group's weaken modifier, the global boost
    /// and the isolation multiplier. During a burst window the larger of that and burstRange wins.
    /// For example, 100 × 1.2 × 1 × 1 × 1.3 = 156, but with an active burst of 900 the result is
    /// 900.
    /// </summary>
    public float EffectiveRange()
    {
      float range = this.AttackRange() * (1f + this.Stats().LightningLevel) * GameSession.GetInstance().GetWeakenModifier(this.Group) * GameSession.GetInstance().GetBoostMultiplier() * this.GetEmpowerMultiplier();
      return (double) this.cooldownLeft > 0.0 ? Math.Max(range, this.burstRange) : range;
    }

    /// <summary>
    /// Isolated buildings get 1.3 times the range.
    /// </summary>
    internal float GetEmpowerMultiplier() => !this.IsIsolated ? 1f : 1.3f;

    internal float GetScaledRange() => this.AttackRange() * this.GetEmpowerMultiplier();

    /// <summary>
    /// Inside an active window the larger burst is kept; outside one the new amount replaces the
    /// old. Either way the window restarts at BurstWindow.
    /// </summary>
    private void ApplyBurst(float amount)
    {
      this.burstRange = (double) this.cooldownLeft > 0.0 ? Math.Max(this.burstRange, amount) : amount;
      this.cooldownLeft = BurstWindow;
    }

    /// <summary>
    /// Adds 300 to the distance with a floor of 900: 400 gives 900, and 800 gives 1100.
    /// </summary>
    public void ScheduleBurst(float distance) => this.ApplyBurst(Math.Max(distance + 300f, 900f));

    /// <summary>
    /// Unlike ScheduleBurst this has no 900 floor, so a point 100 away yields 400.
    /// </summary>
    public void ScheduleBurstTo(Vector2 point) => this.ApplyBurst(Vector2.Distance(this.GetCenter2(), point) + 300f);

    public float GetTotalSpeed() => this.Speed() + this.Stats().PoisonResist;

    /// <summary>
    /// Streak counts in whole tens because of integer division: Streak 25 adds 2%, so the default
    /// power gives 1.75 × (1 + BloodLevel) × 1.02 when the Ethereal skill applies.
    /// </summary>
    public float ComputeOutgoingDamage()
    {
      float damage = this.Power * (1f + this.Stats().BloodLevel);
      if (this.HasElement(EvvaBex.ElementType.Ethereal) && SpellKeys.HasSkill(this, StringTable.aHV()))
        damage *= 1f + (float) (this.Streak / 10) * 0.01f;
      return damage;
    }

    /// <summary>
    /// Armor stops at 0, but Streak still grows by the full amount: absorbing 10 with 4 armor
    /// leaves 0 armor and adds 10 to Streak.
    /// </summary>
    internal void AbsorbArmor(int amount)
    {
      if (amount <= 0)
        return;
      this.ArmorValue(Math.Max(0, this.ArmorValue() - amount));
      this.Streak += amount;
    }

    /// <summary>
    /// ComputeSurvivability already multiplies by (1 + EarthLevel), so the factor appears twice:
    /// with EarthLevel 0.5 the health term is scaled by 2.25.
    /// </summary>
    public long GetMaxTotalHealth() => (long) ((double) this.ComputeSurvivability() * (1.0 + (double) this.Stats().EarthLevel));

    public float GetStatSpeed() => this.Stats().SpiritLevel;

    public float GetStatPower() => this.Stats().RadiationLevel;

    public float GetStatDefense() => this.Stats().EtherealLevel;

    public float GetStatRange() => this.Stats().EnergyLevel;

    /// <summary>
    /// Hit radius is 0.5 plus the Energy level.
    /// </summary>
    public float GetHitRadius() => 0.5f + this.GetStatRange();

    public bool IsHiddenState() => this.isHidden;

    public void IsHiddenState(bool value) => this.isHidden = value;

    /// <summary>
    /// Depends on MaxHealth, not current health, so a building at 0 health with a positive maximum
    /// still counts.
    /// </summary>
    public bool HasHealth() => this.MaxHealth() > 0L;

    public bool IsBlockedState() => this.isBlocked;

    public void IsBlockedState(bool value) => this.isBlocked = value;

    internal void AddProjectile(Projectile projectile) => this.Projectiles.Add(projectile);

    internal void AddProjectile2(Projectile projectile) => this.Projectiles.Add(projectile);

    internal Texture2D ProjectileTexture() => this.projectileTexture;

    /// <summary>
    /// Shots fan out symmetrically around the aim line in 0.08-radian steps: a count of 3 gives
    /// -0.08, 0 and 0.08. Each shot has speed 800, a range of at least 900 and damage of at least
    /// 1.
    /// </summary>
    internal void FireVolley(Enemy target, int count)
    {
      if (target == null || !target.IsAlive() || !this.HasHealth() || count <= 0)
        return;
      Vector2 origin = this.GetAnchorPoint();
      Vector2 direction = target.Position - origin;
      // Normalising a zero vector would give NaN components, so a target exactly at the origin
      // point is aimed along +X.
      if (direction == Vector2.Zero)
        direction = new Vector2(1f, 0.0f);
      direction.Normalize();
      long damage = Math.Max(1L, this.Damage());
      for (int index = 0; index < count; ++index)
      {
        float angle = ((float) index - (float) (count - 1) / 2f) * 0.08f;
        Vector2 heading = Vector2.Transform(direction, Matrix.CreateRotationZ(angle));
        Projectile projectile = new Projectile(origin, heading, 800f, Math.Max(this.GetScaledRange(), 900f), damage, this.projectileTexture, this);
        projectile.A(false);
        projectile.A(this.PrimaryElement());
        this.Projectiles.Add(projectile);
      }
    }

    private bool IsAlternateType() => this.Kind == StringTable.fa();

    private bool HasOwner() => this.Link != null;

    internal FrameAnimation Emitter() => this.emitter;

    internal void Emitter(FrameAnimation value) => this.emitter = value;

    public float GetGrowthBonus() => 0.01f * (float) this.Level2;

    public long NextActionTick() => this.nextActionTick;

    public void NextActionTick(long value) => this.nextActionTick = value;

    public long GetHalfSurvivability() => this.ComputeSurvivability() / 2L;

    /// <summary>
    /// Level2 1 gives 1.01, and each further level adds 0.01.
    /// </summary>
    public float GetStageMultiplier() => 1f + 0.01f * (float) this.Level2;

    public bool IsFullyCharged() => (double) this.activeTime >= 1.5;

    /// <summary>
    /// activeTime 0.75 gives 0.5, and anything from 1.5 up gives 1.
    /// </summary>
    public float GetChargeRatio() => MathHelper.Clamp(this.activeTime / 1.5f, 0.0f, 1f);

    /// <summary>
    /// Falls linearly from 1 to 0 as RecoilTimer drains from 0.4.
    /// </summary>
    public float GetShakeRatio() => (double) this.RecoilTimer <= 0.0 ? 0.0f : MathHelper.Clamp(this.RecoilTimer / 0.4f, 0.0f, 1f);

    /// <summary>
    /// Rises from 0 to 1 and back over the shake: RecoilTimer 0.2 gives sin(0.5π) = 1.
    /// </summary>
    public float GetShakeWave() => (double) this.RecoilTimer <= 0.0 ? 0.0f : (float) Math.Sin((double) (1f - this.RecoilTimer / 0.4f) * Math.PI);

    public Color Tint() => this.tint;

    /// <summary>
    /// Each layer works on the result of the previous one, and later layers win. During the first
    /// 30% of a hit flash the colour fades from 90% white toward the base; afterwards red rises and
    /// falls along a sine. For example, hitFlash 0.1 gives progress 0.5 and a red weight near 0.78.
    /// The orange override replaces every earlier layer, and the charge glow is skipped while a
    /// flash runs.
    /// </summary>
    public Color ComputeTint()
    {
      Color color = Color.White;
      if (this.Level2 > 1 && this.Kind != StringTable.eT())
        color = this.GetRankColor();
      if ((double) this.hitFlash > 0.0)
      {
        float progress = 1f - this.hitFlash / 0.2f;
        color = progress < 0.3f
          ? Color.Lerp(color, Color.White, 0.9f * (1f - progress / 0.3f))
          : Color.Lerp(color, Color.Red, (float) Math.Sin((double) ((progress - 0.3f) / 0.7f) * Math.PI));
      }
      if (this.Group == -500)
      {
        // pulse swings between 0.5 and 1, so the red blend weight ranges from 0.35 to 0.7.
        float pulse = 0.75f + 0.25f * (float) Math.Sin(GameSession.GetInstance().GetElapsedTime().TotalSeconds * 4.0);
        color = Color.Lerp(color, new Color(byte.MaxValue, (byte) 90, (byte) 90), 0.7f * pulse);
      }
      if (this.Kind == StringTable.aHv() && this.Bonus > 0L)
        color = Color.Orange;
      if (this.Kind == StringTable.jc() && (double) this.ChargeProgress > 0.0 && (double) this.hitFlash <= 0.0)
        color = Color.Lerp(color, Building.GlowColor, this.ChargeProgress * 0.8f);
      return color;
    }

    /// <summary>
    /// Level3 values outside 1–5, including the default 0, map to Gold.
    /// </summary>
    public Color GetRarityColor()
    {
      switch (this.Level3)
      {
        case 1:
          return Color.MediumTurquoise;
        case 2:
          return Color.LightSkyBlue;
        case 3:
          return Color.Cyan;
        case 4:
          return Color.MediumPurple;
        case 5:
          return Color.MediumAquamarine;
        default:
          return Color.Gold;
      }
    }

    /// <summary>
    /// Uses the same Level3 cases as GetRarityColor, with the same fallback for values outside 1–5.
    /// </summary>
    public string GetRarityName()
    {
      switch (this.Level3)
      {
        case 1:
          return StringTable.aHW();
        case 2:
          return StringTable.aHw();
        case 3:
          return StringTable.aHX();
        case 4:
          return StringTable.aHx();
        case 5:
          return StringTable.aHY();
        default:
          return StringTable.aHy();
      }
    }
  }
}
