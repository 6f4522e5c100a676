/*
 * Rebuilds an inventory item from its saved record, feeds every light source for the current frame
 * into the camera's light renderer, and runs a timed fade banner that changes the biome at its
 * midpoint. The banner is driven by one shared timer, LastAlpha, plus the bannerShown flag.
 * ResetState sets the timer to 0, which starts the banner. AdvanceBanner then counts it up,
 * switches the biome once at 1.5 seconds, and parks the timer at -1 after 3 seconds. DrawBanner2
 * turns that same timer into the fade, so both do nothing while it is negative.
 */
namespace Core;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using App.Rendering;
using App.Strings;
using EvvaBex;
using EvvaBex.Interfaces;
using EvvaBex.SaveLoad;
using Effects2;
using Hud;
using Items;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Enemy = Effects2.Enemy;
using BossController = App.Rendering.BossController;

public partial class GameSession : Game
{
    /// <summary>
    /// Returns null for a null record. The icon comes from the loot-table entry for the record's
    /// tower type, then from the texture list by IconIndex, and is otherwise left null.
    /// </summary>
    internal global::Items.ItemDefinition BuildItem(RoguelikeSavedItem savedItem)
    {
        // The filter carries the saved record into the pool searches further down, whose
        // predicates are methods of this filter.
        var filter = new AbilityFilter();
        filter.savedItem = savedItem;
        if (filter.savedItem == null)
        {
            return null;
        }

        Texture2D icon = null;
        if (!string.IsNullOrEmpty(savedItem.TowerType))
        {
            // A missing entry or a missing icon factory leaves icon null, so the index lookup
            // below still gets a chance.
            icon = LootTable.FindEntry(savedItem.TowerType)?.IconFactory?.Invoke();
        }

        if (icon is null)
        {
            List<Texture2D> icons = textures.GetTextureList();
            // A negative or out-of-range index leaves the item with no icon instead of throwing.
            if (savedItem.IconIndex >= 0 && savedItem.IconIndex < icons.Count)
            {
                icon = icons[savedItem.IconIndex];
            }
        }

        // The stored number is cast straight to the rarity enum; no range check is made here.
        var itemRarity = (rarity)savedItem.Rarity;
        // A missing name falls back to the default item name, and non-printable characters are
        // stripped either way.
        var item = new global::Items.ItemDefinition(savedItem.ItemId, StripNonPrintable(savedItem.Name ?? StringTable.DefaultItemName()), itemRarity,
            savedItem.Damage, icon, savedItem.Crit, savedItem.Armor, savedItem.Health, savedItem.AttackSpeed, savedItem.ManaCost,
            savedItem.Cooldown, null, null, null, savedItem.DamagePct, savedItem.HealthPct, savedItem.DoTPct);
        item.Sockets = ItemFactory.CreateSeed();
        item.Charges = savedItem.IconIndex;
        item.Sharpness = savedItem.AbilityPct;
        // The saved trait is passed through ValidateTrait together with the rarity, rather than
        // being assigned directly.
        item.Traits = TraitUtility.ValidateTrait((ItemTrait)savedItem.Trait, itemRarity);
        item.Effect = global::Items.ItemDefinition.GradeFromByte(savedItem.Curse);
        item.Element = ElementalEffects.ToElementType(savedItem.Element);
        item.Rank = savedItem.WaveLevel;
        // An empty tower type is stored as null, so later code only has to test for null.
        item.Tags = string.IsNullOrEmpty(savedItem.TowerType) ? null : savedItem.TowerType;

        // An ability is restored only when the id is non-negative and a name is present. Otherwise
        // a non-empty description becomes the subtitle instead.
        if (savedItem.AbilityId >= 0 && !string.IsNullOrEmpty(savedItem.AbilityName))
        {
            Callback ability = null;
            // The pools are searched in order: consumables, then the fallback pool, then
            // treasures, and the first match wins. When nothing matches, FirstOrDefault returns a
            // default tuple whose Item1 is null. Only a consumable match sets IsEnabled.
            var consumable = ItemFactory.ConsumablePool.FirstOrDefault(filter.MatchesAbility);
            if (consumable.Item1 != null)
            {
                ability = consumable.Item1.Invoke();
                item.IsEnabled = true;
            }
            else
            {
                var spell = ItemFactory.FallbackPool.FirstOrDefault(filter.MatchesAbilityAlt);
                if (spell.Item1 != null)
                {
                    ability = spell.Item1.Invoke();
                }
                else
                {
                    var other = ItemFactory.TreasurePool.FirstOrDefault(filter.MatchesAbility);
                    if (other.Item1 != null)
                    {
                        ability = other.Item1.Invoke();
                    }
                }
            }

            // Configure runs even when no pool matched, so the item keeps its saved name and
            // description with a null callback.
            item.Configure(ability, savedItem.AbilityName, savedItem.Description);
            // These three fields are set from AbilityId, ManaCost and Cooldown only on the ability
            // path.
            item.MaxCharges = savedItem.AbilityId;
            item.Tier = savedItem.ManaCost;
            item.Radius = savedItem.Cooldown;
        }
        else if (!string.IsNullOrEmpty(savedItem.Description))
        {
            item.Subtitle = savedItem.Description;
        }

        return item;
    }

