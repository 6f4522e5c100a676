/*
 * Shows a per-class talent tree as an overlay that covers the whole view. Update advances the
 * timers, lays out the nodes again and eases each node's hover glow. A fresh left click on an
 * unlockable node spends one point from the session's MaxSlots, grants the node through the hero's
 * ApplyItemGrants, adds a burst and posts a message. Draw repaints every frame in layers:
 * backdrop, side panel, column labels, prerequisite fibers, orbs, bursts, tooltip and hint, all
 * scaled by a fade-in factor. Both passes get the hero from GameSession and the nodes from
 * ItemCatalog; a node's Cost picks its column and its Level picks its row. Draw shows whatever
 * hover state the latest Update left behind.
 */
using System;
using System.Collections.Generic;
using System.Text;
using App.Rendering;
using App.Strings;
using Core;
using EvvaBex;
using Effects2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Menus
{
    /// <summary>
    /// A branching constellation of talents grown around the chosen hero class: every column is its own
    /// chain of nodes, and a node opens once one of its prerequisites holds a point. Hover a node for a
    /// tooltip, click an unlockable one to buy it with a Talent Point.
    /// </summary>
    internal class SkillTreeScreen
    {
        // ===== Layout (drawn in fixed virtual pixels and scaled up) =====
        private static readonly Color VoidColor = new Color(10, 9, 18);        // The deep void behind the tree.
        private static readonly Color Gold = new Color(255, 215, 0);       // The shared gold accent.

        /// <summary>
        /// The orb radius. It also insets column 0 and row 0 from the tree bounds, so the first
        /// orbs sit fully inside them.
        /// </summary>
        private const int NodeRadius = 30;
        private const int ColumnPitch = 118;              // Horizontal pitch between the tree's columns.
        private const int MaxRowPitch = 96;
        /// <summary>
        /// After 300 pixels are reserved, a 720-high view gives (720-300)/6 = 70. A 1080-high view
        /// gives 130, which is capped at 96. Any height under 684 floors at 64.
        /// </summary>
        private static int RowPitch(int viewHeight) { return Math.Min(MaxRowPitch, Math.Max(64, (viewHeight - 150 - 90 - 60) / 6)); }      // Vertical pitch between rows; scales with the view so every row fits.
        
        /// <summary>
        /// Measured against sinceOpened and applied on top of awaitingRelease, so a click is
        /// refused during the first 0.3 s even after the button has been let go.
        /// </summary>
        private const float ClickDelay = 0.3f;                 // A moment of quiet before the first click registers.

        /// <summary>
        /// Gates both Update and Draw: nothing is processed or painted while it is false.
        /// </summary>
        private bool isOpen;

        /// <summary>
        /// elapsed is never reset, so animation phases carry on across opens. sinceOpened restarts
        /// in Open and drives the fade-in and the click delay.
        /// </summary>
        private float elapsed, sinceOpened;                           // Total elapsed seconds overall / since opened.

        /// <summary>
        /// Set by Open, and cleared by Update only once a frame sees the left button released.
        /// </summary>
        private bool awaitingRelease;                                 // Suppresses the opening click.

        /// <summary>
        /// The previous frame's scaled mouse state, used to detect the released-to-pressed edge of
        /// the left button.
        /// </summary>
        private MouseState previousMouse;
        /// <summary>
        /// The node under the cursor as of the latest Update, or null when there is none. Update
        /// uses it for clicks and Draw uses it for the tooltip.
        /// </summary>
        private ItemDefinition hovered;

        /// <summary>
        /// Maps a node key to its centre in virtual pixels. LayoutNodes rebuilds it from scratch in
        /// both Update and Draw.
        /// </summary>
        private readonly Dictionary<string, Point> nodePositions = new Dictionary<string, Point>();
        /// <summary>
        /// Per-node glow in 0..1, keyed by node key. Neither Open nor Reset clears it, so a glow
        /// resumes from its last value.
        /// </summary>
        private readonly Dictionary<string, float> hoverGlow = new Dictionary<string, float>();
        /// <summary>
        /// Live bursts, aged in Update and dropped after 0.9 s. Open and Reset empty it.
        /// </summary>
        private readonly List<UnlockBurst> bursts = new List<UnlockBurst>();
        private class UnlockBurst { public Vector2 Position; public float Age; public Color Tint; }        // A burst of light that expands and fades on unlock.

        // ===== Lifecycle =====
        [System.Runtime.CompilerServices.SpecialName]
        public bool IsOpen() { return isOpen; }

        /// <summary>
        /// Opening can still fail, and leave the screen closed, when GetCurrentScreen returns null.
        /// </summary>
        public void Toggle()
        {
            if (isOpen) Close(); else Open();
        }

        public void Open()
        {
            // With no current Caster the screen posts a message instead of opening. Every message
            // pushed here is paired with a 0 entry in MessageTimes, so the two lists stay the same
            // length.
            if (GameSession.GetInstance().GetCurrentScreen() == null) { GameSession.GetInstance().Messages.Add(StringTable.ayP()); GameSession.GetInstance().MessageTimes.Add(0f); return; }
            isOpen = true;
            sinceOpened = 0f;
            awaitingRelease = true;                                   // Ignore the click that opened the screen.
            // Without this, bursts left over from before the screen was closed would play on after
            // reopening.
            bursts.Clear();
        }

        /// <summary>
        /// Only the flag changes; timers, hover and bursts stay as they are until Open or Reset.
        /// </summary>
        public void Close() { isOpen = false; }

        /// <summary>
        /// A new run starts with the screen closed and no unlock bursts left over.
        /// </summary>
        public void Reset()
        {
            bursts.Clear();
            hovered = null;
            Close();
        }

        /// <summary>
        /// Ignores the point. While open, the screen claims the whole view; while closed, it claims
        /// nothing.
        /// </summary>
        public bool ContainsPoint(Point point) { return isOpen; }

        // ===== Layout helpers =====
        private Rectangle GetTreeBounds(int viewWidth, int viewHeight)
        {
            // Four pitches span columns 0 to 4: 4*118 + 60 = 532 pixels wide.
            int width = 4 * ColumnPitch + 60;                       // The tree, with a little breathing room.
            // Six row pitches span rows 0 to 6. At a 720-high view that is 6*70 + 60 = 480.
            int height = 6 * RowPitch(viewHeight) + 60;                     // Scales with the virtual resolution so all six rows fit.
            // Centres the tree vertically with a 10-pixel nudge, but never above y = 150. At 720
            // high the centred top would be 130, so 150 wins.
            int top = Math.Max(150, (viewHeight - height) / 2 + 10);
            return new Rectangle((viewWidth - width) / 2, top, width, height);
        }

        private void LayoutNodes(HeroClass heroClass, int viewWidth, int viewHeight)
        {
            // Cleared first so that no key from a previously shown class is left behind.
            nodePositions.Clear();
            Rectangle bounds = GetTreeBounds(viewWidth, viewHeight);
            // Column is node.Cost and row is node.Level. In a 1280x720 view the bounds start at
            // (374, 150), so a node with Cost 2 and Level 3 lands at (374+30+236, 150+30+210) =
            // (640, 390).
            foreach (ItemDefinition node in ItemCatalog.GetItems(heroClass))
                nodePositions[node.Key] = new Point(bounds.X + NodeRadius + node.Cost * ColumnPitch, bounds.Y + NodeRadius + node.Level * RowPitch(viewHeight));
        }

        /// <summary>True when a node's chain is already satisfied, so the next point may be spent on it.</summary>
        private static bool CanUnlock(Caster hero, ItemDefinition node)
        {
            // Checked first, so a maxed root node also reports false.
            if (hero.GetCount(node.Key) >= node.Quantity) return false;                              // Already maxed.
            if (node.Tags.Length == 0) return true;                             // Root nodes are always open.
            // Tags hold prerequisite keys and the test is an OR: one prerequisite holding at least
            // one point is enough.
            foreach (string need in node.Tags) if (hero.GetCount(need) > 0) return true;      // Any invested node unlocks the next.
            return false;
        }

        // ===== Input + animation =====
        public void Update(GameTime gameTime)
        {
            if (!isOpen) return;
            float delta = (float)gameTime.ElapsedGameTime.TotalSeconds;
            elapsed += delta;
            sinceOpened += delta;

            // Walks backwards so that RemoveAt cannot shift an unvisited burst into the current
            // index. A burst lives just over 0.9 s.
            for (int index = bursts.Count - 1; index >= 0; index--)              // Age the unlock bursts.
            {
                bursts[index].Age += delta;
                if (bursts[index].Age > 0.9f) bursts.RemoveAt(index);
            }

            GameSession session = GameSession.GetInstance();
            Caster hero = session.GetCurrentScreen();
            if (hero == null)
                // No hero to show: close quietly.
            { Close(); return; }

            // Laid out again every frame so that hit-testing follows the current view size and
            // class.
            LayoutNodes(hero.GetHeroClass(), session.ScreenWidth, session.ScreenHeight);

            MouseState mouse = ScaledMouse.GetScaledState();
            Point cursor = mouse.Position;

            // Hover: ease each node's glow toward 1 under the cursor and 0 away from it.
            hovered = null;
            foreach (ItemDefinition node in ItemCatalog.GetItems(hero.GetHeroClass()))
            {
                Point point = nodePositions[node.Key];
                // The hit radius of 34 is four pixels beyond NodeRadius. Where hit areas overlap,
                // the last node in catalog order becomes hovered.
                bool hit = Vector2.Distance(point.ToVector2(), cursor.ToVector2()) <= 34f;
                float toward = hoverGlow.TryGetValue(node.Key, out float glow) ? glow : 0f;
                // At a rate of 7 per second, glow climbs from 0 to 1 in about 0.14 s and decays
                // just as fast.
                hoverGlow[node.Key] = MathHelper.Clamp(toward + (hit ? delta * 7f : -delta * 7f), 0f, 1f);
                if (hit) hovered = node;
            }

            if (awaitingRelease)                                       // Wait for the button to release before accepting a click.
            {
                if (mouse.LeftButton == ButtonState.Released) awaitingRelease = false;
                // Keeping previousMouse current here means the first edge counted after release is
                // a new press.
                previousMouse = mouse;
                return;
            }

            // Only the frame on which the button goes down counts, so holding it never buys more
            // than one point.
            bool click = mouse.LeftButton == ButtonState.Pressed && previousMouse.LeftButton == ButtonState.Released;
            previousMouse = mouse;
            if (!click || sinceOpened < ClickDelay) return;
            if (hovered == null) return;

            // A node that can't take a point reports whether it is maxed or still locked.
            if (!CanUnlock(hero, hovered))
            {
                // A node that fails CanUnlock is either maxed (count at Quantity) or still locked.
                // The same count test picks which closing string follows the name.
                session.Messages.Add(hero.GetCount(hovered.Key) >= hovered.Quantity ? StringTable.ayp() + hovered.Name + StringTable.ayq() : StringTable.ayp() + hovered.Name + StringTable.ayQ());
                session.MessageTimes.Add(0f);
                return;
            }
            // MaxSlots is the spendable pool shown in the panel counter. It is checked after
            // CanUnlock, so a locked or maxed node reports that instead of reporting no points.
            if (session.MaxSlots <= 0) { session.Messages.Add(StringTable.ayR()); session.MessageTimes.Add(0f); return; }

            // The point is spent before ApplyItemGrants runs. The message below reads the count
            // after the grant, so it reports the updated count next to Quantity.
            session.MaxSlots--;
            hero.ApplyItemGrants(hovered);
            // The burst takes the node's current layout position and the class colour.
            bursts.Add(new UnlockBurst { Position = nodePositions[hovered.Key].ToVector2(), Tint = ItemCatalog.GetClassColor(hero.GetHeroClass()) });
            AudioManager.PlaySoundAt(session.EffectHost.Effect24(), 1f, null, null, 5000f);
            session.Messages.Add($"{StringTable.ayp()}{hovered.Name}{StringTable.ayr()}{hero.GetCount(hovered.Key)}{StringTable.cp()}{hovered.Quantity}{StringTable.gF()}");
            session.MessageTimes.Add(0f);
        }

        // ===== Rendering =====
        public void Draw(SpriteBatch spriteBatch)
        {
            if (!isOpen) return;
            GameSession session = GameSession.GetInstance();
            Caster hero = session.GetCurrentScreen();
            // Draw never closes the screen itself; without a hero it only skips painting and
            // leaves closing to Update.
            if (hero == null) return;
            Texture2D pixel = session.textures.GetTexture01();
            SpriteFont font = session.Font;
            // Every primitive below stretches this texture and the text needs the font, so if
            // either is missing nothing is painted.
            if (pixel == null || font == null) return;

            int virtualWidth = session.ScreenWidth;
            int virtualHeight = session.ScreenHeight;
            float appear = MathHelper.Clamp(sinceOpened * 4f, 0f, 1f);      // Quick 0.25s fade-in once interactable.
            Color accent = ItemCatalog.GetClassColor(hero.GetHeroClass());
            List<ItemDefinition> nodes = ItemCatalog.GetItems(hero.GetHeroClass());
            // Laid out again here so that positions match this frame's view size.
            LayoutNodes(hero.GetHeroClass(), virtualWidth, virtualHeight);
            Rectangle bounds = GetTreeBounds(virtualWidth, virtualHeight);
            // The sigil's centre is the middle of the tree bounds.
            Vector2 root = new Vector2(bounds.X + bounds.Width / 2f, bounds.Y + bounds.Height / 2f);

            // Backdrop: the void plus a wash in this class's hue.
            spriteBatch.Draw(pixel, new Rectangle(0, 0, virtualWidth, virtualHeight), VoidColor * (0.92f * appear));
            // Only the top half of the view gets the gradient. It fades from a 22% accent mix into
            // the void colour.
            DrawGradient(spriteBatch, pixel, new Rectangle(0, 0, virtualWidth, virtualHeight / 2), Color.Lerp(VoidColor, accent, 0.22f), VoidColor, 0.9f * appear);
            DrawStarfield(spriteBatch, pixel, new Rectangle(0, 0, virtualWidth, virtualHeight), accent, elapsed, 110, appear);
            // Sigil radius is 0.62 of the tree height; at 720 high that is 0.62*480 = 297.6.
            DrawSigil(spriteBatch, pixel, root, bounds.Height * 0.62f, accent, elapsed, appear);
            DrawRisingMotes(spriteBatch, pixel, new Rectangle(0, 0, virtualWidth, virtualHeight), accent, elapsed, 40, appear);
            DrawVignette(spriteBatch, pixel, new Rectangle(0, 0, virtualWidth, virtualHeight), appear);

            // Tree title + remaining-points counter, off to the left where the constellation has nothing in it.
            const int panelWidth = 300;
            // The panel sits 60 pixels left of the tree, clamped at 16. At 1280 wide, 374-300-60 =
            // 14, so the clamp puts it at 16.
            int panelLeft = Math.Max(16, bounds.X - panelWidth - 60);
            int panelTop = bounds.Y;
            spriteBatch.Draw(pixel, new Rectangle(panelLeft, panelTop, panelWidth, 4), accent * (0.7f * appear));

            const float titleScale = 1.35f;
            string header = StringTable.ayS();
            Vector2 headerMetrics = font.MeasureString(header) * titleScale;
            DrawOutlinedText(spriteBatch, font, header, new Vector2(panelLeft, panelTop + 14),
                titleScale, Gold * appear, Color.Black * (0.8f * appear));
            string flagName = Caster.GetHeroNameKey(hero.GetHeroClass()).ToUpperInvariant();
            DrawOutlinedText(spriteBatch, font, flagName, new Vector2(panelLeft, panelTop + 14 + headerMetrics.Y + 4f),
                0.95f, accent * appear, Color.Black * (0.8f * appear));
            // at is the running y for the panel text. Each block below advances it by its scaled
            // height plus spacing.
            float at = panelTop + 14 + headerMetrics.Y + 4f + font.MeasureString(flagName).Y * 0.95f + 26f;

            const float captionScale = 0.72f;
            string counterCaption = StringTable.ays();
            DrawOutlinedText(spriteBatch, font, counterCaption, new Vector2(panelLeft, at),
                captionScale, new Color(200, 190, 230) * appear, Color.Black * (0.7f * appear));
            at += font.MeasureString(counterCaption).Y * captionScale + 2f;

            string counter = session.MaxSlots.ToString();
            // A 0..1 pulse on sin(3t), about 2.1 s per period, shared by the counter's colour and
            // its glow.
            float counterPulse = 0.5f + 0.5f * (float)Math.Sin(elapsed * 3f);
            // Grey once no points remain; otherwise gold, shading toward white with the pulse.
            Color counterColor = session.MaxSlots > 0 ? Color.Lerp(Gold, Color.White, 0.3f * counterPulse) : Color.Gray;
            Vector2 counterMetrics = font.MeasureString(counter) * 2.4f;
            if (session.MaxSlots > 0)                          // Soft glow behind the number when points remain to spend.
            {
                Vector2 center = new Vector2(panelLeft + counterMetrics.X / 2f, at + counterMetrics.Y / 2f);
                // The glow covers the larger of the number's width and height, plus 14, and grows
                // and shrinks by up to 4 pixels.
                float radius = Math.Max(counterMetrics.X, counterMetrics.Y) / 2f + 14f + counterPulse * 4f;
                FillCircle(spriteBatch, pixel, center, radius, Gold * ((0.1f + 0.08f * counterPulse) * appear));
            }
            DrawOutlinedText(spriteBatch, font, counter, new Vector2(panelLeft, at), 2.4f, counterColor * appear, Color.Black * (0.85f * appear));
            at += counterMetrics.Y + 18f;

            spriteBatch.Draw(pixel, new Rectangle(panelLeft, (int)at, panelWidth, 1), accent * (0.35f * appear));
            at += 12f;
            string total = $"{StringTable.ayT()}{hero.GetTotalCount()}";
            DrawOutlinedText(spriteBatch, font, total, new Vector2(panelLeft, at), 0.7f, new Color(200, 190, 230) * appear, Color.Black * (0.7f * appear));
            at += font.MeasureString(total).Y * 0.7f + 6f;
            // The literal 5 is placed between two table strings.
            string cap = $"{StringTable.ayt()}{5}{StringTable.ayU()}";
            DrawOutlinedText(spriteBatch, font, cap, new Vector2(panelLeft, at), 0.65f, new Color(150, 140, 180) * appear, Color.Black * (0.7f * appear));

            // Expects at least three entries. Labels sit over columns 0, 2 and 4, at x offsets 0,
            // 236 and 472 from the first column.
            string[] columnTitles = ItemCatalog.GetAbilityIds(hero.GetHeroClass());
            for (int title = 0; title < 3; title++)
            {
                int columnX = bounds.X + NodeRadius + title * 2 * ColumnPitch;
                Vector2 titleSize = font.MeasureString(columnTitles[title]) * 0.7f;
                spriteBatch.Draw(pixel, new Rectangle(columnX - 60, bounds.Y - 36, 120, 2), accent * (0.5f * appear));      // A rule over each branch's label.
                DrawOutlinedText(spriteBatch, font, columnTitles[title], new Vector2(columnX - titleSize.X / 2f, bounds.Y - 34), 0.7f,
                    Color.Lerp(accent, Color.White, 0.4f) * appear, Color.Black * (0.8f * appear));
            }

            // The connecting fibers, drawn under the orbs. Each route's live points read as a thread of
            // light running outward, so an invested route turns gold while a locked one stays dim.
            foreach (ItemDefinition node in nodes)
            {
                Point point = nodePositions[node.Key];
                foreach (string gate in node.Tags)
                {
                    // A tag with no laid-out node gets no fiber, though CanUnlock still counts
                    // points held on it.
                    if (!nodePositions.TryGetValue(gate, out Point gatePoint)) continue;
                    bool gLit = hero.GetCount(gate) > 0;
                    bool hLit = hero.GetCount(node.Key) > 0;
                    Color baseTint = new Color(60, 58, 80) * appear;            // Inert dusk for a locked fiber.
                    // The 5-pixel dim halo is always drawn; the lit layers go on top of it.
                    DrawLine(spriteBatch, pixel, gatePoint.ToVector2(), point.ToVector2(), 5f, baseTint);            // Soft halo.
                    if (gLit)
                    {
                        // Gold when both ends hold points. A lightened accent means the
                        // prerequisite is invested but this node is not.
                        Color fiber = (hLit ? Gold : Color.Lerp(accent, Color.White, 0.3f)) * (0.85f * appear);
                        DrawLine(spriteBatch, pixel, gatePoint.ToVector2(), point.ToVector2(), 2f, fiber);
                        // A dot drifting along the way to suggest power flowing outward.
                        float travel = (elapsed * 0.6f + gatePoint.X * 0.01f) % 1f;
                        // travel advances 0.6 per second, one trip every 1.67 s or so. The gate's
                        // x offsets it, so fibers starting in different columns run out of step.
                        Vector2 dot = Vector2.Lerp(gatePoint.ToVector2(), point.ToVector2(), travel);
                        spriteBatch.Draw(pixel, new Rectangle((int)dot.X - 2, (int)dot.Y - 2, 4, 4), Color.White * (0.8f * appear));
                    }
                }
            }

            // Every branch orb, each tinted by its lit/available/locked state.
            foreach (ItemDefinition node in nodes)
                DrawNode(spriteBatch, pixel, font, hero, node, accent, appear);

            // One-shot blooms where points were just invested (drawn over the orbs so they read through them).
            foreach (UnlockBurst burst in bursts)
            {
                // t runs from 0 to 1 over the 0.9 s life. The ring grows from 30 to 120 and the
                // twelve sparks from 30 to 150, and both fade linearly.
                float t = burst.Age / 0.9f;
                float radius = 30f + t * 90f;
                DrawRing(spriteBatch, pixel, burst.Position, radius, 3f,
                    Color.Lerp(burst.Tint, Color.White, 0.4f) * ((1f - t) * appear));
                for (int spark = 0; spark < 12; spark++)
                {
                    // Sparks spin at 2 rad/s on top of their even 30-degree spacing.
                    float angle = MathHelper.TwoPi * spark / 12f + burst.Age * 2f;
                    Vector2 pos = burst.Position + new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * (30f + t * 120f);
                    spriteBatch.Draw(pixel, new Rectangle((int)pos.X - 2, (int)pos.Y - 2, 4, 4), Color.White * ((1f - t) * appear));
                }
            }

            // The hovered node's description, painted last so no fiber or orb overdraws it.
            if (hovered != null)
                DrawTooltip(spriteBatch, pixel, font, hero, hovered, accent, appear, ScaledMouse.GetScaledState().Position);

            string toggleHint = StringTable.ayu();
            Vector2 toggleHintSize = font.MeasureString(toggleHint) * 0.75f;
            // Centred horizontally, 18 pixels above the bottom edge.
            DrawOutlinedText(spriteBatch, font, toggleHint, new Vector2((virtualWidth - toggleHintSize.X) / 2f, virtualHeight - toggleHintSize.Y - 18f),
                0.75f, new Color(180, 170, 210) * appear, Color.Black * (0.7f * appear));
        }

        private void DrawNode(SpriteBatch spriteBatch, Texture2D pixel, SpriteFont font, Caster hero, ItemDefinition node, Color accent, float alpha)
        {
            // Relies on LayoutNodes having placed this key earlier in the same Draw.
            Point point = nodePositions[node.Key];
            Vector2 center = point.ToVector2();
            int level = hero.GetCount(node.Key);
            bool lit = level > 0;
            bool maxed = level >= node.Quantity;
            // open is false for a maxed node, so the three flags give four looks: maxed, invested,
            // unlockable and locked.
            bool open = CanUnlock(hero, node);

            float hover = hoverGlow.TryGetValue(node.Key, out float glow) ? glow : 0f;
            float pulse = 0.5f + 0.5f * (float)Math.Sin(elapsed * 3f + point.X * 0.02f);
            // Row 6 nodes are drawn 4 pixels larger and get the cardinal diamonds below.
            bool fragment = node.Level == 6;
            // Fully hovered, a row 6 orb reaches 30+4+3 = 37.
            float radius = NodeRadius + (fragment ? 4 : 0) + hover * 3f;

            // Outer glow: golden where lit, the class hue where it's next up, nothing where it's locked.
            if (lit) FillCircle(spriteBatch, pixel, center, radius + 10f, Gold * ((0.16f + 0.10f * hover) * alpha));
            else if (open) FillCircle(spriteBatch, pixel, center, radius + 10f + pulse * 3f, accent * ((0.14f + 0.12f * pulse + 0.12f * hover) * alpha));

            // Precedence: maxed is gold, invested is a gold-accent mix, unlockable is the accent,
            // locked is grey.
            Color ring = maxed ? Gold : lit ? Color.Lerp(Gold, accent, 0.35f) : open ? accent : new Color(70, 68, 90);
            // Three stacked discs make the ring: this one at radius+3, a dark body at radius, then
            // an inner fill at radius-3, leaving a 3-pixel band.
            FillCircle(spriteBatch, pixel, center, radius + 3f, Color.Lerp(ring, Color.White, 0.25f * hover) * alpha);     // Ring.
            FillCircle(spriteBatch, pixel, center, radius, new Color(16, 14, 28) * (0.98f * alpha));         // Body knocks the ring back to a band.
            FillCircle(spriteBatch, pixel, center, radius - 3f, Color.Lerp(VoidColor, ring, lit ? 0.35f : open ? 0.18f : 0.06f) * alpha);   // Inner fill.

            // The route's glyph, centered on the orb.
            Texture2D glyph = GameSession.GetInstance().textures.LoadTexture(node.Category);
            if (glyph != null)
            {
                // Sized to fit inside the inner fill: a radius of 30 gives 48 pixels.
                int glyphSize = (int)((radius - 6f) * 2f);
                Color glyphColor = lit ? Color.White : open ? new Color(230, 230, 240) : new Color(95, 95, 110);
                spriteBatch.Draw(glyph, new Rectangle(point.X - glyphSize / 2, point.Y - glyphSize / 2, glyphSize, glyphSize), glyphColor * alpha);
            }

            // A scatter of orbiting motes around an invested node.
            if (lit)
                for (int star = 0; star < 8; star++)
                {
                    // Eight motes 45 degrees apart, circling at 0.8 rad/s on the ring's outer
                    // edge.
                    float angle = elapsed * 0.8f + MathHelper.TwoPi * star / 8;
                    Vector2 pos = center + new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * (radius + 3f);
                    spriteBatch.Draw(pixel, new Rectangle((int)pos.X - 1, (int)pos.Y - 1, 3, 3), Color.White * (0.75f * alpha));
                }

            // Branch capstones get little cardinal marks so they read as a tier apart from the rest.
            if (fragment)
                foreach (Vector2 d in new[] { new Vector2(0, -1), new Vector2(0, 1), new Vector2(-1, 0), new Vector2(1, 0) })
                {
                    Vector2 p = center + d * (radius + 9f);
                    // The diamonds sit 9 pixels outside the orb, coloured like its ring.
                    DrawDiamond(spriteBatch, pixel, new Point((int)p.X, (int)p.Y), 4, ring * alpha, Color.White * (0.8f * alpha));
                }

            // Level counter, in the bottom-right corner, only once it has something to count to.
            if (node.Quantity > 1 || lit)
            {
                // Shown only for multi-level nodes or ones already holding a point.
                string levelText = $"{level}{StringTable.cp()}{node.Quantity}";
                const float scale = 0.6f;
                Vector2 size = font.MeasureString(levelText) * scale;
                // The chip's bottom edge lands at centre+radius and its right edge 4 pixels past
                // centre+radius, tucking it into the orb's lower-right.
                Rectangle chip = new Rectangle(point.X + (int)radius - (int)size.X - 4, point.Y + (int)radius - (int)size.Y - 2,
                    (int)size.X + 8, (int)size.Y + 2);
                spriteBatch.Draw(pixel, chip, Color.Black * (0.85f * alpha));
                DrawOutline(spriteBatch, pixel, chip, 1, ring * (0.8f * alpha));
                spriteBatch.DrawString(font, levelText, new Vector2(chip.X + 4, chip.Y + 1), (maxed ? Gold : Color.White) * alpha, 0, Vector2.Zero, scale, SpriteEffects.None, 0f);
            }
        }

        private void DrawTooltip(SpriteBatch spriteBatch, Texture2D pixel, SpriteFont font, Caster hero, ItemDefinition node, Color accent, float alpha, Point cursor)
        {
            int level = hero.GetCount(node.Key);
            bool open = CanUnlock(hero, node);
            // Each line carries its own colour and scale, so the plate can be sized before
            // anything is drawn.
            List<(string, Color, float)> lines = new List<(string, Color, float)>
            {
                (node.Name, Color.Lerp(accent, Color.White, 0.35f), 1f),
                ($"{StringTable.ayB()}{level}{StringTable.cp()}{node.Quantity}" + (node.Level == 6 ? StringTable.ayV() : StringTable.t()),
                    level >= node.Quantity ? Gold : Color.LightGray, 0.7f),
            };
            // The description is wrapped to 380 pixels at scale 0.78.
            foreach (string text in WrapText(font, node.Description, 0.78f, 380f)) lines.Add((text, Color.White, 0.78f));
            if (node.Tags.Length > 0)
            {
                StringBuilder gates = new StringBuilder(StringTable.ayv());
                for (int index = 0; index < node.Tags.Length; index++)
                {
                    // Prerequisite names come from the catalog; a key the catalog doesn't find is
                    // shown raw.
                    ItemDefinition gate = ItemCatalog.FindItem(hero.GetHeroClass(), node.Tags[index]);
                    gates.Append(gate?.Name ?? node.Tags[index]);
                    // The separator goes only between names, never after the last one.
                    if (index < node.Tags.Length - 1) gates.Append(StringTable.ayW());
                }
                lines.Add((gates.ToString(), new Color(190, 180, 220), 0.68f));
            }
            // The status line uses the same precedence as the orb: maxed, else unlockable, else
            // locked.
            lines.Add((level >= node.Quantity ? StringTable.ayX() : open ? StringTable.ayw() : StringTable.aYV(),
                level >= node.Quantity ? Gold : open ? new Color(140, 255, 170) : Color.Gray, 0.7f));

            // Each line adds its scaled height plus 4. Two 20-pixel lines give 12+24+24 = 60, and
            // a plate 68 high.
            float width = 0f, height = 12f;             // Starting height leaves room above the first line.
            foreach ((string text, _, float scale) in lines)
            {
                Vector2 size = font.MeasureString(text) * scale;
                width = Math.Max(width, size.X);
                height += size.Y + 4f;
            }
            // Width adds 14 pixels of padding on each side.
            int plateWidth = (int)width + 28, plateHeight = (int)height + 8;
            int plateX = cursor.X + 22, plateY = cursor.Y - plateHeight / 2;
            // Flips to the cursor's left when the plate would come within 10 pixels of the right
            // edge.
            if (plateX + plateWidth > GameSession.GetInstance().ScreenWidth - 10) plateX = cursor.X - plateWidth - 22;
            // Centred on the cursor vertically, then held 10 pixels inside the top and bottom
            // edges.
            plateY = Math.Clamp(plateY, 10, GameSession.GetInstance().ScreenHeight - plateHeight - 10);
            Rectangle bounds = new Rectangle(plateX, plateY, plateWidth, plateHeight);

            // A 3-pixel accent frame drawn under the body.
            spriteBatch.Draw(pixel, new Rectangle(bounds.X - 3, bounds.Y - 3, bounds.Width + 6, bounds.Height + 6), accent * (0.55f * alpha));
            spriteBatch.Draw(pixel, bounds, VoidColor * (0.97f * alpha));
            DrawOutline(spriteBatch, pixel, bounds, 1, Color.Lerp(accent, Color.White, 0.5f) * (0.6f * alpha));

            float ty = bounds.Y + 10;
            foreach ((string text, Color color, float scale) in lines)
            {
                // A shadow copy one pixel down-right, drawn before the coloured line.
                spriteBatch.DrawString(font, text, new Vector2(bounds.X + 14, ty) + Vector2.One, Color.Black * (0.7f * alpha), 0, Vector2.Zero, scale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, text, new Vector2(bounds.X + 14, ty), color * alpha, 0, Vector2.Zero, scale, SpriteEffects.None, 0f);
                ty += font.MeasureString(text).Y * scale + 4f;
            }
        }

        private static IEnumerable<string> WrapText(SpriteFont font, string text, float scale, float maxWidth)
        {
            string[] words = text.Split(' ');
            StringBuilder line = new StringBuilder();
            foreach (string word in words)
            {
                // probe is the current line plus the next word. A word too wide on its own still
                // gets its own line, because a break needs a non-empty line.
                string probe = line.Length == 0 ? word : line + StringTable.DL() + word;
                if (font.MeasureString(probe).X * scale > maxWidth && line.Length > 0)
                {
                    yield return line.ToString();
                    line.Clear();
                    line.Append(word);
                    continue;
                }
                if (line.Length > 0) line.Append(' ');
                line.Append(word);
            }
            // For empty text the line stays empty, so nothing is yielded.
            if (line.Length > 0) yield return line.ToString();
        }

        // ===== Drawing primitives =====
        private static void FillCircle(SpriteBatch spriteBatch, Texture2D pixel, Vector2 center, float radius, Color color)
        {
            // Draws one 1-pixel scanline per integer row. Radius 3 gives rows -3..3: row 0 is 6
            // pixels wide, and rows ±3 have zero width and are skipped.
            int steps = (int)Math.Ceiling(radius);
            for (int row = -steps; row <= steps; row++)
            {
                float half = MathF.Sqrt(Math.Max(0f, radius * radius - row * row));
                int width = (int)(half * 2f);
                if (width <= 0) continue;
                spriteBatch.Draw(pixel, new Rectangle((int)(center.X - half), (int)center.Y + row, width, 1), color);
            }
        }

        private static void DrawRing(SpriteBatch spriteBatch, Texture2D pixel, Vector2 center, float radius, float thickness, Color color)
        {
            // Segment count is radius/3, clamped to 24..96. A radius of 120 gives 40 segments and
            // a radius of 30 gives 24.
            int steps = (int)MathHelper.Clamp(radius / 3f, 24f, 96f);
            // Starts at angle 0, and the last segment ends at 2π, closing the loop.
            Vector2 previous = center + new Vector2(radius, 0f);
            for (int i = 1; i <= steps; i++)
            {
                float angle = MathHelper.TwoPi * i / steps;
                Vector2 point = center + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * radius;
                DrawLine(spriteBatch, pixel, previous, point, thickness, color);
                previous = point;
            }
        }

        private static void DrawLine(SpriteBatch spriteBatch, Texture2D pixel, Vector2 start, Vector2 end, float thickness, Color color)
        {
            Vector2 delta = end - start;
            float length = delta.Length();
            // Segments shorter than half a pixel are skipped, which also avoids drawing at an
            // arbitrary Atan2 angle.
            if (length < 0.5f) return;
            // Scaling by (length, thickness) with origin (0, 0.5) stretches the texture along the
            // direction and centres the thickness on the line, which suits a one-pixel texture.
            spriteBatch.Draw(pixel, start, null, color, MathF.Atan2(delta.Y, delta.X), new Vector2(0, 0.5f), new Vector2(length, thickness), SpriteEffects.None, 0f);
        }

        private static void DrawOutline(SpriteBatch spriteBatch, Texture2D pixel, Rectangle rect, int thickness, Color color)
        {
            // Four strips inside rect, overlapping at the corners.
            spriteBatch.Draw(pixel, new Rectangle(rect.X, rect.Y, rect.Width, thickness), color);
            spriteBatch.Draw(pixel, new Rectangle(rect.X, rect.Bottom - thickness, rect.Width, thickness), color);
            spriteBatch.Draw(pixel, new Rectangle(rect.X, rect.Y, thickness, rect.Height), color);
            spriteBatch.Draw(pixel, new Rectangle(rect.Right - thickness, rect.Y, thickness, rect.Height), color);
        }

        private static void DrawDiamond(SpriteBatch spriteBatch, Texture2D pixel, Point center, int size, Color color, Color coreColor)
        {
            for (int row = -size; row <= size; row++)
            {
                // Width shrinks by one per row away from the centre. Size 4 gives nine rows, the
                // middle one 9 pixels wide.
                int width = size - Math.Abs(row);
                spriteBatch.Draw(pixel, new Rectangle(center.X - width, center.Y + row, width * 2 + 1, 1), color);
            }
            // The 2x2 core sits just up-left of the exact centre.
            spriteBatch.Draw(pixel, new Rectangle(center.X - 1, center.Y - 1, 2, 2), coreColor);
        }

        private static void DrawOutlinedText(SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 position, float scale,
            Color color, Color outline)
        {
            // Eight offset copies in the outline colour and then the text itself: nine DrawString
            // calls per label.
            for (int dx = -1; dx <= 1; dx++)
                for (int dy = -1; dy <= 1; dy++)
                {
                    if (dx == 0 && dy == 0) continue;
                    spriteBatch.DrawString(font, text, position + new Vector2(dx, dy), outline, 0, Vector2.Zero, scale, SpriteEffects.None, 0f);
                }
            spriteBatch.DrawString(font, text, position, color, 0, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        private static void DrawGradient(SpriteBatch spriteBatch, Texture2D pixel, Rectangle area, Color top, Color bottom, float alpha)
        {
            const int bands = 32;
            // Integer band height: a 360-high area gives 11-pixel bands.
            int bandH = Math.Max(1, area.Height / bands);
            // Colours step across 32 bands, with the last band exactly the bottom colour.
            for (int band = 0; band < bands; band++)
                spriteBatch.Draw(pixel, new Rectangle(area.X, area.Y + band * bandH, area.Width, bandH),
                    Color.Lerp(top, bottom, band / (float)(bands - 1)) * alpha);
        }

        private static void DrawVignette(SpriteBatch spriteBatch, Texture2D pixel, Rectangle area, float alpha)
        {
            const int layers = 6;
            for (int layer = 0; layer < layers; layer++)
            {
                Rectangle rect = area;
                rect.Inflate(-layer * 14, -layer * 14);
                // Alpha falls from 0.22 to 0.045 over the six layers, each inset 14 more pixels.
                // Strips overlap at the corners, darkening them further.
                Color color = Color.Black * ((0.22f - layer * 0.035f) * alpha);
                spriteBatch.Draw(pixel, new Rectangle(rect.X, rect.Y, rect.Width, 14), color);
                spriteBatch.Draw(pixel, new Rectangle(rect.X, rect.Bottom - 14, rect.Width, 14), color);
                spriteBatch.Draw(pixel, new Rectangle(rect.X, rect.Y, 14, rect.Height), color);
                spriteBatch.Draw(pixel, new Rectangle(rect.Right - 14, rect.Y, 14, rect.Height), color);
            }
        }

        private static void DrawSigil(SpriteBatch spriteBatch, Texture2D pixel, Vector2 center, float radius, Color tint, float time, float alpha)
        {
            // fine is used for thin lines, glow for the long ticks.
            Color fine = tint * (0.10f * alpha), glow = tint * (0.16f * alpha);
            FillCircle(spriteBatch, pixel, center, radius * 0.55f, tint * (0.035f * alpha));
            FillCircle(spriteBatch, pixel, center, radius * 0.3f, tint * (0.04f * alpha));
            DrawRing(spriteBatch, pixel, center, radius, 2f, fine);          // Thin outer ring.

            // Slowly turning tick marks around the outer ring, every fourth one longer and brighter.
            const int ticks = 48;
            // Outer ticks turn at 0.06 rad/s.
            float rotation = time * 0.06f;
            for (int tick = 0; tick < ticks; tick++)
            {
                float angle = rotation + MathHelper.TwoPi * tick / ticks;
                Vector2 dir = new Vector2(MathF.Cos(angle), MathF.Sin(angle));
                // Every fourth tick is 18 long and 2.5 thick and uses glow.
                float tickLength = tick % 4 == 0 ? 18f : 8f;
                DrawLine(spriteBatch, pixel, center + dir * (radius - tickLength), center + dir * radius, tick % 4 == 0 ? 2.5f : 1.5f,
                    tick % 4 == 0 ? glow : fine);
            }

            // Dashed inner ring at 0.78·R, turning the other way, with twelve twinkling diamonds on it.
            const int innerN = 36;
            float innerR = radius * 0.78f;
            // Negative, so the inner ring turns the other way, at 0.09 rad/s.
            float innerRot = -time * 0.09f;
            for (int i = 0; i < innerN; i++)
            {
                // Skipping each third segment draws 24 of the 36, which gives the dashes.
                if (i % 3 == 2) continue;
                float px = innerRot + MathHelper.TwoPi * i / innerN;
                float qx = innerRot + MathHelper.TwoPi * (i + 1) / innerN;
                DrawLine(spriteBatch, pixel, center + new Vector2(MathF.Cos(px), MathF.Sin(px)) * innerR,
                    center + new Vector2(MathF.Cos(qx), MathF.Sin(qx)) * innerR, 2f, fine);
            }
            for (int t = 0; t < 12; t++)
            {
                float angle = innerRot + MathHelper.TwoPi * t / 12f;
                Vector2 tp = center + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * innerR;
                // Twinkle ranges over 0.2..1.0, staggered by 1.3 rad per diamond.
                float tw = 0.6f + 0.4f * MathF.Sin(time * 2f + t * 1.3f);
                DrawDiamond(spriteBatch, pixel, new Point((int)tp.X, (int)tp.Y), 5, tint * (0.3f * tw * alpha), Color.White * (0.45f * tw * alpha));
            }

            // A six-point star inside its own ring.
            float starR = radius * 0.52f;
            float starRot = time * 0.14f;
            DrawRing(spriteBatch, pixel, center, starR, 1.5f, fine);
            for (int vertex = 0; vertex < 6; vertex++)
            {
                float p1 = starRot + MathHelper.TwoPi * vertex / 6f;
                // Joining each vertex to the one two steps on traces two overlapping triangles.
                float p2 = starRot + MathHelper.TwoPi * ((vertex + 2) % 6) / 6f;
                DrawLine(spriteBatch, pixel, center + new Vector2(MathF.Cos(p1), MathF.Sin(p1)) * starR,
                    center + new Vector2(MathF.Cos(p2), MathF.Sin(p2)) * starR, 1.5f, tint * (0.07f * alpha));
            }
            for (int bead = 0; bead < 3; bead++)          // Three beads orbiting on the outer ring.
            {
                // Beads orbit at 0.5 rad/s, 120 degrees apart.
                float angle = time * 0.5f + MathHelper.TwoPi * bead / 3f;
                Vector2 end = center + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * radius;
                FillCircle(spriteBatch, pixel, end, 7f, tint * (0.25f * alpha));
                spriteBatch.Draw(pixel, new Rectangle((int)end.X - 2, (int)end.Y - 2, 4, 4), Color.White * (0.8f * alpha));
            }
        }

        private static void DrawStarfield(SpriteBatch spriteBatch, Texture2D pixel, Rectangle area, Color tint, float time, int count, float alpha)
        {
            for (int i = 0; i < count; i++)
            {
                // The seed depends only on i, so each star keeps its place and rhythm from frame
                // to frame.
                int seed = Hash(i * 104729 + 7);
                // Bits 0-11 and 12-23 pick x and y across the area. Bits 24-30 set the phase and
                // bits 8-10 the speed (0.6 to 2.35). Zero bits 5-7 make one star in eight larger.
                float x = area.X + (seed & 0xFFF) / 4095f * area.Width;
                float y = area.Y + ((seed >> 12) & 0xFFF) / 4095f * area.Height;
                float phase = ((seed >> 24) & 0x7F) / 127f * MathHelper.TwoPi;
                float speed = 0.6f + ((seed >> 8) & 7) * 0.25f;
                float life = 0.5f + 0.5f * MathF.Sin(time * speed + phase);      // 0..1, out of phase per star.
                // Squaring life keeps most stars dim; brightness stays between 0.15 and 0.70
                // before the fade.
                float brightness = (0.15f + 0.55f * life * life) * alpha;
                int size = ((seed >> 5) & 7) == 0 ? 3 : 2;
                Color starTint = Color.Lerp(Color.White, tint, 0.5f);
                spriteBatch.Draw(pixel, new Rectangle((int)x, (int)y, size, size), starTint * brightness);
                if (size == 3 && life > 0.8f)      // The occasional bright star gets a faint diffraction cross.
                {
                    spriteBatch.Draw(pixel, new Rectangle((int)x - 3, (int)y + 1, 9, 1), starTint * (brightness * 0.6f));
                    spriteBatch.Draw(pixel, new Rectangle((int)x + 1, (int)y - 3, 1, 9), starTint * (brightness * 0.6f));
                }
            }
        }

        private static void DrawRisingMotes(SpriteBatch spriteBatch, Texture2D pixel, Rectangle area, Color tint, float time, int count, float alpha)
        {
            for (int i = 0; i < count; i++)
            {
                // Seeded by index only, as the stars are, so each mote keeps its path across
                // frames.
                int seed = Hash(i * 7919 + 13);
                // 12 to 43 pixels per second.
                float speed = 12f + (seed & 31);              // Pixels per second.
                float phase = ((seed >> 5) & 0xFF) / 255f;
                float baseX = ((seed >> 13) & 0xFF) / 255f;
                // t is the mote's progress through its climb and wraps to 0 after reaching the
                // top.
                float t = (time * speed / area.Height + phase) % 1f;
                // y rises from the bottom edge as t grows.
                float y = area.Bottom - t * area.Height;
                float x = area.X + baseX * area.Width + MathF.Sin(time * 0.9f + i) * 14f;
                // Fades in over the first tenth and then out linearly, peaking at 0.6*0.9 = 0.54
                // when t = 0.1.
                float fade = (1f - t) * (t < 0.1f ? t / 0.1f : 1f) * 0.6f;
                int size = (seed & 1) == 0 ? 2 : 3;
                spriteBatch.Draw(pixel, new Rectangle((int)x, (int)y, size, size), tint * (fade * alpha));
            }
        }

        private static int Hash(int value)
        {
            // Multiplications wrap in C#'s default unchecked context, and the shifts fold high
            // bits down into the low ones.
            int mixed = (value * 73856093 ^ (value * 73856093 >> 13)) * 1274126177;
            // Clearing the sign bit keeps the result non-negative, so callers' shifts and bit
            // fields see only positive values.
            return (mixed ^ (mixed >> 16)) & int.MaxValue;
        }
    }
}
