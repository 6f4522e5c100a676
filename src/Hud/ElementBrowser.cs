/*
 * Shows a modal skill-upgrade window for one hero: a dimmed backdrop and a centred panel, with a
 * column of element tabs on the left and, on the right, either a grid of skill cards or a
 * two-column summary list. While the window is open, Update runs each frame. It advances the fade,
 * slide, tint blend and particle field, then reads the mouse, switches tabs on a click and buys
 * the clicked card. Draw then paints the same state. Both paths take their hit rectangles from
 * GetTabRects and GetCardRects, which cache layouts keyed on the panel bounds, the tab list
 * reference, the selected tab and the card count, so clicks and drawing share one layout. Toggle
 * opens the full tab list with a pop-in scale, while FilterBySpell opens a subset that slides up
 * from below. Many strings are cached per card, per tab and for the tooltip, and are rebuilt only
 * when a level, count or width changes.
 */
namespace Hud {
    internal class ElementBrowser {
        private const float PopDuration = 0.3f;
        private const float BurstDuration = 0.55f;
        private const float FadeSpeed = 4f;
        private const float TintBlendSpeed = 3.5f;
        private const int ContentTop = 90;
        private const int SidePadding = 16;
        private const int BottomPadding = 16;
        private const int TabGap = 6;
        private const int ColumnGap = 12;

        /// <summary>
        /// Full tab catalog, built once in the constructor. tabs either refers to this list or to a
        /// filtered copy, and several caches compare that reference to know when to rebuild.
        /// </summary>
        private readonly System.Collections.Generic.List<global::App.Rendering.TutorialTarget> allTabs;
        /// <summary>
        /// Owner whose SkillPoints are shown in the header, compared against card costs and spent
        /// by TryPurchase.
        /// </summary>
        private readonly global::Effects2.Hero hero;
        /// <summary>
        /// Screen size, refreshed at the start of every Update from the session viewport.
        /// GetPanelBounds uses it to size and centre the panel, and DrawTooltip uses it to keep the
        /// tooltip on screen.
        /// </summary>
        private int viewportWidth;
        private int viewportHeight;

        // Open state
        private int selectedTab;
        /// <summary>
        /// Index into the selected tab's Elements and into cardRects, or -1 when no card is under
        /// the mouse. Update recomputes it every frame.
        /// </summary>
        private int hoveredCard = -1;
        /// <summary>
        /// Currently shown tab list, either allTabs or a FilterBySpell result. Replacing the
        /// reference invalidates the tab, card and overview caches, because each of them stores and
        /// compares the list it was built from.
        /// </summary>
        private System.Collections.Generic.List<global::App.Rendering.TutorialTarget> tabs;
        /// <summary>
        /// Chooses between two entrance styles: the filtered window slides up from below, the full
        /// window pops in with a scale. It also picks the title and hint strings.
        /// </summary>
        private bool isFiltered;
        /// <summary>
        /// Button state from the previous Update, kept so that a click counts only on the press
        /// edge and a held button fires once.
        /// </summary>
        private Microsoft.Xna.Framework.Input.ButtonState previousLeftButton;

        // Entrance animation
        private float slideProgress = 1f;
        /// <summary>
        /// Opacity from 0 to 1 that multiplies nearly every colour drawn. Update raises it by 4 per
        /// second, so it reaches full after 0.25 s.
        /// </summary>
        private float fadeAlpha;
        /// <summary>
        /// Seconds since the last open; the burst runs while it is below 0.55 and the pop while it
        /// is below 0.3. Its start value of 99 keeps both effects off until Toggle or FilterBySpell
        /// reset it to zero.
        /// </summary>
        private float openTime = 99f;

        /// <summary>
        /// Fallback colour for tabs whose element is None. It is also blended into glows, borders
        /// and the hint panel.
        /// </summary>
        private readonly Microsoft.Xna.Framework.Color accentColor = new Microsoft.Xna.Framework.Color(64, 132, 222);
        private readonly Microsoft.Xna.Framework.Color highlightColor = new Microsoft.Xna.Framework.Color(120, 205, 255);
        private readonly Microsoft.Xna.Framework.Color selectedTabColor = new Microsoft.Xna.Framework.Color(30, 60, 120);
        private readonly Microsoft.Xna.Framework.Color panelColor = new Microsoft.Xna.Framework.Color(12, 18, 34);
        private readonly Microsoft.Xna.Framework.Color tabColor = new Microsoft.Xna.Framework.Color(14, 22, 44);
        /// <summary>
        /// Displayed tint, which Update eases toward targetTint. Both are set to the same colour on
        /// open, so the window never fades in from an old tab's colour.
        /// </summary>
        private Microsoft.Xna.Framework.Color currentTint = Microsoft.Xna.Framework.Color.Transparent;
        private Microsoft.Xna.Framework.Color targetTint = Microsoft.Xna.Framework.Color.Transparent;

        // Background particle field
        private readonly System.Collections.Generic.List<ElementBrowser.Particle> particles = new System.Collections.Generic.List<ElementBrowser.Particle>();
        /// <summary>
        /// One generator shared by particle spawning and by the per-frame jitter of lightning bolts
        /// in DrawParticles.
        /// </summary>
        private readonly System.Random random = new System.Random();
        /// <summary>
        /// Fractional particles carried between frames. At 55 per second and dt 0.016 it holds 0.88
        /// after one frame, which spawns nothing; the next frame raises it to 1.76, which spawns
        /// one particle and keeps 0.76.
        /// </summary>
        private float spawnAccumulator;

        // Tab / upgrade hit areas
        private readonly System.Collections.Generic.List<Microsoft.Xna.Framework.Rectangle> tabRects = new System.Collections.Generic.List<Microsoft.Xna.Framework.Rectangle>();
        /// <summary>
        /// Cache key for tabRects. The rects are reused only while the panel rectangle, the tabs
        /// reference and the tab count all match the values stored here.
        /// </summary>
        private bool tabRectsValid;
        private Microsoft.Xna.Framework.Rectangle tabRectsPanel;
        private System.Collections.Generic.List<global::App.Rendering.TutorialTarget> tabRectsSource;
        private int tabRectsCount;

        /// <summary>
        /// Reused list of card hit rectangles for the selected tab, filled by GetCardRects. Index i
        /// matches tab.Elements[i].
        /// </summary>
        private readonly System.Collections.Generic.List<Microsoft.Xna.Framework.Rectangle> cardRects = new System.Collections.Generic.List<Microsoft.Xna.Framework.Rectangle>();
        private bool cardRectsValid;
        private Microsoft.Xna.Framework.Rectangle cardRectsPanel;
        private System.Collections.Generic.List<global::App.Rendering.TutorialTarget> cardRectsSource;
        /// <summary>
        /// A start value of -1 makes sure the first GetCardRects call builds the layout.
        /// </summary>
        private int cardRectsTab = -1;
        private int cardRectsCount = -1;

        /// <summary>
        /// The per-card text caches in these parallel lists are indexed like cardRects.
        /// ResetCardCache refills them whenever the card layout is rebuilt, so a cached string
        /// never outlives the card it was made for.
        /// </summary>
        private readonly System.Collections.Generic.List<global::App.Rendering.Skill> cardSkills = new System.Collections.Generic.List<global::App.Rendering.Skill>();
        private readonly System.Collections.Generic.List<string> cardDescriptions = new System.Collections.Generic.List<string>();
        private readonly System.Collections.Generic.List<int> cardDescriptionWidths = new System.Collections.Generic.List<int>();
        private readonly System.Collections.Generic.List<string> cardLevelTexts = new System.Collections.Generic.List<string>();
        private readonly System.Collections.Generic.List<string> cardCostTexts = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Skill level at which the level and cost strings were last built. int.MinValue marks an
        /// entry that has not been built yet.
        /// </summary>
        private readonly System.Collections.Generic.List<int> cardLevels = new System.Collections.Generic.List<int>();

        // Cached HUD strings for the selected tab
        private string pointsText;
        /// <summary>
        /// Point total that pointsText was built for. Draw rebuilds the string only when
        /// hero.SkillPoints differs from this value.
        /// </summary>
        private int pointsTextValue = -2147483648;
        private string subtitleText;
        private global::App.Rendering.TutorialTarget subtitleTab;
        /// <summary>
        /// Element the subtitle was built for. It starts as -1 cast to the enum, and a null
        /// subtitleText also forces the first build.
        /// </summary>
        private EvvaBex.ElementType subtitleElement = (EvvaBex.ElementType)(-1);

        // Cached per-tab owned/total counts
        private string[] tabCountTexts = System.Array.Empty<string>();
        private int[] tabOwnedCounts = System.Array.Empty<int>();
        private int[] tabTotalCounts = System.Array.Empty<int>();

        // Overview grid cache
        private readonly System.Collections.Generic.List<System.ValueTuple<string, global::App.Rendering.Skill>> overviewEntries = new System.Collections.Generic.List<System.ValueTuple<string, global::App.Rendering.Skill>>();
        private readonly System.Collections.Generic.List<string> overviewLabels = new System.Collections.Generic.List<string>();
        private readonly System.Collections.Generic.List<string> overviewValues = new System.Collections.Generic.List<string>();
        private readonly System.Collections.Generic.List<int> overviewLevels = new System.Collections.Generic.List<int>();
        /// <summary>
        /// Tab list reference the overview was built from. A different tabs reference makes
        /// DrawOverview rebuild it.
        /// </summary>
        private System.Collections.Generic.List<global::App.Rendering.TutorialTarget> overviewSource;
        private bool overviewValid;

        // Tooltip
        private global::App.Rendering.Skill tooltipSkill;
        /// <summary>
        /// Wrap width of the cached tooltip description. A start value of -1 forces the first wrap.
        /// </summary>
        private int tooltipWidth = -1;
        private string tooltipDescription;
        private string tooltipCostText;
        /// <summary>
        /// Skill level that tooltipCostText was built for. The cost text is rebuilt when the level
        /// changes, for example right after a purchase.
        /// </summary>
        private int tooltipLevel = -2147483648;

        /// <summary>
        /// Font and Pixel are read from the session singleton on every access. Draw returns early
        /// when either is null.
        /// </summary>
        private Microsoft.Xna.Framework.Graphics.SpriteFont Font => global::Core.GameSession.GetInstance().Font;

        private Microsoft.Xna.Framework.Graphics.Texture2D Pixel => global::Core.GameSession.GetInstance().textures.GetTexture01();

        /// <summary>
        /// Only Toggle, FilterBySpell and Close change this. While it is false, Update and Draw do
        /// nothing.
        /// </summary>
        public bool IsOpen { get; private set; }

        /// <summary>
        /// Builds the element catalog once per browser. The window starts showing the full list.
        /// </summary>
        public ElementBrowser(global::Effects2.Hero owner) {
            hero = owner;
            allTabs = global::App.Rendering.SpellCatalog.BuildElements();
            tabs = allTabs;
        }

        /// <summary>
        /// Stores the size that panel layout and tooltip clamping are based on. Update calls it
        /// every frame with the current screen viewport.
        /// </summary>
        public void SetViewport(int width, int height) {
            viewportWidth = width;
            viewportHeight = height;
        }

