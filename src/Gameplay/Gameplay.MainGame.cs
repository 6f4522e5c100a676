using System;
using System.Collections.Generic;

namespace Gameplay
{
    public partial class MainGame : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Declares the Win32 SystemParametersInfo function, which reads or writes a system setting
        /// and here fills a WorkAreaRect passed by reference.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SystemParametersInfo")]
        static extern bool SystemParametersInfo(int action, int param, ref WorkAreaRect rect, int winIni);

        /// <summary>
        /// Applies the base aura for one frame. GetSouthPoints is indexed by slot and 1 - slot, so
        /// the slot must be 0 or 1. The own-base test runs first, so it wins where both radii
        /// overlap. auraProgress and dodgeWindow are shared across frames; dodgeWindow keeps
        /// counting when the hero moves from one zone to the other.
        /// </summary>
        private void UpdateCoreAura(Hero hero, float deltaSeconds)
        {
            var slot = this.CurrentOwnerSlot();
            if (slot < 0)
            {
                return;
            }

            var ownBase = this.TileToWorld(this.tileMap.GetSouthPoints()[slot]);
            var enemyBase = this.TileToWorld(this.tileMap.GetSouthPoints()[1 - slot]);
            // Squared radius of 1350 world units, so no square root is needed per frame.
            var radiusSquared = 1350f * 1350f;
            if (Microsoft.Xna.Framework.Vector2.DistanceSquared(hero.Position, ownBase) <= radiusSquared)
            {
                // At full health the fractional carry is dropped and the method leaves before the
                // particle timer, so no heal particles show.
                if (hero.GetHealth() >= hero.GetMaxHealth())
                {
                    this.auraProgress = 0f;
                    return;
                }

                // Heals 15% of max health per second, kept as a float so small frames add up. For
                // example, with max 1000 and a 0.016 s frame, 2.4 is added: 2 is healed and 0.4
                // carries to the next frame.
                this.auraProgress += hero.GetMaxHealth() * 0.15f * deltaSeconds;
                var heal = (long)this.auraProgress;
                if (heal > 0)
                {
                    this.auraProgress -= heal;
                    hero.SetHealth(Math.Min(hero.GetMaxHealth(), hero.GetHealth() + heal));
                }

                // The green particle burst repeats once per second while healing goes on.
                this.dodgeWindow -= deltaSeconds;
                if (this.dodgeWindow <= 0f)
                {
                    this.dodgeWindow = 1f;
                    var particles = this.Particles();
                    if (particles == null)
                    {
                        return;
                    }
                    particles.SpawnUpwardParticles(hero.Position, 8, Microsoft.Xna.Framework.Color.GreenYellow, 1.2f, 1f);
                }

                return;
            }

            if (Microsoft.Xna.Framework.Vector2.DistanceSquared(hero.Position, enemyBase) <= radiusSquared)
            {
                // Near the enemy base the same timer ticks every 0.5 s instead of 1 s.
                this.dodgeWindow -= deltaSeconds;
                if (this.dodgeWindow <= 0f)
                {
                    this.dodgeWindow = 0.5f;
                    // Each tick deals 10% of max health (20% scaled by the 0.5 s tick), at least
                    // 1, plus the hero's gold total. A 1000-max hero holding 50 gold loses 150 per
                    // tick.
                    hero.TakeDamage(Math.Max(1L, (long)(hero.GetMaxHealth() * 0.2f * 0.5f)) + hero.GetGoldTotal(), null, null);
                    var particles = this.Particles();
                    if (particles == null)
                    {
                        return;
                    }
                    particles.SpawnGlowingExplosionParticles(hero.Position, 8, this.GetTeamColor(1 - slot), 0.9f);
                }

                return;
            }

            // Outside both radii only the heal carry is cleared; dodgeWindow keeps its value.
            this.auraProgress = 0f;
        }