    /// <summary>
    /// Adds all world, effect, enemy and building lights for one frame to the camera's
    /// LightRenderer, using elapsed time so that pulses stay continuous from frame to frame.
    /// </summary>
    private void DrawLighting()
    {
        LightRenderer lights = GetCamera();
        int tileSize = Grid.GetTileSize();
        float time = (float)GetElapsedTime().TotalSeconds;
        // dim is 0.35 while CanPlace is true. It scales the size and intensity of the tile, floor,
        // overlay, ward and hazard lights, but not the player, hero or effect lights.
        float dim = CanPlace ? 0.35f : 1f;

        // Uses blue when the grid is dirty and orange otherwise. An ambient grid overrides this
        // for Ice and Desert and keeps it for any other biome.
        Color solidColor = Grid.GetIsDirty() ? new Color(95, 165, 255) : new Color(255, 150, 60);
        if (Grid.IsAmbient())
        {
            solidColor = Grid.Biome switch
            {
                RoguelikeBiome.Ice => new Color(120, 190, 255),
                RoguelikeBiome.Desert => new Color(210, 120, 255),
                _ => solidColor
            };
        }

        foreach (Point cell in Grid.GetSolidCells())
        {
            var center = new Vector2(cell.X * tileSize + tileSize / 2f, cell.Y * tileSize + tileSize / 2f);
            // Phase is a per-cell hash so neighbouring tiles do not flicker together. For cell
            // (2,1): 146 + 131 = 277, and 277 % 37 = 18.
            float phase = (cell.X * 73 + cell.Y * 131) % 37;
            // The product of the two sines stays within [-1, 1], so flicker stays within 0.93 to
            // 1.07 and breathe within 0.96 to 1.04.
            float flicker = 1f + 0.07f * MathF.Sin(time * 6.3f + phase) * MathF.Sin(time * 2.7f + phase * 1.7f);
            float breathe = 1f + 0.04f * MathF.Sin(time * 4.1f + phase);
            // Each solid cell gets a wide light tinted 18% toward white and a tighter one tinted
            // 40%.
            lights.AddLight(center, 1850f * breathe * dim, Color.Lerp(solidColor, Color.White, 0.18f), 0.97f * flicker * dim);
            lights.AddLight(center, 500f * breathe * dim, Color.Lerp(solidColor, Color.White, 0.4f), flicker * dim);
        }

        if (HasActiveLayout())
        {
            // The aura only appears while editing a special biome. It pulses by ±15%, and its two
            // sizes never drop below 1500 and 700, however small ComputeAuraRadius is.
            if (BiomeData.IsSpecial && Grid.IsEditing())
            {
                float pulse = 1f + 0.15f * MathF.Sin(time * 1.3f);
                float auraRadius = AmbientEffects.ComputeAuraRadius();
                lights.AddLight(Grid.GetOrigin(), Math.Max(1500f, auraRadius * 1.3f) * pulse, new Color(150, 80, 255), 0.85f);
                lights.AddLight(Grid.GetOrigin(), Math.Max(700f, auraRadius * 0.7f) * pulse, new Color(205, 160, 255), 0.9f);
            }

            IReadOnlyList<(Point, int, float)> emitters = Grid.LightEmitters;
            if (emitters.Count > 0)
            {
                // The emitter style is chosen in this order: no modifiers, then Radiant, then
                // Void, and otherwise by biome, with the base colour blended toward the modifier's
                // PrimaryColor.
                Modifiers modifiers = BiomeData.CurrentBiome;
                (Color Color, float Threshold, float Speed, float Amplitude, float Intensity) style;
                if (modifiers == null)
                {
                    style = (new Color(255, 190, 110), -0.25f, 5.3f, 0.1f, 0.8f);
                }
                else if (modifiers.Behavior == BiomeKind.Radiant)
                {
                    style = (new Color(255, 225, 140), -0.7f, 2f, 0.05f, 0.85f);
                }
                else if (modifiers.Behavior == BiomeKind.Void)
                {
                    style = (new Color(185, 110, 255), 0.45f, 1.1f, 0.3f, 0.9f);
                }
                else
                {
                    style = modifiers.Biome switch
                    {
                        RoguelikeBiome.Lava => (Color.Lerp(new Color(255, 150, 60), modifiers.PrimaryColor, 0.35f), -0.35f, 7.5f, 0.22f, 0.85f),
                        RoguelikeBiome.Ice => (Color.Lerp(new Color(170, 215, 255), modifiers.PrimaryColor, 0.4f), -0.3f, 1.4f, 0.12f, 0.8f),
                        RoguelikeBiome.Water => (Color.Lerp(new Color(255, 205, 130), modifiers.PrimaryColor, 0.3f), -0.4f, 2.6f, 0.15f, 0.8f),
                        _ => (Color.Lerp(new Color(255, 185, 95), modifiers.PrimaryColor, 0.25f), -0.25f, 3.2f, 0.08f, 0.8f)
                    };
                }

                for (int i = 0; i < emitters.Count; i++)
                {
                    var emitter = emitters[i];
                    Point cell = emitter.Item1;
                    float strength = emitter.Item3;
                    float seed = cell.X * 7.13f + cell.Y * 3.71f;
                    // A slow sine with a period of about 28.6 seconds gates each emitter on and
                    // off. With a threshold of -0.7 an emitter is lit about three quarters of the
                    // time. With 0.45 it is lit about a third of the time.
                    if (MathF.Sin(time * 0.22f + seed) < style.Threshold)
                    {
                        continue;
                    }

                    float pulse = 1f + style.Amplitude * MathF.Sin(time * style.Speed + seed * 2.1f);
                    var center = new Vector2(cell.X * tileSize + tileSize / 2f, cell.Y * tileSize + tileSize / 2f);
                    // The size is normalised so that a strength of 0.65 gives 170; a strength of
                    // 1.3 doubles it to 340.
                    lights.AddLight(center, 170f * pulse * (strength / 0.65f), style.Color, style.Intensity);
                }
            }

            if (Grid.IsEditing())
            {
                Vector2 offset = Grid.GetOffset2();
                // These sizes scale with tile size; with 32-pixel tiles they are 464 and 224.
                lights.AddLight(offset, 14.5f * tileSize, new Color(255, 218, 170), 0.55f);
                lights.AddLight(offset, 7f * tileSize, new Color(255, 232, 195), 0.5f);
            }

            var floorColor = new Color(215, 225, 255);
            foreach (Point cell in Grid.GetFloorTextures().Keys)
            {
                var center = new Vector2(cell.X * tileSize + tileSize / 2f, cell.Y * tileSize + tileSize / 2f);
                float phase = (cell.X * 59 + cell.Y * 97) % 31;
                float pulse = 1f + 0.08f * MathF.Sin(time * 1.9f + phase);
                lights.AddLight(center, 560f * pulse * dim, floorColor, 0.85f * dim);
                lights.AddLight(center, 260f * pulse * dim, Color.Lerp(floorColor, Color.White, 0.45f), 0.9f * dim);
            }

            // The ward glow follows the player, or FallbackScreen when there is no player, and
            // only while at least one MoonlitWard trait is counted.
            Caster caster = player ?? FallbackScreen;
            if (caster != null && caster.CountTrait(ItemTrait.MoonlitWard) > 0)
            {
                float pulse = 1f + 0.08f * MathF.Sin(time * 2.3f);
                lights.AddLight(caster.Position, 560f * pulse * dim, floorColor, 0.9f * dim);
                lights.AddLight(caster.Position, 240f * pulse * dim, Color.Lerp(floorColor, Color.White, 0.5f), 0.95f * dim);
            }

            Color overlayColor = Color.Lerp(new Color(255, 220, 140), BiomeData.AccentColor, 0.75f);
            // Motes need the particle batch, a non-interactive state and a camera. The visible
            // bounds are read once here rather than once per overlay entry.
            bool spawnOverlayMotes = ParticleBatch.IsAvailable && !IsInteractive() && Camera2 != null;
            Rectangle overlayBounds = spawnOverlayMotes ? Camera2.GetVisibleBounds() : default;
            foreach (var entry in Grid.OverlayEntries)
            {
                Point cell = entry.Key;
                var center = new Vector2(cell.X * tileSize + tileSize / 2f, cell.Y * tileSize + tileSize / 2f);
                float phase = (cell.X * 53 + cell.Y * 89) % 29;
                // Entries with Item3 false get a light only when their colour Item4 has non-zero
                // alpha. Entries with Item3 true get the shared overlay colour plus a 4% chance of
                // a mote on each call.
                if (!entry.Value.Item3)
                {
                    if (entry.Value.Item4.A != 0)
                    {
                        float pulse = 1f + 0.12f * MathF.Sin(time * 2.3f + phase * 1.7f);
                        Color tint = Color.Lerp(entry.Value.Item4, BiomeData.AccentColor, 0.5f);
                        lights.AddLight(center, 800f * pulse * dim, tint, 0.85f * dim);
                        lights.AddLight(center, 320f * pulse * dim, Color.Lerp(tint, Color.White, 0.35f), 0.95f * dim);
                    }
                }
                else
                {
                    float pulse = 1f + 0.1f * MathF.Sin(time * 1.4f + phase);
                    lights.AddLight(center, 620f * pulse * dim, overlayColor, 0.8f * dim);
                    lights.AddLight(center, 280f * pulse * dim, Color.Lerp(overlayColor, Color.White, 0.4f), 0.85f * dim);
                    if (spawnOverlayMotes && random.NextDouble() < 0.04)
                    {
                        // The bounds test uses the isometric world position when isometric mode is
                        // on, while the mote itself is placed around the flat tile centre.
                        Vector2 screenPosition = IsoGrid.IsometricEnabled ? IsoGrid.TileCenterToWorld(cell.X, cell.Y) : center;
                        if (overlayBounds.Contains((int)screenPosition.X, (int)screenPosition.Y))
                        {
                            ParticleBatch.AddSprite(
                                center + new Vector2(((float)random.NextDouble() - 0.5f) * tileSize * 1.6f, ((float)random.NextDouble() - 0.5f) * tileSize * 1.6f),
                                new Vector2(((float)random.NextDouble() - 0.5f) * 20f, -(25f + (float)random.NextDouble() * 40f)),
                                -6f,
                                2f + (float)random.NextDouble() * 2.5f,
                                5f + (float)random.NextDouble() * 4.5f,
                                ((float)random.NextDouble() - 0.5f) * 3f,
                                new Color(255, 236, 150),
                                new Color(110, 200, 130));
                        }
                    }
                }
            }
        }

        var hazardColor = new Color(255, 95, 30);
        // Special grids first pick a colour by biome, and a RimColor on the current modifiers then
        // overrides it.
        if (Grid.IsSpecial())
        {
            hazardColor = Grid.Biome switch
            {
                RoguelikeBiome.Ice => new Color(80, 160, 255),
                RoguelikeBiome.Desert => new Color(170, 85, 255),
                RoguelikeBiome.Water => new Color(60, 165, 175),
                _ => hazardColor
            };
            Modifiers current = BiomeData.CurrentBiome;
            if (current != null && current.RimColor.HasValue)
            {
                hazardColor = current.RimColor.Value;
            }
        }

        // Hazard lights drop to 60% intensity when a layout is active or the grid is sealed, on
        // top of the dim factor.
        float hazardIntensity = (HasActiveLayout() || Grid.IsSealed() ? 0.6f : 1f) * dim;
        // Heat ripples and embers occur on non-special grids and on Lava.
        bool emitsHeat = !Grid.IsSpecial() || Grid.Biome == RoguelikeBiome.Lava;
        bool spawnEmbers = emitsHeat && ParticleBatch.IsAvailable && !IsInteractive() && Camera2 != null;
        Rectangle emberBounds = spawnEmbers ? Camera2.GetVisibleBounds() : default;
        Random rng = random;
        foreach (Point cell in Grid.GetPaintedCells())
        {
            // Only cells whose hash is a multiple of 3 glow, and only multiples of 9 also ripple
            // and emit embers. For example, (3,0) gives 21 and only glows, while (0,9) gives 117
            // and does both.
            int hash = cell.X * 7 + cell.Y * 13;
            if (hash % 3 != 0)
            {
                continue;
            }

            var center = new Vector2(cell.X * tileSize + tileSize / 2f, cell.Y * tileSize + tileSize / 2f);
            // glow swings between 0.5 and 0.7 before the intensity factor is applied.
            float glow = 0.6f + 0.1f * MathF.Sin(time * 1.6f + cell.X * 3.7f + cell.Y * 2.3f);
            lights.AddLight(center, 900f, hazardColor, glow * hazardIntensity);
            if (hash % 9 == 0)
            {
                if (emitsHeat)
                {
                    RippleSystem.AddRipple(center, 1150f, 0.8f);
                }

                // Each qualifying cell has a 6% chance per call of spawning one ember, and only
                // when it lies inside the visible bounds.
                if (spawnEmbers && rng.NextDouble() < 0.06)
                {
                    Vector2 screenPosition = IsoGrid.IsometricEnabled ? IsoGrid.TileCenterToWorld(cell.X, cell.Y) : center;
                    if (emberBounds.Contains((int)screenPosition.X, (int)screenPosition.Y))
                    {
                        ParticleBatch.AddSprite(
                            center + new Vector2(((float)rng.NextDouble() - 0.5f) * tileSize, ((float)rng.NextDouble() - 0.5f) * tileSize),
                            new Vector2(((float)rng.NextDouble() - 0.5f) * 32f, -(50f + (float)rng.NextDouble() * 75f)),
                            -14f,
                            2.2f + (float)rng.NextDouble() * 2f,
                            3.5f + (float)rng.NextDouble() * 4.5f,
                            ((float)rng.NextDouble() - 0.5f) * 4f,
                            new Color(255, 195, 95),
                            new Color(215, 60, 15));
                    }
                }
            }
        }

        if (HasActiveLayout())
        {
            Grid.DrawGlow(lights, time);
        }

        // The local player light is added only when no layout is active.
        if (LocalPlayer != null && !HasActiveLayout())
        {
            lights.AddLight(LocalPlayer.Position, 1500f, new Color(235, 225, 255), 1f);
        }

        player?.Draw(lights);

        // The hero's two lights switch to a redder pair when ForceHighlight is set.
        HeroActor hero = ActiveDialog2?.Hero();
        if (hero != null && !hero.IsDead)
        {
            bool hostile = hero.ForceHighlight;
            lights.AddLight(hero.Position, 1100f, hostile ? new Color(255, 190, 170) : new Color(255, 235, 190), 0.9f);
            lights.AddLight(hero.Position, 420f, hostile ? new Color(255, 110, 90) : new Color(255, 215, 120), 0.8f);
        }

        BoltEffects.ContributeLights(lights);
        OrbEffects.AddLights(lights);
        BossController.ContributeLights(lights);
        ShockwaveEffect.DrawGlow(lights);
        OrbitalEffects.DrawGlows(lights);

        // Set when any living enemy is a boss or boosted, and copied to hasLights afterwards. It
        // stays false when there is no active level.
        bool anyHighlighted = false;
        if (ActiveLevel != null)
        {
            // With no cell grid, every living enemy counts as visible. Otherwise the enemy's tile
            // must be in range and Open.
            TileKind[,] cells = Grid.Cells;
            int width = cells?.GetLength(0) ?? 0;
            int height = cells?.GetLength(1) ?? 0;
            var enemyColor = new Color(255, 205, 150);
            var flashColor = new Color(255, 240, 215);
            bool fadeByDistance = dim < 1f && player != null;
            Vector2 playerPosition = player?.Position ?? Vector2.Zero;
            foreach (Enemy enemy in ActiveLevel.GetEnemies().Values)
            {
                if (!enemy.IsAlive())
                {
                    continue;
                }

                anyHighlighted |= enemy.GetIsBoss() || enemy.IsBoosted();
                bool visible = true;
                if (cells != null)
                {
                    int column = (int)(enemy.Position.X / tileSize);
                    int row = (int)(enemy.Position.Y / tileSize);
                    visible = column >= 0 && row >= 0 && column < width && row < height && cells[column, row] == TileKind.Open;
                }

                float visibility = 1f;
                if (visible && fadeByDistance)
                {
                    float distance = Vector2.Distance(enemy.Position, playerPosition);
                    // Distance fading applies only while dimmed and a player exists. At 1450 units
                    // or less visibility is 1, at 1675 it is 0.5, and from 1900 on the enemy is
                    // hidden.
                    visibility = MathHelper.Clamp((1900f - distance) / 450f, 0f, 1f);
                    if (visibility <= 0f)
                    {
                        visible = false;
                    }
                }

                if (visible)
                {
                    // Id only offsets the phase, so enemies don't pulse in unison.
                    float pulse = 1f + 0.08f * MathF.Sin(time * 2.9f + enemy.Id % 31 * 0.7f);
                    Color color = enemy.ActiveElement != ElementType.None
                        ? Color.Lerp(ElementSpread.ElementColor(enemy.ActiveElement), Color.White, 0.35f)
                        : enemyColor;
                    // While dimmed, the enemy overlay light shrinks to 45% of its size and 60% of
                    // its intensity.
                    lights.AddOverlayLight(enemy.Position, (380f + enemy.Level * 0.4f) * pulse * (dim < 1f ? 0.45f : 1f), color,
                        0.9f * (dim < 1f ? 0.6f : 1f) * visibility);
                    float flash = enemy.GetFlashIntensity();
                    if (flash > 0f)
                    {
                        lights.AddLight(enemy.Position, 420f + enemy.Level * 0.6f, flashColor, flash * visibility);
                    }
                }

                // A hidden enemy gets visibility 0, so the ember and ability lights below are
                // skipped. The cast-target light is not gated by visibility.
                if (!visible)
                {
                    visibility = 0f;
                }

                if (enemy.IsEmittingEmbers() && visibility > 0f)
                {
                    lights.AddLight(enemy.Position, 1700f, new Color(255, 90, 60), visibility);
                }

                // Slot0 means the enemy has no ability, so it gets neither the ability light nor
                // the target light.
                if (enemy.Ability != Enemy.SlotIndex.Slot0)
                {
                    Color abilityColor = Enemy.GetAbilityColor(enemy.Ability);
                    if (visibility > 0f)
                    {
                        lights.AddLight(enemy.Position, 450f, abilityColor, 0.7f * visibility);
                    }

                    Vector2? castTarget = enemy.CastTarget;
                    if (castTarget.HasValue)
                    {
                        lights.AddLight(castTarget.Value, 650f, new Color(255, 60, 30), 0.9f);
                    }
                }
            }
        }

        hasLights = anyHighlighted;
        if (BuildingsByCell != null)
        {
            // Null entries in the building map are skipped.
            foreach (Building building in BuildingsByCell.Values)
            {
                if (building != null)
                {
                    building.DrawRings(lights);
                }
            }
        }

        // The particle system may be absent, in which case no particle lights are added.
        GetParticleSystem()?.RegisterLights(lights);
        Sparkles.DrawOverlay(lights);
    }

