/*
 * Handles a creature's status effects for each hit and each frame, and draws the markers above it.
 * TakeDamage is the main path: it drops blocked hits, runs the amount through a fixed chain of
 * multipliers and item-trait effects, and reports it to an active battle. It then shows floating
 * numbers and handles heal-on-hit, a one-time survive-at-1 rescue and death. On death,
 * SpreadElementalEffects can call TakeDamage on nearby creatures. The Apply methods only set
 * timers, amounts and flags; Update counts those timers down each frame and deals the periodic
 * damage through TakeDamage, while the draw helpers read the same state.
 */
using System;
using System.Collections.Generic;
using Boss;
using EvvaBex;
using Gameplay;
using Gameplay.Ui;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game
{
    public partial class Creature
    {
        /// <summary>
        /// Draws one or two element orbs centred just above the bounds. Each orb is three stacked
        /// squares of the pixel texture: a faint wide glow, the orb itself and a white core, drawn
        /// in that order so the later squares sit on top.
        /// </summary>
        private void DrawStatusIcons(SpriteBatch spriteBatch)
        {
            var t = MainGame.Instance();
            var pixel = t.pixelTexture2.A();
            if (pixel == null) return;
            // A second orb appears only when a secondary element exists and differs from the
            // primary, so a creature with the same element twice still shows one orb.
            int orbCount = ((SecondaryElement2() != ElementType.None && SecondaryElement2() != PrimaryElement()) ? 2 : 1);
            Rectangle r = GetBounds();
            float cx = r.X + r.Width / 2f;
            float cy = r.Y - 4f;
            // Orbs are 6 px wide with 3 px gaps. For two orbs totalW is 2*6+3 = 15 and startX is
            // cx-7.5, so the centres computed below land at cx-4.5 and cx+4.5.
            float totalW = orbCount * 6f + (orbCount - 1) * 3f;
            float startX = cx - totalW / 2f;
            float time = (float)MainGame.Instance().Elapsed().TotalSeconds;
            // Pulse runs from 0.56 to 1.0. The Id() phase offset keeps creatures with different
            // ids from pulsing in step.
            float pulse = 0.78f + 0.22f * (float)Math.Sin(time * 4f + Id() * 0.7f);
            for (int i = 0; i < orbCount; i++)
            {
                Color col = global::Gameplay.C.a(i == 0 ? PrimaryElement() : SecondaryElement2());
                // ox is the orb centre: startX, plus a 9 px step (a 6 px orb and a 3 px gap) per
                // orb, plus half an orb.
                float ox = startX + i * 9f + 3f;
                // outer glow
                float gs = 12.599999f;
                // The glow and core squares are offset by half their size so they stay centred on
                // ox. Every layer's alpha is scaled by pulse, so all three breathe together.
                spriteBatch.Draw(pixel, new Rectangle((int)(ox - gs / 2), (int)(cy - gs / 2), (int)gs, (int)gs),
                    col * (0.26f * pulse));
                // orb
                spriteBatch.Draw(pixel, new Rectangle((int)(ox - 3f), (int)(cy - 3f), 6, 6), col * pulse);
                // bright core
                float cs = 2.6999998f;
                spriteBatch.Draw(pixel, new Rectangle((int)(ox - cs / 2), (int)(cy - cs / 2), (int)Math.Max(1f, cs), (int)Math.Max(1f, cs)),
                    Color.White * (0.85f * pulse));
            }
        }
        /// <summary>
        /// Draws a pulsing marker and label above the head only while HasHitBonus is true.
        /// TakeDamage checks the same condition before adding its bonus damage.
        /// </summary>
        private void DrawNameplate(SpriteBatch spriteBatch)
        {
            if (!HasHitBonus())
                return;
            var t = MainGame.Instance();
            var pixel = t.pixelTexture2.A();
            var font = t.Font;
            // head sits 20 px above the top of the sprite, measured from the centre Position.
            Vector2 head = Position + new Vector2(0, -GetHeight() / 2f - 20f);
            float time = (float)MainGame.Instance().Elapsed().TotalSeconds;
            float pulse = 0.7f + 0.3f * (float)Math.Sin(time * 6f);
            float bwar = 12f;
            // The marker grows half a pixel per hit and stops growing after 20 hits. Example: Hits
            // 8 gives jstack 4 and totalR 16, so the glow is 32 px, the middle square 16 px and
            // the white centre 8 px.
            float jstack = Math.Min(Hits * 0.5f, 10f);
            float totalR = bwar + jstack;
            float outerSize = totalR * 2f;
            Rectangle glow = new Rectangle((int)(head.X - outerSize / 2f), (int)(head.Y - outerSize / 2f), (int)outerSize, (int)outerSize);
            spriteBatch.Draw(pixel, glow, Color.HotPink * 0.3f * pulse);
            Rectangle outer = new Rectangle((int)(head.X - totalR / 2f), (int)(head.Y - totalR / 2f), (int)totalR, (int)totalR);
            spriteBatch.Draw(pixel, outer, Color.Pink * pulse);
            float innerSize = totalR * 0.5f;
            Rectangle inner = new Rectangle((int)(head.X - innerSize / 2f), (int)(head.Y - innerSize / 2f), (int)innerSize, (int)innerSize);
            spriteBatch.Draw(pixel, inner, Color.White * pulse);
            // Called before the label strings and their measured sizes are read below.
            UpdateLevelText(font);
            string line1 = Motto;
            float globalScale = 0.8f;
            // Cursor is used as the unscaled size of the first line; multiplying it by the draw
            // scale keeps the centring correct at 0.8.
            Vector2 mainSize = Cursor * globalScale;
            // The text starts 2 px under the marker's middle square and is shifted left by half
            // its scaled width, which centres it on the head.
            var origin = head + new Vector2(-mainSize.X / 2f, totalR / 2f + 2f);
            // A dark copy offset by 1 px is drawn first, so the pink text gets a drop shadow.
            spriteBatch.DrawString(font, line1, origin + new Vector2(1, 1), Color.Black * 0.6f, 0f, Vector2.Zero, globalScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, line1, origin, Color.LightPink, 0f, Vector2.Zero, globalScale, SpriteEffects.None, 0f);
            // The second, smaller line shows only when DamageBonus is at least 0.1. It is drawn at
            // 70% of the first line's scale and centred beneath it.
            if (DamageBonus() >= 0.1f)
            {
                string line2 = Rune;
                Vector2 stackSize = Marker * globalScale * 0.7f;
                var pos2 = origin + new Vector2((mainSize.X - stackSize.X) / 2f, mainSize.Y);
                spriteBatch.DrawString(font, line2, pos2, Color.HotPink * 0.9f, 0f, Vector2.Zero, globalScale * 0.7f, SpriteEffects.None, 0f);
            }
        }
        /// <summary>
        /// Outside endless mode, or with no game instance, the colour follows health. In endless
        /// mode it ignores health: green for creatures owned by the local slot, red for all others,
        /// including unowned ones with a negative OwnerId.
        /// </summary>
        private Color GetTargetingColor(float healthRatio)
        {
            var t = MainGame.Instance();
            if (t == null || !t.IsEndlessMode())
                return GetHealthColor(healthRatio);
            // A negative current slot falls back to slot 0.
            int localId = t.CurrentOwnerSlot() >= 0 ? t.CurrentOwnerSlot() : 0;
            bool isOwnTower = OwnerId >= 0 && MainGame.GetOwnerSlot(OwnerId) == localId;
            if (!isOwnTower)
                return new Color(226, 52, 48);
            return new Color(62, 208, 78);
        }
        /// <summary>
        /// Piecewise gradient through three bands. Example: ratio 0.8 gives t = 0.5, halfway from
        /// the yellow at 0.6 to the green at 1.0; ratio 0.15 gives t = 0.5, halfway between dark
        /// red and orange.
        /// </summary>
        private Color GetHealthColor(float healthRatio)
        {
            if (healthRatio > 0.6f)
            {
                float t = (healthRatio - 0.6f) / 0.4f;
                return Color.Lerp(new Color(200, 200, 50), new Color(80, 200, 80), t);
            }
            else if (healthRatio > 0.3f)
            {
                float t = (healthRatio - 0.3f) / 0.3f;
                return Color.Lerp(new Color(220, 120, 50), new Color(200, 200, 50), t);
            }
            else
            {
                float t = healthRatio / 0.3f;
                return Color.Lerp(new Color(180, 40, 40), new Color(220, 120, 50), t);
            }
        }
        /// <summary>
        /// Returns the hit rectangle centred on Position. While stunned, each side shrinks to 75%
        /// around the same centre; for example, a 40x60 creature gives 30x45.
        /// </summary>
        public Rectangle GetBounds()
        {
            if (IsStunned())
            {
                const float scale = 0.75f;
                int scaledW = (int)(GetWidth() * scale);
                int scaledH = (int)(GetHeight() * scale);
                return new Rectangle((int)(Position.X - scaledW / 2f), (int)(Position.Y - scaledH / 2f), scaledW, scaledH);
            }
            return new Rectangle((int)(Position.X - GetWidth() / 2f), (int)(Position.Y - GetHeight() / 2f), GetWidth(), GetHeight());
        }
        /// <summary>
        /// A tower counts as having an element if either of its two element slots matches; None
        /// never matches.
        /// </summary>
        private static bool HasElement(GameContext tower, ElementType element)
        {
            if (tower == null || element == ElementType.None) return false;
            return tower.K() == element || tower.k() == element;
        }
        /// <summary>
        /// Returns BossTrigger.A for the tower's mxu and the creature's OwnerId, and TakeDamage
        /// drops the hit entirely when this is true. A null tower or creature gives false, so hits
        /// without a tower always pass this check.
        /// </summary>
        private static bool IsTargetableBy(GameContext tower, Creature creature)
        {
            if (tower == null || creature == null) return false;
            return BossTrigger.A(tower.mxu, creature.OwnerId);
        }
        /// <summary>
        /// Modifiers run in a fixed order and each multiplication truncates to a whole number.
        /// Reordering steps therefore changes results, both through rounding and through which
        /// bonuses see earlier ones. ignoreModifiers skips the whole chain and also bypasses the
        /// battle gate below.
        /// </summary>
        public void TakeDamage(long damage, ElementType element = ElementType.None, GameContext tower = null, bool silent = false, Color? color = null, float textScale = 1f, bool isCritical = false, Creature attacker = null, bool ignoreModifiers = false)
        {
            if (IsTargetableBy(tower, this))
            {
                return;
            }
            var t = MainGame.Instance();
            Battle battle = t.ActiveBattle;
            // During an active battle whose pbw flag is false, ordinary hits are discarded before
            // any feedback; only calls with ignoreModifiers get through.
            if (battle != null && !battle.pbw && !ignoreModifiers)
            {
                return;
            }
            // Records whether the hit had a tower or creature source, rather than coming from a
            // source-less call such as a status tick or a chained hit.
            IsReady2 = (tower != null || attacker != null);
            hitFlashTimer = 0.4f;
            Duration = t.Elapsed().TotalSeconds;
            if (!ignoreModifiers)
            {
                // Juggernauts take 65% damage, at least 1, while following a path and not
                // invulnerable. Example: 100 becomes 65.
                if (Special2() == SpecialType.Juggernaut && !IsInvulnerable && waypoints.Count > 0 && pathStep < waypoints.Count)
                {
                    damage = Math.Max(1L, (long)(damage * (double)0.65f));
                }
                damage = (long)(damage * (double)BuffMultiplier());
                // The ProfileStore.d() and gainG multipliers apply only to unowned creatures
                // (OwnerId < 0) that are not IsDead2. Both are skipped when equal to 1 and floored
                // at 1 otherwise; gainG also needs the world to be ready.
                if (OwnerId < 0 && !IsDead2 && ProfileStore.d() != 1f)
                {
                    damage = Math.Max(1L, (long)(damage * (double)ProfileStore.d()));
                }
                if (IsShrunk())
                {
                    float bp = global::Gameplay.E.A(this);
                    if (bp != 1f)
                    {
                        damage = Math.Max(1L, (long)(damage * (double)bp));
                    }
                }
                if (OwnerId < 0 && !IsDead2 && t.IsWorldReady() && t.gainG != 1f)
                {
                    damage = Math.Max(1L, (long)(damage * (double)t.gainG));
                }
                // While Tilt is positive, Priority picks the reaction. 3 discards the hit, after
                // the flash timer is already set; 1 halves it; 2 leaves it unchanged but deals a
                // quarter of it, at least 1, to a living hero. Other values do nothing.
                if (Tilt > 0f && t.IsWorldReady())
                {
                    switch (Priority)
                    {
                        case 3:
                            return;
                        case 1:
                            damage = Math.Max(1L, damage / 2L);
                            break;
                        case 2:
                            var hero = t.Hero;
                            if (hero != null && !hero.IsDead())
                            {
                                hero.TakeDamage(Math.Max(1L, damage / 4L), this, null);
                            }
                            break;
                    }
                }
                // Owned creatures take 15% less, at least 1, when units can be placed and their
                // owner has mark 6.
                if (OwnerId >= 0 && t.CanPlaceUnits() && t.IsMarked(OwnerId, 6))
                {
                    damage = Math.Max(1L, (long)(damage * 0.85));
                }
                if (IsHidden)
                {
                    // Hidden targets take 15% more, scaled by the hero's value for O.I, or by 1
                    // when there is no hero.
                    damage = (long)(damage * (1.0 + 0.15 * (t.Hero?.a(global::Gameplay.O.I) ?? 1f)));
                }
                if (IsRooted)
                {
                    // The amount is capped at half of long.MaxValue before doubling, so the
                    // multiplication cannot overflow; the second doubling and the 1.5x step below
                    // use the same guard.
                    damage = Math.Min(long.MaxValue / 2, damage) * 2;
                }
                if (ComboCount > 0)
                {
                    // Each combo count adds 5%: ComboCount 4 gives 1.2x, so 100 becomes 120.
                    damage = (long)(damage * (1.0 + 0.05f * ComboCount));
                }
                if (Generation > 0)
                {
                    // Each hit uses up one Generation charge for a 1.5x boost: 100 becomes 150,
                    // and the charge count drops by one.
                    Generation--;
                    damage = (long)(Math.Min(damage, long.MaxValue / 2) * 1.5);
                }
                if (damage > 0)
                {
                    // Trait effects need a source, and each trait count is the tower's plus the
                    // attacker's. Inside this block at least one source is non-null, so the
                    // attacker fallback used when tower is null is never null.
                    if (tower != null || attacker != null)
                    {
                        int shelled = (tower?.A(ItemTrait.Shell) ?? 0) + (attacker?.CountTrait(ItemTrait.Shell) ?? 0);
                        int glassed = (tower?.A(ItemTrait.Glass) ?? 0) + (attacker?.CountTrait(ItemTrait.Glass) ?? 0);
                        int tempo = (tower?.A(ItemTrait.Tempo) ?? 0) + (attacker?.CountTrait(ItemTrait.Tempo) ?? 0);
                        if (shelled > 0 || glassed > 0 || tempo > 0)
                        {
                            long hpForShell = tower != null
                                ? tower.ap()
                                : attacker.GetEssenceCap();
                            // hitRatio is current health over max health, or 1.0 when MaxHealth is
                            // not positive, so no division by zero occurs.
                            double hitRatio = MaxHealth > 0 ? (double)GetHealth() / MaxHealth : 1.0;
                            damage = Core.ApplyScalingDamage(damage, shelled, glassed, tempo, hpForShell, ref VisitedIds, hitRatio);
                        }

                        int petrolish = (tower?.A(ItemTrait.Petroworked) ?? 0) + (attacker?.CountTrait(ItemTrait.Petroworked) ?? 0);
                        if (petrolish > 0 && IsImpaired())
                        {
                            // Petroworked adds 30% per stack against impaired targets: two stacks
                            // add 60%, so 100 becomes 160.
                            damage += (long)(damage * (double)(0.3f * petrolish));
                        }
                        int pocket = (tower?.A(ItemTrait.HammerSeed) ?? 0) + (attacker?.CountTrait(ItemTrait.HammerSeed) ?? 0);
                        if (pocket > 0)
                        {
                            // HammerSeed rolls through Core.B with the source's effects and stack
                            // count. On success, half the damage per stack is chained onward,
                            // while this target still takes the full amount.
                            if (Core.B(tower != null ? tower.aP() : attacker.GetEffects(), pocket))
                            {
                                Core.ChainLightning(this, (long)(damage * (double)(0.5f * pocket)), element);
                            }
                        }
                    }
                }
                // Chilled targets take 25% more from towers that z.A accepts for this check.
                if (IsChilled && tower != null && global::Boss.z.A(tower, Localization.LocalizedText.aHp()))
                {
                    damage = (long)(damage * 1.25);
                }
                // The doubling is granted once per creature for each tower.mxv value.
                // ActiveIds.Add returns false on repeats, so later hits with the same key are not
                // doubled. The set is created on first use.
                if (tower != null && t.IsIdActive(tower.mxu))
                {
                    ActiveIds ??= new HashSet<int>();
                    if (ActiveIds.Add(tower.mxv))
                    {
                        damage = Math.Min(damage, long.MaxValue / 2) * 2;
                        if (!silent)
                        {
                            FloatingText.A($"{Localization.LocalizedText.aHQ()}{Id()}{Localization.LocalizedText.bZ()}{tower.mxv}", Localization.LocalizedText.aHq(),
                                Position, new Color(255, 90, 90), false, false, null, false, false, 1f, false, 0f);
                        }
                    }
                }
                // The Ice, Poison and Radiation bonuses all scale by tower.mzk and stack
                // multiplicatively in order. Ice applies against chilled or resisting targets,
                // Poison against cursed ones, and Radiation once per active buff. Example: mzk 0.1
                // with three buffs gives 1.3x.
                if (tower != null && tower.ngz())
                {
                    if (IsChilled || IsResisting())
                    {
                        if (HasElement(tower, ElementType.Ice))
                        {
                            damage = (long)(damage * (1d + tower.mzk));
                        }
                    }
                    if (IsCursed && HasElement(tower, ElementType.Poison))
                    {
                        damage = (long)(damage * (1d + tower.mzk));
                    }
                    if (Buffs.Count > 0 && HasElement(tower, ElementType.Radiation))
                    {
                        damage = (long)(damage * (1d + tower.mzk * Buffs.Count));
                    }
                    // Lightning tracks the last creature hit on the tower itself. Repeat hits on
                    // the same target raise mzn by one, up to 10; a new target resets it to 0, so
                    // the first hit gets no bonus. Example: mzk 0.1 on the third consecutive hit
                    // gives mzn 2 and 1.2x.
                    if (HasElement(tower, ElementType.Lightning))
                    {
                        if (ReferenceEquals(tower.mzm, this))
                        {
                            tower.mzn = Math.Min(tower.mzn + 1, 10);
                        }
                        else
                        {
                            tower.mzm = this;
                            tower.mzn = 0;
                        }
                        if (tower.mzn > 0)
                        {
                            damage = (long)(damage * (1d + tower.mzk * tower.mzn));
                        }
                    }
                }
                // The hit-bonus rate from Detonate is added on top and shown as pink text beside
                // the creature. It is skipped for towers whose myh equals the KM text, and when
                // the rate is not positive.
                if (tower != null && tower.myh != Localization.LocalizedText.KM() && HasHitBonus())
                {
                    float bonusRate = Detonate();
                    if (bonusRate > 0f)
                    {
                        long bonus = (long)(damage * (double)bonusRate);
                        damage += bonus;
                        Vector2 bonusPos = Position + new Vector2(GetWidth() / 2f, -30f);
                        UpdateLevelLabels();
                        FloatingText.A(Footnote, $"{Localization.LocalizedText.bm()}{bonus}{Localization.LocalizedText.aHR()}", bonusPos, Color.HotPink,
                            false, false, null, false, false, 1f, false, 0f);
                    }
                }
            }
            // The final amount is reported to a battle whose pbw flag is set, including hits sent
            // with ignoreModifiers.
            if (battle != null && battle.pbw)
            {
                battle.A(Id(), damage, element);
            }
            // Passes the final amount to the TakeDamage overload that takes an attacker creature;
            // the health checks further down run after this call.
            TakeDamage(damage, element, tower, attacker);
            // Displayed numbers scale by the multiplier of the tower's first element, or of the
            // given element when there is no tower. This affects only the text and the lifesteal
            // below, not the damage already applied.
            ElementType elemForScale = tower?.K() ?? element;
            float mult = GetElementMultiplier(elemForScale);
            long displayDmg = (long)(damage * (double)mult);
            Vector2 dmgPos = Position + new Vector2(0, 0f);

            if (!silent)
            {
                Vector2 txtPos = Position + new Vector2(0, -60f);
                // Once IsDead2 is set, the number shown is 35% of the display value, at least 1.
                long shownDmg = IsDead2 ? Math.Max(1L, (long)(displayDmg * (double)0.35f)) : displayDmg;
                // When the caller supplies neither a colour nor a custom scale, numbers get a
                // larger default size: 1.50 for crits, 1.45 otherwise. Any explicit scale is used
                // as given.
                bool usedFallbackCombo = !color.HasValue && textScale == 1f;
                float dmgScale = usedFallbackCombo
                    ? (isCritical ? 1.50f : 1.45f)
                    : textScale;
                if (isCritical)
                {
                    FloatingText.A(null, '\0', shownDmg, txtPos,
                        new Color(234, 143, 0), true, false, null,
                        false, false, dmgScale, true);
                }
                else
                {
                    FloatingText.A(null, '\0', shownDmg, txtPos,
                        color ?? Color.White, true, false, null,
                        false, false, dmgScale, false);
                }
            }

            // Lifesteal towers heal by their Z() fraction of the displayed damage. G returns the
            // amount actually healed, and only a positive result produces text and battle credit.
            if (tower != null && tower.myh == Localization.LocalizedText.hs())
            {
                long healVal = (long)((double)tower.Z() * displayDmg);
                long actualHeal = tower.G(healVal);
                if (actualHeal > 0)
                {
                    UpdateLevelLabels();
                    FloatingText.A(Caption, '+', actualHeal, dmgPos + new Vector2(0, -10f), Color.Lime,
                        false, false, null, false, false, 1f, false);
                    battle?.a(tower.a(), actualHeal);
                }
            }
            // One-time rescue: an owned creature whose owner has mark 7 survives a lethal hit at 1
            // health. IsCompleted limits it to a single use, and because health is now 1 the death
            // block below is skipped for this hit.
            if (GetHealth() <= 0 && !IsCompleted && OwnerId >= 0 && t.CanPlaceUnits() && t.IsMarked(OwnerId, 7))
            {
                IsCompleted = true;
                SetHealth(1L);
                UpdateLevelLabels();
                FloatingText.A($"{Id()}{Localization.LocalizedText.aHr()}", Localization.LocalizedText.aHS(),
                    Position + new Vector2(0, -70f), new Color(180, 220, 255), false, false, null, false, false, 1f, false, 0f);
                t.Particles().SpawnShockwaveRing(Position, 220f, new Color(180, 220, 255), 0.5f, 8f);
            }
            if (GetHealth() <= 0)
            {
                // Negative health is clamped to 0 before the death effects run, so they and later
                // reads see exactly 0.
                SetHealth(0L);
                // Splash effects here can kill neighbours, whose own TakeDamage then runs this
                // death path and their spread in turn.
                SpreadElementalEffects();
                // An owned attacker with mark 3 heals a quarter of its max health on the kill, at
                // least 1 and never above max. Example: MaxHealth 200 heals 50.
                if (attacker != null && attacker.HasHealth() && attacker.OwnerId >= 0 && t.CanPlaceUnits() && t.IsMarked(attacker.OwnerId, 3))
                {
                    long heal = Math.Max(1, attacker.MaxHealth / 4);
                    attacker.SetHealth(Math.Min(attacker.MaxHealth, attacker.GetHealth() + heal));
                    FloatingText.A($"{attacker.Id()}{Localization.LocalizedText.aHs()}", Localization.LocalizedText.aHT(),
                        attacker.Position + new Vector2(0, -70f), new Color(220, 90, 90), false, false, null, false, false, 1f, false, 0f);
                }
                // The battle is told of the death only for normal hits, not for hits sent with
                // ignoreModifiers.
                if (battle != null && !ignoreModifiers)
                {
                    battle.e(Id());
                }
                // The drop chance is the GetTickInterval value compared against a uniform roll. No
                // drop happens while special charges remain.
                if (!t.HasSpecialCharges() && t.Rng.NextDouble() < t.GetTickInterval())
                {
                    Item drop = ItemFactory.A(t.currentStage);
                    // The item's texture is looked up in the bx() list by the item's a() index.
                    Texture2D texture = t.pixelTexture2.bx()[drop.a()];
                    DroppedItem dropped = new DroppedItem(drop, Position, texture);
                    t.DroppedItems.Add(dropped);
                    t.Messages.Add(string.Concat(Localization.LocalizedText.aHt(), drop.N(), Localization.LocalizedText.aHU()));
                }
            }
        }
        /// <summary>
        /// Runs when a creature dies. After Boss.f.A, the effects that depend on the owning tower
        /// apply only when that tower exists and W() is true; the final loop over cells runs
        /// regardless.
        /// </summary>
        public void SpreadElementalEffects()
        {
            global::Boss.f.A(this);

            var tower = Owner;
            if (tower != null && tower.W())
            {
                if (HasElement(tower, ElementType.Fire) && global::Boss.z.A(tower, Localization.LocalizedText.aHu()))
                {
                    // The fire burst deals 75% of tower.bf() to every other living creature within
                    // 180 units.
                    long fireDamage = (long)(tower.bf() * 0.75f);
                    MainGame.Instance().Particles().SpawnExplosionParticles(Position, 25, Color.OrangeRed, 2f);
                    foreach (Creature other in MainGame.Instance().Enemies.d())
                    {
                        if (!ReferenceEquals(other, this) && other.HasHealth() && Vector2.Distance(other.Position, Position) <= 180f)
                        {
                            other.TakeDamage(fireDamage, ElementType.Fire, tower, null);
                        }
                    }
                }
                // The radiation burst needs the dying creature to carry at least one buff, and
                // deals five times tower.bf() within 220 units.
                if (HasElement(tower, ElementType.Radiation) && Buffs.Count > 0 && global::Boss.z.A(tower, Localization.LocalizedText.aHV()))
                {
                    long radiationDamage = (long)(tower.bf() * 5f);
                    MainGame.Instance().Particles().SpawnExplosionParticles(Position, 30, Color.LimeGreen, 2.2f);
                    foreach (Creature other in MainGame.Instance().Enemies.d())
                    {
                        if (!ReferenceEquals(other, this) && other.HasHealth() && Vector2.Distance(other.Position, Position) <= 220f)
                        {
                            other.TakeDamage(radiationDamage, ElementType.Radiation, tower, null);
                        }
                    }
                }
                if (HasElement(tower, ElementType.Blood) && global::Boss.z.A(tower, Localization.LocalizedText.aHv()))
                {
                    // Blood heals every active Blood cell with the same mxu within 250 units of
                    // the tower. The amount is a twentieth of the dying creature's max health, at
                    // least 5: MaxHealth 60 gives 3, which is raised to 5.
                    long healAmount = Math.Max(5L, MaxHealth / 20);
                    foreach (GameContext cell in MainGame.Instance().Cells.Values)
                    {
                        if (cell.W() && HasElement(cell, ElementType.Blood) && cell.mxu == tower.mxu &&
                            Vector2.Distance(cell.myf, tower.myf) <= 250f)
                        {
                            long healed = cell.G(healAmount);
                            if (healed > 0)
                            {
                                MainGame.Instance().ActiveBattle?.a(cell.a(), healed);
                            }
                        }
                    }
                }
            }
            // Cells whose myh equals the Kh text receive the dead creature's max health through g
            // when the death happened inside their J() range.
            foreach (GameContext cell in MainGame.Instance().Cells.Values)
            {
                if (cell.myh == Localization.LocalizedText.Kh() && cell.W() &&
                    Vector2.Distance(cell.myf, Position) <= cell.J())
                {
                    cell.g(MaxHealth);
                }
            }
        }
        /// <summary>
        /// Resets pathStep with the list so it stays a valid index. After this, the Juggernaut
        /// check in TakeDamage sees no active path.
        /// </summary>
        public void ResetPath()
        {
            waypoints.Clear();
            pathStep = 0;
        }
        /// <summary>
        /// Returns the cell of the final waypoint, or (-1,-1) when there is no path.
        /// </summary>
        public Point LastWaypoint()
        {
            if (waypoints.Count > 0)
            {
                var lastData = waypoints[^1];
                return lastData.Cell;
            }
            return new Point(-1, -1);
        }
        /// <summary>
        /// Starts or stacks the timed effect that Update ticks under IsBerserk. A Hero source is
        /// stored along with its level; otherwise a sourceId other than int.MinValue is stored with
        /// no Hero, for Update's battle credit. With neither, the previous source is kept.
        /// </summary>
        public void SetSourceAura(float duration, long damage, Hero source = null, int sourceId = int.MinValue)
        {
            if (source != null)
            {
                Room = source;
                LastUpgrade = source.GetLevel();
            }
            else if (sourceId != int.MinValue)
            {
                Room = null;
                LastUpgrade = sourceId;
            }
            // While already active, each application adds its damage to the per-tick amount and
            // one stack, up to 999 stacks. Once the world is ready, it stops adding after 3
            // stacks. The remaining duration only grows to the longer of the two.
            if (IsBerserk)
            {
                if (!(MainGame.Instance().IsWorldReady() && BurnStacks >= 3))
                {
                    BurnDamage = Math.Min(long.MaxValue, BurnDamage + damage);
                    BurnStacks = Math.Min(999, BurnStacks + 1);
                }
                BurnInterval = Math.Max(BurnInterval, duration);
            }
            else
            {
                IsBerserk = true;
                BurnInterval = duration;
                BurnDamage = Math.Min(long.MaxValue, damage);
                // Aggression is the tick accumulator; resetting it makes the first tick land a
                // full second after the effect starts.
                Aggression = 0f;
                BurnStacks = 1;
            }
        }
        /// <summary>
        /// Keeps the longest remaining duration and the largest spread factor across applications.
        /// Glow is zeroed so Update spawns static on the next frame. The text and burst particles
        /// appear only when the creature was not already shocked.
        /// </summary>
        public void ApplyShock(float duration, float spreadFactor)
        {
            bool wasUnshocked = !CanSpreadDamage;
            CanSpreadDamage = true;
            ShieldCharge = Math.Max(ShieldCharge, duration);
            Sway = Math.Max(Sway, spreadFactor);
            Glow = 0f;
            if (wasUnshocked)
            {
                FloatingText.A($"{Localization.LocalizedText.aHW()}{Id()}",
                    Localization.LocalizedText.aHw(), Position + new Vector2(0, -70f),
                    IceColor, false, false, null, false, false, 1f, false, 0f);
                MainGame.Instance().Particles().SpawnShockedStatic(Position);
                MainGame.Instance().Particles().SpawnExplosionParticles(Position, 10, IceColor, 0.9f);
            }
        }
        /// <summary>
        /// Sends a share of a hit to each living creature within 220 units that BossTrigger.A
        /// accepts for the owner pair. The share is the damage times Sway plus bonusFactor: damage
        /// 200 with Sway 0.5 sends 100 to each.
        /// </summary>
        private void ChainLightning(long damage, float bonusFactor = 0f)
        {
            long damageToSend = (long)(damage * (double)(Sway + bonusFactor));
            if (damageToSend <= 0)
            {
                return;
            }
            var enemies = MainGame.Instance().Enemies;

            if (enemies == null)
            {
                return;
            }
            // IsChainingHit is set for the loop and cleared in finally, so it resets even if a
            // nested TakeDamage throws.
            IsChainingHit = true;
            try
            {
                float splashRadius = 220f;
                float splashRadiusSq = splashRadius * splashRadius;
                int jumpsRemaining = 4;
                foreach (var enemy in enemies.d())
                {
                    if (enemy != null
                        && !ReferenceEquals(enemy, this)
                        && enemy.HasHealth()
                        && BossTrigger.A(enemy.OwnerId, OwnerId))
                    {
                        if (Vector2.DistanceSquared(enemy.Position, Position) > splashRadiusSq)
                        {
                            continue;
                        }
                        // The post-decrement gives an arc to the first four targets in range;
                        // later targets still take damage, just without the arc.
                        if (jumpsRemaining-- > 0)
                        {
                            MainGame.Instance().Particles().SpawnShockSpreadArc(Position, enemy.Position);
                        }
                        // Chained hits pass no tower, so the tower gate and the tower-based
                        // bonuses in TakeDamage do not apply. They use small ice-coloured text.
                        enemy.TakeDamage(
                            damageToSend,
                            ElementType.Lightning,
                            null,
                            false,
                            new Color?(IceColor),
                            0.55f);
                    }
                }
            }
            finally
            {
                IsChainingHit = false;
            }
        }
        /// <summary>
        /// Works like SetSourceAura for poison. Repeat applications add damage and a stack, up to
        /// 999 stacks or 3 once the world is ready, and only lengthen the duration. A fresh poison
        /// resets the tick timer and starts at one stack.
        /// </summary>
        public void ApplyPoison(float duration, long damage)
        {
            if (IsCursed)
            {
                if (!(MainGame.Instance().IsWorldReady() && Ammo >= 3))
                {
                    Experience = Math.Min(long.MaxValue, Experience + damage);
                    Ammo = Math.Min(999, Ammo + 1);
                }
                PoisonAccumulator = Math.Max(PoisonAccumulator, duration);
            }
            else
            {
                IsCursed = true;
                PoisonAccumulator = duration;
                Experience = Math.Min(long.MaxValue, damage);
                PoisonTimer = 0f;
                Ammo = 1;
            }
        }
        /// <summary>
        /// Routes a slow or a freeze. While IsDead2 is set and LastFrame is negative, the effect
        /// goes to the game's animator instead; FlameDasher creatures ignore it.
        /// </summary>
        public void ApplyFreezeOrStun(float slowFactor, float duration)
        {
            if (IsDead2 && LastFrame < 0)
            {
                var game = MainGame.Instance();
                game.Animator?.A(slowFactor, duration);
                return;
            }
            if (Special2() == SpecialType.FlameDasher)
            {
                return;
            }
            // A slow factor of 0.05 or less is a freeze. It sets IsInvulnerable and keeps the
            // longer of the old and new durations, capped at 8 seconds, without touching the chill
            // state.
            if (slowFactor <= 0.05f)
            {
                if (duration > Heat) Heat = duration;
                if (Heat > 8f) Heat = 8f;
                IsInvulnerable = true;
                return;
            }
            // While already chilled, the strongest (lowest) slow factor wins and the duration only
            // grows. Example: chilled at 0.5 for 2 s, then hit with 0.7 for 3 s, keeps 0.5 and
            // extends to 3 s.
            if (IsChilled)
            {
                if (slowFactor < DamageScale)
                {
                    DamageScale = slowFactor;
                    if (duration > Blink)
                    {
                        Blink = duration;
                    }
                }
                else if (duration > Blink)
                {
                    Blink = duration;
                }
                // ChillTimer is reset on every application, whether or not anything else changed.
                ChillTimer = 0f;
            }
            else
            {
                IsChilled = true;
                DamageScale = slowFactor;
                Blink = duration;
                ChillTimer = 0f;
            }
        }
        /// <summary>
        /// The reduction starts at 10% and grows 0.5% per level. Negative levels count as 0, and
        /// the cap of 60% is reached at level 100. Example: level 20 gives 0.2.
        /// </summary>
        internal static float GetArmorReduction(int level)
        {
            return Math.Min(0.6f, 0.1f + Math.Max(0, level) * 0.005f);
        }
        /// <summary>
        /// Bleed does not stack: it is ignored while an existing bleed already deals at least this
        /// much per tick. Otherwise it replaces the amount, duration and stacks outright and
        /// restarts the tick timer, with Friction at 0.1 plus 0.01 per stack.
        /// </summary>
        public void ApplyBleed(float duration, long damage, int stacks)
        {
            if (IsJumping2 && Coins >= damage)
            {
                return;
            }
            IsJumping2 = true;
            VerticalSpeed = duration;
            Coins = damage;
            JumpHeight = 0f;
            Rounds = stacks;
            Friction = 0.1f + stacks * 0.01f;
        }
        /// <summary>
        /// Scales regeneration in Update. Without bleed it is 1; with 5 stacks, Friction is 0.15
        /// and the multiplier is 0.85. From 80 stacks up it bottoms out at 0.1.
        /// </summary>
        public float GetBleedMultiplier()
        {
            if (!IsJumping2)
            {
                return 1f;
            }
            return Math.Max(0.1f, 1f - Friction);
        }
        /// <summary>
        /// Each status runs independently every frame. ElementKind is overwritten in the order
        /// fire, poison, ice, bleed, so with several effects active the last one in that order
        /// remains.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (IsBerserk)
            {
                ElementKind = ElementType.Fire;
                Aggression += (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (Aggression >= 1f)
                {
                    // Ticks once per accumulated second through the full TakeDamage path with no
                    // tower or attacker, so the tower gate passes and the trait block is skipped.
                    TakeDamage(BurnDamage, ElementType.None, null, false, Color.OrangeRed);
                    // After the tick, the per-tick amount drops to the remaining health, so
                    // neither later ticks nor the credit below exceed what is left. At 0 health it
                    // becomes 0, and the refund steps are skipped.
                    if (BurnDamage > GetHealth())
                    {
                        BurnDamage = GetHealth();
                    }
                    if (Owner != null)
                    {
                        Owner.ncf += BurnDamage;
                        Owner.ncg += BurnDamage;
                    }
                    if (BurnDamage > 0)
                    {
                        // Combust returns 25% of the tick per trait to one place: the owning tower
                        // through G, the stored Hero's healing, or otherwise the battle
                        // participant keyed by the stored source id, while a battle with pbw set
                        // runs.
                        int combustApproach = Owner?.A(ItemTrait.Combust) ?? 0;
                        if (combustApproach > 0)
                        {
                            long refund = Owner.G(Math.Max(1L, (long)(BurnDamage * 0.25f * combustApproach)));
                            if (refund > 0)
                            {
                                MainGame.Instance().ActiveBattle?.a(Owner.a(), refund);
                            }
                        }
                        if (Room != null)
                        {
                            int combustClip = Core.CountTraitInstances(Room.Allies, ItemTrait.Combust);
                            if (combustClip > 0)
                            {
                                Room.ApplyHealing(Math.Max(1L, (long)(BurnDamage * 0.25f * combustClip)));
                            }
                        }
                        else if (LastUpgrade != int.MinValue)
                        {
                            var bf = MainGame.Instance().ActiveBattle;
                            if (bf != null && bf.pbw
                                && bf.G().TryGetValue(LastUpgrade, out var fb))
                            {
                                int combustB = Core.CountTraitInstances(fb.itemList, ItemTrait.Combust);
                                if (combustB > 0)
                                {
                                    bf.A(LastUpgrade, Math.Max(1L, (long)(BurnDamage * 0.25f * combustB)));
                                }
                            }
                        }
                    }
                    // The accumulator resets to 0 rather than subtracting 1, so time left over
                    // past the second is dropped.
                    Aggression = 0f;
                }
                BurnInterval -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (BurnInterval <= 0f)
                {
                    IsBerserk = false;
                    BurnStacks = 0;
                }
            }
            if (CanSpreadDamage)
            {
                // Glow counts down to the next static spawn, which repeats every 0.28 s while
                // shocked.
                Glow -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (Glow <= 0f)
                {
                    MainGame.Instance().Particles().SpawnShockedStatic(Position);
                    Glow = 0.28f;
                }
                // When the shock runs out, Sway drops to 0, leaving only any bonusFactor passed to
                // ChainLightning.
                ShieldCharge -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (ShieldCharge <= 0f)
                {
                    CanSpreadDamage = false;
                    Sway = 0f;
                }
            }
            if (IsCursed)
            {
                ElementKind = ElementType.Poison;
                PoisonTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (PoisonTimer >= 1f)
                {
                    // Poison ticks the same way as burn: it clamps its per-tick amount to the
                    // remaining health, then credits that amount to the owner.
                    TakeDamage(Experience, ElementType.None, null, false, Color.LimeGreen);
                    if (Experience > GetHealth())
                    {
                        Experience = GetHealth();
                    }
                    if (Owner != null)
                    {
                        Owner.ncf += Experience;
                        Owner.ncg += Experience;
                    }
                    PoisonTimer = 0f;
                }
                PoisonAccumulator -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (PoisonAccumulator <= 0f)
                {
                    // Ammo holds the poison stack count and is cleared along with the effect.
                    IsCursed = false;
                    Ammo = 0;
                }
            }
            if (IsChilled)
            {
                ElementKind = ElementType.Ice;
                Blink -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (Blink <= 0f)
                {
                    // Ending the chill restores the slow factor to 1.
                    IsChilled = false;
                    DamageScale = 1.0f;
                }
            }
            if (IsInvulnerable)
            {
                // The freeze from ApplyFreezeOrStun counts down here. Heat resets to 0, so the
                // next freeze starts from its own duration.
                Heat -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (Heat <= 0f)
                {
                    IsInvulnerable = false;
                    Heat = 0f;
                }
            }
            if (IsJumping2)
            {
                ElementKind = ElementType.Blood;
                JumpHeight += (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (JumpHeight >= 1f)
                {
                    // The bleed credit is the tick amount limited to the health left after the
                    // hit. Coins itself is left unchanged and keeps its full amount for the next
                    // tick.
                    TakeDamage(Coins, ElementType.None, null, false, Color.Red);
                    long bleedDealt = Math.Min(Coins, GetHealth());
                    if (Owner != null)
                    {
                        Owner.ncf += bleedDealt;
                        Owner.ncg += bleedDealt;
                    }
                    JumpHeight = 0f;
                    var t = MainGame.Instance();
                    t.Particles().SpawnParticles(Position, 4, Color.DarkRed, 1f);
                }
                VerticalSpeed -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (VerticalSpeed <= 0f)
                {
                    IsJumping2 = false;
                    Friction = 0f;
                    Rounds = 0;
                }
            }
            // Regeneration heals CritChance of max health per second, reduced by bleed. It runs
            // only while alive and damaged, and when no battle is active or the battle has pbw
            // set. Example: MaxHealth 1000, CritChance 0.02 and a 0.016 s frame give 0.32, rounded
            // up to 1.
            if (CritChance() > 0f && GetHealth() > 0L && GetHealth() < MaxHealth)
            {
                if (MainGame.Instance().ActiveBattle == null || MainGame.Instance().ActiveBattle.pbw)
                {
                    float regenAmount = MaxHealth * CritChance() * (float)gameTime.ElapsedGameTime.TotalSeconds;
                    regenAmount *= GetBleedMultiplier();
                    SetHealth(Math.Min(GetHealth() + (long)Math.Ceiling(regenAmount), MaxHealth));
                }
            }
        }
    }
}