        /// <summary>
        /// Flips visibility. On open it returns to the full list and clamps selectedTab into range,
        /// since a filtered list may have been shorter or longer. slideProgress is set to 1 so the
        /// panel is at rest, and fadeAlpha and openTime are set to 0 so the fade, burst and pop
        /// replay. Closing leaves the state as it is, so the same tab is selected on the next open.
        /// </summary>
        public void Toggle() {
            IsOpen = !IsOpen;
            if (IsOpen) {
                tabs = allTabs;
                isFiltered = false;
                slideProgress = 1f;
                selectedTab = Microsoft.Xna.Framework.MathHelper.Clamp(selectedTab, 0, tabs.Count - 1);
                fadeAlpha = 0f;
                openTime = 0f;
                targetTint = GetTargetTint();
                currentTint = targetTint;
            }
        }

        /// <summary>
        /// Opens the window showing only the tabs that match the building's elements.
        /// </summary>
        public void FilterBySpell(global::App.Rendering.Building building) {
            // Builds the predicate's element set from the building's primary element. The
            // secondary element is added only when it is not None and differs from the primary, so
            // the set holds one or two distinct elements.
            ElementFilter filter = new ElementFilter();
            if (building == null) {
                return;
            }
            filter.ElementTypes = new System.Collections.Generic.List<EvvaBex.ElementType> { building.PrimaryElement() };
            if (building.SecondaryElement() != EvvaBex.ElementType.None && building.SecondaryElement() != building.PrimaryElement()) {
                filter.ElementTypes.Add(building.SecondaryElement());
            }

            // FindAll keeps catalog order, and the result is a new list, so its reference differs
            // from allTabs and from any earlier filter result.
            System.Collections.Generic.List<global::App.Rendering.TutorialTarget> matches = allTabs.FindAll(filter.Matches);
            // No tab matches the building's elements: a message is queued with a display time of
            // 0, and the window is neither opened nor changed.
            if (matches.Count == 0) {
                global::Core.GameSession.GetInstance().Messages.Add(App.Strings.StringTable.Bff());
                global::Core.GameSession.GetInstance().MessageTimes.Add(0f);
                return;
            }
            // Opens on the first matching tab with no hover. slideProgress starts at 0, so Update
            // slides the panel up from the bottom edge over 0.25 s.
            tabs = matches;
            isFiltered = true;
            selectedTab = 0;
            hoveredCard = -1;
            IsOpen = true;
            fadeAlpha = 0f;
            openTime = 0f;
            slideProgress = 0f;
            targetTint = GetTargetTint();
            currentTint = targetTint;
        }

        /// <summary>
        /// Picks the colour the panel tint should move toward. The index is clamped because
        /// selectedTab can be out of range for a list that has just been swapped in, and an empty
        /// list or a None element falls back to accentColor.
        /// </summary>
        private Microsoft.Xna.Framework.Color GetTargetTint() {
            if (tabs == null || tabs.Count == 0) {
                return accentColor;
            }
            int index = Microsoft.Xna.Framework.MathHelper.Clamp(selectedTab, 0, tabs.Count - 1);
            EvvaBex.ElementType element = tabs[index].ElementKind;
            return element == EvvaBex.ElementType.None ? accentColor : global::Core.ElementSpread.ElementColor(element);
        }

        /// <summary>
        /// Only hides the window. Fade, slide and tab state are reset by the next Toggle or
        /// FilterBySpell.
        /// </summary>
        public void Close() {
            IsOpen = false;
        }

