/*
 * Draws and runs a full-screen skill tree for the current hero's class and handles both the normal
 * and the planning way of spending points on it. Update and Draw each rebuild node screen
 * positions from the tree bounds, so hit-testing and drawing always use the same layout for the
 * current screen size. Outside planning, a left click on a node spends one game talent point and
 * adds a rank to the hero straight away. In planning mode, clicks only change a local plan capped
 * at 15 points, and the plan is handed to the game in one step from the confirm button. Update
 * reads the button rectangles that the previous Draw stored, so Draw must run before those buttons
 * can be clicked.
 */
using Boss;
using EvvaBex;
using Gameplay;
using Localization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Text;

namespace Game.Ui
{
    internal class SkillTreePanel2
    {
        /// <summary>
        /// Layout constants in pixels: nodes sit NodeMargin inside the tree bounds and one column
        /// step apart; row spacing is computed per screen height but never exceeds MaxRowSpacing.
        /// </summary>
        private const int NodeMargin = 30;
        private const int ColumnSpacing = 118;
        private const int MaxRowSpacing = 96;
        /// <summary>
        /// Seconds after opening during which clicks are ignored, measured against openTime.
        /// </summary>
        private const float InputDelay = 0.3f;

        private static readonly Color BackgroundColor = new Color(10, 9, 18);
        private static readonly Color GoldColor = new Color(255, 215, 0);

        /// <summary>
        /// Animation clock that keeps running while the panel is open; it drives pulses, rotations,
        /// sparks and twinkles and is never reset.
        /// </summary>
        private bool isOpen = false;
        private float time = default;
        /// <summary>
        /// Seconds since the last Open; it drives the fade-in in Draw and the InputDelay gate in
        /// Update.
        /// </summary>
        private float openTime = default;
        /// <summary>
        /// Set on Open so that a button already held when the panel opens is not counted as a new
        /// click; cleared once both buttons are released.
        /// </summary>
        private bool waitForRelease = false;
        /// <summary>
        /// Mouse state from the last Update, used to turn held buttons into single press edges.
        /// </summary>
        private Microsoft.Xna.Framework.Input.MouseState previousMouse = default;
        /// <summary>
        /// Node under the cursor, chosen in Update and read by Draw for the tooltip.
        /// </summary>
        private SkillNode hoveredNode = null;
        private readonly Dictionary<string, Point> nodePositions = new Dictionary<string, Point>();
        /// <summary>
        /// Per-node hover blend from 0 to 1, eased in Update and used for node size and glow.
        /// </summary>
        private readonly Dictionary<string, float> hoverAmounts = new Dictionary<string, float>();
        /// <summary>
        /// Short-lived click effects, each removed after 0.9 seconds of Age.
        /// </summary>
        private readonly List<BurstEffect> bursts = new List<BurstEffect>();
        /// <summary>
        /// Planned ranks keyed by node jgh; entries are added at 1 or more and removed when they
        /// drop to 0, so every stored value is positive.
        /// </summary>
        private readonly Dictionary<string, int> plannedRanks = new Dictionary<string, int>();
        /// <summary>
        /// Class that the plan was built for; when the hero's class differs, the plan is discarded.
        /// </summary>
        private HeroClass plannedClass = default;
        /// <summary>
        /// True after a first confirm click made while points are still unspent; a second click
        /// then applies the plan.
        /// </summary>
        private bool confirmArmed = false;
        /// <summary>
        /// Set only on the Update where a plan is applied, and cleared at the start of the next
        /// Update.
        /// </summary>
        private bool appliedThisFrame = false;
        /// <summary>
        /// Hit areas written by Draw while planning and set to Rectangle.Empty otherwise, so a
        /// stale rectangle cannot catch clicks.
        /// </summary>
        private Rectangle confirmButton = default;
        private Rectangle resetButton = default;

        /// <summary>
        /// Planning applies in endless mode until the game reports ready; in every other state the
        /// tree reflects the hero's real items.
        /// </summary>
        private static bool IsPlanning => MainGame.Instance.IsEndlessMode && !MainGame.Instance.IsReady;

        private int PlannedPoints
        {
            // Sums the planned ranks; since each stored value is positive, an empty plan gives 0.
            get
            {
                int total = 0;
                foreach (int rank in plannedRanks.Values)
                {
                    total += rank;
                }

                return total;
            }
        }

        /// <summary>
        /// Returns the rank shown and checked for a node: the hero's item count normally, the
        /// planned rank while planning, and 0 for a node that is not in the plan.
        /// </summary>
        private int GetRank(Hero hero, string id)
        {
            if (!IsPlanning)
            {
                return hero.GetItemCount(id);
            }

            return plannedRanks.TryGetValue(id, out int rank) ? rank : 0;
        }

        /// <summary>
        /// Normal mode shows the game's talent points and endless mode outside planning shows 0.
        /// While planning, the 15-point budget minus planned ranks is used, for example 15 - 11 =
        /// 4.
        /// </summary>
        private int GetAvailablePoints(MainGame game)
        {
            if (!IsPlanning)
            {
                return game.IsEndlessMode ? 0 : game.TalentPoints;
            }

            return 15 - this.PlannedPoints;
        }

        public bool IsShowing => isOpen;

        /// <summary>
        /// Stays true for the one Update frame in which a plan was applied, even though the panel
        /// has already closed by then.
        /// </summary>
        public bool IsVisibleOrReset => isOpen || appliedThisFrame;

        public void Toggle()
        {
            if (isOpen)
            {
                this.Close();
                return;
            }

            this.Open();
        }

        /// <summary>
        /// Opening needs a hero; without one, a prefixed message is posted and the panel stays
        /// closed. Every message added to Messages also gets a 0f entry in LogTimes, and this
        /// pairing is kept throughout the file.
        /// </summary>
        public void Open()
        {
            Hero hero = MainGame.Instance.GetScreen();
            if (hero == null)
            {
                string prefix = MainGame.Instance.IsEndlessMode ? LocalizedText.BGO() : LocalizedText.BGn();
                MainGame.Instance.Messages.Add(prefix + LocalizedText.BGo());
                MainGame.Instance.LogTimes.Add(0f);
                return;
            }

            isOpen = true;
            openTime = 0f;
            // Drops any press still in progress and resets the fade, the effects, the confirm
            // arming and the button hit areas. The plan itself survives a close and reopen unless
            // the class has changed.
            waitForRelease = true;
            bursts.Clear();
            confirmArmed = false;
            confirmButton = resetButton = Rectangle.Empty;
            if (plannedClass != hero.Class)
            {
                plannedRanks.Clear();
                plannedClass = hero.Class;
            }
        }

        public void Close()
        {
            isOpen = false;
        }

        /// <summary>
        /// Drops the whole plan, disarms confirm and closes the panel.
        /// </summary>
        public void ResetPurchases()
        {
            plannedRanks.Clear();
            confirmArmed = false;
            this.Close();
        }

        /// <summary>
        /// Claims every point while open, which matches the full-screen background drawn in Draw.
        /// </summary>
        public bool HitTest(Point point) => isOpen;

