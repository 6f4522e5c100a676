/*
 * Runs a pause-style menu overlay that the host drives with one Update call and one Draw call per
 * frame while it is visible. Open rebuilds the button list and the particle field and restarts a
 * fade-in that scales most drawn alphas; Close hides the whole menu, and TryClose hides only the
 * stats page. Draw lays out the main panel with its slider, toggle, buttons and optional name
 * field, a character sheet to the panel's left and, when open, the scrollable stats overlay,
 * storing each control's rectangle in a field. Update reads those stored rectangles for hover,
 * clicks, dragging and scrolling, so hit tests use the previous frame's layout and find nothing
 * until Draw has run. Button, slider and toggle results leave the class through delegates that
 * callers register with the Add and Remove methods.
 */
using App.Strings;
using Core;
using Effects2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;

namespace Hud {
    // Paused menu overlay: dimmed backdrop, drifting particles, a framed panel with a light trail along its border,
    // menu buttons, a slider, a toggle, a name field, a character sheet beside the panel and a scrollable stats page.
    internal class MenuScreen {
        private SpriteFont font;
        /// <summary>
        /// Holds the texture passed to the constructor as bg; solid fills, lines, dots and fallback
        /// icon squares are drawn by stretching this texture to a rectangle and tinting it.
        /// </summary>
        private Texture2D pixel;
        /// <summary>
        /// Fade-in progress from 0 to 1, reset by Open and advanced by Update at FadeSpeed per
        /// second, so the fade completes in 0.25 s; Draw passes it through EaseOut to get the alpha
        /// factor named anim.
        /// </summary>
        private float fadeIn;
        /// <summary>
        /// Seconds accumulated only while the menu is visible, because Update returns before adding
        /// time when hidden; it drives the panel pulse, border trail, hover glow, cursor blink and
        /// portrait frame.
        /// </summary>
        private float time;
        private const float FadeSpeed = 4f;
        /// <summary>
        /// Alpha 250 makes the panel fill nearly opaque, so the border and glow rectangles drawn
        /// beneath it by DrawPanel show only where they extend past the panel.
        /// </summary>
        private readonly Color panelColor = new Color(10, 16, 34, 250);
        private readonly Color accentColor = new Color(64, 132, 222);
        private readonly Color highlightColor = new Color(120, 205, 255);
        private readonly Color edgeColor = new Color(120, 205, 255);
        private readonly Color buttonColor = new Color(30, 25, 50);
        private readonly Color buttonHoverColor = new Color(60, 50, 100);
        private readonly Color accentDarkColor = new Color(90, 50, 150);
        /// <summary>
        /// Rebuilt by Open; list order is both the top-to-bottom button order in DrawButtons and
        /// the index space of hoveredIndex.
        /// </summary>
        private List<MenuEntry> entries = new List<MenuEntry>();
        /// <summary>
        /// -1 means no button is hovered; Update recomputes it every frame unless the stats page is
        /// open.
        /// </summary>
        private int hoveredIndex = -1;
        /// <summary>
        /// While true, Update handles only scrolling and closing the stats page, so the main menu
        /// controls underneath cannot be clicked.
        /// </summary>
        private bool statsOpen;
        /// <summary>
        /// Set by DrawStatsOverlay and read by Update and ClampScroll, so both describe the last
        /// drawn frame and stay empty rectangles until the overlay has been drawn once.
        /// </summary>
        private Rectangle statsPanel;
        private Rectangle statsViewport;
        /// <summary>
        /// Pixels by which the stats content is shifted upward, kept by ClampScroll between 0 and
        /// the content height minus the viewport height.
        /// </summary>
        private float statsScroll;
        /// <summary>
        /// Total stats content height measured during the last overlay draw; ClampScroll relies on
        /// it, so before the first overlay draw the scroll range is zero.
        /// </summary>
        private float statsContentHeight;
        /// <summary>
        /// One wheel notch moves 36 px; a held arrow key moves a quarter of this, 9 px, on every
        /// Update.
        /// </summary>
        private readonly float scrollStep = 36f;
        /// <summary>
        /// Built once when the menu is constructed; DrawStatsOverlay turns null or empty entries
        /// into spacing, draws three specific entries as sub-headers and adds an icon row after
        /// lines with certain prefixes.
        /// </summary>
        private readonly string[] statsLines = new string[] {
            StringTable.BAc(),
            StringTable.BAD(),
            StringTable.BAd(),
            StringTable.t(),
            StringTable.BAE(),
            StringTable.BAe(),
            StringTable.BAF(),
            StringTable.BAf(),
            StringTable.t(),
            StringTable.BAG(),
            StringTable.BAg(),
            StringTable.BAH(),
            StringTable.BAh(),
            StringTable.BAI(),
            StringTable.BAi(),
            StringTable.t(),
            StringTable.BAJ(),
            StringTable.BAj(),
            StringTable.BAK(),
            StringTable.BAk()
        };
        /// <summary>
        /// Rectangle of the slider bar from the last DrawSlider; Update maps the mouse X across its
        /// width to a value from 0 to 1.
        /// </summary>
        private Rectangle sliderBar;
        private Rectangle sliderHandle;
        /// <summary>
        /// Stays true while the left button is held after a press on the bar, so the drag keeps
        /// updating the value even when the mouse leaves the bar.
        /// </summary>
        private bool draggingSlider;
        private Rectangle toggleButton;
        private bool toggleHovered;
        /// <summary>
        /// Assigned only when DrawNameInput runs, which happens only for solo runs; otherwise it
        /// keeps its previous value and is empty at first, so Update's hit test finds nothing in
        /// it.
        /// </summary>
        private Rectangle nameBox;
        private bool nameFocused;
        private bool nameHovered;
        private List<Particle> particles = new List<Particle>();
        private Random random = new Random();
        private bool isVisible;
        /// <summary>
        /// Held in the range 0 to 1 because Update clamps it before storing; the initial 0.25 is
        /// shown by DrawSlider as 25.
        /// </summary>
        private float sliderValue = 0.25f;
        private bool toggled;
        private string statusText = StringTable.t();
        /// <summary>
        /// Recomputed by Draw before DrawCharacterSheet runs, which places the character sheet to
        /// the left of this rectangle.
        /// </summary>
        private Rectangle mainPanel;
        /// <summary>
        /// The delegate fields are multicast: the Add and Remove methods combine handlers into
        /// them, and the private forwarding methods or Update invoke them with a null check, so no
        /// registered handler means nothing happens.
        /// </summary>
        private Action playRequested;
        private Action shopRequested;
        private Action exitRequested;
        private Action profileRequested;
        private Action creditsRequested;
        private Action<float> sliderChanged;
        private Action toggleChanged;
        /// <summary>
        /// Only stores the font and texture; the menu stays hidden and has no entries until Open is
        /// called.
        /// </summary>
        public MenuScreen(SpriteFont font, Texture2D bg) {
            this.font = font;
            pixel = bg;
        }

        /// <summary>
        /// Shows the menu and resets it to a fresh state: fade at zero, stats page closed and
        /// scrolled to top, and new particles and entries. Slider value, toggle state and status
        /// text are kept across openings.
        /// </summary>
        public void Open(bool hasSave = false) {
            IsVisible(true);
            fadeIn = 0f;
            entries.Clear();
            particles.Clear();
            statsOpen = false;
            statsScroll = 0f;

            // Thirty particles are created with the shared Random, so each opening scatters the
            // particles at new positions.
            for (int i = 0; i < 30; i++) {
                particles.Add(new Particle(random));
            }

            // Entries are added in display order; each pairs a label with the private method that
            // runs when its button is clicked.
            entries.Add(new MenuEntry(StringTable.BAL(), Continue));
            entries.Add(new MenuEntry(StringTable.BAl(), OpenStatsList));
            entries.Add(new MenuEntry(StringTable.BAM(), OpenStats));

            // With a saved game the extra entry becomes the fourth of six buttons; without one
            // there are five, and the panel's fixed height has to accommodate either count.
            if (hasSave) {
                entries.Add(new MenuEntry(StringTable.BAm(), OpenMinimaxPage));
            }

            entries.Add(new MenuEntry(StringTable.BAN(), Settings));
            entries.Add(new MenuEntry(StringTable.BAn(), SaveQuit));
        }

        /// <summary>
        /// Hides the menu and drops name focus and the stats page; the entries and particles stay
        /// in memory until the next Open replaces them.
        /// </summary>
        public void Close() {
            IsVisible(false);
            nameFocused = false;
            statsOpen = false;
            statsScroll = 0f;
        }

