/*
 * Keeps a static set of companion spirits, one per qualifying item in the player's Abilities, plus
 * a list of decorative halos built from an id signature. UpdateOrbitals runs each frame with
 * elapsed seconds. It advances the shared clock, brings the spirits in line with the Abilities
 * list, and moves each spirit along a rotating ring with spring-follow and pairwise spacing. It
 * also emits wake particles, pushes item-derived stats into each spirit's Building and fires heal,
 * restore or attack casts. UpdateHaloPositions moves the halos on the same clock and sets
 * halosActive, which the three Draw methods read, so updates belong before the draws in a frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

// Companion spirits summoned from equipped items: they trail the player, leave a
// glowing wake and act on their own (healing, restoring or attacking).
namespace App.Rendering
{
    /// <summary>
    /// All state is static and shared: the spirit and halo lists, the clock, and the per-id and
    /// per-texture caches live for the life of the process.
    /// </summary>
    internal static class OrbitalEffects
    {
        /// <summary>
        /// Ring radius in world units for spirits; the halo ring uses the same 240 as a literal.
        /// </summary>
        private const float OrbitRadius = 240f;
        /// <summary>
        /// Radians per second of clock added to each ring angle; at 0.35 a full turn takes 2π/0.35,
        /// about 18 seconds.
        /// </summary>
        private const float OrbitSpeed = 0.35f;

        // ---------------------------------------------------------------
        // Follow spirits
        // ---------------------------------------------------------------
        private const float FollowRate = 5f;
        // Snap straight to the target point past this distance.
        private const float SnapDistance = 1800f;
        // Minimum gap kept between spirits.
        private const float MinSpacing = 110f;
        // How far above its position a spirit's body hovers.
        private const float HoverHeight = 74f;
        /// <summary>
        /// Seconds accumulated by UpdateOrbitals, and only while a layout is active. It drives ring
        /// rotation, hover bob, light pulse and the GameTime handed to each spirit's Building, so
        /// halos and draws freeze when it stops.
        /// </summary>
        private static float clock;
        // Whether the halos travel with the hero this frame.
        private static bool halosActive;
        /// <summary>
        /// Caps the ids written by BuildInventorySignature and the halos built by LoadHalos;
        /// UpdateOrbitals adds a spirit for each qualifying item without consulting it.
        /// </summary>
        private const int MaxSpirits = 12;

        // Returns the texture with everything outside its inscribed circle faded to
        // transparent. Cached per texture.
        private static Texture2D GetFadedTexture(Texture2D source)
        {
            // Null input returns null; both draw callers fall back with ?? to the original
            // texture.
            if (source == null)
            {
                return null;
            }
            if (fadedTextures.TryGetValue(source, out Texture2D cached))
            {
                return cached;
            }
            // Non-Color formats are cached as themselves, so the format check and GetData are
            // skipped on later calls.
            if (source.Format != SurfaceFormat.Color)
            {
                // Compressed/packed source — can't edit pixels in place; leave it alone.
                fadedTextures[source] = source;
                return source;
            }
            Color[] pixels = new Color[source.Width * source.Height];
            source.GetData<Color>(pixels);
            // Centre uses (size-1)/2 so it falls between the two middle pixels on even sizes: a
            // 64×64 icon gives centre 31.5 and radius 32.
            float centerX = (source.Width - 1) / 2f;
            float centerY = (source.Height - 1) / 2f;
            float radius = Math.Min(source.Width, source.Height) / 2f;
            // Circular radial fade: full opacity inside, fading to fully transparent
            // over the outermost 1.5 pixels of the circle.
            for (int y = 0; y < source.Height; y++)
            {
                for (int x = 0; x < source.Width; x++)
                {
                    float distance = (float)Math.Sqrt((x - centerX) * (x - centerX) + (y - centerY) * (y - centerY));
                    // With radius 32, pixels closer than 30.5 keep their colour untouched.
                    if (distance <= radius - 1.5f)
                    {
                        continue;
                    }
                    int pixel = (y * source.Width) + x;
                    // Colour is multiplied on all four channels, alpha included. At distance 31
                    // the factor is (32-31)/1.5 ≈ 0.67, and from 32 outward, including the corners
                    // at about 44.5, the pixel is transparent.
                    pixels[pixel] = distance >= radius ? Color.Transparent : pixels[pixel] * ((radius - distance) / 1.5f);
                }
            }
            // The faded copy is created on the source's device and kept in fadedTextures keyed by
            // the source, so each icon is processed once.
            Texture2D faded = new Texture2D(source.GraphicsDevice, source.Width, source.Height);
            faded.SetData<Color>(pixels);
            fadedTextures[source] = faded;
            return faded;
        }

        // The cached definition for an id, or null when unknown/unset.
        public static Building FindMonster(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            // Whatever Building.Create returns is stored under the id, so later lookups skip
            // Create and every caller shares the same instance.
            if (!monsterCache.TryGetValue(id, out var monster))
            {
                monster = global::App.Rendering.Building.Create(id);
                monsterCache[id] = monster;
            }
            return monster;
        }

        /// <summary>
        /// Null item yields null Tags, so FindMonster returns null and the damage is 1.
        /// </summary>
        public static long ComputeOrbitalDamage(global::Items.ItemDefinition item)
        {
            Building monster = FindMonster(item?.Tags);
            if (monster == null)
            {
                return 1L;
            }
            // A missing loot entry counts as value 500 in both formulas below.
            global::Hud.LootTable.LootEntry entry = global::Hud.LootTable.FindEntry(item.Tags);
            // Monster scale is floored at 0.15 so a tiny or zero scale still deals some damage.
            float scale = Math.Max(0.15f, monster.Scale);
            global::Core.Caster caster = global::Core.GameSession.GetInstance()?.GetCurrentScreen();
            if (caster == null)
            {
                // Without a current screen: 10 + 500×0.004 = 12 base, times scale 1 gives 12.
                float baseDamage = 10f + (entry != null ? entry.Value : 500) * 0.004f;
                return Math.Max(1L, (long)(baseDamage * scale));
            }
            // With a caster: 0.25 + 500×0.00008 = 0.29, so GetEndTicks 1000 at scale 1 gives 290;
            // the result is at least 1.
            float factor = 0.25f + (entry != null ? entry.Value : 500) * 0.00008f;
            return Math.Max(1L, (long)(caster.GetEndTicks() * factor * scale));
        }

        public static long ComputeCriticalDamage(global::Items.ItemDefinition item)
        {
            // Dereferences item, so it needs a non-null item. Example: base 290 with MaxDamage 0.5
            // and Speed 0.25 gives 290×1.75 = 507.5, truncated to 507.
            return Math.Max(1L, (long)(ComputeOrbitalDamage(item) * (1d + item.MaxDamage + item.Speed)));
        }

        public static float GetItemDamageMultiplier(global::Items.ItemDefinition item)
        {
            Building monster = FindMonster(item?.Tags);
            if (monster == null)
            {
                return 1f;
            }
            // Scale divided by 1 + MinDamage + inventory bonus, floored at 0.15. Scale 1,
            // MinDamage 0.2 and bonus 0.3 give 1/1.5 ≈ 0.67, so a larger bonus lowers this value.
            return Math.Max(0.15f, monster.Scale / (1f + item.MinDamage + GetInventoryBonus()));
        }

        public static float GetInventoryBonus()
        {
            global::Core.Caster caster = global::Core.GameSession.GetInstance()?.GetCurrentScreen();
            if (caster == null)
            {
                return 0f;
            }
            int count = caster.CountTrait(EvvaBex.ItemTrait.FamiliarBond);
            if (count <= 0)
            {
                return 0f;
            }
            // Each FamiliarBond trait adds 0.15×radius but at most 1. Two traits at radius 3 give
            // min(2, 0.9) = 0.9, and at radius 10 give min(2, 3) = 2.
            return Math.Min(1f * count, 0.15f * count * caster.GetRadius());
        }

        public static float GetCoverage(global::Items.ItemDefinition item)
        {
            Building monster = FindMonster(item?.Tags);
            if (monster == null)
            {
                return 0f;
            }
            // Monster Speed() plus item Value, clamped to [0, 1]; unknown ids give 0.
            return MathHelper.Clamp(monster.Speed() + item.Value, 0f, 1f);
        }

        // Drop all live spirits.
        public static void ResetSpirits()
        {
            spirits.Clear();
        }

        // The ids of the equipped spirit items, joined by '|' in inventory order and
        // capped at MaxSpirits.
        public static string BuildInventorySignature()
        {
            global::Core.Caster caster = global::Core.GameSession.GetInstance().player;
            if (caster == null)
            {
                // With no player, the result comes from StringTable.t() rather than an empty
                // builder.
                return global::App.Strings.StringTable.t();
            }
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            int count = 0;
            foreach (global::Items.ItemDefinition item in caster.Abilities)
            {
                // Skips null items, items failing HasTags, items with HasTag set and items with
                // empty Tags.
                if (item == null || !item.HasTags || item.HasTag || string.IsNullOrEmpty(item.Tags))
                {
                    continue;
                }
                // Post-increment: the thirteenth qualifying item sees count 12 and stops the loop,
                // so at most 12 ids are joined, for example "a|b|c".
                if (count++ >= MaxSpirits)
                {
                    break;
                }
                if (builder.Length > 0)
                {
                    builder.Append('|');
                }
                builder.Append(item.Tags);
            }
            return builder.ToString();
        }

        public static void LoadHalos(string signature)
        {
            // Cleared first, so a null or empty signature leaves no halos.
            halos.Clear();
            if (string.IsNullOrEmpty(signature))
            {
                return;
            }
            string[] ids = signature.Split('|');
            foreach (string id in ids)
            {
                if (halos.Count >= MaxSpirits)
                {
                    break;
                }
                // Ids without a loot entry are skipped and do not count toward the MaxSpirits cap.
                var entry = global::Hud.LootTable.FindEntry(id);
                if (entry == null)
                {
                    continue;
                }
                Texture2D icon = null;
                // Exceptions from the icon factory are swallowed; the halo is still added with a
                // null texture and draws as glow only.
                try
                {
                    icon = entry.IconFactory?.Invoke();
                }
                catch
                {
                }
                Building monster = FindMonster(id);
                halos.Add(new OrbitalHalo
                {
                    Texture = icon,
                    Tint = monster != null ? global::Core.ElementSpread.ElementColor(monster.PrimaryElement()) : Color.White,
                    Anchor = new Vector2(float.MinValue, float.MinValue),
                    PhaseOffset = (float)random.NextDouble() * 6.2831855f
                });
            }
        }

        // Moves the halos around the hero.
        public static void UpdateHaloPositions(float elapsed, global::Core.HeroActor hero)
        {
            // Recomputed every call, so a dead or null hero hides the halos in all three draw
            // passes without clearing the list.
            halosActive = hero != null && !hero.IsDead && halos.Count > 0;
            if (!halosActive)
            {
                return;
            }
            for (int index = 0; index < halos.Count; index++)
            {
                OrbitalHalo halo = halos[index];
                // Halos are spaced 2π/n apart and rotated a further π. With four halos the base
                // angles 0, π/2, π and 3π/2 become π, 3π/2, 2π and 5π/2.
                float angle = (6.2831855f * index / halos.Count) + (clock * OrbitSpeed) + 3.1415927f;
                Vector2 anchor = hero.Position + (new Vector2((float)System.Math.Cos(angle), (float)System.Math.Sin(angle)) * 240f);
                // Beyond 1800 units, for example after the hero teleports, the halo jumps to its
                // ring point.
                if (Vector2.Distance(halo.Anchor, anchor) > SnapDistance)
                {
                    halo.Anchor = anchor;
                }
                else
                {
                    // Easing spring toward the orbit point.
                    halo.Anchor += (anchor - halo.Anchor) * MathHelper.Clamp(elapsed * 5f, 0f, 1f);
                }
            }
        }

        // ---------------------------------------------------------------
        // Follow spirits
        // ---------------------------------------------------------------
        public static void UpdateOrbitals(float elapsed)
        {
            // GetInstance() is dereferenced here without a null check, unlike the damage helpers.
            global::Core.GameSession session = global::Core.GameSession.GetInstance();
            // Spirits are dropped and the clock is frozen while HasActiveLayout() is false.
            if (!session.HasActiveLayout())
            {
                if (spirits.Count > 0)
                {
                    spirits.Clear();
                }
                return;
            }
            // Only advances once a layout is active, so halos and bobbing freeze while it is
            // inactive.
            clock += elapsed;
            global::Core.Caster caster = session.player;
            if (caster == null)
            {
                if (spirits.Count > 0)
                {
                    spirits.Clear();
                }
                return;
            }

            // Cull spirits whose item was removed, then spawn missing ones.
            for (int index = spirits.Count - 1; index >= 0; index--)
            {
                if (!caster.Abilities.Contains(spirits[index].Source))
                {
                    spirits.RemoveAt(index);
                }
            }
            foreach (global::Items.ItemDefinition item in caster.Abilities)
            {
                // Same filter as BuildInventorySignature except that empty Tags are not excluded
                // here.
                if (item == null || !item.HasTags || item.HasTag)
                {
                    continue;
                }
                // Matches by the existing Source, so an item already backed by a spirit is not
                // spawned again.
                bool exists = false;
                foreach (OrbitalSpirit existing in spirits)
                {
                    if (existing.Source == item)
                    {
                        exists = true;
                        break;
                    }
                }
                if (exists)
                {
                    continue;
                }
                // Each spirit gets a fresh Building rather than the cached FindMonster instance,
                // so the per-frame writes below do not touch the cached one read by the damage
                // helpers.
                Building monster = new global::App.Rendering.Building(0, 0, item.Tags, session.GetBuildingTexture(item.Tags), null);
                if (monster == null)
                {
                    continue;
                }
                monster.IsPinned = true;
                monster.IsCollidable = true;
                spirits.Add(new OrbitalSpirit
                {
                    Source = item,
                    Monster = monster,
                    Offset = monster.GetCenter() - monster.Position,
                    Position = caster.Position + new Vector2(random.Next(-60, 61), random.Next(-60, 61)),
                    Phase = (float)random.NextDouble() * 6.2831855f
                });
                session.GetParticleSystem()?.SpawnGlowingSpiralParticles(caster.Position, 10, global::Core.ElementSpread.ElementColor(monster.PrimaryElement()), 1f);
            }
            if (spirits.Count == 0)
            {
                return;
            }

            global::Effects2.EnemySpawner spawner = session.ActiveLevel;
            bool canCast = !caster.IsDead2();
            targets.Clear(); // reused scratch list — avoids a per-frame List allocation
            if (spawner != null)
            {
                foreach (global::Effects2.Enemy enemy in spawner.ActiveEnemies)
                {
                    // Only enemies passing IsAlive() with a negative Lane become targets, both for the
                    // monster update and for the nearest-enemy search.
                    if (enemy != null && enemy.IsAlive() && enemy.Lane < 0)
                    {
                        targets.Add(enemy);
                    }
                }
            }
            // Passes clock as total time and this frame's elapsed as elapsed game time to each
            // Building's Update.
            Microsoft.Xna.Framework.GameTime gameTime = new Microsoft.Xna.Framework.GameTime(
                System.TimeSpan.FromSeconds(clock), System.TimeSpan.FromSeconds(elapsed));

            for (int index = 0; index < spirits.Count; index++)
            {
                OrbitalSpirit spirit = spirits[index];

                // Point on the player's ring, spring-followed.
                float angle = (6.2831855f * index / spirits.Count) + (clock * 0.35f);
                Vector2 anchor = caster.Position + new Vector2((float)System.Math.Cos(angle), (float)System.Math.Sin(angle)) * OrbitRadius;
                if (Vector2.Distance(spirit.Position, anchor) > SnapDistance)
                {
                    spirit.Position = anchor;
                }
                else
                {
                    spirit.Position += (anchor - spirit.Position) * MathHelper.Clamp(elapsed * FollowRate, 0f, 1f);
                }
                // Keep a gap from the spirits ahead of it so several don't stack on one point.
                for (int other = 0; other < index; other++)
                {
                    OrbitalSpirit neighbor = spirits[other];
                    Vector2 offset = spirit.Position - neighbor.Position;
                    float distance = offset.Length();
                    if (distance >= MinSpacing)
                    {
                        continue;
                    }
                    // Coincident spirits have no direction to push along, so they are separated
                    // along +X.
                    Vector2 direction = distance > 0.01f ? offset / distance : new Vector2(1f, 0f);
                    float push = (MinSpacing - distance) * 0.5f;
                    spirit.Position += direction * push;
                    neighbor.Position -= direction * push;
                }
                // Not clamped at zero; a small negative value is harmless because every reader
                // tests Cooldown > 0.
                if (spirit.Cooldown > 0f)
                {
                    spirit.Cooldown -= elapsed;
                }
                spirit.Elapsed += elapsed;

                // Wake particles, two per 0.06 seconds.
                if (spirit.Elapsed >= 0.06f)
                {
                    ParticleSystem particles = session.GetParticleSystem();
                    System.Random rng = session.random;
                    Color baseColor = global::Core.ElementSpread.ElementColor(spirit.Monster.PrimaryElement());
                    Color lightColor = Color.Lerp(baseColor, Color.White, 0.6f);
                    Color darkColor = Color.Lerp(baseColor, Color.Black, 0.4f);
                    float bob = 8f * (float)System.Math.Sin((clock * 2.2f) + spirit.Phase);
                    // Negative height of 74 plus bob places puffs at the hovering body, matching
                    // the draw offset.
                    float height = -(74f + bob);

                    // The timer is drained only when a particle system exists; otherwise Elapsed
                    // keeps growing.
                    while (spirit.Elapsed >= 0.06f && particles != null)
                    {
                        spirit.Elapsed -= 0.06f;
                        for (int puff = 0; puff < 2; puff++)
                        {
                            // Position spread is ±45 on each axis; velocity is ±20 sideways and
                            // 90–200 upward.
                            Vector2 spread = new Vector2(((float)rng.NextDouble() - 0.5f) * 90f,
                                ((float)rng.NextDouble() - 0.5f) * 90f);
                            Vector2 velocity = new Vector2(((float)rng.NextDouble() - 0.5f) * 40f,
                                -90f - ((float)rng.NextDouble() * 110f));
                            // Colour is base half the time and light or dark a quarter each.
                            Color color = rng.NextDouble() < 0.5 ? baseColor
                                : (rng.NextDouble() < 0.5 ? lightColor : darkColor);
                            // Lifetime runs from 0.35 to 0.65 and size from 5 to 11.
                            particles.SpawnCustomParticle(spirit.Position + spread, velocity,
                                0.35f + ((float)rng.NextDouble() * 0.3f), color,
                                5f + ((float)rng.NextDouble() * 6f), 1f, height);
                        }

                        // Alternate glowing sparks with the plain dots.
                        spirit.Alternate = !spirit.Alternate;
                        // Flips once per emission step, so MakeRecentParticlesGlow(1) is called on
                        // every second step.
                        if (spirit.Alternate)
                        {
                            particles.MakeRecentParticlesGlow(1);
                        }
                    }
                }

                spirit.Monster.Position = spirit.Position - spirit.Offset;
                spirit.Monster.OrbitRadius = HoverHeight;
                // Stats are recomputed from the item every frame, so changes to item values or
                // inventory bonus take effect without respawning.
                spirit.Monster.Regen(ComputeCriticalDamage(spirit.Source));
                spirit.Monster.Speed(GetCoverage(spirit.Source));
                spirit.Monster.Scale = GetItemDamageMultiplier(spirit.Source);
                // Rebuilt from every non-null equipped ability each frame, so the list mirrors the
                // current inventory.
                spirit.Monster.Effects2.Clear();
                foreach (global::Items.ItemDefinition equipped in caster.Abilities)
                {
                    if (equipped != null)
                    {
                        spirit.Monster.Effects2.Add(equipped);
                    }
                }
                // targets holds only the filtered enemies; neighborScratch is passed as it stands
                // and is not filled in this class.
                spirit.Monster.Update(gameTime, targets, neighborScratch);

                // Casts need a living caster and a Building reporting IsReloaded.
                if (canCast && spirit.Monster.IsReloaded())
                {
                    float multiplier = GetItemDamageMultiplier(spirit.Source);
                    double bonus = 1d + spirit.Source.MaxDamage + spirit.Source.Speed;
                    // The Kind is compared with StringTable values to choose between the two
                    // support casts and the default attack.
                    if (spirit.Monster.Kind == global::App.Strings.StringTable.ER())
                    {
                        // Support cast: restore the owner's health.
                        if (caster.GetElapsedTicks() < caster.GetSpawnTicks())
                        {
                            // With GetEndTicks 1000 and bonus 1.75 the heal is max(5, 70) = 70.
                            // Multiplier 0.67 then gives 46.
                            double heal = Math.Max(5d, caster.GetEndTicks() * 0.04 * bonus);
                            long amount = Math.Max(1L, (long)(heal * multiplier));
                            caster.AbsorbDamage(amount);
                            session.GetParticleSystem()?.SpawnHealingBoltParticles(spirit.Position, caster.Position, 5, Color.LimeGreen);
                            spirit.Cooldown = 0.15f;
                        }
                        spirit.Monster.ResetReload();
                    }
                    else if (spirit.Monster.Kind == global::App.Strings.StringTable.jC())
                    {
                        // Support cast: restore the owner's other pool.
                        double restore = Math.Max(5d, caster.GetEndTicks() * 0.04 * bonus);
                        long amount = Math.Max(1L, (long)(restore * multiplier));
                        // Cap is GetEndTicks×3×bonus, so 1000 and 1.75 give 5250; the particles
                        // and flash appear only when TryConsumeBarrier returns true.
                        long cap = Math.Max(1L, (long)(caster.GetEndTicks() * 3d * bonus));
                        if (caster.TryConsumeBarrier(amount, cap))
                        {
                            session.GetParticleSystem()?.SpawnHealingBoltParticles(spirit.Position, caster.Position, 4, new Color(150, 210, 255));
                            spirit.Cooldown = 0.15f;
                        }
                        spirit.Monster.ResetReload();
                    }
                    else
                    {
                        // Attack cast: strike the closest enemy in range.
                        global::Effects2.Enemy nearest = null;
                        // Starts at AttackRange, so only enemies strictly closer than the range
                        // can be picked.
                        float nearestDistance = spirit.Monster.AttackRange();
                        for (int candidate = 0; candidate < targets.Count; candidate++)
                        {
                            float distance = Vector2.Distance(targets[candidate].Position, spirit.Position);
                            if (distance < nearestDistance)
                            {
                                nearestDistance = distance;
                                nearest = targets[candidate];
                            }
                        }
                        if (nearest != null)
                        {
                            // Projectile count is read before AttackEnemies and handed to
                            // ChargeProjectiles afterwards.
                            int charge = spirit.Monster.GetProjectileCount();
                            spirit.Monster.AttackEnemies(nearest, targets);
                            spirit.Monster.ChargeProjectiles(charge, HoverHeight);
                            // Reload is reset only if the Building still reports reloaded after
                            // attacking. With no enemy in range nothing resets, and the cast is
                            // retried next frame.
                            if (spirit.Monster.IsReloaded())
                            {
                                spirit.Monster.ResetReload();
                            }
                            Color color = global::Core.ElementSpread.ElementColor(spirit.Monster.PrimaryElement());
                            session.GetParticleSystem()?.SpawnGlowingExplosionParticles(spirit.Monster.GetCenter(), 3, color, 0.5f);
                            // Starts the 0.15-second flash that DrawOrbitals and DrawGlows scale
                            // by.
                            spirit.Cooldown = 0.15f;
                        }
                    }
                }
            }
        }

        // ---------------------------------------------------------------
        // Rendering
        // ---------------------------------------------------------------

        private static Vector2 ToScreen(Vector2 position)
        {
            // Positions pass through unchanged when the isometric grid is disabled.
            if (!global::Effects2.IsoGrid.IsometricEnabled)
            {
                return position;
            }
            return global::Effects2.IsoGrid.WorldToScreen(position.X, position.Y);
        }
        public static void DrawShadows(SpriteBatch spriteBatch)
        {
            // Nothing is drawn when there are no spirits and the halos are inactive.
            if (spirits.Count == 0 && !halosActive)
            {
                return;
            }
            // The glow texture doubles as a soft shadow blob; without it no shadows are drawn.
            Texture2D glow = global::Core.GameSession.GetInstance().textures?.GetTexture29();
            if (glow == null)
            {
                return;
            }
            if (halosActive)
            {
                foreach (OrbitalHalo halo in halos)
                {
                    Vector2 position = ToScreen(halo.Anchor);
                    float bob = 8f * (float)System.Math.Sin((clock * 2.2f) + halo.PhaseOffset);
                    // Bob ranges ±8, so the shadow width runs from 39.2 to 48.8, shrinking as the
                    // body rises.
                    float size = 44f - (bob * 0.6f);
                    // The ellipse is 0.44 of its width tall, and its top sits 0.22 width above the
                    // ground point, which centres it there.
                    spriteBatch.Draw(glow, new Rectangle((int)(position.X - (size / 2f)), (int)(position.Y - (size * 0.22f)), (int)size, (int)(size * 0.44f)),
                        Color.Black * 0.35f);
                }
            }
            foreach (OrbitalSpirit spirit in spirits)
            {
                Vector2 position = ToScreen(spirit.Position);
                float bob = 8f * (float)System.Math.Sin((clock * 2.2f) + spirit.Phase);
                float size = 44f - (bob * 0.6f);
                spriteBatch.Draw(glow, new Rectangle((int)(position.X - (size / 2f)), (int)(position.Y - (size * 0.22f)), (int)size, (int)(size * 0.44f)),
                    Color.Black * 0.35f);
            }
        }
        public static void DrawOrbitals(SpriteBatch spriteBatch)
        {
            if (spirits.Count == 0 && !halosActive)
            {
                return;
            }
            Texture2D glow = global::Core.GameSession.GetInstance().textures?.GetTexture29();
            if (halosActive)
            {
                foreach (OrbitalHalo halo in halos)
                {
                    Vector2 screen = ToScreen(halo.Anchor);
                    float bob = 8f * (float)System.Math.Sin((clock * 2.2f) + halo.PhaseOffset);
                    // Body centre is lifted 74 plus bob above the ground point, the same height
                    // the wake particles use.
                    Vector2 center = screen + new Vector2(0f, -74f - bob);
                    if (glow != null)
                    {
                        // Two stacked glow discs, 84 and 58 pixels, tinted faintly by element
                        // colour.
                        spriteBatch.Draw(glow, new Rectangle((int)center.X - 42, (int)center.Y - 42, 84, 84), halo.Tint * 0.08f);
                        spriteBatch.Draw(glow, new Rectangle((int)center.X - 29, (int)center.Y - 29, 58, 58),
                            Color.Lerp(halo.Tint, Color.White, 0.3f) * 0.06f);
                    }
                    if (halo.Texture != null)
                    {
                        Texture2D icon = GetFadedTexture(halo.Texture) ?? halo.Texture;
                        spriteBatch.Draw(icon, new Rectangle((int)center.X - 32, (int)center.Y - 32, 64, 64), Color.White);
                    }
                }
            }
            foreach (OrbitalSpirit spirit in spirits)
            {
                Vector2 screen = ToScreen(spirit.Position);
                float bob = 8f * (float)System.Math.Sin((clock * 2.2f) + spirit.Phase);
                Vector2 center = screen + new Vector2(0f, -74f - bob);
                Color tint = global::Core.ElementSpread.ElementColor(spirit.Monster.PrimaryElement());
                if (glow != null)
                {
                    // Flash is 1 right after a cast and falls to 0 as Cooldown runs out, so the
                    // outer glow grows from 84 to 94 pixels.
                    float flash = spirit.Cooldown > 0f ? spirit.Cooldown / 0.15f : 0f;
                    int outer = (int)(84f + (10f * flash));
                    spriteBatch.Draw(glow, new Rectangle((int)center.X - outer / 2, (int)center.Y - outer / 2, outer, outer), tint * (0.08f + (0.1f * flash)));
                    int inner = (int)(58f + (8f * flash));
                    spriteBatch.Draw(glow, new Rectangle((int)center.X - inner / 2, (int)center.Y - inner / 2, inner, inner),
                        Color.Lerp(tint, Color.White, 0.3f) * (0.06f + (0.08f * flash)));
                }
                if (spirit.Source.Icon != null)
                {
                    Texture2D icon = GetFadedTexture(spirit.Source.Icon) ?? spirit.Source.Icon;
                    spriteBatch.Draw(icon, new Rectangle((int)center.X - 32, (int)center.Y - 32, 64, 64), Color.White);
                }
            }
            // Buildings are drawn in a separate pass after every glow and icon, so they layer
            // above all of them.
            foreach (OrbitalSpirit spirit in spirits)
            {
                spirit.Monster.Draw(spriteBatch);
            }
        }

        // The light each halo and spirit casts, flaring after a cast.
        public static void DrawGlows(global::Effects2.LightRenderer lights)
        {
            if (halosActive)
            {
                foreach (OrbitalHalo halo in halos)
                {
                    // Pulse oscillates between 0.7 and 1.0, scaling both radius and intensity.
                    float pulse = 0.85f + (0.15f * (float)System.Math.Sin((clock * 9f) + (halo.PhaseOffset * 3f)));
                    lights.AddLight(halo.Anchor, 300f * pulse, halo.Tint, 0.6f * pulse);
                }
            }
            foreach (OrbitalSpirit spirit in spirits)
            {
                Color tint = global::Core.ElementSpread.ElementColor(spirit.Monster.PrimaryElement());
                float flash = spirit.Cooldown > 0f ? spirit.Cooldown / 0.15f : 0f;
                float pulse = 0.85f + (0.15f * (float)System.Math.Sin((clock * 9f) + (spirit.Phase * 3f)));
                // World positions are passed without ToScreen. Right after a cast the radius is up
                // to 460×pulse and the intensity up to 0.95×pulse.
                lights.AddLight(spirit.Position, (300f + (160f * flash)) * pulse, tint, (0.6f + (0.35f * flash)) * pulse);
            }
        }

        /// <summary>
        /// Live spirits; list order fixes each spirit's ring slot and the spacing pass order.
        /// </summary>
        private static readonly List<OrbitalSpirit> spirits = new List<OrbitalSpirit>();
        /// <summary>
        /// Per-frame enemy list, cleared and refilled in UpdateOrbitals.
        /// </summary>
        private static readonly List<global::Effects2.Enemy> targets = new List<global::Effects2.Enemy>();
        private static readonly Dictionary<Point, Rectangle> neighborScratch = new Dictionary<Point, Rectangle>();
        /// <summary>
        /// Used for spawn jitter and phases; wake particles use the session's random instead.
        /// </summary>
        private static readonly Random random = new Random();
        private static readonly Dictionary<string, Building> monsterCache = new Dictionary<string, Building>();
        private static readonly Dictionary<Texture2D, Texture2D> fadedTextures = new Dictionary<Texture2D, Texture2D>();
        private static readonly List<OrbitalHalo> halos = new List<OrbitalHalo>();

        /// <summary>
        /// Per-item companion: its Building, trail point and timers, all mutated in place by
        /// UpdateOrbitals.
        /// </summary>
        private sealed class OrbitalSpirit
        {
            public global::Items.ItemDefinition Source;
            public Building Monster;
            /// <summary>
            /// Building centre minus position, captured at spawn.
            /// </summary>
            public Vector2 Offset;
            public Vector2 Position;      // trail position
            public float Phase;     // personal hover phase
            public float Cooldown;       // cast-flash timer
            public float Elapsed;   // wake particle timer
            public bool Alternate;      // glow alternation
        }

        /// <summary>
        /// Decorative orbiter with no Building and no casting; it is only moved and drawn.
        /// </summary>
        private sealed class OrbitalHalo
        {
            public Texture2D Texture;
            public Color Tint;
            public Vector2 Anchor;
            public float PhaseOffset;
        }
    }
}
