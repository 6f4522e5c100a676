/*
 * Handles per-id status effects, player messages, the building-placement hover preview, mouse and
 * key input, and the collection of world draw entries. Effects live in int-keyed dictionaries of
 * remaining ticks: the Add/Apply methods write to them, DecayEffects counts them down, and the Is*
 * predicates treat any count above zero as active. Every message added here is paired with a
 * MessageTimes.Add(0f), so the two lists stay index-aligned. An id of -500 is a sentinel that
 * every id-taking effect method ignores or answers with a neutral value. DrawWorld queues entries
 * tagged with layer numbers, which DrawCommand later dispatches back to the right draw call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using App.Rendering;
using App.Strings;
using Effects2;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Core
{
    public partial class GameSession : Game
    {
        public Rectangle Bounds
        {
            get { return bounds; }
            private set { bounds = value; }
        }

        /// <summary>
        /// Adds at least one stack even when Imp is zero or negative: count 3 with Imp 0 becomes 4.
        /// The message shows twice the new count, so 4 stacks displays 8.
        /// </summary>
        internal void AddStacks(int id, int Imp)
        {
            if (!IsSentinel(id))
            {
                CountByCell[id] = GetCellCount(id) + Math.Max(1, Imp);
                Messages.Add(StringTable.hJ() + (GetCellCount(id) * 2) + StringTable.hj());
                MessageTimes.Add(0f);
            }
        }

        /// <summary>
        /// The tier is capped at 4: level 3 with Imp 2 becomes 4, not 5. The message shows the tier
        /// times ten, so 4 displays 40.
        /// </summary>
        internal void AddTier(int id, int Imp)
        {
            if (!IsSentinel(id))
            {
                int club_ = Math.Min(4, GetCellLevel(id) + Math.Max(1, Imp));

                LevelByCell[id] = club_;
                Messages.Add(StringTable.hK() + (club_ * 10) + StringTable.hk());
                MessageTimes.Add(0f);
            }
        }

        /// <summary>
        /// Sets the bonus timer to at least one tick but never shortens a longer timer that is
        /// already running. It does not add to it. A value of 1 is removed on the next DecayEffects
        /// call.
        /// </summary>
        internal void ApplyCooldown(int id)
        {
            if (!IsSentinel(id))
            {
                BonusByCell[id] = Math.Max(GetCount(BonusByCell, id), 1);
                Messages.Add(StringTable.hL());
                MessageTimes.Add(0f);
            }
        }

        /// <summary>
        /// Only the local player's own id ends the game; ids of other players are ignored.
        /// </summary>
        internal void TriggerGameOver(int id)
        {
            if (!IsSentinel(id) && LocalPlayer != null && id == LocalPlayer.Level)
            {
                IsGameOver = true;
                Messages.Add(StringTable.hl());
                MessageTimes.Add(0f);
            }
        }

        /// <summary>
        /// Only acts on the local player's id. It removes a quarter of the caster's spawn ticks
        /// from its elapsed ticks, at least 1, and never lets elapsed ticks drop below 1.
        /// </summary>
        internal void DrainUnit(int id)
        {
            if (IsSentinel(id))
                return;

            if (LocalPlayer == null || id != LocalPlayer.Level)
                return;

            Caster h = player;
            if (h == null || h.IsDead2())
            {
                Messages.Add(StringTable.hM());
                MessageTimes.Add(0f);
                return;
            }

            // Example: with 400 spawn ticks, num is 100. If elapsed is 250 it becomes 150; if
            // elapsed is 60 it is clamped to 1.
            long num = Math.Max(1L, (long)((double)h.GetSpawnTicks() * 0.25));
            long db = h.GetElapsedTicks();
            h.SetElapsedTicks(Math.Max(1L, h.GetElapsedTicks() - num));

            // num2 is the amount actually removed after the clamp, so the 60-tick case reports 59
            // rather than 100.
            long num2 = db - h.GetElapsedTicks();
            FloatingTextManager.Show(StringTable.hm() + h.GetLevel() + StringTable.hN(), StringTable.bZ() + num2 + StringTable.hn(), h.Position + new Vector2(40f, -150f), new Color(220, 60, 60), false, false, null, false, false, 1f, false, 0f);
            Messages.Add(StringTable.hO() + num2 + StringTable.ho());
            MessageTimes.Add(0f);
        }

        /// <summary>
        /// Runs only when the caster's own level counts as hidden. It then sets Aggro to 5 on each
        /// living building of the same group within 600 units.
        /// </summary>
        internal void HighlightNearby()
        {
            Caster h = player;
            if (h == null || h.IsDead2())
                return;

            if (!IsHidden(h.GetLevel()))
                return;

            if (BuildingsByCell == null)
                return;

            foreach (Building item in BuildingsByCell.Values)
            {
                if (item != null && item.HasHealth() && item.Group == h.GetLevel())
                {
                    // Comparing squared distances avoids a square root; 600f * 600f is the squared
                    // radius.
                    if (Vector2.DistanceSquared(item.GetAnchorPoint(), h.Position) <= 600f * 600f)
                        item.Aggro = 5f;
                }
            }
        }

        /// <summary>
        /// Pays interest of 2% of gold per stack. Example: 1000 gold with 3 stacks gives 60.
        /// </summary>
        private void ApplyInterest()
        {
            if (LocalPlayer == null)
                return;

            int num = GetCellCount(LocalPlayer.Level);
            if (num <= 0 || LocalPlayer.Gold <= 0)
                return;

            // The Min keeps gold + interest within int.MaxValue. The long cast truncates, so 20
            // gold with 1 stack (0.4) yields 0 and the early return below skips the message.
            long num2 = (long)Math.Min((double)LocalPlayer.Gold * 0.02 * (double)num, 2147483647.0 - (double)LocalPlayer.Gold);
            if (num2 <= 0)
                return;

            LocalPlayer.Gold += (int)num2;
            Messages.Add(StringTable.hJ() + num2 + StringTable.Bm());
            MessageTimes.Add(0f);
        }

        /// <summary>
        /// Each predicate reads the remaining tick count from its own dictionary. A missing id
        /// counts as 0, meaning inactive.
        /// </summary>
        internal bool IsShocked(int id) => GetCount(ShockTimers, id) > 0;
        internal bool IsBurning(int id) => GetCount(BurnTimers, id) > 0;
        internal bool IsWeakened(int id) => GetCount(RangeByCell, id) > 0;
        internal bool IsCursed(int id) => GetCount(CostByCell, id) > 0;
        internal bool IsFrozen(int id) => GetCount(ArmorByCell, id) > 0;
        internal bool IsChilled(int id) => GetCount(FreezeTimers, id) > 0;

        /// <summary>
        /// Chilled ids move at 70% speed. The sentinel and unchilled ids get 1, no change.
        /// </summary>
        internal float GetSlowFactor(int id)
        {
            if (IsSentinel(id))
                return 1f;
            return IsChilled(id) ? 0.7f : 1f;
        }

        internal bool IsTracked(int enemyId) => ActiveIds.Contains(enemyId);

        /// <summary>
        /// The sentinel is never tracked. PlayerTargeted is recomputed after every add, so it turns
        /// true as soon as the local player's level is added.
        /// </summary>
        internal void TrackId(int enemyId)
        {
            if (enemyId == -500)
                return;
            ActiveIds.Add(enemyId);
            PlayerTargeted = LocalPlayer != null && ActiveIds.Contains(LocalPlayer.Level);
        }

        /// <summary>
        /// Tracked ids report threat 2, all others 1.
        /// </summary>
        internal int GetThreatLevel(int id) => IsTracked(id) ? 2 : 1;

        /// <summary>
        /// Must list the same four names that ResolveKey maps, or a special key would be detected
        /// but not translated.
        /// </summary>
        internal static bool IsSpecialKey(string name) => name == StringTable.Ek() || name == StringTable.EL() || name == StringTable.El() || name == StringTable.hP();

        /// <summary>
        /// Maps each of the four special names to its replacement string. Any other name, including
        /// null, is returned unchanged.
        /// </summary>
        internal static string ResolveKey(string name)
        {
            if (name == StringTable.Ek())
                return StringTable.hp();
            if (name == StringTable.EL())
                return StringTable.hQ();
            if (name == StringTable.El())
                return StringTable.hq();
            if (name == StringTable.hP())
                return StringTable.hR();
            return name;
        }

        private static bool IsSentinel(int id) => id == -500;

        /// <summary>
        /// Burning ids get a 0.85 multiplier; otherwise, and for the sentinel, 1.
        /// </summary>
        internal float GetBurnModifier(int id)
        {
            if (IsSentinel(id))
                return 1f;
            return IsBurning(id) ? 0.85f : 1f;
        }

        /// <summary>
        /// Weakened ids get a 0.9 multiplier; otherwise, and for the sentinel, 1.
        /// </summary>
        internal float GetWeakenModifier(int id)
        {
            if (IsSentinel(id))
                return 1f;
            return IsWeakened(id) ? 0.9f : 1f;
        }

        /// <summary>
        /// Gives an 8% chance per call, only while the id is frozen. The &amp;&amp; short-circuit
        /// means the random generator is drawn only for frozen ids.
        /// </summary>
        internal bool TryChillProc(int id)
        {
            if (IsSentinel(id))
                return false;
            return IsFrozen(id) && random.NextDouble() < 0.08;
        }

        /// <summary>
        /// Lets each listed attacker fire at most once per 6 seconds of elapsed time. An id with no
        /// stored time defaults to 0, so its first call succeeds. Example: a success at t=10 blocks
        /// calls until t=16.
        /// </summary>
        internal bool TryTriggerAttack(int id)
        {
            if (IsSentinel(id))
                return false;
            if (!Attackers.Contains(id))
                return false;

            double num = GetElapsedTime().TotalSeconds;
            double num2 = NextAttackTimes.TryGetValue(id, out var value) ? value : 0.0;
            if (num < num2)
                return false;

            NextAttackTimes[id] = num + 6.0;
            return true;
        }

        /// <summary>
        /// Each call removes one tick from every timer in all seven dictionaries. The dictionaries
        /// are independent, so their order does not matter.
        /// </summary>
        private void DecayEffects()
        {
            TickEffects(ArmorByCell);
            TickEffects(FreezeTimers);
            TickEffects(BurnTimers);
            TickEffects(ShockTimers);
            TickEffects(RangeByCell);
            TickEffects(CostByCell);
            TickEffects(BonusByCell);
        }

        private static int GetCount(Dictionary<int, int> map, int id) => map.TryGetValue(id, out var value) ? value : 0;

        /// <summary>
        /// Entries at 1 or below are removed, so counts never stay at zero or below.
        /// </summary>
        private static void TickEffects(Dictionary<int, int> map)
        {
            if (map.Count == 0)
                return;

            // Iterating over a copied key list lets the loop remove and overwrite entries, which
            // would otherwise invalidate the dictionary enumerator.
            foreach (int item in map.Keys.ToList())
            {
                int num = map[item] - 1;
                if (num <= 0)
                    map.Remove(item);
                else
                    map[item] = num;
            }
        }

        /// <summary>
        /// Acts only on the press edge: the right button must be down now and up in PreviousMouse,
        /// so holding it down does not repeat. It clears the board selection and drops any held
        /// item with a message.
        /// </summary>
        public void HandleRightClick(MouseState mouse)
        {
            if (Board.IsEnabled && mouse.RightButton == ButtonState.Pressed && PreviousMouse.RightButton == ButtonState.Released)
            {
                Board.ClearSelection(false);
                if (Held != null)
                {
                    Messages.Add(StringTable.HW() + Held.Name + StringTable.hr());
                    MessageTimes.Add(0f);
                    Held = null;
                }
            }
        }

        /// <summary>
        /// Draws the placement preview under the cursor: a range glow, a red or green tile tint, a
        /// faint icon of the selected building, and a label above it. The sprite batch must already
        /// be begun with the camera transform, because the icon path ends and restarts it.
        /// </summary>
        public void DrawHoverOverlay()
        {
            if (!Board.IsEnabled)
                return;

            MouseState mouseState = ScaledMouse.GetScaledState();
            Vector2 vector = Camera2.ScreenToWorld(new Vector2(mouseState.X, mouseState.Y));
            // The (int) cast truncates toward zero, so on the square grid a world x of -50 with
            // 300-pixel tiles maps to tile 0, not -1.
            Point point = (IsoGrid.IsometricEnabled ? IsoGrid.WorldToTile(vector.X, vector.Y) : new Point((int)(vector.X / (float)Grid.GetTileSize()), (int)(vector.Y / (float)Grid.GetTileSize())));
            Rectangle rectangle = new Rectangle(point.X * Grid.GetTileSize(), point.Y * Grid.GetTileSize(), Grid.GetTileSize(), Grid.GetTileSize());

            // The preview Building is cached and rebuilt only when the board caption changes, so
            // it is not allocated every frame.
            if (hoverBuilding == null || hoverKey != Board.Caption)
            {
                hoverKey = Board.Caption;
                hoverBuilding = new Building(0, 0, Board.Caption, null, null);
            }

            Building localPreview = hoverBuilding;
            Vector2 vector2 = (IsoGrid.IsometricEnabled ? IsoGrid.TileCenterToWorld(point.X, point.Y) : new Vector2(point.X * Grid.GetTileSize() + (float)Grid.GetTileSize() / 2f, point.Y * Grid.GetTileSize() + (float)Grid.GetTileSize() / 2f));
            // The glow radius is the preview's attack range scaled by the current boost
            // multiplier.
            float pulseScale = localPreview.AttackRange() * this.GetBoostMultiplier();
            LightGlow.DrawGlow(spriteBatch, vector2, pulseScale, new Color(130, 205, 255));

            // Red means the tile is outside the board, walkable for the local player, or already a
            // board cell. Only a tile passing all three checks is tinted green.
            Color color = (this.IsOutsideBoard(point) || this.IsWalkable(point, LocalPlayer.Level) || this.IsBoardCell(point)) ? (Color.Red * 0.35f) : (Color.Green * 0.35f);
            if (IsoGrid.IsometricEnabled)
                IsoGrid.DrawTileFitted(spriteBatch, textures.GetTexture022(), point.X, point.Y, color);
            else
                spriteBatch.Draw(textures.GetTexture01(), rectangle, color);

            if (Board.Icon != null)
            {
                Texture2D texture2D = Board.Icon;
                // In isometric mode the origin is the bottom centre, so the sprite stands on the
                // tile; the position is shifted down 79.2 to match.
                Vector2 origin = (IsoGrid.IsometricEnabled ? new Vector2((int)texture2D.Width / 2f, (int)texture2D.Height) : new Vector2((int)texture2D.Width / 2f, (int)texture2D.Height / 2f));
                Vector2 position = (IsoGrid.IsometricEnabled ? (vector2 + new Vector2(0f, 79.200005f)) : vector2);
                // Scales the longest side to 240 pixels in isometric mode or 300 otherwise.
                // Example: a 600x400 texture on the square grid gets 300/600 = 0.5.
                float num = (float)(IsoGrid.IsometricEnabled ? 240 : 300) / (float)Math.Max(texture2D.Width, texture2D.Height);

                // The alpha-test effect is created once. It keeps only pixels whose alpha is
                // greater than 5, so nearly transparent fringes are discarded.
                if (alphaEffect == null)
                {
                    alphaEffect = new AlphaTestEffect(GraphicsDevice)
                    {
                        AlphaFunction = CompareFunction.Greater,
                        ReferenceAlpha = 5
                    };
                }

                Viewport viewport = GraphicsDevice.Viewport;
                alphaEffect.World = Camera2.Transform;
                alphaEffect.View = Matrix.Identity;
                // The camera transform goes into World and the projection maps viewport pixels to
                // clip space with y pointing down, matching SpriteBatch's default coordinates.
                alphaEffect.Projection = Matrix.CreateOrthographicOffCenter(0f, viewport.Width, viewport.Height, 0f, 0f, 1f);

                // A SpriteBatch effect can only be set at Begin, so the current batch is ended and
                // a new one begun for the icon alone.
                spriteBatch.End();
                spriteBatch.Begin(
                    SpriteSortMode.Deferred,
                    BlendState.AlphaBlend,
                    SamplerState.PointClamp,
                    null,
                    null,
                    alphaEffect,
                    null);

                spriteBatch.Draw(texture2D, position, null, Color.White * 0.15f, 0f, origin, num, SpriteEffects.None, 0f);
                spriteBatch.End();

                // Restarts the batch with the camera transform and default blending so later world
                // draws in the frame continue as before.
                spriteBatch.Begin(
                    SpriteSortMode.Deferred,
                    null,
                    SamplerState.PointClamp,
                    null,
                    null,
                    null,
                    Camera2.Transform);
            }

            if ((object)Font != null)
            {
                // num3 is the top edge of the icon: in isometric mode the icon rises num2 from its
                // bottom at centre + 79.2; otherwise it is centred, so its top is at centre -
                // num2/2.
                float num2 = (IsoGrid.IsometricEnabled ? 240 : 300);
                float num3 = (IsoGrid.IsometricEnabled ? ((float)vector2.Y + 79.200005f - num2) : ((float)vector2.Y - num2 / 2f));
                string text = StringTable.dw();
                float scale = 1.2f;

                // Runs before ScoreLabelSize is read below, which sizes the label box.
                MeasureLabels();

                Vector2 vector3 = ScoreLabelSize * scale;
                Vector2 vector4 = new Vector2(vector2.X - vector3.X / 2f, num3 - vector3.Y - 18f);
                // The backing box pads the scaled text by 10 pixels horizontally and 5 vertically
                // on each side, and the label sits 18 pixels above the icon's top.
                Rectangle destinationRectangle = new Rectangle((int)(vector4.X - 10f), (int)(vector4.Y - 5f), (int)(vector3.X + 20f), (int)(vector3.Y + 10f));

                spriteBatch.Draw(textures.GetTexture01(), destinationRectangle, Color.Black * 0.6f);
                spriteBatch.DrawString(Font, text, vector4 + new Vector2(2f, 2f), Color.Black * 0.7f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(Font, text, vector4, new Color(255, 225, 150), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            }
        }

        public void UpdateObjects(GameTime gameTime)
        {
            ActiveLevel?.Update(gameTime, LocalPlayer.Position);
        }

        /// <summary>
        /// The early return leaves previousKeys unchanged. M is read on the press edge only.
        /// </summary>
        public void HandleKeys()
        {
            if (Menu == null || isEditing || IsTransitionActive())
                return;

            KeyboardState state = Keyboard.GetState();
            bool flag = (state.IsKeyDown(Keys.M) && (previousKeys.IsKeyUp(Keys.M)));

            // In enemy-spawn mode, M toggles the HUD unless paused and no menu input is handled.
            if (CanSpawnEnemies())
            {
                if (flag && !IsPaused())
                    Hud3.Toggle();

                previousKeys = state;
                return;
            }

            // Otherwise M opens the monster menu when it is closed. While it is open, labels
            // refresh and input is processed every frame.
            if (flag && !Menu.IsOpen)
                MonsterMenuPanel.Show(Desktop, Menu);

            if (Menu.IsOpen)
            {
                Menu.RefreshLabels();
                Menu.HandleInput();
            }
            previousKeys = state;
        }

        /// <summary>
        /// Merges two depth-ordered draw queues, always drawing whichever next item is shallower,
        /// with the grid winning ties. It stops when both queues are empty (float.MaxValue) or the
        /// next depth exceeds the limit. Example: with grid 0.2, fence 0.1 and limit 0.15, the
        /// fence item is drawn, then the loop stops.
        /// </summary>
        private void AdvanceTime(float maxDeltaSeconds)
        {
            while (true)
            {
                float num = Grid.GetNextDrawDepth();
                float num2 = FenceRenderer.NextSegmentDepth();
                float num3 = Math.Min(num, num2);
                if (num3 == float.MaxValue || num3 > maxDeltaSeconds)
                    break;
                if (num <= num2)
                    Grid.DrawNextItem(spriteBatch);
                else
                    FenceRenderer.DrawNextSegment(spriteBatch);
            }
        }

        private void ApplyRenderSettings()
        {
            // The projector is enabled only when the Render3D setting is on, the isometric grid is
            // active, the mode is not the map editor, and HasExit is false.
            bool flag = EvvaBex.Settings.SettingsManager.Current.Render3D && IsoGrid.IsometricEnabled && Mode != Alignment.MapEditor && !HasExit();

            if (flag != IsoGrid.ExternalProjectorEnabled)
            {
                IsoGrid.ExternalProjectorEnabled = flag;

                // After the projection switches, the camera re-follows the player so its view is
                // recomputed for the new mode.
                if (Camera2 != null && LocalPlayer != null)
                    Camera2.Follow(LocalPlayer);
            }
        }

        /// <summary>
        /// Clears Projectiles and queues one draw entry per visible object. The layer numbers used
        /// here must match the cases in DrawCommand.
        /// </summary>
        private void DrawWorld(GameTime gameTime)
        {
            RenderState state = default;
            state.Owner = this;
            Projectiles.Clear();
            // Falls back to 300 when there is no grid or its tile size is not positive.
            state.Timer = ((Grid != null && Grid.GetTileSize() > 0) ? Grid.GetTileSize() : 300);
            state.IsActive = IsoGrid.ExternalProjectorEnabled;

            foreach (Building item in Buildings)
                this.QueueDrawEntry(6, item, item.Position, false, 0.99f, ref state);

            EnemySpawner spawner = ActiveLevel;
            if (spawner != null)
            {
                foreach (Enemy item2 in spawner.GetEnemies().Values)
                    this.QueueDrawEntry(0, item2, item2.Position, false, 0f, ref state);
            }

            if (LocalPlayer != null && !HasActiveLayout())
            {
                Rectangle playerBounds = LocalPlayer.Bounds();
                Vector2 center = new Vector2(playerBounds.Center.X, playerBounds.Center.Y);
                // The player entry carries no tag because DrawCommand layer 1 renders LocalPlayer
                // directly. The position is the centre of its bounds.
                this.QueueDrawEntry(1, null, center, false, 0.02f, ref state);
            }

            GameNetwork network = ActiveDialog;
            if (network != null && network.HeroStates.Count > 0)
            {
                smoke.Update(gameTime);
                sparks.Update(gameTime);
                // Item1 is the position and Item2 chooses smoke over sparks. The heal flag (Item3)
                // is encoded as a non-null tag, which DrawCommand turns back into a bool.
                foreach (KeyValuePair<int, (Vector2, bool, bool)> epu in ActiveDialog.HeroStates)
                    this.QueueDrawEntry(2, epu.Value.Item3 ? HighlightMarker : null, epu.Value.Item1, epu.Value.Item2, 0.02f, ref state);
            }

            Caster h = player;
            if (h != null)
                this.QueueDrawEntry(3, h, h.Position, false, 0.01f, ref state);

            // The fallback screen caster is queued on the same layer as the player caster.
            h = FallbackScreen;
            if (h != null)
                this.QueueDrawEntry(3, h, h.Position, false, 0.01f, ref state);

            GameNetwork network2 = ActiveDialog;
            if (network2 != null)
            {
                foreach (HeroActor item3 in ActiveDialog.GetHeroesById().Values)
                    this.QueueDrawEntry(4, item3, item3.Position, false, 0.01f, ref state);
                foreach (HeroActor item4 in ActiveDialog.GetPendingHeroes().Values)
                    this.QueueDrawEntry(4, item4, item4.Position, false, 0.01f, ref state);
            }

            List<Hero> list = Agents;
            foreach (Hero item5 in list)
                this.QueueDrawEntry(5, item5, item5.Position, false, 0.01f, ref state);

            if (ActiveDialog2?.Hero() != null)
                this.QueueDrawEntry(4, ActiveDialog2.Hero(), ActiveDialog2.Hero().Position, false, 0.01f, ref state);
        }

        /// <summary>
        /// Each layer assumes its own tag type; queuing a tag of the wrong type for a layer would
        /// throw an InvalidCastException here. Layers outside 0 to 6 draw nothing.
        /// </summary>
        private void DrawCommand(SpriteBatch sb, in DrawEntry e)
        {
            switch (e.Layer)
            {
                case 0:
                    ((Enemy)e.Tag).Draw(sb);
                    break;
                case 1:
                    LocalPlayer.Render(sb);
                    break;
                case 2:
                    this.DrawParticles(sb, e.Offset, e.IsVisible, e.Tag != null);
                    break;
                case 3:
                    ((Caster)e.Tag).DrawHero(sb);
                    break;
                case 4:
                    ((HeroActor)e.Tag).Draw(sb);
                    break;
                case 5:
                    ((Hero)e.Tag).Draw(sb);
                    break;
                case 6:
                    DrawBuilding((Building)e.Tag);
                    break;
            }
        }

        private void DrawParticles(SpriteBatch sb, Vector2 pos, bool playerConfused, bool heal)
        {
            // Confused states use the smoke animation, others sparks. In isometric mode the world
            // position is converted to screen space first.
            FrameAnimation singleton = (playerConfused ? smoke : sparks);
            Vector2 scale = (IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(pos.X, pos.Y) : pos);
            singleton.Draw(sb, scale, heal, 200f, null, 1f);
        }

        /// <summary>
        /// Advances both particle animations, then draws one effect per hero state straight to
        /// spriteBatch.
        /// </summary>
        private void UpdateParticles(GameTime gameTime)
        {
            if (ActiveDialog == null)
                return;
            if (ActiveDialog.HeroStates.Count == 0)
                return;

            smoke.Update(gameTime);
            sparks.Update(gameTime);

            foreach (KeyValuePair<int, (Vector2 pos, bool confused, bool heal)> effect in ActiveDialog.HeroStates)
                this.DrawParticles(spriteBatch, effect.Value.pos, effect.Value.confused, effect.Value.heal);
        }

        /// <summary>
        /// Picks the level texture from the tens digit of id: 47 gives 4, so Texture53. A negative
        /// id such as -35 gives -3 and falls into default, changing nothing.
        /// </summary>
        public void SpawnTileByCode(int id)
        {
            int num = id / 10;
            switch (num % 10)
            {
                default:
                    return;
                case 0:
                    ActiveLevel.SetTexture(textures.GetTexture31());
                    return;
                case 1:
                    ActiveLevel.SetTexture(textures.GetTexture51());
                    return;
                case 2:
                    ActiveLevel.SetTexture(textures.GetTexture522());
                    return;
                case 3:
                    ActiveLevel.SetTexture(textures.GetTexture60());
                    return;
                case 4:
                    ActiveLevel.SetTexture(textures.GetTexture53());
                    return;
                case 5:
                    ActiveLevel.SetTexture(textures.GetTexture54());
                    return;
                case 6:
                    ActiveLevel.SetTexture(textures.GetTexture55());
                    return;
                case 7:
                    ActiveLevel.SetTexture(textures.GetTexture56());
                    return;
                case 8:
                    ActiveLevel.SetTexture(textures.GetTexture57());
                    return;
                case 9:
                    ActiveLevel.SetTexture(textures.GetTexture58());
                    return;
            }
        }

        public bool IsTutorialActive
        {
            get { return tutorialActive; }
            private set { tutorialActive = value; }
        }

        public bool IsShopOpen
        {
            get { return shopOpen; }
            private set { shopOpen = value; }
        }

        public bool IsInventoryOpen
        {
            get { return inventoryOpen; }
            private set { inventoryOpen = value; }
        }

        /// <summary>
        /// Returns null when either the guard enemy or the grid is missing. Otherwise it offsets
        /// the guard's position by half a tile: with 300-pixel tiles, +150 on each axis.
        /// </summary>
        public Vector2? HoverCenter
        {
            get
            {
                if (GuardEnemy == null || Grid == null)
                    return null;

                return GuardEnemy.Position + new Vector2(Grid.GetTileSize() / 2f, Grid.GetTileSize() / 2f);
            }
        }

        public bool IsDragging
        {
            get { return dragging; }
            private set { dragging = value; }
        }

        /// <summary>
        /// Requires an active layout and an active level, plus either a drag in progress or the
        /// biome's burning flag.
        /// </summary>
        public bool CanPlace
        {
            get { return HasActiveLayout() && IsLevelActive && (IsDragging || BiomeData.IsBurning); }
        }

        public bool IsSelectionLocked
        {
            get { return selectionLocked; }
            private set { selectionLocked = value; }
        }
    }
}
