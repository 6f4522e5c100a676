/*
 * Holds a creature's state and derives its combat numbers, movement speed, pathing and draw
 * feedback from it. The constructor picks a sprite animator, creates a SpriteAnimator controller
 * when the texture maps to a unit index, and loads the shared shader. Element choice, merging and
 * upgrading change stats, then RecalculateRange rescales the body from the base size kept in Burst
 * and Tally. hitFlashTimer and DissipateTimer drive Tint, PulseScale and ShakeStrength. The static
 * blockedCells set is shared by every creature: DrawHighlight adds to it so each host origin is
 * drawn once, and ClearDrawnTiles empties it.
 */
using System;
using System.Collections.Generic;
using Boss;
using EvvaBex;
using EvvaBex.Bosses;
using Game.Ui;
using Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game;

public partial class Creature
{
    public int OwnerId = -1;
    private readonly PredictiveTrail Mover = new PredictiveTrail();
    private long Health = 50L;
    public long MaxHealth = 50L;
    public int MoveSpeed = 250;
    public long Attack = 1L;
    private int BodyWidth = 250;
    private int BodyHeight = 250;
    private List<PathNode> waypoints = new List<PathNode>();
    private float attackInterval = 1.5f;
    private float reach = 100f;
    private List<Anchor> ActiveDebuffs = new List<Anchor>();
    internal int CellX = -1;
    internal int CellY = -1;
    public int SortOrder = -1;
    private bool IsStuck = true;
    internal List<Attachment> ActiveEffects = new List<Attachment>();
    private float DamageScale = 1f;
    private Dictionary<int, int> EarthStacks = new Dictionary<int, int>();
    private int nextId = 1;
    private Dictionary<int, Creature> monstersById = new Dictionary<int, Creature>();
    /// <summary>
    /// Starts at int.MinValue so the first UpdateLevelLabels call rebuilds the labels, unless the
    /// id is itself int.MinValue.
    /// </summary>
    private int lastLevel = int.MinValue;
    private Queue<Point> RecentCells = new Queue<Point>();
    private float MoveInterval = 1.5f;
    /// <summary>
    /// Only Item1 is read in this code: BuffMultiplier sums it across all entries.
    /// </summary>
    internal List<(float, float)> Buffs = new List<(float, float)>();
    private float sight = 5f;
    internal int LastFrame = -1;
    internal int OrderSlot = -1;
    internal int HomeAreaId = -1;
    internal int Ticks = 1;
    internal int Focus = -1;
    internal double FocusTime = -1000d;
    /// <summary>
    /// Crit damage multiplier in ModifyDamage: a 100 hit becomes 175.
    /// </summary>
    public float ProcMultiplier = 1.75f;
    private float footprint = 200f;
    private float magicRating = 2.5f;
    private Color AuraColor = Color.White;
    private double hitEffectStart = -1d;
    private Dictionary<int, float> SpiritLinkDamage = new Dictionary<int, float>();
    private Vector2 facing = new Vector2(0f, 1f);
    public float Opacity = 1f;
    private int auraId = -1;
    private float alpha = 1f;
    internal int ShotCount = 3;
    private long cachedCount = long.MinValue;
    private long cachedHealth = long.MinValue;
    private long cachedMaxHealth = long.MinValue;
    private int lastSell = int.MinValue;
    private int lastCast = int.MinValue;
    internal int LastUpgrade = int.MinValue;

