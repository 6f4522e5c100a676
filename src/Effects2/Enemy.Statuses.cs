/*
 * Handles an enemy's status effects, incoming damage and death-time effects, and draws its stack
 * marker. TakeHit applies a long chain of damage modifiers, but only for locally computed hits. A
 * networked host then broadcasts the modified value, and clients accept only hits flagged
 * fromNetwork. The hit then goes to TakeDamage, and the method handles popups, tower drain, the
 * one-time revive, and death. The Apply methods set timers and stack counts, which UpdateStatuses
 * counts down each frame. Burn, poison and the marked-for-death status deal their periodic damage
 * back through TakeHit. ClearStatuses and ReduceDamage read and reset the same fields.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Core;
using App.Rendering;
using Menus;
using App.Strings;
using EvvaBex;

namespace Effects2
{
    public partial class Enemy
    {
        /// <summary>
        /// Draws nothing unless HasStacks is true. Otherwise it draws three nested, pulsing squares
        /// from one texture, with a label and an optional smaller sub-label centred below them.
        /// </summary>
        private void DrawMarker(SpriteBatch spriteBatch)
        {
            if (!this.HasStacks())
            {
                return;
            }

            var pixel = GameSession.GetInstance().textures.GetTexture01();
            var font = GameSession.GetInstance().Font;
            // Non-boss enemies use Charges as their height in GetBounds, so this centre sits 20
            // pixels above the top edge of the bounds.
            var center = Position + new Vector2(0, -this.Charges / 2f - 20);

            var time = (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds;
            // The pulse swings between 0.4 and 1.0 at 6 radians per second, about once every 1.05
            // seconds, and scales every colour drawn below.
            var pulse = 0.7f + 0.3f * (float)Math.Sin(time * 6);
            var baseSize = 12f;
            // Each chargeHit adds 0.5, capped at 10, so the core square is 12 to 22 pixels wide.
            // For example, 8 chargeHits give a size of 16 and a glow of 32.
            var bonusSize = Math.Min(chargeHits * 0.5f, 10);
            var size = baseSize + bonusSize;
            var glowSize = size * 2;
            var glowRect = new Rectangle((int)(center.X - glowSize / 2), (int)(center.Y - glowSize / 2), (int)glowSize, (int)glowSize);
            spriteBatch.Draw(pixel, glowRect, Color.HotPink * 0.3f * pulse);

            var coreRect = new Rectangle((int)(center.X - size / 2), (int)(center.Y - size / 2), (int)size, (int)size);
            spriteBatch.Draw(pixel, coreRect, Color.Pink * pulse);

            var innerSize = size * 0.5f;
            var innerRect = new Rectangle((int)(center.X - innerSize / 2), (int)(center.Y - innerSize / 2), (int)innerSize, (int)innerSize);
            spriteBatch.Draw(pixel, innerRect, Color.White * pulse);

            // Called before levelTextSize is read on the next lines, which use it to centre the
            // label.
            this.UpdateLevelText(font);
            var label = idleAnimation;
            var textScale = 0.8f;
            var labelSize = levelTextSize * textScale;
            // The label is centred horizontally on the marker and starts 2 pixels below the core
            // square's bottom edge.
            var labelPos = center + new Vector2(-labelSize.X / 2, size / 2 + 2);
            // The shadow copy is drawn first, offset by one pixel, so that the main text lands on
            // top of it.
            spriteBatch.DrawString(font, label, labelPos + new Vector2(1, 1), Color.Black * 0.6f, 0, Vector2.Zero, textScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, label, labelPos, Color.LightPink, 0, Vector2.Zero, textScale, SpriteEffects.None, 0);

            // The sub-label appears only once GetStackBonus reaches 0.1. It is drawn at 70% of the
            // label scale and centred under the label using patrolEnd as its measured size.
            if (this.GetStackBonus() >= 0.1f)
            {
                var subLabel = deathAnimation;
                var subSize = patrolEnd * textScale * 0.7f;
                var subPos = labelPos + new Vector2((labelSize.X - subSize.X) / 2, labelSize.Y);
                spriteBatch.DrawString(font, subLabel, subPos, Color.HotPink * 0.9f, 0, Vector2.Zero, textScale * 0.7f, SpriteEffects.None, 0);
            }
        }

        /// <summary>
        /// Piecewise colour ramp over three bands. Above 0.6 it blends yellow to green, above 0.3
        /// orange to yellow, and below that red to orange. For example, a ratio of 0.75 gives
        /// (0.75-0.6)/0.4 = 0.375 of the way from yellow to green, and 0.45 gives halfway from
        /// orange to yellow.
        /// </summary>
        private Color GetHealthColor(float ratio)
        {
            if (ratio > 0.6f)
            {
                var high = (ratio - 0.6f) / 0.4f;
                return Color.Lerp(new Color(200, 200, 50), new Color(80, 200, 80), high);
            }
            else if (ratio > 0.3f)
            {
                var mid = (ratio - 0.3f) / 0.3f;
                return Color.Lerp(new Color(220, 120, 50), new Color(200, 200, 50), mid);
            }
            else
            {
                var low = ratio / 0.3f;
                return Color.Lerp(new Color(180, 40, 40), new Color(220, 120, 50), low);
            }
        }

        /// <summary>
        /// Level serves as the width and Charges as the height, and the box is centred on Position.
        /// Bosses use 75% of both. For example, Level 40 and Charges 60 give a 30 by 45 box.
        /// </summary>
        public Rectangle GetBounds()
        {
            if (this.GetIsBoss())
            {
                const float scale = 0.75f;
                var width = (int)(this.Level * scale);
                var height = (int)(this.Charges * scale);

                return new Rectangle(
                    (int)(Position.X - width / 2f),
                    (int)(Position.Y - height / 2f),
                    width,
                    height
                );
            }

            return new Rectangle((int)(Position.X - this.Level / 2f), (int)(Position.Y - this.Charges / 2f), this.Level, this.Charges);
        }

        /// <summary>
        /// An element value of 0 never matches. Otherwise the building matches if either its
        /// primary or its secondary element equals the requested one.
        /// </summary>
        static bool HasElement(Building building, ElementType element) =>
            building != null && element != 0 && (building.PrimaryElement() == element || building.SecondaryElement() == element);

        /// <summary>
        /// True when the tower's group and the enemy's lane count as allies, which makes TakeHit
        /// ignore the hit entirely.
        /// </summary>
        static bool SharesLane(Building tower, Enemy enemy) => tower != null && enemy != null && AutoBuilder.AreAllies(tower.Group, enemy.Lane);

        /// <summary>
        /// Damage passes, in order, through the lane guard, the network guard, the local modifier
        /// chain, the host broadcast and TakeDamage. After that come the popup, tower drain, revive
        /// and death handling.
        /// </summary>
        public void TakeHit(long damage, ElementType element = ElementType.None, Building tower = null, bool hidePopup = false, Color? color = null,
            float textScale = 1f, bool isCritical = false, Enemy attacker = null, bool fromNetwork = false)
        {
            if (SharesLane(tower, this))
            {
                return;
            }

            // A client in a networked session drops any hit it computed itself. It only applies
            // hits that arrive with fromNetwork set.
            var network = GameSession.GetInstance().ActiveDialog;
            if (network != null && !network.IsHost && !fromNetwork)
            {
                return;
            }

            // These are set before any modifier runs, so they are updated even for hits that a
            // later step cancels.
            hitFlashTimer = 0.4f;
            drainRate = GameSession.GetInstance().GetElapsedTime().TotalSeconds;

            // The whole modifier chain runs only for local hits. A networked hit already carries
            // the value the host computed, since the host sends its damage after these steps.
            if (!fromNetwork)
            {
                // A Juggernaut whose armor is not broken, and which still has waypoints left,
                // takes 35% less, with a minimum of 1.
                if (this.GetSpecialType() == SpecialType.Juggernaut && !isArmorBroken && Trail.Count > 0 && pathIndex < Trail.Count)
                {
                    damage = Math.Max(1, (long)(damage * (double)0.65f));
                }

                // No minimum is applied here, so a multiplier below 1 can round small damage down
                // to 0.
                damage = (long)(damage * (double)this.GetHitMultiplier());

                // Only enemies with a negative Lane that are not frozen are scaled by
                // BiomeData.Stamina, with a minimum of 1.
                if (Lane < 0 && !IsFrozen2 && BiomeData.Stamina != 1)
                {
                    damage = Math.Max(1, (long)(damage * (double)BiomeData.Stamina));
                }

                // While dashing with an active layout, sizeTier 3 returns before TakeDamage and
                // takes no damage at all. Tier 1 halves the hit. Tier 2 leaves the hit unchanged
                // but also deals a quarter of it to a living player.
                if (dashTime > 0 && GameSession.GetInstance().HasActiveLayout())
                {
                    if (sizeTier == 3)
                    {
                        return;
                    }
                    if (sizeTier == 1)
                    {
                        damage = Math.Max(1, damage / 2);
                    }
                    else if (sizeTier == 2)
                    {
                        var hero = GameSession.GetInstance().player;
                        if (hero != null && !hero.IsDead2())
                        {
                            hero.TakeDamage(Math.Max(1, damage / 4), this, null);
                        }
                    }
                }

                // Upgrade 6 on the enemy's own lane cuts damage by 15%, with a minimum of 1.
                if (Lane >= 0 && GameSession.GetInstance().CanSpawnEnemies() && GameSession.GetInstance().HasUpgrade(Lane, 6))
                {
                    damage = Math.Max(1, (long)(damage * 0.85));
                }

                if (isAmplified)
                {
                    // Adds 15% scaled by the player's stat multiplier, or by 1 when there is no
                    // player. For example, a multiplier of 2 gives a factor of 1.3.
                    damage = (long)(damage * (1 + 0.15 * (GameSession.GetInstance().player?.GetStatMultiplier(Direction.I) ?? 1)));
                }

                if (isDoubled)
                {
                    // Clamping to half of long.MaxValue before doubling keeps the product from
                    // overflowing.
                    damage = Math.Min(long.MaxValue >> 1, damage) * 2;
                }

                if (Stacks > 0)
                {
                    // Each stack adds 5%. For example, 4 stacks multiply damage by 1.2.
                    damage = (long)(damage * (1d + 0.05f * Stacks));
                }

                // StunDuration is used here as a hit count. Each hit uses one and deals 1.5 times
                // damage, clamped first so the product cannot overflow.
                if (StunDuration > 0)
                {
                    StunDuration--;
                    damage = (long)(Math.Min(damage, long.MaxValue >> 1) * 1.5);
                }

                if (damage > 0)
                {
                    if (tower != null || attacker != null)
                    {
                        // Trait counts from the tower's items and the attacker's traits are added
                        // together, and a missing side counts as 0.
                        var slowStacks = (tower?.CountItemTrait(ItemTrait.FirstStrike) ?? 0) + (attacker?.CountTrait(ItemTrait.FirstStrike) ?? 0);
                        var defStacks = (tower?.CountItemTrait(ItemTrait.Execute) ?? 0) + (attacker?.CountTrait(ItemTrait.Execute) ?? 0);
                        var lootStacks = (tower?.CountItemTrait(ItemTrait.Bully) ?? 0) + (attacker?.CountTrait(ItemTrait.Bully) ?? 0);

                        if (slowStacks > 0 || defStacks > 0 || lootStacks > 0)
                        {
                            // The outer condition guarantees that the attacker is non-null
                            // whenever the tower is null. ChainedIds is passed by reference, so
                            // ApplyGrowth may update it.
                            var ownerKey = tower?.GetOwnerKey() ?? attacker.GetChainScore();
                            var healthRatio = MaxHealth > 0 ? (double)this.Health / MaxHealth : 1;

                            damage = TraitUtility.ApplyGrowth(damage, slowStacks, defStacks, lootStacks, ownerKey, ref ChainedIds, healthRatio);
                        }

                        var critStacks = (tower?.CountItemTrait(ItemTrait.CullTheWeak) ?? 0) + (attacker?.CountTrait(ItemTrait.CullTheWeak) ?? 0);
                        if (critStacks > 0)
                        {
                            // CullTheWeak adds 30% per stack, but only against an impaired enemy.
                            // For example, 2 stacks give 1.6 times damage.
                            if (this.IsImpaired)
                            {
                                damage += (long)(damage * (double)(0.3f * critStacks));
                            }
                        }

                        var phantomStacks = (tower?.CountItemTrait(ItemTrait.StormCaller) ?? 0) + (attacker?.CountTrait(ItemTrait.StormCaller) ?? 0);
                        if (phantomStacks > 0)
                        {
                            // The counter lives on the tower's stats or on the attacker's
                            // TraitState. When TickFourStack returns true, chain lightning deals
                            // 50% of the current damage per stack.
                            if (TraitUtility.TickFourStack(tower != null ? tower.GetStats() : attacker.TraitState, phantomStacks))
                            {
                                TraitUtility.ChainLightning(this, (long)(damage * (double)(0.5f * phantomStacks)), element);
                            }
                        }
                    }
                }

                if (isChilled && tower != null)
                {
                    if (SpellKeys.HasSkill(tower, StringTable.aDz()))
                    {
                        damage = (long)(damage * 1.25);
                    }
                }

                // Against a blocked group, each tower index doubles damage only on its first hit.
                // trackedIds is created on first use and remembers which indices have already been
                // used.
                if (tower != null && GameSession.GetInstance().IsBlockedId(tower.Group))
                {
                    trackedIds ??= new HashSet<int>();
                    if (trackedIds.Add(tower.CurrentIndex))
                    {
                        damage = Math.Min(damage, long.MaxValue >> 1) * 2;
                        if (!hidePopup)
                        {
                            FloatingTextManager.Show($"{StringTable.adA()}{this.Id}{StringTable.bZ()}{tower.CurrentIndex}", StringTable.ada(), Position, new Color(255, 90, 90),
                                false, false, null, false, false, 1f, false, 0f);
                        }
                    }
                }

                // The element bonuses below multiply together. A tower with several matching
                // elements can therefore stack more than one of them on the same hit.
                if (tower != null && tower.HasSize())
                {
                    if (isChilled || IsResisting())
                    {
                        if (HasElement(tower, ElementType.Ice))
                        {
                            damage = (long)(damage * (1d + tower.NatureBonus));
                        }
                    }
                    if (hasBonusVsArmor)
                    {
                        if (HasElement(tower, ElementType.Poison))
                        {
                            damage = (long)(damage * (1d + tower.NatureBonus));
                        }
                    }
                    if (Effects.Count > 0)
                    {
                        if (HasElement(tower, ElementType.Radiation))
                        {
                            // The radiation bonus grows with the number of active effects. For
                            // example, a NatureBonus of 0.1 with 3 effects gives 1.3 times damage.
                            damage = (long)(damage * (1d + tower.NatureBonus * Effects.Count));
                        }
                    }
                    // Counts consecutive hits on the same target, capped at 10. Switching targets
                    // resets the count to 0, so the first hit gives no bonus. With a NatureBonus
                    // of 0.05, the fourth hit in a row has Attackers at 3 and deals 1.15 times
                    // damage.
                    if (HasElement(tower, ElementType.Lightning))
                    {
                        if (tower.Enemy == this)
                        {
                            tower.Attackers = Math.Min(tower.Attackers + 1, 10);
                        }
                        else
                        {
                            tower.Enemy = this;
                            tower.Attackers = 0;
                        }
                        if (tower.Attackers > 0)
                        {
                            damage = (long)(damage * (1d + tower.NatureBonus * tower.Attackers));
                        }
                    }
                }

                // When Detonate returns a positive fraction, that share of the damage is added and
                // shown as a separate popup. Towers of the excluded kind skip this step.
                if (tower != null && tower.Kind != StringTable.jI() && this.HasStacks())
                {
                    var detonateBonus = Detonate();
                    if (detonateBonus > 0)
                    {
                        var bonusDamage = (long)(damage * (double)detonateBonus);
                        damage += bonusDamage;
                        var labelPos = Position + new Vector2(this.Level / 2f, -30);
                        this.UpdateLabels();
                        FloatingTextManager.Show(category, $"{StringTable.bm()}{bonusDamage}{StringTable.adB()}", labelPos, Color.HotPink,
                            false, false, null, false, false, 1f, false, 0f);
                    }
                }
            }

            // The host sends the fully modified damage, so clients apply the same value through
            // their fromNetwork path.
            if (network != null && network.IsHost)
            {
                network.SendElementEffect(this.Id, damage, element);
            }

            // TakeDamage performs the actual health change, and the Health checks below read its
            // result.
            this.TakeDamage(damage, element, tower, attacker);

            // finalDamage is recomputed with the element multiplier for the popup and the drain
            // only. It takes the tower's primary element, or the passed element when there is no
            // tower.
            var hitElement = tower?.PrimaryElement() ?? element;
            var multiplier = this.GetElementMultiplier(hitElement);
            var finalDamage = (long)(damage * (double)multiplier);

            var origin = Position + new Vector2(0, 0);
            if (!hidePopup)
            {
                var popupPos = Position + new Vector2(0, -60);
                // A frozen enemy's popup shows 35% of the value, never less than 1.
                var shownDamage = IsFrozen2 ? Math.Max(1, (long)(finalDamage * (double)0.35f)) : finalDamage;
                // The default scale is used only when the caller gave neither a colour nor a
                // scale. Critical hits get 1.5 and normal hits get 1.45.
                var useDefaultScale = (!color.HasValue && textScale == 1f);
                var scale = textScale;

                if (useDefaultScale)
                {
                    scale = isCritical ? 1.5f : 1.45f;
                }

                if (isCritical)
                {
                    FloatingTextManager.Show(null, '\0', shownDamage, popupPos, new Color(234, 143, 0), true, false, null, false, false, scale, true);
                }
                else
                {
                    var popupColor = color ?? Color.White;
                    FloatingTextManager.Show(null, '\0', shownDamage, popupPos, popupColor, true, false, null, false, false, scale, false);
                }
            }

            // Towers of this kind take back their growth bonus times finalDamage through
            // ApplyIncomingDamage. Whatever amount is actually gained is shown and queued as
            // pending gold for the network.
            if (tower != null && tower.Kind == StringTable.hP())
            {
                var drain = (long)((double)tower.GetGrowthBonus() * finalDamage);
                var gained = tower.ApplyIncomingDamage(drain);
                if (gained > 0)
                {
                    this.UpdateLabels();
                    FloatingTextManager.Show(cooldownLabel, '+', gained, origin + new Vector2(0, -10), Color.Lime, false, false, null, false, false, 1f, false);
                    network?.AddPendingGold(tower.TilePoint(), gained);
                }
            }

            // Upgrade 7 revives the enemy once, at 1 health. hasDetonated blocks a second revive,
            // and because Health is no longer zero, the death block below is skipped this time.
            if (this.Health <= 0 && !hasDetonated && Lane >= 0 && GameSession.GetInstance().CanSpawnEnemies() && GameSession.GetInstance().HasUpgrade(Lane, 7))
            {
                hasDetonated = true;
                this.Health = 1;
                this.UpdateLabels();
                FloatingTextManager.Show($"{this.Id}{StringTable.adb()}", StringTable.adC(),
                    Position + new Vector2(0, -70), new Color(180, 220, 255), false, false, null, false, false, 1f, false, 0f);

                GameSession.GetInstance().GetParticleSystem().SpawnShockwaveRing(Position, 220, new Color(180, 220, 255), 0.5f, 8f);
            }

            // Health is clamped to 0 before the death effects run, so negative values never
            // remain.
            if (this.Health <= 0)
            {
                this.Health = 0;
                SpreadStatusDamage();

                // Upgrade 3 on a living attacker's lane heals that attacker by a quarter of its
                // max health, at least 1, and never above the maximum.
                if (attacker != null && attacker.IsAlive() && attacker.Lane >= 0 && GameSession.GetInstance().CanSpawnEnemies() && GameSession.GetInstance().HasUpgrade(attacker.Lane, 3))
                {
                    var heal = Math.Max(1, attacker.MaxHealth / 4);
                    attacker.Health = Math.Min(attacker.MaxHealth, attacker.Health + heal);
                    FloatingTextManager.Show($"{attacker.Id}{StringTable.adc()}", StringTable.adD(),
                        attacker.Position + new Vector2(0, -70), new Color(220, 90, 90), false, false, null, false, false, 1f, false, 0f);
                }

                // Only the side that computed the kill sends the removal, so a networked kill is
                // not echoed back.
                if (network != null && !fromNetwork)
                {
                    network.SendEntityRemove(this.Id);
                }

                if (!GameSession.GetInstance().HasBonusSlots())
                {
                    // The base drop chance is 0.33%. With an active layout it is multiplied by
                    // BossScale times (1 + SpeedBonus). For example, a BossScale of 2 with a
                    // SpeedBonus of 0.5 gives 0.99%.
                    if (GameSession.GetInstance().random.NextDouble() < 0.0033 * (GameSession.GetInstance().HasActiveLayout() ? GameSession.GetInstance().BossScale * (1 + GameSession.GetInstance().SpeedBonus) : 1))
                    {
                        var item = ItemFactory.CreateItemForLevel(GameSession.GetInstance().stage);
                        // The item's Quantity is used as the index into the texture list when
                        // picking the beacon icon.
                        var icon = GameSession.GetInstance().textures.GetTextureList()[item.Quantity];

                        var beacon = new LootBeacon(item, Position, icon);
                        GameSession.GetInstance().Rewards.Add(beacon);
                        GameSession.GetInstance().Messages.Add($"{StringTable.@add()}{item.Summarize()}{StringTable.adE()}");
                    }
                }
            }
        }

        /// <summary>
        /// Runs when an enemy dies. It first applies skill effects from the enemy's Source,
        /// depending on that building's elements. It then pays gold to every building of one kind
        /// whose range covers the enemy.
        /// </summary>
        public void SpreadStatusDamage()
        {
            AmbientEffects.OnEnemyHit(this);

            var source = Source;
            if (source != null && source.HasHealth())
            {
                if (HasElement(source, ElementType.Fire))
                {
                    if (SpellKeys.HasSkill(source, StringTable.ade()))
                    {
                        // The fire blast deals 75% of the source's damage through TakeDamage
                        // directly, which bypasses TakeHit's modifiers, popups and network checks.
                        var blastDamage = (long)(source.Damage() * 0.75f);

                        GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(Position, 25, Color.OrangeRed, 2f);

                        foreach (var other in GameSession.GetInstance().ActiveLevel.ActiveEnemies)
                        {
                            if (other != this && other.IsAlive() &&
                                Vector2.Distance(other.Position, Position) <= 180f)
                            {
                                other.TakeDamage(blastDamage, ElementType.Fire, source, null);
                            }
                        }
                    }
                }

                if (HasElement(source, ElementType.Radiation))
                {
                    // The radiation fallout requires at least one active effect on the dying
                    // enemy. It then hits other living enemies within 220 units for 5 times the
                    // source's damage.
                    if (Effects.Count > 0)
                    {
                        if (SpellKeys.HasSkill(source, StringTable.adF()))
                        {
                            var falloutDamage = (long)(source.Damage() * 5f);

                            GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(Position, 30, Color.LimeGreen, 2.2f);

                            foreach (var other in GameSession.GetInstance().ActiveLevel.ActiveEnemies)
                            {
                                if (other != this && other.IsAlive() &&
                                    Vector2.Distance(other.Position, Position) <= 220f)
                                {
                                    other.TakeDamage(falloutDamage, ElementType.Radiation, source, null);
                                }
                            }
                        }
                    }
                }

                if (HasElement(source, ElementType.Blood))
                {
                    if (SpellKeys.HasSkill(source, StringTable.adf()))
                    {
                        // The heal is 5% of this enemy's max health, at least 5. It goes to every
                        // blood building in the source's group within 250 units of the source,
                        // including the source itself.
                        var heal = Math.Max(5L, MaxHealth / 20);

                        foreach (var ally in GameSession.GetInstance().BuildingsByCell.Values)
                        {
                            if (ally.HasHealth() &&
                                HasElement(ally, ElementType.Blood) &&
                                ally.Group == source.Group &&
                                Vector2.Distance(ally.Position, source.Position) <= 250f)
                            {
                                var gained = ally.ApplyIncomingDamage(heal);
                                if (gained > 0)
                                {
                                    GameSession.GetInstance().ActiveDialog?.AddPendingGold(ally.TilePoint(), gained);
                                }
                            }
                        }
                    }
                }
            }

            // This runs whether or not there is a Source. Each matching building pays out the dead
            // enemy's full MaxHealth as gold.
            foreach (var building in GameSession.GetInstance().BuildingsByCell.Values)
            {
                if (building.Kind == StringTable.jd() && building.HasHealth())
                {
                    if (Vector2.Distance(building.Position, Position) <= building.AttackRange())
                    {
                        building.GainGold(MaxHealth);
                    }
                }
            }
        }

        public void ClearPath()
        {
            Trail.Clear();
            pathIndex = 0;
        }

        /// <summary>
        /// Returns the last entry of Trail, not the one at pathIndex. Point (-1, -1) signals an
        /// empty trail.
        /// </summary>
        public Point CurrentWaypoint()
        {
            if (Trail.Count > 0)
            {
                var trail = Trail;
                return trail[trail.Count - 1].Cell;
            }
            return new Point(-1, -1);
        }

        /// <summary>
        /// A caster object takes priority over an id. int.MinValue means no id, and if neither is
        /// given the previous caster is kept.
        /// </summary>
        public void ApplyBurn(float duration, long damage, Caster caster = null, int casterId = int.MinValue)
        {
            if (caster != null)
            {
                hostTarget = caster;
                sortKey = caster.GetLevel();
            }
            else if (casterId != int.MinValue)
            {
                hostTarget = null;
                sortKey = casterId;
            }

            if (isBurning)
            {
                // With an active layout, stacking stops at 3. Otherwise stacks go up to 999 and
                // each one adds its damage to the per-tick total. Duration is refreshed to the
                // longer value, never summed.
                if (!(GameSession.GetInstance().HasActiveLayout() && burnStacks >= 3))
                {
                    burnDamage = Math.Min(long.MaxValue, burnDamage + damage);
                    burnStacks = Math.Min(999, burnStacks + 1);
                }
                burnRemaining = Math.Max(burnRemaining, duration);
            }
            else
            {
                // A fresh burn resets the tick, so its first damage lands one second later.
                isBurning = true;
                burnRemaining = duration;
                burnDamage = Math.Min(long.MaxValue, damage);
                burnTick = 0;
                burnStacks = 1;
            }
        }

        /// <summary>
        /// isHexed and rotation serve as the shock flag and its countdown. Both the duration and
        /// the amount keep the larger value. Only a new shock shows text and particles. Setting
        /// pulseTimer to 0 makes the next update spawn static right away.
        /// </summary>
        public void ApplyShock(float duration, float amount)
        {
            var isNew = !isHexed;

            isHexed = true;
            rotation = Math.Max(rotation, duration);
            shockAmount = Math.Max(shockAmount, amount);
            pulseTimer = 0;

            if (isNew)
            {
                var textPos = Position + new Vector2(0, -70);
                FloatingTextManager.Show($"{StringTable.adG()}{this.Id}", StringTable.adg(), textPos, IceTint, false, false, null, false, false, 1f, false, 0f);
                GameSession.GetInstance().GetParticleSystem().SpawnShockedStatic(Position);
                GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(Position, 10, IceTint, .9f);
            }
        }

        /// <summary>
        /// Deals damage times (shockAmount + extra) to living enemies on allied lanes within 220
        /// units. The limit of 48400 is 220 squared, which lets the check skip the square root.
        /// </summary>
        void SpreadShock(long damage, float extra = 0)
        {
            var spreadDamage = (long)(damage * (shockAmount + extra));
            if (spreadDamage <= 0)
            {
                return;
            }

            var spawner = GameSession.GetInstance().ActiveLevel;
            if (spawner == null)
            {
                return;
            }

            // ShowDebug stays true only while the nested TakeHit calls run. The finally block
            // resets it even if a hit throws.
            ShowDebug = true;
            var maxDistanceSquared = 48400f;
            var arcsLeft = 4;
            try
            {
                foreach (var other in spawner.ActiveEnemies)
                {
                    if (other == null || other == this || !other.IsAlive())
                    {
                        continue;
                    }
                    if (!AutoBuilder.AreAllies(other.Lane, Lane))
                    {
                        continue;
                    }
                    if (Vector2.DistanceSquared(other.Position, Position) > maxDistanceSquared)
                    {
                        continue;
                    }
                    // The post-decrement draws arcs for only the first four targets. Every target
                    // in range still takes the hit.
                    if (arcsLeft-- > 0)
                    {
                        GameSession.GetInstance().GetParticleSystem().SpawnShockSpreadArc(Position, other.Position);
                    }
                    // Passing a null tower makes SharesLane false, so the tower-based modifiers in
                    // TakeHit are skipped for these hits.
                    other.TakeHit(spreadDamage, ElementType.Lightning, null, false, IceTint, 0.55f);
                }
            }
            finally
            {
                ShowDebug = false;
            }
        }

        /// <summary>
        /// Works like ApplyBurn but on hasBonusVsArmor, pendingLoot, bonusPoints and burnTimer,
        /// which UpdateStatuses ticks as poison.
        /// </summary>
        public void ApplyPoison(float duration, long damage)
        {
            if (hasBonusVsArmor)
            {
                if (!(GameSession.GetInstance().HasActiveLayout() && bonusPoints >= 3))
                {
                    pendingLoot = Math.Min(long.MaxValue, pendingLoot + damage);
                    bonusPoints = Math.Min(999, bonusPoints + 1);
                }
                poisonRemaining = Math.Max(poisonRemaining, duration);
            }
            else
            {
                hasBonusVsArmor = true;
                poisonRemaining = duration;
                pendingLoot = Math.Min(long.MaxValue, damage);
                burnTimer = 0;
                bonusPoints = 1;
            }
        }

        /// <summary>
        /// A frozen enemy forwards the chill as a shake and returns. FlameDashers ignore chill. A
        /// factor of 0.05 or less is treated as armor break instead of a slow.
        /// </summary>
        public void ApplyChill(float factor, float duration)
        {
            if (IsFrozen2)
            {
                GameSession.GetInstance().ActiveDialog2?.SendShake(factor, duration);
                return;
            }

            if (this.GetSpecialType() == SpecialType.FlameDasher)
            {
                return;
            }

            if (factor <= 0.05f)
            {
                // The armor break duration keeps the longer value and is capped at 8 seconds.
                if (duration > armorBreakAmount)
                {
                    armorBreakAmount = duration;
                }
                if (armorBreakAmount > 8)
                {
                    armorBreakAmount = 8;
                }
                isArmorBroken = true;
                return;
            }

            // A lower factor means a stronger chill and replaces the current amount. The duration
            // only ever grows, and the tick restarts either way.
            if (isChilled)
            {

                if (factor < chillAmount)
                {
                    chillAmount = factor;
                    if (duration > chillRemaining)
                    {
                        chillRemaining = duration;
                    }
                }
                else if (duration > chillRemaining)
                {
                    chillRemaining = duration;
                }

                chillTick = 0;
            }
            else
            {
                isChilled = true;
                chillAmount = factor;
                chillRemaining = duration;
                chillTick = 0;
            }
        }

        /// <summary>
        /// Starts at 0.1 and adds 0.005 per stack, capped at 0.6, which is reached at 100 stacks.
        /// Negative stacks count as 0. For example, 20 stacks give 0.2.
        /// </summary>
        internal static float ArmorReduction(int stacks) => Math.Min(0.6f, 0.1f + Math.Max(0, stacks) * 0.005f);

        /// <summary>
        /// While the enemy is marked, a new application with damage no higher than the current one
        /// is ignored. A stronger one replaces the damage, duration and tick. damageBonus is 0.1
        /// plus 0.01 per streak, so a streak of 5 gives 0.15.
        /// </summary>
        public void ApplySlow(float duration, long damage, int streak)
        {
            if (isMarkedForDeath)
            {
                if (experience >= damage)
                {
                    return;
                }
            }

            isMarkedForDeath = true;
            maxHitPoints = duration;
            experience = damage;
            hitPoints = 0;

            killStreak = streak;
            damageBonus = 0.1f + (streak * 0.01f);
        }

        public float SlowMultiplier()
        {
            // The result is 1 when the enemy is unmarked. Otherwise it is 1 minus damageBonus,
            // floored at 0.1, a floor reached from a streak of about 80.
            return !isMarkedForDeath ? 1f : Math.Max(0.1f, 1f - damageBonus);
        }

        /// <summary>
        /// Each active status overwrites ActiveElement in turn, so the last one wins: blood over
        /// ice over poison over fire.
        /// </summary>
        public void UpdateStatuses(GameTime gameTime)
        {
            if (isBurning)
            {
                ActiveElement = ElementType.Fire;

                burnTick += (float)gameTime.ElapsedGameTime.TotalSeconds;
                // Damage ticks once per second. The tick is reset to 0, not reduced by 1, so
                // leftover frame time is dropped.
                if (burnTick >= 1)
                {
                    // The burn hit goes through TakeHit with no tower, so only the
                    // tower-independent modifiers apply.
                    this.TakeHit(burnDamage, ElementType.None, null, false, Color.OrangeRed);
                    // After the hit, the stored burn damage is lowered to the remaining health.
                    // This also lowers later ticks and the amount credited to Source below.
                    if (burnDamage > this.Health)
                    {
                        burnDamage = this.Health;
                    }
                    if (Source != null)
                    {
                        Source.startTick += burnDamage;
                        Source.endTick += burnDamage;
                    }

                    if (burnDamage > 0)
                    {
                        // PyromancersBand pays 25% of the tick per stack, at least 1. It goes to
                        // the Source tower, and also to the local caster if there is one. Failing
                        // that, on the host only, it goes to the remote hero looked up by sortKey.
                        var burnTraitStacks = Source?.CountItemTrait(ItemTrait.PyromancersBand) ?? 0;
                        if (burnTraitStacks > 0)
                        {
                            var gained = Source.ApplyIncomingDamage(Math.Max(1, (long)(burnDamage * 0.25f * burnTraitStacks)));
                            if (gained > 0)
                            {
                                GameSession.GetInstance().ActiveDialog?.AddPendingGold(Source.TilePoint(), gained);
                            }
                        }
                        if (hostTarget != null)
                        {
                            var heroStacks = TraitUtility.CountTrait(hostTarget.Abilities, ItemTrait.PyromancersBand);
                            if (heroStacks > 0)
                            {
                                hostTarget.AbsorbDamage(Math.Max(1, (long)(burnDamage * 0.25f * heroStacks)));
                            }
                        }
                        else if (sortKey != int.MinValue)
                        {
                            var network = GameSession.GetInstance().ActiveDialog;
                            if (network != null && network.IsHost && network.GetHeroesById().TryGetValue(sortKey, out var hero))
                            {
                                var remoteStacks = TraitUtility.CountTrait(hero.Equipment, ItemTrait.PyromancersBand);
                                if (remoteStacks > 0)
                                {
                                    network.SendGoldGain(sortKey, Math.Max(1, (long)(burnDamage * 0.25f * remoteStacks)));
                                }
                            }
                        }
                    }

                    burnTick = 0;
                }

                // The duration counts down every frame, apart from the tick. On expiry the stacks
                // reset, but burnDamage stays until a fresh ApplyBurn overwrites it.
                burnRemaining -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (burnRemaining <= 0)
                {
                    isBurning = false;
                    burnStacks = 0;
                }
            }

            if (isHexed)
            {
                pulseTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (pulseTimer <= 0)
                {
                    GameSession.GetInstance().GetParticleSystem().SpawnShockedStatic(Position);
                    // While the shock lasts, static spawns every 0.28 seconds.
                    pulseTimer = .28f;
                }

                rotation -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (rotation <= 0)
                {
                    isHexed = false;
                    // With shockAmount at 0, SpreadShock computes zero damage and returns early.
                    shockAmount = 0f;
                }
            }

            if (hasBonusVsArmor)
            {
                ActiveElement = ElementType.Poison;

                burnTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (burnTimer >= 1)
                {
                    // Poison ticks like burn, with its damage capped to health after each hit, but
                    // it has no trait payouts.
                    this.TakeHit(pendingLoot, ElementType.None, null, false, Color.LimeGreen);
                    if (pendingLoot > this.Health)
                    {
                        pendingLoot = this.Health;
                    }
                    if (Source != null)
                    {
                        Source.startTick += pendingLoot;
                        Source.endTick += pendingLoot;
                    }

                    burnTimer = 0;
                }

                poisonRemaining -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (poisonRemaining <= 0)
                {
                    hasBonusVsArmor = false;
                    bonusPoints = 0;
                }
            }

            if (isChilled)
            {
                ActiveElement = ElementType.Ice;

                chillRemaining -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (chillRemaining <= 0)
                {
                    isChilled = false;
                    // When chill expires, chillAmount returns to 1, the value used elsewhere for
                    // the unchilled state.
                    chillAmount = 1;
                }
            }

            if (isArmorBroken)
            {
                armorBreakAmount -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (armorBreakAmount <= 0)
                {
                    isArmorBroken = false;
                    armorBreakAmount = 0;
                }
            }
            if (isMarkedForDeath)
            {
                ActiveElement = ElementType.Blood;

                hitPoints += (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (hitPoints >= 1)
                {
                    this.TakeHit(experience, ElementType.None, null, false, Color.Red);

                    // The amount credited is the tick damage capped at the health remaining after
                    // the hit.
                    long dealt = Math.Min(experience, this.Health);
                    if (Source != null)
                    {
                        Source.startTick += dealt;
                        Source.endTick += dealt;
                    }

                    hitPoints = 0;

                    GameSession.GetInstance().GetParticleSystem().SpawnParticles(Position, 4, Color.DarkRed, 1f);
                }

                maxHitPoints -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (maxHitPoints <= 0)
                {
                    isMarkedForDeath = false;
                    damageBonus = 0;
                    killStreak = 0;
                }
            }

            // Regeneration runs only while the enemy is damaged but alive, and only offline or on
            // the host. It is scaled by SlowMultiplier and rounded up. For example, MaxHealth 1000
            // with a bonus of 0.02 at 60 frames per second gives 0.33, which becomes 1 health per
            // frame.
            if (this.GetEtherealBonus() > 0f && this.Health > 0 && this.Health < MaxHealth)
            {
                if (GameSession.GetInstance().ActiveDialog == null || GameSession.GetInstance().ActiveDialog.IsHost)
                {
                    var regen = MaxHealth * this.GetEtherealBonus() * (float)gameTime.ElapsedGameTime.TotalSeconds;
                    regen *= SlowMultiplier();
                    this.Health = Math.Min(this.Health + (long)Math.Ceiling(regen), MaxHealth);
                }
            }
        }

        /// <summary>
        /// Returns the number of stacks removed, counting each active status as at least 1. For
        /// example, 3 burn stacks plus poison with 0 points give 4. Shock, armor break and
        /// marked-for-death are left untouched.
        /// </summary>
        private int ClearStatuses()
        {
            var burn = isBurning ? Math.Max(1, burnStacks) : 0;
            var poison = hasBonusVsArmor ? Math.Max(1, bonusPoints) : 0;
            var chill = (isChilled || this.IsResisting()) ? Math.Max(1, chillStacks) : 0;
            var total = burn + poison + chill;

            isBurning = false;
            burnRemaining = 0f;
            burnDamage = 0;
            burnTick = 0f;
            burnStacks = 0;

            hasBonusVsArmor = false;
            poisonRemaining = 0f;
            pendingLoot = 0;
            burnTimer = 0f;
            bonusPoints = 0;

            isChilled = false;
            chillRemaining = 0f;
            chillAmount = 1f;
            chillTick = 0f;
            chillStacks = 0;

            ResistancePercent = 0f;
            ResistanceTimer = 0f;
            return total;
        }

        /// <summary>
        /// Applies only once per enemy, guarded by isBlessed. BaseDamage is cut by the amount
        /// clamped to 0 to 0.95, rounded up, with a minimum of 1. An amount of 0.3 turns 100 into
        /// 70, and an amount of 2 turns it into 5.
        /// </summary>
        private void ApplyDrain(float amount)
        {
            if (isBlessed)
            {
                return;
            }

            isBlessed = true;

            var fraction = MathHelper.Clamp(amount, 0f, .95f);
            BaseDamage = Math.Max(1, (long)Math.Ceiling(BaseDamage * (1f - fraction)));

            FloatingTextManager.Show($"{this.Id}{StringTable.adH()}", StringTable.adh(), Position + new Vector2(0, -70), Color.LightGoldenrodYellow,
                false, false, null, false, false, 1f, false, 0f);
        }

        public long ReduceDamage(long damage, float pierce = 0)
        {
            // Armor comes from GetLastHitTick, reduced by SlowPercent while SlowTimer runs.
            // Shielded enemies then lose ArmorPiercing from it, with a floor of 0.
            var armor = SlowTimer > 0 ? (long)(this.GetLastHitTick() * (1d - SlowPercent)) : this.GetLastHitTick();
            if (this.IsShielded())
            {
                armor = Math.Max(0, armor - ArmorPiercing);
            }

            var reactive = this.CountTrait(ItemTrait.LastStand);
            if (reactive > 0 && MaxHealth > 0)
            {
                // LastStand adds up to 100 armor per stack, scaled by the fraction of health
                // missing. For example, 2 stacks at half health add 100.
                armor += (long)(reactive * (1 - Math.Clamp(Health / (double)MaxHealth, 0, 1)) * 100);
            }

            var effective = (long)(armor * (1d - pierce));
            effective = Math.Max(0, effective);

            // With no effective armor, the damage is returned unchanged, with no minimum of 1.
            if (effective <= 0)
            {
                return damage;
            }

            // The reduction follows armor / (armor + 100). For example, 50 armor gives one third,
            // so 300 damage becomes 200, never less than 1.
            var reduction = effective / (double)(effective + 100);
            var reduced = (long)(damage * (1 - reduction));

            return Math.Max(1, reduced);
        }
    }
}
