/*
 * Holds the small records the map editor draws with, the saved-map list screen, and the monster
 * property panel. MapListScreen is opened with Show and then driven each frame by Update and Draw
 * while IsActive. Update recomputes the layout, reloads the saved-map list every two seconds, and
 * turns key and mouse presses into selection, scrolling and button actions. Those actions call
 * MapEditorSaveLoad or GameSession, and the screen hides itself before it hands off to the editor
 * or resets the game. MonsterEditorPanel edits a PlacedMonsterData in place through
 * EditorPanelBase's row controls: Open sets the monster, WalkPanel lays out the rows and applies
 * their changes, and delete or trigger requests leave through callbacks.
 */
using App.Rendering;
using Core;
using EvvaBex;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace EvvaBex.MapEditor
{
    // ==================== MONSTER ENTRY ====================
    // A spawnable monster type: its int id, a display name, and its
    // sprite sheet with the per-frame size needed to draw one frame.
    class MonsterEntry
    {
        public int TypeId;
        public string Name;
        public Texture2D Texture;
        public int FrameW;
        public int FrameH;
    }
    /// <summary>
    /// Pairs an EditorTool with the label text, screen rectangle, optional hotkey text and optional
    /// icon that a toolbar button shows.
    /// </summary>
    class ToolButton
    {
        public EditorTool Tool { get; set; }
        public string Label { get; set; }
        public Microsoft.Xna.Framework.Rectangle Bounds { get; set; }
        public string Hotkey { get; set; }       // e.g., "P" for P-key shortcut
        // Optional toolbar icon. Null = label-text button.
        public Texture2D Icon { get; set; }
    }

    // A decoration the painter can dab with — one named slot
    // resolved to its texture.
    class DecorationEntry
    {
        public string Key { get; set; }      // theme/category/subtype, e.g., TownTheme_Grasslands/House_Complex/House_1
        public string Name { get; set; }     // display label — the sub_type, e.g., "House_1"
        public Texture2D Texture { get; set; }
    }

    // ==================== MAP LIST SCREEN ====================
    // A browse/edit list of custom maps with create-new and back options.
    class MapListScreen
    {
        public bool IsActive { get; private set; } = false;
        private List<MapListEntry> _maps = new List<MapListEntry>();
        /// <summary>
        /// Index into _maps of the highlighted map, or -1 when nothing is selected; Edit, Delete
        /// and Share act only when it is 0 or more.
        /// </summary>
        private int _selectedIndex = -1;
        /// <summary>
        /// Index of the first map drawn in the list; the visible rows run from _scrollOffset to
        /// _scrollOffset + VisibleItems − 1.
        /// </summary>
        private int _scrollOffset = 0;
        /// <summary>
        /// Row pitch in pixels, used both to place rows when drawing and to turn a click's Y
        /// position back into a row index.
        /// </summary>
        private const int ItemHeight = 80;
        private const int VisibleItems = 6;

        private Microsoft.Xna.Framework.Rectangle _panelBounds;
        private Microsoft.Xna.Framework.Rectangle _createButtonBounds;
        private Microsoft.Xna.Framework.Rectangle _fromTmxButtonBounds;
        private Microsoft.Xna.Framework.Rectangle _editButtonBounds;
        private Microsoft.Xna.Framework.Rectangle _deleteButtonBounds;
        private Microsoft.Xna.Framework.Rectangle _backButtonBounds;
        private Microsoft.Xna.Framework.Rectangle _shareButtonBounds;
        private Microsoft.Xna.Framework.Rectangle _folderButtonBounds;
        private Microsoft.Xna.Framework.Rectangle _listBounds;

        private readonly Color _panelBg = new Color(25, 20, 35) * 0.98f;
        private readonly Color _itemBg = new Color(40, 35, 55);
        private readonly Color _itemSelectedBg = new Color(80, 60, 120);
        private readonly Color _itemHoverBg = new Color(60, 50, 80);
        private readonly Color _buttonColor = new Color(138, 43, 226);
        private readonly Color _buttonHoverColor = new Color(168, 73, 255);
        private readonly Color _deleteButtonColor = new Color(180, 50, 50);
        private readonly Color _deleteHoverColor = new Color(220, 80, 80);
        private readonly Color _borderColor = new Color(138, 43, 226);

        /// <summary>
        /// Seconds since the last reload of the map list; Update reloads the list when this reaches
        /// 2 and then starts counting again from 0.
        /// </summary>
        private float _refreshTimer = 0f;
        private Texture2D _pixel;
        private SpriteFont _font;

        /// <summary>
        /// Fetches the texture used for every filled rectangle and the font once from GameSession;
        /// all drawing on this screen uses these two.
        /// </summary>
        public MapListScreen()
        {
            var game = GameSession.GetInstance();
            _pixel = game.textures.GetTexture01();
            _font = game.Font;
        }

        /// <summary>
        /// Reloads the maps and the layout, then clears selection and scroll, so each opening
        /// starts at the top with nothing selected.
        /// </summary>
        public void Show()
        {
            IsActive = true;
            RefreshMapList();
            CalculateBounds();
            _selectedIndex = -1;
            _scrollOffset = 0;
        }

        public void Hide()
        {
            IsActive = false;
        }

        private void RefreshMapList()
        {
            _maps = MapEditorSaveLoad.GetAllMaps();
        }

        /// <summary>
        /// Lays out a 700 × 600 panel centred on the screen. The five main buttons are 130 × 50
        /// with 14 px gaps, so the row is 5 × 130 + 4 × 14 = 706 px wide. The row is centred as a
        /// group and its top sits 70 px above the panel bottom (50 px of height plus a 20 px
        /// margin).
        /// </summary>
        private void CalculateBounds()
        {
            int screenW = GameSession.GetInstance().ScreenWidth;
            int screenH = GameSession.GetInstance().ScreenHeight;
            int panelWidth = 700, panelHeight = 600;
            _panelBounds = new Microsoft.Xna.Framework.Rectangle((screenW - panelWidth) / 2, (screenH - panelHeight) / 2, panelWidth, panelHeight);

            int buttonW = 130, buttonH = 50, gap = 14;
            int buttonY = _panelBounds.Bottom - buttonH - 20;
            int totalButtonWidth = buttonW * 5 + gap * 4;
            int buttonStartX = _panelBounds.X + (_panelBounds.Width - totalButtonWidth) / 2;
            _createButtonBounds   = new Microsoft.Xna.Framework.Rectangle(buttonStartX + (buttonW + gap) * 0, buttonY, buttonW, buttonH);
            _fromTmxButtonBounds  = new Microsoft.Xna.Framework.Rectangle(buttonStartX + (buttonW + gap) * 1, buttonY, buttonW, buttonH);
            _editButtonBounds     = new Microsoft.Xna.Framework.Rectangle(buttonStartX + (buttonW + gap) * 2, buttonY, buttonW, buttonH);
            _deleteButtonBounds   = new Microsoft.Xna.Framework.Rectangle(buttonStartX + (buttonW + gap) * 3, buttonY, buttonW, buttonH);
            _backButtonBounds     = new Microsoft.Xna.Framework.Rectangle(buttonStartX + (buttonW + gap) * 4, buttonY, buttonW, buttonH);

            // Second row, right-aligned above the main row: share + maps folder.
            int row2Y = buttonY - buttonH - 10;
            // Share and Maps Folder are each 160 px wide; Folder ends 20 px inside the panel's
            // right edge, and Share sits 14 px to its left. Both sit 60 px above the main row.
            int smallW = buttonW + 30;
            _shareButtonBounds = new Microsoft.Xna.Framework.Rectangle(_panelBounds.Right - 20 - smallW * 2 - gap, row2Y, smallW, buttonH);
            _folderButtonBounds = new Microsoft.Xna.Framework.Rectangle(_panelBounds.Right - 20 - smallW, row2Y, smallW, buttonH);
            // The list starts 80 px below the panel top, under the title and the hint. Its height,
            // 6 × 80 + 10 = 490, fits VisibleItems rows at ItemHeight plus padding.
            _listBounds = new Microsoft.Xna.Framework.Rectangle(_panelBounds.X + 20, _panelBounds.Y + 80, _panelBounds.Width - 40, 6 * 80 + 10);
        }

        /// <summary>
        /// Runs once per frame while the screen is active. Key actions fire only on the frame a key
        /// goes down (down now, up in prevKeyboard), and a click fires only on the press frame,
        /// compared with GameSession's PreviousMouse.
        /// </summary>
        public void Update(GameTime gameTime, MouseState mouse, KeyboardState keyboard, KeyboardState prevKeyboard)
        {
            if (!IsActive) return;

            // The layout is recomputed every frame, so it follows any change to GameSession's
            // screen size.
            CalculateBounds();

            // Auto-refresh every 2 seconds
            _refreshTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (_refreshTimer >= 2f)
            {
                _refreshTimer = 0f;
                // A reload can shrink the list, so the old selection is clamped to the last valid
                // index, and an empty list gives -1, no selection. The scroll offset is not
                // changed here.
                int prevIndex = _selectedIndex;
                RefreshMapList();
                _selectedIndex = Math.Min(prevIndex, _maps.Count - 1);
            }

            // This is the wheel movement since the last frame. One notch is 120 units, so
            // scrollDelta / 120 counts whole notches, and turning the wheel up (positive) scrolls
            // toward the top. Example: a delta of 240 with offset 3 and 10 maps gives 3 − 2 = 1,
            // clamped to the range 0..4.
            int scrollDelta = mouse.ScrollWheelValue - GameSession.GetInstance().PreviousMouse.ScrollWheelValue;
            if (scrollDelta != 0 && _listBounds.Contains(mouse.Position))
            {
                int maxScroll = Math.Max(0, _maps.Count - VisibleItems);
                _scrollOffset = MathHelper.Clamp(_scrollOffset - scrollDelta / 120, 0, maxScroll);
            }

            // Up stops at index 0 and Down stops at the last map. From no selection (-1), Down
            // selects index 0 and Up does nothing.
            if (keyboard.IsKeyDown(Keys.Up) && !prevKeyboard.IsKeyDown(Keys.Up) && _selectedIndex > 0)
            {
                _selectedIndex--;
                EnsureSelectedVisible();
            }
            if (keyboard.IsKeyDown(Keys.Down) && !prevKeyboard.IsKeyDown(Keys.Down) && _selectedIndex < _maps.Count - 1)
            {
                _selectedIndex++;
                EnsureSelectedVisible();
            }
            if (keyboard.IsKeyDown(Keys.Enter) && !prevKeyboard.IsKeyDown(Keys.Enter) && _selectedIndex >= 0)
            {
                EditSelectedMap();
            }
            // Escape leaves the same way as the Back button: the screen is hidden, then the game
            // is reset through GameSession.
            if (keyboard.IsKeyDown(Keys.Escape) && !prevKeyboard.IsKeyDown(Keys.Escape))
            {
                Hide();
                GameSession.GetInstance().ResetGame();
            }

            if (mouse.LeftButton == ButtonState.Pressed && GameSession.GetInstance().PreviousMouse.LeftButton == ButtonState.Released)
            {
                HandleClick(mouse.Position);
            }
        }

        /// <summary>
        /// Maps a press to a list row first and then to at most one button; each button branch
        /// returns after it acts. Example: a click 170 px below the list top with _scrollOffset 2
        /// picks row 170 / 80 = 2, which is map index 4.
        /// </summary>
        private void HandleClick(Point mousePos)
        {
            // A list click only selects and does not return, so the button checks below still run.
            // The list's last rows lie under the two button rows, which are drawn over it; a click
            // from the Share row down is a button click and selects nothing.
            if (_listBounds.Contains(mousePos) && mousePos.Y < _shareButtonBounds.Y)
            {
                int relativeY = mousePos.Y - _listBounds.Y;
                int clickedIndex = _scrollOffset + (relativeY / ItemHeight);
                if (clickedIndex >= 0 && clickedIndex < _maps.Count)
                    _selectedIndex = clickedIndex;
            }

            if (_createButtonBounds.Contains(mousePos))
            {
                CreateNewMap();
                return;
            }

            // From TMX — open the editor on the stock map file.
            if (_fromTmxButtonBounds.Contains(mousePos))
            {
                Hide();
                GameSession.GetInstance().ShowMapFromTmx("MapChunks/Undead_land.tmx");
                return;
            }

            if (_editButtonBounds.Contains(mousePos) && _selectedIndex >= 0)
            {
                EditSelectedMap();
                return;
            }

            if (_deleteButtonBounds.Contains(mousePos) && _selectedIndex >= 0)
            {
                DeleteSelectedMap();
                return;
            }

            // Share exports the selected map. The result of ExportMap is shown as the exported
            // file's path, and null reports failure; only a successful export opens the folder
            // that contains the file.
            if (_shareButtonBounds.Contains(mousePos) && _selectedIndex >= 0)
            {
                string exported = MapEditorSaveLoad.ExportMap(_maps[_selectedIndex].Name);
                var game = GameSession.GetInstance();
                game.Messages.Add(
                    exported != null ? $"[Map Editor] Exported to {exported} - send that file to a friend!" : "[Map Editor] Export failed.");
                // Messages and MessageTimes are appended in pairs here, one start time of 0 for
                // each message.
                game.MessageTimes.Add(0f);
                if (exported != null) TryOpenInExplorer(Path.GetDirectoryName(exported));
                return;
            }
            if (_folderButtonBounds.Contains(mousePos))
            {
                TryOpenInExplorer(MapEditorSaveLoad.MapsFolderPath);
                return;
            }

            if (_backButtonBounds.Contains(mousePos))
            {
                Hide();
                GameSession.GetInstance().ResetGame();
            }
        }

        // Opens a folder in the OS file explorer.
        private static void TryOpenInExplorer(string folder)
        {
            try { Process.Start(new ProcessStartInfo { FileName = folder, UseShellExecute = true }); }
            catch (Exception) { /* no explorer / no file manager available */ }
        }

        /// <summary>
        /// Scrolls by the smallest amount that brings _selectedIndex into the six visible rows.
        /// Example: offset 0 with selection 6 gives offset 6 − 6 + 1 = 1, and selection 0 with
        /// offset 3 gives offset 0.
        /// </summary>
        private void EnsureSelectedVisible()
        {
            if (_selectedIndex < _scrollOffset) _scrollOffset = _selectedIndex;
            else if (_selectedIndex >= _scrollOffset + VisibleItems) _scrollOffset = _selectedIndex - VisibleItems + 1;
        }

        /// <summary>
        /// Hides the list and opens the editor with null map data instead of a loaded map.
        /// </summary>
        private void CreateNewMap()
        {
            Hide();
            GameSession.GetInstance().ShowMapEditor((CustomMapData)null);
        }

        /// <summary>
        /// Does nothing for an out-of-range index, and the list stays open when LoadMap returns
        /// null.
        /// </summary>
        private void EditSelectedMap()
        {
            if (_selectedIndex < 0 || _selectedIndex >= _maps.Count) return;
            var loaded = MapEditorSaveLoad.LoadMap(_maps[_selectedIndex].Name);
            if (loaded != null)
            {
                Hide();
                GameSession.GetInstance().ShowMapEditor(loaded);
            }
        }

        /// <summary>
        /// Only a successful DeleteMap reloads the list and posts a message. The selection then
        /// clamps to the new last index, or to -1 when the list is empty.
        /// </summary>
        private void DeleteSelectedMap()
        {
            if (_selectedIndex < 0 || _selectedIndex >= _maps.Count) return;
            // The entry is kept in a local, so its name is still available for the message after
            // the reload replaces _maps.
            var entry = _maps[_selectedIndex];
            if (MapEditorSaveLoad.DeleteMap(entry.Name))
            {
                RefreshMapList();
                _selectedIndex = Math.Min(_selectedIndex, _maps.Count - 1);
                var game = GameSession.GetInstance();
                game.Messages.Add($"[Map Editor] Map '{entry.Name}' deleted.");
                game.MessageTimes.Add(0f);
            }
        }

        /// <summary>
        /// Draws a 70% black dim over the whole screen, then the panel, the title at twice the font
        /// size, the list and the buttons. Because the buttons come after the list, they cover its
        /// lower rows. Edit, Delete and Share are drawn grey and disabled while nothing is
        /// selected.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            if (!IsActive) return;

            int screenW = GameSession.GetInstance().ScreenWidth, screenH = GameSession.GetInstance().ScreenHeight;
            spriteBatch.Draw(_pixel, new Microsoft.Xna.Framework.Rectangle(0, 0, screenW, screenH), Color.Black * 0.7f);
            spriteBatch.Draw(_pixel, _panelBounds, _panelBg);
            DrawBorder(spriteBatch, _panelBounds, _borderColor, 3);

            string title = "Map Editor";
            Vector2 titleSize = _font.MeasureString(title) * 2f;
            Vector2 titlePos = new Vector2(_panelBounds.X + (_panelBounds.Width - titleSize.X) / 2, _panelBounds.Y + 20);
            spriteBatch.DrawString(_font, title, titlePos, Color.Gold, 0, Vector2.Zero, 2f, SpriteEffects.None, 0);

            DrawMapList(spriteBatch);

            // Hover colours use the scaled mouse state read here, which is separate from the mouse
            // state passed to Update.
            MouseState mouse = ScaledMouse.GetScaledState();
            DrawButton(spriteBatch, _createButtonBounds,  "Create New", _buttonColor, _buttonHoverColor, mouse);
            DrawButton(spriteBatch, _fromTmxButtonBounds, "From TMX",   _buttonColor, _buttonHoverColor, mouse);
            DrawButton(spriteBatch, _editButtonBounds, "Edit", _selectedIndex >= 0 ? _buttonColor : Color.Gray, _buttonHoverColor, mouse, _selectedIndex < 0);
            DrawButton(spriteBatch, _deleteButtonBounds, "Delete", _selectedIndex >= 0 ? _deleteButtonColor : Color.Gray, _deleteHoverColor, mouse, _selectedIndex < 0);
            DrawButton(spriteBatch, _backButtonBounds, "Back", _buttonColor, _buttonHoverColor, mouse);
            DrawButton(spriteBatch, _shareButtonBounds, "Share Map", _selectedIndex >= 0 ? new Color(50, 140, 80) : Color.Gray, new Color(80, 190, 110), mouse, _selectedIndex < 0);
            DrawButton(spriteBatch, _folderButtonBounds, "Maps Folder", _buttonColor, _buttonHoverColor, mouse);

            // Hint text under the title
            string hint = "Use arrow keys or mouse to select. Enter to edit. Scroll to navigate.";
            Vector2 hintSize = _font.MeasureString(hint);
            spriteBatch.DrawString(_font, hint, new Vector2(_panelBounds.X + (_panelBounds.Width - hintSize.X) / 2, _panelBounds.Y + 60), Color.Gray);
        }

        /// <summary>
        /// Draws up to VisibleItems rows, starting at _scrollOffset. Each row is 75 px tall inside
        /// an 80 px pitch and is inset 5 px from the list edges.
        /// </summary>
        private void DrawMapList(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(_pixel, _listBounds, new Color(30, 25, 40));
            DrawBorder(spriteBatch, _listBounds, _borderColor * 0.5f, 1);

            if (_maps.Count == 0)
            {
                string noMapsText = "No custom maps found. Click 'Create New' to make one!";
                Vector2 textSize = _font.MeasureString(noMapsText);
                Vector2 textPos = new Vector2(_listBounds.X + (_listBounds.Width - textSize.X) / 2, _listBounds.Y + (_listBounds.Height - textSize.Y) / 2);
                spriteBatch.DrawString(_font, noMapsText, textPos, Color.Gray);
                return;
            }

            MouseState mouse = ScaledMouse.GetScaledState();

            for (int i = 0; i < VisibleItems && i + _scrollOffset < _maps.Count; i++)
            {
                int mapIndex = i + _scrollOffset;
                MapListEntry map = _maps[mapIndex];
                var itemBounds = new Microsoft.Xna.Framework.Rectangle(_listBounds.X + 5, _listBounds.Y + 5 + (i * ItemHeight), _listBounds.Width - 10, ItemHeight - 5);

                // The selection colour wins over the hover colour, and hover wins over the plain
                // row colour.
                Color bgColor = mapIndex == _selectedIndex ? _itemSelectedBg : (itemBounds.Contains(mouse.Position) ? _itemHoverBg : _itemBg);
                spriteBatch.Draw(_pixel, itemBounds, bgColor);
                if (mapIndex == _selectedIndex)
                    DrawBorder(spriteBatch, itemBounds, Color.Gold, 2);

                spriteBatch.DrawString(_font, map.Name, new Vector2(itemBounds.X + 15, itemBounds.Y + 10), Color.White, 0, Vector2.Zero, 1.3f, SpriteEffects.None, 0);

                string details = $"Author: {map.Author}  |  Modified: {map.ModifiedAt.ToLocalTime():g}";
                spriteBatch.DrawString(_font, details, new Vector2(itemBounds.X + 15, itemBounds.Y + 45), Color.Gray * 0.9f);
            }

            // The scrollbar appears only when there are more maps than rows, which also keeps the
            // divisor Count − VisibleItems above zero. Example: 12 maps give a thumb 6 / 12 × 490
            // = 245 px tall, and offset 3 places it 3 / 6 × (490 − 245) = 122 px down.
            if (_maps.Count > VisibleItems)
            {
                int scrollBarHeight = (int)((float)VisibleItems / _maps.Count * _listBounds.Height);
                int scrollBarY = (int)((float)_scrollOffset / (_maps.Count - VisibleItems) * (_listBounds.Height - scrollBarHeight));
                var scrollBarBounds = new Microsoft.Xna.Framework.Rectangle(_listBounds.Right - 10, _listBounds.Y + scrollBarY, 8, scrollBarHeight);
                spriteBatch.Draw(_pixel, scrollBarBounds, _borderColor * 0.6f);
            }
        }

        /// <summary>
        /// A disabled button ignores hover and is drawn in half-transparent grey with grey text and
        /// a grey border, whatever colour is passed in.
        /// </summary>
        private void DrawButton(SpriteBatch spriteBatch, Microsoft.Xna.Framework.Rectangle bounds, string text, Color color, Color hoverColor, MouseState mouse, bool disabled = false)
        {
            bool isHovering = bounds.Contains(mouse.Position) && !disabled;
            Color btnColor = disabled ? Color.Gray * 0.5f : (isHovering ? hoverColor : color);

            spriteBatch.Draw(_pixel, bounds, btnColor);
            DrawBorder(spriteBatch, bounds, disabled ? Color.Gray : Color.White * 0.3f, 1);

            Vector2 textSize = _font.MeasureString(text);
            Vector2 textPos = new Vector2(bounds.X + (bounds.Width - textSize.X) / 2, bounds.Y + (bounds.Height - textSize.Y) / 2);
            spriteBatch.DrawString(_font, text, textPos, disabled ? Color.Gray : Color.White);
        }

        /// <summary>
        /// Draws four strips of the given thickness just inside rect's top, bottom, left and right
        /// edges, so the border never makes the rectangle larger.
        /// </summary>
        private void DrawBorder(SpriteBatch spriteBatch, Microsoft.Xna.Framework.Rectangle rect, Color color, int thickness)
        {
            spriteBatch.Draw(_pixel, new Microsoft.Xna.Framework.Rectangle(rect.X, rect.Y, rect.Width, thickness), color);
            spriteBatch.Draw(_pixel, new Microsoft.Xna.Framework.Rectangle(rect.X, rect.Bottom - thickness, rect.Width, thickness), color);
            spriteBatch.Draw(_pixel, new Microsoft.Xna.Framework.Rectangle(rect.X, rect.Y, thickness, rect.Height), color);
            spriteBatch.Draw(_pixel, new Microsoft.Xna.Framework.Rectangle(rect.Right - thickness, rect.Y, thickness, rect.Height), color);
        }
    }

    // ==================== MONSTER EDITOR PANEL ====================
    // Built on EditorPanelBase's tunable-knob controls; the editable data is
    // the monster's own stats.

    class MonsterEditorPanel : EditorPanelBase
    {
        /// <summary>
        /// The placed monster being edited. The rows change it directly, and null means the panel
        /// has nothing to show.
        /// </summary>
        public PlacedMonsterData Selected { get; private set; }
        /// <summary>
        /// Raised by the Delete button with the monster, just before the panel closes itself.
        /// </summary>
        public System.Action<PlacedMonsterData> OnDeleteRequested;
        public System.Action<PlacedMonsterData> OnAddTriggerRequested;

        public MonsterEditorPanel(SpriteFont font, Texture2D pixel) : base(font, pixel) { }

        protected override bool HasSelection => Selected != null;
        protected override List<CustomItemData> SelectedItemList => null;  // monsters carry no items

        /// <summary>
        /// Points the panel at a monster and resets the view through the base class.
        /// </summary>
        public void Open(PlacedMonsterData monster)
        {
            Selected = monster;
            ResetView();
        }
        public void Close() { Selected = null; }

        /// <summary>
        /// Closes the panel only when the open monster sits on the given tile.
        /// </summary>
        public void CloseIfSelectedAt(int tileX, int tileY)
        {
            if (Selected != null && Selected.TileX == tileX && Selected.TileY == tileY) Close();
        }

        /// <summary>
        /// The boss choices are the BossType enum's member names.
        /// </summary>
        private static readonly string[] BossTypes = Enum.GetNames(typeof(EvvaBex.Bosses.BossType));
        private static readonly string[] Specials = { "None", "ShadowBlink", "FlameDasher", "Juggernaut" };

        /// <summary>
        /// Lays out all rows and applies their changes in one pass. Each StepRow or CycleRow
        /// reports a click through its out delta, and the monster's value is changed at once.
        /// </summary>
        protected override void WalkPanel()
        {
            PlacedMonsterData m = Selected;
            // Enum.GetName returns null for an id that matches no MonsterType member, so such a
            // monster shows as 'Type N'.
            string typeName = Enum.GetName(typeof(MonsterType), m.TypeId) ?? $"Type {m.TypeId}";
            Header($"{typeName}  ({m.TileX},{m.TileY})", Color.Gold);

            // Preview — the first frame of the monster's sprite sheet.
            var entry = Effects2.EntryTable.Find(m.TypeId);
            // No preview row is drawn when the lookup gives no texture; otherwise the source
            // rectangle is the sheet's top-left frame.
            if (entry.Texture != null)
                PreviewRow(entry.Texture, new Microsoft.Xna.Framework.Rectangle(0, 0, entry.FrameWidth, entry.FrameHeight), 96);

            Header("Stats", Color.LightGray);
            // Health moves by the delta times 25, or times 250 when _stepBig is set, and never
            // drops below 1. Example: 10 health minus one small step gives max(1, −15) = 1.
            if (StepRow("Health", m.Health.ToString(), out var hd)) m.Health = Math.Max(1L, m.Health + hd * (_stepBig ? 250 : 25));
            // Damage and Armor never go below 0 and Speed never below 1. Damage and Speed step by
            // 5 or 50, and Armor steps by 1 or 10.
            if (StepRow("Damage", m.Damage.ToString(), out var dd)) m.Damage = Math.Max(0L, m.Damage + dd * (_stepBig ? 50 : 5));
            if (StepRow("Speed", m.Speed.ToString(), out var sd)) m.Speed = Math.Max(1, m.Speed + sd * (_stepBig ? 50 : 5));
            if (StepRow("Armor", m.Armor.ToString(), out var ad)) m.Armor = Math.Max(0L, m.Armor + ad * (_stepBig ? 10 : 1));

            Header("Behavior & Look", Color.LightGray);
            // A zero delta leaves the value alone; otherwise the current value, its option list
            // and the delta go to CycleValue.
            if (CycleRow("Boss", m.BossType, out var bd) && bd != 0) m.BossType = CycleValue(BossTypes, m.BossType, bd);
            if (CycleRow("Special", m.SpecialType, out var spd) && spd != 0) m.SpecialType = CycleValue(Specials, m.SpecialType, spd);
            if (CycleRow("Element", m.Element, out var ed) && ed != 0) m.Element = CycleValue(EditorPanelBase.Elements, m.Element, ed);
            if (CycleRow("Sub-Element", m.SubElement, out var sed) && sed != 0) m.SubElement = CycleValue(EditorPanelBase.Elements, m.SubElement, sed);

            Header("", Color.White);   // spacer
            // Returning here skips the Delete button for this pass, so one walk raises at most one
            // of the two requests.
            if (Button("+ Trigger on this unit (on death)", false)) { OnAddTriggerRequested?.Invoke(Selected); return; }
            if (Button("Delete Monster", true))
            {
                OnDeleteRequested?.Invoke(Selected);
                // Close clears Selected after the callback has already received the monster.
                Close();
            }
        }
    }

}
