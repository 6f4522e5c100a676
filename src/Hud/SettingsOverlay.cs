/*
 * A modal settings panel with five tabs of sliders and toggles, each bound to a field of
 * SettingsManager.Current. Open rebuilds the item lists from the current settings. Each item
 * carries a callback that writes its new value back through SettingsManager.UpdateSetting. Each
 * frame, Update hit-tests a fixed 700 by 550 layout (tabs, wheel scrolling, slider tracks, toggle
 * switches and the Apply, Reset and Back buttons), and Draw renders that same layout. The two
 * share the current tab, scroll offset, fade level and drag state. Apply saves and applies the
 * settings, Reset restores defaults and rebuilds the items, and Back or Escape save, close and
 * then invoke CloseCallback.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using EvvaBex.Settings;
using Core;
using Effects2;
using App.Rendering;
using App.Strings;

namespace Hud;

/// <summary>
/// Update and Draw both return at once while the overlay is closed, so the owner can call them
/// every frame.
/// </summary>
public class SettingsOverlay
{
    private readonly SpriteFont _font;
    private readonly Texture2D _pixel;
    /// <summary>
    /// Gates both Update and Draw; Open sets it and Close clears it.
    /// </summary>
    private bool _isOpen = false;
    /// <summary>
    /// Rises from 0 to 1 in Update at 4 per second, so the fade-in lasts a quarter second. Draw
    /// multiplies every color by it and also scales the panel height with it.
    /// </summary>
    private float _fadeAlpha = 0f;
    /// <summary>
    /// Pixels the row list is shifted upward. The wheel handler keeps it within 0.._maxScroll, and
    /// it is reset to 0 on Open and on every tab change.
    /// </summary>
    private float _scrollOffset = 0f;
    /// <summary>
    /// Recomputed at the end of every Update as rows * 60 - 350, floored at 0. Example: the Display
    /// tab has 9 rows, giving 540 - 350 = 190. Audio, Camera and Accessibility have 5 rows or fewer
    /// and get 0.
    /// </summary>
    private float _maxScroll = 0f;
    
    // Tab system
    private enum SettingsTab
    {
        /// <summary>
        /// The numeric values matter. Update and Draw cast the loop counter 0..4 to this enum and
        /// index the tab name array with it, so this order must match the tab strip and the
        /// tabNames array in Draw.
        /// </summary>
        Audio = 0,
        Display = 1,
        Camera = 2,
        Interface = 3,
        Accessibility = 4
    }
    
    private SettingsTab _currentTab = SettingsTab.Audio;
    
    // Cyber-occult colors
    private readonly Color _midnightBlack = new Color(12, 10, 22);
    private readonly Color _voidPurple = new Color(138, 43, 226);
    private readonly Color _glowGold = new Color(255, 215, 0);
    private readonly Color _accentCyan = new Color(180, 100, 255);
    private readonly Color _panelDark = new Color(22, 18, 35);
    /// <summary>
    /// _sliderTrack and _sliderFill also serve as the off and on backgrounds of the toggle
    /// switches.
    /// </summary>
    private readonly Color _sliderTrack = new Color(40, 35, 60);
    private readonly Color _sliderFill = new Color(138, 43, 226);
    
    // Input states
    private int _hoveredControlIndex = -1;
    /// <summary>
    /// True while a slider drag is in progress. _draggedIndex holds that slider's row index on the
    /// current tab. Sliders are laid out before toggles, so the row index equals the slider's
    /// position among the tab's sliders.
    /// </summary>
    private bool _isDragging = false;
    private int _draggedIndex = -1;
    
    // Settings items
    private List<SliderItem> _sliders = new();
    /// <summary>
    /// RefreshControls rebuilds both lists from scratch. Each item keeps its own copy of the value
    /// it shows, and Tab decides which page lists it.
    /// </summary>
    private List<ToggleItem> _toggles = new();
    
    // Animation
    private float _elapsedTime = 0f;
    
    public bool IsOpen => _isOpen;
    
    /// <summary>
    /// The pixel texture is stretched over every filled rectangle and tinted by the draw color; the
    /// font is used for every label.
    /// </summary>
    public SettingsOverlay(SpriteFont font, Texture2D pixel)
    {
        _font = font;
        _pixel = pixel;
        InitializeControls();
    }
    
    private void InitializeControls()
    {
    }
    
    /// <summary>
    /// Rebuilds the items so the controls show SettingsManager.Current as it is at open time. The
    /// fade restarts from 0, and the view returns to the Audio tab, scrolled to the top.
    /// </summary>
    public void Open()
    {
        _isOpen = true;
        _fadeAlpha = 0f;
        _scrollOffset = 0f;
        _currentTab = SettingsTab.Audio;
        RefreshControls();
    }
    
    /// <summary>
    /// Only hides the overlay. Saving and CloseCallback are handled by the Back button and the
    /// Escape handler in Update.
    /// </summary>
    public void Close()
    {
        _isOpen = false;
    }
    
    /// <summary>
    /// Within each tab the Add order sets the on-screen order, but Update and Draw place all of a
    /// tab's sliders before its toggles, whatever order they are added in here. Save is called only
    /// on Apply, Back and Escape, not from these callbacks.
    /// </summary>
    private void RefreshControls()
    {
        // Each item's initial value is read from this settings object at construction time.
        var settings = SettingsManager.Current;
        _sliders.Clear();
        _toggles.Clear();
        
        // Audio Tab
        _sliders.Add(new SliderItem(
            StringTable.masterVolume(),
            settings.MasterVolume,
            0f, 1f,
            SettingsTab.Audio,
            v => SettingsManager.UpdateSetting(s => s.MasterVolume = v, false)
        ));
        _sliders.Add(new SliderItem(
            StringTable.musicVolume(),
            settings.MusicVolume,
            0f, 1f,
            SettingsTab.Audio,
            v => SettingsManager.UpdateSetting(s => s.MusicVolume = v, false)
        ));
        _sliders.Add(new SliderItem(
            StringTable.sfxVolume(),
            settings.SfxVolume,
            0f, 1f,
            SettingsTab.Audio,
            v => SettingsManager.UpdateSetting(s => s.SfxVolume = v, false)
        ));
        
        _toggles.Add(new ToggleItem(
            StringTable.muteMusic(),
            settings.IsMusicMuted,
            SettingsTab.Audio,
            v => SettingsManager.UpdateSetting(s => s.IsMusicMuted = v, false)
        ));
        _toggles.Add(new ToggleItem(
            StringTable.muteSfx(),
            settings.IsSfxMuted,
            SettingsTab.Audio,
            v => SettingsManager.UpdateSetting(s => s.IsSfxMuted = v, false)
        ));
        
        // Display Tab
        _toggles.Add(new ToggleItem(
            StringTable.fullscreen(),
            settings.IsFullscreen,
            SettingsTab.Display,
            v => SettingsManager.UpdateSetting(s => s.IsFullscreen = v, false)
        ));
        _toggles.Add(new ToggleItem(
            StringTable.showFps(),
            settings.ShowFps,
            SettingsTab.Display,
            v => SettingsManager.UpdateSetting(s => s.ShowFps = v, false)
        ));
        _toggles.Add(new ToggleItem(
            StringTable.vsync(),
            settings.VSync,
            SettingsTab.Display,
            v => SettingsManager.UpdateSetting(s => s.VSync = v, false)
        ));
        _toggles.Add(new ToggleItem(
            StringTable.bloomEffect(),
            settings.BloomEnabled,
            SettingsTab.Display,
            v => SettingsManager.UpdateSetting(s => s.BloomEnabled = v, false)
        ));
        _toggles.Add(new ToggleItem(
            StringTable.dynamicLighting(),
            settings.DynamicLighting,
            SettingsTab.Display,
            v => SettingsManager.UpdateSetting(s => s.DynamicLighting = v, false)
        ));
        _toggles.Add(new ToggleItem(
            StringTable.colorGrading(),
            settings.ColorGradingEnabled,
            SettingsTab.Display,
            v => SettingsManager.UpdateSetting(s => s.ColorGradingEnabled = v, false)
        ));
        _toggles.Add(new ToggleItem(
            StringTable.terrainRelief(),
            settings.TerrainReliefEnabled,
            SettingsTab.Display,
            v => SettingsManager.UpdateSetting(s => s.TerrainReliefEnabled = v, false)
        ));
        // The callback stores the value as an int, truncating it, while the item keeps the float.
        // Example: a cursor at the track midpoint gives 30 + 0.5 * 114 = 87.
        _sliders.Add(new SliderItem(
            StringTable.targetFrameRate(),
            settings.TargetFrameRate,
            30f, 144f,
            SettingsTab.Display,
            v => SettingsManager.UpdateSetting(s => s.TargetFrameRate = (int)v, false),
            isInteger: true
        ));
        _sliders.Add(new SliderItem(
            StringTable.uiScale(),
            settings.UiScale,
            0.5f, 2f,
            SettingsTab.Display,
            v => SettingsManager.UpdateSetting(s => s.UiScale = v, false)
        ));
        
        // Camera Tab
        _sliders.Add(new SliderItem(
            StringTable.startingZoom(),
            settings.StartingZoom,
            0.5f, 2f,
            SettingsTab.Camera,
            v => SettingsManager.UpdateSetting(s => s.StartingZoom = v, false)
        ));
        _sliders.Add(new SliderItem(
            StringTable.minZoom(),
            settings.MinZoom,
            0.25f, 1f,
            SettingsTab.Camera,
            v => SettingsManager.UpdateSetting(s => s.MinZoom = v, false)
        ));
        _sliders.Add(new SliderItem(
            StringTable.maxZoom(),
            settings.MaxZoom,
            1f, 3f,
            SettingsTab.Camera,
            v => SettingsManager.UpdateSetting(s => s.MaxZoom = v, false)
        ));
        _sliders.Add(new SliderItem(
            StringTable.zoomSpeed(),
            settings.ZoomSpeed,
            0.01f, 0.5f,
            SettingsTab.Camera,
            v => SettingsManager.UpdateSetting(s => s.ZoomSpeed = v, false)
        ));
        
        // Interface Tab
        _toggles.Add(new ToggleItem(
            StringTable.showDamageNumbers(),
            settings.ShowDamageNumbers,
            SettingsTab.Interface,
            v => SettingsManager.UpdateSetting(s => s.ShowDamageNumbers = v, false)
        ));
        _toggles.Add(new ToggleItem(
            StringTable.showHealthBars(),
            settings.ShowHealthBars,
            SettingsTab.Interface,
            v => SettingsManager.UpdateSetting(s => s.ShowHealthBars = v, false)
        ));
        _toggles.Add(new ToggleItem(
            StringTable.showMinimap(),
            settings.ShowMinimap,
            SettingsTab.Interface,
            v => SettingsManager.UpdateSetting(s => s.ShowMinimap = v, false)
        ));
        _toggles.Add(new ToggleItem(
            StringTable.showTooltips(),
            settings.ShowTooltips,
            SettingsTab.Interface,
            v => SettingsManager.UpdateSetting(s => s.ShowTooltips = v, false)
        ));
        _toggles.Add(new ToggleItem(
            StringTable.towerInfoPopup(),
            settings.TowerInfoPopup,
            SettingsTab.Interface,
            v => SettingsManager.UpdateSetting(s => s.TowerInfoPopup = v, false)
        ));
        _toggles.Add(new ToggleItem(
            StringTable.autoStartWaves(),
            settings.AutoStartWaves,
            SettingsTab.Interface,
            v => SettingsManager.UpdateSetting(s => s.AutoStartWaves = v, false)
        ));
        
        _sliders.Add(new SliderItem(
            StringTable.minimapScale(),
            settings.MinimapScale,
            0.5f, 2f,
            SettingsTab.Interface,
            v => SettingsManager.UpdateSetting(s => s.MinimapScale = v, false)
        ));
        
        // Accessibility Tab
        _toggles.Add(new ToggleItem(
            StringTable.reducedMotion(),
            settings.ReducedMotion,
            SettingsTab.Accessibility,
            v => SettingsManager.UpdateSetting(s => s.ReducedMotion = v, false)
        ));
        _toggles.Add(new ToggleItem(
            StringTable.highContrastMode(),
            settings.HighContrastMode,
            SettingsTab.Accessibility,
            v => SettingsManager.UpdateSetting(s => s.HighContrastMode = v, false)
        ));
        _sliders.Add(new SliderItem(
            StringTable.screenShakeIntensity(),
            settings.ScreenShakeIntensity,
            0f, 2f,
            SettingsTab.Accessibility,
            v => SettingsManager.UpdateSetting(s => s.ScreenShakeIntensity = v, false)
        ));
    }
    
    /// <summary>
    /// The previous mouse state lets clicks fire only on the press edge, pressed now and released
    /// last frame, so a held button activates a tab, toggle or button just once. Slider tracks
    /// differ: they respond on every frame the button is held.
    /// </summary>
    public void Update(GameTime gameTime, MouseState mouseState, MouseState prevMouseState, KeyboardState keyboardState)
    {
        if (!_isOpen) return;
        
        float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
        _elapsedTime += deltaTime;
        
        // Animate in
        if (_fadeAlpha < 1f)
        {
            // Example: at 60 frames per second each step adds about 0.067, reaching 1 after 15
            // frames.
            _fadeAlpha = Math.Min(1f, _fadeAlpha + deltaTime * 4f);
        }
        
        // The layout is recomputed each frame from the live screen size. These offsets must stay
        // equal to the ones in Draw, or clicks land beside what is drawn.
        int screenWidth = GameSession.GetInstance().ScreenWidth;
        int screenHeight = GameSession.GetInstance().ScreenHeight;
        
        // Panel dimensions
        int panelWidth = 700;
        int panelHeight = 550;
        int panelX = (screenWidth - panelWidth) / 2;
        int panelY = (screenHeight - panelHeight) / 2;
        
        Rectangle panelBounds = new Rectangle(panelX, panelY, panelWidth, panelHeight);
        
        // Handle mouse wheel scrolling
        int scrollDelta = mouseState.ScrollWheelValue - prevMouseState.ScrollWheelValue;
        // ScrollWheelValue is cumulative, so the difference from last frame is this frame's wheel
        // movement. A positive delta (wheel up) lowers the offset toward 0. A delta of 120 moves
        // the list by 36 px.
        if (panelBounds.Contains(mouseState.Position) && scrollDelta != 0)
        {
            _scrollOffset = Math.Clamp(_scrollOffset - scrollDelta * 0.3f, 0f, _maxScroll);
        }
        
        // Tab buttons - clickable
        int tabWidth = panelWidth / 5;
        // Five 140 px tabs span the full panel width, 50 px below the panel top.
        int tabY = panelY + 50;
        for (int i = 0; i < 5; i++)
        {
            Rectangle tabRect = new Rectangle(panelX + (i * tabWidth), tabY, tabWidth, 40);
            if (tabRect.Contains(mouseState.Position) && mouseState.LeftButton == ButtonState.Pressed && prevMouseState.LeftButton == ButtonState.Released)
            {
                // Resets the scroll for the new tab; _maxScroll is recomputed for it further down
                // in this same call.
                _currentTab = (SettingsTab)i;
                _scrollOffset = 0f;
                AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5000f);
            }
        }
        
        // Content area
        int contentStartY = tabY + 60;
        // The visible row band is 350 px tall and starts 110 px below the panel top, leaving room
        // for the title, the tabs and the button strip.
        int contentHeight = panelHeight - 200;
        
        // index runs on through both loops, so the toggles follow the tab's sliders, 60 px per
        // row.
        int index = 0;
        
        // Update sliders for current tab
        foreach (var slider in _sliders.Where(s => s.Tab == _currentTab))
        {
            // Example: the third row (index 2) with a scroll of 30 sits at contentStartY + 90.
            int controlY = contentStartY + index * 60 - (int)_scrollOffset;
            
            // Skip if out of bounds
            if (controlY < contentStartY - 60 || controlY > contentStartY + contentHeight)
            {
                // Skipped rows still advance index so later rows keep their places. Rows up to 60
                // px above the band are still processed, so a row partly scrolled out remains
                // active.
                index++;
                continue;
            }
            
            // The 250 px offset equals the row start (x + 30) plus the 220 px track offset in
            // DrawSlider, so this hit box is exactly the drawn 350 by 20 track.
            Rectangle sliderTrack = new Rectangle(panelX + 250, controlY + 20, 350, 20);
            
            if (sliderTrack.Contains(mouseState.Position) && mouseState.LeftButton == ButtonState.Pressed)
            {
                // A press anywhere on the track jumps the value to that point and starts a drag on
                // this row.
                _isDragging = true;
                _draggedIndex = index;
                
                // Update slider value
                float newValue = (float)(mouseState.X - sliderTrack.X) / sliderTrack.Width;
                newValue = Math.Clamp(newValue, 0f, 1f);
                slider.Value = slider.MinValue + (newValue * (slider.MaxValue - slider.MinValue));
                slider.OnChanged?.Invoke(slider.Value);
            }
            
            // During a drag the value follows the cursor even off the track, because only the
            // button state is checked here; the clamp pins it to either end. Releasing the button
            // ends the drag.
            if (_isDragging && _draggedIndex == index)
            {
                if (mouseState.LeftButton == ButtonState.Pressed)
                {
                    float newValue = (float)(mouseState.X - sliderTrack.X) / sliderTrack.Width;
                    newValue = Math.Clamp(newValue, 0f, 1f);
                    slider.Value = slider.MinValue + (newValue * (slider.MaxValue - slider.MinValue));
                    slider.OnChanged?.Invoke(slider.Value);
                }
                else
                {
                    _isDragging = false;
                    _draggedIndex = -1;
                }
            }
            
            index++;
        }
        
        // Update toggles for current tab
        foreach (var toggle in _toggles.Where(t => t.Tab == _currentTab))
        {
            int controlY = contentStartY + index * 60 - (int)_scrollOffset;
            
            // Skip if out of bounds
            if (controlY < contentStartY - 60 || controlY > contentStartY + contentHeight)
            {
                index++;
                continue;
            }
            
            // Same 550 px offset as the switch in DrawToggle (row start 30 plus 520), 50 by 30 px.
            Rectangle toggleRect = new Rectangle(panelX + 550, controlY + 15, 50, 30);
            
            // Besides the press edge, the cursor must lie inside the row band. A switch drawn
            // partly over the tab strip or the buttons therefore only reacts to its part inside
            // the band.
            if (toggleRect.Contains(mouseState.Position) && mouseState.Y >= contentStartY && mouseState.Y < contentStartY + contentHeight && mouseState.LeftButton == ButtonState.Pressed && prevMouseState.LeftButton == ButtonState.Released)
            {
                // The item is flipped before the callback, so the callback and the next Draw both
                // see the new state.
                toggle.IsOn = !toggle.IsOn;
                toggle.OnChanged?.Invoke(toggle.IsOn);
                AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 0.8f, null, null, 5000f);
            }
            
            index++;
        }
        
        // Calculate max scroll
        _maxScroll = Math.Max(0, index * 60 - contentHeight);
        
        // Buttons at bottom
        int buttonY = panelY + panelHeight - 70;
        // Three 150 px buttons with 20 px gaps span 490 px. Starting them 105 px into the panel
        // centres them, and their bottom sits 20 px above the panel's bottom. Draw builds the same
        // three rectangles.
        int buttonWidth = 150;
        int buttonHeight = 50;
        int buttonSpacing = 20;
        int totalButtonWidth = (buttonWidth * 3) + (buttonSpacing * 2);
        int buttonStartX = panelX + (panelWidth - totalButtonWidth) / 2;
        
        // Apply button
        Rectangle applyButton = new Rectangle(buttonStartX, buttonY, buttonWidth, buttonHeight);
        // Saves, then applies the settings; the overlay stays open.
        if (applyButton.Contains(mouseState.Position) && mouseState.LeftButton == ButtonState.Pressed && prevMouseState.LeftButton == ButtonState.Released)
        {
            SettingsManager.Save();
            SettingsManager.ApplySettings();
            AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5000f);
        }
        
        // Reset button
        Rectangle resetButton = new Rectangle(buttonStartX + buttonWidth + buttonSpacing, buttonY, buttonWidth, buttonHeight);
        if (resetButton.Contains(mouseState.Position) && mouseState.LeftButton == ButtonState.Pressed && prevMouseState.LeftButton == ButtonState.Released)
        {
            // RefreshControls must follow the reset, or the items would keep the values they
            // copied before it.
            SettingsManager.ResetToDefaults();
            RefreshControls();
            AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5000f);
        }
        
        // Back button
        Rectangle backButton = new Rectangle(buttonStartX + (buttonWidth + buttonSpacing) * 2, buttonY, buttonWidth, buttonHeight);
        if (backButton.Contains(mouseState.Position) && mouseState.LeftButton == ButtonState.Pressed && prevMouseState.LeftButton == ButtonState.Released)
        {
            // Saves before closing, then notifies the owner through CloseCallback.
            SettingsManager.Save();
            Close();
            CloseCallback?.Invoke();
            AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5000f);
        }
        
        // ESC to close
        if (keyboardState.IsKeyDown(Keys.Escape) && GameSession.GetInstance().previousKeyboard.IsKeyUp(Keys.Escape))
        {
            // Same save, close and callback sequence as Back, but without a sound. The key is
            // edge-detected against GameSession's stored previous keyboard state, so one press
            // closes the overlay once.
            SettingsManager.Save();
            Close();
            CloseCallback?.Invoke();
        }
    }
    
    /// <summary>
    /// Draws the layout that Update hit-tests, but takes the screen size as parameters. Every color
    /// is multiplied by _fadeAlpha; in XNA, Color * float scales all four channels, so the whole
    /// panel fades together.
    /// </summary>
    public void Draw(SpriteBatch spriteBatch, int screenWidth, int screenHeight)
    {
        if (!_isOpen) return;

        // Darken background
        spriteBatch.Draw(_pixel, new Rectangle(0, 0, screenWidth, screenHeight), 
            Color.Black * (0.7f * _fadeAlpha));
        
        // Panel
        int panelWidth = 700;
        int panelHeight = 550;
        int panelX = (screenWidth - panelWidth) / 2;
        // While fading in, the panel grows from its vertical centre. At alpha 0.5 it is 275 px
        // tall and its top is about 137 px below its final position. Tabs, rows and buttons are
        // placed from this panelY, so they slide into place with it.
        int panelY = (screenHeight - (int)(panelHeight * _fadeAlpha)) / 2;
        Rectangle panelBounds = new Rectangle(panelX, panelY, panelWidth, (int)(panelHeight * _fadeAlpha));
        
        // Below 0.1 alpha only the darkened backdrop has been drawn.
        if (_fadeAlpha < 0.1f) return;
        
        // Cyber-occult glow
        float pulse = (float)Math.Sin(_elapsedTime * 2f) * 0.5f + 0.5f;
        // pulse swings between 0 and 1 with a period of π seconds, so glowAlpha varies between
        // 0.15 and 0.25.
        float glowAlpha = 0.15f + pulse * 0.1f;
        
        // Outer glow layers
        Rectangle glowOuter = panelBounds;
        // Three nested purple layers extend 12, 6 and 3 px beyond the panel and are drawn
        // outermost first. The main panel then covers their centres, leaving a graded border.
        glowOuter.Inflate(12, 12);
        spriteBatch.Draw(_pixel, glowOuter, _voidPurple * (glowAlpha * _fadeAlpha));
        
        glowOuter = panelBounds;
        glowOuter.Inflate(6, 6);
        spriteBatch.Draw(_pixel, glowOuter, _voidPurple * (glowAlpha * 1.5f * _fadeAlpha));
        
        Rectangle glowInner = panelBounds;
        glowInner.Inflate(3, 3);
        spriteBatch.Draw(_pixel, glowInner, _voidPurple * (0.8f * _fadeAlpha));
        
        // Main panel
        spriteBatch.Draw(_pixel, panelBounds, _midnightBlack * (0.98f * _fadeAlpha));
        
        // Top accent
        Rectangle topAccent = new Rectangle(panelBounds.X + 2, panelBounds.Y + 2, panelBounds.Width - 4, 4);
        spriteBatch.Draw(_pixel, topAccent, _glowGold * (0.3f * _fadeAlpha));
        
        // Corner accents
        DrawCornerAccents(spriteBatch, panelBounds, _fadeAlpha);
        
        // Title
        string title = StringTable.Title();
        // Centred horizontally. A black copy offset 2 px down and right is drawn first as a shadow
        // beneath the gold text.
        Vector2 titleSize = _font.MeasureString(title);
        Vector2 titlePos = new Vector2(panelX + (panelWidth - titleSize.X) / 2, panelY + 15);
        
        spriteBatch.DrawString(_font, title, titlePos + new Vector2(2, 2), Color.Black * (0.6f * _fadeAlpha));
        spriteBatch.DrawString(_font, title, titlePos, _glowGold * _fadeAlpha);
        
        // Tab buttons
        string[] tabNames = { StringTable.tabAudio(), StringTable.tabDisplay(), StringTable.tabCamera(), StringTable.tabInterface(), StringTable.tabAccessibility() };
        int tabWidth = panelWidth / 5;
        int tabY = panelY + 50;
        
        // Hover effects read the mouse from ScaledMouse, not from the state that was passed to
        // Update.
        MouseState mouseState = ScaledMouse.GetScaledState();
        
        for (int i = 0; i < 5; i++)
        {
            Rectangle tabRect = new Rectangle(panelX + (i * tabWidth), tabY, tabWidth, 40);
            bool isSelected = (int)_currentTab == i;
            bool isHovered = tabRect.Contains(mouseState.Position);
            
            Color tabColor = isSelected ? _panelDark : _midnightBlack;
            if (isHovered && !isSelected)
                tabColor = Color.Lerp(_midnightBlack, _panelDark, 0.5f);
            
            spriteBatch.Draw(_pixel, tabRect, tabColor * _fadeAlpha);
            if (isSelected)
            {
                spriteBatch.Draw(_pixel, new Rectangle(tabRect.X, tabRect.Bottom - 3, tabRect.Width, 3), 
                    _glowGold * _fadeAlpha);
            }
            
            // Tab labels are drawn at 0.8 scale, so the measured size is scaled by the same factor
            // before centring in the 140 by 40 tab.
            Vector2 tabTextSize = _font.MeasureString(tabNames[i]) * 0.8f;
            Vector2 tabTextPos = new Vector2(
                tabRect.X + (tabRect.Width - tabTextSize.X) / 2,
                tabRect.Y + (tabRect.Height - tabTextSize.Y) / 2
            );
            
            Color tabTextColor = isSelected ? _glowGold : (isHovered ? _accentCyan : Color.Gray);
            spriteBatch.DrawString(_font, tabNames[i], tabTextPos, tabTextColor * _fadeAlpha, 0f, 
                Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
        }
        
        // Content area
        int contentStartY = tabY + 60;
        int contentHeight = panelHeight - 200;
        
        int index = 0;
        
        // Draw sliders for current tab
        foreach (var slider in _sliders.Where(s => s.Tab == _currentTab))
        {
            // Same row placement and skip rule as in Update, so drawn rows line up with their hit
            // boxes.
            int controlY = contentStartY + index * 60 - (int)_scrollOffset;
            
            if (controlY < contentStartY - 60 || controlY > contentStartY + contentHeight)
            {
                index++;
                continue;
            }
            
            DrawSlider(spriteBatch, panelX + 30, controlY, slider, mouseState);
            index++;
        }
        
        // Draw toggles for current tab
        foreach (var toggle in _toggles.Where(t => t.Tab == _currentTab))
        {
            int controlY = contentStartY + index * 60 - (int)_scrollOffset;
            
            if (controlY < contentStartY - 60 || controlY > contentStartY + contentHeight)
            {
                index++;
                continue;
            }
            
            DrawToggle(spriteBatch, panelX + 30, controlY, toggle, mouseState);
            index++;
        }
        
        // Buttons at bottom
        int buttonY = panelY + panelHeight - 70;
        int buttonWidth = 150;
        int buttonHeight = 50;
        int buttonSpacing = 20;
        int totalButtonWidth = (buttonWidth * 3) + (buttonSpacing * 2);
        int buttonStartX = panelX + (panelWidth - totalButtonWidth) / 2;
        
        DrawButton(spriteBatch, new Rectangle(buttonStartX, buttonY, buttonWidth, buttonHeight),
            StringTable.apply(), mouseState);
        DrawButton(spriteBatch, new Rectangle(buttonStartX + buttonWidth + buttonSpacing, buttonY, buttonWidth, buttonHeight),
            StringTable.reset(), mouseState);
        DrawButton(spriteBatch, new Rectangle(buttonStartX + (buttonWidth + buttonSpacing) * 2, buttonY, buttonWidth, buttonHeight),
            StringTable.goBack(), mouseState);
    }
    
    /// <summary>
    /// Row layout: the label sits at x, the track 220 px to the right at y + 20, and the value text
    /// 15 px past the track's end.
    /// </summary>
    private void DrawSlider(SpriteBatch spriteBatch, int x, int y, SliderItem slider, MouseState mouseState)
    {
        // Label
        spriteBatch.DrawString(_font, slider.Label, new Vector2(x, y + 15), Color.White * _fadeAlpha, 0f, 
            Vector2.Zero, 0.85f, SpriteEffects.None, 0f);
        
        int sliderX = x + 220;
        int sliderWidth = 350;
        int sliderHeight = 20;
        
        // Track
        Rectangle track = new Rectangle(sliderX, y + 20, sliderWidth, sliderHeight);
        Rectangle trackGlow = track;
        trackGlow.Inflate(2, 2);
        spriteBatch.Draw(_pixel, trackGlow, _voidPurple * (0.5f * _fadeAlpha));
        spriteBatch.Draw(_pixel, track, _sliderTrack * _fadeAlpha);
        
        // Fill
        float fillPercent = (slider.Value - slider.MinValue) / (slider.MaxValue - slider.MinValue);
        // Inverts the mapping used in Update. Example: a UI scale of 1.25 in 0.5–2 gives 0.5, a
        // 175 px fill, and a handle starting at 165 px.
        int fillWidth = (int)(sliderWidth * fillPercent);
        Rectangle fill = new Rectangle(sliderX, y + 20, fillWidth, sliderHeight);
        spriteBatch.Draw(_pixel, fill, _sliderFill * _fadeAlpha);
        
        // Handle
        int handleX = sliderX + fillWidth - 10;
        // The 20 px handle is centred on the end of the fill and overhangs the track by 5 px above
        // and below.
        Rectangle handle = new Rectangle(handleX, y + 15, 20, 30);
        // Highlighted while the cursor is on the handle or anywhere on the track, which is the
        // area that responds to presses.
        bool isHandleHovered = handle.Contains(mouseState.Position) || track.Contains(mouseState.Position);
        spriteBatch.Draw(_pixel, handle, (isHandleHovered ? _glowGold : _accentCyan) * _fadeAlpha);
        
        // Value text
        string valueText = slider.IsInteger ? ((int)slider.Value).ToString() : slider.Value.ToString(StringTable.valueFormat());
        // Integer sliders show their value truncated, matching the int cast in the frame-rate
        // callback; other sliders use the format string from StringTable.
        spriteBatch.DrawString(_font, valueText, new Vector2(sliderX + sliderWidth + 15, y + 18), 
            _glowGold * _fadeAlpha, 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0f);
    }
    
    /// <summary>
    /// The switch starts 520 px right of the row start, matching the hit box in Update, and the
    /// status text follows 10 px after the switch.
    /// </summary>
    private void DrawToggle(SpriteBatch spriteBatch, int x, int y, ToggleItem toggle, MouseState mouseState)
    {
        // Label
        spriteBatch.DrawString(_font, toggle.Label, new Vector2(x, y + 15), Color.White * _fadeAlpha, 0f, 
            Vector2.Zero, 0.85f, SpriteEffects.None, 0f);
        
        int toggleX = x + 520;
        Rectangle toggleRect = new Rectangle(toggleX, y + 15, 50, 30);
        Rectangle toggleRectGlow = toggleRect;
        toggleRectGlow.Inflate(2, 2);
        
        bool isHovered = toggleRect.Contains(mouseState.Position);
        Color bgColor = toggle.IsOn ? _sliderFill : _sliderTrack;
        
        spriteBatch.Draw(_pixel, toggleRectGlow, (isHovered ? _glowGold : _voidPurple) * (0.5f * _fadeAlpha));
        spriteBatch.Draw(_pixel, toggleRect, bgColor * _fadeAlpha);
        
        // Knob
        int knobX = toggle.IsOn ? toggleX + 25 : toggleX + 5;
        // The 20 px knob leaves 5 px margins inside the 50 px switch: left when off, right when
        // on.
        Rectangle knob = new Rectangle(knobX, y + 20, 20, 20);
        spriteBatch.Draw(_pixel, knob, Color.White * _fadeAlpha);
        
        // Status text
        string statusText = toggle.IsOn ? StringTable.enabled() : StringTable.disabled();
        Color statusColor = toggle.IsOn ? Color.LimeGreen : Color.Gray;
        spriteBatch.DrawString(_font, statusText, new Vector2(toggleX + 60, y + 18), 
            statusColor * _fadeAlpha, 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0f);
    }
    
    /// <summary>
    /// On hover, the border and text turn gold, the background lightens, and a glow is added. The
    /// glow pulses between 0.2 and 0.3 alpha, twice as fast as the panel glow.
    /// </summary>
    private void DrawButton(SpriteBatch spriteBatch, Rectangle bounds, string text, MouseState mouseState)
    {
        bool isHovered = bounds.Contains(mouseState.Position);
        
        // Glow
        if (isHovered)
        {
            float pulse = (float)Math.Sin(_elapsedTime * 4f) * 0.5f + 0.5f;
            Rectangle glow = bounds;
            glow.Inflate(6, 6);
            spriteBatch.Draw(_pixel, glow, _glowGold * (0.2f + pulse * 0.1f) * _fadeAlpha);
        }
        
        // Border
        Rectangle border = bounds;
        border.Inflate(2, 2);
        spriteBatch.Draw(_pixel, border, (isHovered ? _glowGold : _voidPurple) * (0.7f * _fadeAlpha));
        
        // Button background
        Color bgColor = isHovered ? new Color(30, 25, 50) : _midnightBlack;
        spriteBatch.Draw(_pixel, bounds, bgColor * _fadeAlpha);
        
        // Text
        Vector2 textSize = _font.MeasureString(text) * 0.9f;
        Vector2 textPos = new Vector2(
            bounds.X + (bounds.Width - textSize.X) / 2,
            bounds.Y + (bounds.Height - textSize.Y) / 2
        );
        
        Color textColor = isHovered ? _glowGold : _accentCyan;
        spriteBatch.DrawString(_font, text, textPos, textColor * _fadeAlpha, 0f, 
            Vector2.Zero, 0.9f, SpriteEffects.None, 0f);
    }
    
    /// <summary>
    /// Draws an L-shaped bracket inside each panel corner, each arm 16 px long and 2 px thick.
    /// </summary>
    private void DrawCornerAccents(SpriteBatch spriteBatch, Rectangle panel, float alpha)
    {
        int cornerSize = 16;
        int thickness = 2;
        Color accentColor = _glowGold * (0.9f * alpha);

        // Top-left
        spriteBatch.Draw(_pixel, new Rectangle(panel.X, panel.Y, cornerSize, thickness), accentColor);
        spriteBatch.Draw(_pixel, new Rectangle(panel.X, panel.Y, thickness, cornerSize), accentColor);
        
        // Top-right
        spriteBatch.Draw(_pixel, new Rectangle(panel.Right - cornerSize, panel.Y, cornerSize, thickness), accentColor);
        spriteBatch.Draw(_pixel, new Rectangle(panel.Right - thickness, panel.Y, thickness, cornerSize), accentColor);
        
        // Bottom-left
        spriteBatch.Draw(_pixel, new Rectangle(panel.X, panel.Bottom - thickness, cornerSize, thickness), accentColor);
        spriteBatch.Draw(_pixel, new Rectangle(panel.X, panel.Bottom - cornerSize, thickness, cornerSize), accentColor);
        
        // Bottom-right
        spriteBatch.Draw(_pixel, new Rectangle(panel.Right - cornerSize, panel.Bottom - thickness, cornerSize, thickness), accentColor);
        spriteBatch.Draw(_pixel, new Rectangle(panel.Right - thickness, panel.Bottom - cornerSize, thickness, cornerSize), accentColor);
    }
    
    /// <summary>
    /// Mutable row state: Value follows the handle, and each change is passed to OnChanged.
    /// MinValue and MaxValue fix the track mapping and must differ, since DrawSlider divides by
    /// their difference.
    /// </summary>
    private class SliderItem
    {
        public string Label;
        public float Value;
        public float MinValue;
        public float MaxValue;
        public SettingsTab Tab;
        public Action<float>? OnChanged;
        public bool IsInteger;
        
        public SliderItem(string label, float value, float min, float max, SettingsTab tab, 
            Action<float>? onChanged, bool isInteger = false)
        {
            Label = label;
            Value = value;
            MinValue = min;
            MaxValue = max;
            Tab = tab;
            OnChanged = onChanged;
            IsInteger = isInteger;
        }
    }
    
    /// <summary>
    /// IsOn is flipped by Update and then passed to OnChanged; Tab selects the page that shows the
    /// item.
    /// </summary>
    private class ToggleItem
    {
        public string Label;
        public bool IsOn;
        public SettingsTab Tab;
        public Action<bool>? OnChanged;
        
        public ToggleItem(string label, bool isOn, SettingsTab tab, Action<bool>? onChanged)
        {
            Label = label;
            IsOn = isOn;
            Tab = tab;
            OnChanged = onChanged;
        }
    }
    
    /// <summary>
    /// Invoked after Close when the overlay is left with Back or Escape, not when Close is called
    /// directly.
    /// </summary>
    public Action? CloseCallback;
    public Action? ApplyCallback;
}