        /// <summary>
        /// Per-frame step while open. It runs animation first, then particles, then input. A click
        /// on a tab returns before card hover is tested, so one click never both switches tabs and
        /// buys a card.
        /// </summary>
        public void Update(Microsoft.Xna.Framework.GameTime gameTime) {
            if (!IsOpen) {
                return;
            }
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Fades in at 4 per second, clamped to 1. At 60 fps each frame adds about 0.067.
            fadeAlpha = Microsoft.Xna.Framework.MathHelper.Clamp(fadeAlpha + 4f * dt, 0f, 1f);
            openTime += dt;
            // Only the filtered entrance slides. Toggle sets slideProgress to 1, so the unfiltered
            // panel never moves.
            if (isFiltered) {
                slideProgress = Microsoft.Xna.Framework.MathHelper.Clamp(slideProgress + dt * 4f, 0f, 1f);
            }

            targetTint = GetTargetTint();
            // Exponential easing toward the target colour. At dt = 1/60 the blend is about 0.058,
            // so each frame closes roughly 6% of the remaining gap. The clamp to 1 makes a long
            // frame jump straight to the target instead of overshooting.
            float blend = Microsoft.Xna.Framework.MathHelper.Clamp(3.5f * dt, 0f, 1f);
            currentTint = Microsoft.Xna.Framework.Color.Lerp(currentTint, targetTint, blend);

            // The viewport must be current before any layout call, because GetPanelBounds, the
            // hit-rect builders and particle spawning all read it.
            SetViewport(global::Core.GameSession.GetScreenViewport().Width, global::Core.GameSession.GetScreenViewport().Height);
            UpdateParticles(dt);

            Microsoft.Xna.Framework.Input.MouseState mouse = global::App.Rendering.ScaledMouse.GetScaledState();
            Microsoft.Xna.Framework.Point mousePos = mouse.Position;
            // A click is a press edge: the button is pressed now and was released at the previous
            // Update. The stored state is updated before any early return, so the edge is not
            // reported twice.
            bool clicked = mouse.LeftButton == Microsoft.Xna.Framework.Input.ButtonState.Pressed && previousLeftButton == Microsoft.Xna.Framework.Input.ButtonState.Released;
            previousLeftButton = mouse.LeftButton;

            // Tab hit test. A click selects the tab and clears the hover, because card indices
            // belonged to the old tab. Returning here also skips the card loop for this frame.
            System.Collections.Generic.List<Microsoft.Xna.Framework.Rectangle> tabHitRects = GetTabRects();
            for (int i = 0; i < tabHitRects.Count; i++) {
                if (tabHitRects[i].Contains(mousePos) && clicked) {
                    selectedTab = i;
                    hoveredCard = -1;
                    return;
                }
            }

            // Hover card in the upgrade grid of the selected tab
            hoveredCard = -1;
            // Finds the first card rectangle containing the mouse and marks it hovered for Draw's
            // highlight and tooltip. A click on that card attempts a purchase, and the loop stops
            // after the first hit.
            System.Collections.Generic.List<Microsoft.Xna.Framework.Rectangle> cardHitRects = GetCardRects();
            for (int i = 0; i < cardHitRects.Count; i++) {
                if (cardHitRects[i].Contains(mousePos)) {
                    hoveredCard = i;
                    if (clicked) {
                        TryPurchase(i);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Buys one level of the card at index in the selected tab. A max-level skill, or a cost
        /// above the hero's points, queues a message and changes nothing. Otherwise, with 5 points
        /// and a cost of 3, the hero keeps 2 points and the skill level goes up by one. Then the
        /// skill's Effect runs against the hero, and any UnlockKey is passed to the session's
        /// ApplyStatChange with the skill's tier, element and hidden flag and the hero's level.
        /// </summary>
        private void TryPurchase(int index) {
            global::App.Rendering.TutorialTarget tab = tabs[selectedTab];
            if (index < 0 || index >= tab.Elements.Count) {
                return;
            }
            global::App.Rendering.Skill skill = tab.Elements[index];
            if (skill.IsMaxLevel) {
                global::Core.GameSession.GetInstance().Messages.Add(App.Strings.StringTable.BfG() + skill.Title + App.Strings.StringTable.Bfg());
                global::Core.GameSession.GetInstance().MessageTimes.Add(0f);
                return;
            }
            if (hero.SkillPoints < skill.Cost) {
                global::Core.GameSession.GetInstance().Messages.Add(App.Strings.StringTable.BfH() + skill.Title + App.Strings.StringTable.BL());
                global::Core.GameSession.GetInstance().MessageTimes.Add(0f);
                return;
            }
            // Points are deducted and the level raised before the effect runs, so the effect and
            // the stat change see the new level.
            hero.SkillPoints -= skill.Cost;
            skill.Level++;
            skill.Effect?.Invoke(hero);
            if (!string.IsNullOrEmpty(skill.UnlockKey)) {
                global::Core.GameSession.GetInstance().ApplyStatChange(skill.UnlockKey, skill.Tier, hero.Level, skill.Element, skill.IsHidden, false);
            }
        }

        /// <summary>
        /// Sizes the panel at 52% of the viewport, at least 600×460, and no more than the viewport
        /// minus 40. On 1920×1080 that is 998×561, placed at (461, 259).
        /// </summary>
        private Microsoft.Xna.Framework.Rectangle GetPanelBounds() {
            int width = Microsoft.Xna.Framework.MathHelper.Clamp((int)(viewportWidth * 0.52f), 600, viewportWidth - 40);
            int height = Microsoft.Xna.Framework.MathHelper.Clamp((int)(viewportHeight * 0.52f), 460, viewportHeight - 40);
            // For a small viewport, the minimum wins the clamp. On a 600-wide screen, 312 is
            // raised to 600, which is more than 560, so this step shrinks the width to 560; it
            // never goes below 320.
            if (width > viewportWidth - 40) {
                width = System.Math.Max(320, viewportWidth - 40);
            }
            if (height > viewportHeight - 40) {
                height = System.Math.Max(280, viewportHeight - 40);
            }
            int x = (viewportWidth - width) / 2;
            int y = (viewportHeight - height) / 2;
            // Filtered slide-in with quadratic ease-out. The offset is (1 − eased) of the distance
            // from the centred top to the screen bottom. At progress 0.5 the eased value is 0.75,
            // so on 1080 with y = 259 the panel sits 205 px lower.
            if (isFiltered && slideProgress < 1f) {
                float eased = 1f - (1f - slideProgress) * (1f - slideProgress);
                y += (int)((1f - eased) * (viewportHeight - y));
            }
            return new Microsoft.Xna.Framework.Rectangle(x, y, width, height);
        }

        /// <summary>
        /// Tab column width is 20% of the panel, clamped to 130–200 px. The card grid, subtitle and
        /// overview all offset from this same width so their left edges line up.
        /// </summary>
        private int GetTabWidth(Microsoft.Xna.Framework.Rectangle panel) {
            return Microsoft.Xna.Framework.MathHelper.Clamp((int)(panel.Width * 0.2f), 130, 200);
        }

        /// <summary>
        /// Lays the tabs out as a vertical stack below the 90-px header. The count is at least 1,
        /// so the height division never divides by zero. The cache key includes the panel
        /// rectangle, so the layout is rebuilt on every frame of the slide-in while the panel
        /// moves.
        /// </summary>
        private System.Collections.Generic.List<Microsoft.Xna.Framework.Rectangle> GetTabRects() {
            Microsoft.Xna.Framework.Rectangle panel = GetPanelBounds();
            int count = System.Math.Max(1, tabs.Count);
            if (tabRectsValid && tabRectsPanel == panel && tabRectsSource == tabs && tabRectsCount == count) {
                return tabRects;
            }

            System.Collections.Generic.List<Microsoft.Xna.Framework.Rectangle> rects = tabRects;
            rects.Clear();
            int tabWidth = GetTabWidth(panel);
            // Tab height shares the space left under the header among all tabs and clamps it to
            // 24–46 px. With a 561-px panel and 12 tabs: (561 − 90 − 16 − 66) / 12 = 32.
            int tabHeight = Microsoft.Xna.Framework.MathHelper.Clamp((panel.Height - 90 - 16 - (count - 1) * 6) / count, 24, 46);
            int left = panel.X + 16;
            int top = panel.Y + 90;
            for (int i = 0; i < count; i++) {
                rects.Add(new Microsoft.Xna.Framework.Rectangle(left, top + i * (tabHeight + 6), tabWidth, tabHeight));
            }
            tabRectsPanel = panel;
            tabRectsSource = tabs;
            tabRectsCount = count;
            tabRectsValid = true;
            return rects;
        }

        /// <summary>
        /// Builds the card grid to the right of the tab column for the selected tab. The cache key
        /// adds the selected tab and the card count, so switching tabs or changing a tab's card
        /// count rebuilds it. Every rebuild also clears the per-card text caches.
        /// </summary>
        private System.Collections.Generic.List<Microsoft.Xna.Framework.Rectangle> GetCardRects() {
            Microsoft.Xna.Framework.Rectangle panel = GetPanelBounds();
            global::App.Rendering.TutorialTarget tab = tabs[selectedTab];
            if (cardRectsValid && cardRectsPanel == panel && cardRectsSource == tabs && cardRectsTab == selectedTab && cardRectsCount == tab.Elements.Count) {
                return cardRects;
            }

            System.Collections.Generic.List<Microsoft.Xna.Framework.Rectangle> rects = cardRects;
            rects.Clear();
            int tabWidth = GetTabWidth(panel);
            int left = panel.X + 16 + tabWidth + 12;
            int top = panel.Y + 90;
            int contentWidth = panel.Right - left - 16;
            int contentHeight = panel.Height - 90 - 16;
            // Uses two columns when the content area is under 520 px wide, otherwise three. For a
            // 998-px panel at x 461: the tab width is 199, left is 688 and the content width is
            // 755, so there are three columns of (755 − 56) / 3 = 233 px.
            int columns = contentWidth < 520 ? 2 : 3;
            int gap = 14;
            int cardWidth = (contentWidth - (columns + 1) * gap) / columns;
            int rows = System.Math.Max(1, (int)System.Math.Ceiling(tab.Elements.Count / (float)columns));
            // Rows share the content height and are clamped to 95–135 px. With 455 px of content
            // and 7 cards there are 3 rows of (455 − 56) / 3 = 133 px. Below the 95-px minimum,
            // cards can extend past the panel.
            int cardHeight = Microsoft.Xna.Framework.MathHelper.Clamp((contentHeight - (rows + 1) * gap) / rows, 95, 135);

            for (int i = 0; i < tab.Elements.Count; i++) {
                int column = i % columns;
                int row = i / columns;
                int cardX = left + gap + column * (cardWidth + gap);
                int cardY = top + row * (cardHeight + gap);
                rects.Add(new Microsoft.Xna.Framework.Rectangle(cardX, cardY, cardWidth, cardHeight));
            }
            cardRectsPanel = panel;
            cardRectsSource = tabs;
            cardRectsTab = selectedTab;
            cardRectsCount = tab.Elements.Count;
            cardRectsValid = true;
            ResetCardCache(rects.Count);
            return rects;
        }

        /// <summary>
        /// Refills every per-card cache with an empty marker (null, −1 or int.MinValue) for count
        /// entries. Each card's strings are then rebuilt on its next DrawCard call, and index
        /// checks in DrawCard stay valid.
        /// </summary>
        private void ResetCardCache(int count) {
            cardSkills.Clear();
            cardDescriptions.Clear();
            cardDescriptionWidths.Clear();
            cardLevelTexts.Clear();
            cardCostTexts.Clear();
            cardLevels.Clear();
            for (int i = 0; i < count; i++) {
                cardSkills.Add(null);
                cardDescriptions.Add(null);
                cardDescriptionWidths.Add(-1);
                cardLevelTexts.Add(null);
                cardCostTexts.Add(null);
                cardLevels.Add(int.MinValue);
            }
        }

        /// <summary>
        /// Paints the window. spriteBatch must already be inside Begin, because the pop-in step
        /// ends it and begins it again with its own transform. Drawing goes backdrop, burst, panel
        /// frame, header band, particles, corner marks, title, points, hint, tabs, subtitle,
        /// content and tooltip, with later items drawn over earlier ones.
        /// </summary>
        public void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch) {
            if (!IsOpen) {
                return;
            }
            if (Font == null || Pixel == null) {
                return;
            }

            // Full-screen backdrop at up to 75% black. It is drawn before the pop transform is
            // applied, so it is never scaled.
            spriteBatch.Draw(Pixel, new Microsoft.Xna.Framework.Rectangle(0, 0, viewportWidth, viewportHeight), Microsoft.Xna.Framework.Color.Black * (0.75f * fadeAlpha));

            Microsoft.Xna.Framework.Rectangle panel = GetPanelBounds();
            // Glow colour for frame and burst: accentColor blended 45% toward the current tint.
            Microsoft.Xna.Framework.Color glow = Microsoft.Xna.Framework.Color.Lerp(accentColor, currentTint, 0.45f);

            // The burst is drawn before any batch restart, so its rings and streaks keep their
            // full size during the pop.
            DrawOpenBurst(spriteBatch, panel, glow);

            // Pop-in runs only for the unfiltered entrance during the first 0.3 s. The scale goes
            // from 0.9 to 1 through EaseOutBack, and at openTime 0.15 it is about 1.009, a small
            // overshoot. The matrix moves the panel centre to the origin, scales, moves it back
            // and then applies the UI scale. Restarting the batch flushes everything drawn so far
            // under the old transform.
            bool popping = !isFiltered && openTime < 0.3f;
            if (popping) {
                float scale = 0.9f + 0.1f * EaseOutBack(openTime / 0.3f);
                spriteBatch.End();
                spriteBatch.Begin(Microsoft.Xna.Framework.Graphics.SpriteSortMode.Deferred, null, null, null, null, null, Microsoft.Xna.Framework.Matrix.CreateTranslation(-panel.Center.X, -panel.Center.Y, 0f) * Microsoft.Xna.Framework.Matrix.CreateScale(scale) * Microsoft.Xna.Framework.Matrix.CreateTranslation(panel.Center.X, panel.Center.Y, 0f) * global::Core.GameSession.GetUiScaleMatrix());
            }

            // The shared renderer may draw the panel frame from a sprite. When it returns false,
            // this method draws its own halo, 2-px border, tinted fill, header separator and
            // corner marks.
            Microsoft.Xna.Framework.Graphics.Texture2D shadowTexture = global::Core.GameSession.GetInstance().textures?.GetSprite05();
            bool framed = global::Hud.PanelRenderer.DrawDropShadow(spriteBatch, shadowTexture, Pixel, panel, currentTint, 0.45f, fadeAlpha);
            if (!framed) {
                Microsoft.Xna.Framework.Rectangle halo = panel;
                halo.Inflate(8, 8);
                spriteBatch.Draw(Pixel, halo, glow * (0.2f * fadeAlpha));
                DrawBorder(spriteBatch, panel, 2, glow * (0.85f * fadeAlpha));
                Microsoft.Xna.Framework.Color fill = Microsoft.Xna.Framework.Color.Lerp(panelColor, currentTint, 0.18f);
                spriteBatch.Draw(Pixel, panel, fill * fadeAlpha);
            }
            // Header band, 82 px tall, that carries the element tint at 10% strength.
            spriteBatch.Draw(Pixel, new Microsoft.Xna.Framework.Rectangle(panel.X, panel.Y, panel.Width, 82), currentTint * (0.1f * fadeAlpha));
            if (!framed) {
                spriteBatch.Draw(Pixel, new Microsoft.Xna.Framework.Rectangle(panel.X, panel.Y + 80, panel.Width, 2), glow * (0.5f * fadeAlpha));
            }
            // Particles go after the panel fill and before all text, so they animate behind the
            // labels and cards.
            DrawParticles(spriteBatch, panel);

            if (!framed) {
                int cornerLength = 16;
                int cornerThickness = 2;
                Microsoft.Xna.Framework.Color cornerColor = highlightColor * (0.55f * fadeAlpha);
                spriteBatch.Draw(Pixel, new Microsoft.Xna.Framework.Rectangle(panel.X, panel.Y, cornerLength, cornerThickness), cornerColor);
                spriteBatch.Draw(Pixel, new Microsoft.Xna.Framework.Rectangle(panel.X, panel.Y, cornerThickness, cornerLength), cornerColor);
                spriteBatch.Draw(Pixel, new Microsoft.Xna.Framework.Rectangle(panel.Right - cornerLength, panel.Y, cornerLength, cornerThickness), cornerColor);
                spriteBatch.Draw(Pixel, new Microsoft.Xna.Framework.Rectangle(panel.Right - cornerThickness, panel.Y, cornerThickness, cornerLength), cornerColor);
                spriteBatch.Draw(Pixel, new Microsoft.Xna.Framework.Rectangle(panel.X, panel.Bottom - cornerThickness, cornerLength, cornerThickness), cornerColor);
                spriteBatch.Draw(Pixel, new Microsoft.Xna.Framework.Rectangle(panel.X, panel.Bottom - cornerLength, cornerThickness, cornerLength), cornerColor);
                spriteBatch.Draw(Pixel, new Microsoft.Xna.Framework.Rectangle(panel.Right - cornerLength, panel.Bottom - cornerThickness, cornerLength, cornerThickness), cornerColor);
                spriteBatch.Draw(Pixel, new Microsoft.Xna.Framework.Rectangle(panel.Right - cornerThickness, panel.Bottom - cornerLength, cornerThickness, cornerLength), cornerColor);
            }

            // Session time drives the animated raised panels behind the title, points and hint.
            float time = (float)global::Core.GameSession.GetInstance().GetElapsedTime().TotalSeconds;
            string title = isFiltered ? App.Strings.StringTable.BfI() : App.Strings.StringTable.Bfh();
            float titleScale = 1.6f;
            // The title is centred horizontally at 1.6× scale, 16 px below the panel top, over a
            // glowing raised panel.
            Microsoft.Xna.Framework.Vector2 titleSize = Font.MeasureString(title) * titleScale;
            Microsoft.Xna.Framework.Vector2 titlePos = new Microsoft.Xna.Framework.Vector2(panel.X + (panel.Width - titleSize.X) / 2f, panel.Y + 16);
            global::Hud.PanelRenderer.DrawRaisedPanel(spriteBatch, Pixel, global::Hud.PanelRenderer.GetGlowBounds(titlePos, titleSize, 1f), Microsoft.Xna.Framework.Color.Lerp(highlightColor, currentTint, 0.5f), time, fadeAlpha, true, 1f);
            DrawOutlinedString(spriteBatch, title, titlePos, titleScale, Microsoft.Xna.Framework.Color.Lerp(new Microsoft.Xna.Framework.Color(238, 248, 255), highlightColor, 0.35f));

            int points = hero.SkillPoints;
            bool hasPoints = points > 0;
            // The points string is rebuilt only when the hero's total changes. It turns green when
            // at least one point is available.
            if (pointsText == null || pointsTextValue != points) {
                pointsText = $"{points}{App.Strings.StringTable.Bfi()}";
                pointsTextValue = points;
            }
            string pointsLabel = pointsText;
            float pointsScale = 1.15f;
            Microsoft.Xna.Framework.Vector2 pointsSize = Font.MeasureString(pointsLabel) * pointsScale;
            Microsoft.Xna.Framework.Color pointsColor = hasPoints ? new Microsoft.Xna.Framework.Color(96, 220, 120) : new Microsoft.Xna.Framework.Color(96, 112, 145);
            // Points are right-aligned with a 44-px margin from the panel's right edge, on the
            // same header band as the title.
            Microsoft.Xna.Framework.Vector2 pointsPos = new Microsoft.Xna.Framework.Vector2(panel.Right - pointsSize.X - 44f, panel.Y + 24);
            global::Hud.PanelRenderer.DrawRaisedPanel(spriteBatch, Pixel, global::Hud.PanelRenderer.GetGlowBounds(pointsPos, pointsSize, 1f), pointsColor, time, fadeAlpha, true, 1f);
            DrawOutlinedString(spriteBatch, pointsLabel, pointsPos, pointsScale, hasPoints ? Microsoft.Xna.Framework.Color.LightGreen : Microsoft.Xna.Framework.Color.LightGray);

            // The hint sits at the header's left at 0.85× scale and is drawn twice, with a black
            // copy 1 px down-right as a shadow.
            string hint = isFiltered ? App.Strings.StringTable.aYF() : App.Strings.StringTable.BfJ();
            float hintScale = 0.85f;
            Microsoft.Xna.Framework.Vector2 hintPos = new Microsoft.Xna.Framework.Vector2(panel.X + 22, panel.Y + 32);
            Microsoft.Xna.Framework.Vector2 hintSize = Font.MeasureString(hint) * hintScale;
            global::Hud.PanelRenderer.DrawRaisedPanel(spriteBatch, Pixel, global::Hud.PanelRenderer.GetGlowBounds(hintPos, hintSize, 0.75f), accentColor, time, fadeAlpha * 0.85f, false, 0.75f);
            spriteBatch.DrawString(Font, hint, hintPos + Microsoft.Xna.Framework.Vector2.One, Microsoft.Xna.Framework.Color.Black * (0.7f * fadeAlpha), 0f, Microsoft.Xna.Framework.Vector2.Zero, hintScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
            spriteBatch.DrawString(Font, hint, hintPos, Microsoft.Xna.Framework.Color.Lerp(highlightColor, Microsoft.Xna.Framework.Color.White, 0.3f) * (0.85f * fadeAlpha), 0f, Microsoft.Xna.Framework.Vector2.Zero, hintScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);

            System.Collections.Generic.List<Microsoft.Xna.Framework.Rectangle> tabHitRects = GetTabRects();
            // The badge caches must be at least as long as the tab list before they are indexed
            // below.
            EnsureTabCountCapacity(tabHitRects.Count);
            for (int i = 0; i < tabHitRects.Count; i++) {
                bool selected = i == selectedTab;
                Microsoft.Xna.Framework.Rectangle rect = tabHitRects[i];
                EvvaBex.ElementType element = tabs[i].ElementKind;
                Microsoft.Xna.Framework.Color elementColor = element != EvvaBex.ElementType.None ? global::Core.ElementSpread.ElementColor(element) : accentColor;
                // Selected tabs mix 38% of the element colour into a darker base, other tabs only
                // 12%. A 4-px stripe on the left shows the element colour at full or 55% strength.
                Microsoft.Xna.Framework.Color tabFill = Microsoft.Xna.Framework.Color.Lerp(selected ? selectedTabColor : tabColor * 0.8f, elementColor, selected ? 0.38f : 0.12f);
                Microsoft.Xna.Framework.Color tabBorder = selected ? Microsoft.Xna.Framework.Color.Lerp(highlightColor, elementColor, 0.4f) : elementColor * 0.35f;
                spriteBatch.Draw(Pixel, rect, tabFill * fadeAlpha);
                DrawBorder(spriteBatch, rect, 1, tabBorder * fadeAlpha);
                spriteBatch.Draw(Pixel, new Microsoft.Xna.Framework.Rectangle(rect.X, rect.Y, 4, rect.Height), elementColor * ((selected ? 1f : 0.55f) * fadeAlpha));
                string name = tabs[i].Name;
                Microsoft.Xna.Framework.Vector2 nameSize = Font.MeasureString(name) * 1f;
                Microsoft.Xna.Framework.Vector2 namePos = new Microsoft.Xna.Framework.Vector2(rect.X + 14, rect.Y + (rect.Height - nameSize.Y) / 2f);
                Microsoft.Xna.Framework.Color nameColor = selected ? Microsoft.Xna.Framework.Color.White : Microsoft.Xna.Framework.Color.LightGray * 0.9f;
                spriteBatch.DrawString(Font, name, namePos + Microsoft.Xna.Framework.Vector2.One, Microsoft.Xna.Framework.Color.Black * (0.5f * fadeAlpha), 0f, Microsoft.Xna.Framework.Vector2.Zero, 1f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
                spriteBatch.DrawString(Font, name, namePos, nameColor * fadeAlpha, 0f, Microsoft.Xna.Framework.Vector2.Zero, 1f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);

                // The owned/total badge is skipped for the overview tab and for empty tabs. It
                // counts skills with any level above 0, not levels: 3 of 8 skills bought gives 3,
                // StringTable.cp() and 8. The string is rebuilt only when either number changes.
                if (tabs[i].Name != App.Strings.StringTable.aNW() && tabs[i].Elements.Count > 0) {
                    int owned = 0;
                    foreach (global::App.Rendering.Skill skill in tabs[i].Elements) {
                        if (skill.Level > 0) {
                            owned++;
                        }
                    }
                    int total = tabs[i].Elements.Count;
                    if (tabCountTexts[i] == null || tabOwnedCounts[i] != owned || tabTotalCounts[i] != total) {
                        tabCountTexts[i] = $"{owned}{App.Strings.StringTable.cp()}{total}";
                        tabOwnedCounts[i] = owned;
                        tabTotalCounts[i] = total;
                    }
                    string countText = tabCountTexts[i];
                    float countScale = 0.7f;
                    Microsoft.Xna.Framework.Vector2 countSize = Font.MeasureString(countText) * countScale;
                    Microsoft.Xna.Framework.Color countColor = owned > 0 ? Microsoft.Xna.Framework.Color.Lerp(highlightColor, elementColor, 0.3f) : Microsoft.Xna.Framework.Color.Gray;
                    spriteBatch.DrawString(Font, countText, new Microsoft.Xna.Framework.Vector2(rect.Right - countSize.X - 8f, rect.Y + (rect.Height - countSize.Y) / 2f), countColor * (0.9f * fadeAlpha), 0f, Microsoft.Xna.Framework.Vector2.Zero, countScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
                }
            }

            global::App.Rendering.TutorialTarget tab = tabs[selectedTab];
            // The subtitle is cached per tab reference and element. It picks, in order, the
            // overview text, the optional-tab text, the element name followed by a suffix, or a
            // generic line.
            if (subtitleText == null || subtitleTab != tab || subtitleElement != tab.ElementKind) {
                subtitleText = tab.Name == App.Strings.StringTable.aNW()
                    ? App.Strings.StringTable.BfL()
                    : tab.IsOptional
                        ? App.Strings.StringTable.Bfk()
                        : tab.ElementKind != EvvaBex.ElementType.None
                            ? $"{tab.ElementKind}{App.Strings.StringTable.Bfj()}"
                            : App.Strings.StringTable.BfK();
                subtitleTab = tab;
                subtitleElement = tab.ElementKind;
            }
            string subtitle = subtitleText;
            // Lines up with the card grid's left edge (panel left + 16 + tab width + 12), plus 4
            // px.
            int subtitleX = panel.X + 16 + GetTabWidth(panel) + 12 + 4;
            Microsoft.Xna.Framework.Vector2 subtitlePos = new Microsoft.Xna.Framework.Vector2(subtitleX, panel.Y + 56);
            spriteBatch.DrawString(Font, subtitle, subtitlePos, highlightColor * fadeAlpha, 0f, Microsoft.Xna.Framework.Vector2.Zero, 1.12f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);

            // The overview tab shows the summary list instead of cards. For other tabs, cards are
            // drawn first and the tooltip last, so the tooltip covers neighbouring cards.
            if (tab.Name == App.Strings.StringTable.aNW()) {
                DrawOverview(spriteBatch, panel);
            } else {
                System.Collections.Generic.List<Microsoft.Xna.Framework.Rectangle> cardHitRects = GetCardRects();
                for (int i = 0; i < tab.Elements.Count; i++) {
                    DrawCard(spriteBatch, cardHitRects[i], tab.Elements[i], i == hoveredCard, tab.ElementKind, i);
                }
                // The range check guards against a hover index left over from a frame with a
                // different card count.
                if (hoveredCard >= 0 && hoveredCard < tab.Elements.Count) {
                    DrawTooltip(spriteBatch, tab.Elements[hoveredCard], cardHitRects[hoveredCard]);
                }
            }

            // Returns the batch to the plain UI scale transform the caller expects once the pop
            // transform is no longer needed.
            if (popping) {
                spriteBatch.End();
                spriteBatch.Begin(Microsoft.Xna.Framework.Graphics.SpriteSortMode.Deferred, null, null, null, null, null, global::Core.GameSession.GetUiScaleMatrix());
            }
        }

        /// <summary>
        /// Back-style ease-out: 1 + 2.70158·v³ + 1.70158·v² with v = t − 1. It gives 0 at t = 0 and
        /// 1 at t = 1, and rises above 1 in between, peaking near 1.1.
        /// </summary>
        private static float EaseOutBack(float t) {
            float v = t - 1f;
            return 1f + 2.70158f * v * v * v + 1.70158f * v * v;
        }

        // Deterministically pseudo-random value in [0, 1] for an integer seed
        private static float Hash01(int seed) {
            double v = System.Math.Sin(seed * 12.9898) * 43758.5453;
            return (float)(v - System.Math.Floor(v));
        }

        /// <summary>
        /// Opening burst drawn around the panel for 0.55 s after opening. It has two parts:
        /// expanding rectangular rings and short diamond streaks flying outward from the panel
        /// edge.
        /// </summary>
        private void DrawOpenBurst(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Rectangle panel, Microsoft.Xna.Framework.Color color) {
            // Open effect: a ring of light that expands outward and fades over the first 0.55s
            if (openTime < 0.55f) {
                float progress = openTime / 0.55f;
                float eased = 1f - (1f - progress) * (1f - progress);
                // Each of the three rings lags the previous one by 0.12 of eased progress and
                // grows up to 70 px outside the panel. Its base alpha is 0.35, 0.26 or 0.17 and
                // fades as it expands. A ring whose progress is still ≤ 0 is skipped; for example,
                // at eased 0.2 the third ring is skipped.
                for (int ring = 0; ring < 3; ring++) {
                    float ringProgress = eased - ring * 0.12f;
                    if (ringProgress <= 0f) {
                        continue;
                    }
                    Microsoft.Xna.Framework.Rectangle ringRect = panel;
                    ringRect.Inflate((int)(ringProgress * 70f), (int)(ringProgress * 70f));
                    DrawBorder(spriteBatch, ringRect, 2, color * ((1f - ringProgress) * (0.35f - ring * 0.09f) * fadeAlpha));
                }

                // Light streaks that shoot out from the panel edge
                Microsoft.Xna.Framework.Point center = panel.Center;
                Microsoft.Xna.Framework.Vector2 origin = new Microsoft.Xna.Framework.Vector2(0.5f);
                for (int i = 0; i < 14; i++) {
                    float angle = i / 14f * 6.2831855f + 0.37f;
                    float cos = (float)System.Math.Cos(angle);
                    float sin = (float)System.Math.Sin(angle);
                    // Fourteen evenly spaced angles, offset by 0.37 rad. The start distance is
                    // where the ray from the centre meets the panel edge: the smaller of
                    // half-width/|cos| and half-height/|sin|, with each divisor floored at 0.05.
                    // The streak then travels out by a further 60–150 px, scaled by eased
                    // progress.
                    float distance = System.Math.Min(panel.Width / 2f / System.Math.Max(0.05f, System.Math.Abs(cos)), panel.Height / 2f / System.Math.Max(0.05f, System.Math.Abs(sin))) + eased * (60f + 90f * Hash01(i * 13 + 7));
                    Microsoft.Xna.Framework.Vector2 position = new Microsoft.Xna.Framework.Vector2(center.X + cos * distance, center.Y + sin * distance);
                    float alpha = (1f - progress) * fadeAlpha;
                    float size = 2.5f + 2f * Hash01(i * 29 + 3);
                    // A 1-px texture rotated 45° and scaled to size draws a diamond. A white core
                    // at half size sits on top.
                    spriteBatch.Draw(Pixel, position, null, color * (0.7f * alpha), (float)(System.Math.PI / 4), origin, new Microsoft.Xna.Framework.Vector2(size), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
                    spriteBatch.Draw(Pixel, position, null, Microsoft.Xna.Framework.Color.White * (0.5f * alpha), (float)(System.Math.PI / 4), origin, new Microsoft.Xna.Framework.Vector2(size * 0.5f), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
                }
            }
        }

        /// <summary>
        /// Lists every skill from all other tabs in two columns of 38-px rows, filled column by
        /// column. With 455 px of content, 11 rows fit per column, so entries 0–10 go left, 11–21
        /// go right, and any further entries are not drawn.
        /// </summary>
        private void DrawOverview(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Rectangle panel) {
            int tabWidth = GetTabWidth(panel);
            int left = panel.X + 16 + tabWidth + 12;
            int top = panel.Y + 90;
            int contentWidth = panel.Right - left - 16;
            int contentHeight = panel.Height - 90 - 16;
            int columns = 2;
            int rowHeight = 38;
            int columnWidth = (contentWidth - (columns + 1) * 8) / columns;
            System.Collections.Generic.List<System.ValueTuple<string, global::App.Rendering.Skill>> entries = overviewEntries;
            // The entries variable refers to the same list object that RebuildOverview refills, so
            // it is safe to capture it before the rebuild.
            if (!overviewValid || overviewSource != tabs) {
                RebuildOverview();
            }
            int rowsPerColumn = System.Math.Max(1, contentHeight / rowHeight);
            int count = entries.Count;
            for (int i = 0; i < count; i++) {
                int column = i / rowsPerColumn;
                int row = i % rowsPerColumn;
                if (column >= columns) {
                    break;
                }
                int cellX = left + 8 + column * (columnWidth + 8);
                int cellY = top + row * rowHeight;
                Microsoft.Xna.Framework.Rectangle rowRect = new Microsoft.Xna.Framework.Rectangle(cellX, cellY, columnWidth, rowHeight - 2);
                global::App.Rendering.Skill skill = entries[i].Item2;
                // Skills with any level get a bluish background and a highlighted value, while
                // unbought ones stay dim and grey.
                Microsoft.Xna.Framework.Color background = skill.Level > 0 ? selectedTabColor * 0.35f : tabColor * 0.6f;
                spriteBatch.Draw(Pixel, rowRect, background * fadeAlpha);
                int iconSize = rowRect.Height - 4;
                Microsoft.Xna.Framework.Rectangle iconRect = new Microsoft.Xna.Framework.Rectangle(rowRect.X + 2, rowRect.Y + 2, iconSize, iconSize);
                if (skill.Icon != null) {
                    spriteBatch.Draw(skill.Icon, iconRect, Microsoft.Xna.Framework.Color.White * fadeAlpha);
                }
                string label = overviewLabels[i];
                spriteBatch.DrawString(Font, label, new Microsoft.Xna.Framework.Vector2(iconRect.Right + 4, rowRect.Y + 6), Microsoft.Xna.Framework.Color.White * fadeAlpha, 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.84f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
                // Value strings are built lazily and rebuilt only when the skill's level changes.
                // The label is fixed once the overview is built.
                if (overviewValues[i] == null || overviewLevels[i] != skill.Level) {
                    overviewValues[i] = FormatOverviewValue(skill);
                    overviewLevels[i] = skill.Level;
                }
                string value = overviewValues[i];
                Microsoft.Xna.Framework.Vector2 valueSize = Font.MeasureString(value) * 0.84f;
                Microsoft.Xna.Framework.Color valueColor = skill.Level > 0 ? highlightColor : Microsoft.Xna.Framework.Color.Gray;
                spriteBatch.DrawString(Font, value, new Microsoft.Xna.Framework.Vector2(rowRect.Right - valueSize.X - 4f, rowRect.Y + 6), valueColor * fadeAlpha, 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.84f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
            }

            // Shown when no other tab contributes any skills.
            if (count == 0) {
                spriteBatch.DrawString(Font, App.Strings.StringTable.Bfl(), new Microsoft.Xna.Framework.Vector2(left + 12, top + 12), Microsoft.Xna.Framework.Color.LightGray * fadeAlpha, 0f, Microsoft.Xna.Framework.Vector2.Zero, 1.12f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Grows all three badge arrays together to at least count. Array.Resize keeps existing
        /// entries, and the new text slots are null, so their badge strings are built on first use.
        /// </summary>
        private void EnsureTabCountCapacity(int count) {
            if (tabCountTexts.Length >= count) {
                return;
            }
            System.Array.Resize(ref tabCountTexts, count);
            System.Array.Resize(ref tabOwnedCounts, count);
            System.Array.Resize(ref tabTotalCounts, count);
        }

        /// <summary>
        /// Flattens every tab except the overview tab into entries, with a label made of
        /// StringTable pieces around the tab name and skill title. Value slots start null and
        /// levels start at int.MinValue, so each row formats its value when first drawn.
        /// </summary>
        private void RebuildOverview() {
            overviewEntries.Clear();
            overviewLabels.Clear();
            overviewValues.Clear();
            overviewLevels.Clear();
            foreach (global::App.Rendering.TutorialTarget tab in tabs) {
                if (tab.Name == App.Strings.StringTable.aNW()) {
                    continue;
                }
                foreach (global::App.Rendering.Skill skill in tab.Elements) {
                    overviewEntries.Add(new System.ValueTuple<string, global::App.Rendering.Skill>(tab.Name, skill));
                    overviewLabels.Add(App.Strings.StringTable.GL() + tab.Name + App.Strings.StringTable.Fx() + skill.Title);
                    overviewValues.Add(null);
                    overviewLevels.Add(int.MinValue);
                }
            }
            overviewSource = tabs;
            overviewValid = true;
        }

        /// <summary>
        /// Formats one overview value. The total is Tier × Level, so tier 5 at level 3 gives 15. A
        /// key ending in either percent suffix appends Dq(), and a key equal to Eo() takes BfM()
        /// instead. Unlock-only keys, those starting with EJ(), replace everything with one of two
        /// fixed strings depending on Level &gt; 0. All other keys get the level/max prefix added
        /// in front.
        /// </summary>
        private static string FormatOverviewValue(global::App.Rendering.Skill skill) {
            bool isUnlockOnly = !string.IsNullOrEmpty(skill.UnlockKey) && skill.UnlockKey.StartsWith(App.Strings.StringTable.EJ());
            bool isPercent = !string.IsNullOrEmpty(skill.UnlockKey) && (skill.UnlockKey.EndsWith(App.Strings.StringTable.aJt()) || skill.UnlockKey.EndsWith(App.Strings.StringTable.aJu()));
            int total = skill.Tier * skill.Level;
            string value = isPercent ? $"{App.Strings.StringTable.bm()}{total}{App.Strings.StringTable.Dq()}" : $"{App.Strings.StringTable.bm()}{total}";
            if (string.Equals(skill.UnlockKey, App.Strings.StringTable.Eo(), System.StringComparison.Ordinal)) {
                value = $"{App.Strings.StringTable.bm()}{total}{App.Strings.StringTable.BfM()}";
            }
            if (isUnlockOnly) {
                value = skill.Level > 0 ? App.Strings.StringTable.Bfm() : App.Strings.StringTable.aYV();
            }
            return isUnlockOnly ? value : $"{App.Strings.StringTable.Da()}{skill.Level}{App.Strings.StringTable.cp()}{skill.MaxLevel}{App.Strings.StringTable.ajZ()}{value}";
        }

        /// <summary>
        /// Draws one skill card. Fill and border depend on state, checked in order max level,
        /// unlocked, then locked, and hovering overrides the border. DrawBorder draws outside the
        /// rectangle, so the fill drawn after it does not cover it.
        /// </summary>
        private void DrawCard(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Rectangle rect, global::App.Rendering.Skill skill, bool hovered, EvvaBex.ElementType element, int index) {
            bool hasElement = element != EvvaBex.ElementType.None;
            Microsoft.Xna.Framework.Color elementColor = hasElement ? global::Core.ElementSpread.ElementColor(element) : accentColor;
            Microsoft.Xna.Framework.Color dark = Microsoft.Xna.Framework.Color.Lerp(Microsoft.Xna.Framework.Color.Black, elementColor, 0.18f);
            Microsoft.Xna.Framework.Color fill = skill.IsMaxLevel ? Microsoft.Xna.Framework.Color.Lerp(dark, elementColor, 0.3f) : skill.IsUnlocked ? Microsoft.Xna.Framework.Color.Lerp(dark, elementColor, 0.1f) : Microsoft.Xna.Framework.Color.Lerp(panelColor, elementColor, 0.1f);
            Microsoft.Xna.Framework.Color border = skill.IsMaxLevel ? Microsoft.Xna.Framework.Color.Lerp(highlightColor, elementColor, 0.5f) : skill.IsUnlocked ? elementColor : Microsoft.Xna.Framework.Color.Lerp(Microsoft.Xna.Framework.Color.DimGray, elementColor, 0.4f);
            if (hovered) {
                border = Microsoft.Xna.Framework.Color.Lerp(highlightColor, elementColor, 0.35f);
            }
            DrawBorder(spriteBatch, rect, 2, border * fadeAlpha);
            spriteBatch.Draw(Pixel, rect, fill * fadeAlpha);
            Microsoft.Xna.Framework.Rectangle sheen = new Microsoft.Xna.Framework.Rectangle(rect.X, rect.Y, rect.Width, System.Math.Max(6, rect.Height / 3));
            spriteBatch.Draw(Pixel, sheen, elementColor * (0.06f * fadeAlpha));
            int iconSize = 48;
            // Fixed 48-px icon box with a 2-px frame in the border colour. The skill icon is drawn
            // only when it is present.
            Microsoft.Xna.Framework.Rectangle iconRect = new Microsoft.Xna.Framework.Rectangle(rect.X + 8, rect.Y + 8, iconSize, iconSize);
            spriteBatch.Draw(Pixel, new Microsoft.Xna.Framework.Rectangle(iconRect.X - 2, iconRect.Y - 2, iconRect.Width + 4, iconRect.Height + 4), border * (0.7f * fadeAlpha));
            spriteBatch.Draw(Pixel, iconRect, Microsoft.Xna.Framework.Color.Lerp(panelColor, elementColor, 0.15f) * fadeAlpha);
            if (skill.Icon != null) {
                spriteBatch.Draw(skill.Icon, iconRect, Microsoft.Xna.Framework.Color.White * fadeAlpha);
            }

            Microsoft.Xna.Framework.Color titleColor = hasElement ? Microsoft.Xna.Framework.Color.Lerp(Microsoft.Xna.Framework.Color.White, elementColor, 0.35f) : Microsoft.Xna.Framework.Color.White;
            Microsoft.Xna.Framework.Vector2 titlePos = new Microsoft.Xna.Framework.Vector2(iconRect.Right + 8, rect.Y + 6);
            spriteBatch.DrawString(Font, skill.Title, titlePos, titleColor * fadeAlpha, 0f, Microsoft.Xna.Framework.Vector2.Zero, 1.05f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);

            // Cached strings are used only when the index fits the cache lists. Otherwise the
            // level and cost strings are built fresh on each call. Level and cost text are keyed
            // on the skill reference and its level, so a purchase refreshes them on the next
            // frame.
            bool cached = index >= 0 && index < cardLevels.Count;
            if (cached) {
                if (cardSkills[index] != skill || cardLevels[index] != skill.Level) {
                    cardSkills[index] = skill;
                    cardLevels[index] = skill.Level;
                    cardLevelTexts[index] = $"{App.Strings.StringTable.Da()}{skill.Level}{App.Strings.StringTable.cp()}{skill.MaxLevel}";
                    cardCostTexts[index] = skill.IsMaxLevel ? App.Strings.StringTable.aYI() : $"{skill.Cost}{App.Strings.StringTable.Bfi()}";
                }
            }
            string levelText = cached ? cardLevelTexts[index] : $"{App.Strings.StringTable.Da()}{skill.Level}{App.Strings.StringTable.cp()}{skill.MaxLevel}";
            Microsoft.Xna.Framework.Vector2 levelPos = new Microsoft.Xna.Framework.Vector2(iconRect.Right + 8, rect.Y + 30);
            spriteBatch.DrawString(Font, levelText, levelPos, highlightColor * fadeAlpha, 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.91f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);

            // Level pips are drawn only for skills with 2 to 12 levels. Their width fills the
            // space right of the icon and is clamped to 4–16 px. On a 233-px card with 5 levels,
            // (159 − 12) / 5 = 29 is clamped to 16.
            if (skill.MaxLevel > 1 && skill.MaxLevel <= 12) {
                int pipGap = 3;
                int pipWidth = Microsoft.Xna.Framework.MathHelper.Clamp((rect.Right - (iconRect.Right + 8) - 10 - (skill.MaxLevel - 1) * pipGap) / skill.MaxLevel, 4, 16);
                int pipY = rect.Y + 52;
                for (int i = 0; i < skill.MaxLevel; i++) {
                    Microsoft.Xna.Framework.Rectangle pipRect = new Microsoft.Xna.Framework.Rectangle(iconRect.Right + 8 + i * (pipWidth + pipGap), pipY, pipWidth, 5);
                    bool filled = i < skill.Level;
                    spriteBatch.Draw(Pixel, pipRect, (filled ? Microsoft.Xna.Framework.Color.Lerp(highlightColor, elementColor, 0.4f) : Microsoft.Xna.Framework.Color.White * 0.12f) * fadeAlpha);
                }
            }

            Microsoft.Xna.Framework.Color descColor = hasElement ? Microsoft.Xna.Framework.Color.Lerp(Microsoft.Xna.Framework.Color.LightGray, elementColor, 0.25f) : Microsoft.Xna.Framework.Color.LightGray;
            // The description wraps to the card width minus 16 px and is rewrapped when that width
            // changes, for example after a viewport resize rebuilds the layout.
            int descWidth = rect.Width - 16;
            string description;
            if (cached) {
                if (cardDescriptions[index] == null || cardDescriptionWidths[index] != descWidth) {
                    cardDescriptions[index] = WrapText(skill.Description, descWidth, 0.84f);
                    cardDescriptionWidths[index] = descWidth;
                }
                description = cardDescriptions[index];
            } else {
                description = WrapText(skill.Description, descWidth, 0.84f);
            }
            Microsoft.Xna.Framework.Vector2 descPos = new Microsoft.Xna.Framework.Vector2(rect.X + 8, rect.Y + 66);
            spriteBatch.DrawString(Font, description, descPos, descColor * fadeAlpha, 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.84f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);

            // The cost badge is anchored to the bottom-right corner. It is gold at max level,
            // green when the hero can afford it and red otherwise.
            string costText = cached ? cardCostTexts[index] : skill.IsMaxLevel ? App.Strings.StringTable.aYI() : $"{skill.Cost}{App.Strings.StringTable.Bfi()}";
            float costScale = 0.85f;
            Microsoft.Xna.Framework.Vector2 costSize = Font.MeasureString(costText) * costScale;
            Microsoft.Xna.Framework.Rectangle costRect = new Microsoft.Xna.Framework.Rectangle((int)(rect.Right - costSize.X - 18f), (int)(rect.Bottom - costSize.Y - 10f), (int)costSize.X + 14, (int)costSize.Y + 6);
            Microsoft.Xna.Framework.Color costColor = skill.IsMaxLevel ? Microsoft.Xna.Framework.Color.DarkGoldenrod : hero.SkillPoints >= skill.Cost ? new Microsoft.Xna.Framework.Color(50, 130, 70) : new Microsoft.Xna.Framework.Color(120, 40, 35);
            Microsoft.Xna.Framework.Rectangle costFrame = costRect;
            costFrame.Inflate(1, 1);
            spriteBatch.Draw(Pixel, costFrame, costColor * (0.6f * fadeAlpha));
            spriteBatch.Draw(Pixel, costRect, costColor * (0.3f * fadeAlpha));
            Microsoft.Xna.Framework.Color costTextColor = skill.IsMaxLevel ? Microsoft.Xna.Framework.Color.Gold : hero.SkillPoints >= skill.Cost ? Microsoft.Xna.Framework.Color.LightGreen : Microsoft.Xna.Framework.Color.Salmon;
            spriteBatch.DrawString(Font, costText, new Microsoft.Xna.Framework.Vector2(costRect.X + 7, costRect.Y + 3), costTextColor * fadeAlpha, 0f, Microsoft.Xna.Framework.Vector2.Zero, costScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Draws the hovered card's details beside it. The description is rewrapped at 360 px only
        /// when the hovered skill changes, and the cost line is rebuilt when the skill or its level
        /// changes. The box size comes from the measured title, description and cost, plus 24 px of
        /// width and 30 px of height for padding.
        /// </summary>
        private void DrawTooltip(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, global::App.Rendering.Skill skill, Microsoft.Xna.Framework.Rectangle anchor) {
            EvvaBex.ElementType element = tabs[selectedTab].ElementKind;
            Microsoft.Xna.Framework.Color elementColor = element != EvvaBex.ElementType.None ? global::Core.ElementSpread.ElementColor(element) : accentColor;
            string title = skill.Title;
            float titleScale = 1.05f;
            float textScale = 0.9f;
            if (tooltipDescription == null || tooltipSkill != skill || tooltipWidth != 360) {
                tooltipDescription = WrapText(skill.Description, 360, textScale);
                tooltipSkill = skill;
                tooltipWidth = 360;
                tooltipCostText = null;
            }
            string description = tooltipDescription;
            if (tooltipCostText == null || tooltipLevel != skill.Level) {
                tooltipCostText = !skill.IsMaxLevel ? $"{App.Strings.StringTable.BfN()}{skill.Cost}{App.Strings.StringTable.Bfn()}" : App.Strings.StringTable.BfO();
                tooltipLevel = skill.Level;
            }
            string costText = tooltipCostText;
            Microsoft.Xna.Framework.Vector2 titleSize = Font.MeasureString(title) * titleScale;
            Microsoft.Xna.Framework.Vector2 descSize = Font.MeasureString(description) * textScale;
            Microsoft.Xna.Framework.Vector2 costSize = Font.MeasureString(costText) * textScale;
            float width = System.Math.Max(System.Math.Max(titleSize.X, descSize.X), costSize.X) + 24f;
            float height = titleSize.Y + descSize.Y + costSize.Y + 30f;
            // Placed 10 px right of the card. It flips to the card's left when it would pass the
            // viewport's right edge minus 10, and moves up when its bottom would pass the bottom
            // edge minus 10.
            Microsoft.Xna.Framework.Rectangle box = new Microsoft.Xna.Framework.Rectangle(anchor.Right + 10, anchor.Y, (int)width, (int)height);
            if (box.Right > viewportWidth - 10) {
                box.X = anchor.X - box.Width - 10;
            }
            if (box.Bottom > viewportHeight - 10) {
                box.Y = viewportHeight - box.Height - 10;
            }

            Microsoft.Xna.Framework.Color border = Microsoft.Xna.Framework.Color.Lerp(accentColor, elementColor, 0.5f);
            Microsoft.Xna.Framework.Rectangle halo = box;
            halo.Inflate(5, 5);
            spriteBatch.Draw(Pixel, halo, border * (0.2f * fadeAlpha));
            DrawBorder(spriteBatch, box, 2, border * (0.85f * fadeAlpha));
            spriteBatch.Draw(Pixel, box, new Microsoft.Xna.Framework.Color(10, 16, 30) * (0.97f * fadeAlpha));
            spriteBatch.Draw(Pixel, new Microsoft.Xna.Framework.Rectangle(box.X, box.Y, box.Width, box.Height / 4), Microsoft.Xna.Framework.Color.White * (0.04f * fadeAlpha));

            spriteBatch.DrawString(Font, title, new Microsoft.Xna.Framework.Vector2(box.X + 12, box.Y + 8) + Microsoft.Xna.Framework.Vector2.One, Microsoft.Xna.Framework.Color.Black * (0.5f * fadeAlpha), 0f, Microsoft.Xna.Framework.Vector2.Zero, titleScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
            spriteBatch.DrawString(Font, title, new Microsoft.Xna.Framework.Vector2(box.X + 12, box.Y + 8), Microsoft.Xna.Framework.Color.Lerp(highlightColor, elementColor, 0.35f) * fadeAlpha, 0f, Microsoft.Xna.Framework.Vector2.Zero, titleScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
            spriteBatch.DrawString(Font, description, new Microsoft.Xna.Framework.Vector2(box.X + 12, box.Y + 8 + titleSize.Y + 4f), Microsoft.Xna.Framework.Color.LightGray * fadeAlpha, 0f, Microsoft.Xna.Framework.Vector2.Zero, textScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
            spriteBatch.DrawString(Font, costText, new Microsoft.Xna.Framework.Vector2(box.X + 12, box.Y + 8 + titleSize.Y + descSize.Y + 10f), (skill.IsMaxLevel ? Microsoft.Xna.Framework.Color.Gold : Microsoft.Xna.Framework.Color.LightGreen) * fadeAlpha, 0f, Microsoft.Xna.Framework.Vector2.Zero, textScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Greedy word wrap. It splits on spaces only and starts each line from StringTable.t(),
        /// joining words with StringTable.DL(). When adding a word would push the measured width
        /// past maxWidth, the current line is emitted and the word starts a new one. A single word
        /// wider than maxWidth stays unbroken on its own line. Null or empty input is returned
        /// unchanged.
        /// </summary>
        private string WrapText(string text, int maxWidth, float scale) {
            if (string.IsNullOrEmpty(text)) {
                return text;
            }
            string[] words = text.Split(' ');
            System.Text.StringBuilder result = new System.Text.StringBuilder();
            string line = App.Strings.StringTable.t();
            foreach (string word in words) {
                string candidate = line.Length == 0 ? word : line + App.Strings.StringTable.DL() + word;
                if (Font.MeasureString(candidate).X * scale > maxWidth) {
                    if (result.Length > 0) {
                        result.Append('\n');
                    }
                    result.Append(line);
                    line = word;
                } else {
                    line = candidate;
                }
            }
            // Flushes the last line, with a newline before it only if earlier lines were emitted.
            if (line.Length > 0) {
                if (result.Length > 0) {
                    result.Append('\n');
                }
                result.Append(line);
            }
            return result.ToString();
        }

        /// <summary>
        /// Outline made of eight black copies offset 2 px in every direction around the text, then
        /// the coloured text on top.
        /// </summary>
        private void DrawOutlinedString(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, string text, Microsoft.Xna.Framework.Vector2 position, float scale, Microsoft.Xna.Framework.Color color) {
            for (int dx = -1; dx <= 1; dx++) {
                for (int dy = -1; dy <= 1; dy++) {
                    if (dx != 0 || dy != 0) {
                        spriteBatch.DrawString(Font, text, position + new Microsoft.Xna.Framework.Vector2(dx, dy) * 2f, Microsoft.Xna.Framework.Color.Black * (0.8f * fadeAlpha), 0f, Microsoft.Xna.Framework.Vector2.Zero, scale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
                    }
                }
            }
            spriteBatch.DrawString(Font, text, position, color * fadeAlpha, 0f, Microsoft.Xna.Framework.Vector2.Zero, scale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Draws four strips just outside rect. The top and bottom strips span the width plus both
        /// corners, and the sides span only the height, so no pixel is drawn twice.
        /// </summary>
        private void DrawBorder(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Rectangle rect, int thickness, Microsoft.Xna.Framework.Color color) {
            spriteBatch.Draw(Pixel, new Microsoft.Xna.Framework.Rectangle(rect.X - thickness, rect.Y - thickness, rect.Width + thickness * 2, thickness), color);
            spriteBatch.Draw(Pixel, new Microsoft.Xna.Framework.Rectangle(rect.X - thickness, rect.Bottom, rect.Width + thickness * 2, thickness), color);
            spriteBatch.Draw(Pixel, new Microsoft.Xna.Framework.Rectangle(rect.X - thickness, rect.Y, thickness, rect.Height), color);
            spriteBatch.Draw(Pixel, new Microsoft.Xna.Framework.Rectangle(rect.Right, rect.Y, thickness, rect.Height), color);
        }

        /// <summary>
        /// Ages, moves and spawns the particle field for the current tab's element. The list is
        /// walked backwards so that RemoveAt does not skip the next item. Particle is a struct, so
        /// each changed copy must be written back into the list.
        /// </summary>
        private void UpdateParticles(float dt) {
            Microsoft.Xna.Framework.Rectangle panel = GetPanelBounds();
            EvvaBex.ElementType element = tabs != null && tabs.Count > 0 ? tabs[Microsoft.Xna.Framework.MathHelper.Clamp(selectedTab, 0, tabs.Count - 1)].ElementKind : EvvaBex.ElementType.None;

            // Advance / cull existing particles
            for (int i = particles.Count - 1; i >= 0; i--) {
                ElementBrowser.Particle particle = particles[i];
                particle.remainingLife -= dt;
                if (particle.remainingLife <= 0f) {
                    particles.RemoveAt(i);
                } else {
                    particle.Position += particle.Velocity * dt;
                    particle.phase += dt;
                    particles[i] = particle;
                }
            }

            // Spawn new particles based on the active tab's element
            float rate = GetSpawnRate(element);
            // Elements with no spawn rate, including None, stop spawning and clear the carried
            // fraction. Particles already alive keep ageing out.
            if (rate <= 0f) {
                spawnAccumulator = 0f;
                return;
            }
            spawnAccumulator += dt * rate;
            int spawnCount = (int)spawnAccumulator;
            spawnAccumulator -= spawnCount;
            // Spawning stops at 220 live particles. Spawns beyond the cap are dropped, not
            // deferred, because the accumulator has already been reduced.
            for (int i = 0; i < spawnCount && particles.Count < 220; i++) {
                particles.Add(SpawnParticle(element, panel));
            }
        }

        /// <summary>
        /// Particles spawned per second for each element. Any element not listed, including None,
        /// spawns none.
        /// </summary>
        private static float GetSpawnRate(EvvaBex.ElementType element) {
            switch (element) {
                case EvvaBex.ElementType.Fire: return 90f;
                case EvvaBex.ElementType.Ice: return 55f;
                case EvvaBex.ElementType.Poison: return 35f;
                case EvvaBex.ElementType.Lightning: return 5f;
                case EvvaBex.ElementType.Radiation: return 45f;
                case EvvaBex.ElementType.Energy: return 40f;
                case EvvaBex.ElementType.Ethereal: return 30f;
                case EvvaBex.ElementType.Spirit: return 35f;
                case EvvaBex.ElementType.Earth: return 60f;
                case EvvaBex.ElementType.Blood: return 25f;
                case EvvaBex.ElementType.Holy: return 45f;
                case EvvaBex.ElementType.Nature: return 40f;
                default: return 0f;
            }
        }

        /// <summary>
        /// Creates one particle for the element inside or along the panel. Fire, poison and spirit
        /// rise from the bottom. Ice, earth, blood, holy and nature fall from 4 px above the top.
        /// Radiation and ethereal drift from random interior points. Energy streaks in from 20 px
        /// left of the panel at 220–400 px/s. remainingLife starts equal to maxLife.
        /// </summary>
        private ElementBrowser.Particle SpawnParticle(EvvaBex.ElementType element, Microsoft.Xna.Framework.Rectangle panel) {
            System.Random rng = random;
            float x = panel.X + (float)rng.NextDouble() * panel.Width;
            float y = panel.Y + (float)rng.NextDouble() * panel.Height;
            Microsoft.Xna.Framework.Color baseColor = global::Core.ElementSpread.ElementColor(element);
            ElementBrowser.Particle p = default;
            p.phase = (float)rng.NextDouble() * 10f;
            p.style = 0;
            switch (element) {
                case EvvaBex.ElementType.Fire:
                    p.Position = new Microsoft.Xna.Framework.Vector2(x, panel.Bottom - (float)rng.NextDouble() * 30f);
                    p.Velocity = new Microsoft.Xna.Framework.Vector2((float)(rng.NextDouble() - 0.5) * 30f, -40f - (float)rng.NextDouble() * 60f);
                    p.maxLife = 0.9f + (float)rng.NextDouble() * 0.8f;
                    p.size = 2f + (float)rng.NextDouble() * 3f;
                    p.tint = Microsoft.Xna.Framework.Color.Lerp(new Microsoft.Xna.Framework.Color(255, 200, 60), baseColor, 0.4f);
                    break;
                case EvvaBex.ElementType.Ice:
                    p.Position = new Microsoft.Xna.Framework.Vector2(x, panel.Y - 4f);
                    p.Velocity = new Microsoft.Xna.Framework.Vector2((float)(rng.NextDouble() - 0.5) * 25f, 30f + (float)rng.NextDouble() * 40f);
                    p.maxLife = 4f + (float)rng.NextDouble() * 2f;
                    p.size = 2f + (float)rng.NextDouble() * 2.5f;
                    p.tint = Microsoft.Xna.Framework.Color.Lerp(Microsoft.Xna.Framework.Color.White, baseColor, 0.45f);
                    break;
                case EvvaBex.ElementType.Poison:
                    p.Position = new Microsoft.Xna.Framework.Vector2(x, panel.Bottom - (float)rng.NextDouble() * 20f);
                    p.Velocity = new Microsoft.Xna.Framework.Vector2((float)(rng.NextDouble() - 0.5) * 20f, -25f - (float)rng.NextDouble() * 25f);
                    p.maxLife = 2.5f + (float)rng.NextDouble() * 1.5f;
                    p.size = 3f + (float)rng.NextDouble() * 4f;
                    p.tint = Microsoft.Xna.Framework.Color.Lerp(new Microsoft.Xna.Framework.Color(140, 230, 80), baseColor, 0.4f);
                    break;
                // Lightning particles do not move and live 0.18–0.32 s. Only their X position is
                // used, because style 2 draws a bolt across the whole panel height.
                case EvvaBex.ElementType.Lightning:
                    p.Position = new Microsoft.Xna.Framework.Vector2(panel.X + (float)rng.NextDouble() * panel.Width, panel.Y);
                    p.Velocity = Microsoft.Xna.Framework.Vector2.Zero;
                    p.maxLife = 0.18f + (float)rng.NextDouble() * 0.14f;
                    p.size = 2f;
                    p.tint = Microsoft.Xna.Framework.Color.Lerp(new Microsoft.Xna.Framework.Color(255, 240, 160), baseColor, 0.35f);
                    p.style = 2;
                    break;
                case EvvaBex.ElementType.Radiation:
                    p.Position = new Microsoft.Xna.Framework.Vector2(x, y);
                    double radAngle = rng.NextDouble() * System.Math.PI * 2.0;
                    float radSpeed = 10f + (float)rng.NextDouble() * 20f;
                    p.Velocity = new Microsoft.Xna.Framework.Vector2((float)System.Math.Cos(radAngle) * radSpeed, (float)System.Math.Sin(radAngle) * radSpeed);
                    p.maxLife = 1.6f + (float)rng.NextDouble() * 1.2f;
                    p.size = 2f + (float)rng.NextDouble() * 2.5f;
                    p.tint = Microsoft.Xna.Framework.Color.Lerp(new Microsoft.Xna.Framework.Color(180, 255, 80), baseColor, 0.4f);
                    break;
                case EvvaBex.ElementType.Energy:
                    p.Position = new Microsoft.Xna.Framework.Vector2(panel.X - 20f, panel.Y + (float)rng.NextDouble() * panel.Height);
                    p.Velocity = new Microsoft.Xna.Framework.Vector2(220f + (float)rng.NextDouble() * 180f, 0f);
                    p.maxLife = 0.7f + (float)rng.NextDouble() * 0.5f;
                    p.size = 2f + (float)rng.NextDouble() * 1.5f;
                    p.tint = Microsoft.Xna.Framework.Color.Lerp(new Microsoft.Xna.Framework.Color(180, 220, 255), baseColor, 0.4f);
                    p.style = 1;
                    break;
                case EvvaBex.ElementType.Ethereal:
                    p.Position = new Microsoft.Xna.Framework.Vector2(x, y);
                    double etherAngle = rng.NextDouble() * System.Math.PI * 2.0;
                    float etherSpeed = 8f + (float)rng.NextDouble() * 14f;
                    p.Velocity = new Microsoft.Xna.Framework.Vector2((float)System.Math.Cos(etherAngle) * etherSpeed, (float)System.Math.Sin(etherAngle) * etherSpeed - 6f);
                    p.maxLife = 2.5f + (float)rng.NextDouble() * 1.5f;
                    p.size = 3f + (float)rng.NextDouble() * 3f;
                    p.tint = Microsoft.Xna.Framework.Color.Lerp(new Microsoft.Xna.Framework.Color(200, 180, 255), baseColor, 0.5f);
                    break;
                case EvvaBex.ElementType.Spirit:
                    p.Position = new Microsoft.Xna.Framework.Vector2(x, panel.Bottom);
                    p.Velocity = new Microsoft.Xna.Framework.Vector2((float)(rng.NextDouble() - 0.5) * 12f, -20f - (float)rng.NextDouble() * 20f);
                    p.maxLife = 3f + (float)rng.NextDouble() * 2f;
                    p.size = 2f + (float)rng.NextDouble() * 2.5f;
                    p.tint = Microsoft.Xna.Framework.Color.Lerp(new Microsoft.Xna.Framework.Color(255, 240, 200), baseColor, 0.35f);
                    break;
                case EvvaBex.ElementType.Earth:
                    p.Position = new Microsoft.Xna.Framework.Vector2(x, panel.Y - 4f);
                    p.Velocity = new Microsoft.Xna.Framework.Vector2((float)(rng.NextDouble() - 0.5) * 30f, 50f + (float)rng.NextDouble() * 50f);
                    p.maxLife = 2.2f + (float)rng.NextDouble() * 1.2f;
                    p.size = 2f + (float)rng.NextDouble() * 2.5f;
                    p.tint = Microsoft.Xna.Framework.Color.Lerp(new Microsoft.Xna.Framework.Color(160, 110, 60), baseColor, 0.4f);
                    break;
                case EvvaBex.ElementType.Blood:
                    p.Position = new Microsoft.Xna.Framework.Vector2(x, panel.Y - 4f);
                    p.Velocity = new Microsoft.Xna.Framework.Vector2(0f, 70f + (float)rng.NextDouble() * 70f);
                    p.maxLife = 1.8f + (float)rng.NextDouble() * 1f;
                    p.size = 2f + (float)rng.NextDouble() * 2f;
                    p.tint = Microsoft.Xna.Framework.Color.Lerp(new Microsoft.Xna.Framework.Color(180, 30, 30), baseColor, 0.5f);
                    p.style = 1;
                    break;
                case EvvaBex.ElementType.Holy:
                    p.Position = new Microsoft.Xna.Framework.Vector2(x, panel.Y - 4f);
                    p.Velocity = new Microsoft.Xna.Framework.Vector2((float)(rng.NextDouble() - 0.5) * 14f, 34f + (float)rng.NextDouble() * 34f);
                    p.maxLife = 2.4f + (float)rng.NextDouble() * 1.6f;
                    p.size = 2f + (float)rng.NextDouble() * 2.5f;
                    p.tint = Microsoft.Xna.Framework.Color.Lerp(new Microsoft.Xna.Framework.Color(255, 245, 180), baseColor, 0.45f);
                    break;
                case EvvaBex.ElementType.Nature:
                    p.Position = new Microsoft.Xna.Framework.Vector2(x, panel.Y - 4f);
                    p.Velocity = new Microsoft.Xna.Framework.Vector2((float)(rng.NextDouble() - 0.5) * 10f, 22f + (float)rng.NextDouble() * 26f);
                    p.maxLife = 4f + (float)rng.NextDouble() * 3f;
                    p.size = 2.5f + (float)rng.NextDouble() * 2f;
                    // Nature leaves each get a random 35–65% blend toward the element colour, so
                    // their shades vary.
                    p.tint = Microsoft.Xna.Framework.Color.Lerp(new Microsoft.Xna.Framework.Color(150, 235, 120), baseColor, 0.35f + (float)rng.NextDouble() * 0.3f);
                    p.style = 3;
                    break;
                default:
                    p.Position = new Microsoft.Xna.Framework.Vector2(x, y);
                    p.Velocity = Microsoft.Xna.Framework.Vector2.Zero;
                    p.maxLife = 1f;
                    p.size = 2f;
                    p.tint = baseColor;
                    break;
            }
            p.remainingLife = p.maxLife;
            return p;
        }

        /// <summary>
        /// Draws each particle with an alpha of sin(lifeRatio·π), so it fades in from birth and out
        /// toward death. A ratio of 0.5 gives full alpha and 0.9 gives about 0.31. The result is
        /// further scaled by fadeAlpha and 0.85.
        /// </summary>
        private void DrawParticles(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Rectangle panel) {
            if (particles.Count == 0) {
                return;
            }
            for (int i = 0; i < particles.Count; i++) {
                ElementBrowser.Particle p = particles[i];
                float lifeRatio = Microsoft.Xna.Framework.MathHelper.Clamp(p.remainingLife / System.Math.Max(0.0001f, p.maxLife), 0f, 1f);
                float fade = (float)System.Math.Sin(lifeRatio * System.Math.PI);
                fade = Microsoft.Xna.Framework.MathHelper.Clamp(fade, 0f, 1f);
                Microsoft.Xna.Framework.Color color = p.tint * (fade * fadeAlpha * 0.85f);

                // Lightning ignores the position cull. It draws 12 segments from the panel top to
                // the bottom, with horizontal jitter of ±8 px at the top narrowing to ±4 px at the
                // bottom. The jitter is rerolled on every Draw, so bolts flicker, and a faint
                // 20-px glow column sits behind each bolt.
                if (p.style == 2) {
                    float flicker = (float)System.Math.Sin(lifeRatio * System.Math.PI);
                    Microsoft.Xna.Framework.Color boltColor = p.tint * (flicker * fadeAlpha);
                    int segments = 12;
                    float top = panel.Y;
                    float bottom = panel.Bottom;
                    float boltX = p.Position.X;
                    float prevX = boltX;
                    float prevY = top;
                    for (int s = 1; s <= segments; s++) {
                        float segY = Microsoft.Xna.Framework.MathHelper.Lerp(top, bottom, s / (float)segments);
                        float segX = boltX + ((float)random.NextDouble() - 0.5f) * 16f * (1f - (float)s / segments * 0.5f);
                        DrawLine(spriteBatch, prevX, prevY, segX, segY, 2f, boltColor);
                        prevX = segX;
                        prevY = segY;
                    }
                    Microsoft.Xna.Framework.Rectangle glowRect = new Microsoft.Xna.Framework.Rectangle((int)(boltX - 10f), panel.Y, 20, panel.Height);
                    spriteBatch.Draw(Pixel, glowRect, p.tint * (flicker * 0.05f * fadeAlpha));
                    continue;
                }

                // Particles more than 8 px outside the panel are skipped but not removed, because
                // removal happens only in UpdateParticles when their life ends.
                if (p.Position.X < panel.X - 8 || p.Position.X > panel.Right + 8 || p.Position.Y < panel.Y - 8 || p.Position.Y > panel.Bottom + 8) {
                    continue;
                }

                // Leaves sway up to 7 px sideways and rock by a mix of two sines. phase gives each
                // leaf its own timing. Each leaf is a 2.2:1 rectangle with a thin white highlight.
                if (p.style == 3) {
                    float age = p.maxLife - p.remainingLife;
                    float sway = (float)System.Math.Sin(p.phase + age * 2.6f);
                    float rotation = sway * 0.9f + (float)System.Math.Sin(p.phase * 1.7f + age * 1.3f) * 0.35f;
                    Microsoft.Xna.Framework.Vector2 leafPos = p.Position + new Microsoft.Xna.Framework.Vector2(sway * 7f, 0f);
                    spriteBatch.Draw(Pixel, leafPos, null, color, rotation, new Microsoft.Xna.Framework.Vector2(0.5f), new Microsoft.Xna.Framework.Vector2(p.size * 2.2f, p.size), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
                    spriteBatch.Draw(Pixel, leafPos, null, Microsoft.Xna.Framework.Color.White * (fade * fadeAlpha * 0.22f), rotation, new Microsoft.Xna.Framework.Vector2(0.5f), new Microsoft.Xna.Framework.Vector2(p.size * 2.2f, System.Math.Max(1f, p.size * 0.28f)), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
                    continue;
                }

                // Streaks draw a line of length max(6, 6 × size) trailing behind the particle
                // along its velocity. A near-zero velocity falls back to pointing right, so
                // Normalize never sees a zero vector.
                if (p.style == 1) {
                    Microsoft.Xna.Framework.Vector2 direction = p.Velocity;
                    if (direction.LengthSquared() < 0.01f) {
                        direction = new Microsoft.Xna.Framework.Vector2(1f, 0f);
                    }
                    direction.Normalize();
                    float length = System.Math.Max(6f, p.size * 6f);
                    Microsoft.Xna.Framework.Vector2 tail = p.Position - direction * length;
                    DrawLine(spriteBatch, tail.X, tail.Y, p.Position.X, p.Position.Y, p.size, color);
                    continue;
                }

                // Default style: a square of the rounded size, at least 1 px, centred on the
                // position.
                int squareSize = System.Math.Max(1, (int)System.Math.Round(p.size));
                Microsoft.Xna.Framework.Rectangle squareRect = new Microsoft.Xna.Framework.Rectangle((int)(p.Position.X - squareSize / 2f), (int)(p.Position.Y - squareSize / 2f), squareSize, squareSize);
                spriteBatch.Draw(Pixel, squareRect, color);
            }
        }

        /// <summary>Draws a thick line segment as a rotated pixel quad.</summary>
        private void DrawLine(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, float x1, float y1, float x2, float y2, float thickness, Microsoft.Xna.Framework.Color color) {
            float dx = x2 - x1;
            float dy = y2 - y1;
            float length = (float)System.Math.Sqrt((double)(dx * dx + dy * dy));
            if (length < 0.0001f) {
                return;
            }
            float angle = (float)System.Math.Atan2(dy, dx);
            // The origin (0, 0.5) puts the quad's left-middle on the start point. Scaling X by the
            // length and Y by the thickness, after rotating by the segment angle, makes the
            // texture span exactly from start to end.
            spriteBatch.Draw(Pixel, new Microsoft.Xna.Framework.Vector2(x1, y1), null, color, angle, new Microsoft.Xna.Framework.Vector2(0f, 0.5f), new Microsoft.Xna.Framework.Vector2(length, thickness), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Predicate object for List.FindAll: a tab matches when its element is in ElementTypes.
        /// </summary>
        private sealed class ElementFilter {
            public System.Collections.Generic.List<EvvaBex.ElementType> ElementTypes;

            internal bool Matches(global::App.Rendering.TutorialTarget tab) {
                return ElementTypes.Contains(tab.ElementKind);
            }
        }

        /// <summary>
        /// Mutable value type stored in a list. Any change needs a copy to be taken, changed and
        /// written back, as UpdateParticles does.
        /// </summary>
        private struct Particle {
            public Microsoft.Xna.Framework.Vector2 Position;
            public Microsoft.Xna.Framework.Vector2 Velocity;
            /// <summary>
            /// Counts down from maxLife; the ratio of the two sets the sine fade, and at zero or
            /// below the particle is removed.
            /// </summary>
            public float remainingLife;
            public float maxLife;
            public float size;
            public Microsoft.Xna.Framework.Color tint;
            /// <summary>
            /// Drawing mode: 0 square, 1 streak along velocity, 2 full-height lightning bolt, 3
            /// swaying leaf.
            /// </summary>
            public int style;
            /// <summary>
            /// Random start offset, advanced by dt each update. It staggers leaf sway so leaves do
            /// not move in step.
            /// </summary>
            public float phase;
        }
    }
}