        /// <summary>
        /// Closes only the stats page if it is open and reports true; returns false with nothing
        /// changed when the stats page is already closed, leaving the menu itself visible either
        /// way.
        /// </summary>
        public bool TryClose() {
            if (!statsOpen) return false;
            CloseStats();
            return true;
        }

        /// <summary>
        /// Processes one frame of input against the rectangles stored by the previous Draw. When
        /// the stats page is open it handles only scrolling and click-away; otherwise it updates
        /// hover, fires clicked entries and the toggle, moves name focus and drives the slider.
        /// </summary>
        public void Update(GameTime gameTime, MouseState mouse, MouseState prevMouse, KeyboardState keyboard) {
            // A hidden menu ignores input and does not advance time, fade or particles.
            if (!IsVisible()) return;

            float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            time += deltaTime;
            // The fade stops at exactly 1, so later frames skip the addition and anim settles at
            // full strength.
            if (fadeIn < 1f) {
                fadeIn += deltaTime * FadeSpeed;
                fadeIn = Math.Min(fadeIn, 1f);
            }

            foreach (Particle star in particles) {
                star.Step(deltaTime);
            }

            // A click is the frame on which the left button changes from released to pressed, so
            // holding the button fires an entry only once.
            bool clicked = mouse.LeftButton == ButtonState.Pressed && prevMouse.LeftButton == ButtonState.Released;

            if (statsOpen) {
                // Only the sign of the wheel change is used, so any nonzero change moves exactly
                // one 36 px step; a positive change (wheel moved up) decreases the scroll and
                // reveals earlier content.
                int wheelDelta = mouse.ScrollWheelValue - prevMouse.ScrollWheelValue;
                if (wheelDelta != 0) {
                    statsScroll -= Math.Sign(wheelDelta) * scrollStep;
                    ClampScroll();
                }

                // IsKeyDown is checked without edge detection, so holding a key scrolls
                // continuously at 9 px per frame; ClampScroll after each step keeps the value in
                // range.
                if (keyboard.IsKeyDown(Keys.Down)) {
                    statsScroll += scrollStep * 0.25f;
                    ClampScroll();
                }

                if (keyboard.IsKeyDown(Keys.Up)) {
                    statsScroll -= scrollStep * 0.25f;
                    ClampScroll();
                }

                // Clicks inside the stats panel do nothing; a click anywhere outside it closes the
                // page and resets the scroll.
                if (clicked && !statsPanel.Contains(mouse.Position)) {
                    CloseStats();
                }
                // Returning here keeps the stats page modal: hover, buttons, toggle, name field
                // and slider are not processed underneath it.
                return;
            }

            // The first entry whose stored bounds contain the mouse wins; entries that have not
            // been drawn yet have empty bounds and never match.
            hoveredIndex = -1;
            for (int i = 0; i < entries.Count; i++) {
                if (entries[i].Bounds().Contains(mouse.Position)) {
                    hoveredIndex = i;
                    break;
                }
            }

            toggleHovered = toggleButton.Contains(mouse.Position);
            nameHovered = nameBox.Contains(mouse.Position);

            if (clicked) {
                if (hoveredIndex >= 0 && hoveredIndex < entries.Count) {
                    // An entry action can open the stats page (OpenStats sets statsOpen), after
                    // which the next Update takes the scrolling branch.
                    entries[hoveredIndex].Action()?.Invoke();
                }

                // Flips the stored toggle and notifies listeners, who then read the new state
                // through IsToggled.
                if (toggleHovered) {
                    IsToggled(!IsToggled());
                    toggleChanged?.Invoke();
                }

                // A click on the name box gives it focus and any other click takes focus away, so
                // IsActionPressed reports whether the last click landed in the box.
                if (nameHovered) {
                    nameFocused = true;
                }
                else if (!nameBox.Contains(mouse.Position)) {
                    nameFocused = false;
                }
            }

            // Pressing on the bar starts a drag even without a fresh click edge, and listeners are
            // notified on every frame the button stays down, even when the value has not changed.
            if (mouse.LeftButton == ButtonState.Pressed) {
                if (sliderBar.Contains(mouse.Position) || draggingSlider) {
                    draggingSlider = true;
                    // Example: a 480-wide panel on a 1280-wide screen gives a bar at X 435 with
                    // width 410, so a mouse at X 537 gives t of about 0.25; positions past either
                    // end clamp to 0 or 1.
                    float t = (float)(mouse.X - sliderBar.X) / sliderBar.Width;
                    SliderValue(MathHelper.Clamp(t, 0f, 1f));
                    sliderChanged?.Invoke(SliderValue());
                    // Returning here skips the release branch; draggingSlider is cleared only on a
                    // frame where the left button is up.
                    return;
                }
            }
            else {
                draggingSlider = false;
            }
        }

        /// <summary>
        /// Draws the whole menu for one frame, stores the rectangles that the next Update will
        /// hit-test, and requires the sprite batch to be already begun. isSoloRun makes the panel
        /// taller and adds the name field.
        /// </summary>
        public void Draw(SpriteBatch sb, int w, int h, bool isSoloRun = false) {
            if (!IsVisible()) return;

            // anim eases the fade so the overlay brightens quickly and then settles; the backdrop
            // reaches 85% black at full fade.
            float anim = EaseOut(fadeIn);
            sb.Draw(pixel, new Rectangle(0, 0, w, h), Color.Black * (0.85f * anim));

            DrawStars(sb, w, h, anim);

            // The panel is 480 wide and 620 or 740 tall, centred; on a 1280x720 screen the
            // 620-tall panel starts at X 400 and Y 50 once the fade has finished.
            int panelW = 480;
            int panelH = isSoloRun ? 740 : 620;
            int px = (w - panelW) / 2;
            // The panel starts 80 px below centre and slides up as the fade completes: at fadeIn
            // 0.5, EaseOut gives 0.875 and the offset is 10 px.
            float slideOffset = (1f - EaseOut(fadeIn)) * 80f;
            int py = (h - panelH) / 2 + (int)slideOffset;
            mainPanel = new Rectangle(px, py, panelW, panelH);

            // mainPanel must be assigned before DrawCharacterSheet, which positions its box from
            // that rectangle.
            DrawPanel(sb, mainPanel, anim);
            DrawContent(sb, mainPanel, anim, isSoloRun);
            DrawCharacterSheet(sb, anim);

            // The stats overlay is drawn last so it covers the panel and the character sheet.
            if (statsOpen) {
                DrawStatsOverlay(sb, w, h, anim);
            }
        }