    public Creature(
        Vector2 position,
        Texture2D texture,
        int bodyWidth = 200,
        int bodyHeight = 200,
        int textureColumns = 8,
        int frameWidth = 64,
        int frameHeight = 64)
    {
        BodyWidth = bodyWidth;
        BodyHeight = bodyHeight;
        Position = position;
        int columns = textureColumns;
        if (texture != null)
        {
            // The three wide sheets force 6 columns, whatever textureColumns says.
            if (texture == MainGame.Instance().pixelTexture2.WideSheetA()
                || texture == MainGame.Instance().pixelTexture2.WideSheetB()
                || texture == MainGame.Instance().pixelTexture2.WideSheetC())
                columns = 6;
            Animator = new AnimatedSprite(texture, frameWidth, frameHeight, columns, 0.1f);
        }
        else
        {
            // A null texture gets the fallback sheet at fixed 64x64 frames and 8 columns, and the
            // frame arguments are ignored. Sprite below is still set to null.
            Animator = new AnimatedSprite(MainGame.Instance().pixelTexture2.FallbackSheet(), 64, 64, 8, 0.1f);
        }
        Sprite = texture;
        // Controller is only assigned when the library finds the texture; otherwise Draw and
        // IsTargetInRange fall back to the Animator path or return false.
        int unitIndex = SpriteLibrary.FindUnitIndex(texture, MainGame.Instance().pixelTexture2);
        if (unitIndex >= 0)
            Controller = new SpriteAnimator(unitIndex);
        // LoadShader returns early when given the same effect, so parameter lookup happens once
        // across constructions.
        LoadShader(MainGame.Instance().pixelTexture2.CreatureEffect());
    }

    internal SpriteAnimator ActiveSprite() => Controller;

    /// <summary>
    /// Gate for everything that uses Controller: the sprite library must be initialized as well as
    /// the controller present.
    /// </summary>
    private bool HasSprite() => SpriteLibrary.IsInitialized && Controller != null;

    public bool IsReady() => CanSpreadDamage;

    internal void Refresh()
    {
        ClearStatusEffects();
    }

    public bool IsAffected() => IsChilled || IsInvulnerable;

    public bool IsStunned2() => IsInvulnerable;

    /// <summary>
    /// FlameDasher always moves at full speed; otherwise invulnerable stops it and chill uses
    /// DamageScale floored at 0.05. Haste multiplies the result by 1.35, so chilled with
    /// DamageScale 0.02 and haste gives 0.05 * 1.35 = 0.0675, while invulnerable stays 0.
    /// </summary>
    public float SpeedFactor()
    {
        return (Special2() == SpecialType.FlameDasher ? 1f
                : IsInvulnerable ? 0f
                : IsChilled ? Math.Max(0.05f, DamageScale)
                : 1f)
            * (HasteTimer > 0f ? 1.35f : 1f);
    }

    public int Id() => id;

    public void SetId(int value) => id = value;

    public Dictionary<int, Creature> GetNeighbors() => monstersById;

    /// <summary>
    /// Rebuilds the seven labels as the id followed by a localized suffix, only when the id differs
    /// from the last one built.
    /// </summary>
    private void UpdateLevelLabels()
    {
        if (lastLevel == Id())
            return;
        lastLevel = Id();
        FireLabel = $"{Id()}{Localization.LocalizedText.FireLevelSuffix()}";
        IceLabel = $"{Id()}{Localization.LocalizedText.IceLevelSuffix()}";
        PoisonLabel = $"{Id()}{Localization.LocalizedText.PoisonLevelSuffix()}";
        Caption = $"{Id()}{Localization.LocalizedText.CaptionLevelSuffix()}";
        DamageLabel = $"{Id()}{Localization.LocalizedText.DamageLevelSuffix()}";
        BloodLabel = $"{Id()}{Localization.LocalizedText.BloodLevelSuffix()}";
        Footnote = $"{Id()}{Localization.LocalizedText.FootnoteLevelSuffix()}";
    }

    /// <summary>
    /// Hits is capped at 100. Once it is reached, neither Shots nor Spread is touched any more.
    /// Shots keeps the largest value seen, and Spread resets to 5 on every counted hit.
    /// </summary>
    public void RecordHit(int shots)
    {
        if (Hits < 100)
        {
            Hits++;
            Shots = Math.Max(Shots, shots);
            Spread = 5f;
        }
    }

    /// <summary>
    /// Example: Hits 20 and Shots 3 give 0.6. Hits 100 and Shots 11 would give 11, capped to 10.
    /// </summary>
    public float DamageBonus() => Math.Min(Hits * Shots * 0.01f, 10f);

    public bool HasHitBonus() => Hits > 0 && Spread > 0f;