        /// <summary>
        /// Fits six row steps into the height left after 300 pixels of reserved space, clamped to
        /// 64..96. For example, 720 pixels high gives (720 - 300) / 6 = 70.
        /// </summary>
        private static int GetRowSpacing(int screenHeight) => Math.Min(MaxRowSpacing, Math.Max(64, (screenHeight - 150 - 90 - 60) / 6));

        /// <summary>
        /// The tree area is four column steps plus 60 wide and six row steps plus 60 tall, centred
        /// horizontally and kept at least 150 from the top. At 1280×720 this is 532×480, and the
        /// top is max(150, 130) = 150, so x = 374.
        /// </summary>
        private Rectangle GetTreeBounds(int screenWidth, int screenHeight)
        {
            int width = 4 * ColumnSpacing + 60;
            int height = 6 * GetRowSpacing(screenHeight) + 60;
            int top = Math.Max(150, (screenHeight - height) / 2 + 10);
            return new Rectangle((screenWidth - width) / 2, top, width, height);
        }

        /// <summary>
        /// Rebuilds nodePositions each call, so a change of screen size or class takes effect on
        /// the next frame. Each node maps to tree origin + margin + jgi column steps across and jgj
        /// row steps down.
        /// </summary>
        private void LayoutNodes(HeroClass heroClass, int screenWidth, int screenHeight)
        {
            nodePositions.Clear();
            var bounds = this.GetTreeBounds(screenWidth, screenHeight);
            foreach (var node in SkillDatabase.B(heroClass))
            {
                nodePositions[node.jgh] = new Point(bounds.X + NodeMargin + node.jgi * ColumnSpacing,
                    bounds.Y + NodeMargin + node.jgj * GetRowSpacing(screenHeight));
            }
        }

