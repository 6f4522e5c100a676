/*
 * Runs a modal settings panel drawn over the game: a 700×550 box centred on screen with six tabs,
 * rows of sliders and on/off switches that write straight into EvvaBex.Settings.SettingsManager, a
 * hero keybind page, and Apply, Reset and Close buttons. Open builds the row lists from the
 * current settings. Update is then fed the current and previous mouse state and the keyboard each
 * frame to hit-test and change values, and Draw paints the same layout. Both methods work out
 * every rectangle again from the same constants, and both must walk the rows in the same order, or
 * clicks land on a different row than the one drawn. They share openProgress, scrollOffset,
 * currentTab and the key-capture state. On the Controls tab a click arms a key button, and the
 * next fresh key press finishes it; Escape, Back and Delete are handled specially, and conflicts
 * are reported for a few seconds.
 */
using System;
using System.Collections.Generic;
using Boss;
using Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Buffers
{
    /// <summary>
    /// Professional settings menu with video/audio/gameplay settings.
    /// </summary>
    public class SettingsPanel
    {
        /// <summary>
        /// Used for every label, and by FitScale to measure text before shrinking it.
        /// </summary>
        private readonly SpriteFont font;
        /// <summary>
        /// Stretched over each rectangle with a colour tint; every box, bar, border and line in the
        /// panel is drawn with this one texture.
        /// </summary>
        private readonly Texture2D pixel;

        /// <summary>
        /// Gates both Update and Draw, which return at once while it is false.
        /// </summary>
        private bool isVisible;
        /// <summary>
        /// Open animation from 0 to 1. It rises by 4 per second in Update, so the panel is fully
        /// open after about a quarter second; Draw scales alpha and panel height by it.
        /// </summary>
        private float openProgress;
        /// <summary>
        /// Pixels the content rows are shifted up, clamped to 0..maxScroll; Open and every tab
        /// click set it back to 0.
        /// </summary>
        private float scrollOffset;
        /// <summary>
        /// Recomputed at the end of each Update from the current tab's row count, so the wheel
        /// clamp in Update always uses the previous frame's value.
        /// </summary>
        private float maxScroll;
        private SettingsTab currentTab;
        /// <summary>
        /// True while a key button on the Controls tab waits for a key. Close, tab clicks, clicks
        /// off any key button, a successful bind and Escape all clear it.
        /// </summary>
        private bool isCapturing;

        /// <summary>
        /// Together with captureIndex, names the bind the armed capture will write; DrawBindButton
        /// compares both to decide which button pulses.
        /// </summary>
        private EvvaBex.Settings.HeroBindKind captureKind;
        private int captureIndex;
        /// <summary>
        /// Shown in the Controls message area only while conflictTimer is above zero. The timer
        /// counts down in HandleKeybindInput, so it only runs while the Controls tab is open.
        /// </summary>
        private string conflictMessage;
        private float conflictTimer;
        /// <summary>
        /// With draggingRow, keeps one slider following the mouse after the cursor leaves its
        /// track, until the left button is released.
        /// </summary>
        private bool isDraggingSlider;

        /// <summary>
        /// Invoked only by the Close button and Escape paths in Update, after saving and calling
        /// Close; calling Close() directly does not fire it.
        /// </summary>
        public Action OnClose;
        public Action OnApply;
        /// <summary>
        /// Seconds accumulated while the panel is visible; drives the glow and button pulses.
        /// </summary>
        private float time;

        private const int BindPanelWidth = 310;
        private const int BindCount = 15;

        /// <summary>
        /// Reports an armed capture only while the panel is shown; Close also clears the flag.
        /// </summary>
        public bool IsCapturingKey => isVisible && isCapturing;

        public bool IsVisible => isVisible;

        /// <summary>
        /// Update casts a tab index straight to this enum, and Draw compares (int)currentTab with
        /// the index, so members must stay in the same order as TabLabels. The labels shown differ:
        /// Video appears as Graphics, Hud as Interface, Keybinds as Controls.
        /// </summary>
        private enum SettingsTab
        {
            Audio,
            Video,
            Gameplay,
            Hud,
            Accessibility,
            Keybinds,
        }

        /// <summary>
        /// One slider line. Value is the row's own copy: drags change it and push it out through
        /// OnChanged, and it is only read back from settings when the rows are rebuilt.
        /// </summary>
        private class SliderRow
        {
            public string Label;
            public float Value;
            public float Min;
            public float Max;
            public SettingsTab Tab;
            public Action<float> OnChanged;
            /// <summary>
            /// Only changes how the value is printed (a truncated integer instead of two decimals);
            /// any rounding of the stored setting is left to OnChanged.
            /// </summary>
            public bool IsWhole;

            public SliderRow(string label, float value, float min, float max, SettingsTab tab, Action<float> onChanged, bool isWhole = false)
            {
                Label = label;
                Value = value;
                Min = min;
                Max = max;
                Tab = tab;
                OnChanged = onChanged;
                IsWhole = isWhole;
            }
        }

        /// <summary>
        /// One on/off line. A click flips IsOn locally and then hands the new state to OnChanged.
        /// </summary>
        private class ToggleRow
        {
            public string Label;
            public bool IsOn;
            public SettingsTab Tab;
            public Action<bool> OnChanged;

            public ToggleRow(string label, bool isOn, SettingsTab tab, Action<bool> onChanged)
            {
                Label = label;
                IsOn = isOn;
                Tab = tab;
                OnChanged = onChanged;
            }
        }

        private readonly Color backgroundColor = new Color(12, 10, 22);
        private readonly Color borderColor = new Color(138, 43, 226);
        private readonly Color goldColor = new Color(255, 215, 0);
        private readonly Color lightPurple = new Color(180, 100, 255);
        private readonly Color tabActiveColor = new Color(22, 18, 35);
        private readonly Color trackColor = new Color(40, 35, 60);
        private readonly Color fillColor = new Color(138, 43, 226);

        /// <summary>
        /// Row positions are counted among the current tab's rows, sliders first then toggles, not
        /// as indexes into the sliders list; -1 means none.
        /// </summary>
        private int hoveredRow = -1;
        private int draggingRow = -1;
        /// <summary>
        /// In each tab, Update and Draw number slider rows first and toggle rows after them, using
        /// one shared counter. Insertion order only matters within each list.
        /// </summary>
        private List<SliderRow> sliders = new List<SliderRow>();
        private List<ToggleRow> toggles = new List<ToggleRow>();

        // Settings categories
        private static readonly string[] TabLabels = new string[]
        {
            "Audio",
            "Graphics",
            "Gameplay",
            "Interface",
            "Accessibility",
            "Controls",
        };

        /// <summary>
        /// Both references are kept for the life of the panel; the rows are built later, on Open.
        /// </summary>
        public SettingsPanel(SpriteFont font, Texture2D pixel)
        {
            this.font = font;
            this.pixel = pixel;
            InitializeSettings();
        }

        private void InitializeSettings()
        {
        }

        /// <summary>
        /// Always starts from the Audio tab at the top, with the animation at 0 and no capture
        /// armed. Rows are rebuilt so they show settings changed elsewhere since the last open.
        /// </summary>
        public void Open()
        {
            isVisible = true;
            openProgress = 0f;
            scrollOffset = 0f;
            currentTab = SettingsTab.Audio;
            isCapturing = false;
            conflictTimer = 0f;
            RefreshSlidersFromSettings();
        }

        /// <summary>
        /// Only hides the panel and disarms capture. Saving and OnClose happen around it, in
        /// Update's Close button and Escape paths.
        /// </summary>
        public void Close()
        {
            isVisible = false;
            isCapturing = false;
        }

        /// <summary>
        /// Rebuilds both lists from SettingsManager.Current. Each row holds a snapshot of one value
        /// plus a callback that writes that single field back through UpdateSetting, passing false
        /// as the second argument. Called on Open and after Reset.
        /// </summary>
        private void RefreshSlidersFromSettings()
        {
            var settings = EvvaBex.Settings.SettingsManager.Current;

            sliders.Clear();
            toggles.Clear();

            // Audio
            sliders.Add(new SliderRow("Master Volume", settings.MasterVolume, 0f, 1f, SettingsTab.Audio, v => EvvaBex.Settings.SettingsManager.UpdateSetting(s => s.MasterVolume = v, false)));
            sliders.Add(new SliderRow("Music Volume", settings.MusicVolume, 0f, 1f, SettingsTab.Audio, v => EvvaBex.Settings.SettingsManager.UpdateSetting(s => s.MusicVolume = v, false)));
            sliders.Add(new SliderRow("SFX Volume", settings.SfxVolume, 0f, 1f, SettingsTab.Audio, v => EvvaBex.Settings.SettingsManager.UpdateSetting(s => s.SfxVolume = v, false)));
            toggles.Add(new ToggleRow("Mute Music", settings.IsMusicMuted, SettingsTab.Audio, v => EvvaBex.Settings.SettingsManager.UpdateSetting(s => s.IsMusicMuted = v, false)));
            toggles.Add(new ToggleRow("Mute SFX", settings.IsSfxMuted, SettingsTab.Audio, v => EvvaBex.Settings.SettingsManager.UpdateSetting(s => s.IsSfxMuted = v, false)));

            // Graphics
            toggles.Add(new ToggleRow("Fullscreen", settings.IsFullscreen, SettingsTab.Video, v => EvvaBex.Settings.SettingsManager.UpdateSetting(s => s.IsFullscreen = v, false)));
            toggles.Add(new ToggleRow("Show FPS", settings.ShowFps, SettingsTab.Video, v => EvvaBex.Settings.SettingsManager.UpdateSetting(s => s.ShowFps = v, false)));
            toggles.Add(new ToggleRow("Vertical Sync", settings.VSync, SettingsTab.Video, v => EvvaBex.Settings.SettingsManager.UpdateSetting(s => s.VSync = v, false)));
            toggles.Add(new ToggleRow("Post-Processing Bloom", settings.BloomEnabled, SettingsTab.Video, v => EvvaBex.Settings.SettingsManager.UpdateSetting(s => s.BloomEnabled = v, false)));
            toggles.Add(new ToggleRow("Dynamic Lighting", settings.DynamicLighting, SettingsTab.Video, v => EvvaBex.Settings.SettingsManager.UpdateSetting(s => s.DynamicLighting = v, false)));
            toggles.Add(new ToggleRow("Color Grading", settings.ColorGradingEnabled, SettingsTab.Video, v => EvvaBex.Settings.SettingsManager.UpdateSetting(s => s.ColorGradingEnabled = v, false)));
            toggles.Add(new ToggleRow("Terrain Relief Shading", settings.TerrainReliefEnabled, SettingsTab.Video, v => EvvaBex.Settings.SettingsManager.UpdateSetting(s => s.TerrainReliefEnabled = v, false)));
            toggles.Add(new ToggleRow("Ground Fog", settings.GroundFogEnabled, SettingsTab.Video, v => EvvaBex.Settings.SettingsManager.UpdateSetting(s => s.GroundFogEnabled = v, false)));
            toggles.Add(new ToggleRow("Flowing Liquid Shader", settings.FlowingLiquidEnabled, SettingsTab.Video, v => EvvaBex.Settings.SettingsManager.UpdateSetting(s => s.FlowingLiquidEnabled = v, false)));
            toggles.Add(new ToggleRow("Water Ripples", settings.WaterRipplesEnabled, SettingsTab.Video, v => EvvaBex.Settings.SettingsManager.UpdateSetting(s => s.WaterRipplesEnabled = v, false)));
            // Whole-number slider over 30..144. The callback truncates with (int), so a drag to
            // fraction 0.5 gives 30 + 0.5 × 114 = 87 stored.
            sliders.Add(new SliderRow("Target Frame Rate", settings.TargetFrameRate, 30f, 144f, SettingsTab.Video, v => EvvaBex.Settings.SettingsManager.UpdateSetting(s => s.TargetFrameRate = (int)v, false), true));
            sliders.Add(new SliderRow("UI Scale", settings.UiScale, 0.5f, 2f, SettingsTab.Video, v => EvvaBex.Settings.SettingsManager.UpdateSetting(s => s.UiScale = v, false)));
            // These four camera rows go on the Gameplay tab, so that tab holds only sliders.
            sliders.Add(new SliderRow("Camera Zoom Default", settings.StartingZoom, 0.5f, 2f, SettingsTab.Gameplay, v => EvvaBex.Settings.SettingsManager.UpdateSetting(s => s.StartingZoom = v, false)));
            sliders.Add(new SliderRow("Camera Zoom Min", settings.MinZoom, 0.25f, 1f, SettingsTab.Gameplay, v => EvvaBex.Settings.SettingsManager.UpdateSetting(s => s.MinZoom = v, false)));
            sliders.Add(new SliderRow("Camera Zoom Max", settings.MaxZoom, 1f, 3f, SettingsTab.Gameplay, v => EvvaBex.Settings.SettingsManager.UpdateSetting(s => s.MaxZoom = v, false)));
            sliders.Add(new SliderRow("Zoom Speed", settings.ZoomSpeed, 0.01f, 0.5f, SettingsTab.Gameplay, v => EvvaBex.Settings.SettingsManager.UpdateSetting(s => s.ZoomSpeed = v, false)));

            // Gameplay
            toggles.Add(new ToggleRow("Show Damage Numbers", settings.ShowDamageNumbers, SettingsTab.Hud, v => EvvaBex.Settings.SettingsManager.UpdateSetting(s => s.ShowDamageNumbers = v, false)));
            // Show Damage Numbers above and the rows down to Minimap Scale go on the Hud tab,
            // labelled Interface. Minimap Scale is that tab's only slider, so it is drawn first
            // even though it is added last.
            toggles.Add(new ToggleRow("Show Health Bars", settings.ShowHealthBars, SettingsTab.Hud, v => EvvaBex.Settings.SettingsManager.UpdateSetting(s => s.ShowHealthBars = v, false)));
            toggles.Add(new ToggleRow("Show Minimap", settings.ShowMinimap, SettingsTab.Hud, v => EvvaBex.Settings.SettingsManager.UpdateSetting(s => s.ShowMinimap = v, false)));
            toggles.Add(new ToggleRow("Show Tooltips", settings.ShowTooltips, SettingsTab.Hud, v => EvvaBex.Settings.SettingsManager.UpdateSetting(s => s.ShowTooltips = v, false)));
            toggles.Add(new ToggleRow("Tower Info Popup", settings.TowerInfoPopup, SettingsTab.Hud, v => EvvaBex.Settings.SettingsManager.UpdateSetting(s => s.TowerInfoPopup = v, false)));
            toggles.Add(new ToggleRow("Auto-Start Waves", settings.AutoStartWaves, SettingsTab.Hud, v => EvvaBex.Settings.SettingsManager.UpdateSetting(s => s.AutoStartWaves = v, false)));
            sliders.Add(new SliderRow("Minimap Scale", settings.MinimapScale, 0.5f, 2f, SettingsTab.Hud, v => EvvaBex.Settings.SettingsManager.UpdateSetting(s => s.MinimapScale = v, false)));
            // The Accessibility tab gets these two switches plus the shake slider below; the shake
            // slider is listed first there.
            toggles.Add(new ToggleRow("Reduced Motion", settings.ReducedMotion, SettingsTab.Accessibility, v => EvvaBex.Settings.SettingsManager.UpdateSetting(s => s.ReducedMotion = v, false)));
            toggles.Add(new ToggleRow("High Contrast Mode", settings.HighContrastMode, SettingsTab.Accessibility, v => EvvaBex.Settings.SettingsManager.UpdateSetting(s => s.HighContrastMode = v, false)));
            sliders.Add(new SliderRow("Screen Shake Intensity", settings.ScreenShakeIntensity, 0f, 2f, SettingsTab.Accessibility, v => EvvaBex.Settings.SettingsManager.UpdateSetting(s => s.ScreenShakeIntensity = v, false)));
        }

        /// <summary>
        /// Per-frame input, in this order: open animation, wheel scroll, tab clicks, keybind input,
        /// slider rows, toggle rows, new maxScroll, the three buttons, then Escape. The caller
        /// passes the previous mouse state. The previous keyboard state is read from
        /// MainGame.Instance.Keyboard.
        /// </summary>
        public void Update(GameTime gameTime, MouseState mouse, MouseState previousMouse, KeyboardState keyboard)
        {
            if (!isVisible) return;

            float delta = (float)gameTime.ElapsedGameTime.TotalSeconds;

            time += delta;

            if (openProgress < 1f)
            {
                // At 60 frames per second, delta is about 0.0167, so each frame adds about 0.067
                // and the panel is full after roughly 15 frames.
                openProgress = Math.Min(1f, openProgress + delta * 4f);
            }

            // Handle tab clicks
            int screenWidth = MainGame.Instance.ScreenWidth;
            // This is the fully open layout that Draw also uses. Update takes the screen size from
            // MainGame.Instance, while Draw gets it as parameters, so hit areas only match the
            // drawing when the two agree.
            int screenHeight = MainGame.Instance.ScreenHeight;
            int panelWidth = 700;
            int panelHeight = 550;
            int panelX = (screenWidth - panelWidth) / 2;
            int panelY = (screenHeight - panelHeight) / 2;

            var panelRect = new Rectangle(panelX, panelY, panelWidth, panelHeight);

            // Scroll wheel in content area
            int scrollDelta = mouse.ScrollWheelValue - previousMouse.ScrollWheelValue;
            // A positive wheel delta (wheel up) lowers scrollOffset toward the top; a delta of 120
            // moves the content 36 px.
            if (panelRect.Contains(mouse.Position) && scrollDelta != 0)
            {
                scrollOffset = MathHelper.Clamp(scrollOffset - (scrollDelta * 0.3f), 0f, maxScroll);
            }

            // Tab selection
            int tabWidth = panelWidth / TabLabels.Length;
            // 700 / 6 is 116 in integer maths, so the tabs span 696 px and the last 4 px of the
            // strip belong to no tab.
            int tabTop = panelY + 50;
            for (int i = 0; i < TabLabels.Length; i++)
            {
                var tabRect = new Rectangle(panelX + i * tabWidth, tabTop, tabWidth, 40);
                // Edge test: pressed now and released last frame, so holding the button clicks
                // once. The toggles and the three buttons use the same pattern.
                if (tabRect.Contains(mouse.Position) && mouse.LeftButton == ButtonState.Pressed && previousMouse.LeftButton == ButtonState.Released)
                {
                    // Relies on SettingsTab having the same order as TabLabels.
                    currentTab = (SettingsTab)i;
                    scrollOffset = 0f;
                    isCapturing = false;
                    SoundPlayer.Play(MainGame.Instance.Hud.GetClickSound(), 1f, default(Vector2?), default(Vector2?), 5000f);
                }
            }

            // Content starts at panelY + 110, 60 px below the top of the tabs.
            int contentTop = tabTop + 60;

            int rowIndex = 0;
            // Set when Escape ends a capture this frame, so that the same press does not also
            // close the panel at the end of Update.
            bool captureCancelled = false;

            if (currentTab == SettingsTab.Keybinds)
            {
                // The Controls tab has no slider or toggle rows, so the loops below find nothing
                // there and maxScroll becomes 0.
                captureCancelled = HandleKeybindInput(mouse, previousMouse, keyboard, panelX, contentTop, delta);
            }

            // Sliders and toggles with scrolling
            foreach (var slider in sliders)
            {
                // Rows are 60 px apart; Draw uses the same formula, so rows must be visited in the
                // same order.
                if (slider.Tab == currentTab)
                {
                    int rowY = contentTop + (rowIndex * 60) - (int)scrollOffset;
                    // Track at panelX + 250, which matches DrawSlider's x + 220 with x = panelX +
                    // 30, and is 350 px wide.
                    var trackRect = new Rectangle(panelX + 250, rowY + 20, 350, 20);

                    // Any frame with the button held over the track starts or restarts a drag, not
                    // just a fresh press, and jumps the value to the cursor.
                    if (trackRect.Contains(mouse.Position) && mouse.LeftButton == ButtonState.Pressed)
                    {
                        isDraggingSlider = true;
                        draggingRow = rowIndex;
                        // With the cursor 175 px into the 350 px track, fraction is 0.5, so Master
                        // Volume (0..1) becomes 0.5 and UI Scale (0.5..2) becomes 1.25.
                        float fraction = (float)(mouse.X - trackRect.X) / trackRect.Width;
                        fraction = MathHelper.Clamp(fraction, 0f, 1f);
                        slider.Value = slider.Min + (fraction * (slider.Max - slider.Min));
                        slider.OnChanged?.Invoke(slider.Value);
                    }

                    // Keeps following by row index even once the cursor is off the track. The
                    // clamp pins the value to Min or Max when the cursor is past either end.
                    if (isDraggingSlider && draggingRow == rowIndex)
                    {
                        if (mouse.LeftButton == ButtonState.Pressed)
                        {
                            float fraction = (float)(mouse.X - trackRect.X) / trackRect.Width;
                            fraction = MathHelper.Clamp(fraction, 0f, 1f);
                            slider.Value = slider.Min + (fraction * (slider.Max - slider.Min));
                            slider.OnChanged?.Invoke(slider.Value);
                        }
                        else
                        {
                            // Release is only noticed while this row is visited, that is, while
                            // its tab is still the current one.
                            isDraggingSlider = false;
                            draggingRow = -1;
                        }
                    }
                    rowIndex++;
                }
            }

            foreach (var toggle in toggles)
            {
                if (toggle.Tab == currentTab)
                {
                    int rowY = contentTop + (rowIndex * 60) - (int)scrollOffset;
                    // Switch at panelX + 550, which matches DrawToggle's x + 520 with x = panelX +
                    // 30.
                    var switchRect = new Rectangle(panelX + 550, rowY + 15, 50, 30);

                    // Also requires the cursor inside the 350 px content band, so a switch
                    // scrolled over the tabs or buttons cannot be flipped.
                    if (switchRect.Contains(mouse.Position) && mouse.Y >= contentTop && mouse.Y < contentTop + (panelHeight - 200) && mouse.LeftButton == ButtonState.Pressed && previousMouse.LeftButton == ButtonState.Released)
                    {
                        toggle.IsOn = !toggle.IsOn;
                        toggle.OnChanged?.Invoke(toggle.IsOn);
                        SoundPlayer.Play(MainGame.Instance.Hud.GetClickSound(), 0.8f, default(Vector2?), default(Vector2?), 5000f);
                    }
                    rowIndex++;
                }
            }

            // Example: the Video tab has 2 sliders and 10 toggles, 12 rows, giving 720 − 350 = 370
            // px of scroll. Any tab with five rows or fewer gives 0.
            maxScroll = Math.Max(0, (rowIndex * 60) - (panelHeight - 200));

            // Apply button
            int buttonY = panelY + panelHeight - 70;
            // Three 150 px buttons with 20 px gaps make 490 px, so buttonsX is panelX + 105. Apply
            // sits at +105, Reset at +275 and Close at +445, all with their top at panelY + 480.
            int buttonWidth = 150;
            int buttonHeight = 50;
            int buttonGap = 20;
            int buttonsWidth = (buttonWidth * 3) + buttonGap * 2;
            int buttonsX = panelX + (panelWidth - buttonsWidth) / 2;

            var applyRect = new Rectangle(buttonsX, buttonY, buttonWidth, buttonHeight);
            if (applyRect.Contains(mouse.Position) && mouse.LeftButton == ButtonState.Pressed && previousMouse.LeftButton == ButtonState.Released)
            {
                // Saves, then applies; this is the only path in the panel that calls
                // ApplySettings.
                EvvaBex.Settings.SettingsManager.Save();
                EvvaBex.Settings.SettingsManager.ApplySettings();
                SoundPlayer.Play(MainGame.Instance.Hud.GetClickSound(), 1f, default(Vector2?), default(Vector2?), 5000f);
            }

            // Reset button
            var resetRect = new Rectangle(buttonsX + buttonWidth + buttonGap, buttonY, buttonWidth, buttonHeight);
            if (resetRect.Contains(mouse.Position) && mouse.LeftButton == ButtonState.Pressed && previousMouse.LeftButton == ButtonState.Released)
            {
                // The rows must be rebuilt after the reset, because each row holds a snapshot and
                // would keep showing the old values. Nothing is saved here.
                EvvaBex.Settings.SettingsManager.ResetToDefaults();
                RefreshSlidersFromSettings();
                SoundPlayer.Play(MainGame.Instance.Hud.GetClickSound(), 1f, default(Vector2?), default(Vector2?), 5000f);
            }

            // Close button
            var closeRect = new Rectangle(buttonsX + ((buttonWidth + buttonGap) * 2), buttonY, buttonWidth, buttonHeight);
            if (closeRect.Contains(mouse.Position) && mouse.LeftButton == ButtonState.Pressed && previousMouse.LeftButton == ButtonState.Released)
            {
                // Saves without calling ApplySettings, then hides the panel and notifies the
                // owner.
                EvvaBex.Settings.SettingsManager.Save();
                Close();
                OnClose?.Invoke();
                SoundPlayer.Play(MainGame.Instance.Hud.GetClickSound(), 1f, default(Vector2?), default(Vector2?), 5000f);
            }

            // ESC (unless a capture is armed) still closes the panel
            if (!captureCancelled && keyboard.IsKeyDown(Keys.Escape) && MainGame.Instance.Keyboard.IsKeyUp(Keys.Escape))
            {
                // Reached only on the first frame Escape is down, using MainGame.Instance.Keyboard
                // as last frame's state. It closes like the Close button, minus the click sound.
                EvvaBex.Settings.SettingsManager.Save();
                Close();
                OnClose?.Invoke();
            }
        }

        /// <summary>
        /// Paints a dimmed backdrop, the animated frame, the tabs, the visible rows, the Controls
        /// page and the buttons. Hover is read from MouseInput.GetState, and positions must stay in
        /// step with Update.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, int screenWidth, int screenHeight)
        {
            if (!isVisible) return;

            spriteBatch.Draw(pixel, new Rectangle(0, 0, screenWidth, screenHeight), Color.Black * (0.7f * openProgress));

            int panelWidth = 700;
            int panelHeight = 550;
            int panelX = (screenWidth - panelWidth) / 2;
            // The panel grows from the centre. At openProgress 0.5 it is 275 px tall, with its top
            // at (screenHeight − 275) / 2. Tabs, rows and buttons are placed from this moving
            // panelY, so they slide into place during the animation.
            int panelY = (screenHeight - (int)(panelHeight * openProgress)) / 2;

            var panelRect = new Rectangle(panelX, panelY, panelWidth, (int)(panelHeight * openProgress));

            // Below 0.1 only the backdrop is drawn.
            if (openProgress < 0.1f) return;

            // pulse swings 0..1 with a period of π seconds, so glowAlpha ranges from 0.15 to 0.25.
            float pulse = (float)Math.Sin(time * 2f) * 0.5f + 0.5f;
            float glowAlpha = 0.15f + (pulse * 0.1f);

            // Two glow bands (12 px and 6 px out) and a 3 px border are drawn, then the body is
            // painted over them, so only the outer strips of each stay visible.
            var glowRect = panelRect;
            glowRect.Inflate(12, 12);
            spriteBatch.Draw(pixel, glowRect, borderColor * (glowAlpha * openProgress));
            glowRect = panelRect;
            glowRect.Inflate(6, 6);
            spriteBatch.Draw(pixel, glowRect, borderColor * (glowAlpha * 1.5f * openProgress));
            var borderRect = panelRect;
            borderRect.Inflate(3, 3);
            spriteBatch.Draw(pixel, borderRect, borderColor * (0.8f * openProgress));

            spriteBatch.Draw(pixel, panelRect, backgroundColor * (0.98f * openProgress));

            var topLine = new Rectangle(panelRect.X + 2, panelRect.Y + 2, panelRect.Width - 4, 4);
            spriteBatch.Draw(pixel, topLine, goldColor * (0.3f * openProgress));

            DrawCorners(spriteBatch, panelRect, openProgress);

            string title = "SETTINGS";
            var titleSize = font.MeasureString(title);
            var titlePos = new Vector2(panelX + (panelWidth - titleSize.X) / 2, panelY + 15);
            spriteBatch.DrawString(font, title, titlePos + new Vector2(2, 2), Color.Black * (0.6f * openProgress));
            spriteBatch.DrawString(font, title, titlePos, goldColor * openProgress);

            // Tabs
            int tabWidth = panelWidth / TabLabels.Length;
            // Unlike Update, hover here comes from MouseInput.GetState rather than from a
            // passed-in state.
            int tabTop = panelY + 50;
            var mouse = MouseInput.GetState();

            for (int i = 0; i < TabLabels.Length; i++)
            {
                var tabRect = new Rectangle(panelX + i * tabWidth, tabTop, tabWidth, 40);
                bool isActive = (int)currentTab == i;
                bool isHovered = tabRect.Contains(mouse.Position);

                var tabColor = isActive ? tabActiveColor : backgroundColor;
                if (isHovered && !isActive)
                {
                    // A hovered inactive tab gets the colour halfway between the normal and active
                    // tab colours.
                    tabColor = Color.Lerp(backgroundColor, tabActiveColor, 0.5f);
                }

                spriteBatch.Draw(pixel, tabRect, tabColor * openProgress);

                if (isActive)
                {
                    spriteBatch.Draw(pixel, new Rectangle(tabRect.X, tabRect.Bottom - 3, tabRect.Width, 3), goldColor * openProgress);
                }

                var labelSize = font.MeasureString(TabLabels[i]) * 0.8f;
                var labelPos = new Vector2(tabRect.X + (tabRect.Width - labelSize.X) / 2, tabRect.Y + (tabRect.Height - labelSize.Y) / 2);
                var labelColor = isActive ? goldColor : isHovered ? lightPurple : Color.Gray;
                spriteBatch.DrawString(font, TabLabels[i], labelPos, labelColor * openProgress, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
            }

            int contentTop = tabTop + 60;
            // The visible row band is 350 px, the same as panelHeight − 200 in Update.
            int contentHeight = panelHeight - 200;

            int rowIndex = 0;

            // Draw settings - sliders
            foreach (var slider in sliders)
            {
                // A row is drawn only when its top lies between contentTop − 60 and contentTop +
                // 350. Rows outside that band still advance rowIndex (both branches do), so each
                // row keeps the same number it has in Update.
                if (slider.Tab == currentTab)
                {
                    int rowY = contentTop + (rowIndex * 60) - (int)scrollOffset;
                    if (rowY >= contentTop - 60 && rowY <= contentTop + contentHeight)
                    {
                        DrawSlider(spriteBatch, panelX + 30, rowY, slider, mouse);
                        rowIndex++;
                    }
                    else if (rowY < contentTop - 60 || rowY > contentTop + contentHeight)
                    {
                        rowIndex++;
                    }
                }
            }

            // Draw settings - toggles
            foreach (var toggle in toggles)
            {
                if (toggle.Tab == currentTab)
                {
                    int rowY = contentTop + (rowIndex * 60) - (int)scrollOffset;
                    if (rowY >= contentTop - 60 && rowY <= contentTop + contentHeight)
                    {
                        DrawToggle(spriteBatch, panelX + 30, rowY, toggle, mouse);
                        rowIndex++;
                    }
                    else if (rowY < contentTop - 60 || rowY > contentTop + contentHeight)
                    {
                        rowIndex++;
                    }
                }
            }

            // Hero keybinds tab, drawn once the panel is fully open
            if (currentTab == SettingsTab.Keybinds && openProgress >= 1f)
            {
                // Drawn only once the panel is fully open, because these rows are not faded by
                // openProgress.
                DrawKeybinds(spriteBatch, panelX, contentTop, mouse);
            }

            // Buttons
            int buttonY = panelY + panelHeight - 70;
            // The same button geometry as Update, so the hit areas and the drawn buttons coincide.
            int buttonWidth = 150;
            int buttonHeight = 50;
            int buttonGap = 20;
            int buttonsWidth = (buttonWidth * 3) + buttonGap * 2;
            int buttonsX = panelX + (panelWidth - buttonsWidth) / 2;

            DrawButton(spriteBatch, new Rectangle(buttonsX, buttonY, buttonWidth, buttonHeight), "APPLY", mouse);
            DrawButton(spriteBatch, new Rectangle(buttonsX + buttonWidth + buttonGap, buttonY, buttonWidth, buttonHeight), "RESET", mouse);
            DrawButton(spriteBatch, new Rectangle(buttonsX + ((buttonWidth + buttonGap) * 2), buttonY, buttonWidth, buttonHeight), "CLOSE", mouse);
        }

        /// <summary>
        /// The label goes at x, the track at x + 220; the value text sits 15 px past the track's
        /// right end.
        /// </summary>
        private void DrawSlider(SpriteBatch spriteBatch, int x, int y, SliderRow slider, MouseState mouse)
        {
            spriteBatch.DrawString(font, slider.Label, new Vector2(x, y + 15), Color.White * openProgress, 0f, Vector2.Zero, 0.85f, SpriteEffects.None, 0f);

            int trackX = x + 220;
            int trackWidth = 350;
            int trackHeight = 20;
            var trackRect = new Rectangle(trackX, y + 20, trackWidth, trackHeight);

            var trackBorder = trackRect;
            trackBorder.Inflate(2, 2);
            spriteBatch.Draw(pixel, trackBorder, borderColor * (0.5f * openProgress));
            spriteBatch.Draw(pixel, trackRect, trackColor * openProgress);

            // Every row has Max above Min, so the division is defined. Example: UI Scale 1.25 in
            // 0.5..2 gives fraction 0.5, which is a 175 px fill.
            float fraction = (slider.Value - slider.Min) / (slider.Max - slider.Min);
            int fillWidth = (int)(trackWidth * fraction);
            var fillRect = new Rectangle(trackX, y + 20, fillWidth, trackHeight);

            spriteBatch.Draw(pixel, fillRect, fillColor * openProgress);

            // The 20 px handle is centred on the end of the fill. It overhangs the track by 10 px
            // at either end and by 5 px above and below.
            int handleX = trackX + fillWidth - 10;
            var handleRect = new Rectangle(handleX, y + 15, 20, 30);
            bool isHovered = handleRect.Contains(mouse.Position) || trackRect.Contains(mouse.Position);
            spriteBatch.Draw(pixel, handleRect, (isHovered ? goldColor : lightPurple) * openProgress);

            // Whole rows print the truncated integer; others print two decimals, such as 0.75.
            string valueText = slider.IsWhole ? $"{(int)slider.Value}" : $"{slider.Value:F2}";
            spriteBatch.DrawString(font, valueText, new Vector2(trackX + trackWidth + 15, y + 18), goldColor * openProgress, 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// The label goes at x, the 50×30 switch at x + 520, and ON or OFF just to its right.
        /// </summary>
        private void DrawToggle(SpriteBatch spriteBatch, int x, int y, ToggleRow toggle, MouseState mouse)
        {
            spriteBatch.DrawString(font, toggle.Label, new Vector2(x, y + 15), Color.White * openProgress, 0f, Vector2.Zero, 0.85f, SpriteEffects.None, 0f);

            int switchX = x + 520;
            var switchRect = new Rectangle(switchX, y + 15, 50, 30);

            var switchBorder = switchRect;
            switchBorder.Inflate(2, 2);
            bool isHovered = switchRect.Contains(mouse.Position);
            var switchColor = toggle.IsOn ? fillColor : trackColor;
            spriteBatch.Draw(pixel, switchBorder, (isHovered ? goldColor : borderColor) * (0.5f * openProgress));
            spriteBatch.Draw(pixel, switchRect, switchColor * openProgress);

            // The 20 px knob sits 5 px from the left edge when off and at +25 when on, which
            // leaves a 5 px margin on each side.
            int knobX = toggle.IsOn ? switchX + 25 : switchX + 5;
            var knobRect = new Rectangle(knobX, y + 20, 20, 20);
            spriteBatch.Draw(pixel, knobRect, Color.White * openProgress);

            string stateText = toggle.IsOn ? "ON" : "OFF";
            var stateColor = toggle.IsOn ? Color.LimeGreen : Color.Gray;
            spriteBatch.DrawString(font, stateText, new Vector2(switchX + 60, y + 18), stateColor * openProgress, 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// A hovered button gets a gold glow whose alpha pulses between 0.2 and 0.3 at sin(4t),
        /// plus a gold border and gold text.
        /// </summary>
        private void DrawButton(SpriteBatch spriteBatch, Rectangle bounds, string text, MouseState mouse)
        {
            bool isHovered = bounds.Contains(mouse.Position);

            float pulse = (float)Math.Sin(time * 4f) * 0.5f + 0.5f;

            if (isHovered)
            {
                var glowRect = bounds;
                glowRect.Inflate(6, 6);
                spriteBatch.Draw(pixel, glowRect, goldColor * (0.2f + (pulse * 0.1f)) * openProgress);
            }

            var borderRect = bounds;
            borderRect.Inflate(2, 2);
            spriteBatch.Draw(pixel, borderRect, (isHovered ? goldColor : borderColor) * (0.7f * openProgress));

            var fill = isHovered ? new Color(30, 25, 50) : backgroundColor;
            spriteBatch.Draw(pixel, bounds, fill * openProgress);

            var textSize = font.MeasureString(text) * 0.9f;
            var textPos = new Vector2(bounds.X + (bounds.Width - textSize.X) / 2, bounds.Y + (bounds.Height - textSize.Y) / 2);
            var textColor = isHovered ? goldColor : lightPurple;
            spriteBatch.DrawString(font, text, textPos, textColor * openProgress, 0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Each corner gets two bars, 16×2 and 2×16, meeting as an L just inside the panel edge.
        /// </summary>
        private void DrawCorners(SpriteBatch spriteBatch, Rectangle bounds, float alpha)
        {
            int length = 16;
            int thickness = 2;
            var color = goldColor * (0.9f * alpha);

            spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, length, thickness), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, thickness, length), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.Right - length, bounds.Y, length, thickness), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.Right - thickness, bounds.Y, thickness, length), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Bottom - thickness, length, thickness), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Bottom - length, thickness, length), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.Right - length, bounds.Bottom - thickness, length, thickness), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.Right - thickness, bounds.Bottom - length, thickness, length), color);
        }

        // Hero command binds: the first five rows are 44px panels in the left column,
        // the item ability rows are 33px panels in the right column.
        private static readonly string[] AbilityRowLabels = new[] { "EXECUTE", "ABILITY 1", "ABILITY 2", "ABILITY 3" };
        /// <summary>
        /// Fallback text for an icon box with no icon. It is indexed by the row's bind index, for
        /// ability indexes 0–2 and every item index 0–9, so it needs ten entries.
        /// </summary>
        private static readonly string[] KeyGlyphs = new[]
        {
            "UNBOUND", "Q (left)", "W (left)", "E (left)",
            "Q (right)", "W (right)", "E (right)", "R (right)",
            "RIGHT BUTTON", "LEFT BUTTON",
        };

        // Fallback labels for item ability rows without an equipped item.
        private static readonly string[] ItemAbilityLabels = BuildItemAbilityLabels();

        /// <summary>
        /// Produces "Item Ability 1" through "Item Ability 10", one label per item row.
        /// </summary>
        private static string[] BuildItemAbilityLabels()
        {
            var labels = new string[10];
            for (int i = 0; i < labels.Length; i++)
            {
                labels[i] = "Item Ability " + (i + 1).ToString();
            }
            return labels;
        }

        // Row bounds for each bind: rows 0-4 in the left column, item ability rows in the right.
        private static Rectangle GetBindRowBounds(int row, int x, int y, out EvvaBex.Settings.HeroBindKind kind, out int index)
        {
            // Row 0 is Execute index 0, rows 1–4 are Ability 0–3, and rows 5–14 are ItemAbility
            // 0–9. Left rows are 40 px tall and 44 px apart, so row 4 spans y + 192 to y + 232.
            if (row <= 4)
            {
                kind = row == 0 ? EvvaBex.Settings.HeroBindKind.Execute : EvvaBex.Settings.HeroBindKind.Ability;
                index = row == 0 ? 0 : row - 1;
                return new Rectangle(x + 30, y + 16 + (row * 44), 310, 40);
            }

            kind = EvvaBex.Settings.HeroBindKind.ItemAbility;
            // Row 5 gives index 0 at y + 16, and row 14 gives index 9 at y + 313, ending at y +
            // 343. The right column starts at x + 360.
            index = row - 1 - 4;
            return new Rectangle(x + 360, y + 16 + (index * 33), 310, 30);
        }

        // The key button at the right end of a row, a fixed width so the names
        // can start at the same x in every row.
        private static Rectangle GetBindButtonBounds(Rectangle row, EvvaBex.Settings.HeroBindKind kind)
        {
            // Key buttons are 26 px tall, so they start 7 px into a 40 px left row and 2 px into a
            // 30 px item row.
            int width = kind == EvvaBex.Settings.HeroBindKind.ItemAbility ? 80 : 92;
            return new Rectangle(row.Right - width, row.Y + ((row.Height - 26) / 2), width, 26);
        }

        // The auto-cast switch below the left column of bind rows.
        private static Rectangle GetAutoCastToggleBounds(int x, int y)
        {
            // x + 248 is the left edge of the left column's 92 px key buttons (x + 30 + 310 − 92),
            // so the switch lines up under them. Its top, y + 246, is 14 px below row 4.
            return new Rectangle(x + 30 + 310 - 92, y + 16 + 220 + 10, 50, 30);
        }

        // Captures a key once a capture button is armed, opens/closes a capture on a
        // button click, and flips item ability auto-cast on its switch. Returns true
        // when Escape cancelled a capture, so it does not also close the panel.
        private bool HandleKeybindInput(MouseState mouse, MouseState previousMouse, KeyboardState keyboard, int x, int y, float delta)
        {
            // The timer runs down only while this method runs, so a conflict message pauses on
            // other tabs.
            if (conflictTimer > 0f)
            {
                conflictTimer -= delta;
            }

            bool cancelled = false;
            if (isCapturing)
            {
                // MainGame.Instance.Keyboard serves as last frame's state. Keys already held are
                // skipped, so a key that was down when the capture was armed does not bind until
                // it is pressed again.
                var previousKeyboard = MainGame.Instance.Keyboard;
                foreach (Keys key in keyboard.GetPressedKeys())
                {
                    if (previousKeyboard.IsKeyDown(key))
                    {
                        continue;
                    }

                    // Escape is never bound. It only disarms, and it reports the cancel so Update
                    // does not also close the panel.
                    if (key == Keys.Escape)
                    {
                        isCapturing = false;
                        cancelled = true;
                        break;
                    }

                    var clears = key == Keys.Back || key == Keys.Delete;
                    // Back and Delete skip the ownership check and bind Keys.None, which
                    // DrawBindButton then shows in grey as unbound.
                    string owner = clears ? null : EvvaBex.Settings.HeroKeybinds.ReservedFor(key);
                    // If another command owns the key, nothing is written; the capture stays armed
                    // and the message shows for 2.5 seconds.
                    if (owner != null)
                    {
                        // Binds are unique, never silently stolen — say who owns the key
                        conflictMessage = EvvaBex.Settings.HeroKeybinds.LabelFor(key) + " is bound to " + owner + "";
                        conflictTimer = 2.5f;
                        break;
                    }

                    // Written and saved at once; this change does not wait for Apply.
                    EvvaBex.Settings.HeroKeybinds.Bind(captureKind, captureIndex, clears ? Keys.None : key);
                    EvvaBex.Settings.SettingsManager.Save();
                    isCapturing = false;
                    conflictTimer = 0f;
                    SoundPlayer.Play(MainGame.Instance.Hud.GetClickSound(), 0.8f, default(Vector2?), default(Vector2?), 5000f);
                    // Only the first freshly pressed key is handled in a frame.
                    break;
                }
            }

            if (mouse.LeftButton == ButtonState.Pressed && previousMouse.LeftButton == ButtonState.Released)
            {
                bool hitButton = false;
                // Hit-tests the key button of all fifteen bind rows, using the same bounds helpers
                // as DrawKeybinds.
                for (int row = 0; row < 15; row++)
                {
                    var rowRect = GetBindRowBounds(row, x, y, out var kind, out int index);
                    var buttonRect = GetBindButtonBounds(rowRect, kind);
                    if (buttonRect.Contains(mouse.Position))
                    {
                        hitButton = true;
                        // Clicking the armed button again disarms it, while clicking another
                        // button arms that one instead. Either way any conflict message is
                        // cleared.
                        bool sameCapture = isCapturing && captureKind == kind && captureIndex == index;
                        isCapturing = !sameCapture;
                        captureKind = kind;
                        captureIndex = index;
                        conflictTimer = 0f;
                        SoundPlayer.Play(MainGame.Instance.Hud.GetClickSound(), 0.8f, default(Vector2?), default(Vector2?), 5000f);
                        break;
                    }
                }

                if (!hitButton)
                {
                    // A click anywhere off a key button disarms capture; if the click lands on the
                    // auto-cast switch, that setting is flipped and saved too.
                    isCapturing = false;
                    if (GetAutoCastToggleBounds(x, y).Contains(mouse.Position))
                    {
                        EvvaBex.Settings.SettingsManager.Current.ItemAbilityAutoCast = !EvvaBex.Settings.SettingsManager.Current.ItemAbilityAutoCast;
                        EvvaBex.Settings.SettingsManager.Save();
                        SoundPlayer.Play(MainGame.Instance.Hud.GetClickSound(), 0.8f, default(Vector2?), default(Vector2?), 5000f);
                    }
                }
            }

            return cancelled;
        }

        /// <summary>
        /// Draws fifteen bind rows, with icon, name and key button for each, then the auto-cast
        /// switch and a two-line message under it. Hero data is used when available and fixed
        /// labels otherwise.
        /// </summary>
        private void DrawKeybinds(SpriteBatch spriteBatch, int x, int y, MouseState mouse)
        {
            var game = MainGame.Instance;
            // The hero is used only when the game exists, its HUD is visible and the world is
            // ready. Otherwise hero is null, and ability and item rows fall back to their labels.
            var hero = game != null && game.HudVisible && game.IsWorldReady() ? game.Hero : null;

            // Null without a hero, and then every item row shows its fallback label.
            var items = hero?.TakeTargetBatch();

            DrawLaneCaption(spriteBatch, "Q · W · E · R", x + 30, y);

            DrawLaneCaption(spriteBatch, "ITEM ABILITY BINDS", x + 360, y);

            for (int row = 0; row < 15; row++)
            {
                var rowRect = GetBindRowBounds(row, x, y, out var kind, out int index);
                var buttonRect = GetBindButtonBounds(rowRect, kind);
                bool isHovered = rowRect.Contains(mouse.Position);
                spriteBatch.Draw(pixel, rowRect, tabActiveColor * (isHovered ? 1f : 0.6f));

                int iconSize = rowRect.Height - 8;
                var iconRect = new Rectangle(rowRect.X + 4, rowRect.Y + 4, iconSize, iconSize);
                Texture2D icon = null;

                string name, caption = null;
                Color nameColor = Color.White;
                Color accent = lightPurple;

                if (kind == EvvaBex.Settings.HeroBindKind.Execute)
                {
                    name = "Q";
                    caption = "EXECUTE";
                    accent = new Color(176, 112, 255);
                }
                else if (kind == EvvaBex.Settings.HeroBindKind.Ability)
                {
                    // The hotbar entry for this slot is looked up by name in UnitRoster; a missing
                    // entry or a failed lookup falls to the else branch.
                    string abilityId = hero != null ? hero.Hotbar[index] : null;
                    var ability = abilityId != null ? UnitRoster.FindUnitByName(abilityId) : null;
                    if (ability != null)
                    {
                        name = ability.Name;
                        caption = AbilityRowLabels[index];
                        game.pixelTexture2.GetAbilityIcons().TryGetValue(ability.Id, out icon);
                        if (ability.IsUltimate)
                        {
                            accent = goldColor;
                        }
                    }
                    else
                    {
                        // With a hero but no ability, the slot label becomes the name, drawn in
                        // grey under a caption. Without a hero there is no caption, so the name is
                        // centred instead.
                        name = AbilityRowLabels[index];
                        if (hero != null)
                        {
                            caption = "ENGINEERED SET";
                            nameColor = Color.Gray;
                        }
                    }
                }
                else
                {
                    // Items are matched to rows by position; an index past the end of the list
                    // counts as no item.
                    var item = items != null && index < items.Count ? items[index] : null;
                    if (item != null)
                    {
                        name = item.GetAbilityName() ?? ItemAbilityLabels[index];
                        icon = item.GetIcon();
                        accent = item.GetAbilityColor(item.GetAbilityName());
                        // The name colour is the accent blended 35% toward white.
                        nameColor = Color.Lerp(accent, Color.White, 0.35f);
                    }
                    else
                    {
                        name = ItemAbilityLabels[index];
                        nameColor = Color.Gray;
                    }
                }

                var iconBorder = iconRect;
                iconBorder.Inflate(1, 1);
                // The icon border is drawn brighter when an icon exists and dim when only a glyph
                // will show.
                spriteBatch.Draw(pixel, iconBorder, accent * (icon != null ? 0.9f : 0.35f));
                spriteBatch.Draw(pixel, iconRect, backgroundColor);

                if (icon != null)
                {
                    spriteBatch.Draw(icon, new Rectangle(iconRect.X + 1, iconRect.Y + 1, iconRect.Width - 2, iconRect.Height - 2), Color.White);
                }
                else
                {
                    // Execute shows "Q", the fourth ability slot shows "R", and every other row
                    // uses KeyGlyphs at its own index.
                    string glyph = kind == EvvaBex.Settings.HeroBindKind.Execute ? "Q" : kind == EvvaBex.Settings.HeroBindKind.Ability && index == 3 ? "R" : KeyGlyphs[index];
                    float glyphScale = FitScale(glyph, 0.6f, iconRect.Width - 4);
                    var glyphSize = font.MeasureString(glyph) * glyphScale;
                    spriteBatch.DrawString(font, glyph, new Vector2(iconRect.X + ((iconRect.Width - glyphSize.X) / 2), iconRect.Y + ((iconRect.Height - glyphSize.Y) / 2)), accent * 0.8f, 0f, Vector2.Zero, glyphScale, SpriteEffects.None, 0f);
                }

                // the command readout: the running name over its key, or the key alone
                float textX = iconRect.Right + 8;
                // The text lane runs from 8 px past the icon to 8 px short of the key button;
                // FitScale shrinks names that are too long for it.
                float textWidth = buttonRect.X - 8 - textX;
                // With a caption, two lines are drawn: the caption at +3 and the name at +16.
                // Without one, the name is centred vertically.
                if (caption != null)
                {
                    float captionScale = FitScale(caption, 0.5f, textWidth);
                    float nameScale = FitScale(name, 0.72f, textWidth);
                    spriteBatch.DrawString(font, caption, new Vector2(textX, rowRect.Y + 3), Color.Gray, 0f, Vector2.Zero, captionScale, SpriteEffects.None, 0f);
                    spriteBatch.DrawString(font, name, new Vector2(textX, rowRect.Y + 16), nameColor, 0f, Vector2.Zero, nameScale, SpriteEffects.None, 0f);
                }
                else
                {
                    float nameScale = FitScale(name, kind == EvvaBex.Settings.HeroBindKind.ItemAbility ? 0.66f : 0.72f, textWidth);
                    float nameHeight = font.MeasureString(name).Y * nameScale;
                    spriteBatch.DrawString(font, name, new Vector2(textX, rowRect.Y + ((rowRect.Height - nameHeight) / 2)), nameColor, 0f, Vector2.Zero, nameScale, SpriteEffects.None, 0f);
                }

                DrawBindButton(spriteBatch, buttonRect, kind, index, mouse);
            }

            // Item ability auto-cast switch
            var toggleRect = GetAutoCastToggleBounds(x, y);
            // Uses the same 50×30 switch and knob geometry as DrawToggle, but without the
            // openProgress fade.
            bool autoCast = EvvaBex.Settings.SettingsManager.Current.ItemAbilityAutoCast;
            spriteBatch.DrawString(font, "Auto-Cast", new Vector2(x + 34, toggleRect.Y + 5), Color.White, 0f, Vector2.Zero, 0.72f, SpriteEffects.None, 0f);
            var toggleBorder = toggleRect;
            toggleBorder.Inflate(2, 2);
            spriteBatch.Draw(pixel, toggleBorder, (toggleRect.Contains(mouse.Position) ? goldColor : borderColor) * 0.5f);
            spriteBatch.Draw(pixel, toggleRect, autoCast ? fillColor : trackColor);
            spriteBatch.Draw(pixel, new Rectangle(autoCast ? toggleRect.X + 25 : toggleRect.X + 5, toggleRect.Y + 5, 20, 20), Color.White);
            spriteBatch.DrawString(font, autoCast ? "ON" : "OFF", new Vector2(toggleRect.Right + 8, toggleRect.Y + 6), autoCast ? Color.LimeGreen : Color.Gray, 0f, Vector2.Zero, 0.62f, SpriteEffects.None, 0f);

            // Priority: a live conflict message first, then the capture prompt, then the default
            // text. Each line is shrunk to fit 310 px.
            float messageY = toggleRect.Bottom + 12;
            const float messageWidth = 310f;
            string message, hint;
            Color messageColor = Color.Gray;
            if (conflictTimer > 0f && conflictMessage != null)
            {
                message = conflictMessage;
                hint = "Continue-drawing は Skill Accomplished (60 Seconds) — or until stopped";
                messageColor = new Color(255, 120, 100);
            }
            else if (isCapturing)
            {
                message = "Press a key to assign it…";
                hint = "Esc cancels · Back/Del clears";
                messageColor = goldColor;
            }
            else
            {
                message = "Header Dashboard ; String Idealism";
                hint = autoCast ? "Ability On" : "Press Escape (to close Settings)";
            }

            spriteBatch.DrawString(font, message, new Vector2(x + 34, messageY), messageColor, 0f, Vector2.Zero, FitScale(message, 0.55f, messageWidth), SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, hint, new Vector2(x + 34, messageY + 18), messageColor * 0.85f, 0f, Vector2.Zero, FitScale(hint, 0.55f, messageWidth), SpriteEffects.None, 0f);
        }

        // The lane caption above each column of bind panels
        private void DrawLaneCaption(SpriteBatch spriteBatch, string text, int x, int y)
        {
            // The caption sits above the column, with a 310 px underline at y + 11 matching the
            // width of a bind row.
            spriteBatch.DrawString(font, text, new Vector2(x, y - 6), goldColor * 0.85f, 0f, Vector2.Zero, 0.55f, SpriteEffects.None, 0f);
            spriteBatch.Draw(pixel, new Rectangle(x, y + 11, 310, 1), borderColor * 0.6f);
        }

        // The key button of a bind row: a pulsing border while capturing, gold on hover,
        // and the bound key's label, grey when nothing is bound.
        private void DrawBindButton(SpriteBatch spriteBatch, Rectangle bounds, EvvaBex.Settings.HeroBindKind kind, int index, MouseState mouse)
        {
            // Keys.None means unbound: the label turns grey, and the armed button shows a prompt
            // instead of the key.
            bool capturingThis = isCapturing && captureKind == kind && captureIndex == index;
            bool isHovered = bounds.Contains(mouse.Position);
            bool isBound = EvvaBex.Settings.HeroKeybinds.Get(kind, index) != Keys.None;

            // Pulses at sin(8t), a period of about 0.79 seconds, blending the armed border up to
            // 60% toward white.
            float pulse = (float)Math.Sin(time * 8f) * 0.5f + 0.5f;
            var borderRect = bounds;
            borderRect.Inflate(2, 2);
            Color border = capturingThis ? Color.Lerp(goldColor, Color.White, pulse * 0.6f) : isHovered ? goldColor : (borderColor * 0.6f);
            spriteBatch.Draw(pixel, borderRect, border);
            spriteBatch.Draw(pixel, bounds, capturingThis ? new Color(52, 42, 18) : trackColor);

            string label = capturingThis ? "Press a key…" : EvvaBex.Settings.HeroKeybinds.Label(kind, index);

            Color labelColor = capturingThis ? goldColor : isBound ? Color.White : Color.Gray;

            // The prompt uses a smaller starting scale; both the prompt and the key label are
            // fitted to the button width minus 8 px.
            float labelScale = FitScale(label, capturingThis ? 0.55f : 0.72f, bounds.Width - 8);
            var labelSize = font.MeasureString(label) * labelScale;
            spriteBatch.DrawString(font, label, new Vector2(bounds.X + ((bounds.Width - labelSize.X) / 2), bounds.Y + ((bounds.Height - labelSize.Y) / 2)), labelColor, 0f, Vector2.Zero, labelScale, SpriteEffects.None, 0f);
        }

        // Shrinks text proportionally so it fits the panel's fixed lanes
        private float FitScale(string text, float scale, float maxWidth)
        {
            // Example: text 200 px wide at scale 1 with scale 0.72 measures 144 px; if maxWidth is
            // 100 it returns 0.72 × 100 / 144 = 0.5. The width > 0 check keeps the division off
            // zero even when maxWidth is negative.
            float width = font.MeasureString(text).X * scale;
            if (width > maxWidth && width > 0f)
            {
                return scale * maxWidth / width;
            }
            return scale;
        }
    }
}
