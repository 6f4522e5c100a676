/*
 * Drives the hero's progression and per-frame extras. It draws a flame aura and stacked
 * status-timer labels, derives attack timing from EffectiveHealth, starts pathed moves and
 * attacks, and manages experience, levels, ability unlocks and ranks, hotbar slots, item slots and
 * save data. Experience in WeaponTier rolls over into TierLevel, each level adds an ArmorTier
 * point that TryUnlockAbility and TryUpgradeAbility spend, and ApplyUnlocks grants abilities the
 * new level reaches. Rank changes mark a multiplier cache dirty for GetAbilityMultiplier. Item
 * changes pass IsInventoryLocked, then call RecalculateStats and SetCharging(true).
 */
using System.Collections.Generic;
using EvvaBex;

namespace Gameplay
{
    /// <summary>Runtime state/behavior of the player (position, stats, movement, attacking, leveling).</summary>
    public partial class Hero
    {
        /// <summary>
        /// Draws only while CleanseTimer is positive or lifesteal is active, and the hero is alive.
        /// Everything is built from one pixel texture: five translucent glow bands, then twelve
        /// flickering flames each made of six square segments. All of it is animated from Clock, so
        /// the aura keeps no stored animation state.
        /// </summary>
        private void DrawAura2(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Vector2 position)
        {
            if ((CleanseTimer > 0f || IsLifestealActive()) && !IsDead()) {
                // Nothing is drawn when the pixel texture is unavailable.
                Microsoft.Xna.Framework.Graphics.Texture2D pixel = MainGame.Instance().pixelTexture2.A();
                if ((object)pixel != null) {
                    float time = Clock;
                    const float height = 273.35f;
                    const float width = 129.22f;
                    // Bands and flame bases are measured up from this lifted point, while X stays
                    // at the unlifted position.
                    Microsoft.Xna.Framework.Vector2 basePosition = position + VerticalOffset();
                    // Glow bands narrow and fade as they rise. Layer 0 is (int)(129.22*1.6)=206 px
                    // wide at alpha 0.1, with its top 41 px above the base. Layer 2 is 155 px wide
                    // at alpha 0.05. Every band is (int)(273.35*0.22)=60 px tall.
                    for (int layer = 0; layer < 5; layer++) {
                        float layerFraction = layer / 4f;
                        int layerWidth = (int)(width * (1.6f - 0.8f * layerFraction));
                        int layerHeight = (int)(height * 0.22f);
                        spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle((int)(position.X - layerWidth / 2f), (int)(basePosition.Y - height * (0.15f + layerFraction * 0.9f)), layerWidth, layerHeight), new Microsoft.Xna.Framework.Color(255, 110, 30) * (0.1f * (1f - layerFraction)));
                    }
                    // Each flame index gets its own fixed horizontal spot from Sin(flame*2.39),
                    // spread across about ±71 px (0.55 of width). Flames differ in speed because
                    // flame % 3 cycles the phase rate through 5, 6 and 7.
                    for (int flame = 0; flame < 12; flame++) {
                        float phase = time * (5f + flame % 3) + (float)flame * 1.9f;
                        // flicker ranges from 0.2 to 1.0 and scales both flame length and segment
                        // size, so a flame shrinks and grows in step.
                        float flicker = 0.6f + 0.4f * System.MathF.Sin(phase);
                        float flameX = position.X + System.MathF.Sin((float)flame * 2.39f) * width * 0.55f + System.MathF.Sin(time * 7f + (float)flame) * 6f;
                        // The fractional part of flame*0.37 scatters base heights between 5% and
                        // 70% of height. For flame 3, 1.11 % 1 = 0.11, so its base sits
                        // 273.35*(0.05+0.0715) ≈ 33 px above the lifted point.
                        float flameBaseY = basePosition.Y - height * (0.05f + 0.65f * ((float)flame * 0.37f % 1f));
                        // At full flicker a flame is 273.35*0.28+30 ≈ 106 px long.
                        float flameLength = (height * 0.28f + 30f) * flicker;
                        int segments = 6;
                        // Segments run from base (fraction 0) to tip (fraction 1) in steps of 0.2.
                        // At flicker 1 their sizes are 18, 14, 10, 7, 3 and 3 px, because of the
                        // floor of 3. Segments 0 and 1 are yellow, 2 and 3 orange, 4 and 5 red,
                        // and alpha drops from 0.95 to 0.35 along the flame.
                        for (int segment = 0; segment < segments; segment++) {
                            float segmentFraction = (float)segment / (float)(segments - 1);
                            int size = System.Math.Max(3, (int)(18f * (1f - segmentFraction) * flicker));
                            Microsoft.Xna.Framework.Color color = segmentFraction < 0.35f ? new Microsoft.Xna.Framework.Color(255, 230, 120) : segmentFraction < 0.7f ? new Microsoft.Xna.Framework.Color(255, 140, 30) : new Microsoft.Xna.Framework.Color(220, 50, 20);
                            float alpha = 0.95f - 0.6f * segmentFraction;
                            float segmentY = flameBaseY - segmentFraction * flameLength;
                            // Sideways sway is multiplied by segmentFraction, so the base stays
                            // put and the tip swings by up to 8 px.
                            float segmentX = flameX + System.MathF.Sin(time * 9f + (float)flame + segmentFraction * 5f) * 8f * segmentFraction;
                            spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle((int)(segmentX - size / 2f), (int)(segmentY - size / 2f), size, size), color * alpha);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects one entry for each positive status timer, then draws them as boxes stacked
        /// upward from 234.74 px above position, in the order the timers are checked here. Both the
        /// pixel texture and the font must be available.
        /// </summary>
        private void DrawStatusBars(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Vector2 position)
        {
            Microsoft.Xna.Framework.Graphics.Texture2D pixel = MainGame.Instance().pixelTexture2.A();
            Microsoft.Xna.Framework.Graphics.SpriteFont font = MainGame.Instance().Font;
            if ((object)pixel != null && font != null) {
                // Each tuple holds the localized label, its accent color and the remaining timer
                // value that drives the fill bar.
                List<System.ValueTuple<string, Microsoft.Xna.Framework.Color, float>> labels = new List<System.ValueTuple<string, Microsoft.Xna.Framework.Color, float>>();
                if (CleanseTimer > 0f) {
                    labels.Add(new System.ValueTuple<string, Microsoft.Xna.Framework.Color, float>(Localization.LocalizedText.xD(), new Microsoft.Xna.Framework.Color(255, 120, 40), CleanseTimer));
                }
                if (PoisonTimer > 0f) {
                    labels.Add(new System.ValueTuple<string, Microsoft.Xna.Framework.Color, float>(Localization.LocalizedText.xF(), new Microsoft.Xna.Framework.Color(120, 255, 100), PoisonTimer));
                }
                if (ChillTimer2 > 0f) {
                    labels.Add(new System.ValueTuple<string, Microsoft.Xna.Framework.Color, float>(Localization.LocalizedText.xE(), new Microsoft.Xna.Framework.Color(150, 220, 255), ChillTimer2));
                }
                if (FrostTimer2 > 0f) {
                    labels.Add(new System.ValueTuple<string, Microsoft.Xna.Framework.Color, float>(Localization.LocalizedText.xA(), new Microsoft.Xna.Framework.Color(140, 220, 255), FrostTimer2));
                }
                if (FrostTimer > 0f) {
                    labels.Add(new System.ValueTuple<string, Microsoft.Xna.Framework.Color, float>(Localization.LocalizedText.bY(), new Microsoft.Xna.Framework.Color(150, 215, 255), FrostTimer));
                }
                if (DeathMarkTimer > 0f) {
                    labels.Add(new System.ValueTuple<string, Microsoft.Xna.Framework.Color, float>(Localization.LocalizedText.ii(), new Microsoft.Xna.Framework.Color(170, 90, 255), DeathMarkTimer));
                }
                if (CurseTimer > 0f) {
                    labels.Add(new System.ValueTuple<string, Microsoft.Xna.Framework.Color, float>(Localization.LocalizedText.xG(), new Microsoft.Xna.Framework.Color(255, 80, 200), CurseTimer));
                }
                if (labels.Count != 0) {
                    // y is the top of the first box. Later boxes go higher because y shrinks by
                    // the box height plus 4 px on each pass.
                    float y = position.Y - 208.73999f - 26f;
                    foreach ((string, Microsoft.Xna.Framework.Color, float) entry in labels) {
                        string text = entry.Item1;
                        Microsoft.Xna.Framework.Color color = entry.Item2;
                        float remaining = entry.Item3;
                        // Text is drawn at 0.6 scale, so the box is sized from the scaled
                        // measurement plus 6 px padding on each side and 2 px above and below.
                        Microsoft.Xna.Framework.Vector2 textSize = font.MeasureString(text) * 0.6f;
                        Microsoft.Xna.Framework.Rectangle box = new Microsoft.Xna.Framework.Rectangle((int)(position.X - textSize.X / 2f) - 6, (int)y - 2, (int)textSize.X + 12, (int)textSize.Y + 4);
                        spriteBatch.Draw(pixel, box, Microsoft.Xna.Framework.Color.Black * 0.75f);
                        spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle(box.X, box.Y, box.Width, 2), color);
                        // The bottom bar shows remaining/4 clamped to 0..1. A timer with 1 left
                        // fills a quarter of the box width, and any timer of 4 or more shows a
                        // full bar.
                        float fill = Microsoft.Xna.Framework.MathHelper.Clamp(remaining / 4f, 0f, 1f);
                        spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle(box.X, box.Bottom - 2, (int)(box.Width * fill), 2), color * 0.9f);
                        spriteBatch.DrawString(font, text, new Microsoft.Xna.Framework.Vector2((float)(box.X + 6), (float)(box.Y + 2)), color, 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.6f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
                        y -= (float)box.Height + 4f;
                    }
                }
            }
        }

        /// <summary>
        /// Adds 0.5 per berserker stack, scaled by the fraction of health missing; for example, 2
        /// stacks at 25% health give 2*0.5*0.75 = 0.75. Returns 0 when there are no stacks or max
        /// health is not positive, which also avoids dividing by zero.
        /// </summary>
        private float BerserkerDamageBonus()
        {
            return ((BerserkerStacks > 0 && GetMaxHealth() > 0L) ? ((float)BerserkerStacks * 0.5f * (1f - Microsoft.Xna.Framework.MathHelper.Clamp((float)this.GetHealth() / (float)GetMaxHealth(), 0f, 1f))) : 0f);
        }

        /// <summary>
        /// Takes GetArmor(), raised 15% for each Heavy-category item, and divides it by 1 plus a
        /// sum of terms. The terms are chill, armor rating, the berserker bonus, 1 while burning,
        /// 0.3 while EmpowerTimer runs, 0.25 each for dashing and IsEmpowered, and ArmorFlat.
        /// TryAttack uses the result as the cast cooldown and as the basis of windup, so a larger
        /// sum shortens both. Example: GetArmor() 0.5 with one Heavy item and only burn active
        /// gives 0.575/2 ≈ 0.29.
        /// </summary>
        public float EffectiveHealth()
        {
            return this.GetArmor() * (1f + 0.15f * this.CountItemsOfCategory(global::Gameplay.Ui.EffectKind.Heavy)) / (1f + ChillStrength + GetArmorRating() + BerserkerDamageBonus() + ((BurnTimer > 0f) ? 1f : 0f) + ((EmpowerTimer > 0f) ? 0.3f : 0f) + ((DashTimer > 0f) ? 0.25f : 0f) + (IsEmpowered ? 0.25f : 0f) + ArmorFlat);
        }

        public float MoveSpeed()
        {
            // FreezeStrength scales the total up: 0.2 turns a base of 1.0 into 1.2.
            return this.GetTotalMoveSpeed() * (1f + FreezeStrength);
        }

        public long LastHitTick()
        {
            return BonusAccumulator;
        }

        /// <summary>
        /// Adds extra to MoveSpeed() and doubles the sum once the world is ready. For example, a
        /// MoveSpeed of 0.8 plus 0.2 gives 1.0, or 2.0 when IsWorldReady() is true.
        /// </summary>
        private float ScaledCooldown(float extra)
        {
            return (MoveSpeed() + extra) * (MainGame.Instance().IsWorldReady() ? 2f : 1f);
        }

        /// <summary>Asks to steer toward <paramref name="destination"/>; resolves wall collisions so the player can't walk through walls.</summary>
        public void BeginMove(Microsoft.Xna.Framework.Vector2 destination)
        {
            if (!IsDead()) {
                global::Game.DungeonMap map = MainGame.Instance().tileMap;
                if (map?.Tiles != null) {
                    // FindUnblockedPoint works on offset positions. The destination is shifted by
                    // HeroOffset before the check and shifted back afterwards, so MoveTarget stays
                    // in unshifted hero coordinates.
                    Microsoft.Xna.Framework.Vector2 offset = HeroOffset();
                    destination = this.FindUnblockedPoint(map, destination + offset) - offset;
                }
                MoveTarget = destination;
                // Clearing the blocked flag, path timer, settled flag and path index discards
                // progress along the previous path before the new one is built.
                PathBlocked = false;
                PathTimer = 0f;
                IsSettled = false;
                PathIndex = 0;
                global::Game.DungeonMap pathMap = MainGame.Instance().tileMap;
                Microsoft.Xna.Framework.Vector2 pathOffset = HeroOffset();
                if (pathMap?.Tiles != null) {
                    // The current AttachedMarks list is passed in and replaced by whatever
                    // FindPath returns. SmoothPath then works on the same offset start and end
                    // points, so it must run after FindPath.
                    AttachedMarks = global::Game.Creature.PathFinder.FindPath(Position + pathOffset, destination + pathOffset, pathMap, (List<global::Game.DamageZone>)null, this.GetLevel(), AttachedMarks);
                    this.SmoothPath(pathMap, Position + pathOffset, destination + pathOffset);
                } else {
                    // Without a tile map the old path is emptied, so stale waypoints are not
                    // followed.
                    AttachedMarks?.Clear();
                }
            }
        }

        public void MoveTo(Microsoft.Xna.Framework.Vector2 point)
        {
            // Takes a point in the offset frame (Position plus HeroOffset) and converts it to the
            // hero frame that BeginMove expects. BeginMove adds the offset back for collision and
            // pathing.
            this.BeginMove(point - HeroOffset());
        }

        public bool TryAttack(Microsoft.Xna.Framework.Vector2 target)
        {
            // Starts an attack only when all of these hold: the hero is alive, no cast cooldown or
            // attack clip is running, AttackCooldown has expired, and CountTrait(Knockback) is 0.
            // For the main hero, no trial penalty may be active either. Otherwise it returns false
            // with no side effects.
            if (!IsDead() && !((CastCooldown > 0f) || AttackController.IsPlaying()) && (AttackCooldown <= 0f) && this.CountTrait(EvvaBex.ItemTrait.Knockback) <= 0
                && !(global::Boss.TrialManager.IsPenaltyActive() && (object)this == (object)MainGame.Instance().Hero)) {
                AimTarget = target;
                ShouldRedirect = false;
                this.SetFacingDirection(target - Position);
                // Windup is 0.9 × EffectiveHealth, clamped between a floor and 0.55; the floor is
                // 0.09 with ChargeFury and 0.2 without. EffectiveHealth 0.3 gives 0.27, and 0.1
                // gives 0.09 with ChargeFury or 0.2 without.
                float minWindup = (this.CountTrait(EvvaBex.ItemTrait.ChargeFury) > 0) ? 0.09f : 0.2f;
                float windup = Microsoft.Xna.Framework.MathHelper.Clamp(EffectiveHealth() * 0.9f, minWindup, 0.55f);
                AttackController.PlayRandomClipFacing(ComputeDisplacement(Position, target), windup);
                // CastCooldown takes the unclamped EffectiveHealth, so it can differ from the
                // windup. The next TryAttack is refused while it is positive.
                CastCooldown = EffectiveHealth();
                CastPending = true;
                // AimWindup is 40% of windup, capped at 0.45; a windup of 0.27 gives 0.108.
                AimWindup = System.Math.Min(0.45f, windup * 0.4f);
                Hero.EffectSpec effect = default(Hero.EffectSpec);
                // A slash arc is spawned only when CanUseSkill() is false or the class is Holy.
                // Otherwise effect stays default and is still forwarded to the battle and the
                // animator.
                if (!CanUseSkill() || this.Class() == EvvaBex.HeroClass.Holy) {
                    effect = this.SpawnSlashArc(target, windup);
                }
                if (IsMeleeClass()) {
                    PlaySound(MainGame.Instance().Hud?.q(), Position, 0.9f);
                }
                if (DebugDrawEnabled) {
                    this.TriggerBurst();
                }
                // Both listeners get the same windup and effect, so their timing matches the clip
                // started above.
                MainGame.Instance().ActiveBattle?.A(this.GetLevel(), target, CanUseSkill(), windup, effect);
                MainGame.Instance().Animator?.A(target, windup, effect);
                return true;
            }
            return false;
        }

        public void Aim(Microsoft.Xna.Framework.Vector2 target)
        {
            // LastAimPoint is recorded even while the hero is dead, stunned or mid-attack. Facing
            // and clip direction follow it only when none of those apply, so an attack in progress
            // keeps its direction.
            LastAimPoint = target;
            if (!(IsDead() || IsStunned2() || AttackController.IsPlaying())) {
                this.SetFacingDirection(target - Position);
                AttackController.UpdateDirection(ComputeDisplacement(Position, target));
            }
        }

        /// <summary>
        /// Adds experience to WeaponTier (saved as Xp) and converts it into levels in TierLevel
        /// (saved as Level). Each level costs GetStatCap of the current level and grants one
        /// ArmorTier point (saved as AbilityPoints) plus a full ApplyLevelUp. Gains are ignored
        /// when the hero is dead, at the level cap, or when amount is not positive.
        /// </summary>
        public void GainXp(int amount, bool fromChant = false)
        {
            if (!IsDead2) {
                if (!(IsDead() || TierLevel() >= GetBuffCap() || amount <= 0)) {
                // DoubleXpTimer doubles the amount before chant tracking, so ChantCount also
                // records the doubled value.
                if (DoubleXpTimer > 0f) {
                    amount *= 2;
                }
                if (fromChant) {
                    // Chant gains accumulate in ChantCount. ChantTimer is set to 0.3 only by the
                    // first gain after ChantCount is back at 0.
                    if (ChantCount == 0) {
                        ChantTimer = 0.3f;
                    }
                    ChantCount += amount;
                }
                this.SetWeaponTier(WeaponTier() + amount);
                // One gain can cross several levels. Example: at level 3 with 80 xp, with
                // GetStatCap(3)=100 and GetStatCap(4)=120, gaining 150 gives 230. That becomes 130
                // at level 4, then 10 at level 5, and ApplyLevelUp runs twice.
                while ((TierLevel() < GetBuffCap()) && (WeaponTier() >= GetStatCap(TierLevel()))) {
                    this.SetWeaponTier(WeaponTier() - GetStatCap(TierLevel()));
                    this.SetTierLevel(TierLevel() + 1);
                    this.SetArmorTier(ArmorTier() + 1);
                    ApplyLevelUp();
                }
                // Experience is zeroed at the cap, where no further level is possible.
                if (TierLevel() >= GetBuffCap()) {
                    this.SetWeaponTier(0);
                }
                }
            }
        }

        /// <summary>
        /// Grants exactly one level and one ArmorTier point without touching WeaponTier. Nothing
        /// happens at the level cap or when IsDead2 is set.
        /// </summary>
        public void LevelUp()
        {
            if (!IsDead2) {
                if (!(TierLevel() >= GetBuffCap())) {
                    this.SetTierLevel(TierLevel() + 1);
                    this.SetArmorTier(ArmorTier() + 1);
                // While IsDead() is true, it repeats ApplyLevelUp's point, stat, message and
                // unlock steps but skips the heal, the immunity and the particles. A living hero
                // gets the full ApplyLevelUp.
                if (IsDead()) {
                    this.SetCharging(true);
                    this.SetSkillPoints(SkillPoints() + 1);
                    RecalculateStats();
                    MainGame.Instance().Messages.Add(Localization.LocalizedText.JI() + ClassTitle() + Localization.LocalizedText.xJ() + TierLevel() + Localization.LocalizedText.xj() + 1 + Localization.LocalizedText.xK());
                    MainGame.Instance().LogTimes.Add(0f);
                    this.ApplyUnlocks(true);
                } else {
                    ApplyLevelUp();
                }
                }
            }
        }
        /// <summary>
        /// Does not change TierLevel itself. Callers raise the level first, so the message and
        /// ApplyUnlocks see the new value.
        /// </summary>
        private void ApplyLevelUp()
        {
            this.SetCharging(true);
            this.SetSkillPoints(SkillPoints() + 1);
            // Stats are recalculated before healing, so the 250 health gain is capped by the new
            // GetMaxHealth(); a hero at 900/1000 ends at 1000.
            RecalculateStats();
            this.SetHealth(System.Math.Min(GetMaxHealth(), this.GetHealth() + 250L));
            ImmunityTimer = 1.8f;
            MainGame.Instance().Particles()?.SpawnExplosionParticles(Position, 36, new Microsoft.Xna.Framework.Color(255, 225, 120), 1.8f);
            // The message is concatenated from localized fragments, the class title, the new
            // TierLevel and a literal 1. Like every Messages.Add in this file, it is paired with a
            // LogTimes.Add(0f).
            MainGame.Instance().Messages.Add(Localization.LocalizedText.JI() + ClassTitle() + Localization.LocalizedText.xJ() + TierLevel() + Localization.LocalizedText.xj() + 1 + Localization.LocalizedText.xK());
            MainGame.Instance().LogTimes.Add(0f);
            this.ApplyUnlocks(true);
        }

        /// <summary>
        /// Jumps straight to a level clamped into 1..GetBuffCap(). Raising the level grants one
        /// ArmorTier and one SkillPoints point per level gained (3 to 7 gives 4 of each), while
        /// lowering it removes none. Experience is reset, health is refilled after recalculation,
        /// and unlocks are applied without announcements.
        /// </summary>
        public void SetLevel(int level)
        {
            level = System.Math.Clamp(level, 1, GetBuffCap());
            int gained = level - TierLevel();
            if (gained > 0) {
                this.SetArmorTier(ArmorTier() + gained);
                this.SetSkillPoints(SkillPoints() + gained);
            }
            this.SetTierLevel(level);
            this.SetWeaponTier(0);
            RecalculateStats();
            this.SetHealth(GetMaxHealth());
            this.SetCharging(true);
            ImmunityTimer = 1.8f;
            MainGame.Instance().Particles()?.SpawnExplosionParticles(Position, 36, new Microsoft.Xna.Framework.Color(255, 225, 120), 1.8f);
            this.ApplyUnlocks(false);
        }

        public bool TryUnlockAbility(HeroAbility ability)
        {
            // Unlocks an ability of the hero's class once TierLevel reaches ability.B() and
            // ArmorTier covers ability.C(), which is then deducted. Null, other-class or
            // already-unlocked abilities return false with no change. Stats are recalculated only
            // when ability.jeq is set.
            if ((ability != null) && (ability.jej == this.Class()) && !UnlockedAbilities.Contains(ability.jeg) && (TierLevel() >= ability.B()) && (ArmorTier() >= ability.C())) {
                UnlockedAbilities.Add(ability.jeg);
                this.SetArmorTier(ArmorTier() - ability.C());
                if (ability.jeq) {
                    RecalculateStats();
                }
                this.SetCharging(true);
                return true;
            }
            return false;
        }

        public int GetAbilityRank(string abilityId)
        {
            // Null or unranked ids read as rank 0.
            return (abilityId != null && AbilityRanks.TryGetValue(abilityId, out var rank)) ? rank : 0;
        }

        public int GetAbilityBonusSteps(Unit unit)
        {
            // Turns the multiplier back into rank steps: 1.3 gives round(0.3/0.1) = 3. Rounding
            // absorbs float error such as 2.9999998.
            return (int)System.Math.Round((this.GetAbilityMultiplier(unit) - 1f) / 0.1f);
        }

        public bool TryUpgradeAbility(HeroAbility ability)
        {
            bool upgraded;
            // Raises an unlocked ability's rank by one, up to 10. This needs IsAuraActive() to be
            // true and ArmorTier to cover HeroAbility.A(rank + 1). The cost is deducted and the
            // multiplier cache is marked dirty.
            if (this.IsAuraActive() && (ability != null) && (ability.jej == this.Class()) && UnlockedAbilities.Contains(ability.jeg)) {
                int rank = this.GetAbilityRank(ability.jeg);
                if (rank >= 10) {
                    upgraded = false;
                }
                else {
                    int cost = HeroAbility.A(rank + 1);
                    if (ArmorTier() < cost) {
                        upgraded = false;
                    }
                    else {
                        this.SetArmorTier(ArmorTier() - cost);
                        AbilityRanks[ability.jeg] = rank + 1;
                        // Without this flag, GetAbilityMultiplier would keep returning the
                        // multiplier built for the old rank.
                        AbilityCacheDirty = true;
                        if (ability.jeq) {
                            RecalculateStats();
                        }
                        this.SetCharging(true);
                        upgraded = true;
                    }
                }
            }
            else {
                upgraded = false;
            }
            return upgraded;
        }

        /// <summary>
        /// Returns 1 + 0.1 per rank for the ability whose jer equals unit; rank 4 gives 1.4. Units
        /// with no matching ability of the current class get 1.
        /// </summary>
        public float GetAbilityMultiplier(Unit unit)
        {
            // With no ranks at all, the cache is neither read nor rebuilt.
            if (AbilityRanks.Count == 0) {
                return 1f;
            }
            // The cache rebuilds when a rank has changed or the class differs from the one it was
            // built for. If two abilities share a jer, the later one in DefaultUnits wins.
            if (AbilityCacheDirty || (CachedHeroClass != this.Class())) {
                AbilityMultipliers.Clear();
                foreach (HeroAbility ability in UnitRoster.DefaultUnits) {
                    if (ability.jej == this.Class()) {
                        AbilityMultipliers[ability.jer] = 1f + (0.1f * this.GetAbilityRank(ability.jeg));
                    }
                }
                AbilityCacheDirty = false;
                CachedHeroClass = this.Class();
            }
            return AbilityMultipliers.TryGetValue(unit, out var multiplier) ? multiplier : 1f;
        }

        public void ApplyUnlocks(bool announce)
        {
            // Works only while IsAuraActive() is true. It collects every ability of the hero's
            // class in UnitRoster.AllUnits() whose B() level is reached and that is not yet
            // unlocked. It then unlocks them in sorted order and places those without jeq into the
            // hotbar.
            if (this.IsAuraActive()) {
                bool needsRecalculate = false;
                bool unlockedAny = false;
                List<HeroAbility> candidates = new List<HeroAbility>();
                foreach (HeroAbility ability in UnitRoster.AllUnits()) {
                    if (((ability.jej == this.Class()) && (TierLevel() >= ability.B())) && !UnlockedAbilities.Contains(ability.jeg)) {
                        candidates.Add(ability);
                    }
                }
                if (candidates.Count != 0) {
                    // The comparison delegate is created once and kept in PathComparer.jzs, so
                    // later calls reuse it. The sort fixes the order in which hotbar slots are
                    // filled.
                    candidates.Sort(PathComparer.jzs ?? (PathComparer.jzs = new System.Comparison<HeroAbility>(PathComparer.jzr.A)));
                    foreach (HeroAbility candidate in candidates) {
                        UnlockedAbilities.Add(candidate.jeg);
                        unlockedAny = true;
                        needsRecalculate |= candidate.jeq;
                        if (!candidate.jeq && !this.IsInHotbar(candidate.jeg)) {
                            // Abilities with jet take the last hotbar slot. Anything they displace
                            // moves to the first empty earlier slot; if none is empty, the
                            // displaced id is left out of the hotbar.
                            if (candidate.jet) {
                                int lastSlot = Hotbar.Length - 1;
                                string displaced = Hotbar[lastSlot];
                                Hotbar[lastSlot] = candidate.jeg;
                                if (!string.IsNullOrEmpty(displaced)) {
                                    for (int slot = 0; slot < lastSlot; slot++) {
                                        if (string.IsNullOrEmpty(Hotbar[slot])) {
                                            Hotbar[slot] = displaced;
                                            break;
                                        }
                                    }
                                }
                            } else {
                                // Other abilities take the first empty slot before the last one.
                                // With no empty slot they stay unlocked but off the hotbar.
                                for (int slot = 0; slot < (Hotbar.Length - 1); slot++) {
                                    if (string.IsNullOrEmpty(Hotbar[slot])) {
                                        Hotbar[slot] = candidate.jeg;
                                        break;
                                    }
                                }
                            }
                        }
                        // SetLevel and ReadSave pass false, so setting or restoring a level does
                        // not call Achievements.A.
                        if (announce) {
                            global::Game.Ui.Achievements.A(candidate);
                        }
                    }
                    if (unlockedAny) {
                        // Recalculation happens once, after the loop, and only if some unlocked
                        // ability had jeq set.
                        if (needsRecalculate) {
                            RecalculateStats();
                        }
                        this.SetCharging(true);
                    }
                }
            }
        }

        internal void WriteSave(EvvaBex.SaveLoad.RoguelikeSaveData save)
        {
            // Copies progression and run state into save. Arrays are cloned, and lists and
            // dictionaries are copied into new instances, so later changes to the hero do not
            // alter the save object. Several save fields have names unlike the hero fields they
            // store (RunHealthMult holds DamageMultiplier, RunCritBonus holds BonusRegen).
            // ReadSave reads back the same pairs, so both methods must change together.
            save.HeroClass = (int)this.Class();
            save.Level = TierLevel();
            save.Xp = WeaponTier();
            save.AbilityPoints = ArmorTier();
            save.StatPoints = SkillPoints();
            save.StatAlloc = (int[])AbilityRanks2.Clone();
            save.AbilityRanks = new Dictionary<string, int>(AbilityRanks);
            save.UnlockedAbilities = new List<string>(UnlockedAbilities);
            save.Hotbar = (string[])Hotbar.Clone();
            save.TalentRanks = new Dictionary<string, int>(TalentRanks);
            save.TalentTraitBonus = (int[])TalentTraitBonus.Clone();
            save.TalentSpecials = new List<string>(TalentSpecials);
            save.RunDamageMult = DamageMult;
            save.RunHealthMult = DamageMultiplier;
            save.RunSpeedMult = ManaCostMultiplier;
            save.RunAttackSpeedMult = AttackSpeedMult;
            save.RunCritBonus = BonusRegen;
            save.RunRegenPct = RegenPct;
            save.RunRangeFlat = RangeFlat;
            save.RunBerserkerStacks = BerserkerStacks;
            save.RunSplinterStacks = ChainLevel;
            save.RunWindfuryStacks = ForkCount;
            save.RunBrandStacks = BrandStacks;
            save.RunVampStacks = RegenPerHit;
            save.RunStonePactStacks = StonePactStacks;
            save.RunBonusArmor = BonusArmor;
            save.RunConduitStacks = ConduitStacks;
            save.RunOrbitalStacks = OrbitCount;
            save.RunTimeBubbleStacks = FrostLevel;
            save.RunEngineerStacks = EngineerStacks;
            save.RunGuardianAngel = GuardianAngel;
            save.RunStaticCharge = IsCharged;
            save.RunMomentum = HasChainSpark;
            save.RunGlassDancer = GlassDancer;
            save.RunBulwark = Bulwark;
            save.RunDeadeye = Deadeye;
            save.RunBloodRitual = BloodRitual;
            save.RunRampage = IsCharging3;
            save.RunGravityWell = GravityWell;
            save.RunThornAura = HasVenomAura;
            save.RunWarlordBanner = HasMarkAura;
            save.RunLastLaugh = LastLaugh;
            save.RunEchoCast = EchoCast;
            save.RunSecondWindPending = SecondWindPending;
            save.RunAbilityDamageBonus = AbilityDamageBonus;
            save.RunEvolved = Evolved;
            save.RunCardTags = (int[])CardTags.Clone();
            save.RunSetBonuses = SetBonuses;
            save.MonsterEdgeHealth = BonusDamageFlat;
        }

        internal void ReadSave(EvvaBex.SaveLoad.RoguelikeSaveData save)
        {
            // Rebuilds progression from save while tolerating missing or malformed data. The level
            // is clamped into 1..GetBuffCap(), point counts are floored at 0, and a null
            // collection in the save leaves the matching hero collection cleared.
            this.SetTierLevel(System.Math.Clamp(save.Level, 1, GetBuffCap()));
            this.SetWeaponTier(System.Math.Max(0, save.Xp));
            this.SetArmorTier(System.Math.Max(0, save.AbilityPoints));
            this.SetSkillPoints(System.Math.Max(0, save.StatPoints));
            System.Array.Clear(AbilityRanks2, 0, AbilityRanks2.Length);
            // AccumulatedSurge is not in the save and is reset to 0 on every load.
            AccumulatedSurge = 0;
            if (save.StatAlloc != null) {
                // Copying stops at the shorter array, so a save array of another length neither
                // throws nor leaves stale values; the Clear above zeroes any slots the save lacks.
                // Negative entries become 0, and the same pattern is used for TalentTraitBonus and
                // CardTags.
                for (int index = 0; (index < AbilityRanks2.Length) && (index < save.StatAlloc.Length); index++) {
                    AbilityRanks2[index] = System.Math.Max(0, save.StatAlloc[index]);
                }
            }
            UnlockedAbilities.Clear();
            if (save.UnlockedAbilities != null) {
                foreach (string abilityId in save.UnlockedAbilities) {
                    if (!string.IsNullOrEmpty(abilityId)) {
                        UnlockedAbilities.Add(abilityId);
                    }
                }
            }
            AbilityRanks.Clear();
            if (save.AbilityRanks != null) {
                foreach (var rank in save.AbilityRanks) {
                    if (!string.IsNullOrEmpty(rank.Key) && (rank.Value > 0)) {
                        // Non-positive ranks are dropped and higher ones are capped at 10, the
                        // same ceiling TryUpgradeAbility enforces.
                        AbilityRanks[rank.Key] = System.Math.Min(10, rank.Value);
                    }
                }
            }
            // Forces GetAbilityMultiplier to rebuild from the loaded ranks.
            AbilityCacheDirty = true;
            for (int slot = 0; slot < Hotbar.Length; slot++) {
                // Slots the save does not cover are set to null, and save entries beyond
                // Hotbar.Length are ignored.
                Hotbar[slot] = ((save.Hotbar != null) && (slot < save.Hotbar.Length)) ? save.Hotbar[slot] : null;
            }
            TalentRanks.Clear();
            if (save.TalentRanks != null) {
                foreach (var talent in save.TalentRanks) {
                    // Talent ranks of 0 or below are skipped, so only positive ranks are kept.
                    if (talent.Value > 0) {
                        TalentRanks[talent.Key] = talent.Value;
                    }
                }
            }
            System.Array.Clear(TalentTraitBonus, 0, TalentTraitBonus.Length);
            if (save.TalentTraitBonus != null) {
                for (int index = 0; (index < TalentTraitBonus.Length) && (index < save.TalentTraitBonus.Length); index++) {
                    TalentTraitBonus[index] = System.Math.Max(0, save.TalentTraitBonus[index]);
                }
            }
            TalentSpecials.Clear();
            if (save.TalentSpecials != null) {
                foreach (string special in save.TalentSpecials) {
                    if (!string.IsNullOrEmpty(special)) {
                        TalentSpecials.Add(special);
                    }
                }
            }
            // Run multipliers and flags are copied as stored; only AbilityDamageBonus and
            // BonusDamageFlat are floored at 0 below.
            DamageMult = save.RunDamageMult;
            DamageMultiplier = save.RunHealthMult;
            ManaCostMultiplier = save.RunSpeedMult;
            AttackSpeedMult = save.RunAttackSpeedMult;
            BonusRegen = save.RunCritBonus;
            RegenPct = save.RunRegenPct;
            RangeFlat = save.RunRangeFlat;
            BerserkerStacks = save.RunBerserkerStacks;
            ChainLevel = save.RunSplinterStacks;
            ForkCount = save.RunWindfuryStacks;
            BrandStacks = save.RunBrandStacks;
            RegenPerHit = save.RunVampStacks;
            StonePactStacks = save.RunStonePactStacks;
            BonusArmor = save.RunBonusArmor;
            ConduitStacks = save.RunConduitStacks;
            OrbitCount = save.RunOrbitalStacks;
            FrostLevel = save.RunTimeBubbleStacks;
            EngineerStacks = save.RunEngineerStacks;
            GuardianAngel = save.RunGuardianAngel;
            IsCharged = save.RunStaticCharge;
            HasChainSpark = save.RunMomentum;
            GlassDancer = save.RunGlassDancer;
            Bulwark = save.RunBulwark;
            Deadeye = save.RunDeadeye;
            BloodRitual = save.RunBloodRitual;
            IsCharging3 = save.RunRampage;
            GravityWell = save.RunGravityWell;
            HasVenomAura = save.RunThornAura;
            HasMarkAura = save.RunWarlordBanner;
            LastLaugh = save.RunLastLaugh;
            EchoCast = save.RunEchoCast;
            SecondWindPending = save.RunSecondWindPending;
            AbilityDamageBonus = System.Math.Max(0f, save.RunAbilityDamageBonus);
            Evolved = save.RunEvolved;
            System.Array.Clear(CardTags, 0, CardTags.Length);
            if (save.RunCardTags != null) {
                for (int index = 0; (index < CardTags.Length) && (index < save.RunCardTags.Length); index++) {
                    CardTags[index] = System.Math.Max(0, save.RunCardTags[index]);
                }
            }
            SetBonuses = save.RunSetBonuses;
            BonusDamageFlat = System.Math.Max(0L, save.MonsterEdgeHealth);
            // Order matters here. Stats are recalculated first, then ApplyUnlocks(false) silently
            // grants abilities the loaded level already qualifies for. Only then is health set to
            // the resulting GetMaxHealth().
            RecalculateStats();
            this.ApplyUnlocks(false);
            this.SetHealth(GetMaxHealth());
            this.SetCharging(true);
        }

        public List<HeroAbility> AbilityList()
        {
            // Returns the unlocked abilities of the current class from UnitRoster.DefaultUnits, in
            // roster order. The cached list is rebuilt only when the unlocked count or the class
            // differs from when it was last built. The same list instance is returned each time,
            // so callers share it.
            if ((AbilityCacheCount != UnlockedAbilities.Count) || (CachedAbilityClass != this.Class())) {
                AbilityCache.Clear();
                foreach (HeroAbility ability in UnitRoster.DefaultUnits) {
                    if ((ability.jej == this.Class()) && UnlockedAbilities.Contains(ability.jeg)) {
                        AbilityCache.Add(ability);
                    }
                }
                AbilityCacheCount = UnlockedAbilities.Count;
                CachedAbilityClass = this.Class();
            }
            return AbilityCache;
        }

        public bool HasAbility(Unit unit)
        {
            // Returns true when any roster ability with this jer is unlocked; the hero's class is
            // not checked here.
            using (List<HeroAbility>.Enumerator enumerator = UnitRoster.DefaultUnits.GetEnumerator()) {
                while (enumerator.MoveNext()) {
                    HeroAbility ability = enumerator.Current;
                    if ((ability.jer == unit) && UnlockedAbilities.Contains(ability.jeg)) {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool IsInHotbar(string abilityId)
        {
            // Null or empty ids never count as present, so empty slots do not match.
            if (string.IsNullOrEmpty(abilityId)) {
                return false;
            }
            for (int slot = 0; slot < Hotbar.Length; slot++) {
                if (Hotbar[slot] == abilityId) {
                    return true;
                }
            }
            return false;
        }

        public void SetHotbarSlot(int slot, string abilityId)
        {
            // Clears any other slot holding the same id before assigning, so an ability sits in at
            // most one slot. Out-of-range indexes are ignored.
            if ((slot >= 0) && (slot < Hotbar.Length)) {
                for (int other = 0; other < Hotbar.Length; other++) {
                    if (Hotbar[other] == abilityId) {
                        Hotbar[other] = null;
                    }
                }
                Hotbar[slot] = abilityId;
            }
        }

        public void ClearHotbarSlot(int slot)
        {
            if ((slot >= 0) && (slot < Hotbar.Length)) {
                Hotbar[slot] = null;
            }
        }

        private int BaseItemSlots()
        {
            // Base capacity is 2 before the world is ready, or 6 in endless mode at that point,
            // and 4 plus Charges once it is ready.
            if (!MainGame.Instance().IsWorldReady()) {
                if (!MainGame.Instance().IsEndlessMode()) {
                    return 2;
                }
                return 6;
            }
            return 4 + MainGame.Instance().Charges;
        }

        public int MaxItemSlots()
        {
            // ExpandedMods adds 3 only when the world is ready; with Charges 1 that is 5 base plus
            // 3, for 8.
            return BaseItemSlots() + ((MainGame.Instance().IsWorldReady() && this.CountTrait(EvvaBex.ItemTrait.ExpandedMods) > 0) ? 3 : 0);
        }

        public bool HasFreeItemSlot()
        {
            // Compares every entry in Allies, including items where p() is true, against the full
            // MaxItemSlots.
            return Allies.Count < MaxItemSlots();
        }

        private int CountOccupiedSlots()
        {
            // Counts non-null items whose p() is false. TryAddItem and TrySwapItem limit this
            // count to BaseItemSlots, while the total is limited to MaxItemSlots. With base 4 and
            // max 7, at most 4 such items fit, and the other 3 slots take only items where p() is
            // true.
            int count = 0;
            foreach (global::f.Item item in Allies) {
                if ((item != null) && !item.p()) {
                    count++;
                }
            }
            return count;
        }

        private static bool IsInventoryLocked()
        {
            // Reports a lock when the world is ready and CanSpawn is set, and posts a message as a
            // side effect, so each call while locked adds one message.
            MainGame game = MainGame.Instance();
            if ((game != null) && game.IsWorldReady() && game.CanSpawn) {
                game.Messages.Add(Localization.LocalizedText.xk());
                game.LogTimes.Add(0f);
                return true;
            }
            return false;
        }

        public bool TryAddItem(global::f.Item item)
        {
            bool added;
            bool locked;
            // Adds item when a slot is free and the inventory is not locked. An item whose p() is
            // false also needs CountOccupiedSlots below BaseItemSlots; otherwise a message is
            // posted and nothing changes.
            if ((item != null) && this.HasFreeItemSlot()) {
                locked = Hero.IsInventoryLocked();
                if (locked) {
                    added = false;
                } else if (!item.p()) {
                    if (this.CountOccupiedSlots() >= this.BaseItemSlots()) {
                        MainGame game = MainGame.Instance();
                        game.Messages.Add(Localization.LocalizedText.xL());
                        game.LogTimes.Add(0f);
                        added = false;
                    } else {
                        Allies.Add(item);
                        RecalculateStats();
                        this.SetCharging(true);
                        added = true;
                    }
                } else {
                    Allies.Add(item);
                    RecalculateStats();
                    this.SetCharging(true);
                    added = true;
                }
            } else {
                added = false;
            }
            return added;
        }

        public bool TrySwapItem(global::f.Item current, global::f.Item replacement)
        {
            bool swapped;
            bool locked;
            // Replaces current, which must be in Allies, with replacement, which must not be.
            // Passing the same object twice returns false.
            if (((current != null) && (replacement != null)) && ((object)current != (object)replacement)) {
                int index = Allies.IndexOf(current);
                if ((index >= 0) && !Allies.Contains(replacement)) {
                    locked = Hero.IsInventoryLocked();
                    if (locked) {
                        swapped = false;
                    } else {
                        // Projects the count of items with p() false after the swap. With 4 such
                        // items and base 4, swapping one for another stays at 4 and passes.
                        // Swapping an item with p() true for one with p() false gives 5 and is
                        // refused.
                        int occupied = (this.CountOccupiedSlots() - (!current.p() ? 1 : 0)) + (!replacement.p() ? 1 : 0);
                        if (!replacement.p() && (occupied > this.BaseItemSlots())) {
                            MainGame game = MainGame.Instance();
                            game.Messages.Add(Localization.LocalizedText.xL());
                            game.LogTimes.Add(0f);
                            swapped = false;
                        } else {
                            Allies[index] = replacement;
                            RecalculateStats();
                            this.SetCharging(true);
                            // After the stats change, DropExcessItems trims Allies if it now
                            // exceeds MaxItemSlots.
                            this.DropExcessItems();
                            swapped = true;
                        }
                    }
                } else {
                    swapped = false;
                }
            } else {
                swapped = false;
            }
            return swapped;
        }

        public bool TryRemoveItem2(global::f.Item item)
        {
            bool removed;
            bool locked;
            // Removes a held item unless the inventory is locked, then recalculates and trims any
            // excess the new stats leave.
            if ((item != null) && Allies.Contains(item)) {
                locked = Hero.IsInventoryLocked();
                if (locked) {
                    removed = false;
                } else {
                    Allies.Remove(item);
                    RecalculateStats();
                    this.SetCharging(true);
                    this.DropExcessItems();
                    removed = true;
                }
            } else {
                removed = false;
            }
            return removed;
        }

        private void DropExcessItems()
        {
            MainGame game = MainGame.Instance();
            bool dropped = false;
            // Removes items until Allies fits MaxItemSlots, which is re-read on every pass. Each
            // pass prefers the last item with p() true and falls back to the last item of any
            // kind.
            while (Allies.Count > this.MaxItemSlots()) {
                global::f.Item item = null;
                for (int index = Allies.Count - 1; index >= 0; index--) {
                    if ((Allies[index] != null) && Allies[index].p()) {
                        item = Allies[index];
                        break;
                    }
                }
                if (item == null) {
                    item = Allies[Allies.Count - 1];
                }
                Allies.Remove(item);
                // A DroppedItem is spawned at the hero only when game.Player.A(item) returns
                // false. Either way the hero loses the item and a message is posted.
                if (!game.Player.A(item)) {
                    game.DroppedItems.Add(new DroppedItem(item, Position, item.A()));
                }
                game.Messages.Add(Localization.LocalizedText.JI() + item.b() + Localization.LocalizedText.xl());
                game.LogTimes.Add(0f);
                dropped = true;
            }
            // One recalculation and one StopArena call follow the whole loop; neither happens when
            // nothing was dropped.
            if (dropped) {
                RecalculateStats();
                game.StopArena();
            }
        }

        public bool HasUnlocked(string abilityId)
        {
            return UnlockedAbilities.Contains(abilityId);
        }

        public float GetTraitValue(string key)
        {
            // Missing keys read as 0, and negative stored values are raised to 0.
            return statusTimers.TryGetValue(key, out var value) ? System.Math.Max(0f, value) : 0f;
        }

        private void EmitBloodTrail(long damage, global::Game.Creature source, global::Boss.GameContext context)
        {
            // Batches incoming damage, so blood particles spawn at most once per 0.07 of Clock.
            // Damage taken in between is summed in BloodAccumulator and spent by the next
            // emission.
            BloodAccumulator += damage;
            if (Clock >= NextTrailTime)
            {
                NextTrailTime = Clock + 0.07f;
                long pendingDamage = BloodAccumulator;
                BloodAccumulator = 0L;
                Microsoft.Xna.Framework.Vector2 direction = Microsoft.Xna.Framework.Vector2.Zero;
                // Blood sprays away from the source creature's anchor, or else from context.ah().
                // With neither, or when the points nearly coincide (squared length 1 or less), the
                // direction is zero.
                if (source != null)
                {
                    direction = Position - GetAnchorPosition(source);
                } else if (context != null) {
                    direction = Position - context.ah();
                }
                if (direction.LengthSquared() > 1f) {
                    direction.Normalize();
                } else {
                    direction = Microsoft.Xna.Framework.Vector2.Zero;
                }
                // Intensity is 0.55 + 15 × the damage share of max health, clamped to 0.55..2.3. A
                // batch worth 5% gives 1.3, and any share of about 11.7% or more gives 2.3. A
                // non-positive max health uses a share of 0.03.
                float damageRatio = ((GetMaxHealth() > 0L) ? (float)((double)pendingDamage / (double)GetMaxHealth()) : 0.03f);
                float intensity = Microsoft.Xna.Framework.MathHelper.Clamp(0.55f + damageRatio * 15f, 0.55f, 2.3f);
                // Particles start lifted 24.85 px above Position, and the last argument adds the
                // same lift to VerticalOffset().Y.
                float lift = 24.85f;
                MainGame.Instance().Particles()?.SpawnBlood(Position, direction, intensity, new Microsoft.Xna.Framework.Vector2(0f, -lift), VerticalOffset().Y + lift);
            }
        }
    }
}