        /// <summary>
        /// Decides whether shop actions are allowed and, when refused, gives a text reason. A dead
        /// or missing Hero skips the distance check entirely. An unknown slot refuses with a null
        /// reason, so callers show nothing.
        /// </summary>
        internal bool ValidatePlacement(out string reason)
        {
            reason = null;
            if (!this.IsEndlessMode() || !this.IsDefending)
            {
                reason = Localization.LocalizedText.kE();
                return false;
            }

            if (this.SelectedLane >= 0)
            {
                reason = Localization.LocalizedText.ke();
                return false;
            }

            var hero = this.GetScreen();
            if (hero == null)
            {
                reason = Localization.LocalizedText.kF();
                return false;
            }

            if (this.Hero == null || this.Hero.IsDead())
            {
                return true;
            }

            var slot = this.CurrentOwnerSlot();
            if (slot < 0)
            {
                return false;
            }

            // The living hero must be within 3600 world units of its own east point.
            if (Microsoft.Xna.Framework.Vector2.Distance(this.Hero.Position, this.TileToWorld(this.tileMap.GetEastPoints()[slot])) > 3600f)
            {
                reason = Localization.LocalizedText.kf();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Commits the pending action. A pending queue state (a) is consumed by b() first.
        /// Otherwise placement must pass, and only then are actionTimer and Resources closed and
        /// B() called on the queue.
        /// </summary>
        internal void CommitAction()
        {
            if (!this.IsEndlessMode())
            {
                return;
            }

            if (this.ActionQueue.a())
            {
                this.ActionQueue.b();
                return;
            }

            if (!this.ValidatePlacement(out var reason))
            {
                if (reason != null)
                {
                    this.Messages.Add(Localization.LocalizedText.kG() + reason);
                    this.LogTimes.Add(0f);
                }

                return;
            }

            this.actionTimer.Close();
            this.Resources.Close();
            this.ActionQueue.B();
        }

        /// <summary>
        /// Hit-tests a click against the own gate tile. The position must be in world pixels: with
        /// tileSize 64 and gate (3,5) the box is (192,320,64,64). It returns true on any hit inside
        /// the tile, even when CommitAction changes nothing.
        /// </summary>
        private bool TryClickTile(Microsoft.Xna.Framework.Vector2 position)
        {
            if (!this.IsEndlessMode() || this.CurrentOwnerSlot() < 0)
            {
                return false;
            }

            var gate = this.tileMap.GetEastPoints()[this.CurrentOwnerSlot()];
            var bounds = new Microsoft.Xna.Framework.Rectangle(gate.X * this.tileMap.TileSize(), gate.Y * this.tileMap.TileSize(), this.tileMap.TileSize(), this.tileMap.TileSize());
            if (!bounds.Contains(position))
            {
                return false;
            }

            this.CommitAction();
            return true;
        }

        /// <summary>
        /// Each Speed-trait item takes 20% off, down to a floor of 50%. One stack gives 0.8, two
        /// give 0.6, and three would give 0.4 but are held at 0.5.
        /// </summary>
        private double GetCostMultiplier()
        {
            var discountStacks = this.GetScreen()?.CountTrait(global::EvvaBex.ItemTrait.Speed) ?? 0;
            return discountStacks > 0
                ? Math.Max(0.5, 1.0 - (0.2f * discountStacks))
                : 1.0;
        }

        /// <summary>
        /// Returns the first non-null item in hero.Allies whose k() equals the trait, or null.
        /// </summary>
        internal static global::f.Item FindItemWithTrait(Hero hero, global::EvvaBex.ItemTrait trait)
        {
            if (hero == null)
            {
                return null;
            }

            foreach (var item in hero.Allies)
            {
                if (item != null && item.k() == trait)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Despite its name, this returns the catalog value already covered by items the hero owns.
        /// For each component, the first unclaimed owned item with that trait credits the
        /// component's full TotalValue. A component with no match is searched recursively through
        /// its own components. The shared consumed list stops one item from counting twice. If an
        /// entry costs 1000 with parts A(300) and B(400) and only A is owned, the result is 300.
        /// </summary>
        internal int SumMissingCost(global::Game.ItemCatalog.ItemEntry entry, Hero hero, System.Collections.Generic.List<global::f.Item> consumed = null)
        {
            if (entry == null || hero == null)
            {
                return 0;
            }

            consumed = consumed ?? new System.Collections.Generic.List<global::f.Item>();
            var total = 0;
            foreach (var component in entry.Components)
            {
                global::f.Item owned = null;
                foreach (var item in hero.Allies)
                {
                    if (item != null && item.k() == component.Trait && !consumed.Contains(item))
                    {
                        owned = item;
                        break;
                    }
                }
                if (owned != null)
                {
                    consumed?.Add(owned);
                    total += component.TotalValue;
                    continue;
                }

                total += this.SumMissingCost(component, hero, consumed);
            }
            return total;
        }

        internal int CalculateCost(global::Game.ItemCatalog.ItemEntry entry)
        {
            if (entry == null)
            {
                return 0;
            }
            // Price is whatever is still uncovered, never negative, times the discount. Math.Round
            // rounds halves to even. In the example above, 700 × 0.8 = 560. A null screen hero
            // means no credit.
            return (int)Math.Round(Math.Max(0, entry.TotalValue - this.SumMissingCost(entry, this.GetScreen())) * this.GetCostMultiplier());
        }

        /// <summary>
        /// Full catalog price with the discount but no component credit.
        /// </summary>
        internal int CalculateRawCost(global::Game.ItemCatalog.ItemEntry entry)
        {
            if (entry != null)
            {
                return (int)Math.Round(entry.TotalValue * this.GetCostMultiplier());
            }
            return 0;
        }

        /// <summary>
        /// Sell value is 80% of the catalog total, so an item worth 250 sells for 200. Items with
        /// no catalog entry are worth 0.
        /// </summary>
        internal int GetItemValue(global::f.Item item)
        {
            var entry = global::Game.ItemCatalog.FindEntry(item);
            if (entry != null)
            {
                return (int)Math.Round(entry.TotalValue * 0.8f);
            }
            return 0;
        }

        /// <summary>
        /// Buys an entry, trading in owned components. Checks run in order: placement, hero, class,
        /// a duplicate of the same trait, a free slot, then gold. Gold is charged only after the
        /// swap fully succeeds.
        /// </summary>
        internal bool TryCraft(global::Game.ItemCatalog.ItemEntry entry)
        {
            if (entry == null || !this.ValidatePlacement(out var reason))
            {
                return false;
            }
            var hero = this.GetScreen();
            if (hero == null)
            {
                return false;
            }

            if (entry.RequiredClass.HasValue && entry.RequiredClass.Value != hero.Class())
            {
                this.Messages.Add(Localization.LocalizedText.kG() + entry.DisplayName + Localization.LocalizedText.kg() + global::Game.ItemCatalog.ClassName(entry.RequiredClass.Value) + Localization.LocalizedText.kH());
                this.LogTimes.Add(0f);
                return false;
            }

            if (global::Game.Core.CountTraitInstances(hero.Allies, entry.Trait) > 0)
            {
                this.Messages.Add(Localization.LocalizedText.kh() + entry.DisplayName + Localization.LocalizedText.BL());
                this.LogTimes.Add(0f);
                return false;
            }

            var consumed = new System.Collections.Generic.List<global::f.Item>();
            var coveredValue = this.SumMissingCost(entry, hero, consumed);
            // A free slot is needed only when nothing is traded in, since removing components
            // frees room.
            if (consumed.Count == 0 && !hero.HasFreeItemSlot())
            {
                this.Messages.Add($"{Localization.LocalizedText.kI()}{6}{Localization.LocalizedText.ki()}");
                this.LogTimes.Add(0f);
                return false;
            }

            // Same formula as CalculateCost, but this consumed list is kept so the exact items
            // credited are the ones removed.
            var price = (int)Math.Round(Math.Max(0, entry.TotalValue - coveredValue) * this.GetCostMultiplier());
            if (this.Player.ltd < price)
            {
                this.Messages.Add($"{Localization.LocalizedText.kG()}{entry.DisplayName}{Localization.LocalizedText.kJ()}{price.ToString(Localization.LocalizedText.DN())}{Localization.LocalizedText.Bm()}");
                this.LogTimes.Add(0f);
                return false;
            }

            // Tracks what was actually removed so a failed removal or add can be undone.
            var removed = new System.Collections.Generic.List<global::f.Item>();
            var success = true;
            foreach (var item in consumed)
            {
                if (!hero.TryRemoveItem2(item))
                {
                    success = false;
                    break;
                }

                removed.Add(item);
            }

            if (success)
            {
                success = hero.TryAddItem(global::Game.ItemCatalog.CreateSprite(entry));
            }

            if (!success)
            {
                // Rollback puts the removed components back. Their re-add results are not checked.
                foreach (var item in removed)
                {
                    hero.TryAddItem(item);
                }

                return false;
            }

            this.Player.ltd -= price;
            if (consumed.Count > 0)
            {
                var names = new System.Collections.Generic.List<string>();
                foreach (var item in consumed)
                {
                    names.Add(item.b());
                }

                this.Messages.Add(Localization.LocalizedText.kj() + entry.DisplayName + Localization.LocalizedText.eg() + string.Join(Localization.LocalizedText.kK(), names) + Localization.LocalizedText.BL());
            }
            else
            {
                this.Messages.Add(Localization.LocalizedText.kk() + entry.DisplayName + Localization.LocalizedText.BL());
            }

            this.LogTimes.Add(0f);
            return true;
        }

        /// <summary>
        /// Sells an item that the hero holds in Allies. The value is read before removal. Gold is
        /// added through long arithmetic and capped at int.MaxValue so it cannot wrap.
        /// </summary>
        internal bool TrySell(global::f.Item item)
        {
            if (item == null || !this.ValidatePlacement(out var reason))
            {
                return false;
            }
            var hero = this.GetScreen();
            if (hero == null || !hero.Allies.Contains(item))
            {
                return false;
            }

            var value = this.GetItemValue(item);
            if (!hero.TryRemoveItem2(item))
            {
                return false;
            }

            this.Player.ltd = (int)Math.Min((long)this.Player.ltd + value, int.MaxValue);
            this.Messages.Add($"{Localization.LocalizedText.kL()}{item.b()}{Localization.LocalizedText.bU()}{value.ToString(Localization.LocalizedText.DN())}{Localization.LocalizedText.Bm()}");
            this.LogTimes.Add(0f);
            return true;
        }

        /// <summary>
        /// Without live previews, or outside endless mode, this returns the enemies' own map. It
        /// falls back to the static cachedSprites when Enemies or its J() result is null. Otherwise
        /// it returns allTowers, which RefreshPreviews fills with the enemy towers plus previews.
        /// </summary>
        internal System.Collections.Generic.Dictionary<int, global::Game.Creature> ActiveTowerMap()
        {
            Dictionary<int, global::Game.Creature> towers;
            if (!this.hasPreviewTowers || !this.IsEndlessMode())
            {
                towers = this.Enemies?.J();
                if (towers == null)
                {
                    return MainGame.cachedSprites;
                }
            }
            else
            {
                towers = this.allTowers;
            }
            return towers;
        }

        /// <summary>
        /// List counterpart of ActiveTowerMap: plain Spawners, or Spawners plus previews.
        /// </summary>
        internal System.Collections.Generic.List<global::Game.Creature> ActiveTowerList()
        {
            if (!this.hasPreviewTowers || !this.IsEndlessMode())
            {
                return this.Spawners;
            }
            return this.activeSpawners;
        }

        /// <summary>
        /// Requires IsDead2 set and a non-negative LastFrame. LastFrame is the id passed to
        /// SendTowerEvent.
        /// </summary>
        internal bool IsTowerLive(global::Game.Creature tower)
        {
            return tower != null && tower.IsDead2 && tower.LastFrame >= 0;
        }

        /// <summary>
        /// Marks each preview IsSolid before dropping it. Any reference still held elsewhere is
        /// then skipped by the IsSolid checks in the effect and popup methods.
        /// </summary>
        private void ClearPreviews()
        {
            foreach (var preview in this.previewTowers.Values)
            {
                preview.IsSolid = true;
            }
            this.previewTowers.Clear();
            this.allTowers.Clear();
            this.activeSpawners.Clear();
            this.hasPreviewTowers = false;
        }

        /// <summary>
        /// Rebuilds the preview towers that stand in for rival heroes. The flag drops first, so a
        /// failed or empty pass leaves ActiveTowerMap on its normal sources.
        /// </summary>
        private void RefreshPreviews(Microsoft.Xna.Framework.GameTime gameTime)
        {
            this.hasPreviewTowers = false;
            if (!this.IsEndlessMode() || this.Enemies == null || this.ActiveBattle == null || this.tileMap == null || this.tileMap.Tiles == null)
            {
                if (this.previewTowers.Count > 0)
                {
                    this.ClearPreviews();
                }
                return;
            }

            var canShow = this.Active && this.SelectedLane < 0 && this.Hero != null && !this.Hero.IsDead();
            var ownSlot = this.CurrentOwnerSlot();
            var heroes = this.ActiveBattle.G();
            // Expired ids are collected first and removed afterwards, since a dictionary cannot
            // change while it is being enumerated.
            this.expiredIds.Clear();
            foreach (var entry in this.previewTowers)
            {
                // A preview survives only while previews can show and its rival is alive, on the
                // other team and on the path.
                if (canShow && heroes.TryGetValue(entry.Key, out var rival) && rival != null && !rival.isDead && this.GetOwnerSlot(entry.Key) != ownSlot && !this.IsOffPath(rival))
                {
                    continue;
                }

                this.expiredIds.Add(entry.Key);
            }

            foreach (var id in this.expiredIds)
            {
                this.previewTowers[id].IsSolid = true;
                this.previewTowers.Remove(id);
            }

            if (canShow)
            {
                foreach (var pair in heroes)
                {
                    var other = pair.Value;
                    if (other == null || other.isDead || this.GetOwnerSlot(pair.Key) == ownSlot || this.IsOffPath(other))
                    {
                        continue;
                    }

                    if (!this.previewTowers.TryGetValue(pair.Key, out var preview))
                    {
                        // New previews come from Enemies.A at the rival's position, keyed by the
                        // rival's id. A null result skips that rival for this frame.
                        preview = this.Enemies.A(other.Position, pair.Key);
                        if (preview == null)
                        {
                            continue;
                        }
                        this.previewTowers[pair.Key] = preview;
                    }

                    preview.Position = other.Position;
                    preview.IsVisible = other.IsChanneling();
                    // Health and max come from stunEndTime and dashDurationMs, each at least 1.
                    preview.SetHealthWithMax(Math.Max(1L, other.stunEndTime), Math.Max(1L, other.dashDurationMs));
                    preview.ShieldBank = 0L;
                    preview.Update(gameTime, null, this.tileMap);
                }
            }

            if (this.previewTowers.Count == 0)
            {
                return;
            }

            // Merged views: enemy towers first, then previews keyed by preview.Id(). A preview
            // overwrites any tower with the same id.
            this.allTowers.Clear();
            foreach (var pair in this.Enemies.J())
            {
                this.allTowers[pair.Key] = pair.Value;
            }

            this.activeSpawners.Clear();
            this.activeSpawners.AddRange(this.Spawners);
            foreach (var preview in this.previewTowers.Values)
            {
                this.allTowers[preview.Id()] = preview;
                this.activeSpawners.Add(preview);
            }
            this.hasPreviewTowers = true;
        }

        /// <summary>
        /// Scales the damage, reports it through ActiveBattle.A with the player id and target id,
        /// and shows it 60 units above the target. Hidden gives ×1.15, rooted ×2, and each combo
        /// adds 5%. Hidden, rooted with combo 2 gives 1.15 × 2 × 1.1 = 2.53, so 100 becomes 253.
        /// The result is capped at long.MaxValue / 4. It returns false on every path.
        /// </summary>
        private bool ShowGoldPopup(global::Game.Creature target, long damage)
        {
            if (target.IsSolid || damage <= 0L || !this.Active || this.SelectedLane >= 0 || this.Player == null)
            {
                return false;
            }

            var multiplier = 1.0;
            if (target.IsHidden)
            {
                multiplier *= 1.15;
            }
            if (target.IsRooted)
            {
                multiplier *= 2.0;
            }

            if (target.ComboCount > 0)
            {
                multiplier *= 1.0 + (0.05f * target.ComboCount);
            }

            if (multiplier != 1.0)
            {
                damage = (long)Math.Min(long.MaxValue / 4.0, damage * multiplier);
            }

            this.ActiveBattle?.A(this.Player.A(), target.LastFrame, damage);
            global::Gameplay.Ui.FloatingText.A(null, '\0', damage, target.Position + new Microsoft.Xna.Framework.Vector2(0f, -60f), Microsoft.Xna.Framework.Color.White, true, false, null, false, false, 1.45f, false);
            return false;
        }

        /// <summary>
        /// Applies the slow locally, capped at 1.5 s, and sends it out. A factor of 0.05 or less is
        /// sent as a full stop (kind 1). Otherwise kind 0 carries the strength 1 - factor, clamped
        /// to 0.05–0.8, in thousandths. A factor of 0.6 over 2 s sends value 1500 and extra 400.
        /// </summary>
        private void ApplySlow(global::Game.Creature target, float slowFactor, float duration)
        {
            if (target.IsSolid || duration <= 0f)
            {
                return;
            }

            var capped = Math.Min(duration, 1.5f);
            target.ApplyFreezeOrStun(slowFactor, capped);
            if (slowFactor <= 0.05f)
            {
                this.SendTowerEvent(target.LastFrame, 1, (int)(capped * 1000f), 0);
                return;
            }

            this.SendTowerEvent(target.LastFrame, 0, (int)(capped * 1000f), (int)(Microsoft.Xna.Framework.MathHelper.Clamp(1f - slowFactor, 0.05f, 0.8f) * 1000f));
        }

        /// <summary>
        /// Kind 2 is burn and kind 3 is frost. Duration is capped at 8 s in milliseconds, and the
        /// amount is capped to fit an int.
        /// </summary>
        private void SendPulse(global::Game.Creature target, bool burn, float duration, long amount)
        {
            if (target.IsSolid || duration <= 0f || amount <= 0L)
            {
                return;
            }

            this.SendTowerEvent(target.LastFrame, burn ? 2 : 3, (int)(Math.Min(duration, 8f) * 1000f), (int)Math.Min(amount, int.MaxValue));
        }

        /// <summary>
        /// Sends a 1000 ms kind 5 event, which the receiver turns into a taunt of at most 1 s, and
        /// labels the tower 150 units above it.
        /// </summary>
        internal void ShowTowerInfo(global::Game.Creature tower)
        {
            if (!this.IsTowerLive(tower) || tower.IsSolid)
            {
                return;
            }

            this.SendTowerEvent(tower.LastFrame, 5, 1000, 0);
            global::Gameplay.Ui.FloatingText.A(Localization.LocalizedText.kl() + tower.LastFrame, Localization.LocalizedText.kM(), tower.Position + new Microsoft.Xna.Framework.Vector2(0f, -150f), new Microsoft.Xna.Framework.Color(255, 90, 70), false, false, null, false, false, 1.4f, false, 0f);
        }

        /// <summary>
        /// Kind 4 carries the offset as truncated X and Y. A zero offset sends nothing.
        /// </summary>
        private void SendPosition(global::Game.Creature target, Microsoft.Xna.Framework.Vector2 offset)
        {
            if (target.IsSolid || offset == Microsoft.Xna.Framework.Vector2.Zero)
            {
                return;
            }
            this.SendTowerEvent(target.LastFrame, 4, (int)offset.X, (int)offset.Y);
        }

        /// <summary>
        /// Rate-limits and packs a tower event before handing it to BroadcastEvent.
        /// </summary>
        private void SendTowerEvent(int targetId, int kind, int value, int extra)
        {
            if (this.Player == null || !this.Active || this.SelectedLane >= 0)
            {
                return;
            }

            var now = this.Elapsed().TotalSeconds;
            if (kind != 4)
            {
                // The key combines target and kind. Kinds stay below 16, so target 7 with kind 2
                // gives key 114 without colliding with another pair. Burn and frost repeat at most
                // every 0.25 s, the other kinds every 0.12 s. Kind 4 is never throttled.
                var key = targetId * 16 + kind;
                var minInterval = kind == 2 || kind == 3 ? 0.25 : 0.12;
                if (this.lastPulseTimes.TryGetValue(key, out var last) && now - last < minInterval)
                {
                    return;
                }

                this.lastPulseTimes[key] = now;
            }

            // value fills the high 32 bits. extra goes through uint so a negative value does not
            // sign-extend over them. The kind sits in the low byte and the player id above it.
            var payload = ((long)value << 32) | (uint)extra;
            this.BroadcastEvent(4, targetId, kind | (this.Player.A() << 8), payload);
        }

        /// <summary>
        /// Applies an incoming tower effect to the local hero. Events from the hero's own slot are
        /// ignored. The kind codes mirror those used by ApplySlow, SendPulse, ShowTowerInfo and
        /// SendPosition, and unknown kinds do nothing.
        /// </summary>
        private void ApplyTowerEvent(int kind, int sourceId, int value, int extra)
        {
            var hero = this.Hero;
            if (hero == null || hero.IsDead() || !this.Active || this.SelectedLane >= 0)
            {
                return;
            }

            if (this.GetOwnerSlot(sourceId) == this.CurrentOwnerSlot())
            {
                return;
            }
            this.RecordHotkey(sourceId);
            var now = this.Elapsed().TotalSeconds;
            var seconds = value / 1000f;
            switch (kind)
            {
                case 0:
                    hero.ApplySlow(Microsoft.Xna.Framework.MathHelper.Clamp(extra / 1000f, 0.05f, 0.8f), Microsoft.Xna.Framework.MathHelper.Clamp(seconds, 0.1f, 1.5f));
                    break;

                case 1:
                    // The cage has a cooldown: after a 1 s cage, another cannot land for 2.5 s
                    // (now + seconds + 1.5).
                    if (now >= this.lastHitTime)
                    {
                        seconds = Microsoft.Xna.Framework.MathHelper.Clamp(seconds, 0.1f, 1.5f);
                        hero.ApplyCrystalCage(seconds);
                        this.lastHitTime = now + seconds + 1.5;
                    }
                    break;

                case 2:
                    hero.ApplyBurn(Math.Max(1, extra), Microsoft.Xna.Framework.MathHelper.Clamp(seconds, 0.5f, 8f));
                    break;

                case 3:
                    hero.ApplyFrost(Math.Max(1, extra), Microsoft.Xna.Framework.MathHelper.Clamp(seconds, 0.5f, 8f));
                    break;

                case 5:
                    hero.ApplyTaunt(sourceId, Microsoft.Xna.Framework.MathHelper.Clamp(seconds, 0.1f, 1f));
                    break;

                case 4:
                    // value and extra form a push vector. Its direction is normalised and its
                    // strength is capped at 350. Pushes of length 1 or less are ignored.
                    var push = new Microsoft.Xna.Framework.Vector2(value, extra);
                    var length = push.Length();
                    if (length > 1f)
                    {
                        hero.ApplyKnockback(push / length, Math.Min(length, 350f));
                    }
                    break;
            }
        }


        /// <summary>
        /// Adds lights for the map's actors. A cell with a coloured Item4 (alpha above 0) gets a
        /// wide light and a whiter inner light. Other cells light only when (X*7 + Y*13) % 3 is 0,
        /// roughly one in three, as a flickering ember.
        /// </summary>
        private void DrawMapOverlay(global::Game.LightLayer lights, float time)
        {
            if (!this.IsEndlessMode() || this.tileMap == null || lights == null)
            {
                return;
            }
            var tileSize = this.tileMap.TileSize();
            var emberColor = new Microsoft.Xna.Framework.Color(255, 72, 48);
            var glowColor = new Microsoft.Xna.Framework.Color(255, 130, 70);
            foreach (var actor in this.tileMap.Actors)
            {
                var cell = actor.Key;
                var center = new Microsoft.Xna.Framework.Vector2(cell.X * tileSize + tileSize / 2f, cell.Y * tileSize + tileSize / 2f);
                // A per-cell phase from 0 to 28 keeps neighbouring lights from pulsing in step.
                var phase = (cell.X * 53 + cell.Y * 89) % 29;
                if (actor.Value.Item4.A > 0)
                {
                    var pulse = 1f + (0.12f * MathF.Sin(time * 2.3f + (phase * 1.7f)));
                    lights.AddLight(center, 700f * pulse, actor.Value.Item4, 0.8f);
                    lights.AddLight(center, 280f * pulse, Microsoft.Xna.Framework.Color.Lerp(actor.Value.Item4, Microsoft.Xna.Framework.Color.White, 0.35f), 0.9f);
                    continue;
                }
                if ((cell.X * 7 + cell.Y * 13) % 3 != 0)
                {
                    continue;
                }

                // Two sine waves at different speeds give a slow ±12% swell with a faster ±4%
                // flicker.
                var flicker = 1f + (0.12f * MathF.Sin(time * 1.4f + phase)) + (0.04f * MathF.Sin(time * 6.3f + (phase * 2.1f)));
                lights.AddLight(center, 680f * flicker, emberColor, 0.62f);
                lights.AddLight(center, 240f * flicker, glowColor, 0.5f);
            }
        }

        /// <summary>
        /// A rival on the other team can be targeted only while channeling or off the path.
        /// </summary>
        internal bool CanTarget(Hero2 rival)
        {
            if (!this.IsEndlessMode() || rival == null)
            {
                return false;
            }

            if (this.GetOwnerSlot(rival.ownerIndex) == this.CurrentOwnerSlot())
            {
                return false;
            }

            return rival.IsChanneling() || this.IsOffPath(rival);
        }

        /// <summary>
        /// Maps the rival's position to a Tiles2 cell. Anything outside the grid counts as off
        /// path, as does any cell whose tile is not Tile.B. Rivals on the own team never count.
        /// </summary>
        internal bool IsOffPath(Hero2 rival)
        {
            if (!this.IsEndlessMode() || rival == null || this.tileMap?.Tiles2 == null)
            {
                return false;
            }

            if (this.GetOwnerSlot(rival.ownerIndex) == this.CurrentOwnerSlot())
            {
                return false;
            }

            var column = (int)(rival.Position.X / this.tileMap.TileSize());
            var row = (int)(rival.Position.Y / this.tileMap.TileSize());
            if (column < 0 || row < 0 || column >= this.tileMap.Tiles2.GetLength(0) || row >= this.tileMap.Tiles2.GetLength(1))
            {
                return true;
            }

            return this.tileMap.Tiles2[column, row] != global::Game.Tile.B;
        }

        /// <summary>
        /// Appends the positions of living rivals on the own slot to the caller's list without
        /// clearing it first.
        /// </summary>
        private void CollectCreepPositions(System.Collections.Generic.List<Microsoft.Xna.Framework.Vector2> positions)
        {
            if (!this.IsEndlessMode() || this.ActiveBattle == null)
            {
                return;
            }

            foreach (var pair in this.ActiveBattle.G())
            {
                var rival = pair.Value;
                if (rival == null || rival.isDead || this.GetOwnerSlot(pair.Key) != this.CurrentOwnerSlot())
                {
                    continue;
                }

                positions.Add(rival.Position);
            }
        }
    }
}
