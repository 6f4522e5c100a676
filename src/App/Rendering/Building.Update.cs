/*
 * Handles damage taken by a building and everything the building does each frame. TakeDamage
 * passes a hit through a fixed chain of early exits and modifiers before health is lowered:
 * collision, a timed immunity window, fences, attacker traits, attack triggers, spirit sharing,
 * reflection, gold conversion and a shield pool. When a dialog session is active, only the host
 * lowers health; otherwise it is lowered locally. Update refreshes a cached element profile every
 * 0.5 s and ticks timers. It then runs four targeting passes that share attackCooldown, so once
 * one pass sets it to AttackInterval() the later passes see that value and hold fire. It finishes
 * by advancing projectiles, the per-kind helpers and effects, most of which keep their own time
 * accumulators and act only when those reach their period.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Strings;
using Core;
using EvvaBex;
using Effects2;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ItemDefinition = Items.ItemDefinition;

namespace App.Rendering {
    public partial class Building {
        /// <summary>
        /// Each step below may change damage, consume the hit and return early, or both, so moving
        /// a step changes which modifiers see the raw value and which see the adjusted one.
        /// </summary>
        internal void TakeDamage(long damage, Enemy attacker = null) {
            // A collidable building ignores the hit entirely and only shows a blast effect for the
            // attacker.
            if (IsCollidable) {
                GameSession.GetInstance().ShowBlastEffect(attacker);
                return;
            }
            // A positive elapsedTime works as an immunity deadline in session seconds. While
            // session time is below it, the hit is dropped with floating text. Once the deadline
            // passes, it is cleared to 0 so the check stops running.
            if (elapsedTime > 0) {
                if (GameSession.GetInstance().GetElapsedTime().TotalSeconds < elapsedTime) {
                    FloatingTextManager.Show($"{CurrentIndex}{StringTable.aHz()}", StringTable.ahA(), GetCenter() + new Vector2(0, -70), Color.Aqua, false, false, null, false, false, 1f, false, 0f);
                    return;
                } else {
                    elapsedTime = 0;
                }
            }
            // damage is passed by ref, so a fence can reduce it and let the hit continue, or
            // consume it and end here.
            if (FenceRenderer.TryApplyDamage(this, ref damage, attacker))
                return;
            if (attacker != null && damage > 0) {
                // The three trait counts go to ApplyGrowth positionally, so the argument order at
                // the call below is what links each count to its effect.
                int siegeStacks = attacker.CountTrait(ItemTrait.FirstStrike);
                int demolishStacks = attacker.CountTrait(ItemTrait.Execute);
                int executeStacks = attacker.CountTrait(ItemTrait.Bully);
                if (siegeStacks > 0 || demolishStacks > 0 || executeStacks > 0) {
                    // For example, MaxHealth() 400 and ComputeSurvivability() 1000 give 0.4. The
                    // ratio falls back to 1.0 when survivability is zero or negative, which avoids
                    // a division by zero. SeenTicks goes by ref so ApplyGrowth can carry state
                    // from one hit to the next.
                    double healthRatio = ComputeSurvivability() > 0 ? (double)MaxHealth() / ComputeSurvivability() : 1.0;
                    damage = TraitUtility.ApplyGrowth(damage, siegeStacks, demolishStacks, executeStacks, attacker.GetChainScore(), ref SeenTicks, healthRatio);
                }
            }
            // Companions are notified before any later step can cancel the hit, so they hear about
            // hits that end up absorbed.
            if (AutoBuilder.IsAutoTeam(Group)) {
                GameSession.GetInstance().NotifyCompanions(this);
            }
            // A successful trigger for the group cancels the whole hit and shows text plus 10 aqua
            // particles instead.
            if (GameSession.GetInstance().TryTriggerAttack(Group)) {
                Vector2 center = GetCenter();
                FloatingTextManager.Show($"{CurrentIndex}{StringTable.aha()}", StringTable.ahB(), center + new Vector2(0, -70), Color.Aqua, true, false, null, false, false, 1f, false, 0f);
                GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(center, 10, Color.Aqua, 0.55f);
                return;
            }

            // Damage of 1 is never shared, which keeps the minimum-of-1 results below from looping
            // damage back into allies.
            if (HasElement(ElementType.Spirit) && damage > 1 && SpellKeys.HasSkill(this, StringTable.ahb())) {
                GameSession session = GameSession.GetInstance();
                // session?. makes allies null when there is no session, and allies?.Count > 0 is
                // then false. Take(3) keeps the first three matches in dictionary order, not the
                // nearest three.
                List<Building> allies = session?.BuildingsByCell.Values
                    .Where(IsSpiritNearby)
                    .Take(3)
                    .ToList();

                if (allies?.Count > 0) {
                    // Example: damage 100 with 2 allies gives sharedDamage 25 and damagePerAlly 12
                    // (integer division), and this building keeps 75. Each ally loses at least 1.
                    long sharedDamage = (long)(damage * 0.25);
                    long damagePerAlly = Math.Max(1, sharedDamage / allies.Count);

                    damage -= sharedDamage;
                    // Keeps at least 1 damage on this building even when the share would take it
                    // all.
                    damage = Math.Max(1, damage);

                    foreach (var ally in allies) {
                        // Ally health is lowered directly through the MaxHealth setter and clamped
                        // at 0. Allies do not go through their own TakeDamage, so no resistance,
                        // shield or removal message applies to them.
                        ally.MaxHealth(Math.Max(0, ally.MaxHealth() - damagePerAlly));
                    }
                }
            }

            // The reflected amount uses damage after spirit sharing but before gold conversion and
            // the shield. Example: damage 200 with Resonance 0.3 reflects 60 to the attacker.
            if (Kind == StringTable.Ek() && Level2 > 1 && attacker != null) {
                long reflected = (long)(damage * (double)Resonance);
                attacker.TakeHit(reflected, PrimaryElement(), this, false, null, 1f, false, null, false);
            }

            // Conversion stays active only while Duration is below GoldPerTick * 14. damage / 2 is
            // integer division before scaling: damage 101 with factor 1.5 gives 50 * 1.5 = 75
            // gold.
            if (Kind == StringTable.ee() && attacker != null && Duration < GoldPerTick * 14) {
                long gold = (long)((damage / 2) * (double)GameSession.GetInstance().GetMarkedFactor(Group));
                // The local player's gold is clamped to int.MaxValue before the int cast. Gold for
                // any other group is sent through the active dialog, if there is one.
                if (Group == GameSession.GetInstance().LocalPlayer.Level)
                    GameSession.GetInstance().LocalPlayer.Gold = (int)Math.Min(GameSession.GetInstance().LocalPlayer.Gold + gold, int.MaxValue);
                else
                    GameSession.GetInstance().ActiveDialog?.SendHeroGoldChange(Group, gold);
                GoldEarned += gold;
                Duration += GoldEarned;
                Vector2 goldPosition = GetCenter();
                // The text shows damage / 2, which is the amount before the marked factor is
                // applied.
                FloatingTextManager.Show($"{CurrentIndex}{StringTable.ahC()}", $"{StringTable.bm()}{damage / 2}", goldPosition + new Vector2(0, 80), Color.Gold, false, false, null, false, false, 1f, false, 0f);
                // After paying out gold, the building takes 10% more damage, for example 100
                // becomes 110.
                damage += (damage / 10);
            }

            // NextActionTick() holds a shield pool that absorbs up to its value. Example: pool 30
            // and damage 50 leave the pool at 0 and damage at 20.
            if (NextActionTick() > 0) {
                long absorbed = Math.Min(NextActionTick(), damage);
                NextActionTick(NextActionTick() - absorbed);
                damage -= absorbed;
                if (absorbed > 0) {
                    Vector2 center = GetCenter();
                    FloatingTextManager.Show($"{CurrentIndex}{StringTable.ahc()}", $"{StringTable.bZ()}{absorbed}{StringTable.ahD()}", center + new Vector2(0, -70), Color.DeepSkyBlue, false, false, null, false, false, 1f, false, 0f);
                    GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(GetCenter(), 8, Color.DeepSkyBlue, 0.5f);
                }
                // A fully absorbed hit ends here. RefreshAuraBonus runs only when this hit emptied
                // the pool exactly.
                if (damage <= 0) {
                    if (NextActionTick() <= 0)
                        RefreshAuraBonus();
                    return;
                }
            }

            // In a dialog session, only the host changes health and broadcasts the result. Other
            // peers skip to the floating text at the end.
            if (GameSession.GetInstance().ActiveDialog != null) {
                if (GameSession.GetInstance().ActiveDialog.IsHost) {
                    // Resistance is applied here, so AccumulatedDamage, PendingBonus and the
                    // health loss all use the resisted value.
                    damage = ResistedDamage(damage, attacker);
                    AccumulatedDamage += damage;
                    if (Kind == StringTable.EL())
                        PendingBonus += damage;

                    MaxHealth(MaxHealth() - damage);

                    // TryTriggerSpirit is called on every hit, even when health is still positive.
                    // When it returns true, the zero-health handling and the remove message are
                    // skipped.
                    if (!TryTriggerSpirit() && MaxHealth() <= 0) {
                        MaxHealth(0);
                        if (Kind == StringTable.jC())
                            RefreshAllAuras();
                        // Removal is broadcast by tile point, so peers identify the building by
                        // its cell.
                        GameSession.GetInstance().ActiveDialog.SendObjectRemove(TilePoint());
                    }

                    hitFlash = 0.2f;
                    // The attacker's Resistance is sent along with the damage, or 0 when there is
                    // no attacker.
                    GameSession.GetInstance().ActiveDialog.SendObjectSpeedChange(TilePoint(), damage, attacker != null ? attacker.Resistance : 0);
                }
            }
            else {
                // Outside a session, the same steps run locally without any network messages.
                hitFlash = 0.2f;
                long dealt = ResistedDamage(damage, attacker);
                AccumulatedDamage += dealt;
                if (Kind == StringTable.EL())
                    PendingBonus += dealt;
                MaxHealth(MaxHealth() - dealt);

                if (!TryTriggerSpirit() && MaxHealth() <= 0) {
                    MaxHealth(0);
                    if (Kind == StringTable.jC())
                        RefreshAllAuras();
                }
            }

            Vector2 position = GetCenter();
            RefreshLabels();
            // The displayed number recomputes ResistedDamage with no attacker. On non-host peers
            // it is shown even though health was not changed there.
            FloatingTextManager.Show(headerText, '-', ResistedDamage(damage, null), position + new Vector2(0, -50), Color.Crimson, true, false, null, false, false, 1f, false);
        }

        /// <summary>
        /// Scale3 returns to 1 when the effect timer in Update runs out.
        /// </summary>
        public float GetProgress() {
            return Scale / Scale3;
        }

        /// <summary>
        /// Sets a temporary Scale3 for duration seconds and marks the start with 8 brown particles.
        /// Update restores Scale3 to 1 when effectTimer reaches zero.
        /// </summary>
        public void ApplyEffect(float scale, float duration) {
            Scale3 = scale;
            effectTimer = duration;

            Vector2 position = GetCenter();
            GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(position, 8, new Color(139, 90, 43), 0.4f);
        }

        public bool IsEffectActive() {
            return effectTimer > 0;
        }

        /// <summary>
        /// Called once per frame. The order matters: timers tick first, then up to four targeting
        /// passes share attackCooldown, then projectiles, helpers and effects run.
        /// </summary>
        internal void Update(GameTime gameTime, List<Enemy> enemies, Dictionary<Point, Rectangle> blockedCells) {
            // A building without health does nothing at all, including advancing its projectiles
            // and effects.
            if (!HasHealth()) return;

            float delta = (float)gameTime.ElapsedGameTime.TotalSeconds;
            ApplyRegeneration(delta);
            // activeTime stops growing once it reaches 1.5, though it can overshoot by one frame's
            // delta.
            if (activeTime < 1.5f)
                activeTime += delta;
            resetTimer -= delta;
            if (resetTimer <= 0f) {
                // cachedBaseStats is kept as a reusable scratch profile, so the refresh does not
                // allocate each time.
                if (cachedBaseStats == null)
                    cachedBaseStats = new ElementSpread.ElementProfile();
                ElementSpread.ElementProfile profile = cachedBaseStats;
                ElementSpread.FillElementProfile(this, profile);
                ResetBuffs();
                bool idsStillPresent = true;
                // Checks whether every id in cachedStats.ElementIds still belongs to a living
                // building. occupiedIds is a reused set that is cleared before each check.
                if (cachedStats != null && cachedStats.ElementIds.Count > 0) {
                    var ids = occupiedIds;
                    ids.Clear();
                    foreach (var building in GameSession.GetInstance().BuildingsByCell.Values) {
                        if (building != null && building.HasHealth()) ids.Add(building.CurrentIndex);
                    }
                    foreach (int id in cachedStats.ElementIds) {
                        if (!ids.Contains(id)) {
                            idsStillPresent = false;
                            break;
                        }
                    }
                }
                // There are three cases. On the first refresh, the cache is created from the fresh
                // profile. If any remembered id has gone, the cache is replaced outright.
                // Otherwise, the fresh profile is merged into the cache.
                if (cachedStats == null) {
                    cachedStats = new ElementSpread.ElementProfile();
                    cachedStats.CopyFrom(profile);
                }
                else if (!idsStillPresent) {
                    cachedStats.CopyFrom(profile);
                }
                else {
                    ElementSpread.ElementProfile.MergeInto(cachedStats, profile);
                }
                // The timer is set back to 0.5 rather than having 0.5 added, so a long frame
                // causes one refresh, not several catch-up refreshes.
                resetTimer = 0.5f;
            }

            if (effectTimer > 0) {
                effectTimer -= delta;
                if (effectTimer <= 0) Scale3 = 1f;
            }

            if (ShieldDuration > 0) {
                ShieldDuration -= delta;
                if (ShieldDuration <= 0)
                    ShieldAmount = 0f;
            }

            // Once per second, armor regenerates by Cost + EtherealLevel, capped at Damage2().
            // Example: armor 8, regen 5, cap 10 gives 10. While the group IsShocked, glide still
            // resets, so that second's regen is lost.
            glide += delta;
            if (glide >= 1f) {
                if (!GameSession.GetInstance().IsShocked(Group)) {
                    int regen = Cost + (int)Stats().EtherealLevel;
                    ArmorValue(Math.Min(ArmorValue() + regen, Damage2()));
                }
                glide = 0f;
            }
            // attackCooldown keeps falling below zero. Every pass below tests <= 0 and sets it to
            // AttackInterval() when it fires.
            attackCooldown -= delta;

            if (hitFlash > 0f) hitFlash -= delta;
            if (cooldownLeft > 0f) cooldownLeft -= delta;
            bool specialRoom = GameSession.IsSpecialRoom(Group) && GameSession.GetInstance().CanSpawnEnemies();

            // Pass 1: building-versus-building fire, only for auto teams or special rooms where
            // enemies can spawn. Non-attacking kinds and the fB kind are excluded.
            if (attackCooldown <= 0f && (AutoBuilder.IsAutoTeam(Group) || specialRoom) && CanAttack() && Kind != StringTable.fB()) {
                TileMap grid = GameSession.GetInstance().Grid;

                if (grid != null) {
                    int tileSize = grid.GetTileSize();
                    Vector2 center = Position + new Vector2(tileSize / 2f, tileSize / 2f);
                    Vector2 halfTile = new Vector2(tileSize / 2f, tileSize / 2f);

                    float range = EffectiveRange();
                    float rangeSquared = range * range;
                    Building nearest = null;
                    float nearestDistance = float.MaxValue;

                    foreach (var other in GameSession.GetInstance().BuildingsByCell.Values) {
                        if (other == null || !other.HasHealth()) continue;
                        // In a special room, allies are skipped, as are negative groups unless
                        // they are special rooms themselves. Elsewhere, any negative group and
                        // this building's own group are skipped.
                        if (specialRoom) {
                            if (AutoBuilder.AreAllies(other.Group, Group)) continue;
                            if (other.Group < 0 && !GameSession.IsSpecialRoom(other.Group)) continue;
                        }
                        else if (other.Group < 0 || other.Group == Group) continue;
                        if (other.IsDisabled) continue;
                        float distance = Vector2.DistanceSquared(center, other.Position + halfTile);
                        // Squared distances avoid a square root. Using >= keeps the first building
                        // found when two are equally near.
                        if (distance > rangeSquared || distance >= nearestDistance) continue;
                        nearestDistance = distance;
                        nearest = other;
                    }

                    Caster player = GameSession.GetInstance().player;
                    float playerDistance = float.MaxValue;
                    bool playerInRange = false;
                    // Outside a special room the player always counts as hostile. Inside one, the
                    // player is hostile unless their team matches ToTileIndex(Group).
                    bool playerHostile = !specialRoom || (GameSession.GetInstance().GetPlayerTeam() != GameSession.ToTileIndex(Group));

                    if (player != null && !player.IsDead2() && playerHostile) {
                        playerDistance = Vector2.DistanceSquared(center, player.Position);
                        playerInRange = playerDistance <= rangeSquared;
                    }

                    // The player wins ties with the nearest building. With no building found,
                    // nearestDistance is still float.MaxValue, so a player in range is chosen.
                    if (playerInRange && playerDistance <= nearestDistance) {
                        FireAt(null, null, 0f, player, null);
                        attackCooldown = AttackInterval();
                    }
                    else if (nearest != null) {
                        FireAt(nearest, null, 0f, null, null);
                        attackCooldown = AttackInterval();
                    }
                }
            }

            // Pass 2 fires at heroes only when no hostile enemy is in range, which leaves enemies
            // to the path pass below.
            if (attackCooldown <= 0f && Group >= 0 && !IsDisabled && CanAttack() && GameSession.GetInstance().Agents.Count > 0) {
                Vector2 anchor = GetAnchorPoint();
                float range = EffectiveRange();
                float rangeSquared = range * range;
                bool enemyInRange = false;

                foreach (Enemy enemy in enemies) {
                    if (enemy.IsAlive() && !AutoBuilder.AreAllies(enemy.Lane, Group) && Vector2.DistanceSquared(anchor, enemy.Position) <= rangeSquared) {
                        enemyInRange = true;
                        break;
                    }
                }

                if (!enemyInRange) {
                    Core.Hero nearestHero = null;
                    // Starting at rangeSquared with a strict < test means only heroes strictly
                    // inside the range qualify.
                    float heroDistance = rangeSquared;
                    foreach (var hero in GameSession.GetInstance().Agents) {
                        if (hero.IsDead) continue;
                        float distance = Vector2.DistanceSquared(anchor, hero.Position);
                        if (distance >= heroDistance) continue;
                        heroDistance = distance;
                        nearestHero = hero;
                    }
                    if (nearestHero != null) {
                        FireAt(null, null, 0f, null, nearestHero);
                        attackCooldown = AttackInterval();
                    }
                }
            }

            Tick(delta);
            if (RecoilTimer > 0f) RecoilTimer -= delta;
            if (Height > 0f) {
                Height -= delta;
                if (Height <= 0f) {
                    NatureBonus = 0f;
                    Enemy = null;
                    Attackers = 0;
                }
            }

            if (Kind == StringTable.jd()) {
                if (ChargeBonus > 0f) ChargeBonus -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (ChargeBonus <= 0f) Bonus = 0;
            }

            if (Kind == StringTable.jc() && ChargeProgress >= 0.6f) {
                chargeTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (chargeTimer <= 0f) {
                    GameSession.GetInstance().GetParticleSystem().SpawnTowerChargeStatic(GetCenter(), ChargeProgress);
                    chargeTimer = 0.22f;
                }
            }

            // Pass 3: path enemies. Five kinds never use this pass.
            if (attackCooldown <= 0f && Kind != StringTable.fa() && Kind != StringTable.ER() && Kind != StringTable.EL() && Kind != StringTable.ji() && Kind != StringTable.fB()) {
                // Auto-team buildings must also pass CanAttack. Buildings of other groups skip
                // that check.
                if (!AutoBuilder.IsAutoTeam(Group) || CanAttack()) {
                    TileMap grid = GameSession.GetInstance().Grid;
                    int tileSize = grid.GetTileSize();
                    Vector2 center = Position + new Vector2(tileSize / 2f, tileSize / 2f);

                    float range = EffectiveRange();
                    float rangeSquared = range * range;
                    int width = grid.Cells.GetLength(0);
                    int height = grid.Cells.GetLength(1);
                    Enemy target = null;
                    float targetDistance = float.MaxValue;

                    foreach (Enemy enemy in enemies) {
                        if (!enemy.IsAlive() || AutoBuilder.AreAllies(enemy.Lane, Group)) continue;
                        float distance = Vector2.DistanceSquared(center, enemy.Position);
                        if (distance > rangeSquared || distance >= targetDistance) continue;
                        // The enemy's cell comes from truncating its position divided by tileSize.
                        // For example, tileSize 64 and position (130, 70) give cell (2, 1).
                        // Off-grid enemies and enemies on non-Path cells are never targeted.
                        int cellX = (int)(enemy.Position.X / tileSize);
                        int cellY = (int)(enemy.Position.Y / tileSize);
                        if (cellX < 0 || cellY < 0 || cellX >= width || cellY >= height) continue;
                        if (grid.Cells[cellX, cellY] != TileKind.Path) continue;
                        targetDistance = distance;
                        target = enemy;
                    }

                    if (target != null) {
                        RecoilTimer = 0.4f;

                        // For a tagged group, HasFired is set only when at least 2 armor is
                        // available, and firing then spends those 2.
                        if (GameSession.GetInstance().IsTagged(Group)) {
                            HasFired = ArmorValue() >= 2;

                            if (HasFired)
                                AbsorbArmor(2);
                        }
                        else {
                            HasFired = false;
                        }

                        // The attack type is chosen in order: hidden state, then disabled, then
                        // the jE kind, and otherwise a direct hit handled here.
                        if (IsHiddenState()) {
                            ExecuteAttack(target, enemies);
                        }
                        else if (IsDisabled) {
                            ApplyHitsToTargets(gameTime, enemies);
                        }
                        else if (Kind == StringTable.jE()) {
                            StrikeNova(gameTime, enemies);
                        }
                        else {
                            // dealt is measured as the target's actual health drop, floored at 0,
                            // so overkill and resisted damage do not count.
                            long healthBefore = target.Health;
                            long hitDamage = ComputeDamageFull(Damage(), out bool critical, target);

                            target.TakeHit(hitDamage, PrimaryElement(), this, false, null, 1f, critical, null, false);

                            long healthAfter = target.Health;
                            long dealt = Math.Max(0, healthBefore - healthAfter);

                            if (GetStatSpeed() > 0 && dealt > 0) {
                                // Example: dealt 200 with GetStatSpeed() 0.1 returns 20 to this
                                // building through ApplyIncomingDamage.
                                long stolen = (long)(dealt * GetStatSpeed());
                                if (stolen > 0) {
                                    ApplyIncomingDamage(stolen);
                                    var position = GetCenter();
                                    RefreshLabels();
                                    FloatingTextManager.Show(descriptionText, $"{StringTable.bm()}{stolen}", position + new Vector2(0, -40), Color.Cyan, false, false, null, false, false, 1f, false, 0f);
                                }
                            }

                            ApplyBonusGain(dealt);

                            // The exact type check means subclasses of Enemy are never chilled.
                            // The chill strength is 1 - Chance, lasting 4 seconds.
                            if (PrimaryElement() == ElementType.Ice && target.GetType() == typeof(Enemy)) {
                                target.ApplyChill(1.0f - Chance, 4f);
                            }

                            SpawnSpiralHit(target);
                        }
                        // The cooldown resets whichever attack type ran.
                        attackCooldown = AttackInterval();
                    }
                }
            }

            // Pass 4 targets seekers. Unlike the other passes, it also requires the building not
            // to be moving.
            if (attackCooldown <= 0f && !IsMoving && !IsDisabled && CanAttack() &&
                Kind != StringTable.fa() && Kind != StringTable.ER() && Kind != StringTable.EL() && Kind != StringTable.ji()) {
                List<Seeker> seekers = GameSession.GetInstance().HitTester.Entries;
                if (seekers.Count > 0) {
                    // A tile size of 300 is used only when there is no grid.
                    float tileSize = GameSession.GetInstance().Grid != null
                        ? GameSession.GetInstance().Grid.GetTileSize()
                        : 300f;
                    Vector2 center = Position + new Vector2(tileSize / 2f, tileSize / 2f);
                    float rangeSquared = EffectiveRange() * EffectiveRange();
                    Seeker nearestSeeker = null;
                    // Starting at rangeSquared with a strict test admits only seekers strictly
                    // inside the range.
                    float seekerDistance = rangeSquared;

                    foreach (Seeker seeker in seekers) {
                        if (seeker == null || !seeker.IsAlive || AutoBuilder.AreAllies(seeker.Team, Group))
                            continue;

                        float distance = Vector2.DistanceSquared(seeker.Position, center);
                        if (distance >= seekerDistance) continue;
                        seekerDistance = distance;
                        nearestSeeker = seeker;
                    }

                    if (nearestSeeker != null) {
                        FireAt(null, nearestSeeker, 0f, null, null);
                        attackCooldown = AttackInterval();
                    }
                }
            }

            // Iterating backwards lets RemoveAt drop a finished projectile without skipping the
            // next one. Update returning true marks a projectile for removal.
            for (int i = Projectiles.Count - 1; i >= 0; i--) {
                if (Projectiles[i].Update(gameTime, enemies, blockedCells)) {
                    Projectiles.RemoveAt(i);
                }
            }

            // These helpers run every frame in this fixed order, after targeting, each gating
            // itself by kind or timers.
            UpdateGoldIncome(gameTime);
            UpdateSupport(gameTime);
            UpdateAttack(gameTime);

            if (Kind == StringTable.fb()) {
                EmitEmbers();
            }

            StrikeNearestTarget(gameTime, enemies);

            Stat(gameTime);

            UpdateNeighborCount(gameTime);

            CheckParticleHook(gameTime);

            UpdateTether(gameTime);

            FindLeechTarget(gameTime);

            UpdateTethers(gameTime);

            UpdateDrain(gameTime);

            UpdatePassive(gameTime);

            UpdateBurn(gameTime);

            UpdateRegeneration(gameTime);

            UpdateAura2(gameTime);

            UpdateAura(gameTime);

            UpdateHolyPulse(gameTime);

            PulseKindParticles(gameTime);

            if (Emitter() != null) Emitter().Update(gameTime);

            // Expired effects are removed in the same backwards loop, right after their final
            // update.
            for (int i = Effects.Count - 1; i >= 0; i--) {
                Effects[i].Update(gameTime);
                if (Effects[i].IsExpired) Effects.RemoveAt(i);
            }
        }

        /// <summary>
        /// Returns false for any of thirteen kinds, which keeps those kinds out of passes 1 and 4
        /// and restricts pass 3 for auto teams.
        /// </summary>
        private bool CanAttack() {
            return !(Kind == StringTable.fH()
                || Kind == StringTable.ER()
                || Kind == StringTable.eT()
                || Kind == StringTable.El()
                || Kind == StringTable.HV()
                || Kind == StringTable.eE()
                || Kind == StringTable.ee()
                || Kind == StringTable.EL()
                || Kind == StringTable.ji()
                || Kind == StringTable.Ek()
                || Kind == StringTable.ed()
                || Kind == StringTable.Hu()
                || Kind == StringTable.fc());
        }

        /// <summary>
        /// Every 0.5 s, allied buildings of the same element within EffectiveRange() get the larger
        /// of their bonus and this ScaleBonus. Height 1.1 outlasts the 0.5 s period, so the bonus
        /// does not lapse between pulses while the ally stays in range.
        /// </summary>
        private void UpdateAura(GameTime gameTime) {
            if (Kind != StringTable.ji() || PrimaryElement() == ElementType.None || !HasHealth()) return;
            auraTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (auraTimer < 0.5f) return;
            auraTimer = 0f;
            foreach (Building other in GameSession.GetInstance().BuildingsByCell.Values) {
                if (other == this || !other.HasHealth() || other.IsDefaultType()) continue;
                if (other.PrimaryElement() != PrimaryElement()) continue;
                if (!AutoBuilder.AreAllies(other.Group, Group) || Vector2.Distance(Position, other.Position) > EffectiveRange()) continue;
                other.NatureBonus = Math.Max(other.NatureBonus, ScaleBonus());
                other.Height = 1.1f;
            }
        }

        /// <summary>
        /// Once per second, heals allied buildings within 450 units of Position by Damage() *
        /// NatureBonus, with a minimum of 1. Example: Damage() 200 and NatureBonus 0.15 heal 30.
        /// NatureBonus 0 still heals 1.
        /// </summary>
        private void UpdateHolyPulse(GameTime gameTime) {
            if (!HasSize() || PrimaryElement() != ElementType.Holy || IsDefaultType() || !HasHealth()) return;
            Alpha += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (Alpha < 1f) return;
            Alpha = 0f;

            long healAmount = Math.Max(1, (long)(Damage() * NatureBonus));
            foreach (Building other in GameSession.GetInstance().BuildingsByCell.Values) {
                if (other == this || !other.HasHealth()) continue;
                if (!AutoBuilder.AreAllies(other.Group, Group) || Vector2.Distance(Position, other.Position) > 450f) continue;
                long healed = other.ApplyIncomingDamage(healAmount);
                if (healed > 0)
                    TotalHealing += healed;
            }
        }

        /// <summary>
        /// Uses a strict Lane != Group test rather than AreAllies, so an allied lane with a
        /// different number counts as hostile.
        /// </summary>
        private bool IsHostileProjectile(Enemy enemy) {
            if (enemy == null || !enemy.IsAlive()) return false;
            return enemy.Lane != Group;
        }

        public void UpdatePassive(GameTime gameTime) {
            if (Kind == StringTable.hP()) {
                HasHealth();
            }
        }

        /// <summary>
        /// Once per second, heals itself by ComputeSurvivability() * 0.0005 * Level2, with a
        /// minimum of 2. Example: survivability 10000 and Level2 3 give 15.
        /// </summary>
        public void UpdateBurn(GameTime gameTime) {
            if (Kind != StringTable.El() || !HasHealth()) return;

            burnTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (burnTimer >= 1f) {
                burnTimer = 0f;
                float rate = 0.0005f * Level2;
                long amount = (long)(ComputeSurvivability() * rate);
                amount = Math.Max(amount, 2);
                long healed = ApplyIncomingDamage(amount);
                if (healed > 0) {
                    Vector2 position = GetCenter();
                    GameSession.GetInstance().GetParticleSystem().SpawnUpwardParticles(position, 3, Color.IndianRed, 1.5f, 1f);
                    FloatingTextManager.Show($"{CurrentIndex}{StringTable.ahd()}", $"{StringTable.bm()}{healed}", position + new Vector2(0, -20), Color.LightGreen, false, false, null, false, false, 1f, false, 0f);
                }
            }
        }

        /// <summary>
        /// Counters maps each nearby building's CurrentIndex to its last seen armor. The first
        /// sighting only records a baseline; later drops in armor are added to BonusValue.
        /// </summary>
        public void UpdateDrain(GameTime gameTime) {
            if (Kind != StringTable.JZ() || !HasHealth()) return;

            foreach (Building other in GameSession.GetInstance().BuildingsByCell.Values) {
                if (other == null || !other.HasHealth()) continue;
                if (Vector2.Distance(Position, other.Position) > AttackRange()) continue;
                int previousArmor;
                if (!Counters.TryGetValue(other.CurrentIndex, out previousArmor))
                    Counters[other.CurrentIndex] = other.ArmorValue();
                else {
                    if (other.ArmorValue() < previousArmor) {
                        int lost = previousArmor - other.ArmorValue();
                        if (lost > 0) BonusValue += lost;
                    }
                    Counters[other.CurrentIndex] = other.ArmorValue();
                }
            }

            // Once per second, ids of dead buildings are pruned from Counters, using activeIds and
            // recycledIds as reused sets.
            elevation += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (elevation >= 1f) {
                elevation = 0;
                var aliveIds = activeIds;

                aliveIds.Clear();
                foreach (var building in GameSession.GetInstance().BuildingsByCell.Values) {
                    if (building != null && building.HasHealth()) aliveIds.Add(building.CurrentIndex);
                }

                var staleIds = recycledIds;
                staleIds.Clear();
                foreach (var id in Counters.Keys)
                    if (!aliveIds.Contains(id)) staleIds.Add(id);
                for (int i = 0; i < staleIds.Count; i++)
                    Counters.Remove(staleIds[i]);

                // Buildings of any group, this one included, gain 3 armor only while armor <=
                // Damage2() - 3, so armor never passes Damage2(). Example: cap 20 lifts armor 17
                // to 20 but skips 18.
                foreach (var other in GameSession.GetInstance().BuildingsByCell.Values) {
                    if (!other.HasHealth()) continue;
                    if (Vector2.Distance(Position, other.Position) > AttackRange()) continue;
                    if (other.ArmorValue() > other.Damage2() - 3) continue;
                    other.ArmorValue(other.ArmorValue() + 3);
                }
            }

            depth += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Every 30 seconds, the drained total and all baselines are discarded.
            if (depth >= 30f) {
                depth = 0;
                BonusValue = 0;
                Counters.Clear();
            }
        }

        /// <summary>
        /// Lane counts upgrades and feeds the percentage in ApplyBonusGain.
        /// </summary>
        public void AddUpgrade() {
            Lane++;
            Vector2 position = GetCenter();
            GameSession.GetInstance().GetParticleSystem().SpawnUpwardParticles(position, 10, Color.SkyBlue, 2.0f, 1.0f);
            FloatingTextManager.Show($"{CurrentIndex}{StringTable.ahE()}", StringTable.ahe(), position + new Vector2(0, -30), Color.Cyan, false, false, null, false, false, 1f, false, 0f);
        }

        /// <summary>
        /// Called with the damage dealt to a target. Heals by dealt * Level2/100 * Lane/100: Level2
        /// 50 and Lane 20 give 0.1, so 300 dealt heals 30.
        /// </summary>
        public void ApplyBonusGain(long damageTaken) {
            if (Kind != StringTable.hP() || damageTaken <= 0 || Lane <= 0) return;

            double ratio = Level2 / 100.0 * (Lane / 100.0);
            long amount = (long)(damageTaken * ratio);
            if (amount <= 0) return;

            long healed = ApplyIncomingDamage(amount);
            if (healed > 0) {
                FloatingTextManager.Show($"{CurrentIndex}{StringTable.ahF()}", $"{StringTable.bm()}{healed}", GetAnchorPoint() + new Vector2(0, -40), Color.CornflowerBlue, false, false, null, false, false, 1f, false, 0f);
                // The healed amount is also queued as pending gold for this tile through the
                // active dialog, if one exists.
                GameSession.GetInstance().ActiveDialog?.AddPendingGold(TilePoint(), healed);
            }
        }
    }
}