        /// <summary>
        /// Draws a box left of the main panel describing the current biome: an optional animated
        /// portrait, a header, then prefixed cue lines in green and hint lines in red. Everything
        /// is measured at full size first and then scaled down to fit the space between the screen
        /// edge and the panel.
        /// </summary>
        private void DrawCharacterSheet(SpriteBatch sb, float anim) {
            Modifiers p = BiomeData.CurrentBiome;
            // Without a current biome, font or fill texture, nothing is drawn.
            if (p == null || font == null || pixel == null) return;

            Color green = new Color(120, 230, 140);
            Color red = new Color(240, 115, 105);

            List<(string Text, float Scale, Color Color)> lines = new List<(string, float, Color)> {
                (p.DisplayName, 1.15f, Color.Lerp(p.PrimaryColor, Color.White, 0.25f)),
                (p.Summary, 0.72f, highlightColor)
            };
            // Counts the header lines so the drawing loop knows where to insert the divider.
            int headerLines = lines.Count;
            
            foreach (string f in p.Cues) lines.Add((StringTable.aUk() + f, 0.58f, green));
            foreach (string f in p.Hints) lines.Add((StringTable.BAO() + f, 0.58f, red));

            // The portrait is the icon frame indexed by the numeric value of the biome's Behavior;
            // a missing session or texture list, or an index out of range, means no portrait and
            // no space reserved for one.
            Texture2D[] sheetTextures = GameSession.GetInstance()?.textures?.IconFrames;
            Texture2D portrait = sheetTextures != null && (int)p.Behavior >= 0 && (int)p.Behavior < sheetTextures.Length
                ? sheetTextures[(int)p.Behavior] : null;
            const float portraitBoxSize = 190f;
            const float headerGap = 12f;

            // Width starts at the portrait box size and grows to the widest scaled line; height
            // starts with 10 px of padding plus the portrait and gap when present, then adds each
            // line's scaled spacing plus 3 px.
            float textW = portrait != null ? portraitBoxSize : 0f;
            float textH = 10f + (portrait != null ? portraitBoxSize + headerGap : 0f);
            foreach (var line in lines) {
                string b = line.Text;
                float d = line.Scale;
                textW = Math.Max(textW, font.MeasureString(b).X * d);
                textH += font.LineSpacing * d + 3f;
            }

            // The box may use the space left of the panel minus a 24 px margin on each side; below
            // 180 px the sheet is skipped entirely.
            int sideMargin = 24;
            int maxW = mainPanel.X - sideMargin * 2;
            if (maxW < 180) return;

            // Example: with the panel at X 400, maxW is 352; a measured width of 400 gives scale
            // min(1, 312/400) = 0.78, boxW 352 and box X 24, exactly filling the margin. Narrow
            // content keeps scale 1.
            float scale = Math.Min(1f, (maxW - 40) / Math.Max(1f, textW));
            int boxW = (int)(textW * scale) + 40;
            int boxH = (int)(textH * scale) + 28;

            // The box sits 24 px left of the panel and is vertically centred on the panel's
            // centre.
            int boxX = mainPanel.X - sideMargin - boxW;
            int boxY = mainPanel.Center.Y - boxH / 2;
            Rectangle bg = new Rectangle(boxX, boxY, boxW, boxH);

            // Two faint rings are drawn before the fill, 8 px then 4 px larger, with alpha 0.12
            // and 0.06, so the wider ring is the stronger one.
            for (int i = 2; i >= 1; i--) {
                Rectangle glow = bg;
                glow.Inflate(i * 4, i * 4);
                sb.Draw(pixel, glow, p.PrimaryColor * (0.06f * i * anim));
            }
            // The fill darkens the biome's secondary colour by blending it 60% towards it from a
            // near-black base.
            sb.Draw(pixel, bg, Color.Lerp(new Color(8, 12, 22), p.SecondaryColor, 0.6f) * (0.94f * anim));
            DrawOutline(sb, bg, 2, Color.Lerp(p.PrimaryColor, Color.White, 0.12f) * (0.85f * anim));

            // A 3 px bright bar inside the top edge and a 2 px dimmer bar inside the bottom edge,
            // both inset 2 px to stay within the outline.
            sb.Draw(pixel, new Rectangle(bg.X + 2, bg.Y + 2, bg.Width - 4, 3), p.PrimaryColor * (0.9f * anim));
            sb.Draw(pixel, new Rectangle(bg.X + 2, bg.Bottom - 4, bg.Width - 4, 2), p.PrimaryColor * (0.45f * anim));

            // cy is the vertical text cursor, starting 14 px below the box top and advancing by
            // scaled amounts.
            float cy = (float)bg.Y + 14f;

            if (portrait != null) {
                var (frameW, frameCount) = ArtCatalog.GetStripLayout(portrait);
                // The portrait animates at 20 frames per second and wraps at the strip's frame
                // count; frames are square cells laid out in rows of ten, so frame 13 is column 3,
                // row 1.
                int pFrame = (int)(time * 20f) % frameCount;
                Rectangle source = new Rectangle((pFrame % 10) * frameW, (pFrame / 10) * frameW, frameW, frameW);
                float portraitSize = portraitBoxSize * scale;
                // The batch is ended and restarted with point sampling so the portrait scales
                // without blurring, then restarted again with default states; both use the UI
                // scale matrix, and anything drawn later in the frame uses those default settings.
                sb.End();
                sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, GameSession.GetUiScaleMatrix());
                sb.Draw(portrait, new Vector2((float)bg.Center.X, cy + portraitSize / 2f), new Rectangle?(source), Color.White * anim, 0f, new Vector2(frameW / 2f), portraitSize / frameW, SpriteEffects.None, 0f);
                sb.End();
                sb.Begin(SpriteSortMode.Deferred, null, null, null, null, null, GameSession.GetUiScaleMatrix());
                // The text cursor moves past the scaled portrait and gap.
                cy += portraitSize + headerGap * scale;
            }

            for (int i = 0; i < lines.Count; i++) {
                // When there are no cue or hint lines, i never reaches headerLines and no divider
                // is drawn.
                if (i == headerLines) {
                    // Divider between the header and the remaining lines
                    int divY = (int)(cy + 10f * scale * 0.35f);
                    sb.Draw(pixel, new Rectangle(bg.X + 14, divY, bg.Width - 28, 1), p.PrimaryColor * (0.4f * anim));
                    cy += 10f * scale;
                }

                // The line's own scale is multiplied by the fit scale, and each line is centred
                // horizontally in the box.
                var (text, scale2, color) = lines[i];
                float drawScale = scale2 * scale;
                // A black copy offset by one pixel is drawn first as a drop shadow under the
                // coloured text.
                sb.DrawString(font, text,
                    new Vector2(bg.Center.X - font.MeasureString(text).X * drawScale / 2f, cy) + Vector2.One,
                    Color.Black * (0.6f * anim), 0f, Vector2.Zero, drawScale, SpriteEffects.None, 0f);
                sb.DrawString(font, text,
                    new Vector2(bg.Center.X - font.MeasureString(text).X * drawScale / 2f, cy),
                    color * anim, 0f, Vector2.Zero, drawScale, SpriteEffects.None, 0f);
                // Advances by the same spacing used during measurement, scaled, so the lines fill
                // the height computed for the box.
                cy += font.LineSpacing * drawScale + 3f * scale;
            }
        }

        /// <summary>
        /// Draws four strips of thickness t along the inside edges of rect, so the outline never
        /// extends beyond it.
        /// </summary>
        private void DrawOutline(SpriteBatch sb, Rectangle rect, int t, Color color) {
            sb.Draw(pixel, new Rectangle(rect.X, rect.Y, rect.Width, t), color);
            sb.Draw(pixel, new Rectangle(rect.X, rect.Bottom - t, rect.Width, t), color);
            sb.Draw(pixel, new Rectangle(rect.X, rect.Y, t, rect.Height), color);
            sb.Draw(pixel, new Rectangle(rect.Right - t, rect.Y, t, rect.Height), color);
        }

        /// <summary>
        /// Resetting the scroll means the stats page always reopens at the top.
        /// </summary>
        private void OpenStats() {
            statsOpen = true;
            statsScroll = 0f;
        }

        private void CloseStats() {
            statsOpen = false;
            statsScroll = 0f;
        }

        /// <summary>
        /// Example: with a 534 px viewport and 900 px of content, the upper limit is 366; content
        /// shorter than the viewport gives a limit of 0, which pins the scroll at the top.
        /// </summary>
        private void ClampScroll() {
            float maxScroll = Math.Max(0f, statsContentHeight - statsViewport.Height);
            statsScroll = MathHelper.Clamp(statsScroll, 0f, maxScroll);
        }