    /// <summary>
    /// Setting LastAlpha to 0 restarts the banner timeline, and clearing bannerShown lets the biome
    /// switch happen again. The effect systems are emptied as well.
    /// </summary>
    private void ResetState()
    {
        LastAlpha = 0f;
        bannerShown = false;
        BoltEffects.Clear();
        OrbEffects.Reset();
        SpellEffects.ClearAll();
    }

    private void AdvanceBanner(float delta)
    {
        // A negative timer means the banner is idle; nothing advances until ResetState sets it
        // back to 0.
        if (LastAlpha < 0f)
        {
            return;
        }

        LastAlpha += delta;

        // The switch fires exactly once per run. With steps of 0.5 seconds it happens on the third
        // call, when the timer reaches 1.5.
        if (!bannerShown && LastAlpha >= 1.5f)
        {
            bannerShown = true;
            PickNewBiome();
            AdvanceTurn();
        }

        if (LastAlpha >= 3f)
        {
            // Parking the timer at -1 ends the banner for both this method and DrawBanner2.
            LastAlpha = -1f;
        }
    }

    private void PickNewBiome()
    {
        // A modifier biome already in effect suppresses the random switch, but AdvanceBanner still
        // advances the turn.
        if (BiomeData.CurrentBiome != null)
        {
            return;
        }

        // The seed depends only on stage, so a given stage always produces the same sequence. The
        // loop rerolls until the result differs from the current biome.
        var rng = new Random(stage * 7919 + 4507);

        RoguelikeBiome nextBiome;
        do
        {
            nextBiome = (RoguelikeBiome)rng.Next(3);
        } while (nextBiome == Grid.Biome);

        Grid.Biome = nextBiome;
        // Any result other than Ice or Desert falls back to the lava message.
        Messages.Add(nextBiome switch
        {
            RoguelikeBiome.Ice => StringTable.BiomeShiftIce(),
            RoguelikeBiome.Desert => StringTable.BiomeShiftDesert(),
            _ => StringTable.BiomeShiftLava()
        });
        // A time entry of 0 is added for each message so the two lists grow together.
        MessageTimes.Add(0f);
    }

