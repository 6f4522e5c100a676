/*
 * Applies modifier effects to a player's cells, animates the background menu effects, gathers what
 * the tile map lights, and runs queued step sequences. ApplyEffect either records an item grant in
 * a per-player tag set or adds a stat change to every matching cell, and can forward either one to
 * the active battle. AdvanceEffects moves orbs, stars, ashes and spawned particles on shared
 * clocks, building the particle lists and a radial glow texture on first use. RunSequence queues
 * labelled steps, and TickSequence runs them one per call, only after isMapLoaded becomes true and
 * the mapScale countdown has run out.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Boss;
using EvvaBex;
using Game;

namespace Gameplay
{
    public partial class MainGame : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Win32 SystemParametersInfo, which fills a WorkAreaRect passed by reference and returns
        /// whether the call succeeded.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SystemParametersInfo")]
        private static extern bool SystemParametersInfo(int action, int param, ref WorkAreaRect rect, int winIni);

        /// <summary>
        /// Text starting with the item-grant prefix is only recorded and returns early, so it never
        /// changes cell stats. Any other text goes to the local player's tracked totals and then to
        /// each matching cell. When broadcast is false, the loading screen is up and a battle is
        /// active, the effect is also forwarded through SendModifier; passing true skips that.
        /// </summary>
        public void ApplyEffect(string? text, int amount, int playerId, ElementType element, bool skillDamage, bool broadcast)
        {
            if (!string.IsNullOrEmpty(text) && text.StartsWith(Localization.LocalizedText.ItemGrantPrefix()))
            {
                // If text is exactly the prefix, the name is empty and nothing is recorded, but
                // the forward below still happens.
                string itemName = text.Substring(Localization.LocalizedText.ItemGrantPrefix().Length);
                if (!string.IsNullOrEmpty(itemName))
                {
                    HashSet<string> evo;
                    // Sets are keyed by player id and created on first grant. Being a HashSet, a
                    // repeated grant of the same name is stored once.
                    if (!this.TagsByCategory().TryGetValue(playerId, out evo))
                    {
                        evo = new HashSet<string>();
                        this.TagsByCategory()[playerId] = evo;
                    }

                    evo.Add(itemName);
                }

                if (!broadcast && this.IsLoadingScreen() && this.ActiveBattle != null)
                {
                    // Sync line is the sync prefix, the full text, the element as an integer and 1
                    // or 0 for skillDamage, joined by the key separator. For example, element
                    // value 2 with skillDamage true ends in separator, "2", separator, "1".
                    string addLine = $"{Localization.LocalizedText.ModifierSyncPrefix()}{text}{Localization.LocalizedText.KeySeparator()}{(int)element}{Localization.LocalizedText.KeySeparator()}{(skillDamage ? 1 : 0)}";
                    this.ActiveBattle.SendModifier(addLine, amount, playerId);
                }

                return;
            }

            // Only the local player's tracked modifiers are totalled, keyed by BuildKey. The same
            // text with a different element or skill flag therefore gets its own total.
            if (this.Player != null && playerId == this.Player.GetId() && IsTrackedKey(text))
            {
                string key = BuildKey(text, element, skillDamage);
                if (!this.Player.GetModifierTotals().ContainsKey(key))
                {
                    // Seeds the entry with zero because the += below reads the key first and would
                    // fail on a missing entry.
                    this.Player.GetModifierTotals()[key] = 0;
                }

                this.Player.GetModifierTotals()[key] += amount;
            }

            // A cell is skipped unless it has the given owner, matches the element (None matches
            // every element) and, for skill damage, is one of the three skill kinds.
            foreach (GameContext pc in this.Cells.Values)
            {
                if (pc.OwnerId != playerId)
                {
                    continue;
                }

                if (element != ElementType.None && pc.GetElement() != element)
                {
                    continue;
                }

                if (skillDamage && pc.Kind != Localization.LocalizedText.SkillKindA() && pc.Kind != Localization.LocalizedText.SkillKindB() && pc.Kind != Localization.LocalizedText.SkillKindC())
                {
                    continue;
                }

                // Each text matches at most one branch. Text matching none leaves the cell
                // unchanged, and amount may be negative to take a bonus away.
                if (text == Localization.LocalizedText.ModifierAttack()) { pc.SetAttack(pc.GetAttack() + amount); continue; }
                if (text == Localization.LocalizedText.ModifierRange()) { pc.SetRange(pc.GetRange() + amount); continue; }
                if (text == Localization.LocalizedText.ModifierDamage()) { pc.SetDamageMin(pc.GetDamageMin() + amount); pc.SetDamageMax(pc.GetDamageMax() + amount); continue; }
                if (text == Localization.LocalizedText.ModifierRate()) { pc.SetRate(pc.GetRate() + amount); continue; }
                // Flat bonus reaches only cells of the flat-bonus kind. Other cells that passed
                // the filters are left alone.
                if (text == Localization.LocalizedText.ModifierFlatBonus()) { if (pc.Kind != Localization.LocalizedText.FlatBonusKind()) { continue; } pc.FlatBonus += amount; continue; }
                if (text == Localization.LocalizedText.ModifierArmor()) { pc.SetArmor(pc.GetArmor() + amount); continue; }
                // Per-member modifiers scale by Members.Count: amount 2 on a cell with 3 members
                // adds 6, and a cell with no members gains nothing.
                if (text == Localization.LocalizedText.ModifierRangePerMember()) { pc.SetRange(pc.GetRange() + amount * pc.Members.Count); continue; }
                if (text == Localization.LocalizedText.ModifierAttackPerMember()) { pc.SetAttack(pc.GetAttack() + amount * pc.Members.Count); continue; }
                if (text == Localization.LocalizedText.ModifierDamagePerMember()) { int net = amount * pc.Members.Count; pc.SetDamageMin(pc.GetDamageMin() + net); pc.SetDamageMax(pc.GetDamageMax() + net); continue; }
                // Takes amount percent per member off the cooldown scale, never going below 0.1.
                // Scale 1.0 with amount 5 and 4 members becomes 1.0 - 0.2 = 0.8; amount 30 with 4
                // members would clamp to 0.1.
                if (text == Localization.LocalizedText.ModifierCooldownPerMember()) { int count = pc.Members.Count; pc.CooldownScale = Math.Max(0.1f, pc.CooldownScale - (amount * 0.01f * count)); continue; }
            }

            // 远程广播
            if (!broadcast && this.IsLoadingScreen() && this.ActiveBattle != null)
            {
                // Same line format as the item-grant forward above, sent after the local cells
                // have been changed.
                string addLine = $"{Localization.LocalizedText.ModifierSyncPrefix()}{text}{Localization.LocalizedText.KeySeparator()}{(int)element}{Localization.LocalizedText.KeySeparator()}{(skillDamage ? 1 : 0)}";
                this.ActiveBattle.SendModifier(addLine, amount, playerId);
            }
        }

        /// <summary>
        /// Null text is never tracked. Otherwise it must equal one of the nine tracked keys
        /// exactly.
        /// </summary>
        private static bool IsTrackedKey(string? text)
        {
            if (text != null)
            {
                return
                (text == Localization.LocalizedText.TrackedKeyA()) ||
                (text == Localization.LocalizedText.TrackedKeyB()) ||
                (text == Localization.LocalizedText.TrackedKeyC()) ||
                (text == Localization.LocalizedText.TrackedKeyD()) ||
                (text == Localization.LocalizedText.TrackedKeyE()) ||
                (text == Localization.LocalizedText.TrackedKeyF()) ||
                (text == Localization.LocalizedText.TrackedKeyG()) ||
                (text == Localization.LocalizedText.TrackedKeyH()) ||
                (text == Localization.LocalizedText.TrackedKeyI());
            }
            return false;
        }

        /// <summary>
        /// Same element and skill suffix as the sync line, so one modifier text splits into
        /// separate totals per element and skill flag.
        /// </summary>
        private static string BuildKey(string? itemName, ElementType element, bool skillDamage)
        {
            return $"{itemName}{Localization.LocalizedText.KeySeparator()}{(int)element}{Localization.LocalizedText.KeySeparator()}{(skillDamage ? 1 : 0)}";
        }

        /// <summary>
        /// While the HUD is visible this returns at once, so every clock, particle and effect
        /// freezes until it hides.
        /// </summary>
        internal void AdvanceEffects(GameTime time)
        {
            if (this.HudVisible)
            {
                return;
            }

            float deltaTime = (float)time.ElapsedGameTime.TotalSeconds;

            // The three clocks advance at 1x, 2x and 15x real time.
            this.animTime += deltaTime;
            this.glowTime += deltaTime * 2f;
            this.emberTime += deltaTime * 15f;

            // Reference comparison: when menuButtons is replaced by a new object, the fade
            // restarts from zero. sourceChanged then stays true until the left mouse button is
            // seen released.
            if (this.lastSource != (object)this.menuButtons)
            {
                this.lastSource = this.menuButtons;
                this.fadeAlpha = 0f;
                this.sourceChanged = true;
            }

            this.fadeAlpha += deltaTime;

            if (this.sourceChanged && MouseInput.GetState().LeftButton == ButtonState.Released)
            {
                this.sourceChanged = false;
            }

            this.LayoutMenuButtons();

            // Particle lists and the glow texture are built once, on the first tick that gets this
            // far.
            if (!this.initialized)
            {
                this.InitializeParticles();
                this.initialized = true;
            }

            // Each orb circles its Origin on an ellipse, with horizontal radius startAlpha, half
            // that vertically, and the vertical motion at 0.7 times the horizontal frequency.
            // endDepth pulses between 0 and 1 at the rate set by scale.
            foreach (var ember in this.glowOrbs)
            {
                float flickerPhase = this.animTime * ember.endAlpha + ember.startDepth;

                ember.Position = ember.Origin + new Vector2(
                    (float)Math.Cos(flickerPhase) * ember.startAlpha,
                    (float)Math.Sin(flickerPhase * 0.7f) * ember.startAlpha * 0.5f);

                ember.endDepth = 0.5f + 0.5f * (float)Math.Sin(this.animTime * ember.scale + ember.startDepth);
            }

            foreach (var ray in this.stars)
            {
                // Twinkle brightness stays between 0.3 and 1.0. Squaring the normalised sine keeps
                // stars dim longer: sine -1 gives 0.3, sine 0 gives 0.3 + 0.7 * 0.25 = 0.475, and
                // sine 1 gives 1.0.
                ray.elapsed = 0.3f + 0.7f * (float)Math.Pow((Math.Sin(this.animTime * ray.startAlpha + ray.endAlpha) + 1.0) * 0.5, 2);
            }

            const float snowSpawnInterval = 0.015f;

            // Ashes rise 20 units per second and shrink by their own speed. Once fully shrunk or
            // above -100 they are moved to a random x 50 below the bottom edge at scale 0.8 rather
            // than removed.
            for (int i = this.ashes.Count - 1; i >= 0; i--)
            {
                var p = this.ashes[i];

                p.duration += p.elapsed * deltaTime;
                p.Position.Y -= 20f * deltaTime;
                p.endScale -= p.speed * deltaTime;

                if (p.endScale <= 0f || p.Position.Y < -100f)
                {
                    p.Position = new Vector2(this.Rng.Next(0, this.ScreenWidth), this.ScreenHeight + 50);
                    p.endScale = 0.8f;
                    p.frameIndex = this.Rng.Next(0, 6);
                }
            }

            // At most one spawn happens per tick, so the 0.015 s interval only caps the rate. At
            // 60 fps a frame (about 0.0167 s) exceeds the interval, so spawning happens every
            // frame.
            this.idleTimer -= deltaTime;

            if (this.idleTimer <= 0f)
            {
                this.idleTimer = snowSpawnInterval;
                float x = RandomRange.Between(this.Rng, 0f, this.ScreenWidth);
                // Spawn height lies in the bottom 2% of the screen: with a height of 1000, y falls
                // between 980 and 1000.
                float y = this.ScreenHeight - RandomRange.Between(this.Rng, 0f, this.ScreenHeight * 0.02f);
                Vector2 pos = new Vector2(x, y);
                Color col = Color.Lerp(Color.DarkOrange, Color.DarkRed, RandomRange.Between(this.Rng, 0.0f, 1.0f));

                this.Particles().SpawnUpwardParticles(pos, 3, col, 20f, 2.2f);

                // About 12% of spawns add one faint spark anywhere on screen, warm orange three
                // times in four and purple otherwise, at half alpha.
                if (RandomRange.Between(this.Rng, 0.0f, 1.0f) < 0.12f)
                {
                    Vector2 pos2 = new Vector2(this.Rng.Next(0, this.ScreenWidth), this.Rng.Next(0, this.ScreenHeight));
                    Color sparkCol = (RandomRange.Between(this.Rng, 0.0f, 1.0f) < 0.75f) ? new Color(255, 200, 110) : Color.MediumPurple;
                    this.Particles().SpawnUpwardParticles(pos2, 1, sparkCol * 0.5f, 5f, 2.2f);
                }
            }

            // Runs backwards so RemoveAt does not shift the items still to be updated.
            for (int i = this.effects.Count - 1; i >= 0; i--)
            {
                this.effects[i].Update(time);

                if (this.effects[i].Life <= 0f)
                {
                    this.effects.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Clears and refills all three particle lists on each call, but builds the glow texture
        /// only if none exists yet.
        /// </summary>
        private void InitializeParticles()
        {
            this.glowOrbs.Clear();
            this.stars.Clear();
            this.ashes.Clear();

            if (this.glowTexture == null)
            {
                Color[] maskPixels = new Color[64 * 64];

                for (int y = 0; y < 64; y++)
                {
                    for (int x = 0; x < 64; x++)
                    {
                        // Maps each pixel centre into -1 to 1: x = 0 gives -31.5 / 32, about
                        // -0.984. Brightness is (1 - distance) squared, so the centre is near full
                        // white and anything past radius 1, such as the corners, is transparent.
                        float x0 = (x - 32f + 0.5f) / 32f;
                        float y0 = (y - 32f + 0.5f) / 32f;

                        float distance = (float)Math.Sqrt(x0 * x0 + y0 * y0);
                        float intensity = MathHelper.Clamp(1.0f - distance, 0.0f, 1.0f);

                        float falloff = intensity * intensity;

                        maskPixels[y * 64 + x] = Color.White * falloff;
                    }
                }

                this.glowTexture = new Texture2D(this.GraphicsDevice, 64, 64);
                this.glowTexture.SetData(maskPixels);
            }

            Color[] sourceDebrisColors = 
            {
                new Color(255, 110, 40, 255),
                new Color(255, 200, 90, 255),
                new Color(150, 70, 200, 255),
                new Color(220, 60, 30, 255),
                new Color(255, 160, 60, 255),
                new Color(120, 60, 160, 255)
            };

            // With 8 orbs and 6 colours taken by index modulo 6, orbs 6 and 7 reuse the first two
            // colours.
            int sourceDebrisCount = 8;

            for (int i = 0; i < sourceDebrisCount; i++)
            {
                this.glowOrbs.Add(new DrawParams
                {
                    Origin = new Vector2(
                        this.Rng.Next(100, this.ScreenWidth - 100),
                        this.Rng.Next(150, this.ScreenHeight - 200)),

                    Position = Vector2.Zero,
                    rotation = this.Rng.Next(20, 50),
                    tint = sourceDebrisColors[i % sourceDebrisColors.Length],
                    scale = RandomRange.Between(this.Rng, 1f, 3f),
                    startDepth = RandomRange.Between(this.Rng, 0f, MathHelper.TwoPi),
                    endDepth = 1.0f,
                    startAlpha = this.Rng.Next(30, 80),
                    endAlpha = RandomRange.Between(this.Rng, 0.3f, 0.8f)
                });
            }

            // 150 stars: about 50% white, 20% light cyan, 15% light yellow and 15% lavender, using
            // the cumulative bounds below.
            for (int i = 0; i < 150; i++)
            {
                float sr = RandomRange.Between(this.Rng, 0f, 1f);
                Color starColor;

                if (sr < 0.50f)
                {
                    starColor = Color.White;
                }
                else if (sr < 0.70f)
                {
                    starColor = Color.LightCyan;
                }
                else if (sr < 0.85f)
                {
                    starColor = Color.LightGoldenrodYellow;
                }
                else
                {
                    starColor = Color.Lavender;
                }

                this.stars.Add(new FadeParams
                {
                    Position = new Vector2(
                        this.Rng.Next(0, this.ScreenWidth),
                        this.Rng.Next(0, this.ScreenHeight)),

                    duration = RandomRange.Between(this.Rng, 1f, 3f),
                    elapsed = RandomRange.Between(this.Rng, 0.3f, 1f),
                    startAlpha = RandomRange.Between(this.Rng, 1f, 4f),
                    endAlpha = RandomRange.Between(this.Rng, 0f, MathHelper.TwoPi),
                    tint = starColor,
                });
            }

            // Twelve ashes, each starting at a random spot on screen with a random scale and
            // shrink speed.
            for (int i = 0; i < 12; i++)
            {
                this.ashes.Add(new DeferredCall
                {
                    Position = new Vector2(
                        this.Rng.Next(0, this.ScreenWidth),
                        this.Rng.Next(0, this.ScreenHeight)),

                    duration = RandomRange.Between(this.Rng, 0f, MathHelper.TwoPi),
                    elapsed = RandomRange.Between(this.Rng, -0.5f, 0.5f),
                    startScale = RandomRange.Between(this.Rng, 20f, 40f),
                    endScale = RandomRange.Between(this.Rng, 0.2f, 0.8f),
                    speed = RandomRange.Between(this.Rng, 0.05f, 0.15f),
                    frameIndex = this.Rng.Next(0, 6)
                });
            }
        }

        private void PublishVisibleState()
        {
            // Needs loaded tiles and a player; otherwise Targets and Anchors keep whatever they
            // held before.
            if (this.tileMap?.Tiles == null || this.Player == null)
            {
                return;
            }

            this.Targets.Clear();

            bool useWorldScope = this.CanPlaceUnits();
            Vector2? mousePos;

            foreach (GameContext mob in this.Cells.Values)
            {
                if (mob == null)
                {
                    continue;
                }

                // In world scope a cell counts only if its owner sits in the current owner slot.
                // Outside it, any cell with a non-negative owner counts.
                if (useWorldScope ? this.GetOwnerSlot(mob.OwnerId) != this.CurrentOwnerSlot() : mob.OwnerId < 0)
                {
                    continue;
                }

                this.Targets.Add(mob);
            }

            // Holds the hero's position, or null when there is no hero or it is dead.
            mousePos = (this.Hero == null || this.Hero.IsDead()) ? (Vector2?)null : this.Hero.Position;

            this.Anchors.Clear();

            if (this.Enemies != null)
            {
                foreach (Creature segment in this.Enemies.GetCreatures())
                {
                    if (segment == null || !segment.HasHealth())
                    {
                        continue;
                    }

                    // Enemies with health and living summons become light anchors when they belong
                    // to the current slot in world scope, or to the player otherwise.
                    if (useWorldScope ? this.GetOwnerSlot(segment.OwnerId) != this.CurrentOwnerSlot() : segment.OwnerId != this.Player.GetId())
                    {
                        continue;
                    }

                    this.Anchors.Add(segment.Position);
                }
            }

            foreach (Summon summon in this.cursor.GetSummons())
            {
                if (summon == null || !summon.IsAlive())
                {
                    continue;
                }

                if (useWorldScope ? this.GetOwnerSlot(summon.GetOwnerId()) != this.CurrentOwnerSlot() : summon.GetOwnerId() != this.Player.GetId())
                {
                    continue;
                }

                this.Anchors.Add(summon.Position);
            }

            this.CollectCreepPositions(this.Anchors);
            // Lighting is recomputed from the player position, the collected targets, the optional
            // hero position and every anchor, including creep positions added just before.
            this.tileMap?.RecalculateLighting(this.Player.Position, this.Targets, mousePos, this.Anchors);
        }

        /// <summary>
        /// Steps with a null action are dropped, and a blank label becomes the default text. Each
        /// queued step first sets the footer to its label and then runs. With null steps this
        /// returns without ever calling onComplete.
        /// </summary>
        private void RunSequence(IEnumerable<(string Text, Action? Action)> steps, Action onComplete)
        {
            if (steps == null)
            {
                return;
            }

            this.pendingActions.Clear();
            this.completedSteps = 0;
            this.footerText = Localization.LocalizedText.SequenceStartText();
            this.isMapLoaded = false;
            // mapScale is a countdown that TickSequence lowers by DefaultScale on each tick before
            // any step runs.
            this.mapScale = 0.2f;

            foreach (var (text, action) in steps)
            {
                if (action == null)
                {
                    continue;
                }

                string displayText = string.IsNullOrWhiteSpace(text) ? Localization.LocalizedText.DefaultStepText() : text;

                this.pendingActions.Enqueue(() =>
                {
                    this.footerText = displayText;
                    action();
                });
            }

            this.mapIndex = this.pendingActions.Count;
            this.onComplete = onComplete;
            // mapIndex keeps the number of queued steps so it can be compared with completedSteps.
            // When nothing was queued, onComplete runs at once and TickSequence stays idle.
            this.isNewMap = this.mapIndex > 0;

            if (!this.isNewMap)
            {
                this.onComplete?.Invoke();
                this.onComplete = null;
            }
        }

        private void TickSequence()
        {
            // Gates run in order: an active sequence, a loaded map, the countdown, and then one
            // step per call.
            if (!this.isNewMap)
            {
                return;
            }

            if (!this.isMapLoaded)
            {
                return;
            }

            if (this.mapScale > 0f)
            {
                this.mapScale -= DefaultScale;
                return;
            }

            if (this.pendingActions.Count > 0)
            {
                // Only one step runs per tick, spreading heavy steps across frames, and
                // completedSteps counts toward mapIndex.
                this.pendingActions.Dequeue()?.Invoke();
                this.completedSteps++;
                return;
            }

            this.isNewMap = false;
            this.footerText = Localization.LocalizedText.SequenceDoneText();

            // onComplete is cleared before it is invoked. A callback that calls RunSequence again
            // therefore keeps its new onComplete instead of losing it.
            Action? callback = this.onComplete;
            this.onComplete = null;
            callback?.Invoke();
        }
    }
}