        /// <summary>
        /// A node can take another rank while its rank is below jgl and it either has no entries in
        /// jgm or at least one jgm entry has a rank above 0. A single ranked prerequisite is
        /// enough; not all of them are needed.
        /// </summary>
        private bool CanLearn(Hero hero, SkillNode node)
        {
            if (this.GetRank(hero, node.jgh) >= node.jgl)
            {
                return false;
            }

            if (node.jgm.Length == 0)
            {
                return true;
            }

            foreach (string prerequisite in node.jgm)
            {
                if (this.GetRank(hero, prerequisite) > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks that removing one planned rank keeps the rest of the plan connected. Only planned
        /// nodes can be refunded, and dropping a rank from a node above rank 1 never removes it
        /// from the plan.
        /// </summary>
        private bool CanRefund(HeroClass heroClass, SkillNode node)
        {
            if (!plannedRanks.TryGetValue(node.jgh, out int rank) || rank <= 0)
            {
                return false;
            }

            if (rank > 1)
            {
                return true;
            }

            // For the last rank, the code pretends the node is gone. It grows a reachable set from
            // planned nodes with no prerequisites, adding any planned node with a prerequisite
            // already in the set, and repeats until a full pass adds nothing.
            List<SkillNode> nodes = SkillDatabase.B(heroClass);
            HashSet<string> reachable = new HashSet<string>();
            bool changed = true;
            while (changed)
            {
                changed = false;
                foreach (SkillNode other in nodes)
                {
                    if (other.jgh == node.jgh || reachable.Contains(other.jgh) ||
                        !plannedRanks.ContainsKey(other.jgh))
                    {
                        continue;
                    }

                    bool connected = other.jgm.Length == 0;
                    foreach (string prerequisite in other.jgm)
                    {
                        if (reachable.Contains(prerequisite))
                        {
                            connected = true;
                            break;
                        }
                    }

                    if (connected)
                    {
                        reachable.Add(other.jgh);
                        changed = true;
                    }
                }
            }

            // Every other planned node must be reachable. Example: planned A with no prerequisites
            // and B requiring only A; refunding A leaves B unreachable, so this returns false.
            foreach (string id in plannedRanks.Keys)
            {
                if (id != node.jgh && !reachable.Contains(id))
                {
                    return false;
                }
            }

            return true;
        }

        public void Update(GameTime gameTime)
        {
            // Cleared before the open check, so IsVisibleOrReset reports an applied plan for
            // exactly one frame.
            this.appliedThisFrame = false;
            if (!this.isOpen)
            {
                return;
            }

            var elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            this.time += elapsed;
            this.openTime += elapsed;
            // Iterates backwards so that RemoveAt does not skip the next burst.
            for (var i = this.bursts.Count - 1; i >= 0; i--)
            {
                this.bursts[i].Age += elapsed;
                if (this.bursts[i].Age > 0.9f)
                {
                    this.bursts.RemoveAt(i);
                }
            }

            MainGame game = MainGame.Instance;
            Hero hero = game.GetScreen();
            if (hero == null)
            {
                this.Close();
                return;
            }

            bool planning = IsPlanning;
            // Catches a class change that happens while the panel is open, which Open alone would
            // miss.
            if (this.plannedClass != hero.Class)
            {
                this.plannedRanks.Clear();
                this.plannedClass = hero.Class;
            }

            this.LayoutNodes(hero.Class, game.ScreenWidth, game.ScreenHeight);
            var mouse = MouseInput.A();
            var mousePosition = mouse.Position;
            this.hoveredNode = null;
            // Hover means within 34 pixels of a node's centre. Blends move 7 per second, so a full
            // fade takes about 0.14 seconds. If circles overlap, the last node in the list wins.
            foreach (SkillNode node in SkillDatabase.B(hero.Class))
            {
                var position = this.nodePositions[node.jgh];
                var hovered = Vector2.Distance(position.ToVector2(), mousePosition.ToVector2()) <= 34f;
                var current = this.hoverAmounts.TryGetValue(node.jgh, out float amount) ? amount : 0f;
                this.hoverAmounts[node.jgh] = MathHelper.Clamp(current + (hovered ? elapsed * 7f : -elapsed * 7f), 0f, 1f);
                if (hovered)
                {
                    this.hoveredNode = node;
                }
            }

            // Hover still animates while waiting, but no click is read. previousMouse is updated
            // so the first new press is detected as a clean edge.
            if (this.waitForRelease)
            {
                if (mouse.LeftButton == Microsoft.Xna.Framework.Input.ButtonState.Released &&
                    mouse.RightButton == Microsoft.Xna.Framework.Input.ButtonState.Released)
                {
                    this.waitForRelease = false;
                }

                this.previousMouse = mouse;
                return;
            }

            // A click counts only on the frame a button goes from released to pressed, so holding
            // a button does not repeat purchases.
            bool leftClick = mouse.LeftButton == Microsoft.Xna.Framework.Input.ButtonState.Pressed &&
                             this.previousMouse.LeftButton == Microsoft.Xna.Framework.Input.ButtonState.Released;
            bool rightClick = mouse.RightButton == Microsoft.Xna.Framework.Input.ButtonState.Pressed &&
                              this.previousMouse.RightButton == Microsoft.Xna.Framework.Input.ButtonState.Released;
            this.previousMouse = mouse;
            // previousMouse was already stored above, so a press made during the delay is not
            // replayed as a click once the delay ends.
            if (this.openTime < InputDelay)
            {
                return;
            }

            if (planning)
            {
                this.HandlePlanningInput(game, hero, mousePosition, leftClick, rightClick);
                return;
            }

            if (!leftClick || this.hoveredNode == null)
            {
                return;
            }

            // Endless mode outside planning is view-only, so clicks do nothing.
            if (game.IsEndlessMode)
            {
                return;
            }

            if (!this.CanLearn(hero, this.hoveredNode))
            {
                // Picks the message by cause: a node at its jgl cap gets one suffix, and a node
                // blocked by prerequisites gets another.
                game.Messages.Add(hero.GetItemCount(this.hoveredNode.jgh) >= this.hoveredNode.jgl
                    ? LocalizedText.BGP() + this.hoveredNode.a + LocalizedText.BGQ()
                    : LocalizedText.BGP() + this.hoveredNode.a + LocalizedText.BGp());
                game.LogTimes.Add(0f);
                return;
            }

            if (game.TalentPoints <= 0)
            {
                game.Messages.Add(LocalizedText.BGq());
                game.LogTimes.Add(0f);
                return;
            }

            // Spends one talent point before adding the rank; the check above keeps TalentPoints
            // from going below zero.
            game.TalentPoints--;
            hero.AddItem(this.hoveredNode, true);
            this.bursts.Add(new BurstEffect
            {
                Origin = this.nodePositions[this.hoveredNode.jgh].ToVector2(),
                Tint = SkillDatabase.a(hero.Class)
            });
            SoundPlayer.A(game.Hud.O());
            game.Messages.Add($"{LocalizedText.BGP()}{this.hoveredNode.a}{LocalizedText.BGR()}{hero.GetItemCount(this.hoveredNode.jgh)}{LocalizedText.cp()}{this.hoveredNode.jgl}{LocalizedText.gi()}");
            game.LogTimes.Add(0f);
        }

        /// <summary>
        /// Button clicks are handled before node clicks, so a click on a button never also changes
        /// a node behind it.
        /// </summary>
        private void HandlePlanningInput(MainGame game, Hero hero, Point mousePosition, bool leftClick, bool rightClick)
        {
            if (!leftClick && !rightClick)
            {
                return;
            }

            // Computed once, before any change this frame, and used both for confirm arming and
            // the learn budget.
            int remaining = 15 - PlannedPoints;
            if (leftClick && confirmButton.Contains(mousePosition))
            {
                SoundPlayer.A(game.Hud.O());
                // Confirming with points left takes two clicks: the first only arms. With 0
                // remaining, a single click applies the plan.
                if (remaining > 0 && !confirmArmed)
                {
                    confirmArmed = true;
                    return;
                }

                // Copies the plan before clearing it, because the dictionary is a shared reference
                // and clearing it would otherwise empty what SetActiveSlots receives.
                var plan = new Dictionary<string, int>(this.plannedRanks);
                this.plannedRanks.Clear();
                this.confirmArmed = false;
                this.appliedThisFrame = true;
                this.Close();
                game.SetActiveSlots(plan);
                return;
            }

            // The plan is cleared even when it is already empty; the sound plays only if something
            // was actually removed.
            if (leftClick && resetButton.Contains(mousePosition))
            {
                if (plannedRanks.Count > 0)
                {
                    SoundPlayer.A(game.Hud.O());
                }

                this.plannedRanks.Clear();
                this.confirmArmed = false;
                return;
            }

            if (hoveredNode == null)
            {
                return;
            }

            // While planning, this is the planned rank, so a right click on a node that is not in
            // the plan returns at the next check.
            int rank = this.GetRank(hero, this.hoveredNode.jgh);
            if (rightClick)
            {
                if (rank <= 0)
                {
                    return;
                }
                else
                {
                    // Refusal means another planned node depends on this one for its only
                    // connection; a message names the node.
                    if (!this.CanRefund(hero.Class, this.hoveredNode))
                    {
                        game.Messages.Add(LocalizedText.BGr() + this.hoveredNode.a + LocalizedText.BGS());
                        game.LogTimes.Add(0f);
                        return;
                    }

                    // Lowers the rank by one, or removes the entry at rank 1 so no zero values are
                    // stored. Any change disarms confirm so that the confirm label and count stay
                    // accurate.
                    if (rank > 1)
                    {
                        this.plannedRanks[this.hoveredNode.jgh] = rank - 1;
                    }
                    else
                    {
                        this.plannedRanks.Remove(this.hoveredNode.jgh);
                    }

                    this.confirmArmed = false;
                    SoundPlayer.A(game.Hud.O(), 0.6f);
                }

                return;
            }

            // Messages mirror the normal-mode ones but use the planning prefix.
            if (!this.CanLearn(hero, this.hoveredNode))
            {
                game.Messages.Add(rank >= this.hoveredNode.jgl
                    ? LocalizedText.BGr() + this.hoveredNode.a + LocalizedText.BGT()
                    : LocalizedText.BGr() + this.hoveredNode.a + LocalizedText.BGs());
                game.LogTimes.Add(0f);
                return;
            }

            // The budget check comes after CanLearn, so a maxed or locked node reports that reason
            // rather than the budget.
            if (remaining <= 0)
            {
                game.Messages.Add($"{LocalizedText.BGt()}{15}{LocalizedText.BGU()}");
                game.LogTimes.Add(0f);
                return;
            }

            this.plannedRanks[this.hoveredNode.jgh] = rank + 1;
            this.confirmArmed = false;
            this.bursts.Add(new BurstEffect
            {
                Origin = this.nodePositions[this.hoveredNode.jgh].ToVector2(),
                Tint = SkillDatabase.a(hero.Class)
            });
            SoundPlayer.A(game.Hud.O());
        }

        /// <summary>
        /// Draws back to front: backdrop layers, side panel, column titles, connection lines,
        /// nodes, bursts, tooltip and footer. The order decides what covers what. Draw quietly
        /// skips when there is no hero, pixel texture or font.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            if (!this.isOpen)
            {
                return;
            }

            MainGame game = MainGame.Instance;
            Hero hero = game.GetScreen();
            if (hero == null)
            {
                return;
            }

            Texture2D pixel = game.pixelTexture2.A();
            var font = game.Font;
            if (pixel == null || font == null)
            {
                return;
            }

            int screenWidth = game.ScreenWidth;
            int screenHeight = game.ScreenHeight;
            // The fade reaches full opacity 0.25 seconds after opening, and every colour below is
            // multiplied by it.
            float fade = MathHelper.Clamp(this.openTime * 4f, 0f, 1f);
            Color accent = SkillDatabase.a(hero.Class);
            List<SkillNode> nodes = SkillDatabase.B(hero.Class);
            this.LayoutNodes(hero.Class, screenWidth, screenHeight);
            var tree = this.GetTreeBounds(screenWidth, screenHeight);
            var treeCenter = new Vector2(tree.X + tree.Width / 2f, tree.Y + tree.Height / 2f);

            spriteBatch.Draw(pixel, new Rectangle(0, 0, screenWidth, screenHeight), BackgroundColor * (0.92f * fade));
            DrawGradient(spriteBatch, pixel, new Rectangle(0, 0, screenWidth, screenHeight / 2),
                Color.Lerp(BackgroundColor, accent, 0.22f), BackgroundColor, 0.9f * fade);
            DrawStars(spriteBatch, pixel, new Rectangle(0, 0, screenWidth, screenHeight), accent, this.time, 110, fade);
            DrawRuneCircle(spriteBatch, pixel, treeCenter, tree.Height * 0.62f, accent, this.time, fade);
            DrawEmbers(spriteBatch, pixel, new Rectangle(0, 0, screenWidth, screenHeight), accent, this.time, 40, fade);
            DrawVignette(spriteBatch, pixel, new Rectangle(0, 0, screenWidth, screenHeight), fade);

            int panelWidth = 300;
            // The side panel sits 60 pixels to the left of the tree, but never closer than 16 to
            // the screen edge.
            int panelX = Math.Max(16, tree.X - panelWidth - 60);
            int panelY = tree.Y;
            spriteBatch.Draw(pixel, new Rectangle(panelX, panelY, panelWidth, 4), accent * (0.7f * fade));

            string title = LocalizedText.BGu();
            float titleScale = 1.35f;
            var titleSize = font.MeasureString(title) * titleScale;
            DrawOutlinedText(spriteBatch, font, title, new Vector2(panelX, panelY + 14), titleScale, GoldColor * fade,
                Color.Black * (0.8f * fade));

            string classTitle = Hero.GetClassTitle(hero.Class).ToUpperInvariant();
            DrawOutlinedText(spriteBatch, font, classTitle, new Vector2(panelX, panelY + 14 + titleSize.Y + 4f), 0.95f,
                accent * fade, Color.Black * (0.8f * fade));

            // The vertical cursor y advances past each drawn element's measured height times its
            // scale, plus a gap, so text at any size stacks without overlap.
            float y = panelY + 14 + titleSize.Y + 4f + font.MeasureString(classTitle).Y * 0.95f + 4f + 22f;

            bool endless = game.IsEndlessMode;
            bool planning = IsPlanning;
            int available = GetAvailablePoints(game);
            string pointsLabel = planning ? LocalizedText.BGW() : endless ? LocalizedText.BGv() : LocalizedText.BGV();
            DrawOutlinedText(spriteBatch, font, pointsLabel, new Vector2(panelX, y), 0.72f, new Color(200, 190, 230) * fade,
                Color.Black * (0.7f * fade));
            y += font.MeasureString(pointsLabel).Y * 0.72f + 2f;

            // In endless mode outside planning, the big number is the hero's total item count, not
            // points. available is 0 then, so it shows in gray without the glow.
            string pointsText;
            if (!endless || planning)
            {
                pointsText = available.ToString();
            }
            else
            {
                int totalItems = hero.GetTotalItemCount();
                pointsText = totalItems.ToString();
            }

            // One pulse value shared by the number's colour and glow, in the range 0..1 at 3
            // radians per second.
            float pulse = 0.5f + 0.5f * MathF.Sin(this.time * 3f);
            Color pointsColor = available > 0 ? Color.Lerp(GoldColor, Color.White, 0.3f * pulse) : Color.Gray;
            Vector2 pointsSize = font.MeasureString(pointsText) * 2.4f;
            if (available > 0)
            {
                var glowCenter = new Vector2(panelX + pointsSize.X / 2f, y + pointsSize.Y / 2f);
                float glowRadius = Math.Max(pointsSize.X, pointsSize.Y) / 2f + 14f + pulse * 4f;
                FillCircle(spriteBatch, pixel, glowCenter, glowRadius, GoldColor * ((0.1f + 0.08f * pulse) * fade));
            }

            DrawOutlinedText(spriteBatch, font, pointsText, new Vector2(panelX, y), 2.4f, pointsColor * fade,
                Color.Black * (0.85f * fade));
            y += pointsSize.Y + 18f;

            spriteBatch.Draw(pixel, new Rectangle(panelX, (int)y, panelWidth, 1), accent * (0.35f * fade));
            y += 12f;

            string spentText = !planning
                ? LocalizedText.BGw() + hero.GetTotalItemCount()
                : LocalizedText.BGX() + this.PlannedPoints + LocalizedText.Dn() + 15;
            DrawOutlinedText(spriteBatch, font, spentText, new Vector2(panelX, y), 0.7f, new Color(200, 190, 230) * fade,
                Color.Black * (0.7f * fade));
            y += font.MeasureString(spentText).Y * 0.7f + 6f;

            string hint = planning
                ? LocalizedText.BGZ()
                : !endless ? LocalizedText.BGx() + 5 + LocalizedText.BGY() : LocalizedText.BGy();
            DrawOutlinedText(spriteBatch, font, hint, new Vector2(panelX, y), 0.65f, new Color(150, 140, 180) * fade,
                Color.Black * (0.7f * fade));

            // Button rectangles are stored here for Update's hit tests on later frames. The armed
            // confirm label shows how many points would be left unspent.
            if (planning)
            {
                y += font.MeasureString(hint).Y * 0.65f + 22f;
                var mousePosition = MouseInput.A().Position;
                confirmButton = new Rectangle(panelX, (int)y, panelWidth, 52);
                resetButton = new Rectangle(panelX, confirmButton.Bottom + 10, panelWidth, 34);
                string confirmText = !confirmArmed ? LocalizedText.BGz() : $"{available}{LocalizedText.BgA()}";
                var confirmFill = confirmArmed ? new Color(170, 105, 30) : new Color(45, 130, 60);
                DrawButton(spriteBatch, pixel, font, this.confirmButton, confirmText, confirmFill,
                    available == 0 || confirmArmed ? GoldColor : Color.White, 0.9f,
                    confirmButton.Contains(mousePosition), fade);
                DrawButton(spriteBatch, pixel, font, resetButton, LocalizedText.Bga(), new Color(52, 48, 74),
                    new Color(200, 190, 230), 0.65f,
                    plannedRanks.Count > 0 && resetButton.Contains(mousePosition),
                    fade);
            }
            else
            {
                this.confirmButton = resetButton = Rectangle.Empty;
            }

            string[] columnTitles = SkillDatabase.A(hero.Class);
            // Draws exactly three column headings, placed at two column steps apart: offsets 0,
            // 236 and 472 from the tree margin. This reads indices 0..2 from the array given by
            // SkillDatabase.A.
            for (int column = 0; column < 3; column++)
            {
                int columnX = tree.X + NodeMargin + column * 2 * ColumnSpacing;
                Vector2 columnTitleSize = font.MeasureString(columnTitles[column]) * 0.7f;
                spriteBatch.Draw(pixel, new Rectangle(columnX - 60, tree.Y - 36, 120, 2), accent * (0.5f * fade));
                DrawOutlinedText(spriteBatch, font, columnTitles[column],
                    new Vector2(columnX - columnTitleSize.X / 2f, tree.Y - 34), 0.7f,
                    Color.Lerp(accent, Color.White, 0.4f) * fade,
                    Color.Black * (0.8f * fade));
            }

            foreach (SkillNode node in nodes)
            {
                Point nodePosition = this.nodePositions[node.jgh];
                foreach (string prerequisite in node.jgm)
                {
                    // Prerequisites that have no laid-out node are skipped, so only links between
                    // visible nodes are drawn.
                    if (!nodePositions.TryGetValue(prerequisite, out Point prerequisitePosition))
                    {
                        continue;
                    }

                    bool prerequisiteLearned = this.GetRank(hero, prerequisite) > 0;
                    bool nodeLearned = this.GetRank(hero, node.jgh) > 0;
                    var baseLineColor = new Color(60, 58, 80) * fade;
                    // A 5-pixel dark base line is always drawn. A thinner coloured line goes over
                    // it when the prerequisite has a rank, and turns gold once the node has a rank
                    // too.
                    DrawLine(spriteBatch, pixel, prerequisitePosition.ToVector2(), nodePosition.ToVector2(), 5f, baseLineColor);
                    if (prerequisiteLearned)
                    {
                        var lineColor = (nodeLearned ? GoldColor : Color.Lerp(accent, Color.White, 0.3f)) * (0.85f * fade);
                        DrawLine(spriteBatch, pixel, prerequisitePosition.ToVector2(), nodePosition.ToVector2(), 2f, lineColor);
                        // The spark moves from prerequisite to node at 0.6 of the path per second.
                        // The start's X offset shifts the phase, so sparks on different links do
                        // not line up.
                        float progress = (this.time * 0.6f + prerequisitePosition.X * 0.01f) % 1f;
                        var spark = Vector2.Lerp(prerequisitePosition.ToVector2(), nodePosition.ToVector2(), progress);
                        spriteBatch.Draw(pixel, new Rectangle((int)spark.X - 2, (int)spark.Y - 2, 4, 4), Color.White * (0.8f * fade));
                    }
                }
            }

            foreach (SkillNode node in nodes)
            {
                this.DrawNode(spriteBatch, pixel, font, hero, node, accent, fade);
            }

            foreach (BurstEffect burst in this.bursts)
            {
                // Age runs from 0 to 0.9, giving progress 0..1: the ring grows from radius 30 to
                // 120 and its 12 particles fly out to 150 while both fade out.
                float progress = burst.Age / 0.9f;
                float radius = 30f + progress * 90f;
                DrawRing(spriteBatch, pixel, burst.Origin, radius, 3f, Color.Lerp(burst.Tint, Color.White, 0.4f) * ((1f - progress) * fade));
                for (int i = 0; i < 12; i++)
                {
                    float angle = MathF.PI * 2f * i / 12f + burst.Age * 2f;
                    var particle = burst.Origin + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * (30f + progress * 120f);
                    spriteBatch.Draw(pixel, new Rectangle((int)particle.X - 2, (int)particle.Y - 2, 4, 4), Color.White * ((1f - progress) * fade));
                }
            }

            if (this.hoveredNode != null)
            {
                this.DrawTooltip(spriteBatch, pixel, font, hero, this.hoveredNode, accent, fade, MouseInput.A().Position);
            }

            // Footer text follows the three modes, centred 18 pixels above the bottom edge.
            string footer = planning ? LocalizedText.BgC() : endless ? LocalizedText.Bgb() : LocalizedText.BgB();
            Vector2 footerSize = font.MeasureString(footer) * 0.75f;
            DrawOutlinedText(spriteBatch, font, footer, new Vector2((screenWidth - footerSize.X) / 2f, screenHeight - footerSize.Y - 18f), 0.75f, new Color(180, 170, 210) * fade,
                Color.Black * (0.7f * fade));
        }

        /// <summary>
        /// Draws one node as stacked circles: a glow, a frame, a dark ring and an inner fill. The
        /// icon goes on top, then orbiting dots, capstone gems and a rank badge. The frame colour
        /// is gold at cap, blended when ranked, accent when learnable and gray otherwise.
        /// </summary>
        private void DrawNode(SpriteBatch spriteBatch, Texture2D pixel, SpriteFont font, Hero hero, SkillNode node, Color accent, float alpha)
        {
            Point position = this.nodePositions[node.jgh];
            Vector2 center = position.ToVector2();
            int rank = this.GetRank(hero, node.jgh);
            bool learned = rank > 0;
            bool maxed = rank >= node.jgl;
            // A node is shown as learnable only when a click could actually add a rank; endless
            // mode outside planning never shows it.
            bool learnable = this.CanLearn(hero, node) && (IsPlanning || !MainGame.Instance.IsEndlessMode);
            float hover = this.hoverAmounts.TryGetValue(node.jgh, out float amount) ? amount : 0f;
            // The pulse phase depends on X, so nodes in different columns pulse out of step.
            float pulse = 0.5f + 0.5f * MathF.Sin(this.time * 3f + position.X * 0.02f);
            // A jgj of 6 marks a capstone, which is drawn 4 pixels larger with four diamond gems
            // around it.
            bool isCapstone = node.jgj == 6;
            float radius = 30f + (isCapstone ? 4f : 0f) + hover * 3f;
            if (learned)
            {
                FillCircle(spriteBatch, pixel, center, radius + 10f, GoldColor * ((0.16f + 0.1f * hover) * alpha));
            }
            else if (learnable)
            {
                FillCircle(spriteBatch, pixel, center, radius + 10f + pulse * 3f, accent * ((0.14f + 0.12f * pulse + 0.12f * hover) * alpha));
            }

            var frameColor = maxed ? GoldColor : learned ? Color.Lerp(GoldColor, accent, 0.35f) : learnable ? accent : new Color(70, 68, 90);
            FillCircle(spriteBatch, pixel, center, radius + 3f, Color.Lerp(frameColor, Color.White, 0.25f * hover) * alpha);
            FillCircle(spriteBatch, pixel, center, radius, new Color(16, 14, 28) * (0.98f * alpha));
            FillCircle(spriteBatch, pixel, center, radius - 3f, Color.Lerp(BackgroundColor, frameColor, learned ? 0.35f : learnable ? 0.18f : 0.06f) * alpha);
            var icon = MainGame.Instance.pixelTexture2.B(node.b);
            if (icon != null)
            {
                // The icon is inset 6 pixels from the radius, so for a radius of 30 it is 48
                // pixels square.
                int iconSize = (int)((radius - 6f) * 2f);
                Color iconColor = learned ? Color.White : learnable ? new Color(230, 230, 240) : new Color(95, 95, 110);
                spriteBatch.Draw(icon, new Rectangle(position.X - iconSize / 2, position.Y - iconSize / 2, iconSize, iconSize), iconColor * alpha);
            }

            if (learned)
            {
                for (int i = 0; i < 8; i++)
                {
                    float angle = this.time * 0.8f + MathF.PI * 2f * i / 8f;
                    var orbit = center + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * (radius + 3f);
                    spriteBatch.Draw(pixel, new Rectangle((int)orbit.X - 1, (int)orbit.Y - 1, 3, 3), Color.White * (0.75f * alpha));
                }
            }

            if (isCapstone)
            {
                foreach (Vector2 direction in new[]
                {
                    new Vector2(0f, -1f), new Vector2(0f, 1f), new Vector2(-1f, 0f), new Vector2(1f, 0f)
                })
                {
                    Vector2 gemCenter = center + direction * (radius + 9f);
                    DrawDiamond(spriteBatch, pixel, new Point((int)gemCenter.X, (int)gemCenter.Y), 4, frameColor * alpha, Color.White * (0.8f * alpha));
                }
            }

            // Nodes with a jgl of 1 or less and no rank have no badge. Any ranked node, or any
            // node with more than one rank available, shows rank/jgl in the lower right.
            if (node.jgl <= 1 && !learned)
            {
                return;
            }

            string rankText = $"{rank}{LocalizedText.cp()}{node.jgl}";
            const float rankScale = 0.6f;
            Vector2 rankSize = font.MeasureString(rankText) * rankScale;
            var badge = new Rectangle(position.X + (int)radius - (int)rankSize.X - 4, position.Y + (int)radius - (int)rankSize.Y - 2, (int)rankSize.X + 8,
                (int)rankSize.Y + 2);
            spriteBatch.Draw(pixel, badge, Color.Black * (0.85f * alpha));
            DrawBorder(spriteBatch, pixel, badge, 1, frameColor * (0.8f * alpha));
            spriteBatch.DrawString(font, rankText, new Vector2(badge.X + 4, badge.Y + 1), (maxed ? GoldColor : Color.White) * alpha, 0f, Vector2.Zero,
                rankScale, SpriteEffects.None,
                0f);
        }

        /// <summary>
        /// Builds a list of text lines with colour and scale, measures them all, then sizes and
        /// places the box, so the box always fits its contents.
        /// </summary>
        private void DrawTooltip(SpriteBatch spriteBatch, Texture2D pixel, SpriteFont font, Hero hero, SkillNode node, Color accent, float alpha, Point mousePosition)
        {
            int rank = GetRank(hero, node.jgh);
            bool learnable = CanLearn(hero, node);
            bool endless = MainGame.Instance.IsEndlessMode;
            bool planning = IsPlanning;
            var lines = new List<(string Text, Color Color, float Scale)>
            {
                (node.a, Color.Lerp(accent, Color.White, 0.35f), 1f),
                ($"{LocalizedText.BGA()}{rank}{LocalizedText.cp()}{node.jgl}{(node.jgj == 6 ? LocalizedText.Bgc() : LocalizedText.t())}",
                    rank >= node.jgl ? GoldColor : Color.LightGray, 0.7f)
            };
            // The description is wrapped to 380 pixels at the same 0.78 scale used to draw it.
            foreach (string line in WrapText(font, node.B, 0.78f, 380f))
            {
                lines.Add((line, Color.White, 0.78f));
            }

            if (node.jgm.Length != 0)
            {
                StringBuilder requirements = new StringBuilder(LocalizedText.BgD());
                for (int i = 0; i < node.jgm.Length; i++)
                {
                    SkillNode prerequisite = SkillDatabase.A(hero.Class, node.jgm[i]);
                    // Names each prerequisite by its node's a value when found, and falls back to
                    // the raw id otherwise.
                    requirements.Append(prerequisite?.a ?? node.jgm[i]);
                    if (i < node.jgm.Length - 1)
                    {
                        requirements.Append(LocalizedText.Bgd());
                    }
                }

                lines.Add((requirements.ToString(), new Color(190, 180, 220), 0.68f));
            }

            // The status line uses different wording in each mode. Endless mode outside planning
            // says only whether the node is owned.
            if (planning)
            {
                string status = rank >= node.jgl ? LocalizedText.BgF() : rank > 0 ? LocalizedText.Bge() : learnable ? LocalizedText.BgE() : LocalizedText.BfO();
                lines.Add((status, rank >= node.jgl ? GoldColor : learnable ? new Color(140, 255, 170) : Color.Gray, 0.7f));
            }
            else if (endless)
            {
                lines.Add((rank > 0 ? LocalizedText.BgG() : LocalizedText.Bgf(), rank > 0 ? GoldColor : Color.Gray, 0.7f));
            }
            else
            {
                lines.Add((rank >= node.jgl ? LocalizedText.BgH() : learnable ? LocalizedText.Bgg() : LocalizedText.BfO(),
                    rank >= node.jgl ? GoldColor : learnable ? new Color(140, 255, 170) : Color.Gray, 0.7f));
            }

            float maxWidth = 0f;
            var totalHeight = 12f;
            foreach ((string Text, Color Color, float Scale) line in lines)
            {
                string text = line.Text;
                float scale = line.Scale;
                Vector2 size = font.MeasureString(text) * scale;
                maxWidth = Math.Max(maxWidth, size.X);
                totalHeight += size.Y + 4f;
            }

            // Padding: 14 pixels each side horizontally, with 12 above the first line plus 8 more
            // for the box height.
            int width = (int)maxWidth + 28;
            int height = (int)totalHeight + 8;
            int x = mousePosition.X + 22;
            int top = mousePosition.Y - height / 2;
            // The box opens to the right of the cursor and flips to the left if it would pass
            // within 10 pixels of the right edge; its top is then kept 10 pixels inside the
            // screen.
            if (x + width > MainGame.Instance.ScreenWidth - 10)
            {
                x = mousePosition.X - width - 22;
            }

            top = Math.Clamp(top, 10, MainGame.Instance.ScreenHeight - height - 10);
            var box = new Rectangle(x, top, width, height);
            spriteBatch.Draw(pixel, new Rectangle(box.X - 3, box.Y - 3, box.Width + 6, box.Height + 6), accent * (0.55f * alpha));
            spriteBatch.Draw(pixel, box, BackgroundColor * (0.97f * alpha));
            DrawBorder(spriteBatch, pixel, box, 1, Color.Lerp(accent, Color.White, 0.5f) * (0.6f * alpha));
            var lineY = box.Y + 10f;
            foreach ((string Text, Color Color, float Scale) line in lines)
            {
                string text = line.Text;
                Color color = line.Color;
                float scale = line.Scale;
                // Each line is drawn twice: a black copy shifted by one pixel as a shadow, then
                // the coloured text.
                spriteBatch.DrawString(font, text, new Vector2(box.X + 14f, lineY) + Vector2.One, Color.Black * (0.7f * alpha), 0f,
                    Vector2.Zero, scale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, text, new Vector2(box.X + 14f, lineY), color * alpha, 0f, Vector2.Zero, scale, SpriteEffects.None,
                    0f);
                lineY += font.MeasureString(text).Y * scale + 4f;
            }
        }

        /// <summary>
        /// Greedy word wrap on spaces. A word starts a new line only when the current line is not
        /// empty, so a single word wider than maxWidth still gets its own line. Empty text yields
        /// no lines.
        /// </summary>
        private static IEnumerable<string> WrapText(SpriteFont font, string text, float scale, float maxWidth)
        {
            string[] words = text.Split(' ');
            var line = new StringBuilder();
            foreach (string word in words)
            {
                string candidate = line.Length == 0 ? word : line + LocalizedText.DK() + word;
                if (font.MeasureString(candidate).X * scale > maxWidth && line.Length > 0)
                {
                    yield return line.ToString();
                    line.Clear();
                    line.Append(word);
                }
                else
                {
                    if (line.Length > 0)
                    {
                        line.Append(' ');
                    }

                    line.Append(word);
                }
            }

            if (line.Length > 0)
            {
                yield return line.ToString();
            }
        }

        /// <summary>
        /// Fills the circle with one-pixel horizontal strips of width 2·sqrt(r² − dy²). For r = 2,
        /// rows dy = ±2 are skipped, dy = ±1 are 3 wide and dy = 0 is 4 wide.
        /// </summary>
        private static void FillCircle(SpriteBatch spriteBatch, Texture2D pixel, Vector2 center, float radius, Color color)
        {
            int extent = (int)Math.Ceiling(radius);
            for (int dy = -extent; dy <= extent; dy++)
            {
                float halfWidth = MathF.Sqrt(Math.Max(0f, radius * radius - dy * dy));
                int width = (int)(halfWidth * 2f);
                if (width <= 0)
                {
                    continue;
                }

                spriteBatch.Draw(pixel, new Rectangle((int)(center.X - halfWidth), (int)center.Y + dy, width, 1), color);
            }
        }

        /// <summary>
        /// Approximates the circle with line segments starting at angle 0; a segment count of
        /// radius/3 clamped to 24..96 gives, for example, 40 segments at radius 120.
        /// </summary>
        private static void DrawRing(SpriteBatch spriteBatch, Texture2D pixel, Vector2 center, float radius, float thickness, Color color)
        {
            int segments = (int)MathHelper.Clamp(radius / 3f, 24f, 96f);
            var previous = center + new Vector2(radius, 0f);
            for (int i = 1; i <= segments; i++)
            {
                float angle = 2f * MathF.PI * i / segments;
                var next = center + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * radius;
                DrawLine(spriteBatch, pixel, previous, next, thickness, color);
                previous = next;
            }
        }

        /// <summary>
        /// Stretches the texture along the line, rotated by atan2. With a 1×1 texture, the scale
        /// gives a quad length by thickness pixels, and the origin at half height centres the
        /// thickness on the line. Near-zero lengths are skipped.
        /// </summary>
        private static void DrawLine(SpriteBatch spriteBatch, Texture2D pixel, Vector2 from, Vector2 to, float thickness, Color color)
        {
            Vector2 delta = to - from;
            float length = delta.Length();
            if (length < 0.5f)
            {
                return;
            }

            spriteBatch.Draw(pixel, from, null, color, MathF.Atan2(delta.Y, delta.X), new Vector2(0f, 0.5f), new Vector2(length, thickness),
                SpriteEffects.None,
                0f);
        }

        private static void DrawButton(SpriteBatch spriteBatch, Texture2D pixel, SpriteFont font, Rectangle bounds, string text, Color fill, Color textColor,
            float scale, bool hovered, float alpha)
        {
            spriteBatch.Draw(pixel, bounds, (hovered ? Color.Lerp(fill, Color.White, 0.22f) : fill) * (0.95f * alpha));
            DrawBorder(spriteBatch, pixel, bounds, 2, (hovered ? Color.White : Color.Lerp(fill, Color.White, 0.45f)) * (0.8f * alpha));
            Vector2 textSize = font.MeasureString(text);
            // Text scale is lowered until the text fits the button width minus 20 pixels; it is
            // never raised above the given scale.
            scale = Math.Min(scale, (bounds.Width - 20) / textSize.X);
            textSize *= scale;
            DrawOutlinedText(spriteBatch, font, text, new Vector2(bounds.Center.X - textSize.X / 2f, bounds.Center.Y - textSize.Y / 2f), scale, textColor * alpha,
                Color.Black * (0.8f * alpha));
        }

        /// <summary>
        /// All four strips lie inside bounds, so the border adds nothing to the rectangle's size.
        /// </summary>
        private static void DrawBorder(SpriteBatch spriteBatch, Texture2D pixel, Rectangle bounds, int thickness, Color color)
        {
            spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, bounds.Width, thickness), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Bottom - thickness, bounds.Width, thickness), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, thickness, bounds.Height), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.Right - thickness, bounds.Y, thickness, bounds.Height), color);
        }

        /// <summary>
        /// Draws rows 2·(size − |dy|)+1 wide, for example 9 rows with a widest row of 9 pixels for
        /// size 4, and then a small core square in the middle.
        /// </summary>
        private static void DrawDiamond(SpriteBatch spriteBatch, Texture2D pixel, Point center, int size, Color fill, Color core)
        {
            for (int dy = -size; dy <= size; dy++)
            {
                int halfWidth = size - Math.Abs(dy);
                spriteBatch.Draw(pixel, new Rectangle(center.X - halfWidth, center.Y + dy, halfWidth * 2 + 1, 1), fill);
            }

            spriteBatch.Draw(pixel, new Rectangle(center.X - 1, center.Y - 1, 2, 2), core);
        }

        /// <summary>
        /// The outline is made of eight copies offset by one pixel in each direction, drawn before
        /// the main text.
        /// </summary>
        private static void DrawOutlinedText(SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 position, float scale, Color color, Color outline)
        {
            for (int dx = -1; dx <= 1; dx++)
            {
                for (int dy = -1; dy <= 1; dy++)
                {
                    if (dx == 0 && dy == 0)
                    {
                        continue;
                    }

                    spriteBatch.DrawString(font, text, position + new Vector2(dx, dy), outline, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                }
            }

            spriteBatch.DrawString(font, text, position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Uses 32 bands of equal height, rounded down. For example, a height of 360 gives 11-pixel
        /// bands covering 352 rows, going from the top colour to the bottom colour.
        /// </summary>
        private static void DrawGradient(SpriteBatch spriteBatch, Texture2D pixel, Rectangle bounds, Color top, Color bottom, float alpha)
        {
            int bandHeight = Math.Max(1, bounds.Height / 32);
            for (int i = 0; i < 32; i++)
            {
                spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y + i * bandHeight, bounds.Width, bandHeight), Color.Lerp(top, bottom, i / 31f) * alpha);
            }
        }

        /// <summary>
        /// Six frames, each inset 14 pixels more than the last, with opacity falling from 0.22 to
        /// 0.045, so the edges darken the most.
        /// </summary>
        private static void DrawVignette(SpriteBatch spriteBatch, Texture2D pixel, Rectangle bounds, float alpha)
        {
            for (int i = 0; i < 6; i++)
            {
                var frame = bounds;
                frame.Inflate(-i * 14, -i * 14);
                var shade = Color.Black * ((0.22f - i * 0.035f) * alpha);
                spriteBatch.Draw(pixel, new Rectangle(frame.X, frame.Y, frame.Width, 14), shade);
                spriteBatch.Draw(pixel, new Rectangle(frame.X, frame.Bottom - 14, frame.Width, 14), shade);
                spriteBatch.Draw(pixel, new Rectangle(frame.X, frame.Y, 14, frame.Height), shade);
                spriteBatch.Draw(pixel, new Rectangle(frame.Right - 14, frame.Y, 14, frame.Height), shade);
            }
        }

        /// <summary>
        /// Layers faint decorations around the tree centre. Outer ticks turn slowly, with every
        /// fourth one longer and brighter. An inner dashed ring turns the other way, with every
        /// third dash left out, and 12 twinkling gems sit on it. There is also a six-pointed star
        /// and three orbs on the outer ring.
        /// </summary>
        private static void DrawRuneCircle(SpriteBatch spriteBatch, Texture2D pixel, Vector2 center, float radius, Color color, float time, float alpha)
        {
            var faint = color * (0.1f * alpha);
            var bright = color * (0.16f * alpha);
            FillCircle(spriteBatch, pixel, center, radius * 0.55f, color * (0.035f * alpha));
            FillCircle(spriteBatch, pixel, center, radius * 0.3f, color * (0.04f * alpha));
            DrawRing(spriteBatch, pixel, center, radius, 2f, faint);
            float tickRotation = time * 0.06f;
            for (int i = 0; i < 48; i++)
            {
                float angle = tickRotation + 2f * MathF.PI * i / 48f;
                var direction = new Vector2(MathF.Cos(angle), MathF.Sin(angle));
                float tickLength = i % 4 == 0 ? 18f : 8f;
                DrawLine(spriteBatch, pixel, center + direction * (radius - tickLength), center + direction * radius, i % 4 == 0 ? 2.5f : 1.5f, i % 4 == 0 ? bright : faint);
            }

            float innerRadius = radius * 0.78f;
            float innerRotation = -time * 0.09f;
            for (int i = 0; i < 36; i++)
            {
                if (i % 3 == 2)
                {
                    continue;
                }

                float start = innerRotation + 2f * MathF.PI * i / 36f;
                float end = innerRotation + 2f * MathF.PI * (i + 1) / 36f;
                DrawLine(spriteBatch, pixel, center + new Vector2(MathF.Cos(start), MathF.Sin(start)) * innerRadius,
                    center + new Vector2(MathF.Cos(end), MathF.Sin(end)) * innerRadius, 2f, faint);
            }

            for (int i = 0; i < 12; i++)
            {
                float angle = innerRotation + 2f * MathF.PI * i / 12f;
                var gem = center + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * innerRadius;
                float glow = 0.6f + 0.4f * MathF.Sin(time * 2f + i * 1.3f);
                DrawDiamond(spriteBatch, pixel, new Point((int)gem.X, (int)gem.Y), 5, color * (0.3f * glow * alpha), Color.White * (0.45f * glow * alpha));
            }

            float starRadius = radius * 0.52f;
            float starRotation = time * 0.14f;
            DrawRing(spriteBatch, pixel, center, starRadius, 1.5f, faint);
            for (int i = 0; i < 6; i++)
            {
                float start = starRotation + 2f * MathF.PI * i / 6f;
                // Joining each point to the one two steps ahead, out of six, draws two overlapping
                // triangles.
                float end = starRotation + 2f * MathF.PI * ((i + 2) % 6) / 6f;
                DrawLine(spriteBatch, pixel, center + new Vector2(MathF.Cos(start), MathF.Sin(start)) * starRadius,
                    center + new Vector2(MathF.Cos(end), MathF.Sin(end)) * starRadius, 1.5f, color * (0.07f * alpha));
            }

            for (int i = 0; i < 3; i++)
            {
                float angle = time * 0.5f + 2f * MathF.PI * i / 3f;
                var orb = center + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * radius;
                FillCircle(spriteBatch, pixel, orb, 7f, color * (0.25f * alpha));
                spriteBatch.Draw(pixel, new Rectangle((int)orb.X - 2, (int)orb.Y - 2, 4, 4), Color.White * (0.8f * alpha));
            }
        }

        /// <summary>
        /// Stars have no stored state; each index is hashed into a fixed seed each frame, so stars
        /// keep their place and twinkle pattern. The low 12 bits give x, the next 12 give y, and
        /// other bit ranges give phase, speed and size.
        /// </summary>
        private static void DrawStars(SpriteBatch spriteBatch, Texture2D pixel, Rectangle bounds, Color color, float time, int count, float alpha)
        {
            for (int i = 0; i < count; i++)
            {
                int seed = Hash((i * 104729) + 7);
                float x = bounds.X + (seed & 4095) / 4095f * bounds.Width;
                float y = bounds.Y + ((seed >> 12) & 4095) / 4095f * bounds.Height;
                float phase = ((seed >> 24) & 127) / 127f * MathF.PI * 2f;
                float speed = 0.6f + ((seed >> 8) & 7) * 0.25f;
                float twinkle = 0.5f + 0.5f * MathF.Sin(time * speed + phase);
                float starAlpha = (0.15f + 0.55f * twinkle * twinkle) * alpha;
                int size = (seed >> 5) % 8 == 0 ? 3 : 2;
                Color starColor = Color.Lerp(Color.White, color, 0.5f);
                spriteBatch.Draw(pixel, new Rectangle((int)x, (int)y, size, size), starColor * starAlpha);
                // Only the larger stars, near the peak of their twinkle, get a small cross flare.
                if (size == 3 && twinkle > 0.8f)
                {
                    spriteBatch.Draw(pixel, new Rectangle((int)x - 3, (int)y + 1, 9, 1), starColor * (starAlpha * 0.6f));
                    spriteBatch.Draw(pixel, new Rectangle((int)x + 1, (int)y - 3, 1, 9), starColor * (starAlpha * 0.6f));
                }
            }
        }

        /// <summary>
        /// Embers rise from the bottom edge at 12..43 pixels per second, wrapping back to the
        /// bottom. They fade in over the first 10% of the climb and then fade out linearly, while
        /// swaying 14 pixels side to side.
        /// </summary>
        private static void DrawEmbers(SpriteBatch spriteBatch, Texture2D pixel, Rectangle bounds, Color color, float time, int count, float alpha)
        {
            for (int i = 0; i < count; i++)
            {
                int seed = Hash((i * 7919) + 13);
                float speed = 12f + (seed & 31);
                float offset = ((seed >> 5) & 255) / 255f;
                float horizontal = ((seed >> 13) & 255) / 255f;
                float progress = (time * speed / bounds.Height + offset) % 1f;
                float y = bounds.Bottom - progress * bounds.Height;
                float x = bounds.X + horizontal * bounds.Width + MathF.Sin(time * 0.9f + i) * 14f;
                float emberAlpha = (1f - progress) * (progress < 0.1f ? progress / 0.1f : 1f) * 0.6f;
                int size = (seed & 1) == 0 ? 2 : 3;
                spriteBatch.Draw(pixel, new Rectangle((int)x, (int)y, size, size), color * (emberAlpha * alpha));
            }
        }

        /// <summary>
        /// Integer mixer for the per-index seeds. In an unchecked context the multiplications wrap,
        /// and the final mask clears the sign bit, so shifts and remainders on the result are never
        /// negative.
        /// </summary>
        private static int Hash(int value)
        {
            int mixed = (value * 73856093 ^ (value * 73856093 >> 13)) * 1274126177;
            return (mixed ^ (mixed >> 16)) & int.MaxValue;
        }

        /// <summary>
        /// A class rather than a struct, so Update can change bursts[i].Age in place through the
        /// list indexer.
        /// </summary>
        private class BurstEffect
        {
            public Vector2 Origin;
            public float Age;
            public Color Tint;
        }
    }
}