    /// <summary>
    /// Draws a full-screen black fade, plus the biome title once the switch has happened. It needs
    /// an active layout and a non-negative timer.
    /// </summary>
    private void DrawBanner2()
    {
        if (!HasActiveLayout() || LastAlpha < 0f) return;
        var texture = textures?.GetTexture01();
        if (texture == null) return;
        const float duration = 1.5f;
        // alpha rises from 0 to 1 over the first 1.5 seconds and falls back to 0 by 3 seconds. For
        // example, timers of 0.75 and 2.25 both give 0.5.
        var alpha = LastAlpha < duration
            ? LastAlpha / duration
            : 1f - ((LastAlpha - duration) / duration);
        alpha = MathHelper.Clamp(alpha, 0f, 1f);
        spriteBatch.Draw(texture, new Rectangle(0, 0, ScreenWidth, ScreenHeight), Color.Black * alpha);

        // The title shows only after the switch and while alpha exceeds 0.6, which is between 1.5
        // and 2.1 seconds. Its alpha is rescaled so that 0.6 maps to 0 and 1 maps to 1; for
        // example, an alpha of 0.8 gives 0.5.
        if (bannerShown && alpha > 0.6f && Font != null)
        {
            var modifiers = BiomeData.CurrentBiome;
            string text;
            Color glow;
            if (modifiers != null)
            {
                text = modifiers.Summary.ToUpperInvariant();
                glow = modifiers.PrimaryColor;
            }
            else
            {
                (text, glow) = Grid.Biome switch
                {
                    RoguelikeBiome.Ice => (StringTable.BiomeBannerIce(), new Color(140, 210, 255)),
                    RoguelikeBiome.Desert => (StringTable.BiomeBannerDesert(), new Color(215, 140, 255)),
                    _ => (StringTable.BiomeBannerLava(), new Color(255, 160, 80))
                };
            }

            var textAlpha = (alpha - 0.6f) / 0.4f;
            var textScale = 1.6f;
            // The size is measured at the drawing scale so that the scaled text is centred on
            // screen.
            var size = Font.MeasureString(text) * textScale;
            var position = new Vector2(
                (ScreenWidth - size.X) / 2f,
                (ScreenHeight - size.Y) / 2f);
            // A black copy offset by 2 pixels at 80% opacity acts as a drop shadow behind the
            // coloured text.
            spriteBatch.DrawString(Font, text, position + new Vector2(2f, 2f), Color.Black * (0.8f * textAlpha),
                0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(Font, text, position, glow * textAlpha,
                0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
        }
    }

    /// <summary>
    /// Returns stage2, a separate field from stage, which seeds PickNewBiome.
    /// </summary>
    internal int GetStage()
    {
        return stage2;
    }

    private void SetStage(int value)
    {
        stage2 = value;
    }
}