    public int HitCount() => Hits;

    public SpecialType Special2() => Special;

    private void SetSpecial(SpecialType value) => Special = value;

    public bool HasSpecial() => Special2() != SpecialType.None;

    public string Label() => Name;

    public void SetLabel(string value) => Name = value;

    public float Sight() => sight;

    public void SetSight(float value) => sight = value;

    /// <summary>
    /// Works in screen space: the radius is the larger body side times the controller scale, 1.1
    /// and the stack bonus. A 250 body at scale 1 with bonus 1 gives 275.
    /// </summary>
    internal bool IsTargetInRange(Vector2 point, float radius)
    {
        if (!HasSprite() || Controller == null)
            return false;
        Vector2 center = Camera.WorldToScreen(Position.X, Position.Y);
        float reachRadius = Math.Max(BodyWidth, BodyHeight)
                          * Controller.Scale()
                          * 1.1f * GetStackBonus();
        return PixelCollision.Intersects(Controller, center, reachRadius, point, radius);
    }

    /// <summary>
    /// Throttled scan. The pause resets to 0.3 plus 0.02 per value of the id's low three bits, 0.30
    /// to 0.44, which staggers creatures. For example, id 13 has 13&amp;7 = 5, giving 0.40.
    /// </summary>
    private void UpdateScan(float elapsed)
    {
        PathPause -= elapsed;
        if (PathPause > 0f)
            return;
        PathPause = 0.3f + (Id() & 7) * 0.02f;
        // No aim point available clears both focus flags.
        if (!MainGame.Instance().TryGetAimPoint(this, out Vector2 aimPoint, out bool direct))
        {
            IsFocusing = false;
            FocusPoint = null;
            return;
        }
        if (direct)
        {
            // Only on the transition into direct focus (not yet focusing, or still holding a
            // point) are the flags reset, the creature marked stuck and Bounce reloaded, so
            // repeated direct scans do not keep resetting Bounce.
            if (!IsFocusing || FocusPoint.HasValue)
            {
                IsFocusing = true;
                FocusPoint = null;
                IsStuck = true;
                Bounce = MoveInterval;
            }
            return;
        }
        // An indirect aim stores the point to walk toward and forces a re-path.
        IsFocusing = false;
        FocusPoint = aimPoint;
        IsStuck = true;
    }

