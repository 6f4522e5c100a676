/*
 * Runs the gameplay-world side of the main game loop: the per-frame world update, hero hotkeys and
 * targeting, effects applied to creatures, loot and hazard spawns, and the hero panel drawn on the
 * HUD. Each creature effect method follows the same route. Targets for which IsTowerLive holds go
 * to a tower helper, and the rest are applied locally when there is no ActiveBattle or its pbw is
 * set, or else are forwarded to ActiveBattle with a numeric code and the target's Id. Each message
 * added to Messages is followed by a 0 in LogTimes, keeping the two lists the same length. The
 * pendingItem field is shared: CastTargetedSkill arms it, IssueMoveOrder consumes it, and
 * SetPlacementMode clears it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Runtime.InteropServices;
using Myra;
using EvvaBex.Settings;
using Boss;
using Buffers;
using f;
using Game;
using Game.Ui;
using Gameplay.Ui;
namespace Gameplay
{
    public partial class MainGame : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Fixed hotkeys for the four hotbar slots, in slot order 0 to 3. GetAbilityKey uses them
        /// only while interaction is not locked; otherwise the configurable Ability binds apply.
        /// </summary>
        private static readonly Keys[] abilityKeys = new Keys[]
        {
            Keys.Q,
            Keys.E,
            Keys.R,
            Keys.F
        };
        /// <summary>
        /// Cached strings "0" through "255", built once by BuildNumberCache so per-frame label
        /// drawing can reuse them instead of formatting a new string each time.
        /// </summary>
        private static readonly string[] menuLabels = BuildNumberCache();
        /// <summary>
        /// Draws the text twice: first a black copy at 80% opacity, offset one pixel down and
        /// right, then the real colour at the given position. Drawing in this order keeps the
        /// shadow behind the text.
        /// </summary>
        private void DrawShadowedText(string text, Vector2 position, float scale, Color color)
        {
            this.spriteBatch.DrawString(this.Font, text, position + Vector2.One, Color.Black * 0.8f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            this.spriteBatch.DrawString(this.Font, text, position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }
        /// <summary>
        /// Nothing happens for a null item, for one where p() is false, or when there is no Board.
        /// </summary>
        internal void PickUpItem(Item item)
        {
            if (item == null || !item.p() || this.Board == null)
            {
                return;
            }
            // The item's P() value is the lookup key. The same value is shown in the message when
            // the registry has no definition for it.
            ItemRegistry.ItemDefinition definition = ItemRegistry.A(item.P());
            bool flag = definition == null;
            if (flag)
            {
                this.Messages.Add(Localization.LocalizedText.jP() + item.P());
                this.LogTimes.Add(0f);
            }
            else
            {
                // Only a resolved pickup stores the item and passes the definition's rme to the
                // Board. An unknown item only produces the message.
                this.ParticleFactory = item;
                this.Board.A(definition.rme);
                this.Messages.Add(Localization.LocalizedText.jp() + definition.A + Localization.LocalizedText.jQ());
                this.LogTimes.Add(0f);
            }
        }
        /// <summary>
        /// Grants XP based on FrameCount and shows it as floating text above the hero. It does
        /// nothing when FrameCount is zero or negative, or when there is no living hero.
        /// </summary>
        private void ShowIncomePopup()
        {
            if (this.FrameCount <= 0 || this.Hero == null || this.Hero.IsDead())
            {
                return;
            }
            // The world-ready state multiplies the reward by five. For example, FrameCount 3 gives
            // 10*3*5 = 150 XP when IsWorldReady is true and 30 XP otherwise.
            int xp = 10 * this.FrameCount * (this.IsWorldReady() ? 5 : 1);
            this.Hero.GainXp(xp, false);
            string title = $"{Localization.LocalizedText.hQ()}{this.Hero.GetLevel()}{Localization.LocalizedText.jq()}";
            // The title shows the hero's level after GainXp, so a level-up caused by this grant is
            // already included.
            FloatingText.A(title, $"{Localization.LocalizedText.bm()}{xp}{Localization.LocalizedText.jR()}", this.Hero.Position + new Vector2(40f, -150f), new Color(255, 215, 90), false, false, null, false, false, 1f, false, 0f);
        }
        /// <summary>
        /// Deals amount to the target and returns true only when this call is judged to have
        /// emptied its health. Returns false for a null target or one with no health left.
        /// </summary>
        public bool DispatchUnit(Creature target, long amount)
        {
            bool flag = target == null || !target.HasHealth();
            bool result;
            if (flag)
            {
                result = false;
            }
            else
            {
                bool flag2 = this.IsTowerLive(target);
                if (flag2)
                {
                    result = this.ShowGoldPopup(target, amount);
                }
                else
                {
                    // Same split as the other effect methods: with no battle, or with pbw set, the
                    // effect applies locally. Otherwise it is sent to ActiveBattle keyed by
                    // target.Id().
                    bool flag3 = this.ActiveBattle == null || this.ActiveBattle.pbw;
                    if (flag3)
                    {
                        // The health state is sampled before the damage so the result can report
                        // only the transition from alive to dead. A target that was already dead
                        // cannot return true.
                        bool flag4 = target.HasHealth();
                        bool flag5 = this.IsEndlessMode() && this.Player != null;
                        if (flag5)
                        {
                            // In endless mode the target's focus is pointed at the local player
                            // before the hit.
                            target.SetFocus(this.Player.A());
                        }
                        target.TakeDamage(amount, EvvaBex.ElementType.None, null, false, null, 1f, false, null, false);
                        bool flag6 = this.IsWorldReady() && this.Hero != null && target.HasHealth();
                        if (flag6)
                        {
                            // A survivor in the ready world is sent dashing toward the hero's
                            // position.
                            target.TryDash(this.Hero.Position);
                        }
                        result = (flag4 && !target.HasHealth());
                    }
                    else
                    {
                        // The kill is predicted here because the damage is only forwarded. For
                        // example, health 50 and amount 50 gives 0, which is not above 0, so the
                        // result is true. Setting IsPaused makes any later call for the same
                        // target skip the prediction and return false.
                        bool flag7 = !target.IsPaused && !(target.GetHealth() - amount > 0L);
                        if (flag7)
                        {
                            target.IsPaused = true;
                        }
                        this.ActiveBattle.B(target.Id(), amount);
                        result = flag7;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Converts a double to a non-negative long. Zero and negative values give 0, values from
        /// 9.2e18 up are clamped to long.MaxValue, and anything else is truncated toward zero, for
        /// example 2.9 gives 2.
        /// </summary>
        internal static long ToTicks(double value)
        {
            bool flag = value <= 0.0;
            long result;
            if (flag)
            {
                result = 0L;
            }
            else
            {
                // The cut-off sits just below long.MaxValue (about 9.22e18), so values that a
                // direct cast could not represent are clamped instead.
                bool flag2 = value >= 9.2E+18;
                if (flag2)
                {
                    result = long.MaxValue;
                }
                else
                {
                    result = (long)value;
                }
            }
            return result;
        }
        /// <summary>
        /// Deployment needs the battle open and spawning allowed, and is refused in endless mode.
        /// This gate is used by TryCastAbility and UpdateSideSpawns.
        /// </summary>
        public bool IsDeployReady()
        {
            return this.IsBattleOpen && this.CanSpawn && !this.IsEndless;
        }
        /// <summary>
        /// Applies ApplyFreezeOrStun to the target locally, or forwards it with code 0, passing
        /// amount and duration as the two float arguments. Tower targets go to ApplySlow instead.
        /// </summary>
        public void MoveEntity(Creature target, float amount, float duration)
        {
            bool flag = target == null || !target.HasHealth();
            if (!flag)
            {
                bool flag2 = this.IsTowerLive(target);
                if (flag2)
                {
                    this.ApplySlow(target, amount, duration);
                }
                else
                {
                    bool flag3 = this.ActiveBattle == null || this.ActiveBattle.pbw;
                    if (flag3)
                    {
                        target.ApplyFreezeOrStun(amount, duration);
                    }
                    else
                    {
                        this.ActiveBattle.A(target.Id(), 0, amount, duration, 0L);
                    }
                }
            }
        }
        /// <summary>
        /// Applies SetSourceAura with the hero as source, or forwards code 1 with duration first
        /// and amount in the long slot. Tower targets get a SendPulse with the flag set to true.
        /// </summary>
        public void ApplyDamage(Creature target, float duration, long amount)
        {
            bool flag = target == null || !target.HasHealth();
            if (!flag)
            {
                bool flag2 = this.IsTowerLive(target);
                if (flag2)
                {
                    this.SendPulse(target, true, duration, amount);
                }
                else
                {
                    bool flag3 = this.ActiveBattle == null || this.ActiveBattle.pbw;
                    if (flag3)
                    {
                        // The endless-mode focus step matches DispatchUnit's. It runs only on the
                        // local path, never for a forwarded effect.
                        bool flag4 = this.IsEndlessMode() && this.Player != null;
                        if (flag4)
                        {
                            target.SetFocus(this.Player.A());
                        }
                        target.SetSourceAura(duration, amount, this.Hero, int.MinValue);
                    }
                    else
                    {
                        this.ActiveBattle.A(target.Id(), 1, duration, 0f, amount);
                    }
                }
            }
        }
        /// <summary>
        /// Has the same shape as ApplyDamage, but the local path calls ApplyPoison, the forwarded
        /// code is 2, and the tower pulse is sent with the flag set to false.
        /// </summary>
        public void ApplyHealing(Creature target, float duration, long amount)
        {
            bool flag = target == null || !target.HasHealth();
            if (!flag)
            {
                bool flag2 = this.IsTowerLive(target);
                if (flag2)
                {
                    this.SendPulse(target, false, duration, amount);
                }
                else
                {
                    bool flag3 = this.ActiveBattle == null || this.ActiveBattle.pbw;
                    if (flag3)
                    {
                        bool flag4 = this.IsEndlessMode() && this.Player != null;
                        if (flag4)
                        {
                            target.SetFocus(this.Player.A());
                        }
                        target.ApplyPoison(duration, amount);
                    }
                    else
                    {
                        this.ActiveBattle.A(target.Id(), 2, duration, 0f, amount);
                    }
                }
            }
        }
        /// <summary>
        /// Hidden, dead and null targets are ignored, so each target is flagged and forwarded with
        /// code 3 at most once. The flag is set on tower and local targets too, but only a
        /// forwarded battle receives the message.
        /// </summary>
        public void ScheduleRemoval(Creature target)
        {
            bool flag = target == null || !target.HasHealth() || target.IsHidden;
            if (!flag)
            {
                target.IsHidden = true;
                bool flag2 = this.IsTowerLive(target);
                if (!flag2)
                {
                    // The condition is the inverse of the other methods' local test. With no
                    // battle, or with pbw set, setting IsHidden is the whole effect.
                    bool flag3 = this.ActiveBattle != null && !this.ActiveBattle.pbw;
                    if (flag3)
                    {
                        this.ActiveBattle.A(target.Id(), 3, 0f, 0f, 0L);
                    }
                }
            }
        }
        /// <summary>
        /// Mirrors ScheduleRemoval, using IsRooted as the once-only flag and code 5 as the
        /// forwarded message.
        /// </summary>
        public void MarkRevealed(Creature target)
        {
            bool flag = target == null || !target.HasHealth() || target.IsRooted;
            if (!flag)
            {
                target.IsRooted = true;
                bool flag2 = this.IsTowerLive(target);
                if (!flag2)
                {
                    bool flag3 = this.ActiveBattle != null && !this.ActiveBattle.pbw;
                    if (flag3)
                    {
                        this.ActiveBattle.A(target.Id(), 5, 0f, 0f, 0L);
                    }
                }
            }
        }
        /// <summary>
        /// Tower targets are left untouched. Forwarding packs the force into the long slot in
        /// thousandths, so 0.75 becomes 750 and any finer fraction is dropped by the cast.
        /// </summary>
        public void KnockBack(Creature target, Vector2 direction, float force)
        {
            bool flag = target == null || !target.HasHealth();
            if (!flag)
            {
                bool flag2 = this.IsTowerLive(target);
                if (!flag2)
                {
                    bool flag3 = this.ActiveBattle == null || this.ActiveBattle.pbw;
                    if (flag3)
                    {
                        target.ApplyImpact(direction, force);
                    }
                    else
                    {
                        this.ActiveBattle.A(target.Id(), 6, direction.X, direction.Y, (long)(force * 1000f));
                    }
                }
            }
        }
        /// <summary>
        /// Tower targets get the raw offset through SendPosition. All other targets first have it
        /// scaled by ProfileStore.e(), and only then is it nudged locally or forwarded with code 7.
        /// </summary>
        public void MoveToPoint(Creature target, Vector2 offset)
        {
            bool flag = target == null || !target.HasHealth();
            if (!flag)
            {
                bool flag2 = this.IsTowerLive(target);
                if (flag2)
                {
                    this.SendPosition(target, offset);
                }
                else
                {
                    offset *= ProfileStore.e();
                    bool flag3 = this.ActiveBattle == null || this.ActiveBattle.pbw;
                    if (flag3)
                    {
                        target.Nudge(offset);
                    }
                    else
                    {
                        this.ActiveBattle.A(target.Id(), 7, offset.X, offset.Y, 0L);
                    }
                }
            }
        }
        /// <summary>
        /// Rejects amounts of zero or less. Tower targets and local targets both call AddCombo
        /// directly, and only a forwarded battle gets code 8 with the amount in the long slot.
        /// </summary>
        public void RestoreHealth(Creature target, int amount)
        {
            bool flag = target == null || !target.HasHealth() || amount <= 0;
            if (!flag)
            {
                bool flag2 = this.IsTowerLive(target);
                if (flag2)
                {
                    target.AddCombo(amount);
                }
                else
                {
                    bool flag3 = this.ActiveBattle == null || this.ActiveBattle.pbw;
                    if (flag3)
                    {
                        target.AddCombo(amount);
                    }
                    else
                    {
                        this.ActiveBattle.A(target.Id(), 8, 0f, 0f, (long)amount);
                    }
                }
            }
        }
        /// <summary>
        /// Calls ExtendStun locally or forwards code 4 with the amount. Tower targets are ignored.
        /// </summary>
        public void SetMoveSpeed(Creature target, float amount)
        {
            bool flag = target == null || !target.HasHealth();
            if (!flag)
            {
                bool flag2 = this.IsTowerLive(target);
                if (!flag2)
                {
                    bool flag3 = this.ActiveBattle == null || this.ActiveBattle.pbw;
                    if (flag3)
                    {
                        target.ExtendStun(amount);
                    }
                    else
                    {
                        this.ActiveBattle.A(target.Id(), 4, amount, 0f, 0L);
                    }
                }
            }
        }
        /// <summary>
        /// Tries to run the unit's action for amount and returns true once it has been applied or
        /// forwarded. It fails for a null unit, a unit where W() is false, or when the gates below
        /// block it.
        /// </summary>
        public bool TryCastAbility(GameContext unit, long amount)
        {
            bool flag = unit == null || !unit.W();
            bool result;
            if (flag)
            {
                result = false;
            }
            else
            {
                bool flag2 = this.IsEndlessMode();
                if (flag2)
                {
                    // In endless mode the cast also needs Active set, no lane selected
                    // (SelectedLane below 0), and Bl() false on the unit.
                    bool flag3 = !this.Active || this.SelectedLane >= 0 || unit.Bl();
                    if (flag3)
                    {
                        result = false;
                        return result;
                    }
                }
                // Units whose mxu passes BossTrigger.D are blocked unless IsDeployReady holds. The
                // refusal message is throttled by lerpAmount: it is set to 4 here and counted down
                // by elapsed seconds in UpdateWorld, so the message appears at most once every 4
                // seconds.
                bool flag4 = BossTrigger.D(unit.mxu) && !this.IsDeployReady();
                if (flag4)
                {
                    bool flag5 = this.lerpAmount <= 0f;
                    if (flag5)
                    {
                        this.Messages.Add(Localization.LocalizedText.jr());
                        this.LogTimes.Add(0f);
                        this.lerpAmount = 4f;
                    }
                    result = false;
                }
                else
                {
                    bool flag6 = BossTrigger.D(unit.mxu);
                    if (flag6)
                    {
                        // From here on the cast is accepted, so the speed reset happens only for
                        // casts that go through.
                        this.ResetSpeed();
                    }
                    bool flag7 = BossTrigger.D(unit.mxu) && this.Hero != null && !this.Hero.IsDead();
                    if (flag7)
                    {
                        // Measures from the centre of the unit's tile rather than its corner. With
                        // no tile map the size defaults to 300, so the point is myf plus (150,
                        // 150).
                        int num = this.tileMap?.TileSize() ?? 300;
                        Vector2 vector = unit.myf + new Vector2((float)num / 2f, (float)num / 2f);
                        unit.c(Vector2.Distance(vector, this.Hero.Position));
                    }
                    bool flag8 = this.ActiveBattle == null || this.ActiveBattle.pbw;
                    if (flag8)
                    {
                        unit.A(amount, null);
                    }
                    else
                    {
                        this.ActiveBattle.A(unit.a(), amount);
                    }
                    result = true;
                }
            }
            return result;
        }
        /// <summary>
        /// Counts a non-fixed creature's death toward ally or enemy kills when units can be placed,
        /// then awards endless-mode handling or hero XP. Fixed creatures get neither step.
        /// </summary>
        public void RegisterKill(Creature creature)
        {
            bool flag = creature == null;
            if (!flag)
            {
                bool flag2 = this.CanPlaceUnits() && !creature.IsFixed;
                if (flag2)
                {
                    int num = this.GetOwnerSlot(creature.OwnerId);
                    // Owners that have no slot (a negative result) are counted on neither side.
                    bool flag3 = num >= 0;
                    if (flag3)
                    {
                        bool flag4 = num == this.CurrentOwnerSlot();
                        if (flag4)
                        {
                            this.AllyKills += 1L;
                        }
                        else
                        {
                            this.EnemyKills += 1L;
                        }
                    }
                }
                bool isFixed = creature.IsFixed;
                if (!isFixed)
                {
                    bool flag5 = this.IsEndlessMode();
                    if (flag5)
                    {
                        this.HandleCreepDeath(creature);
                    }
                    else
                    {
                        // Outside endless mode a living hero within 1000 units of the creature
                        // gains 1 XP. Hero kills farther away give nothing.
                        bool flag6 = this.Hero != null && !this.Hero.IsDead() && Vector2.Distance(this.Hero.Position, creature.Position) <= 1000f;
                        if (flag6)
                        {
                            this.Hero.GainXp(1, true);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Passes ah() to every entry in Abilities whose a() equals the unit's mxu. All matches are
        /// updated, not just the first one.
        /// </summary>
        public void NotifyAbilityUsed(GameContext unit)
        {
            foreach (H h in this.Abilities)
            {
                bool flag = h.a() == unit.mxu;
                if (flag)
                {
                    h.A(unit.ah());
                }
            }
        }
        /// <summary>
        /// Spends 5000 of the player's ltd for 2 ability points. The hero must have a TierLevel of
        /// at least 50, and without that it fails with no message. Too little ltd fails with a
        /// message and spends nothing.
        /// </summary>
        public bool TryPurchaseUpgrade()
        {
            bool flag = this.Hero == null || this.Hero.TierLevel() < 50;
            bool result;
            if (flag)
            {
                result = false;
            }
            else
            {
                bool flag2 = this.Player.ltd < 5000;
                if (flag2)
                {
                    this.Messages.Add(Localization.LocalizedText.jS());
                    this.LogTimes.Add(0f);
                    result = false;
                }
                else
                {
                    this.Player.ltd -= 5000;
                    this.Hero.GainAbilityPoints(2);
                    this.Messages.Add(Localization.LocalizedText.js());
                    this.LogTimes.Add(0f);
                    result = true;
                }
            }
            return result;
        }
        /// <summary>
        /// Turning the mode on needs a living hero, and otherwise the call is ignored. Turning it
        /// off always proceeds. Both directions drop any armed pendingItem, so a skill chosen
        /// before the switch cannot fire afterwards.
        /// </summary>
        public void SetPlacementMode(bool enabled)
        {
            bool flag = enabled;
            if (flag)
            {
                bool flag2 = this.Hero == null || this.Hero.IsDead();
                if (flag2)
                {
                    return;
                }
            }
            this.SetActive(enabled);
            this.pendingItem = null;
            bool flag3 = enabled;
            if (flag3)
            {
                // On entry the target is cleared, the Highlight dialog gets l(), the Board gets
                // A(false), and the camera moves to the hero.
                this.SetTarget(null);
                ModalDialog h = this.Highlight;
                if (h != null)
                {
                    h.l();
                }
                this.Board.A(false);
                this.Camera.a(this.Hero.Position);
            }
            else
            {
                bool flag4 = this.Hero != null && !this.Hero.IsDead();
                if (flag4)
                {
                    // On exit the hero's current position becomes its Anchor. If the world is not
                    // ready, the camera goes back to the player.
                    this.Hero.Anchor = this.Hero.Position;
                }
                bool flag5 = this.Player != null && !this.IsWorldReady();
                if (flag5)
                {
                    this.Camera.a(this.Player);
                }
            }
        }
        /// <summary>
        /// Advances one frame of world state. Remote heroes and abilities update first and network
        /// sends come last, after the local hero has updated. The world-ready systems only tick
        /// while IsWorldReady holds.
        /// </summary>
        private void UpdateWorld(GameTime gameTime)
        {
            bool flag = this.ActiveBattle != null;
            if (flag)
            {
                foreach (Hero2 remote in this.ActiveBattle.G().Values)
                {
                    remote.Update(gameTime);
                }
            }
            foreach (H h in this.Abilities)
            {
                h.A(gameTime, this.tileMap);
            }
            bool flag2 = this.ActiveBattle != null;
            if (flag2)
            {
                foreach (Hero2 remote2 in this.ActiveBattle.g().Values)
                {
                    remote2.Update(gameTime);
                }
                // With pbw set, the ability state is sent every 1/30 s. The timer resets to zero
                // instead of carrying the remainder, so a long frame triggers one send rather than
                // several.
                bool flag3 = this.ActiveBattle.pbw && this.Abilities.Count > 0;
                if (flag3)
                {
                    this.broadcastTimer += gameTime.ElapsedGameTime.TotalSeconds;
                    bool flag4 = this.broadcastTimer >= 0.03333333333333333;
                    if (flag4)
                    {
                        this.broadcastTimer = 0.0;
                        foreach (H h2 in this.Abilities)
                        {
                            this.ActiveBattle.A(h2);
                        }
                    }
                }
            }
            this.RefreshPreviews(gameTime);
            // Counts down the refusal-message cooldown set in TryCastAbility.
            bool flag5 = this.lerpAmount > 0f;
            if (flag5)
            {
                this.lerpAmount -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            bool flag6 = this.Speed() > 0f;
            if (flag6)
            {
                this.SetSpeed(this.Speed() - (float)gameTime.ElapsedGameTime.TotalSeconds);
            }
            this.UpdateCombatTurn((float)gameTime.ElapsedGameTime.TotalSeconds);
            this.UpdateDrainAura((float)gameTime.ElapsedGameTime.TotalSeconds);
            bool flag7 = this.IsWorldReady() && !this.IsMissionActive();
            if (flag7)
            {
                ScreenShake.A((float)gameTime.ElapsedGameTime.TotalSeconds);
            }
            bool flag8 = this.IsWorldReady();
            if (flag8)
            {
                // While Difficulty is counting down, each frame has a 35% chance of one glow burst
                // at a random angle, between 200 and 1100 units from the hero.
                bool flag9 = this.Difficulty > 0f;
                if (flag9)
                {
                    this.Difficulty -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    bool flag10 = this.Hero != null && this.Rng.NextDouble() < 0.35;
                    if (flag10)
                    {
                        float f = (float)(this.Rng.NextDouble() * 2.0 * 3.1415927410125732);
                        float mag = 200f + (float)this.Rng.NextDouble() * 900f;
                        this.Particles()?.SpawnGlowingExplosionParticles(this.Hero.Position + new Vector2(MathF.Cos(f), MathF.Sin(f)) * mag, 1, new Color(120, 230, 255), 0.5f);
                    }
                }
                this.UpdateSideSpawns((float)gameTime.ElapsedGameTime.TotalSeconds);
                this.UpdateElementEffects((float)gameTime.ElapsedGameTime.TotalSeconds);
                this.UpdateImplosion((float)gameTime.ElapsedGameTime.TotalSeconds);
                ObjectPool.A((float)gameTime.ElapsedGameTime.TotalSeconds);
                CameraShaker.A((float)gameTime.ElapsedGameTime.TotalSeconds);
                BeamSystem.A((float)gameTime.ElapsedGameTime.TotalSeconds);
                // These four systems pause while HasShieldCharge is true. The other systems in
                // this block keep ticking.
                bool flag11 = !this.HasShieldCharge();
                if (flag11)
                {
                    Achievements.A((float)gameTime.ElapsedGameTime.TotalSeconds);
                    ImplosionEffects.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
                    TrapSystem.A((float)gameTime.ElapsedGameTime.TotalSeconds);
                    ResetHelper.A((float)gameTime.ElapsedGameTime.TotalSeconds);
                }
                BossAttacks.A((float)gameTime.ElapsedGameTime.TotalSeconds);
                AuraSystem.A((float)gameTime.ElapsedGameTime.TotalSeconds);
                this.AdvanceBiomeTimer((float)gameTime.ElapsedGameTime.TotalSeconds);
                this.UpdateDelayedEffect((float)gameTime.ElapsedGameTime.TotalSeconds);
                TrialManager.Tick((float)gameTime.ElapsedGameTime.TotalSeconds);
            }
            bool flag12 = this.Hero == null;
            if (!flag12)
            {
                // An invisible hero is moved to PendingHero and Hero is set to null, which skips
                // all hero logic below from this frame on. Placement mode is turned off and, when
                // a battle exists, E receives the player's A().
                bool flag13 = this.Hero.IsInvisible();
                if (flag13)
                {
                    this.PendingHero = this.Hero;
                    this.Hero = null;
                    bool flag14 = this.IsActive2();
                    if (flag14)
                    {
                        this.SetPlacementMode(false);
                    }
                    Battle w = this.ActiveBattle;
                    if (w != null)
                    {
                        w.E(this.Player.A());
                    }
                }
                else
                {
                    // A hero that is alive, not flagged jmv and not interaction-locked must hold
                    // an equipped item that passes W() and is present in Cells. Otherwise the hero
                    // is killed with a message.
                    bool flag15 = !this.IsInteractionLocked() && !this.Hero.IsDead() && !this.Hero.jmv && (this.Hero.GetEquippedItem() == null || !this.Hero.GetEquippedItem().W() || !this.Cells.ContainsValue(this.Hero.GetEquippedItem()));
                    if (flag15)
                    {
                        this.Messages.Add(Localization.LocalizedText.jT());
                        this.LogTimes.Add(0f);
                        this.Hero.BeginDeath();
                    }
                    bool flag16 = this.IsActive2() && this.Hero.IsDead();
                    if (flag16)
                    {
                        this.SetPlacementMode(false);
                    }
                    this.Hero.Update(gameTime, this.tileMap, this.ActiveTowerList());
                    bool flag17 = this.IsInteractionLocked() && this.Player != null && !this.Hero.IsDead();
                    if (flag17)
                    {
                        // While interaction is locked, the player's lte follows the living hero's
                        // position every frame.
                        this.Player.lte = this.Hero.Position;
                    }
                    bool flag18 = this.IsActive2() && !this.Hero.IsDead();
                    if (flag18)
                    {
                        MouseState mouseState = MouseInput.A();
                        Vector2 vector = this.Camera.b(new Vector2((float)mouseState.X, (float)mouseState.Y));
                        // Converts the mouse to world space. The extra Camera.B step applies only
                        // when Camera.lxv is set, the same as in GetMouseWorldPosition.
                        Vector2 vector2 = global::Game.Camera.lxv ? global::Game.Camera.B(vector.X, vector.Y) : vector;
                        this.Hero.Aim(vector2);
                    }
                    bool flag19 = this.ActiveBattle != null;
                    if (flag19)
                    {
                        this.lastUpdateTime += gameTime.ElapsedGameTime.TotalSeconds;
                        // The threshold is 0.0005 s short of 1/30 s, so frames slightly faster
                        // than 30 Hz still send. Subtracting a full 1/30 carries the remainder.
                        // For example, 0.0330 fires and leaves -0.00033. After a 0.2 s stall the
                        // leftover 0.167 is above 1/30, so it is zeroed to stop sends on every
                        // following frame.
                        bool flag20 = this.lastUpdateTime >= 0.03283333333333333;
                        if (flag20)
                        {
                            this.lastUpdateTime -= 0.03333333333333333;
                            bool flag21 = this.lastUpdateTime > 0.03333333333333333;
                            if (flag21)
                            {
                                this.lastUpdateTime = 0.0;
                            }
                            this.ActiveBattle.A(this.Player.A(), this.Hero);
                        }
                        // The charging state is sent once through a(), then cleared so the same
                        // charge is not sent again.
                        bool flag22 = this.Hero.IsCharging2();
                        if (flag22)
                        {
                            this.Hero.SetCharging(false);
                            this.ActiveBattle.a(this.Player.A(), this.Hero);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Every alpha seconds it launches one random projectile from the top or bottom edge of the
        /// map toward the hero. It only runs when IsPaused() is true, deployment is ready, the hero
        /// is alive and the map bounds have a positive width.
        /// </summary>
        private void UpdateSideSpawns(float deltaSeconds)
        {
            bool flag = !this.IsPaused() || !this.IsDeployReady();
            if (!flag)
            {
                bool flag2 = this.Hero == null || this.Hero.IsDead();
                if (!flag2)
                {
                    Rectangle rectangle = this.tileMap.Bounds3();
                    bool flag3 = rectangle.Width <= 0;
                    if (!flag3)
                    {
                        this.alpha -= deltaSeconds;
                        bool flag4 = this.alpha > 0f;
                        if (!flag4)
                        {
                            // The interval shrinks by 0.015 s per stage, between 0.55 s and 1.1 s.
                            // Stage 10 gives 0.95 s, and stage 37 or later is held at 0.55 s.
                            this.alpha = MathHelper.Clamp(1.1f - (float)this.currentStage * 0.015f, 0.55f, 1.1f);
                            // The spawn x is within 1400 units of the hero's x, kept 150 units
                            // inside the left and right bounds. The y is 60 units inside the top
                            // or bottom edge, with equal odds.
                            float x = MathHelper.Clamp(this.Hero.Position.X + (float)(this.Rng.NextDouble() * 2.0 - 1.0) * 1400f, (float)rectangle.Left + 150f, (float)rectangle.Right - 150f);
                            bool flag5 = this.Rng.Next(2) == 0;
                            Vector2 spawnPos = new Vector2(x, flag5 ? ((float)rectangle.Top + 60f) : ((float)rectangle.Bottom - 60f));
                            Vector2 direction = this.Hero.Position - spawnPos;
                            // Picks one of the first six kinds at random, with a speed between 520
                            // and 700.
                            Achievements.ProjectileKind type = (Achievements.ProjectileKind)((byte)this.Rng.Next(6));
                            Achievements.A(spawnPos, direction, 520f + (float)this.Rng.NextDouble() * 180f, type, this.lastFrameTicks, 4f, 22f, 0, 0, 0f, 0f, false);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Rolls an item for the current stage, with stages below 1 treated as 1. It shows the card
        /// and a message, plus effects and floating text when a hero exists. A null or non-Item
        /// roll does nothing.
        /// </summary>
        internal void GrantLootDrop()
        {
            Item item = ItemFactory.a(Math.Max(1, this.currentStage)) as Item;
            bool flag = item == null;
            if (!flag)
            {
                CardPainter.A(item);
                this.Messages.Add(Localization.LocalizedText.jt());
                this.LogTimes.Add(0f);
                bool flag2 = this.Hero != null;
                if (flag2)
                {
                    this.Particles()?.SpawnGlowingSpiralParticles(this.Hero.Position, 20, Color.DarkOrchid, 1.5f);
                    FloatingText.A($"{Localization.LocalizedText.jU()}{this.currentStage}", Localization.LocalizedText.ju(), this.Hero.Position + new Vector2(0f, -200f), Color.DarkOrchid, false, false, null, false, false, 1.8f, false, 0f);
                }
            }
        }
        /// <summary>
        /// Summons a boosted enemy using one of four portal textures picked at random. Duration is
        /// scaled by 25, interval by 2 and power by 1.05, so for example 40, 20 and 3 become 1000,
        /// 21 and 6.
        /// </summary>
        private void SpawnBurst(long baseDuration, int power, long baseInterval)
        {
            int num = this.Rng.Next(4);
            Texture2D blackHolePortalTexture;
            switch (num)
            {
                case 0:
                    blackHolePortalTexture = this.pixelTexture2.aD();
                    break;
                case 1:
                    blackHolePortalTexture = this.pixelTexture2.aV();
                    break;
                case 2:
                    blackHolePortalTexture = this.pixelTexture2.av();
                    break;
                default:
                    blackHolePortalTexture = this.pixelTexture2.aW();
                    break;
            }
            Texture2D texture2D = blackHolePortalTexture;
            // The scaling is done in double and passed through ToTicks, so large products clamp at
            // long.MaxValue instead of wrapping.
            long duration = MainGame.ToTicks(baseDuration * 25.0);
            long interval = MainGame.ToTicks(baseInterval * 2.0);
            Creature summon = this.Enemies.A(texture2D, 8, 128, 128, true, duration, (int)Math.Round(power * 1.05), interval, 0L);
            // The enemy factory can return null, and in that case no effects or text are shown.
            bool flag = summon == null;
            if (!flag)
            {
                Vector2 position = summon.Position;
                this.Particles()?.SpawnShockwaveRing(position, 480f, new Color(255, 110, 70), 0.7f, 10f);
                this.Particles()?.SpawnGlowingUpwardParticles(position, 18, new Color(255, 110, 70), 1.6f);
                FloatingText.A($"{Localization.LocalizedText.jV()}{position.X}{Localization.LocalizedText.bZ()}{position.Y}", Localization.LocalizedText.jv(), position + new Vector2(0f, -220f), new Color(255, 140, 80), false, false, null, false, false, 2f, false, 0f);
            }
        }
        /// <summary>
        /// Unlike SpawnBurst, it uses the arguments unscaled, needs a hero, and gives the summon a
        /// crit chance from the hero's class base stat.
        /// </summary>
        private void SpawnHolyStrike(long duration, int power, long interval)
        {
            bool flag = this.Hero == null;
            if (!flag)
            {
                Creature summon = this.Enemies.A(this.pixelTexture2.ab(), 8, 128, 128, false, duration, power, interval, 0L);
                bool flag2 = summon == null;
                if (!flag2)
                {
                    summon.SetCritChance(Hero.GetClassBaseStat(this.Hero.Class()));
                    CameraShaker.a(summon);
                    Vector2 position = summon.Position;
                    this.Particles()?.SpawnShockwaveRing(position, 420f, Hero.ShadowColor, 0.6f, 10f);
                    this.Particles()?.SpawnGlowingSpiralParticles(position, 16, Hero.ShadowColor, 1.4f);
                    FloatingText.A($"{Localization.LocalizedText.jW()}{summon.Position.X}", Localization.LocalizedText.jw(), position + new Vector2(0f, -200f), Hero.ShadowColor, false, false, null, false, false, 1.8f, false, 0f);
                }
            }
        }
        /// <summary>
        /// Used for a world-click order. An armed pendingItem is cast at the target and then
        /// cleared; with nothing armed the hero aims or moves toward it. Dead or taunted heroes
        /// ignore the order.
        /// </summary>
        private void IssueMoveOrder(Vector2 target, Vector2 aimPoint)
        {
            bool flag = this.Hero == null || this.Hero.IsDead();
            if (!flag)
            {
                bool flag2 = this.Hero.IsTaunted();
                if (!flag2)
                {
                    bool flag3 = this.pendingItem != null;
                    if (flag3)
                    {
                        this.Hero.CastSkill(this.pendingItem, target, this.tileMap);
                        this.pendingItem = null;
                    }
                    else
                    {
                        this.Hero.Aim(aimPoint, target, this.tileMap, this.IsEndlessMode());
                    }
                }
            }
        }
        /// <summary>
        /// Reads hotbar and item hotkeys for one frame while the mode is active and the hero is
        /// alive. Each key must be newly pressed, as checked by JustPressed, and every cast aims at
        /// the current mouse position in world space.
        /// </summary>
        private void HandleAbilityHotkeys(KeyboardState state)
        {
            bool flag = !this.IsActive2() || this.Hero == null || this.Hero.IsDead();
            if (!flag)
            {
                for (int i = 0; i < 4; i++)
                {
                    // The guard keeps the index within abilityKeys. The keys array and the
                    // four-slot loop have the same length.
                    bool flag2 = i >= MainGame.abilityKeys.Length;
                    if (flag2)
                    {
                        break;
                    }
                    string text = this.Hero.Hotbar[i];
                    bool flag3 = text == null;
                    if (!flag3)
                    {
                        bool flag4 = !HeroKeybinds.JustPressed(state, this.Keyboard, this.GetAbilityKey(i));
                        if (!flag4)
                        {
                            // Hotbar slots hold names. A name that FindUnitByName cannot resolve
                            // is skipped without error.
                            HeroAbility ability = UnitRoster.FindUnitByName(text);
                            bool flag5 = ability != null;
                            if (flag5)
                            {
                                this.CastTargetedSkill(ability, new Vector2?(this.GetMouseWorldPosition()));
                            }
                        }
                    }
                }
                bool flag6 = this.IsWorldReady();
                if (flag6)
                {
                    // In the ready world, item j in the hero's batch fires on the ItemAbility bind
                    // with index j.
                    List<Item> list = this.Hero.TakeTargetBatch();
                    for (int j = 0; j < list.Count; j++)
                    {
                        bool flag7 = !HeroKeybinds.JustPressed(state, this.Keyboard, HeroKeybinds.Get(HeroBindKind.ItemAbility, j));
                        if (!flag7)
                        {
                            this.Hero.TryCastAt(list[j], new Vector2?(this.GetMouseWorldPosition()));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Expects an index from 0 to 3 when not locked, because the fixed array has four entries.
        /// </summary>
        private Keys GetAbilityKey(int index)
        {
            return this.IsInteractionLocked() ? HeroKeybinds.Get(HeroBindKind.Ability, index) : MainGame.abilityKeys[index];
        }
        private string GetAbilityLabel(int index)
        {
            // When not locked, the slot label is its 1-based number, so slot 0 shows "1", taken
            // from the string cache.
            return this.IsInteractionLocked() ? HeroKeybinds.Label(HeroBindKind.Ability, index) : MainGame.GetCachedNumber(index + 1);
        }
        private Vector2 GetMouseWorldPosition()
        {
            MouseState mouseState = MouseInput.A();
            Vector2 vector = this.Camera.b(new Vector2((float)mouseState.X, (float)mouseState.Y));
            return global::Game.Camera.lxv ? global::Game.Camera.B(vector.X, vector.Y) : vector;
        }
        /// <summary>
        /// Casts the ability if it is in the hero's hotbar and GetTraitValue for it is zero or
        /// less. The listed kinds always cast at the hero's position. The others cast at the given
        /// target; with no target they toggle pendingItem, so a second call with the same ability
        /// disarms it.
        /// </summary>
        private void CastTargetedSkill(HeroAbility ability, Vector2? target = null)
        {
            bool flag = this.Hero == null || ability == null;
            if (!flag)
            {
                bool flag2 = !this.Hero.IsInHotbar(ability.jeg);
                if (!flag2)
                {
                    bool flag3 = this.Hero.GetTraitValue(ability.jeg) > 0f;
                    if (!flag3)
                    {
                        bool flag4 = ability.jem is SkillKind.b or SkillKind.D or SkillKind.d or SkillKind.E or SkillKind.e or SkillKind.f or SkillKind.G or SkillKind.g or SkillKind.h or SkillKind.I or SkillKind.w or SkillKind.X or SkillKind.y or SkillKind.Z;
                        if (flag4)
                        {
                            this.Hero.CastSkill(ability, this.Hero.Position, this.tileMap);
                            this.pendingItem = null;
                        }
                        else
                        {
                            bool hasValue = target != null;
                            if (hasValue)
                            {
                                this.Hero.CastSkill(ability, target.Value, this.tileMap);
                                this.pendingItem = null;
                            }
                            else
                            {
                                this.pendingItem = ((this.pendingItem == ability) ? null : ability);
                            }
                        }
                    }
                }
            }
        }
        private void DrawHeroPanel()
        {
            // When the panel is hidden, leftBounds is emptied so that hover and click checks
            // against it miss.
            bool flag = this.Hero == null || this.Hero.IsDead() || !this.HudVisible || this.isSuspended || this.IsInteractionLocked();
            if (flag)
            {
                this.leftBounds = Rectangle.Empty;
            }
            else
            {
                Rectangle rectangle;
                bool flag2 = this.anchorBounds != Rectangle.Empty;
                if (flag2)
                {
                    // Placed 10 px below anchorBounds. If that would come within 8 px of the
                    // screen bottom, it moves to the left of the anchor, 12 px away, with the
                    // bottoms aligned.
                    rectangle = new Rectangle(this.anchorBounds.X, this.anchorBounds.Bottom + 10, 240, 52);
                    bool flag3 = rectangle.Bottom > this.ScreenHeight - 8;
                    if (flag3)
                    {
                        rectangle = new Rectangle(this.anchorBounds.X - 240 - 12, this.anchorBounds.Bottom - 52, 240, 52);
                    }
                }
                else
                {
                    // With no anchor the panel sits in the bottom-right corner, 20 px in from each
                    // edge.
                    rectangle = new Rectangle(this.ScreenWidth - 240 - 20, this.ScreenHeight - 52 - 20, 240, 52);
                }
                this.leftBounds = rectangle;
                bool flag4 = rectangle.Contains(MouseInput.A().Position);
                Color color = new Color(64, 132, 222);
                Color color2 = new Color(120, 205, 255);
                Color color3 = new Color(11, 16, 30);
                bool flag5 = this.IsActive2();
                if (flag5)
                {
                    // The active glow pulses between 0.12 and 0.32 opacity, using sin at 4 rad/s,
                    // which gives a cycle of about 1.57 s.
                    float num = 0.22f + 0.1f * (float)Math.Sin(this.Elapsed().TotalSeconds * 4.0);
                    Rectangle rectangle2 = rectangle;
                    rectangle2.Inflate(5, 5);
                    this.spriteBatch.Draw(this.pixelTexture2.A(), rectangle2, color2 * num);
                }
                else
                {
                    Rectangle rectangle3 = rectangle;
                    rectangle3.Inflate(3, 3);
                    this.spriteBatch.Draw(this.pixelTexture2.A(), rectangle3, color * (flag4 ? 0.3f : 0.15f));
                }
                this.spriteBatch.Draw(this.pixelTexture2.A(), rectangle, color3 * 0.95f);
                Color color4 = this.IsActive2() ? color2 : color;
                // The border is 2 px when the panel is hovered or active, and 1 px otherwise.
                int num2 = ((flag4 || this.IsActive2()) ? 2 : 1);
                this.spriteBatch.Draw(this.pixelTexture2.A(), new Rectangle(rectangle.X, rectangle.Y, rectangle.Width, num2), color4);
                this.spriteBatch.Draw(this.pixelTexture2.A(), new Rectangle(rectangle.X, rectangle.Bottom - num2, rectangle.Width, num2), color4);
                this.spriteBatch.Draw(this.pixelTexture2.A(), new Rectangle(rectangle.X, rectangle.Y, num2, rectangle.Height), color4);
                this.spriteBatch.Draw(this.pixelTexture2.A(), new Rectangle(rectangle.Right - num2, rectangle.Y, num2, rectangle.Height), color4);
                this.spriteBatch.Draw(this.pixelTexture2.A(), new Rectangle(rectangle.X, rectangle.Y, rectangle.Width, 3), Color.White * 0.05f);
                string text = (this.IsActive2()) ? Localization.LocalizedText.dx() : Localization.LocalizedText.dX();
                this.MeasureLabels();
                // MeasureLabels runs first so the cached sizes are set before the label is centred
                // in the panel.
                Vector2 vector = (this.IsActive2()) ? this.activeLabelSize : this.labelSize;
                Vector2 position = new Vector2((float)rectangle.X + ((float)rectangle.Width - vector.X) / 2f, (float)rectangle.Y + ((float)rectangle.Height - vector.Y) / 2f);
                this.spriteBatch.DrawString(this.Font, text, position + Vector2.One, Color.Black * 0.6f);
                this.spriteBatch.DrawString(this.Font, text, position, flag4 ? Color.White : color2);
            }
        }
        /// <summary>
        /// Fills 256 slots with the decimal strings of their indices.
        /// </summary>
        private static string[] BuildNumberCache()
        {
            string[] array = new string[256];
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = i.ToString();
            }
            return array;
        }
        private static string GetCachedNumber(int value)
        {
            // Values outside 0 to 255, such as 300 or -1, fall back to formatting a new string.
            bool flag = value >= 0 && value < MainGame.menuLabels.Length;
            string result;
            if (flag)
            {
                result = MainGame.menuLabels[value];
            }
            else
            {
                result = value.ToString();
            }
            return result;
        }
        /// <summary>
        /// Win32 SystemParametersInfo import. The area argument is passed by reference as a
        /// WorkAreaRect.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool SystemParametersInfo(int action, int param, ref MainGame.WorkAreaRect area, int winIni);
    }
}
