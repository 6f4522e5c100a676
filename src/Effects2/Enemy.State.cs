/*
 * Keeps an enemy's combat stats and status flags, and provides the math that changes them: charge
 * stacks, element upgrades, healing, crit handling, merging two enemies and tier-based resizing.
 * Health and MaxHealth are shared by ApplyElementUpgrade, ApplyHealing, AbsorbDamage and
 * MergeFrom, and each path clamps Health to MaxHealth where it writes both. width and height are
 * shared by the constructor, RecalculateSize, Boost and Slow, and RecalculateSize captures the
 * first size it sees as the base for later tier scaling. The drawing helpers read hitFlashTimer
 * and TintBlend to derive tint, flash intensity and scale. SpawnEmbers throttles particle emission
 * with a time accumulator, and DrawCellHighlight uses the static OccupiedCells set, which
 * ClearDrawnCells must empty before cells can be highlighted again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvvaBex;
using EvvaBex.Bosses;
using Core;
using App.Rendering;
using App.Strings;
using Menus;

using StbImageSharp;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Concurrent;
using Microsoft.Xna.Framework;
using System.Diagnostics.CodeAnalysis;

namespace Effects2
{
    public partial class Enemy
    {
        /// <summary>
        /// Health starts equal to MaxHealth; healing, merging and the Earth, Holy and Nature
        /// upgrades keep it at or below MaxHealth.
        /// </summary>
        internal long Health = 50;
        public long MaxHealth = 50;
        public int BaseSpeed = 250;
        public long BaseDamage = 1;
        /// <summary>
        /// The constructor overwrites these. RecalculateSize, Boost and Slow rescale them
        /// afterwards.
        /// </summary>
        private int width = 250;
        private int height = 250;
        /// <summary>
        /// Starts true, and SetTargetPoint sets it true again whenever a target is assigned.
        /// </summary>
        private bool isDisabled = true;
        public int Lane = -1;
        internal List<FloatingText> attachments = new List<FloatingText>();
        private float chillAmount = 1f;
        private Queue<Point> recentCells = new Queue<Point>();
        private float BaseRepathDelay = 1.5f;
        private int idCounter = 1;
        private Dictionary<int, Enemy> companionsById = new Dictionary<int, Enemy>();
        private Dictionary<int, float> damageByAttacker = new Dictionary<int, float>();
        private int lastHash = int.MinValue;

        private void UpdateLabels()
        {
            // The labels are rebuilt only when Id changes. lastHash starts at int.MinValue so
            // that the first call builds them.
            if (lastHash == Id)
            {
                return;
            }
            lastHash = Id;
            // Each label is Id concatenated with a different StringTable entry, so every label
            // begins with the decimal text of Id.
            displayName = Id + StringTable.aDg();
            damageLabel = Id + StringTable.aDH();
            iconKey = Id + StringTable.aDh();
            cooldownLabel = Id + StringTable.aDI();
            popupText = Id + StringTable.aDi();
            bloodLabel = Id + StringTable.aDJ();
            category = Id + StringTable.aDj();
        }

        /// <summary>
        /// Only Item1 of each pair is read here; GetHitMultiplier sums it.
        /// </summary>
        internal List<(float, float)> Effects = new();

        /// <summary>
        /// OccupiedCells is static and shared by all enemies. Until it is cleared, any cell
        /// highlighted once is skipped by every later DrawCellHighlight call.
        /// </summary>
        public static void ClearDrawnCells()
        {
            OccupiedCells.Clear();
        }

        public static void ClearMarkedCells()
        {
            ReservedCells.Clear();
        }

        /// <summary>
        /// Counts hits up to 100, keeps the largest stack size seen and resets chargeTimer to 5. At
        /// 100 hits the call is ignored entirely, so the timer is not refreshed either.
        /// </summary>
        public void AddStack(int stacks)
        {
            if (chargeHits >= 100)
            {
                return;
            }

            ++chargeHits;
            chargeStacks = Math.Max(chargeStacks, stacks);
            chargeTimer = 5;
        }

        public float GetStackBonus()
        {
            // Bonus is hits × stacks × 1%, capped at 10. For example, 20 hits with stacks 3 give
            // 0.6, and 100 hits with stacks 20 would give 20 but return 10.
            return Math.Min(chargeHits * chargeStacks * 0.01f, 10);
        }

        public bool HasStacks()
        {
            // Both parts are required, so a positive hit count alone is not enough once
            // chargeTimer is at or below zero.
            return chargeHits > 0 && chargeTimer > 0;
        }

        public int GetStackCount()
        {
            return chargeHits;
        }

        public SpecialType GetSpecialType()
        {
            return Special;
        }

        private void SetSpecialType(SpecialType type)
        {
            Special = type;
        }

        public bool HasSpecialType()
        {
            // The zero value of SpecialType counts as "none".
            return GetSpecialType() != 0;
        }

        public string GetDisplayName()
        {
            return displayName2;
        }

        public void SetDisplayName(string name)
        {
            displayName2 = name;
        }

        private float hitDuration = 5f;

        public float GetHitDuration()
        {
            return hitDuration;
        }

        public void SetHitDuration(float duration)
        {
            hitDuration = duration;
        }

        public void SetTargetPoint(Vector2? target)
        {
            ManualMoveTarget = target;
            // isDisabled is set even when target is null.
            isDisabled = true;
        }

        public float GetHitMultiplier()
        {
            // Returns 1 plus the sum of every Item1, accumulated in double. For example, Item1
            // values of 0.2 and 0.3 give 1.5, and an empty list gives exactly 1.
            int count = Effects.Count;
            if (count == 0)
            {
                return 1f;
            }

            double total = 0.0;
            for (int i = 0; i < count; ++i)
            {
                total += Effects[i].Item1;
            }

            return 1f + (float)total;
        }

        public LoreKey GetElementStatus()
        {
            return elementStatus;
        }

        public void SetElementStatus(LoreKey status)
        {
            elementStatus = status;
        }

        public long GetLastHitTick()
        {
            return lastHitTick;
        }

        public void SetLastHitTick(long tick)
        {
            lastHitTick = tick;
        }

        public EvvaBex.ElementType GetPrimaryElement()
        {
            return primaryElement;
        }

        private void SetPrimaryElement(EvvaBex.ElementType element)
        {
            primaryElement = element;
        }

        public EvvaBex.ElementType GetSecondaryElement()
        {
            return secondaryElement;
        }

        private void SetSecondaryElement(EvvaBex.ElementType element)
        {
            secondaryElement = element;
        }
        public void SetElements(EvvaBex.ElementType primary, EvvaBex.ElementType secondary)
        {
            // Set the elements first
            SetPrimaryElement(primary);
            SetSecondaryElement(secondary);
            // The status is derived only from the primary element, so it has to be recomputed
            // after both setters have run.
            UpdateElementStatus();
        }
        /// <summary>
        /// Unlike SetElements, this also changes stats, and each call compounds on the current
        /// values. A Fire/Fire pair applies the Fire upgrade once, while Fire/Ice applies both.
        /// </summary>
        public void ApplyElements(EvvaBex.ElementType primary, EvvaBex.ElementType secondary)
        {
            SetPrimaryElement(primary);
            SetSecondaryElement(secondary);
            ApplyElementUpgrade(primary);

            // Only apply second type if it's different from the first
            if (secondary != primary)
            {
                ApplyElementUpgrade(secondary);
            }

            UpdateElementStatus();
        }
        /// <summary>
        /// Multiplicative upgrades truncate toward zero and then floor at 1, so small values may
        /// not grow. For example, BaseDamage 1 × 1.1 = 1.1 stays 1, while 10 becomes 11.
        /// </summary>
        private void ApplyElementUpgrade(EvvaBex.ElementType element)
        {
            switch (element)
            {
                case EvvaBex.ElementType.Fire:
                    BaseDamage = Math.Max(1, (long)(BaseDamage * 1.1));
                    break;
                case EvvaBex.ElementType.Earth:
                    // MaxHealth 50 becomes 57 (57.5 truncated), and Health is refilled to the new
                    // maximum.
                    MaxHealth = Math.Max(1, (long)(MaxHealth * 1.15));
                    Health = MaxHealth;
                    break;
                case EvvaBex.ElementType.Ice:
                    // The interval shrinks by a factor of 1.1 with a floor of 0.4, so 1.5 becomes
                    // about 1.364.
                    BaseAttackInterval = Math.Max(0.4f, BaseAttackInterval / 1.1f);
                    break;
                case EvvaBex.ElementType.Lightning:
                    // There is no floor or cap: speed 250 becomes 287 (287.5 truncated).
                    BaseSpeed = (int)(BaseSpeed * 1.15f);
                    break;
                case EvvaBex.ElementType.Poison:
                    BaseDamage = Math.Max(1, (long)(BaseDamage * 1.15));
                    break;
                case EvvaBex.ElementType.Radiation:
                    // This is a flat addition, not a percentage.
                    Resistance += 5;
                    break;
                case EvvaBex.ElementType.Energy:
                    BaseDamage = Math.Max(1, (long)(BaseDamage * 1.05));
                    break;
                case EvvaBex.ElementType.Ethereal:
                    // The bonus is stored in the critChance field through SetEtherealBonus.
                    SetEtherealBonus(GetEtherealBonus() + 0.01f);
                    break;
                case EvvaBex.ElementType.Spirit:
                    BonusScore += 5;
                    break;
                case EvvaBex.ElementType.Blood:
                    BaseDamage = Math.Max(1, (long)(BaseDamage * 1.08));
                    break;
                case EvvaBex.ElementType.Holy:
                    BaseDamage = Math.Max(1, (long)(BaseDamage * 1.05));
                    MaxHealth = Math.Max(1, (long)(MaxHealth * 1.05));
                    Health = MaxHealth;
                    break;
                case EvvaBex.ElementType.Nature:
                    SetEtherealBonus(GetEtherealBonus() + 0.01f);
                    MaxHealth = Math.Max(1, (long)(MaxHealth * 1.05));
                    Health = MaxHealth;
                    break;
                default:
                    // Element values not listed here leave all stats unchanged.
                    break;
            }
        }
        private void UpdateElementStatus()
        {
            // Blood, Holy, Nature and any unlisted primary fall back to the current status, which
            // leaves it unchanged.
            var status = GetPrimaryElement() switch
            {
                EvvaBex.ElementType.Fire => LoreKey.a,
                EvvaBex.ElementType.Ice => LoreKey.B,
                EvvaBex.ElementType.Poison => LoreKey.b,
                EvvaBex.ElementType.Lightning => LoreKey.C,
                EvvaBex.ElementType.Radiation => LoreKey.c,
                EvvaBex.ElementType.Energy => LoreKey.D,
                EvvaBex.ElementType.Ethereal => LoreKey.d,
                EvvaBex.ElementType.Spirit => LoreKey.E,
                EvvaBex.ElementType.Earth => LoreKey.e,
                _ => GetElementStatus()
            };

            SetElementStatus(status);
        }
        private float BaseCastInterval = 2.5f;

        public void ReduceAttackSpeed(float percent)
        {
            if (percent <= 0f) return;

            // Both intervals are divided by 1 + percent/100 with a floor of 0.4. For example, 25%
            // turns 1.5 into 1.2 and 2.5 into 2.0. Repeated calls compound, and a percent of zero
            // or less is ignored.
            BaseAttackInterval = Math.Max(0.4f, BaseAttackInterval / (1f + percent / 100f));
            BaseCastInterval = Math.Max(0.4f, BaseCastInterval / (1f + percent / 100f));
        }
        private Dictionary<int, int> earthHitCounts = new Dictionary<int, int>();
        internal void ApplyHealing(long amount)
        {
            // The heal percentage comes from BonusScore, plus 10 for each LastStand trait while
            // Health is at or below 30% of MaxHealth. It is computed before the guard, so
            // LastStand alone can enable healing when BonusScore is 0.
            int percent = BonusScore;
            int lastStand = CountTrait(ItemTrait.LastStand);
            if (lastStand > 0 && MaxHealth > 0 && Health <= (long)(MaxHealth * 0.3f))
            {
                percent += 10 * lastStand;
            }

            if (percent <= 0 || !IsAlive() || amount <= 0)
            {
                return;
            }

            // Example: BonusScore 5, one LastStand and Health 10/50 give 15%, so an amount of 200
            // heals 30 before SlowMultiplier scaling. Truncation means an amount of 3 at 15% heals
            // nothing.
            long heal = (long)(amount * ((double)percent / 100.0));
            heal = (long)(heal * SlowMultiplier());
            Health = Math.Min(EnemySpawner.SaturatingAdd(Health, heal), MaxHealth);
        }

        public float critMultiplier = 1.75f;

        private long AbsorbDamage(long damage, out bool isCrit, long streakKey = 0L)
        {
            // Because of the &&, TickThreeStack is called only when runeData is set, so
            // third-strike crits need rune data.
            var thirdStrike = runeData != null && TraitUtility.TickThreeStack(rune, CountTrait(ItemTrait.RhythmCrit));
            isCrit = thirdStrike || (Weight > 0 && GameSession.GetInstance().random.NextDouble() < Weight);
            // isCrit is decided before rune processing, so it reflects the crit roll alone. With
            // the default multiplier of 1.75, a crit turns 100 into 175.
            var result = isCrit ? (long)(damage * critMultiplier) : damage;
            if (runeData != null)
            {
                // A streakKey of 0 skips the streak update but still applies the HeavyBlow
                // multiplier below.
                if (streakKey != 0)
                {
                    TraitUtility.UpdateStreak(rune, CountTrait(ItemTrait.Momentum), streakKey);
                }

                result = (long)(result * TraitUtility.TickFiveMultiplier(rune, CountTrait(ItemTrait.HeavyBlow)));

                if (thirdStrike && result > 0 && IsAlive())
                {
                    // A third-strike crit heals 20% of the final damage, at least 1. For example,
                    // 175 damage heals 35, capped at MaxHealth.
                    Health = Math.Min(MaxHealth, Health + Math.Max(1, (long)(result * 0.2f)));
                }
            }

            return result;
        }

        internal void DrawSprite(SpriteBatch spriteBatch, Microsoft.Xna.Framework.Vector2 position, float rotation, Microsoft.Xna.Framework.Color? tint = null)
        {
            // The animated sprite is preferred. If neither sprite exists, nothing is drawn.
            if (CanUseController && AnimatedSprite != null)
            {
                AnimatedSprite.Draw(spriteBatch, position, rotation, tint, 1f);
            }
            else if (Sprite != null)
            {
                Sprite.Draw(spriteBatch, position, false, rotation, tint, 1f);
            }
        }

        internal static string GetElementLabel(EvvaBex.ElementType element)
        {
            // Unlisted element values return null, so callers must handle a null label.
            return element switch
            {
                EvvaBex.ElementType.Fire => StringTable.K(),
                EvvaBex.ElementType.Earth => StringTable.aDK(),
                EvvaBex.ElementType.Ice => StringTable.k(),
                EvvaBex.ElementType.Lightning => StringTable.aDk(),
                EvvaBex.ElementType.Poison => StringTable.aDL(),
                EvvaBex.ElementType.Radiation => StringTable.aDl(),
                EvvaBex.ElementType.Energy => StringTable.aDM(),
                EvvaBex.ElementType.Ethereal => StringTable.aDm(),
                EvvaBex.ElementType.Spirit => StringTable.N(),
                EvvaBex.ElementType.Blood => StringTable.aDN(),
                EvvaBex.ElementType.Holy => StringTable.aDn(),
                EvvaBex.ElementType.Nature => StringTable.aDO(),
                _ => null,
            };
        }

        public int GetTier()
        {
            // Tier is stored in the attackPower field; HasTier and GetNextTier build on this
            // value.
            return attackPower;
        }
        internal void SetTier(int tier)
        {
            attackPower = tier;
        }
        public bool HasTier()
        {
            return GetTier() > 0;
        }

        public int GetNextTier()
        {
            return GetTier() + 1;
        }
        internal void MergeFrom(Enemy other)
        {
            if (other == null) return;
            // The other enemy contributes 30% of its maximum and current health and all of its
            // base damage. For example, 40/50 merging with 20/50 becomes 46/65.
            var extraMaxHealth = (long)(other.MaxHealth * 0.3);
            // Negative health from the other enemy is clamped to 0 so it cannot lower this one.
            var extraHealth = (long)(Math.Max(0, other.Health) * 0.3);
            MaxHealth = EnemySpawner.SaturatingAdd(MaxHealth, extraMaxHealth);
            Health = Math.Min(EnemySpawner.SaturatingAdd(Health, extraHealth), MaxHealth);
            BaseDamage = EnemySpawner.SaturatingAdd(BaseDamage, other.BaseDamage);
            // The new tier is own + 1 + other, capped at 3. Tiers 0 and 0 give 1, and tiers 1 and
            // 2 would give 4 but become 3.
            SetTier(Math.Min(3, GetTier() + 1 + other.GetTier()));
            if (GetSpecialType() == 0 && other.GetSpecialType() != 0)
            {
                ApplySpecialType(other.GetSpecialType());
            }

            // SetElements is used rather than ApplyElements, so copied elements update the status
            // without applying stat upgrades.
            if (GetPrimaryElement() == 0 && other.GetPrimaryElement() != 0)
            {
                SetElements(other.GetPrimaryElement(), other.GetSecondaryElement());
            }

            // The remaining bonuses keep the larger of the two values rather than adding them.
            BonusScore = Math.Max(BonusScore, other.BonusScore);
            SetEtherealBonus(Math.Max(GetEtherealBonus(), other.GetEtherealBonus()));
            Resistance = Math.Max(Resistance, other.Resistance);
            Rank = Math.Max(Rank, other.Rank);

            RecalculateSize();
        }
        internal void Initialize(int tier, Enemy.SpecialType specialType, EvvaBex.ElementType primary, EvvaBex.ElementType secondary)
        {
            // The tier is overwritten unconditionally, unlike the special type and elements, which
            // are set only when none is present yet.
            SetTier(tier);

            if (GetSpecialType() == 0 && specialType != 0)
            {
                ApplySpecialType(specialType);
            }

            if (GetPrimaryElement() == 0 && primary != 0)
            {
                SetElements(primary, secondary);
            }

            RecalculateSize();
        }

        private void RecalculateSize()
        {
            // A zero baseRange marks "not captured yet". The first call stores the current size as
            // the base, so later calls scale from that base instead of compounding.
            if (baseRange == 0)
            {
                baseRange = width;
                baseHeight = height;
            }

            // The factor grows by 8% per tier and is capped at 1.6, which is reached from tier 8
            // on. At tier 3 the factor is 1.24, so a base width of 250 becomes 310.
            var factor = Math.Min(1.6f, 1.0f + GetTier() * 0.08f);
            width = (int)(baseRange * factor);
            height = (int)(baseHeight * factor);
        }

        public float GetEtherealBonus()
        {
            return critChance;
        }

        public void SetEtherealBonus(float bonus)
        {
            critChance = bonus;
        }

        public bool IsHeld()
        {
            return isEnraged;
        }

        public void SetHeld(bool held)
        {
            isEnraged = held;
        }

        public long GetCooldownTicks()
        {
            return cooldownTicks;
        }

        public void SetCooldownTicks(long ticks)
        {
            cooldownTicks = ticks;
        }

        private float shieldLimit = 200f;

        public float GetShieldLimit()
        {
            return shieldLimit;
        }
        public void SetShieldLimit(float limit)
        {
            shieldLimit = limit;
        }

        public bool IsMarked()
        {
            return isInvulnerable;
        }

        public void SetMarked(bool marked)
        {
            isInvulnerable = marked;
        }

        public float GetDecayRate()
        {
            return decayRate;
        }

        public void SetDecayRate(float rate)
        {
            decayRate = rate;
        }

        public Menus.BossController GetStatus()
        {
            return bossData;
        }

        private void SetStatus(Menus.BossController controller)
        {
            bossData = controller;
        }

        public EvvaBex.Bosses.BossType GetBossType()
        {
            return bossType;
        }

        private void SetBossType(EvvaBex.Bosses.BossType type)
        {
            bossType = type;
        }

        /// <summary>
        /// Blended toward white and mixed into the tint while TintBlend is positive.
        /// </summary>
        private Color AuraColor = Color.White;

        internal bool IsPulsing()
        {
            return TintBlend > 0f;
        }

        internal float GetFlashIntensity()
        {
            if (hitFlashTimer <= 0f)
            {
                return 0f;
            }

            // The result is quadratic in hitFlashTimer/0.4: a timer of 0.2 gives 0.25, and timers
            // above 0.4 give more than 1.
            var ratio = hitFlashTimer / 0.4f;
            return ratio * ratio;
        }

        private float GetPulseValue()
        {
            // At TintBlend 0.35 the result is sin(0) = 0. As TintBlend falls toward 0 the base
            // rises toward 1 and sin(π) = 0, so the pulse peaks near TintBlend ≈ 0.25, where the
            // powered base is 0.5.
            return TintBlend > 0f
                ? (float)Math.Sin(Math.Pow(1f - TintBlend / 0.35f, 0.55) * Math.PI)
                : 0f;
        }

        internal bool CanAttack()
        {
            // Attacking is limited to the pulse window (TintBlend > 0). When the enemy is a boss,
            // it also needs the zero primary element.
            return IsAlive() && IsPulsing() && !IsFrozen() && !IsDirty && (GetPrimaryElement() == 0 || !GetIsBoss());
        }

        private double LastPulseTime = -1;

        public Color GetTint()
        {
            // Tint layers are applied in order: base color, then the lane shift toward green, then
            // the aura pulse, then the hit flash.
            Color baseColor = (CanUseController && hasStatusEffect) ? Color.White : GetTypeColor();
            if (Lane >= 0)
            {
                baseColor = Color.Lerp(baseColor, new Color(50, 255, 70), 0.65f);
            }

            if (TintBlend > 0f)
            {
                Color auraTint = Color.Lerp(AuraColor, Color.White, 0.55f);
                baseColor = Color.Lerp(baseColor, auraTint, 0.5f * GetPulseValue());
            }

            if (hitFlashTimer > 0f)
            {
                // progress runs from 0 at a timer of 0.4 to 1 at 0. During the first 28% the tint
                // fades from 90% white. After that, red rises and falls along a sine. At a timer
                // of 0.2, progress is 0.5 and red is about 0.82.
                var progress = 1f - hitFlashTimer / 0.4f;
                if (progress < 0.28f)
                {
                    baseColor = Color.Lerp(baseColor, Color.White, 0.9f * (1f - progress / 0.28f));
                }
                else
                {
                    baseColor = Color.Lerp(baseColor, Color.Red, (float)Math.Sin((progress - 0.28f) / 0.72f * Math.PI));
                }
            }

            return baseColor;
        }

        internal float GetScaleMultiplier()
        {
            var scale = 1f;
            if (hitFlashTimer > 0f)
            {
                // The flash adds up to 0.1 at mid-flash (a timer of 0.2). The pulse adds up to
                // 0.05, so the scale peaks at 1.15.
                scale += 0.1f * (float)Math.Sin((1f - hitFlashTimer / 0.4f) * Math.PI);
            }

            if (TintBlend > 0f)
            {
                scale += 0.05f * GetPulseValue();
            }

            return scale;
        }

        public bool IsFrozen()
        {
            return isFrozen;
        }

        private void SetFrozen(bool frozen)
        {
            isFrozen = frozen;
        }

        internal int lastGridX = -1;
        internal int Serial = -1;

        private int anchorId = -1;
        private float TimeScale = 1f;
        private long lastCount = long.MinValue;
        private long lastBurnTick = long.MinValue;
        private long lastMaxHealth = long.MinValue;
        private float BaseAttackInterval = 1.5f;
        private float BaseRange = 100f;
        private List<PathNode> Trail = new List<PathNode>();
        private int lastLevel = int.MinValue;
        private int lastLevelProgress = int.MinValue;
        internal int CastThreshold = 3;
        public int targetIndex = -1;
        public float FadeAmount = 1f;
        internal int sortKey = int.MinValue;
        private List<Marker> activeEffects = new List<Marker>();
        /// <summary>
        /// Screen-space direction that SpawnEmbers updates after noticeable movement; it starts at
        /// (0, 1).
        /// </summary>
        private Vector2 facing = new Vector2(0, 1);

        public Enemy(Vector2 position, Texture2D texture, int width = 200, int height = 200, int frameCount = 8, int frameWidth = 64, int frameHeight = 64)
        {
            this.width = width;
            this.height = height;

            Position = position;
            var frames = frameCount;
            if (texture != null)
            {
                // These three shared textures are sliced into 6 frames regardless of frameCount.
                if (texture == GameSession.GetInstance().textures.GetTexture56() || texture == GameSession.GetInstance().textures.GetTexture57() || texture == GameSession.GetInstance().textures.GetTexture58())
                {
                    frames = 6;
                }

                Sprite = new FrameAnimation(texture, frameWidth, frameHeight, frames, 0.1f);
            }
            else
            {
                // With no texture, a fallback sheet is used with fixed 64×64, 8-frame slicing, and
                // the frame arguments are ignored.
                Sprite = new FrameAnimation(GameSession.GetInstance().textures.GetTexture31(), 64, 64, 8, 0.1f);
            }

            // Stores the argument as passed, possibly null, not the fallback texture.
            sprite = texture;
            var spriteIndex = SpriteCache.IndexOfTexture(texture, GameSession.GetInstance().textures);
            if (spriteIndex >= 0)
            {
                // AnimatedSprite stays unset unless SpriteCache finds the texture, and DrawSprite
                // and SpawnEmbers rely on CanUseController to decide whether to use it.
                AnimatedSprite = new AnimatedSprite(spriteIndex);
            }

            BindEffect(GameSession.GetInstance().textures.postEffect01);
        }

        // Helper to set effect and cache parameters
        private static void BindEffect(Effect effect)
        {
            // glowEffect and the cached parameters are static and shared by all enemies. The
            // reference check skips the lookups when the same effect is already bound.
            if ((object)effect == (object)glowEffect) return;

            glowEffect = effect;
            TimeParam = effect.Parameters["MinX"];
            ScaleParam = effect.Parameters["MaxX"];
            OffsetParam = effect.Parameters["MinY"];
            FlashParam = effect.Parameters["MaxY"];
            ColorParam = effect.Parameters["Degree"];
            offsetParam = effect.Parameters["OneT"];
            ShaderPass = effect.CurrentTechnique.Passes[0];
        }

        public static void DrawText(SpriteBatch spriteBatch, SpriteFont font, string text, Microsoft.Xna.Framework.Vector2 position, Microsoft.Xna.Framework.Color color, float scale, float outline = 1.5f, Color? outlineColor = null, Vector2? origin = null)
        {
            TextRenderer.DrawTextCentered(spriteBatch, font, text, position, color, scale, outline, outlineColor, origin);
        }

        public void DrawCellHighlight(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {
            if (!IsAlive())
            {
                return;
            }

            // A highlight is drawn only for a living target.
            if (currentTarget == null || currentTarget.RemainingLife() <= 0)
            {
                return;
            }

            var map = GameSession.GetInstance().Grid;
            var tileSize = map.GetTileSize();

            // Positions map to cells by integer division. For example, with tileSize 64, a target
            // at (130, 70) is cell (2, 1). Only this enemy's own cell is bounds-checked.
            var targetCell = new Microsoft.Xna.Framework.Point((int)(currentTarget.Position.X / tileSize), (int)(currentTarget.Position.Y / tileSize));
            var ownCell = new Microsoft.Xna.Framework.Point((int)(Position.X / tileSize), (int)(Position.Y / tileSize));

            if (ownCell.X < 0 || ownCell.Y < 0 || ownCell.X >= map.GetWidth() || ownCell.Y >= map.GetHeight())
            {
                return;
            }

            if (map.Cells[ownCell.X, ownCell.Y] != TileKind.Floor)
            {
                return;
            }

            if (OccupiedCells.Contains(targetCell))
            {
                return;
            }

            // The cell is recorded before either draw path, so later enemies targeting the same
            // cell skip it in both modes.
            OccupiedCells.Add(targetCell);

            if (IsoGrid.IsometricEnabled)
            {
                // Isometric mode draws a fitted tile at 25% red. The flat path below fills the
                // cell rectangle at 10% red.
                IsoGrid.DrawTileFitted(spriteBatch, GameSession.GetInstance().textures.GetTexture022(), targetCell.X, targetCell.Y, Color.Red * 0.25f);
                return;
            }

            var cellRect = new Microsoft.Xna.Framework.Rectangle(targetCell.X * tileSize, targetCell.Y * tileSize, tileSize, tileSize);
            spriteBatch.Draw(GameSession.GetInstance().textures.GetTexture01(), cellRect, Color.Red * 0.1f);
        }

        public bool IsEmittingEmbers()
        {
            return emitsEmbers;
        }

        private void SetEmittingEmbers(bool emitting)
        {
            emitsEmbers = emitting;
        }

        /// <summary>
        /// Spawn a glowing fire-colored particle trail behind this enemy while it emits embers.
        /// Cheap guards + throttle keep it light.
        /// </summary>
        private void SpawnEmbers(float deltaSeconds)
        {
            if (!IsEmittingEmbers() || !IsAlive())
            {
                return;
            }

            var particles = GameSession.GetInstance().GetParticleSystem();
            if (particles == null)
            {
                return;
            }

            // Movement since the previous call; lastPosition2 is updated on every call that gets
            // past the guards.
            var movement = Position - lastPosition2;
            lastPosition2 = Position;

            // Moves shorter than 0.5 units (squared length 0.25) keep the previous facing.
            if (movement.LengthSquared() > 0.25f)
            {
                var currentScreen = IsoGrid.WorldToScreen(Position.X, Position.Y);
                var nextScreen = IsoGrid.WorldToScreen(Position.X + movement.X, Position.Y + movement.Y);
                // The direction is current minus next screen point, so facing points opposite to
                // movement. Offsets and velocities along facing therefore place embers behind the
                // enemy.
                var direction = currentScreen - nextScreen;
                if (direction != Vector2.Zero)
                {
                    direction.Normalize();
                    facing = direction;
                }
            }

            // Example: width 250, FervorMultiplier 1 and no controller give a size of 275, a
            // spread of 88 and vertical offsets from -115.5 to 82.5.
            var size = (float)Math.Max(width, height) * 1.1f * FervorMultiplier() * (CanUseController ? AnimatedSprite.Scale : 1f);
            var spread = size * 0.32f;
            var minOffsetY = -size * 0.42f;
            var maxOffsetY = size * 0.30f;
            var origin = IsoGrid.WorldToScreen(Position.X, Position.Y);
            var rng = GameSession.GetInstance().random;

            dashRange += deltaSeconds;
            var spawned = 0;
            // dashRange accumulates time and emits a burst of 3 particles per 1/45 s, carrying the
            // remainder over. A delta of 0.05 gives two bursts (6 particles) and leaves about
            // 0.0056.
            while (dashRange >= 0.022222223f)
            {
                dashRange -= 0.022222223f;

                for (var i = 0; i < 3; i++)
                {
                    var offsetX = (float)(rng.NextDouble() * 2.0 - 1.0) * spread;
                    var offsetY = MathHelper.Lerp(minOffsetY, maxOffsetY, (float)rng.NextDouble());
                    var screenPos = origin + new Vector2(offsetX, offsetY) + facing * (spread * 0.5f);
                    // Outside isometric mode, the screen point is used directly as the spawn
                    // position.
                    var spawnPos = IsoGrid.IsometricEnabled ? IsoGrid.ScreenToWorld(screenPos.X, screenPos.Y) : screenPos;
                    // Speed along facing is 70–180, with ±25 sideways drift and 40–110 upward
                    // (negative Y).
                    var velocity = facing * (70f + (float)rng.NextDouble() * 110f) + new Vector2(((float)rng.NextDouble() - 0.5f) * 50f, -40f - (float)rng.NextDouble() * 70f);
                    var lifetime = 0.55f + (float)rng.NextDouble() * 0.6f;
                    var particleSize = 6f + (float)rng.NextDouble() * 9f;
                    // Roughly 45% bright red, 35% orange-red and 20% dark red.
                    var color = rng.NextDouble() switch
                    {
                        < 0.45 => new Microsoft.Xna.Framework.Color(255, 60, 40),
                        < 0.80 => new Microsoft.Xna.Framework.Color(255, 120, 60),
                        _ => new Microsoft.Xna.Framework.Color(190, 25, 25)
                    };
                    particles.SpawnCustomParticle(spawnPos, velocity, lifetime, color, particleSize, 1f, 0f);
                    spawned++;
                }
            }

            if (spawned > 0)
            {
                // About a third of the new particles glow, at least 1: 6 spawned gives 2.
                particles.MakeRecentParticlesGlow(Math.Max(1, spawned / 3));
            }
        }

        public bool IsBoosted()
        {
            return isBoosted;
        }

        private void SetBoosted(bool boosted)
        {
            isBoosted = boosted;
        }
        /// <summary>
        /// The isBoosted flag makes this one-shot. The default factor of 2.5 turns a width of 250
        /// into 625, and the spell is equipped only when SpriteCache has the sprite.
        /// </summary>
        public void Boost(int spriteIndex, float factor = 2.5f)
        {
            if (IsBoosted())
            {
                return;
            }

            SetBoosted(true);
            EnableBoss();
            width = (int)(width * factor);
            height = (int)(height * factor);
            if (SpriteCache.HasSprite(spriteIndex))
            {
                EquipSpell(spriteIndex);
            }
        }

        public bool IsSlowed()
        {
            return isSlowed;
        }

        private void SetSlowed(bool slowed)
        {
            isSlowed = slowed;
        }
        /// <summary>
        /// One-shot like Boost, but with a separate flag, so both can apply: 250 × 2.5 = 625, then
        /// × 0.65 = 406. Slow alone turns 250 into 162.
        /// </summary>
        public void Slow(int spriteIndex)
        {
            if (IsSlowed())
            {
                return;
            }

            SetSlowed(true);
            width = (int)(width * 0.65f);
            height = (int)(height * 0.65f);
            if (SpriteCache.HasSprite(spriteIndex))
            {
                EquipSpell(spriteIndex);
            }
        }
    }
}
