/*
 * Turns a saved custom map into live game state. SpawnAll is the entry point: it clears previously
 * placed towers, loads the map's triggers, repaints lava cells, then spawns each tower, monster
 * and hero entry in that order. Each spawner resolves enums from the saved strings, converts tile
 * coordinates to world positions, applies the editor overrides and registers the new unit with
 * TriggerRunner under its saved id. BuildItem turns a CustomItemData spec into an item definition
 * that the tower and hero spawners pre-equip.
 */
using System;
using System.Collections.Generic;
using App.Rendering;
using Core;
using EvvaBex.Interfaces;
using Effects2;
using Items;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EvvaBex.MapEditor
{
    /// <summary>
    /// Plain data for one decoration placed on a tile; Scale starts at 1 and IsOnWalkable starts
    /// false.
    /// </summary>
    public class MapDecoration
    {
        public int    TileX      { get; set; }
        public int    TileY      { get; set; }
        public string TextureKey { get; set; }
        public float  Rotation   { get; set; }
        public float  Scale      { get; set; } = 1.0f;
        public bool   IsOnWalkable { get; set; } = false;
    }

    /// <summary>
    /// Editor spec for one custom item, read by BuildItem; Stat, Rarity and Trait are matched
    /// case-insensitively there.
    /// </summary>
    public class CustomItemData
    {
        public string Name   { get; set; } = "Custom Item";
        public string Stat   { get; set; } = "Damage"; // Damage, Health, Crit, Armor, AttackSpeed, HealthPercent, DotPercent
        /// <summary>
        /// Converted to int for the armor and health stats and to float for every other stat.
        /// </summary>
        public long   Amount { get; set; } = 10;
        public string Rarity { get; set; } = "Common";
        public string Trait  { get; set; } = "None";
    }

    /// <summary>
    /// Spawns a saved map's placed towers, monsters and heroes into the
    /// live game world, applying elements, tier upgrades, abilities,
    /// stat overrides and custom items.
    /// </summary>
    internal static class CustomMapTowerSpawner
    {
        public static void SpawnAll(CustomMapData mapData)
        {
            GameSession session = GameSession.GetInstance();
            // The clear runs before the null check, so a null map still leaves no previously
            // placed towers behind.
            session.BuildingsByCell.Clear();   // wipe any prior placed towers
            if (mapData == null) return;
            // Wire the map's scripted logic into the live world before anything
            // it references can fire.
            TriggerRunner.Load(mapData.Triggers);

            // Re-materialise the biome's custom lava tiles.
            if (mapData.LavaTiles != null && mapData.LavaTiles.Count > 0
                && string.IsNullOrWhiteSpace(mapData.TmxPath) && session.Grid != null)
            {
                // An unparseable LavaStyle falls back to the Lava biome. This block only runs when
                // the map has no TMX path and a grid exists, and room rectangles are rebuilt after
                // painting so they reflect the new cells.
                RoguelikeBiome lavaBiome;
                if (!Enum.TryParse(mapData.LavaStyle, true, out lavaBiome))
                    lavaBiome = RoguelikeBiome.Lava;
                var pts = new List<Point>(mapData.LavaTiles.Count);
                foreach (PointData lp in mapData.LavaTiles) pts.Add(lp.ToPoint());
                session.Grid.PaintCells(pts, lavaBiome);
                session.Grid.BuildRoomRects();
            }

            // Each entry is spawned inside its own try block, so an exception in one entry skips
            // only that entry and the remaining ones still spawn.
            if (mapData.Towers != null)
                foreach (PlacedTowerData pt in mapData.Towers)
                    try { Spawn(pt); } catch (Exception) { }

            if (mapData.Monsters != null)
                foreach (PlacedMonsterData pm in mapData.Monsters)
                    try { SpawnMonster(pm); } catch (Exception) { }

            if (mapData.Heroes != null)
                foreach (PlacedHeroData ph in mapData.Heroes)
                    try { SpawnHero(ph); } catch (Exception) { }
        }

        /// <summary>
        /// Materialise one editor-placed monster into the live monster field.
        /// Resolves the type from the entry table by id, then applies the
        /// editor overrides: boss status, special behaviour, stats and element.
        /// </summary>
        internal static void SpawnMonster(PlacedMonsterData pm)
        {
            GameSession session = GameSession.GetInstance();
            EnemySpawner monsters = session.ActiveLevel;
            TileMap worldMap = session.Grid;
            if (monsters == null || worldMap == null) return;
            // Tiles outside the grid are dropped. For example, on a 20-wide map, TileX 20 is
            // rejected while TileX 19 is accepted.
            if (pm.TileX < 0 || pm.TileY < 0 || pm.TileX >= worldMap.GetWidth() || pm.TileY >= worldMap.GetHeight()) return;

            MonsterSprite cand = EntryTable.Find(pm.TypeId);
            // A type id whose sprite has no texture produces no monster.
            if (cand.Texture == null) return;

            int ts = worldMap.GetTileSize();
            // Monsters are centred on their tile: with a tile size of 32, tile (3,2) maps to
            // (112,80).
            Vector2 pos = new Vector2(pm.TileX * ts + ts / 2f, pm.TileY * ts + ts / 2f);
            Enemy placed = new Enemy(pos, cand.Texture, cand.DrawWidth, cand.DrawHeight, cand.FrameCount, cand.FrameWidth, cand.FrameHeight);
            placed.Kind = pm.TypeId;
            placed.Lane = -1;
            // Health and speed are clamped to at least 1, and damage and armor to at least 0, so a
            // blank or negative saved value cannot produce a zero-health or frozen unit.
            placed.SetBaseStats(Math.Max(1, pm.Health), Math.Max(1, pm.Speed), Math.Max(0, pm.Damage), Math.Max(0, pm.Armor));

            Bosses.BossType bossType;
            // A BossType of None or an unparseable value leaves the monster as a normal enemy.
            if (Enum.TryParse(pm.BossType, true, out bossType) && bossType != Bosses.BossType.None)
                placed.InitializeBoss(bossType);

            Enemy.SpecialType special;
            if (Enum.TryParse(pm.SpecialType, true, out special))
                placed.ApplySpecialType(special);

            ElementType element;
            if (Enum.TryParse(pm.Element, true, out element))
            {
                ElementType sub;
                // If the sub-element fails to parse, sub keeps the enum's default value. Elements
                // are set only when the primary element parses.
                Enum.TryParse(pm.SubElement, true, out sub);
                placed.SetElements(element, sub);
            }

            int idx;
            while (monsters.enemies.ContainsKey(monsters.nextId)) monsters.nextId++;
            idx = monsters.nextId++;
            monsters.AddEnemyWithId(placed, idx);

            TriggerRunner.RegisterUnit(pm.Id, placed);

            // The host mirrors the spawn to clients, carrying the editor
            // overrides (boss, special, element, stats).
            var network = session.ActiveDialog;
            // Only the host sends the spawn, and it passes the values read back from the enemy, so
            // clients see the clamped stats and the applied boss, special and element.
            if (network != null && network.IsHost)
                network.SendEntityFull(pm.TypeId, pos, placed.MaxHealth, placed.BaseSpeed, placed.BaseDamage, 0, 0, placed.Lane, idx, true, 0f,
                    false, 0L, placed.GetIsBoss(), (int)placed.GetBossType(), (int)placed.GetSpecialType(),
                    false, (int)placed.GetPrimaryElement(), (int)placed.GetSecondaryElement(), -1);
        }

        // ---- HERO PLACEMENT ----
        private static void SpawnHero(PlacedHeroData ph)
        {
            GameSession session = GameSession.GetInstance();
            TileMap worldMap = session.Grid;
            if (worldMap == null) return;
            int ts = worldMap.GetTileSize();
            // Unlike monsters, heroes are not bounds-checked against the grid. The hero is centred
            // on its tile, and an unparseable class becomes Tank.
            Vector2 pos = new Vector2(ph.TileX * ts + ts / 2f, ph.TileY * ts + ts / 2f);
            HeroClass hc;
            if (!Enum.TryParse(ph.HeroClass, true, out hc)) hc = HeroClass.Tank;

            if (ph.EnemyOwned)
            {
                // -500 is the same group value that enemy-owned towers receive in Spawn.
                Core.Hero enemyHero = new Core.Hero(hc, -500, pos);
                enemyHero.AutoLevel = !ph.AllowLeveling;   // lock only when leveling is off
                enemyHero.BonusMaxHp = ph.BonusHealth;
                enemyHero.BonusAttack = ph.BonusDamage;
                enemyHero.BonusDefense = ph.BonusArmor;
                // Pre-equip declared custom items, up to two, in slot order.
                if (ph.Items != null)
                    foreach (CustomItemData spec in ph.Items)
                    {
                        // At most two items go into Loot; later items are ignored, as are specs
                        // that BuildItem returns null for.
                        if (enemyHero.Loot.Count >= 2) break;
                        var citem = BuildItem(spec);
                        if (citem != null) enemyHero.Loot.Add(citem);
                    }
                // Items are added before leveling, and a saved level below 1 becomes 1.
                enemyHero.LevelUpTo(Math.Max(1, ph.Level));
                session.Agents.Add(enemyHero);
                TriggerRunner.RegisterUnit(ph.Id, enemyHero);
                return;
            }

            // The player hero check sits after the enemy branch, so enemy-owned heroes are never
            // limited by it; a second player hero entry is skipped.
            if (session.player != null) return; // player hero already exists — one per map
            Caster hero = new Caster(hc, pos, null);
            hero.SetSpawnPoint(session.Grid.GetCenterPosition());   // spawn position on the path
            hero.reflectActive = true;
            hero.HealthBonus = ph.BonusHealth;
            hero.ShieldBonus = ph.BonusDamage;
            hero.BonusArmor = (int)ph.BonusArmor;
            hero.ManaRegenBonus = ph.BonusMoveSpeed;
            if (ph.Abilities != null)
                foreach (string hab in ph.Abilities)
                    hero.UnlockedAbilities.Add(hab);
            // Fill the unlocked-ability slots in the class pool's order.
            {
                int slot = 0;
                // Slots follow the catalog's order, not the saved list's order. Unlocked names
                // missing from the class catalog get no key, and filling stops once every
                // AbilityKeys slot is used.
                foreach (Upgrade op in UpgradeCatalog.UpgradesFor(hc))
                {
                    if (slot >= hero.AbilityKeys.Length) break;
                    if (hero.UnlockedAbilities.Contains(op.Name))
                        hero.AbilityKeys[slot++] = op.Name;
                }
            }
            // Pre-equip declared custom items, filling the same 2 slots.
            if (ph.Items != null)
                foreach (CustomItemData spec in ph.Items)
                {
                    // The limit of two is counted against hero.Abilities, which may already hold
                    // entries, not against the number of specs processed.
                    if (hero.Abilities.Count >= 2) break;
                    var citem = BuildItem(spec);
                    if (citem != null) hero.Abilities.Add(citem);
                }
            hero.SetLevel(Math.Max(1, ph.Level));   // apply the saved level
            hero.isLocked = !ph.AllowLeveling;

            session.player = hero;
            TriggerRunner.RegisterUnit(ph.Id, hero);
        }

        private static void Spawn(PlacedTowerData pt)
        {
            GameSession session = GameSession.GetInstance();
            TileMap worldMap = session.Grid;
            Point tile = new Point(pt.TileX, pt.TileY);
            // Out-of-range tiles, or a missing grid, place nothing.
            if (worldMap == null || tile.X < 0 || tile.Y < 0 || tile.X >= worldMap.GetWidth() || tile.Y >= worldMap.GetHeight())
                return;
            // If two entries share a tile, the first one wins, because SpawnAll cleared this table
            // at the start.
            if (session.BuildingsByCell.ContainsKey(tile)) return;   // one placed loadout tower per tile

            // Tile value 0 is written so that the tile under the tower holds 0 whatever it held
            // before.
            if (worldMap.Tiles[tile.X, tile.Y] != 0) worldMap.Tiles[tile.X, tile.Y] = 0;   // stamp a void tile walkable
            // Towers are positioned at the tile's top-left corner, not its centre: with a tile
            // size of 32, tile (3,2) maps to (96,64).
            Vector2 pos = new Vector2(
                tile.X * worldMap.GetTileSize(),
                tile.Y * worldMap.GetTileSize());
            Building tower = new Building((int)pos.X, (int)pos.Y, pt.Type, session.GetBuildingTexture(pt.Type), null);
            tower.TilePoint(tile);
            // Enemy-owned editor towers join the enemy side.
            if (pt.EnemyOwned)
                tower.Group = -500;
            // The id is assigned before upgrades and overrides are applied.
            tower.AssignId();

            // Tier upgrades up to the saved tier.
            for (int t = 1; t < Math.Min(pt.Tier, 100); t++)
                tower.UpgradeDamage(true, true);

            // Apply elements, including an optional sub-element.
            ElementType el;
            if (Enum.TryParse(pt.Element, true, out el))
                tower.PrimaryElement(el);
            ElementType sub;
            // A sub-element is applied only when it parses and is not None, whereas the primary
            // element is applied whenever it parses.
            if (Enum.TryParse(pt.SubElement, true, out sub) && sub != ElementType.None)
                tower.SecondaryElement(sub);
            if (!string.IsNullOrEmpty(pt.AttackType) && pt.AttackType != "Default")
                tower.DisplayName = pt.AttackType;

            // Abilities — seed the owned set.
            if (pt.Abilities != null && pt.Abilities.Count > 0)
                tower.Tags = new HashSet<string>(pt.Abilities);

            // Stat overrides — applied only when the map sets them.
            if (pt.MaxHealth > 0) { tower.Health(pt.MaxHealth); tower.MaxHealth(tower.ComputeSurvivability()); } // re-heal after the cap raise
            // A zero here still applies; only negative values count as unset. CritChance below
            // follows the same rule, while MaxHealth, Range and AttackCooldown need to be
            // positive.
            if (pt.Damage   >= 0) tower.Regen(pt.Damage);
            if (pt.Range     > 0) tower.AttackRange(pt.Range);
            if (pt.AttackCooldown > 0) tower.AttackCooldown = pt.AttackCooldown;
            if (pt.CritChance >= 0) tower.Speed(pt.CritChance);
            if (!string.IsNullOrEmpty(pt.CustomName)) tower.CustomLabel = pt.CustomName;

            // Pre-equip declared custom items in slot order before play starts.
            if (pt.Items != null)
                foreach (CustomItemData spec in pt.Items)
                {
                    // Items stop once the tower's capacity is reached, so extra specs are dropped.
                    if (tower.Effects2.Count >= tower.GetCapacity()) break;
                    var item = BuildItem(spec);
                    if (item != null) tower.Effects2.Add(item);
                }

            // The tower is stored in the table before it is registered with TriggerRunner, so
            // trigger lookups find a tower that is already in the world.
            session.BuildingsByCell[tile] = tower;
            TriggerRunner.RegisterUnit(pt.Id, tower);
        }

        internal static Items.ItemDefinition BuildItem(CustomItemData spec)
        {
            if (spec == null) return null;
            GameSession session = GameSession.GetInstance();

            // Map stat type to value fields
            float critPct = 0f;
            float atkSpeedPct = 0f;
            float healthPct = 0f;
            float dotPct = 0f;
            float flatDamage = 0f;
            int flatArmor = 0;
            int flatHealth = 0;

            // A null Stat counts as Damage, and any unrecognised stat name also becomes flat
            // damage. Exactly one field receives the amount; the others stay at zero.
            switch ((spec.Stat ?? "Damage").ToLowerInvariant())
            {
                case "crit":        critPct = spec.Amount; break;
                case "armor":       flatArmor = (int)spec.Amount; break;
                case "health":      flatHealth = (int)spec.Amount; break;
                case "attackspeed": atkSpeedPct = spec.Amount; break;
                case "healthpercent": healthPct = spec.Amount; break;
                case "dotpercent":  dotPct = spec.Amount; break;
                default:            flatDamage = spec.Amount; break;
            }

            // A rarity that does not parse becomes RARE.
            if (!Enum.TryParse(spec.Rarity, true, out rarity rar)) rar = rarity.RARE;

            // The seed is derived from the name's hash and used three ways: as the item's first
            // constructor argument, to pick its icon, and as its Charges value. For example, a
            // seed of 42 with 10 loaded textures selects texture index 2. With no textures loaded,
            // the icon is null.
            int iconSeed = Math.Abs((spec.Name ?? "item").GetHashCode()) % 100;
            var texList = session.textures.GetTextureList();
            Texture2D icon = texList != null && texList.Count > 0
                ? texList[iconSeed % texList.Count]
                : null;

            Items.ItemDefinition item = new Items.ItemDefinition(iconSeed, spec.Name, rar, 0, icon,
                critPct, flatArmor, flatHealth,
                atkSpeedPct, 0, 5f, null, null, null,
                flatDamage, healthPct, dotPct);
            item.Sockets = ItemFactory.CreateSeed();
            item.Charges = iconSeed;

            if (Enum.TryParse(spec.Trait, true, out ItemTrait tr))
                item.Traits = tr;

            return item;
        }
    }
}