        /// <summary>
        /// Draws the stats page and, while doing so, recomputes the panel, viewport and total
        /// content height that Update and ClampScroll use. Content is laid out top to bottom from
        /// the viewport top minus the scroll offset, and items outside the viewport are skipped but
        /// still advance the layout.
        /// </summary>
        private void DrawStatsOverlay(SpriteBatch sb, int w, int h, float anim) {
            if (!statsOpen) return;

            // The 860x640 panel is centred on the screen rather than on the main menu panel.
            int panelW = 860;
            int panelH = 640;
            int panelX = (w - panelW) / 2;
            int panelY = (h - panelH) / 2;
            statsPanel = new Rectangle(panelX, panelY, panelW, panelH);

            // The viewport is inset 26 px at the sides, 58 px at the top for the title and 48 px
            // at the bottom for the hint, giving 808x534 for this panel.
            int padX = 26;
            int headerH = 58;
            int footerH = 48;
            statsViewport = new Rectangle(statsPanel.X + padX, statsPanel.Y + headerH, statsPanel.Width - padX * 2, statsPanel.Height - headerH - footerH);

            // Layers from back to front: a 45% screen dim, a 6 px accent glow, a 2 px border and
            // then the panel fill covering all but their rims.
            sb.Draw(pixel, new Rectangle(0, 0, w, h), Color.Black * (0.45f * anim));
            Rectangle glowRect = statsPanel;
            glowRect.Inflate(6, 6);
            sb.Draw(pixel, glowRect, accentColor * (0.25f * anim));
            Rectangle borderRect = statsPanel;
            borderRect.Inflate(2, 2);
            sb.Draw(pixel, borderRect, edgeColor * (0.85f * anim));
            sb.Draw(pixel, statsPanel, new Color(14, 12, 26) * anim);

            // The title reuses the label of the menu entry that opens this page.
            string title = StringTable.BAM();
            Vector2 titleSize = font.MeasureString(title) * 1.1f;
            Vector2 titlePos = new Vector2(statsPanel.X + (statsPanel.Width - titleSize.X) / 2f, statsPanel.Y + 16);
            sb.DrawString(font, title, titlePos + new Vector2(2f, 2f), Color.Black * (0.7f * anim), 0f, Vector2.Zero, 1.1f, SpriteEffects.None, 0f);
            sb.DrawString(font, title, titlePos, highlightColor * anim, 0f, Vector2.Zero, 1.1f, SpriteEffects.None, 0f);

            // textY is the screen Y of the next item; subtracting the scroll offset moves all
            // content upward as the page scrolls.
            float lineHeight = font.LineSpacing * 0.78f;
            float textY = statsViewport.Y - statsScroll;
            // Fallback chain for the idle sheet: sprite 47, else texture 42, else texture 44; the
            // result may still be null, and the same texture also serves as the thoughts sheet.
            Texture2D idleSheetTex = GameSession.GetInstance()?.textures?.GetSprite47();
            if (idleSheetTex == null) {
                idleSheetTex = GameSession.GetInstance()?.textures?.GetTexture42() ?? GameSession.GetInstance()?.textures?.GetTexture44();
            }
            Texture2D thoughtsSheetTex = idleSheetTex;
            Texture2D miniDoomSheetTex = GameSession.GetInstance()?.textures?.GetSprite43();
            // The content height is rebuilt from zero on every draw with the same increments
            // applied to textY, so it matches what was actually laid out.
            statsContentHeight = 0f;

            for (int i = 0; i < statsLines.Length; i++) {
                string line = statsLines[i];
                // Three specific lines are recognised as sub-headers by value and drawn larger in
                // the highlight colour; all other lines are white at scale 0.74.
                bool isSubHeader = line == StringTable.BAE() || line == StringTable.BAG() || line == StringTable.BAJ();
                float lineScale = isSubHeader ? 0.9f : 0.74f;
                Color lineColor = isSubHeader ? highlightColor : Color.White;

                // Null or empty lines are not drawn and add 0.65 of a line height as a gap.
                if (string.IsNullOrEmpty(line)) {
                    textY += lineHeight * 0.65f;
                    statsContentHeight += lineHeight * 0.65f;
                    continue;
                }

                Vector2 textSize = font.MeasureString(line) * lineScale;
                // Culling is done per line: a line that overlaps the viewport at all is drawn
                // whole, even where it extends past the viewport edge.
                bool visible = textY + textSize.Y >= statsViewport.Top && textY <= statsViewport.Bottom;
                if (visible) {
                    Vector2 pos = new Vector2(statsViewport.X + 6, textY);
                    sb.DrawString(font, line, pos + new Vector2(1f, 1f), Color.Black * 0.55f, 0f, Vector2.Zero, lineScale, SpriteEffects.None, 0f);
                    sb.DrawString(font, line, pos, lineColor, 0f, Vector2.Zero, lineScale, SpriteEffects.None, 0f);
                }

                // The layout advances whether or not the line was drawn, so scrolling does not
                // change positions further down.
                textY += textSize.Y + 8f;
                statsContentHeight += textSize.Y + 8f;

                // Lines starting with either of two prefixes get a 48 px icon row below them; the
                // idle prefix chooses the thoughts sheet and its label, and any other matching
                // line gets the mini sheet and the other label.
                bool idleRow = line.StartsWith(StringTable.BAp());
                if (line.StartsWith(StringTable.BAo()) || line.StartsWith(StringTable.BAP())) {
                    Texture2D souIcon = idleRow ? thoughtsSheetTex : miniDoomSheetTex;
                    string souLabel = idleRow ? StringTable.BAq() : StringTable.BAQ();
                    float rowIconPx = 48f;
                    // With no texture the row is left blank, but its height is still reserved so
                    // the layout does not depend on which textures loaded.
                    if (souIcon != null) {
                        Rectangle souRect = new Rectangle(statsViewport.X + 10, (int)textY, (int)rowIconPx, (int)rowIconPx);
                        if (souRect.Bottom >= statsViewport.Top && souRect.Top <= statsViewport.Bottom) {
                            sb.Draw(souIcon, souRect, Color.White);
                            Vector2 souSub = new Vector2((float)souRect.Right + 12f, textY + 14f);
                            sb.DrawString(font, souLabel, souSub, Color.LightGray, 0f, Vector2.Zero, 0.68f, SpriteEffects.None, 0f);
                        }
                    }
                    textY += rowIconPx + 8f;
                    statsContentHeight += rowIconPx + 8f;
                }
            }

            // A 6 px gap separates the stats lines from the backstory heading.
            textY += 6f;
            statsContentHeight += 6f;

            string backstoryHeading = StringTable.BAR();
            Vector2 backstoryHeadingSize = font.MeasureString(backstoryHeading) * 0.9f;
            bool storyHeadingVisible = textY + backstoryHeadingSize.Y >= statsViewport.Top && textY <= statsViewport.Bottom;
            if (storyHeadingVisible) {
                Vector2 pos = new Vector2(statsViewport.X + 6, textY);
                sb.DrawString(font, backstoryHeading, pos + new Vector2(1f, 1f), Color.Black * 0.6f, 0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0f);
                sb.DrawString(font, backstoryHeading, pos, highlightColor, 0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0f);
            }
            textY += backstoryHeadingSize.Y + 10f;
            statsContentHeight += backstoryHeadingSize.Y + 10f;

            // Each lore tuple holds a name, a colour, an optional icon and a subtitle; the
            // session's textures may be missing, in which case each icon is null.
            var lore = GameSession.GetInstance()?.textures;
            var loreEntries = new[] {
                (StringTable.bg(), Color.OrangeRed, lore?.GetTexture52(), StringTable.BAr()),
                (StringTable.bf(), Color.LightBlue, lore?.GetTexture532(), StringTable.BAS()),
                (StringTable.bI(), Color.GreenYellow, lore?.GetTexture552(), StringTable.BAs()),
                (StringTable.eU(), Color.Yellow, lore?.GetTexture512(), StringTable.BAT()),
                (StringTable.eV(), Color.MediumPurple, lore?.GetTexture592(), StringTable.BAt()),
                (StringTable.ajV(), Color.DarkRed, lore?.GetTexture492(), StringTable.BAU())
            };

            // Each lore row takes 44 px: a 34 px icon, the name in its colour and a grey subtitle
            // 20 px lower; visibility is decided by the icon rectangle alone.
            foreach (var entry in loreEntries) {
                float lineHeightEntry = 44f;
                Rectangle iconRect = new Rectangle(statsViewport.X + 12, (int)textY + 2, 34, 34);
                bool visible = iconRect.Bottom >= statsViewport.Top && iconRect.Top <= statsViewport.Bottom;
                if (visible) {
                    // A missing icon is replaced by a square of the entry's colour at 65%
                    // strength.
                    if (entry.Item3 != null) {
                        sb.Draw(entry.Item3, iconRect, Color.White);
                    }
                    else {
                        sb.Draw(pixel, iconRect, entry.Item2 * 0.65f);
                    }
                    Vector2 pos = new Vector2((float)iconRect.Right + 12f, textY + 3f);
                    sb.DrawString(font, entry.Item1, pos + new Vector2(1f, 1f), Color.Black * 0.65f, 0f, Vector2.Zero, 0.78f, SpriteEffects.None, 0f);
                    sb.DrawString(font, entry.Item1, pos, entry.Item2, 0f, Vector2.Zero, 0.78f, SpriteEffects.None, 0f);
                    Vector2 sub = new Vector2((float)iconRect.Right + 12f, textY + 20f);
                    sb.DrawString(font, entry.Item4, sub, Color.LightGray, 0f, Vector2.Zero, 0.64f, SpriteEffects.None, 0f);
                }
                textY += lineHeightEntry;
                statsContentHeight += lineHeightEntry;
            }

            // A 10 px gap separates the lore rows from the weapons heading.
            textY += 10f;
            statsContentHeight += 10f;

            string weaponsHeading = StringTable.BAu();
            Vector2 weaponsHeadingSize = font.MeasureString(weaponsHeading) * 0.9f;
            bool weaponsHeadingVisible = textY + weaponsHeadingSize.Y >= statsViewport.Top && textY <= statsViewport.Bottom;
            if (weaponsHeadingVisible) {
                Vector2 pos = new Vector2(statsViewport.X + 6, textY);
                sb.DrawString(font, weaponsHeading, pos + new Vector2(1f, 1f), Color.Black * 0.6f, 0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0f);
                sb.DrawString(font, weaponsHeading, pos, highlightColor, 0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0f);
            }
            textY += weaponsHeadingSize.Y + 10f;
            statsContentHeight += weaponsHeadingSize.Y + 10f;

            // Weapon tuples are (icon, name, subtitle); two rows reuse the idle and mini sheets
            // from above, and the third tries three sprites in order.
            var weaponLore = new (Texture2D, string, string)[] {
                (lore?.GetSprite48(), StringTable.BAV(), StringTable.BAv()),
                (idleSheetTex, StringTable.BAW(), StringTable.BAw()),
                (lore?.GetSprite37() ?? lore?.GetSprite52() ?? lore?.GetSprite45(), StringTable.BAX(), StringTable.BAx()),
                (miniDoomSheetTex, StringTable.BAY(), StringTable.BAy()),
                (lore?.GetSprite40(), StringTable.BAZ(), StringTable.BAz())
            };

            // Each weapon row takes 50 px with a 36 px icon; a missing icon becomes an
            // edge-coloured square at 70% strength.
            foreach (var entry in weaponLore) {
                float lineHeightEntry = 50f;
                Rectangle iconRect = new Rectangle(statsViewport.X + 12, (int)textY + 2, 36, 36);
                bool visible = iconRect.Bottom >= statsViewport.Top && iconRect.Top <= statsViewport.Bottom;
                if (visible) {
                    if (entry.Item1 != null) {
                        sb.Draw(entry.Item1, iconRect, Color.White);
                    }
                    else {
                        sb.Draw(pixel, iconRect, edgeColor * 0.7f);
                    }
                    Vector2 pos = new Vector2((float)iconRect.Right + 12f, textY + 2f);
                    sb.DrawString(font, entry.Item2, pos + new Vector2(1f, 1f), Color.Black * 0.65f, 0f, Vector2.Zero, 0.72f, SpriteEffects.None, 0f);
                    sb.DrawString(font, entry.Item2, pos, Color.White, 0f, Vector2.Zero, 0.72f, SpriteEffects.None, 0f);
                    Vector2 sub = new Vector2((float)iconRect.Right + 12f, textY + 20f);
                    sb.DrawString(font, entry.Item3, sub, Color.LightGray, 0f, Vector2.Zero, 0.62f, SpriteEffects.None, 0f);
                }
                textY += lineHeightEntry;
                statsContentHeight += lineHeightEntry;
            }

            // Clamping after re-measuring pulls the scroll back into range if the content has
            // become shorter than before.
            ClampScroll();

            // The scrollbar is drawn only when content exceeds the viewport; it sits 10 px inside
            // the viewport's right edge.
            if (statsContentHeight > statsViewport.Height) {
                Rectangle track = new Rectangle(statsViewport.Right - 10, statsViewport.Y, 6, statsViewport.Height);
                sb.Draw(pixel, track, new Color(35, 35, 45) * anim);
                // Example: a 534 px viewport over 900 px of content gives a ratio near 0.593 and a
                // 316 px thumb; scrolled 183 of 366 px, progress is 0.5 and the thumb top sits 109
                // px below the track top. The thumb is never shorter than 28 px.
                float visibleRatio = statsViewport.Height / statsContentHeight;
                int thumbH = Math.Max(28, (int)(statsViewport.Height * visibleRatio));
                float range = statsContentHeight - statsViewport.Height;
                float progress = range <= 0f ? 0f : statsScroll / range;
                int thumbY = statsViewport.Y + (int)((statsViewport.Height - thumbH) * progress);
                Rectangle thumb = new Rectangle(track.X - 1, thumbY, track.Width + 2, thumbH);
                sb.Draw(pixel, thumb, highlightColor * (0.8f * anim));
            }

            // The hint is centred 30 px above the panel bottom, inside the footer area excluded
            // from the viewport.
            string hint = StringTable.BaA();
            Vector2 hintSize = font.MeasureString(hint) * 0.65f;
            Vector2 hintPos = new Vector2(statsPanel.X + (statsPanel.Width - hintSize.X) / 2f, statsPanel.Bottom - 30);
            sb.DrawString(font, hint, hintPos, Color.LightGray * anim, 0f, Vector2.Zero, 0.65f, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Particle positions are fractions of the screen, so the field stretches to any
        /// resolution; each particle is a square centred on its point, at 60% of its own alpha and
        /// coloured between the accent and highlight colours.
        /// </summary>
        private void DrawStars(SpriteBatch sb, int w, int h, float anim) {
            foreach (Particle star in particles) {
                float x = star.PosX() * w;
                float y = star.PosY() * h;
                float size = star.Size();
                float alpha = star.Alpha() * anim * 0.6f;

                Color color = Color.Lerp(accentColor, highlightColor, star.ColorMix());
                Rectangle rect = new Rectangle((int)(x - size / 2f), (int)(y - size / 2f), (int)size, (int)size);
                sb.Draw(pixel, rect, color * alpha);
            }
        }

        /// <summary>
        /// Draws the main panel frame from back to front: pulsing glow rings, a 3 px accent border,
        /// a 1 px edge ring, the fill and a faint top sheen, followed by the corner brackets, the
        /// light trail and the edge light on top.
        /// </summary>
        private void DrawPanel(SpriteBatch sb, Rectangle panel, float anim) {
            // pulse swings between 0 and 1 with a period of pi seconds, and the glow spread grows
            // from 16 to 22 px with it.
            float pulse = 0.5f + 0.5f * (float)Math.Sin(time * 2f);
            int streakLen = 16 + (int)(pulse * 6f);

            // The outermost ring is drawn first and is the faintest (alpha divided by i); with a
            // spread of 16, the rings extend 24, 16 and 8 px beyond the panel.
            for (int i = 3; i > 0; i--) {
                Rectangle glow = panel;
                glow.Inflate(streakLen * i / 2, streakLen * i / 2);
                sb.Draw(pixel, glow, accentColor * (0.08f * anim * pulse / i));
            }

            // Each later rectangle covers the middle of the previous one, so only a rim of each
            // remains visible around the panel.
            Rectangle border = panel;
            border.Inflate(3, 3);
            sb.Draw(pixel, border, accentColor * (0.9f * anim));

            Rectangle inner = panel;
            inner.Inflate(1, 1);
            sb.Draw(pixel, inner, edgeColor * (0.3f * anim));

            sb.Draw(pixel, panel, panelColor * anim);

            Rectangle topHighlight = new Rectangle(panel.X + 2, panel.Y + 2, panel.Width - 4, 40);
            sb.Draw(pixel, topHighlight, Color.White * (0.04f * anim));

            DrawCorners(sb, panel, anim);
            // The trail runs along the 3 px border rectangle rather than the panel itself, so it
            // traces the outer accent border.
            DrawBorderTrail(sb, border, anim);
            DrawEdgeLight(sb, panel, anim);
        }

        /// <summary>
        /// Adds a 2 px light strip along the whole top edge and down the top third of the left
        /// edge; its intensity oscillates between 0.05 and 0.15 (the left strip at half that).
        /// </summary>
        private void DrawEdgeLight(SpriteBatch sb, Rectangle panel, float anim) {
            int t = 2;
            float lightIntensity = 0.1f + 0.05f * (float)Math.Sin(time * 3f);

            sb.Draw(pixel, new Rectangle(panel.X, panel.Y, panel.Width, t), highlightColor * (lightIntensity * anim));
            sb.Draw(pixel, new Rectangle(panel.X, panel.Y, t, panel.Height / 3), highlightColor * (lightIntensity * 0.5f * anim));
        }

        /// <summary>
        /// Draws a 30 px, 3 px-thick L-shaped bracket inside each corner plus a thinner bracket
        /// inset by 8 px at half alpha; the right and bottom ones are mirrored by subtracting from
        /// Right and Bottom.
        /// </summary>
        private void DrawCorners(SpriteBatch sb, Rectangle panel, float anim) {
            int cLen = 30;
            int t = 3;
            int off = 8;

            Color cc = highlightColor * anim;
            Color cc2 = highlightColor * (0.5f * anim);

            sb.Draw(pixel, new Rectangle(panel.X, panel.Y, cLen, t), cc);
            sb.Draw(pixel, new Rectangle(panel.X, panel.Y, t, cLen), cc);
            sb.Draw(pixel, new Rectangle(panel.X + off, panel.Y + off, cLen - off, 1), cc2);
            sb.Draw(pixel, new Rectangle(panel.X + off, panel.Y + off, 1, cLen - off), cc2);

            sb.Draw(pixel, new Rectangle(panel.Right - cLen, panel.Y, cLen, t), cc);
            sb.Draw(pixel, new Rectangle(panel.Right - t, panel.Y, t, cLen), cc);
            sb.Draw(pixel, new Rectangle(panel.Right - cLen, panel.Y + off, cLen - off, 1), cc2);
            sb.Draw(pixel, new Rectangle(panel.Right - off - 1, panel.Y + off, 1, cLen - off), cc2);

            sb.Draw(pixel, new Rectangle(panel.X, panel.Bottom - t, cLen, t), cc);
            sb.Draw(pixel, new Rectangle(panel.X, panel.Bottom - cLen, t, cLen), cc);
            sb.Draw(pixel, new Rectangle(panel.X + off, panel.Bottom - off, cLen - off, 1), cc2);
            sb.Draw(pixel, new Rectangle(panel.X + off, panel.Bottom - cLen, 1, cLen - off), cc2);

            sb.Draw(pixel, new Rectangle(panel.Right - cLen, panel.Bottom - t, cLen, t), cc);
            sb.Draw(pixel, new Rectangle(panel.Right - t, panel.Bottom - cLen, t, cLen), cc);
            sb.Draw(pixel, new Rectangle(panel.Right - cLen, panel.Bottom - off, cLen - off, 1), cc2);
            sb.Draw(pixel, new Rectangle(panel.Right - off - 1, panel.Bottom - cLen, 1, cLen - off), cc2);
        }

        /// <summary>
        /// Moves a 60-dot trail around the rectangle's perimeter at 80 px per second, with dots 3
        /// px apart so the tail spans 177 px behind the head. Example: a 486x626 border has a
        /// perimeter of 2224, so at 30 s the head is 176 px along the top edge.
        /// </summary>
        private void DrawBorderTrail(SpriteBatch sb, Rectangle panel, float anim) {
            float perimeter = (panel.Width + panel.Height) * 2f;
            float speed = time * 80f;
            float start = speed % perimeter;

            int trailCount = 60;
            for (int i = 0; i < trailCount; i++) {
                // Dots behind the start are wrapped once by adding the perimeter, so each stays at
                // a non-negative distance along the loop.
                float pos = start - i * 3f;
                if (pos < 0f) pos += perimeter;

                Vector2 p = PerimeterPoint(panel, pos);
                // Alpha falls off quadratically along the tail: the dot halfway back has 0.25 of
                // the head's brightness.
                float alpha = 1f - (float)i / trailCount;
                alpha *= alpha;
                // Dots are 4 px for the first 15, then 3 px, then 2 px from dot 30 onward, because
                // of the Math.Max floor.
                int size = Math.Max(2, 4 - i / 15);
                Rectangle rect = new Rectangle((int)p.X - size / 2, (int)p.Y - size / 2, size, size);
                sb.Draw(pixel, rect, highlightColor * (alpha * anim * 0.7f));
            }
        }

        /// <summary>
        /// Maps a distance along the perimeter to a point, going clockwise on screen from the
        /// top-left corner: along the top, down the right, back along the bottom and up the left.
        /// The four locals are cumulative distances at the end of each edge, and the last one is
        /// the full perimeter.
        /// </summary>
        private Vector2 PerimeterPoint(Rectangle panel, float pos) {
            int wBottom = panel.Width;
            int hRight = wBottom + panel.Height;
            int wTop = hRight + panel.Width;
            int hLeft = wTop + panel.Height;
            // The modulo wraps distances past one full loop back to the start; negative distances
            // are not wrapped here, so callers pass non-negative values.
            pos %= hLeft;

            if (pos < wBottom) {
                return new Vector2(panel.Left + pos, panel.Top);
            }
            else if (pos < hRight) {
                return new Vector2(panel.Right, panel.Top + (pos - wBottom));
            }
            else if (pos < wTop) {
                return new Vector2(panel.Right - (pos - hRight), panel.Bottom);
            }
            else {
                return new Vector2(panel.Left, panel.Bottom - (pos - wTop));
            }
        }

        /// <summary>
        /// Lays out the panel's contents top to bottom with a running y that each Draw helper
        /// advances by reference, so later controls move down when earlier ones grow. The slider,
        /// toggle, buttons and name field store their rectangles for the next Update as they are
        /// drawn.
        /// </summary>
        private void DrawContent(SpriteBatch sb, Rectangle panel, float anim, bool isSoloRun) {
            int m = 35;
            int y = panel.Y + m;

            string title = StringTable.Baa();
            float titleScale = 1.6f;
            Vector2 titleSize = font.MeasureString(title) * titleScale;
            Vector2 titlePos = new Vector2(panel.X + (panel.Width - titleSize.X) / 2f, y);

            // Three glow copies are offset 3, 2 and 1 px with alpha 0.2 divided by the offset, so
            // the farthest copy is the faintest; a black shadow at 3 px and the highlighted title
            // are then drawn on top.
            for (int i = 3; i > 0; i--) {
                sb.DrawString(font, title, titlePos + new Vector2(i, i), accentColor * (0.2f * anim / i), 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
            }
            sb.DrawString(font, title, titlePos + new Vector2(3, 3), Color.Black * (0.7f * anim), 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
            sb.DrawString(font, title, titlePos, highlightColor * anim, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);

            // 20 px below the title comes the divider, then 25 px of space before the slider
            // label.
            y += (int)titleSize.Y + 20;
            DrawDivider(sb, panel, y, anim);
            y += 25;

            DrawSlider(sb, panel, ref y, anim);
            DrawToggle(sb, panel, ref y, anim);
            y += 20;
            DrawThinLine(sb, panel, y, anim);
            y += 20;

            // Buttons get their positions here, after the slider and toggle, so changing the
            // heights above also moves every button's hit area.
            DrawButtons(sb, panel, ref y, anim);
            if (isSoloRun) {
                y += 20;
                DrawNameInput(sb, panel, ref y, anim);
            }
        }

        /// <summary>
        /// Draws a 2 px line with a 35 px margin at each side, a centre mark and two 6x6 squares
        /// placed 50 px either side of the centre.
        /// </summary>
        private void DrawDivider(SpriteBatch sb, Rectangle panel, int y, float anim) {
            int m = 35;
            int length = panel.Width - m * 2;
            int cx = panel.X + panel.Width / 2;

            sb.Draw(pixel, new Rectangle(panel.X + m, y, length, 2), accentColor * (0.6f * anim));

            int diamondSize = 8;
            DrawDiamond(sb, cx, y, diamondSize, highlightColor * anim);

            int lineExt = 50;
            sb.Draw(pixel, new Rectangle(cx - lineExt - 3, y - 2, 6, 6), highlightColor * (0.5f * anim));
            sb.Draw(pixel, new Rectangle(cx + lineExt - 3, y - 2, 6, 6), highlightColor * (0.5f * anim));
        }

        /// <summary>
        /// Draws rows from the outside inward: for size 8 the widths are 9, 7, 5, 3 and 1 px,
        /// starting at cy minus 4 and cy plus 4 and meeting as a single pixel at cy.
        /// </summary>
        private void DrawDiamond(SpriteBatch sb, int cx, int cy, int size, Color color) {
            for (int y = 0; y <= size / 2; y++) {
                int lineWidth = (size / 2 - y) * 2 + 1;
                sb.Draw(pixel, new Rectangle(cx - lineWidth / 2, cy - size / 2 + y, lineWidth, 1), color);
                sb.Draw(pixel, new Rectangle(cx - lineWidth / 2, cy + size / 2 - y, lineWidth, 1), color);
            }
        }

        private void DrawThinLine(SpriteBatch sb, Rectangle panel, int y, float anim) {
            int m = 35;
            int len = panel.Width - m * 2;
            sb.Draw(pixel, new Rectangle(panel.X + m, y, len, 1), accentColor * (0.4f * anim));
        }

        /// <summary>
        /// Draws the percentage label, then the bar with a fill proportional to the value, and
        /// stores the bar rectangle that Update maps the mouse onto; y advances by the label height
        /// plus 12, then the bar height plus 18.
        /// </summary>
        private void DrawSlider(SpriteBatch sb, Rectangle panel, ref int y, float anim) {
            int m = 35;
            int length = panel.Width - m * 2;
            int barH = 14;

            // The value is shown truncated to a whole percent: 0.257 displays as 25.
            string label = $"{StringTable.BaB()}{(int)(SliderValue() * 100f)}{StringTable.Dq()}";
            float labelScale = 0.85f;
            Vector2 labelSize = font.MeasureString(label) * labelScale;
            Vector2 labelPos = new Vector2(panel.X + (panel.Width - labelSize.X) / 2f, y);
            sb.DrawString(font, label, labelPos, Color.White * (0.9f * anim), 0f, Vector2.Zero, labelScale, SpriteEffects.None, 0f);

            y += (int)labelSize.Y + 12;

            sliderBar = new Rectangle(panel.X + m, y, length, barH);

            Rectangle track = sliderBar;
            track.Inflate(2, 2);
            sb.Draw(pixel, track, accentColor * (0.5f * anim));
            sb.Draw(pixel, sliderBar, new Color(20, 15, 30) * anim);

            // Example: with a 410 px bar and a value of 0.25, the fill is 102 px wide.
            int filledW = (int)(length * SliderValue());
            Rectangle filled = new Rectangle(sliderBar.X, sliderBar.Y, filledW, barH);
            sb.Draw(pixel, filled, accentColor * (0.8f * anim));

            Rectangle shine = new Rectangle(sliderBar.X, sliderBar.Y, filledW, 3);
            sb.Draw(pixel, shine, Color.White * (0.2f * anim));

            int handleW = 18;
            // The 18 px handle is centred on the end of the fill and extends 5 px above and below
            // the bar; it turns white while a drag is in progress.
            int handleX = sliderBar.X + filledW - handleW / 2;
            sliderHandle = new Rectangle(handleX, y - 5, handleW, barH + 10);

            Color handleColor = draggingSlider ? Color.White : highlightColor;
            sb.Draw(pixel, sliderHandle, handleColor * anim);

            sb.Draw(pixel, new Rectangle(sliderHandle.X, sliderHandle.Y, sliderHandle.Width, 2), Color.White * (0.4f * anim));
            sb.Draw(pixel, new Rectangle(sliderHandle.X, sliderHandle.Bottom - 2, sliderHandle.Width, 2), Color.Black * (0.3f * anim));

            y += barH + 18;
        }

        /// <summary>
        /// Draws the 220x40 centred toggle and stores its rectangle for Update's hit test; the
        /// label and colours come from the stored toggle state.
        /// </summary>
        private void DrawToggle(SpriteBatch sb, Rectangle panel, ref int y, float anim) {
            int bw = 220;
            int bh = 40;
            int bx = panel.X + (panel.Width - bw) / 2;

            toggleButton = new Rectangle(bx, y, bw, bh);

            Color bgColor = toggleHovered ? buttonHoverColor : buttonColor;
            // The toggled background overrides the hover background, so hovering shows only
            // through the border, the left bar and the text colour.
            if (IsToggled()) {
                bgColor = new Color(80, 40, 40);
            }

            sb.Draw(pixel, toggleButton, bgColor * anim);

            Color borderColor = toggleHovered ? highlightColor : accentColor;
            sb.Draw(pixel, new Rectangle(toggleButton.X, toggleButton.Y, toggleButton.Width, 2), borderColor * (0.8f * anim));
            sb.Draw(pixel, new Rectangle(toggleButton.X, toggleButton.Bottom - 2, toggleButton.Width, 2), borderColor * (0.4f * anim));
            sb.Draw(pixel, new Rectangle(toggleButton.X, toggleButton.Y, 2, toggleButton.Height), borderColor * (0.6f * anim));
            sb.Draw(pixel, new Rectangle(toggleButton.Right - 2, toggleButton.Y, 2, toggleButton.Height), borderColor * (0.6f * anim));

            if (toggleHovered) {
                sb.Draw(pixel, new Rectangle(toggleButton.X, toggleButton.Y, 4, toggleButton.Height), highlightColor * anim);
            }

            string text = IsToggled() ? StringTable.BaC() : StringTable.Bab();
            float scale = 0.75f;
            Vector2 size = font.MeasureString(text) * scale;
            Vector2 pos = new Vector2(toggleButton.X + (toggleButton.Width - size.X) / 2f, toggleButton.Y + (toggleButton.Height - size.Y) / 2f);

            // Hover takes priority for the text colour, then the toggled state, then the default
            // grey.
            Color textColor = toggleHovered ? Color.White : (IsToggled() ? Color.Salmon : Color.LightGray);
            sb.DrawString(font, text, pos, textColor * anim, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);

            y += bh + 8;
        }

        /// <summary>
        /// Draws one 55 px-high button per entry with 14 px gaps, so each row takes 69 px, and
        /// stores each button's rectangle in its entry for Update's hover search.
        /// </summary>
        private void DrawButtons(SpriteBatch sb, Rectangle panel, ref int y, float anim) {
            int bw = panel.Width - 70;
            int bh = 55;
            int gap = 14;
            int bx = panel.X + (panel.Width - bw) / 2;

            for (int i = 0; i < entries.Count; i++) {
                Rectangle br = new Rectangle(bx, y, bw, bh);
                entries[i].Bounds(br);

                bool isH = (i == hoveredIndex);
                // The hovered button's glow oscillates between 0 and 1 about 1.3 times a second;
                // other buttons have no glow.
                float glow = isH ? (0.5f + 0.5f * (float)Math.Sin(time * 8f)) : 0f;

                // The hovered background blends 60% to 100% of the way to the hover colour as the
                // glow rises.
                Color bgColor = isH ? Color.Lerp(buttonColor, buttonHoverColor, 0.6f + glow * 0.4f) : buttonColor;
                sb.Draw(pixel, br, bgColor * anim);

                Rectangle topS = new Rectangle(br.X, br.Y, br.Width, br.Height / 3);
                sb.Draw(pixel, topS, Color.White * (0.03f * anim));

                Color bc = isH ? highlightColor : accentColor;
                int accent = 2;
                sb.Draw(pixel, new Rectangle(br.X, br.Y, br.Width, accent), bc * ((isH ? 1f : 0.6f) * anim));
                sb.Draw(pixel, new Rectangle(br.X, br.Bottom - accent, br.Width, accent), bc * ((isH ? 0.7f : 0.3f) * anim));
                sb.Draw(pixel, new Rectangle(br.X, br.Y, accent, br.Height), bc * ((isH ? 0.8f : 0.4f) * anim));
                sb.Draw(pixel, new Rectangle(br.Right - accent, br.Y, accent, br.Height), bc * ((isH ? 0.8f : 0.4f) * anim));

                if (isH) {
                    sb.Draw(pixel, new Rectangle(br.X, br.Y, 5, br.Height), highlightColor * anim);
                    Rectangle glowRect = br;
                    glowRect.Inflate(4, 4);
                    sb.Draw(pixel, glowRect, highlightColor * (0.1f * glow * anim));
                }

                string text = entries[i].Label();
                float scale = 1.05f;
                Vector2 size = font.MeasureString(text) * scale;
                Vector2 pos = new Vector2(br.X + (br.Width - size.X) / 2f, br.Y + (br.Height - size.Y) / 2f);

                // Only the hovered button gets a drop shadow under its label.
                if (isH) {
                    sb.DrawString(font, text, pos + new Vector2(2f, 2f), Color.Black * (0.6f * anim), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                }

                Color textColor = isH ? highlightColor : new Color(200, 200, 210);
                sb.DrawString(font, text, pos, textColor * anim, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);

                y += bh + gap;
            }
        }

        /// <summary>
        /// Draws a label and a 50 px input box showing the status text, and stores the box
        /// rectangle used for focus clicks; it runs only for solo runs, which is why the panel is
        /// taller then.
        /// </summary>
        private void DrawNameInput(SpriteBatch sb, Rectangle panel, ref int y, float anim) {
            int m = 35;
            int length = panel.Width - m * 2;

            string label = StringTable.Bac();
            float labelScale = 0.75f;
            Vector2 labelSize = font.MeasureString(label) * labelScale;
            Vector2 labelPos = new Vector2(panel.X + (panel.Width - labelSize.X) / 2f, y);
            sb.DrawString(font, label, labelPos, highlightColor * anim, 0f, Vector2.Zero, labelScale, SpriteEffects.None, 0f);
            y += (int)labelSize.Y + 12;

            int inputH = 50;
            nameBox = new Rectangle(panel.X + m, y, length, inputH);

            Color bgColor = nameFocused ? new Color(45, 40, 65) : buttonColor;
            sb.Draw(pixel, nameBox, bgColor * anim);

            Color borderColor = nameFocused ? highlightColor : accentColor;
            if (nameFocused) {
                Rectangle glow = nameBox;
                glow.Inflate(4, 4);
                sb.Draw(pixel, glow, highlightColor * (0.2f * anim));
            }
            sb.Draw(pixel, new Rectangle(nameBox.X, nameBox.Y, nameBox.Width, 2), borderColor * (0.9f * anim));
            sb.Draw(pixel, new Rectangle(nameBox.X, nameBox.Bottom - 2, nameBox.Width, 2), borderColor * (0.5f * anim));
            sb.Draw(pixel, new Rectangle(nameBox.X, nameBox.Y, 2, nameBox.Height), borderColor * (0.7f * anim));
            sb.Draw(pixel, new Rectangle(nameBox.Right - 2, nameBox.Y, 2, nameBox.Height), borderColor * (0.7f * anim));

            // A null or empty status text shows placeholder text in grey instead.
            string displayText = string.IsNullOrEmpty(StatusText()) ? StringTable.GK() : StatusText();
            // While focused, the cursor text is appended during alternating 0.4 s periods, because
            // time times 2.5 changes whole number every 0.4 s.
            if (nameFocused && (int)(time * 2.5f) % 2 == 0) {
                displayText += StringTable.FX();
            }

            Color textColor = string.IsNullOrEmpty(StatusText()) ? Color.Gray : Color.White;
            float scale = 1f;
            Vector2 size = font.MeasureString(displayText) * scale;
            Vector2 pos = new Vector2(nameBox.X + (nameBox.Width - size.X) / 2f, nameBox.Y + (nameBox.Height - size.Y) / 2f);

            sb.DrawString(font, displayText, pos, textColor * anim, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            
            y += inputH;
        }

        /// <summary>
        /// Cubic ease-out: 0 maps to 0 and 1 to 1, and 0.5 gives 0.875, so most of the change
        /// happens early.
        /// </summary>
        private float EaseOut(float t) {
            return 1f - (float)Math.Pow(1f - t, 3.0);
        }

        /// <summary>
        /// Each of these private methods is the click action of one menu entry and simply raises
        /// its delegate; clicking an entry with no registered handler has no effect.
        /// </summary>
        private void Continue() {
            playRequested?.Invoke();
        }

        /// <summary>
        /// This entry raises the handlers registered through AddCreditsRequested.
        /// </summary>
        private void OpenStatsList() {
            creditsRequested?.Invoke();
        }

        /// <summary>
        /// Reached only when Open was given a save, since only then is this entry added.
        /// </summary>
        private void OpenMinimaxPage() {
            profileRequested?.Invoke();
        }

        /// <summary>
        /// This entry raises the handlers registered through AddShopRequested.
        /// </summary>
        private void Settings() {
            shopRequested?.Invoke();
        }

        private void SaveQuit() {
            exitRequested?.Invoke();
        }

        /// <summary>
        /// Getter and setter pairs share one name and differ by parameter; visibility can be set
        /// only through Open and Close.
        /// </summary>
        public bool IsVisible() { return isVisible; }
        private void IsVisible(bool value) { isVisible = value; }
        public float SliderValue() { return sliderValue; }
        /// <summary>
        /// Setting the value from outside does not raise the slider event; the value is not clamped
        /// here, unlike the update from the mouse.
        /// </summary>
        public void SliderValue(float value) { sliderValue = value; }
        public bool IsToggled() { return toggled; }
        /// <summary>
        /// Setting the toggle from outside does not raise the toggle event.
        /// </summary>
        public void IsToggled(bool value) { toggled = value; }
        public string StatusText() { return statusText; }
        public void StatusText(string value) { statusText = value; }
        /// <summary>
        /// Reports whether the name box currently has focus.
        /// </summary>
        public bool IsActionPressed() { return nameFocused; }
        /// <summary>
        /// Reports whether the stats page is open, not whether the menu is visible.
        /// </summary>
        public bool IsOpen() { return statsOpen; }
        /// <summary>
        /// Add combines a handler into the delegate and Remove takes it out; removing a handler
        /// that was never added leaves the delegate unchanged.
        /// </summary>
        public void AddPlayRequested(Action handler) { playRequested += handler; }
        public void RemovePlayRequested(Action handler) { playRequested -= handler; }
        public void AddShopRequested(Action handler) { shopRequested += handler; }
        public void RemoveShopRequested(Action handler) { shopRequested -= handler; }
        public void AddExitRequested(Action handler) { exitRequested += handler; }
        public void RemoveExitRequested(Action handler) { exitRequested -= handler; }
        public void AddProfileRequested(Action handler) { profileRequested += handler; }
        public void RemoveProfileRequested(Action handler) { profileRequested -= handler; }
        public void AddCreditsRequested(Action handler) { creditsRequested += handler; }
        public void RemoveCreditsRequested(Action handler) { creditsRequested -= handler; }
        public void AddSliderChanged(Action<float> handler) { sliderChanged += handler; }
        public void RemoveSliderChanged(Action<float> handler) { sliderChanged -= handler; }
        public void AddToggleChanged(Action handler) { toggleChanged += handler; }
        public void RemoveToggleChanged(Action handler) { toggleChanged -= handler; }

        /// <summary>
        /// Pairs a button label and click action with the rectangle that DrawButtons last drew it
        /// in; the rectangle is empty until the first draw, so a new entry cannot be hovered before
        /// then.
        /// </summary>
        private class MenuEntry {
            public string Label() { return label; }
            public void Label(string value) { label = value; }
            public System.Action Action() { return action; }
            public void Action(System.Action value) { action = value; }
            public Rectangle Bounds() { return bounds; }
            public void Bounds(Rectangle value) { bounds = value; }
            private string label;
            private System.Action action;
            private Rectangle bounds;
            public MenuEntry(string text, System.Action onClick) {
                Label(text);
                Action(onClick);
            }
        }

        /// <summary>
        /// A background dot that drifts in screen-fraction coordinates, wraps around the edges and
        /// twinkles; DrawStars reads its position, size, alpha and colour mix.
        /// </summary>
        private class Particle {
            private float posX;
            private float posY;
            private float size;
            private float alpha;
            private float colorMix;
            private float driftX;
            private float driftY;
            private float maxAlpha;
            private float phaseOffset;
            private float age;

            public float PosX() { return posX; }
            private void PosX(float value) { posX = value; }
            public float PosY() { return posY; }
            private void PosY(float value) { posY = value; }
            public float Size() { return size; }
            private void Size(float value) { size = value; }
            public float Alpha() { return alpha; }
            private void Alpha(float value) { alpha = value; }
            public float ColorMix() { return colorMix; }
            private void ColorMix(float value) { colorMix = value; }

            /// <summary>
            /// Starting values: position anywhere on screen, size 3 to 9 px, drift of up to 0.01
            /// screen widths and 0.0075 screen heights per second in either direction, peak alpha
            /// 0.3 to 0.7, and random twinkle phase and age so the particles do not pulse together.
            /// </summary>
            public Particle(Random rng) {
                PosX((float)rng.NextDouble());
                PosY((float)rng.NextDouble());
                Size(3f + (float)rng.NextDouble() * 6f);
                driftX = ((float)rng.NextDouble() - 0.5f) * 0.02f;
                driftY = ((float)rng.NextDouble() - 0.5f) * 0.015f;
                maxAlpha = 0.3f + (float)rng.NextDouble() * 0.4f;
                phaseOffset = (float)rng.NextDouble() * MathHelper.TwoPi;
                ColorMix((float)rng.NextDouble());
                age = (float)rng.NextDouble() * MathHelper.TwoPi;
            }

            /// <summary>
            /// Advances age and position by dt; Update calls it once per frame while the menu is
            /// visible.
            /// </summary>
            public void Step(float dt) {
                age += dt;
                PosX(PosX() + driftX * dt);
                PosY(PosY() + driftY * dt);

                // Wrapping adds or subtracts one screen at most once, which is enough because
                // drift per frame is far smaller than a screen.
                if (PosX() < 0f) PosX(PosX() + 1f);
                if (PosX() > 1f) PosX(PosX() - 1f);
                if (PosY() < 0f) PosY(PosY() + 1f);
                if (PosY() > 1f) PosY(PosY() - 1f);

                // Alpha oscillates between 0 and the particle's peak with a period of pi seconds,
                // offset by the particle's random phase.
                Alpha(maxAlpha * (0.5f + 0.5f * (float)Math.Sin(age * 2f + phaseOffset)));
            }
        }
    }
}