    /// <summary>
    /// Samples the segment from a to b every 0.35 cell, testing the centre line and points a
    /// quarter cell to either side. Samples that land in b's own cell are skipped, and so are the
    /// side samples at the start point. With cell 64 and distance 200, steps = ceil(200 / 22.4) =
    /// 9, so 10 positions of 3 samples each. Because dist is at least 1 past the early return,
    /// steps is at least 1 and the division is safe.
    /// </summary>
    private static bool HasClearPath(DungeonMap map, Vector2 a, Vector2 b)
    {
        int cell = map.TileSize();
        Vector2 d = b - a;
        float dist = d.Length();
        if (dist < 1f) return true;

        // Perpendicular offset of ±¼ cell so both corridor sides are checked.
        Vector2 perp = new Vector2(-d.Y, d.X) / dist * (cell * 0.25f);

        int ax = (int)(b.X / cell);   // endpoint-B cell — skip all sample checks
        int ay = (int)(b.Y / cell);

        int steps = (int)MathF.Ceiling(dist / (cell * 0.35f));
        for (int i = 0; i <= steps; i++)
        {
            Vector2 mid = a + d * (i / (float)steps);
            for (int s = -1; s <= 1; s++)                      // centre + both sides
            {
                Vector2 pt = mid + perp * s;
                int cx = (int)(pt.X / cell), cy = (int)(pt.Y / cell);
                if ((cx == ax && cy == ay) || (i == 0 && s != 0))
                    continue;
                if (!map.IsOpen(cx, cy)) return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Needs an order slot and a map. On failure, the existing waypoints are left as they were.
    /// </summary>
    private bool BuildPath(DungeonMap map, Vector2 target, bool snap)
    {
        if (OrderSlot < 0 || map == null) return false;

        int cell = map.TileSize();
        Point to = new((int)(target.X / cell), (int)(target.Y / cell));

        // Snap moves the target to its cell centre: with cell 64, target (130, 70) becomes cell
        // (2, 1) and point (160, 96).
        if (snap)
            target = new Vector2(to.X * cell + cell * 0.5f, to.Y * cell + cell * 0.5f);

        if (!HasClearPath(map, Position, target))
            return false;

        // The path is replaced by one node at the target, and pathStep restarts at 0.
        waypoints.Clear();
        var q = waypoints;
        q.Add(new()
        {
            Cell = to,
            Center = target,
            Walkable = true
        });
        pathStep = 0;
        return true;
    }

    /// <summary>
    /// FocusTime records the game's elapsed time in seconds when the focus was set.
    /// </summary>
    internal void SetFocus(int id)
    {
        Focus = id;
        FocusTime = MainGame.Instance().Elapsed().TotalSeconds;
    }

    /// <summary>
    /// Sizes are truncated to int. Burst and Tally are scaled only once captured, so the base used
    /// by RecalculateRange grows with the body. While Burst is 0, RecalculateRange will later
    /// capture the already scaled size.
    /// </summary>
    internal void ScaleRange(float multiplier)
    {
        BodyWidth = (int)(BodyWidth * multiplier);
        BodyHeight = (int)(BodyHeight * multiplier);
        if (Burst != 0)
        {
            Burst = (int)(Burst * multiplier);
            Tally = (int)(Tally * multiplier);
        }
    }

    public void SetFocusPoint(Vector2? tp)
    {
        FocusPoint = tp;
        IsStuck = true;
    }

    /// <summary>
    /// Returns 1 plus the sum of Item1, accumulated in double. Entries 0.2 and 0.1 give 1.3, and
    /// negative entries lower it.
    /// </summary>
    public float BuffMultiplier()
    {
        var q = Buffs.Count;
        if (q == 0)
            return 1f;
        double total = 0;
        for (int i = 0; i < q; i++)
            total += Buffs[i].Item1;
        return 1 + (float)total;
    }

    public Affinity CurrentStatus() => Mind;

    public void SetCurrentStatus(Affinity value) => Mind = value;

    public long InstallTick() => Reserve;

    public void SetInstallTick(long value) => Reserve = value;

    public ElementType PrimaryElement() => PrimaryElement2;

    private void SetPrimaryElement(ElementType value) => PrimaryElement2 = value;

    public ElementType SecondaryElement2() => SecondaryElement;

    private void SetSecondaryElement(ElementType value) => SecondaryElement = value;

    /// <summary>
    /// Sets elements and status only; ApplyElements below also grants stat bonuses.
    /// </summary>
    public void SetElements(ElementType primary, ElementType secondary)
    {
        SetPrimaryElement(primary);
        SetSecondaryElement(secondary);
        UpdateElementStatus();
    }

    public void ApplyElements(ElementType primary, ElementType secondary)
    {
        SetPrimaryElement(primary);
        SetSecondaryElement(secondary);
        ApplyElementBonus(primary);
        // A duplicate element is applied once, so Fire/Fire gives a single 10% attack boost.
        if (secondary != primary)
            ApplyElementBonus(secondary);
        UpdateElementStatus();
    }

    /// <summary>
    /// Multiplicative boosts are truncated and floored at 1, so Fire on Attack 1 computes 1.1 and
    /// stays 1. Earth, Holy and Nature raise MaxHealth and refill health. Ice divides
    /// attackInterval by 1.1 with a 0.4 floor, so 1.5 becomes about 1.364. Elements not listed
    /// change nothing.
    /// </summary>
    private void ApplyElementBonus(ElementType element)
    {
        switch (element)
        {
            case ElementType.Fire:
                Attack = Math.Max(1L, (long)(Attack * 1.1));
                break;

            case ElementType.Earth:
                MaxHealth = Math.Max(1L, (long)(MaxHealth * 1.15));
                SetHealth(MaxHealth);
                break;

            case ElementType.Ice:
                attackInterval = Math.Max(0.4f, attackInterval / 1.1f);
                break;

            case ElementType.Lightning:
                MoveSpeed = (int)(MoveSpeed * 1.15f);
                break;

            case ElementType.Poison:
                Attack = Math.Max(1L, (long)(Attack * 1.15));
                break;

            case ElementType.Radiation:
                Level2 += 5;
                break;

            case ElementType.Energy:
                Attack = Math.Max(1L, (long)(Attack * 1.05));
                break;

            case ElementType.Ethereal:
                SetCritChance(CritChance() + 0.01f);
                break;

            case ElementType.Spirit:
                Bounty += 5;
                break;

            case ElementType.Blood:
                Attack = Math.Max(1L, (long)(Attack * 1.08));
                break;
			
            case ElementType.Holy:
	            Attack = Math.Max(1L, (long)(Attack * 1.05));
	            MaxHealth = Math.Max(1L, (long)(MaxHealth * 1.05));
	            SetHealth(MaxHealth);
	            break;
	        
	        case ElementType.Nature:
		        SetCritChance(CritChance() + 0.01f);
		        MaxHealth = Math.Max(1L, (long)(MaxHealth * 1.05));
		        SetHealth(MaxHealth);
		        break;
        }
    }

    private void UpdateElementStatus()
    {
        // Blood, Holy, Nature and None have no mapping and keep the current status.
        var pal = PrimaryElement() switch
        {
            ElementType.Fire => Affinity.Fire,
            ElementType.Ice => Affinity.Ice,
            ElementType.Poison => Affinity.Poison,
            ElementType.Lightning => Affinity.Lightning,
            ElementType.Radiation => Affinity.Radiation,
            ElementType.Energy => Affinity.Energy,
            ElementType.Ethereal => Affinity.Ethereal,
            ElementType.Spirit => Affinity.Spirit,
            ElementType.Earth => Affinity.Earth,
            _ => CurrentStatus(),
        };
        SetCurrentStatus(pal);
    }

    /// <summary>
    /// factor is a percentage: 50 divides by 1.5, taking attackInterval from 1.5 to 1.0 and
    /// magicRating from 2.5 to about 1.667. Both are floored at 0.4, and zero or negative factors
    /// are ignored.
    /// </summary>
    public void ReduceIntervals(float factor)
    {
        if (factor <= 0f)
            return;
        attackInterval = Math.Max(0.4f, attackInterval / (1f + factor / 100f));
        magicRating = Math.Max(0.4f, magicRating / (1f + factor / 100f));
    }

    /// <summary>
    /// Heals a percentage of dealt damage. Bounty is the base percent, and each LightningMomentum
    /// trait adds 10 while health is at or below 30% of max. Bounty 5, two traits and low health
    /// give 25%, so 400 damage heals 100 times the bleed multiplier, capped at MaxHealth. Dead
    /// creatures and non-positive damage are skipped.
    /// </summary>
    internal void ApplySpiritDrain(long directDamage)
    {
        int drainPercent = Bounty;
        int prime = CountTrait(ItemTrait.LightningMomentum);
        if (prime > 0 && MaxHealth > 0 && GetHealth() <= (long)(MaxHealth * 0.3f))
            drainPercent += 10 * prime;

        if (drainPercent <= 0 || !HasHealth() || directDamage <= 0)
            return;
        long a = (long)(directDamage * (drainPercent / 100.0));
        a = (long)(a * GetBleedMultiplier());
        SetHealth(Math.Min(EnemySpawner.AddClamped(GetHealth(), a), MaxHealth));
    }

    private long ModifyDamage(long baseDamage, out bool crit, long spend = 0L)
    {
        // A crit comes either from the trait-driven triple counter or from a random roll against
        // Mass. Only the first kind triggers the self-heal below.
        bool isCrit = TraitCounts != null && Core.TickTripleCounter(Effects, CountTrait(ItemTrait.LightningCrit));
        crit = isCrit || Mass > 0.0f && MainGame.Instance().Rng.NextDouble() < Mass;

        long damage = crit ? (long)(baseDamage * ProcMultiplier) : baseDamage;

        if (TraitCounts != null)
        {
            // The streak counter is only updated when a spend amount is passed.
            if (spend != 0L)
                Core.UpdateStreakCounter(Effects, CountTrait(ItemTrait.EarthSpend), spend);

            damage = (long)(damage * Core.TickBurstMultiplier(Effects, CountTrait(ItemTrait.NatureDrain)));

            // A trait crit heals 20% of the final damage, at least 1, capped at MaxHealth.
            if (isCrit && damage > 0 && HasHealth())
                SetHealth(Math.Min(MaxHealth, GetHealth() + Math.Max(1L, (long)(damage * 0.2f))));
        }

        return damage;
    }

    /// <summary>
    /// Prefers the unit controller, and falls back to the plain animator when the sprite path is
    /// unavailable.
    /// </summary>
    internal void Draw(SpriteBatch spriteBatch, Vector2 position, float angle,
        Color? blend = null)
    {
        if (HasSprite() && Controller != null)
            Controller.Draw(spriteBatch, position, angle, blend, 1f);
        else
            Animator?.Draw(spriteBatch, position, false, angle, blend, 1f);
    }

    internal static string GetElementName(ElementType element)
    {
        // None and any unlisted element yield null.
        return element switch
        {
            ElementType.Fire => Localization.LocalizedText.ElementFire(),
            ElementType.Earth => Localization.LocalizedText.ElementEarth(),
            ElementType.Ice => Localization.LocalizedText.ElementIce(),
            ElementType.Lightning => Localization.LocalizedText.ElementLightning(),
            ElementType.Poison => Localization.LocalizedText.ElementPoison(),
            ElementType.Radiation => Localization.LocalizedText.ElementRadiation(),
            ElementType.Energy => Localization.LocalizedText.ElementEnergy(),
            ElementType.Ethereal => Localization.LocalizedText.ElementEthereal(),
            ElementType.Spirit => Localization.LocalizedText.ElementSpirit(),
            ElementType.Blood => Localization.LocalizedText.ElementBlood(),
            ElementType.Holy => Localization.LocalizedText.ElementHoly(),
            ElementType.Nature => Localization.LocalizedText.ElementNature(),
            _ => null
        };
    }

    public int Tier() => Chain;

    internal void SetTier(int value) => Chain = value;

    public bool HasTier() => Tier() > 0;

    public int NextTier() => Tier() + 1;

    /// <summary>
    /// Absorbs another creature. It gains 30% of the donor's max and current health, with current
    /// floored at 0: donor max 200 and current 150 add 60 and 45, and current is capped at the new
    /// max. The donor's full Attack is added. Tier becomes own + 1 + donor tier, capped at 3.
    /// Special and elements are adopted only if this creature has none, and other stats take the
    /// larger value. RecalculateRange runs last so the body follows the new tier.
    /// </summary>
    internal void Merge(Creature from)
    {
        if (from == null)
            return;
        long addedHealth    = (long)(from.MaxHealth    * 0.3);
        long addedCurrent   = (long)(Math.Max(0L, from.GetHealth()) * 0.3);
        MaxHealth           = EnemySpawner.AddClamped(MaxHealth, addedHealth);
        SetHealth(Math.Min(EnemySpawner.AddClamped(GetHealth(), addedCurrent), MaxHealth));
        Attack              = EnemySpawner.AddClamped(Attack, from.Attack);
        SetTier(Math.Min(3, Tier() + 1 + from.Tier()));
        if (Special2() == SpecialType.None && from.Special2() != SpecialType.None) ApplySpecialType(from.Special2());
        if (PrimaryElement() == ElementType.None && from.PrimaryElement() != ElementType.None) SetElements(from.PrimaryElement(), from.SecondaryElement2());
        Bounty              = Math.Max(Bounty, from.Bounty);
        SetCritChance(Math.Max(CritChance(), from.CritChance()));
        Level2              = Math.Max(Level2, from.Level2);
        BonusDamagePercent  = Math.Max(BonusDamagePercent, from.BonusDamagePercent);
        RecalculateRange();
    }

    internal void Upgrade(int tier, SpecialType specialType, ElementType primaryElement, ElementType secondaryElement)
    {
        // The tier is set directly, with no cap here, unlike Merge.
        SetTier(tier);
        if (Special2() == SpecialType.None && specialType != SpecialType.None)
            ApplySpecialType(specialType);
        if (PrimaryElement() == ElementType.None && primaryElement != ElementType.None)
            SetElements(primaryElement, secondaryElement);
        RecalculateRange();
    }

    /// <summary>
    /// The first call captures the current body as the base in Burst and Tally. Size is then
    /// recomputed from that base, so repeated calls do not compound. Scale is 1 plus 0.08 per tier,
    /// capped at 1.6 from tier 8 up: tier 3 gives 1.24, turning a 200 base into 248.
    /// </summary>
    private void RecalculateRange()
    {
        if (Burst == 0)
        {
            Burst = BodyWidth;
            Tally = BodyHeight;
        }
        float scale = Math.Min(1.6f, 1f + Tier() * 0.08f);
        BodyWidth = (int)(Burst * scale);
        BodyHeight = (int)(Tally * scale);
    }

    public float CritChance() => Surge;

    public void SetCritChance(float value) => Surge = value;

    public bool IsMarked() => IsRecoiling;

    public void SetMarked(bool value) => IsRecoiling = value;

    public long LastHit() => Stock;

    public void SetLastHit(long value) => Stock = value;

    public float Footprint() => footprint;

    public void SetFootprint(float value) => footprint = value;

    public bool IsHidden2() => isHidden;

    public void SetHidden(bool value) => isHidden = value;

    public float SlowFactor() => Wrath;

    public void SetSlowFactor(float value) => Wrath = value;

    public Aura Aura() => Weapon;

    private void SetAura(Aura value) => Weapon = value;

    public BossType BossKind() => Boss;

    private void SetBossKind(BossType value) => Boss = value;

    internal bool IsShaking() => DissipateTimer > 0;

    /// <summary>
    /// Quadratic fade of the remaining flash relative to 0.4: a timer of 0.2 gives 0.5 squared =
    /// 0.25.
    /// </summary>
    internal float HitFlashStrength()
    {
        if (hitFlashTimer <= 0)
            return 0;

        float p = hitFlashTimer / 0.4f;
        return p * p;
    }

    /// <summary>
    /// A sine hump over the shake timer. It is 0 at 0.35 and again as the timer nears 0, and peaks
    /// near 0.25, so it rises fast and decays slowly.
    /// </summary>
    private float ShakeStrength()
    {
        if (DissipateTimer <= 0)
            return 0;
        return (float)Math.Sin(Math.Pow(1f - DissipateTimer / 0.35f, 0.55f) * Math.PI);
    }

    /// <summary>
    /// Needs the creature alive, shaking, not placed and not disabled. An elemental creature must
    /// also not be stunned.
    /// </summary>
    internal bool CanFire() => HasHealth() && IsShaking() && !IsPlaced() && !IsDisabled && (PrimaryElement() == ElementType.None || !IsStunned());

    public Color Tint()
    {
        Color tint = HasSprite() && useWhiteTint ? Color.White : GetAuraColor();
        // Owned creatures (OwnerId 0 or more) shift 65% toward green.
        if (OwnerId >= 0)
            tint = Color.Lerp(tint, new Color(50, 255, 70), 0.65f);
        if (DissipateTimer > 0)
        {
            Color shock = Color.Lerp(AuraColor, Color.White, 0.55f);
            tint = Color.Lerp(tint, shock, 0.5f * ShakeStrength());
        }
        // For the first 28% of the flash the tint fades from 90% white; after that it pulses red
        // along a sine. A timer of 0.4 gives 90% white, and 0.2 gives p = 0.5 and about 82% red.
        if (hitFlashTimer > 0)
        {
            float p = 1f - hitFlashTimer / 0.4f;
            if (p < 0.28f)
            {
                tint = Color.Lerp(tint, Color.White, 0.9f * (1f - p / 0.28f));
            }
            else
            {
                tint = Color.Lerp(tint, Color.Red, (float)Math.Sin((p - 0.28f) / 0.72f * Math.PI));
            }
        }
        return tint;
    }

    /// <summary>
    /// Adds up to 0.1 at the flash midpoint (timer 0.2) plus up to 0.05 from the shake.
    /// </summary>
    internal float PulseScale()
    {
        float scale = 1f;
        if (hitFlashTimer > 0)
            scale += 0.1f * (float)Math.Sin((1f - hitFlashTimer / 0.4f) * Math.PI);
        if (DissipateTimer > 0)
            scale += 0.05f * ShakeStrength();
        return scale;
    }

    public bool IsPlaced() => IsPhasing;

    private void SetPlaced(bool value) => IsPhasing = value;

    /// <summary>
    /// blockedCells is static and shared. DrawHighlight will not redraw an origin until this clears
    /// it.
    /// </summary>
    public static void ClearDrawnTiles()
    {
        blockedCells.Clear();
    }

    public static void ClearShownTiles()
    {
        reservedCells.Clear();
    }

    /// <summary>
    /// The effect and its parameters are cached statically for all creatures. Parameter names come
    /// from localized text lookups, and only pass 0 of the current technique is kept.
    /// </summary>
    private static void LoadShader(Effect effect)
    {
        if (effect == ShaderEffect)
            return;
        ShaderEffect = effect;
        ParamTint = effect.Parameters[Localization.LocalizedText.ShaderTint()];
        ParamTime = effect.Parameters[Localization.LocalizedText.ShaderTime()];
        ParamGlow = effect.Parameters[Localization.LocalizedText.ShaderGlow()];
        ParamScale = effect.Parameters[Localization.LocalizedText.ShaderScale()];
        ParamOffset = effect.Parameters[Localization.LocalizedText.ShaderOffset()];
        ParamAlpha = effect.Parameters[Localization.LocalizedText.ShaderAlpha()];
        shaderPass = effect.CurrentTechnique.Passes[0];
    }

    public static void DrawText(SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 position, Color color,
        float scale, float outline = 1.5f, Color? outlineColor = null, Vector2? origin = null)
    {
        OutlinedText.Draw(spriteBatch, font, text, position, color, scale, outline, outlineColor, origin);
    }

    /// <summary>
    /// Draws the host origin's tile in red. This needs a live creature, a host with remaining value
    /// and the creature's own cell in bounds on a Path tile. Each origin is drawn once until
    /// ClearDrawnTiles runs. Isometric cameras use the highlight tile at 25% red, and the flat view
    /// fills the cell rectangle at 10%.
    /// </summary>
    public void DrawHighlight(SpriteBatch spriteBatch)
    {
        if (!HasHealth())
            return;
        if (Host == null || Host.GetRemaining() <= 0L)
            return;
        DungeonMap map = MainGame.Instance().tileMap;
        int cell = map.TileSize();
        Point origin = new((int)(Host.Origin.X / cell), (int)(Host.Origin.Y / cell));
        Point at = new((int)(Position.X / cell), (int)(Position.Y / cell));
        if (at.X < 0 || at.Y < 0 || at.X >= map.Rows() || at.Y >= map.Columns())
            return;
        if (map.Tiles2[at.X, at.Y] != Tile.Path)
            return;
        if (blockedCells.Contains(origin))
            return;
        blockedCells.Add(origin);
        if (Camera.IsIsometric)
        {
            Camera.DrawTile(spriteBatch, MainGame.Instance().pixelTexture2.TileHighlight(), origin.X, origin.Y, Color.Red * 0.25f);
            return;
        }
        Rectangle bounds = new(origin.X * cell, origin.Y * cell, cell, cell);
        spriteBatch.Draw(MainGame.Instance().pixelTexture2.WhitePixel(), bounds, Color.Red * 0.1f);
    }

    public bool IsHighlighted() => IsShaderReady;

    private void SetHighlighted(bool value) => IsShaderReady = value;
}
