/*
 * Runs a modal map-selection overlay with three views that share one panel: a main view, an editor
 * submenu and a scrollable list of saved maps. The flags showingMapList and showingEditorMenu pick
 * the view, and the caller passes the result back through public callbacks. Show resets state,
 * takes a fresh snapshot of saved maps and lays out the panel. Each frame, Update eases the
 * fade-in, recomputes the layout from the current screen size, then handles keyboard and mouse
 * input, and Draw paints whatever view is current. After any view change, waitForRelease blocks
 * clicks until the left mouse button has been released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using App.Rendering;
using App.Strings;
using Core;
using EvvaBex.MapEditor;
using EvvaBex.Settings;

namespace Menus;

internal class MapSelectMenu {
    public MapSelectMenu() {
        // Every solid rectangle, glow and border below is this texture stretched to the target
        // bounds and tinted with a colour.
        this.pixel = GameSession.GetInstance().textures.GetTexture01();
        this.font = GameSession.GetInstance().Font;
    }

    public bool IsActive {
        get {
            return this.isActive;
        }
    }

    /// <summary>
    /// Resets the view, selection, scroll and fade on every call, so reopening never resumes a
    /// previous state. Setting waitForRelease stops the click that opened the menu from also
    /// pressing a button.
    /// </summary>
    public void Show(MapSelectMenu.MenuKind kind) {
        this.menuKind = kind;
        this.isActive = true;
        this.showingMapList = false;
        this.showingEditorMenu = false;
        this.selectedIndex = -1;
        this.scrollOffset = 0;
        this.fadeIn = 0f;
        this.waitForRelease = true;
        this.RefreshMaps();
        this.UpdateLayout();
    }

    /// <summary>
    /// Leaves selectedIndex and scrollOffset untouched, because Show resets them on the next open.
    /// </summary>
    public void Hide() {
        this.isActive = false;
        this.showingMapList = false;
        this.showingEditorMenu = false;
    }

    /// <summary>
    /// Browse is offered only in the Standard kind and only once OnBrowse is assigned. UpdateLayout
    /// uses this to choose between three and four buttons, and HandleClick checks it again before
    /// it hit-tests browseButton.
    /// </summary>
    private bool CanBrowse {
        get {
            return this.menuKind == MenuKind.Standard && this.OnBrowse != null;
        }
    }

    /// <summary>
    /// Replaces the list wholesale, and only Show calls it. The list is therefore a snapshot from
    /// when the menu opened, and selectedIndex and scrollOffset index into it.
    /// </summary>
    private void RefreshMaps() {
        this.maps = MapEditorSaveLoad.GetAllMaps();
    }

    /// <summary>
    /// Rebuilds only the rectangles for the current view, so rectangles belonging to other views
    /// keep stale values. The panel is 700x580 in list view, 500x740 in the editor submenu and
    /// 500x460 in the main view, always centred. For example, on a 1920x1080 screen the main panel
    /// sits at (710, 310).
    /// </summary>
    private void UpdateLayout() {
        int screenWidth = GameSession.GetInstance().ScreenWidth;
        int screenHeight = GameSession.GetInstance().ScreenHeight;
        int panelWidth = this.showingMapList ? 700 : 500;
        int panelHeight = this.showingMapList ? 580 : (this.showingEditorMenu ? 740 : 460);
        this.panelBounds = new Rectangle((screenWidth - panelWidth) / 2, (screenHeight - panelHeight) / 2, panelWidth, panelHeight);
        int buttonWidth = 220;
        int buttonHeight = 55;
        int spacing = 20;
        if (!this.showingMapList) {
            int totalHeight;
            if (this.showingEditorMenu) {
                // Six buttons and five gaps give 55*6 + 20*5 = 430. The extra +50 pushes the stack
                // below the centre to leave room for the title and the render toggle. With a
                // 740-high panel on a 1080 screen, Y = 170 and the top is 170 + 155 + 50 = 375.
                totalHeight = buttonHeight * 6 + spacing * 5;
                int menuTop = this.panelBounds.Y + (this.panelBounds.Height - totalHeight) / 2 + 50;
                int menuLeft = this.panelBounds.X + (this.panelBounds.Width - buttonWidth) / 2;
                this.LayoutRenderToggle(menuLeft, menuTop, buttonWidth);
                this.newMapButton = new Rectangle(menuLeft, menuTop, buttonWidth, buttonHeight);
                this.playMapButton = new Rectangle(menuLeft, menuTop + buttonHeight + spacing, buttonWidth, buttonHeight);
                this.editMapButton = new Rectangle(menuLeft, menuTop + (buttonHeight + spacing) * 2, buttonWidth, buttonHeight);
                this.duplicateMapButton = new Rectangle(menuLeft, menuTop + (buttonHeight + spacing) * 3, buttonWidth, buttonHeight);
                this.deleteMapButton = new Rectangle(menuLeft, menuTop + (buttonHeight + spacing) * 4, buttonWidth, buttonHeight);
                this.backButton = new Rectangle(menuLeft, menuTop + (buttonHeight + spacing) * 5, buttonWidth, buttonHeight);
                return;
            }
            bool canBrowse = this.CanBrowse;
            // With browse, the stack is 4*55 + 3*20 = 280 tall and its top is 310 + 90 + 50 = 450
            // on a 1080 screen. Without browse, it is 205 tall and the top is 310 + 127 + 50 =
            // 487, because of integer division.
            int buttonCount = canBrowse ? 4 : 3;
            totalHeight = buttonHeight * buttonCount + spacing * (buttonCount - 1);
            int top = this.panelBounds.Y + (this.panelBounds.Height - totalHeight) / 2 + 50;
            int left = this.panelBounds.X + (this.panelBounds.Width - buttonWidth) / 2;
            this.LayoutRenderToggle(left, top, buttonWidth);
            this.playButton = new Rectangle(left, top, buttonWidth, buttonHeight);
            this.loadButton = new Rectangle(left, top + buttonHeight + spacing, buttonWidth, buttonHeight);
            int slot = 2;
            // The post-increment gives Browse slot 2 and moves Back to slot 3. Without browse,
            // slot stays 2, so Back moves up, and browseButton becomes Rectangle.Empty.
            this.browseButton = (canBrowse ? new Rectangle(left, top + (buttonHeight + spacing) * slot++, buttonWidth, buttonHeight) : Rectangle.Empty);
            this.backButton = new Rectangle(left, top + (buttonHeight + spacing) * slot, buttonWidth, buttonHeight);
            return;
        }
        // The list is 360 high, so five 70-pixel rows (350) fit with padding. That five-row window
        // is hard-coded in the scroll, keyboard and draw logic.
        this.mapListBounds = new Rectangle(this.panelBounds.X + 30, this.panelBounds.Y + 90, this.panelBounds.Width - 60, 360);
        // Confirm and Back share one row, 220 + 20 + 220 = 460 wide, centred and 30 pixels above
        // the panel's bottom. In a 700-wide panel, the row starts 120 pixels in from the left.
        int buttonTop = this.panelBounds.Bottom - buttonHeight - 30;
        int rowWidth = buttonWidth * 2 + spacing;
        int rowLeft = this.panelBounds.X + (this.panelBounds.Width - rowWidth) / 2;
        this.confirmButton = new Rectangle(rowLeft, buttonTop, buttonWidth, buttonHeight);
        this.backButton = new Rectangle(rowLeft + buttonWidth + spacing, buttonTop, buttonWidth, buttonHeight);
    }

    /// <summary>
    /// The 34-pixel strip ends 26 pixels above the first button, which leaves room for the hint
    /// text drawn 4 pixels below it. The right half takes Width - half, so odd widths lose no
    /// pixel. At width 220, each half is 110.
    /// </summary>
    private void LayoutRenderToggle(int x, int firstButtonTop, int width) {
        this.renderToggleBounds = new Rectangle(x, firstButtonTop - 26 - 34, width, 34);
        int half = this.renderToggleBounds.Width / 2;
        this.toggle2DBounds = new Rectangle(this.renderToggleBounds.X, this.renderToggleBounds.Y, half, 34);
        this.toggle3DBounds = new Rectangle(this.renderToggleBounds.X + half, this.renderToggleBounds.Y, this.renderToggleBounds.Width - half, 34);
    }

    private static bool Render3DEnabled {
        get {
            return SettingsManager.Current.Render3D;
        }
    }

    /// <summary>
    /// Returns early when nothing changes, so repeated clicks on the active option do not rewrite
    /// the settings file.
    /// </summary>
    private static void SetRender3D(bool enabled) {
        if (SettingsManager.Current.Render3D == enabled) {
            return;
        }
        SettingsManager.Current.Render3D = enabled;
        SettingsManager.Save();
    }

    /// <summary>
    /// The list view never refreshes renderToggleBounds, so the showingMapList check keeps stale
    /// toggle bounds from catching clicks there. Any click inside the strip returns true, which
    /// stops HandleClick from testing the buttons beneath it.
    /// </summary>
    private bool HandleRenderToggleClick(Point point) {
        if (this.showingMapList || !this.renderToggleBounds.Contains(point)) {
            return false;
        }
        if (this.toggle2DBounds.Contains(point)) {
            SetRender3D(enabled: false);
        } else if (this.toggle3DBounds.Contains(point)) {
            SetRender3D(enabled: true);
        }
        return true;
    }

    /// <summary>
    /// Draws the caption right-aligned 12 pixels left of the strip. It then draws the frame and
    /// background, the two halves and a divider where they meet. Last comes a centred hint under
    /// the strip, whose text depends on the current Render3D setting.
    /// </summary>
    private void DrawRenderToggle(SpriteBatch spriteBatch, MouseState mouse, float alpha) {
        bool render3D = Render3DEnabled;
        string toggleLabel = StringTable.aWS();
        float labelScale = 0.7f;
        Vector2 labelSize = this.font.MeasureString(toggleLabel) * labelScale;
        spriteBatch.DrawString(this.font, toggleLabel, new Vector2(this.renderToggleBounds.X - labelSize.X - 12f, this.renderToggleBounds.Center.Y - labelSize.Y / 2f), this.highlightColor * (0.75f * alpha), 0f, Vector2.Zero, labelScale, SpriteEffects.None, 0f);
        Rectangle frame = this.renderToggleBounds;
        frame.Inflate(2, 2);
        spriteBatch.Draw(this.pixel, frame, this.accentColor * (0.55f * alpha));
        spriteBatch.Draw(this.pixel, this.renderToggleBounds, this.buttonColor * alpha);
        this.DrawToggleOption(spriteBatch, this.toggle2DBounds, StringTable.aWs(), !render3D, mouse, alpha);
        this.DrawToggleOption(spriteBatch, this.toggle3DBounds, StringTable.aWT(), render3D, mouse, alpha);
        // A 2-pixel divider straddles the seam between the halves, inset 4 pixels from the strip's
        // top and bottom.
        spriteBatch.Draw(this.pixel, new Rectangle(this.toggle3DBounds.X - 1, this.renderToggleBounds.Y + 4, 2, this.renderToggleBounds.Height - 8), this.accentColor * (0.5f * alpha));
        string hint = render3D ? StringTable.aWU() : StringTable.aWt();
        float hintScale = 0.6f;
        Vector2 hintSize = this.font.MeasureString(hint) * hintScale;
        spriteBatch.DrawString(this.font, hint, new Vector2(this.renderToggleBounds.Center.X - hintSize.X / 2f, this.renderToggleBounds.Bottom + 4), Color.White * (0.45f * alpha), 0f, Vector2.Zero, hintScale, SpriteEffects.None, 0f);
    }

    /// <summary>
    /// Selection takes priority over hover: a selected half never shows the hover fill. The pulse
    /// runs from 0 to 1 at 3 radians per second, so the selected fill opacity moves between 0.28
    /// and 0.36 of alpha. The label is drawn twice, a black copy offset by one pixel as a shadow
    /// and then the coloured text.
    /// </summary>
    private void DrawToggleOption(SpriteBatch spriteBatch, Rectangle bounds, string label, bool selected, MouseState mouse, float alpha) {
        bool hovered = bounds.Contains(mouse.Position);
        if (selected) {
            float pulse = (float)Math.Sin(this.elapsed * 3f) * 0.5f + 0.5f;
            Rectangle inner = bounds;
            inner.Inflate(-3, -3);
            spriteBatch.Draw(this.pixel, inner, this.highlightColor * ((0.28f + pulse * 0.08f) * alpha));
            spriteBatch.Draw(this.pixel, new Rectangle(inner.X, inner.Bottom - 2, inner.Width, 2), this.highlightColor * (0.9f * alpha));
        } else if (hovered) {
            Rectangle inner = bounds;
            inner.Inflate(-3, -3);
            spriteBatch.Draw(this.pixel, inner, this.buttonHoverColor * alpha);
        }
        float scale = 0.9f;
        Vector2 size = this.font.MeasureString(label) * scale;
        Vector2 position = new Vector2(bounds.Center.X - size.X / 2f, bounds.Center.Y - size.Y / 2f);
        Color color = selected ? Color.White : (hovered ? this.highlightColor : (Color.White * 0.55f));
        spriteBatch.DrawString(this.font, label, position + Vector2.One, Color.Black * (0.6f * alpha), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        spriteBatch.DrawString(this.font, label, position, color * alpha, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
    }

    /// <summary>
    /// Does nothing while hidden, so elapsed and fadeIn advance only while the menu is active.
    /// </summary>
    public void Update(GameTime gameTime, MouseState mouse, MouseState previousMouse, KeyboardState keyboard, KeyboardState previousKeyboard) {
        if (!this.isActive) {
            return;
        }
        float delta = (float)gameTime.ElapsedGameTime.TotalSeconds;
        this.elapsed += delta;
        // fadeIn rises by 4 per second and is capped at 1, so the menu is fully opaque 0.25
        // seconds after Show.
        this.fadeIn = Math.Min(1f, this.fadeIn + delta * 4f);
        // Runs before input so hit tests use rectangles that match the current screen size and
        // view. This also picks up view changes made by the previous frame's click or Escape.
        this.UpdateLayout();
        if (this.showingMapList) {
            // The wheel delta is divided by 120 per notch and subtracted, so scrolling up moves
            // toward the top of the list. With 8 maps, maxScroll is 3. Integer division turns a
            // delta smaller than 120 into no movement.
            int scroll = mouse.ScrollWheelValue - previousMouse.ScrollWheelValue;
            if (scroll != 0 && this.mapListBounds.Contains(mouse.Position)) {
                int maxScroll = Math.Max(0, this.maps.Count - 5);
                this.scrollOffset = MathHelper.Clamp(this.scrollOffset - scroll / 120, 0, maxScroll);
            }
            // Key presses are counted only on the frame the key goes down, so holding a key moves
            // the selection once. The bounds checks keep selectedIndex within 0 to Count - 1.
            if (keyboard.IsKeyDown(Keys.Up) && !previousKeyboard.IsKeyDown(Keys.Up) && this.selectedIndex > 0) {
                this.selectedIndex--;
                this.EnsureSelectionVisible();
            }
            if (keyboard.IsKeyDown(Keys.Down) && !previousKeyboard.IsKeyDown(Keys.Down) && this.selectedIndex < this.maps.Count - 1) {
                this.selectedIndex++;
                this.EnsureSelectionVisible();
            }
            // Enter does nothing until a row is selected. The list view always opens with row 0
            // selected.
            if (keyboard.IsKeyDown(Keys.Enter) && !previousKeyboard.IsKeyDown(Keys.Enter) && this.selectedIndex >= 0) {
                this.LoadSelectedMap();
            }
        }
        // Escape goes back one level: from the list or the editor submenu to the main view, and
        // from the main view it closes the menu and raises OnClose. This runs before the
        // waitForRelease gate, so the keyboard still works while clicks are blocked.
        if (keyboard.IsKeyDown(Keys.Escape) && !previousKeyboard.IsKeyDown(Keys.Escape)) {
            if (this.showingMapList) {
                this.showingMapList = false;
                this.selectedIndex = -1;
            } else if (this.showingEditorMenu) {
                this.showingEditorMenu = false;
            } else {
                this.Hide();
                Action action = this.OnClose;
                if (action != null) {
                    action();
                }
            }
        }
        // Returns every frame until the left button is released, so a press carried over from a
        // view change or from opening the menu can never land on a button.
        if (this.waitForRelease) {
            if (mouse.LeftButton == ButtonState.Released) {
                this.waitForRelease = false;
            }
            return;
        }
        // Fires once, on the press edge. Holding the button does not repeat the click.
        if (mouse.LeftButton == ButtonState.Pressed && previousMouse.LeftButton == ButtonState.Released) {
            this.HandleClick(mouse.Position);
        }
    }

    /// <summary>
    /// The render toggle is checked first in the main and editor views. After that, the current
    /// view decides which button rectangles are hit-tested. Every branch that raises a callback
    /// calls Hide before invoking it, so a callback that calls Show again is not undone afterwards.
    /// </summary>
    private void HandleClick(Point point) {
        if (this.HandleRenderToggleClick(point)) {
            return;
        }
        if (this.showingEditorMenu) {
            if (this.newMapButton.Contains(point)) {
                this.Hide();
                Action action = this.OnNewMap;
                if (action != null) {
                    action();
                }
                return;
            }
            if (this.playMapButton.Contains(point)) {
                this.Hide();
                Action action = this.OnPlay;
                if (action != null) {
                    action();
                }
                return;
            }
            if (this.editMapButton.Contains(point)) {
                this.Hide();
                Action action = this.OnEdit;
                if (action != null) {
                    action();
                }
                return;
            }
            if (this.duplicateMapButton.Contains(point)) {
                this.Hide();
                Action action = this.OnDuplicate;
                if (action != null) {
                    action();
                }
                return;
            }
            if (this.deleteMapButton.Contains(point)) {
                this.Hide();
                Action action = this.OnDelete;
                if (action != null) {
                    action();
                }
                return;
            }
            // Returns to the main view without recomputing the layout right away. The next Update
            // does that, and waitForRelease blocks clicks until then.
            if (this.backButton.Contains(point)) {
                this.showingEditorMenu = false;
                this.waitForRelease = true;
                return;
            }
        } else if (!this.showingMapList) {
            if (this.playButton.Contains(point)) {
                // In the Standard kind with OnNewMap assigned, Play opens the editor submenu
                // instead of raising OnPlay. In other cases it hides the menu and raises OnPlay
                // directly.
                if (this.menuKind == MenuKind.Standard && this.OnNewMap != null) {
                    this.showingEditorMenu = true;
                    this.waitForRelease = true;
                    return;
                }
                this.Hide();
                Action action = this.OnPlay;
                if (action != null) {
                    action();
                }
                return;
            } else if (this.loadButton.Contains(point)) {
                // An empty snapshot keeps the main view and appends a message with a timer value
                // of 0 to GameSession's two lists. Otherwise it opens the list with row 0 selected
                // and lays it out immediately.
                if (this.maps.Count > 0) {
                    this.showingMapList = true;
                    this.selectedIndex = 0;
                    this.waitForRelease = true;
                    this.UpdateLayout();
                    return;
                }
                GameSession.GetInstance().Messages.Add(StringTable.aWu());
                GameSession.GetInstance().MessageTimes.Add(0f);
                return;
            } else {
                // The CanBrowse check stops the click from reaching browseButton when it is
                // Rectangle.Empty.
                if (this.CanBrowse && this.browseButton.Contains(point)) {
                    this.Hide();
                    Action action = this.OnBrowse;
                    if (action != null) {
                        action();
                    }
                    return;
                }
                if (this.backButton.Contains(point)) {
                    this.Hide();
                    Action action = this.OnClose;
                    if (action != null) {
                        action();
                    }
                    return;
                }
            }
        } else {
            // Rows are hit-tested in 70-pixel bands starting at the list's top edge, and
            // scrollOffset is added. For example, a click 150 pixels down with scrollOffset 2
            // selects index 2 + 150/70 = 4. A click below the last map does nothing. A click on a
            // row only selects it; it does not load it.
            if (this.mapListBounds.Contains(point)) {
                int offsetY = point.Y - this.mapListBounds.Y;
                int index = this.scrollOffset + offsetY / 70;
                if (index >= 0 && index < this.maps.Count) {
                    this.selectedIndex = index;
                    return;
                }
            } else {
                // Confirm is ignored until a row is selected. Enter in Update reaches the same
                // LoadSelectedMap call.
                if (this.confirmButton.Contains(point) && this.selectedIndex >= 0) {
                    this.LoadSelectedMap();
                    return;
                }
                // Returns to the main view and clears the selection. The layout is rebuilt at
                // once, because the panel shrinks from 700x580 back to 500x460.
                if (this.backButton.Contains(point)) {
                    this.showingMapList = false;
                    this.selectedIndex = -1;
                    this.waitForRelease = true;
                    this.UpdateLayout();
                }
            }
        }
    }

    /// <summary>
    /// Keeps the selection inside the five visible rows by moving the window as little as needed.
    /// For example, with scrollOffset 0, selecting index 5 sets scrollOffset to 5 - 5 + 1 = 1.
    /// Selecting index 0 from offset 3 sets it to 0.
    /// </summary>
    private void EnsureSelectionVisible() {
        if (this.selectedIndex < this.scrollOffset) {
            this.scrollOffset = this.selectedIndex;
            return;
        }
        if (this.selectedIndex >= this.scrollOffset + 5) {
            this.scrollOffset = this.selectedIndex - 5 + 1;
        }
    }

    /// <summary>
    /// Looks up the selected entry's name in the snapshot and loads it by name. On success, it
    /// hides the menu and passes the data to OnMapChosen. When loading returns null, it stays open
    /// in list view and appends a message that ends with the map name.
    /// </summary>
    private void LoadSelectedMap() {
        if (this.selectedIndex < 0 || this.selectedIndex >= this.maps.Count) {
            return;
        }
        MapListEntry entry = this.maps[this.selectedIndex];
        CustomMapData mapData = MapEditorSaveLoad.LoadMap(entry.Name);
        if (mapData != null) {
            this.Hide();
            Action<CustomMapData> action = this.OnMapChosen;
            if (action != null) {
                action(mapData);
            }
            return;
        }
        GameSession.GetInstance().Messages.Add(StringTable.aWV() + entry.Name);
        GameSession.GetInstance().MessageTimes.Add(0f);
    }

    /// <summary>
    /// Draws back to front: a full-screen dim, three glow layers, the border, the panel fill,
    /// highlights, corners, the title and then the current view's controls. Every alpha is
    /// multiplied by fadeIn.
    /// </summary>
    public void Draw(SpriteBatch spriteBatch) {
        if (!this.isActive) {
            return;
        }
        float alpha = this.fadeIn;
        spriteBatch.Draw(this.pixel, new Rectangle(0, 0, GameSession.GetInstance().ScreenWidth, GameSession.GetInstance().ScreenHeight), Color.Black * (0.8f * alpha));
        // The glow pulses between 0.15 and 0.25 at 2.5 radians per second. The outer, middle and
        // inner layers, inflated by 12, 8 and 4 pixels, use 0.3, 0.5 and 1.0 of that value. The
        // overlaps make the glow brighter toward the panel edge.
        float pulse = (float)(Math.Sin(this.elapsed * 2.5) * 0.5 + 0.5);
        float glow = 0.15f + pulse * 0.1f;
        Rectangle outerGlow = this.panelBounds;
        outerGlow.Inflate(12, 12);
        spriteBatch.Draw(this.pixel, outerGlow, this.accentColor * (glow * 0.3f * alpha));
        Rectangle midGlow = this.panelBounds;
        midGlow.Inflate(8, 8);
        spriteBatch.Draw(this.pixel, midGlow, this.accentColor * (glow * 0.5f * alpha));
        Rectangle innerGlow = this.panelBounds;
        innerGlow.Inflate(4, 4);
        spriteBatch.Draw(this.pixel, innerGlow, this.accentColor * (glow * alpha));
        Rectangle border = this.panelBounds;
        border.Inflate(2, 2);
        spriteBatch.Draw(this.pixel, border, this.accentColor * (0.7f * alpha));
        spriteBatch.Draw(this.pixel, this.panelBounds, this.panelColor * (0.97f * alpha));
        Rectangle topHighlight = new Rectangle(this.panelBounds.X + 2, this.panelBounds.Y + 2, this.panelBounds.Width - 4, 2);
        Rectangle leftHighlight = new Rectangle(this.panelBounds.X + 2, this.panelBounds.Y + 2, 2, this.panelBounds.Height - 4);
        spriteBatch.Draw(this.pixel, topHighlight, Color.White * (0.08f * alpha));
        spriteBatch.Draw(this.pixel, leftHighlight, Color.White * (0.05f * alpha));
        Rectangle topAccent = new Rectangle(this.panelBounds.X + 1, this.panelBounds.Y + 1, this.panelBounds.Width - 2, 4);
        spriteBatch.Draw(this.pixel, topAccent, this.highlightColor * (0.25f * alpha));
        this.DrawPanelCorners(spriteBatch, this.panelBounds, alpha);
        this.DrawTitle(spriteBatch, alpha);
        // Hover effects read their own mouse state from ScaledMouse, separate from the states
        // passed to Update.
        MouseState mouseState = ScaledMouse.GetScaledState();
        // The toggle is hidden in list view, matching the showingMapList check in
        // HandleRenderToggleClick.
        if (!this.showingMapList) {
            this.DrawRenderToggle(spriteBatch, mouseState, alpha);
        }
        if (this.showingEditorMenu) {
            this.DrawButton(spriteBatch, this.newMapButton, StringTable.aWv(), mouseState, GameSession.GetInstance().textures.GetTexture132(), false, alpha);
            this.DrawButton(spriteBatch, this.playMapButton, StringTable.aWW(), mouseState, GameSession.GetInstance().textures.GetSprite15(), false, alpha);
            this.DrawButton(spriteBatch, this.editMapButton, StringTable.aWw(), mouseState, GameSession.GetInstance().textures.GetSprite48(), false, alpha);
            this.DrawButton(spriteBatch, this.duplicateMapButton, StringTable.jn(), mouseState, GameSession.GetInstance().textures.HeaderTexture, false, alpha);
            this.DrawButton(spriteBatch, this.deleteMapButton, StringTable.aWX(), mouseState, GameSession.GetInstance().textures.GetSprite15(), false, alpha);
            // An animated tag beside the delete button is timed from GameSession's elapsed time,
            // not from this.elapsed. Its scale swings from 0.66 to 0.78, it bobs by 3 pixels
            // either way and it tilts up to 0.07 radians.
            float totalSeconds = (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds;
            string tagText = StringTable.aWx();
            float tagScale = 0.72f + 0.06f * (float)Math.Sin(totalSeconds * 3.2f);
            float bob = (float)Math.Sin(totalSeconds * 2.1f) * 3f;
            float rotation = (float)Math.Sin(totalSeconds * 1.6f) * 0.07f;
            Vector2 tagSize = this.font.MeasureString(tagText);
            // The origin is the text centre, so the tag rotates and scales about its middle.
            // Adding half the scaled width keeps its left edge about 14 pixels right of the
            // button.
            Vector2 tagPosition = new Vector2((float)this.deleteMapButton.Right + 14f + tagSize.X * tagScale / 2f, (float)this.deleteMapButton.Center.Y + bob);
            // The colour sweeps between two oranges at 2.6 radians per second, using a lerp factor
            // that runs from 0 to 1.
            Color tagColor = Color.Lerp(new Color(255, 175, 40), new Color(255, 95, 60), 0.5f + 0.5f * (float)Math.Sin(totalSeconds * 2.6f)) * alpha;
            spriteBatch.DrawString(this.font, tagText, tagPosition + new Vector2(2f, 2f), Color.Black * (0.8f * alpha), rotation, tagSize / 2f, tagScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(this.font, tagText, tagPosition, tagColor, rotation, tagSize / 2f, tagScale, SpriteEffects.None, 0f);
            this.DrawButton(spriteBatch, this.backButton, StringTable.aWY(), mouseState, null, false, alpha);
            return;
        }
        if (!this.showingMapList) {
            this.DrawButton(spriteBatch, this.playButton, StringTable.aQN(), mouseState, GameSession.GetInstance().textures.GetSprite15(), false, alpha);
            // Load only looks disabled when there are no maps. HandleClick still answers a click
            // on it with a message.
            this.DrawButton(spriteBatch, this.loadButton, StringTable.aWy(), mouseState, GameSession.GetInstance().textures.GetTexture132(), this.maps.Count == 0, alpha);
            if (this.CanBrowse) {
                this.DrawButton(spriteBatch, this.browseButton, StringTable.aWZ(), mouseState, GameSession.GetInstance().textures.GetSprite48(), false, alpha);
            }
            this.DrawButton(spriteBatch, this.backButton, StringTable.aWY(), mouseState, null, false, alpha);
            return;
        }
        this.DrawMapList(spriteBatch, mouseState, alpha);
        bool hasSelection = this.selectedIndex >= 0;
        // Confirm only looks disabled without a selection. HandleClick enforces the same rule by
        // checking selectedIndex.
        this.DrawButton(spriteBatch, this.confirmButton, StringTable.EA(), mouseState, GameSession.GetInstance().textures.GetSprite15(), !hasSelection, alpha);
        this.DrawButton(spriteBatch, this.backButton, StringTable.aWY(), mouseState, null, false, alpha);
    }

    /// <summary>
    /// Picks the title from the menu kind first. The list view or the editor submenu then overrides
    /// it, and since the two flags are never both set, only one override applies. Each side line is
    /// (panel width - text width) / 2 - 40 wide, drawn only when that exceeds 20 pixels. The text
    /// is layered as a shadow, a glow copy and the main text.
    /// </summary>
    private void DrawTitle(SpriteBatch spriteBatch, float alpha) {
        string title = this.menuKind == MenuKind.Standard ? StringTable.awA() : StringTable.aWz();
        if (this.showingMapList) {
            title = StringTable.awa();
        }
        if (this.showingEditorMenu) {
            title = StringTable.awB();
        }
        float scale = 1.4f;
        Vector2 size = this.font.MeasureString(title) * scale;
        Vector2 position = new Vector2(this.panelBounds.X + (this.panelBounds.Width - size.X) / 2f, this.panelBounds.Y + 30);
        int lineWidth = (int)((this.panelBounds.Width - size.X) / 2f - 40f);
        int lineY = (int)(position.Y + size.Y / 2f);
        if (lineWidth > 20) {
            spriteBatch.Draw(this.pixel, new Rectangle(this.panelBounds.X + 20, lineY, lineWidth, 2), this.highlightColor * (0.4f * alpha));
            spriteBatch.Draw(this.pixel, new Rectangle(this.panelBounds.X + 20, lineY + 4, lineWidth / 2, 1), this.highlightColor * (0.2f * alpha));
            int rightX = (int)(position.X + size.X + 10f);
            spriteBatch.Draw(this.pixel, new Rectangle(rightX, lineY, lineWidth, 2), this.highlightColor * (0.4f * alpha));
            spriteBatch.Draw(this.pixel, new Rectangle(rightX + lineWidth / 2, lineY + 4, lineWidth / 2, 1), this.highlightColor * (0.2f * alpha));
        }
        spriteBatch.DrawString(this.font, title, position + new Vector2(2f, 2f), Color.Black * (0.6f * alpha), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        spriteBatch.DrawString(this.font, title, position + Vector2.One, this.glowColor * (0.5f * alpha), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        spriteBatch.DrawString(this.font, title, position, this.highlightColor * alpha, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
    }

    /// <summary>
    /// Shows a centred placeholder when the snapshot is empty. Otherwise it draws up to five rows
    /// starting at scrollOffset. Each row is 65 pixels tall on a 70-pixel pitch, inset 5 pixels. It
    /// is 15 pixels narrower than the list so the scrollbar on the right edge stays clear.
    /// </summary>
    private void DrawMapList(SpriteBatch spriteBatch, MouseState mouse, float alpha) {
        Rectangle frame = this.mapListBounds;
        frame.Inflate(3, 3);
        spriteBatch.Draw(this.pixel, frame, this.accentColor * (0.2f * alpha));
        spriteBatch.Draw(this.pixel, this.mapListBounds, new Color(15, 12, 25) * alpha);
        this.DrawBorder(spriteBatch, this.mapListBounds, this.accentColor * (0.4f * alpha), 1);
        if (this.maps.Count == 0) {
            string emptyText = StringTable.awE();
            Vector2 size = this.font.MeasureString(emptyText);
            Vector2 position = new Vector2(this.mapListBounds.X + (this.mapListBounds.Width - size.X) / 2f, this.mapListBounds.Y + (this.mapListBounds.Height - size.Y) / 2f);
            spriteBatch.DrawString(this.font, emptyText, position, Color.Gray * alpha);
            return;
        }
        for (int row = 0; row < 5; row++) {
            int index = row + this.scrollOffset;
            if (index >= this.maps.Count) {
                break;
            }
            MapListEntry entry = this.maps[index];
            Rectangle rowBounds = new Rectangle(this.mapListBounds.X + 5, this.mapListBounds.Y + 5 + row * 70, this.mapListBounds.Width - 15, 65);
            bool selected = index == this.selectedIndex;
            bool hovered = rowBounds.Contains(mouse.Position);
            Color rowTint = selected ? this.rowSelectedColor : (hovered ? this.rowHoverColor : this.rowColor);
            spriteBatch.Draw(this.pixel, rowBounds, rowTint * alpha);
            if (selected) {
                Rectangle glow = rowBounds;
                glow.Inflate(2, 2);
                spriteBatch.Draw(this.pixel, glow, this.highlightColor * (0.2f * alpha));
                this.DrawBorder(spriteBatch, rowBounds, this.highlightColor * alpha, 2);
            } else if (hovered) {
                this.DrawBorder(spriteBatch, rowBounds, this.accentColor * (0.5f * alpha), 1);
            }
            Rectangle iconBounds = new Rectangle(rowBounds.X + 12, rowBounds.Y + 10, 48, 48);
            spriteBatch.Draw(this.pixel, iconBounds, this.accentColor * (0.3f * alpha));
            spriteBatch.Draw(GameSession.GetInstance().textures.GetTexture132(), iconBounds, Color.White * alpha);
            string name = this.SanitizeText(entry.Name);
            spriteBatch.DrawString(this.font, name, new Vector2(rowBounds.X + 75, rowBounds.Y + 10) + Vector2.One, Color.Black * (0.4f * alpha), 0f, Vector2.Zero, 1.1f, SpriteEffects.None, 0f);
            spriteBatch.DrawString(this.font, name, new Vector2(rowBounds.X + 75, rowBounds.Y + 10), (selected ? this.highlightColor : Color.White) * alpha, 0f, Vector2.Zero, 1.1f, SpriteEffects.None, 0f);
            // The detail line is built from StringTable parts, the sanitised author and the
            // modification time converted to local time and formatted with a format string from
            // StringTable.
            string details = StringTable.awe() + this.SanitizeText(entry.Author) + StringTable.Ct() + entry.ModifiedAt.ToLocalTime().ToString(StringTable.awF());
            spriteBatch.DrawString(this.font, details, new Vector2(rowBounds.X + 75, rowBounds.Y + 38), Color.Gray * (0.75f * alpha), 0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0f);
        }
        // The scrollbar appears only past five maps. The thumb is 5/Count of the 350-pixel track,
        // with a minimum of 30. For example, 10 maps give a 175-pixel thumb that travels 0 to 175
        // pixels as scrollOffset goes from 0 to 5.
        if (this.maps.Count > 5) {
            int thumbHeight = Math.Max(30, (int)(5f / this.maps.Count * (this.mapListBounds.Height - 10)));
            int maxScroll = this.maps.Count - 5;
            int thumbOffset = (maxScroll > 0) ? ((int)((float)this.scrollOffset / (float)maxScroll * (this.mapListBounds.Height - thumbHeight - 10))) : 0;
            Rectangle track = new Rectangle(this.mapListBounds.Right - 10, this.mapListBounds.Y + 5, 6, this.mapListBounds.Height - 10);
            spriteBatch.Draw(this.pixel, track, this.accentColor * (0.2f * alpha));
            Rectangle thumb = new Rectangle(this.mapListBounds.Right - 10, this.mapListBounds.Y + 5 + thumbOffset, 6, thumbHeight);
            spriteBatch.Draw(this.pixel, thumb, this.highlightColor * (0.6f * alpha));
        }
    }

    /// <summary>
    /// Null or empty text becomes StringTable.t(). Anything else keeps only characters from space
    /// to tilde, the printable ASCII range, before it reaches the SpriteFont. A name made only of
    /// other characters becomes an empty string, not the fallback.
    /// </summary>
    private string SanitizeText(string text) {
        if (string.IsNullOrEmpty(text)) {
            return StringTable.t();
        }
        return new string(text.Where(c => c >= ' ' && c <= '~').ToArray());
    }

    /// <summary>
    /// A disabled button never counts as hovered, so it gets no glow, marker or highlight. The icon
    /// (28 pixels plus a 10-pixel gap) and the text are centred as one block. For example, 100
    /// pixels of text with an icon in a 220-wide button gives a 138-pixel block that starts 41
    /// pixels in.
    /// </summary>
    private void DrawButton(SpriteBatch spriteBatch, Rectangle bounds, string label, MouseState mouse, Texture2D icon = null, bool disabled = false, float alpha = 1f) {
        bool hovered = bounds.Contains(mouse.Position) && !disabled;
        float pulse = (float)Math.Sin(this.elapsed * 3f) * 0.5f + 0.5f;
        if (hovered) {
            Rectangle glow = bounds;
            glow.Inflate(6, 6);
            spriteBatch.Draw(this.pixel, glow, this.highlightColor * (0.25f + pulse * 0.1f) * alpha);
        }
        Rectangle border = bounds;
        border.Inflate(2, 2);
        Color borderColor = disabled ? (Color.Gray * 0.3f) : (hovered ? this.highlightColor : (this.accentColor * 0.6f));
        spriteBatch.Draw(this.pixel, border, borderColor * (hovered ? 0.9f : 0.5f) * alpha);
        Color fillColor = disabled ? new Color(30, 25, 40) : (hovered ? this.buttonHoverColor : this.buttonColor);
        spriteBatch.Draw(this.pixel, bounds, fillColor * alpha);
        Rectangle shine = new Rectangle(bounds.X + 1, bounds.Y + 1, bounds.Width - 2, bounds.Height / 3);
        spriteBatch.Draw(this.pixel, shine, (hovered ? this.highlightColor : Color.White) * (0.04f * alpha));
        int cornerLength = 8;
        int cornerThickness = 2;
        Color cornerColor = disabled ? (Color.Gray * 0.3f) : (hovered ? this.highlightColor : (this.glowColor * 0.6f));
        spriteBatch.Draw(this.pixel, new Rectangle(bounds.X, bounds.Y, cornerLength, cornerThickness), cornerColor * alpha);
        spriteBatch.Draw(this.pixel, new Rectangle(bounds.X, bounds.Y, cornerThickness, cornerLength), cornerColor * alpha);
        spriteBatch.Draw(this.pixel, new Rectangle(bounds.Right - cornerLength, bounds.Y, cornerLength, cornerThickness), cornerColor * alpha);
        spriteBatch.Draw(this.pixel, new Rectangle(bounds.Right - cornerThickness, bounds.Y, cornerThickness, cornerLength), cornerColor * alpha);
        spriteBatch.Draw(this.pixel, new Rectangle(bounds.X, bounds.Bottom - cornerThickness, cornerLength, cornerThickness), cornerColor * alpha);
        spriteBatch.Draw(this.pixel, new Rectangle(bounds.X, bounds.Bottom - cornerLength, cornerThickness, cornerLength), cornerColor * alpha);
        spriteBatch.Draw(this.pixel, new Rectangle(bounds.Right - cornerLength, bounds.Bottom - cornerThickness, cornerLength, cornerThickness), cornerColor * alpha);
        spriteBatch.Draw(this.pixel, new Rectangle(bounds.Right - cornerThickness, bounds.Bottom - cornerLength, cornerThickness, cornerLength), cornerColor * alpha);
        if (hovered) {
            Rectangle marker = new Rectangle(bounds.X + 4, bounds.Y + 8, 3, bounds.Height - 16);
            spriteBatch.Draw(this.pixel, marker, this.highlightColor * (0.8f * alpha));
        }
        float textScale = 0.95f;
        Vector2 textSize = this.font.MeasureString(label) * textScale;
        int iconSize = (icon != null) ? 28 : 0;
        int iconGap = (icon != null) ? 10 : 0;
        int contentWidth = (int)textSize.X + iconSize + iconGap;
        int x = bounds.X + (bounds.Width - contentWidth) / 2;
        int y = bounds.Y + (bounds.Height - (int)textSize.Y) / 2;
        if (icon != null) {
            Rectangle iconBounds = new Rectangle(x, bounds.Y + (bounds.Height - iconSize) / 2, iconSize, iconSize);
            if (hovered) {
                Rectangle iconGlow = iconBounds;
                iconGlow.Inflate(2, 2);
                spriteBatch.Draw(this.pixel, iconGlow, this.highlightColor * (0.3f * alpha));
            }
            spriteBatch.Draw(icon, iconBounds, (disabled ? (Color.Gray * 0.5f) : Color.White) * alpha);
            x += iconSize + iconGap;
        }
        Color textColor = disabled ? (Color.Gray * 0.5f) : (hovered ? this.highlightColor : new Color(200, 190, 230));
        spriteBatch.DrawString(this.font, label, new Vector2((float)x, (float)y) + Vector2.One, Color.Black * (0.5f * alpha), 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
        spriteBatch.DrawString(this.font, label, new Vector2((float)x, (float)y), textColor * alpha, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
    }

    /// <summary>
    /// Draws L-shaped brackets, 16 pixels long and 2 thick, at all four panel corners. Only the
    /// top-left corner gets the extra short inner ticks.
    /// </summary>
    private void DrawPanelCorners(SpriteBatch spriteBatch, Rectangle bounds, float alpha) {
        int length = 16;
        int thickness = 2;
        spriteBatch.Draw(this.pixel, new Rectangle(bounds.X, bounds.Y, length, thickness), this.highlightColor * (0.9f * alpha));
        spriteBatch.Draw(this.pixel, new Rectangle(bounds.X, bounds.Y, thickness, length), this.highlightColor * (0.9f * alpha));
        spriteBatch.Draw(this.pixel, new Rectangle(bounds.X + length - 4, bounds.Y + thickness, 4, thickness), this.highlightColor * (0.6f * alpha));
        spriteBatch.Draw(this.pixel, new Rectangle(bounds.X + thickness, bounds.Y + length - 4, thickness, 4), this.highlightColor * (0.6f * alpha));
        spriteBatch.Draw(this.pixel, new Rectangle(bounds.Right - length, bounds.Y, length, thickness), this.highlightColor * (0.9f * alpha));
        spriteBatch.Draw(this.pixel, new Rectangle(bounds.Right - thickness, bounds.Y, thickness, length), this.highlightColor * (0.9f * alpha));
        spriteBatch.Draw(this.pixel, new Rectangle(bounds.X, bounds.Bottom - thickness, length, thickness), this.highlightColor * (0.9f * alpha));
        spriteBatch.Draw(this.pixel, new Rectangle(bounds.X, bounds.Bottom - length, thickness, length), this.highlightColor * (0.9f * alpha));
        spriteBatch.Draw(this.pixel, new Rectangle(bounds.Right - length, bounds.Bottom - thickness, length, thickness), this.highlightColor * (0.9f * alpha));
        spriteBatch.Draw(this.pixel, new Rectangle(bounds.Right - thickness, bounds.Bottom - length, thickness, length), this.highlightColor * (0.9f * alpha));
    }

    /// <summary>
    /// All four strips lie inside bounds, so the border eats into the rectangle instead of growing
    /// it.
    /// </summary>
    private void DrawBorder(SpriteBatch spriteBatch, Rectangle bounds, Color color, int thickness) {
        spriteBatch.Draw(this.pixel, new Rectangle(bounds.X, bounds.Y, bounds.Width, thickness), color);
        spriteBatch.Draw(this.pixel, new Rectangle(bounds.X, bounds.Bottom - thickness, bounds.Width, thickness), color);
        spriteBatch.Draw(this.pixel, new Rectangle(bounds.X, bounds.Y, thickness, bounds.Height), color);
        spriteBatch.Draw(this.pixel, new Rectangle(bounds.Right - thickness, bounds.Y, thickness, bounds.Height), color);
    }

    private bool isActive;

    private MapSelectMenu.MenuKind menuKind;

    /// <summary>
    /// The snapshot from the last Show. selectedIndex, scrollOffset and the row hit tests all index
    /// into it.
    /// </summary>
    private List<MapListEntry> maps = new List<MapListEntry>();

    /// <summary>
    /// -1 means no selection. Opening the list sets it to 0, and leaving the list resets it to -1.
    /// </summary>
    private int selectedIndex = -1;

    /// <summary>
    /// Index of the first visible row, clamped to 0 through Count - 5 when scrolling with the
    /// wheel.
    /// </summary>
    private int scrollOffset;

    /// <summary>
    /// Seconds accumulated while the menu is active. It drives the button and toggle pulses and the
    /// panel glow.
    /// </summary>
    private float elapsed;

    /// <summary>
    /// Runs from 0 to 1 and multiplies every alpha drawn, so Show resetting it to 0 replays the
    /// fade.
    /// </summary>
    private float fadeIn;

    private Rectangle panelBounds;

    /// <summary>
    /// The button rectangles are valid only for the view that UpdateLayout last built. The other
    /// views' rectangles keep old values, which is why HandleClick tests only the current view's
    /// buttons.
    /// </summary>
    private Rectangle playButton;

    private Rectangle loadButton;

    private Rectangle browseButton;

    private Rectangle newMapButton;

    private Rectangle playMapButton;

    private Rectangle editMapButton;

    private Rectangle duplicateMapButton;

    private Rectangle deleteMapButton;

    private Rectangle backButton;

    private Rectangle confirmButton;

    private Rectangle mapListBounds;

    private Rectangle renderToggleBounds;

    private Rectangle toggle2DBounds;

    private Rectangle toggle3DBounds;

    /// <summary>
    /// This flag and showingEditorMenu are set only from the main view and cleared when leaving, so
    /// at most one is true at a time.
    /// </summary>
    private bool showingMapList;

    private bool showingEditorMenu;

    /// <summary>
    /// Starts true, and is set again on every Show and every view change, so the first click must
    /// be a fresh press.
    /// </summary>
    private bool waitForRelease = true;

    private Texture2D pixel;

    private SpriteFont font;

    /// <summary>
    /// The fixed palette. Each colour is multiplied by an opacity and by fadeIn at draw time.
    /// </summary>
    private readonly Color panelColor = new Color(12, 10, 22);

    private readonly Color accentColor = new Color(138, 43, 226);

    private readonly Color highlightColor = new Color(255, 215, 0);

    private readonly Color glowColor = new Color(180, 100, 255);

    private readonly Color buttonColor = new Color(18, 14, 32);

    private readonly Color buttonHoverColor = new Color(35, 25, 60);

    private readonly Color rowColor = new Color(25, 20, 40);

    private readonly Color rowSelectedColor = new Color(50, 35, 80);

    private readonly Color rowHoverColor = new Color(40, 30, 60);

    /// <summary>
    /// Every callback is checked for null before it is invoked, so any of them may be left
    /// unassigned. OnNewMap and OnBrowse also change which controls the menu offers.
    /// </summary>
    public Action OnPlay;

    public Action OnNewMap;

    public Action OnEdit;

    public Action OnDuplicate;

    public Action OnDelete;

    public Action OnBrowse;

    /// <summary>
    /// Receives the loaded map data, raised only when loading by name returns a non-null result.
    /// </summary>
    public Action<CustomMapData> OnMapChosen;

    /// <summary>
    /// Raised when the menu closes from the main view, through Escape or the Back button, but not
    /// when closing to run another callback.
    /// </summary>
    public Action OnClose;

    /// <summary>
    /// Standard, together with assigned callbacks, enables the editor submenu and the browse button
    /// and picks the Standard title. Alternate offers neither and uses the other title.
    /// </summary>
    public enum MenuKind {
        Standard,

        Alternate
    }
}
