using System;
using System.Collections.Generic;
using App.Rendering;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace EvvaBex.MapEditor;

/// <summary>
/// Shared chrome for the editor's dockable panels: a retained-mode layout and
/// immediate-mode widgets laid out top-down inside the panel's rect.
///
/// The same widget calls work two ways. HandleInput walks the layout once, with
/// _processing set, executing each widget's hit test against the mouse. Draw
/// walks it again with _sb set and paints each widget. Because both passes
/// share one pass order, the widget at a given position is the same widget in
/// both.
/// </summary>
internal abstract class EditorPanelBase
{
    protected readonly SpriteFont _font;
    protected readonly Texture2D _pixel;

    // Colors shared across panels.
    protected readonly Color _bg = new Color(25, 20, 35) * 0.96f;
    protected readonly Color _accent = new Color(138, 43, 226);
    protected readonly Color _rowBg = new Color(40, 35, 55);
    protected readonly Color _btn = new Color(70, 60, 100);
    protected readonly Color _btnHover = new Color(110, 90, 160);

    protected EditorPanelBase(SpriteFont font, Texture2D pixel)
    {
        _font = font;
        _pixel = pixel;
    }

    /// <summary>False when nothing is selected, and the panel should not exist.</summary>
    protected abstract bool HasSelection { get; }

    /// <summary>Walk the layout. Widget calls inside this resolve to a draw or a hit test.</summary>
    protected abstract void WalkPanel();

    /// <summary>The selection's item list, or null if the panel has none.</summary>
    protected abstract List<CustomItemData> SelectedItemList { get;  }
    protected virtual int MaxItems => 6;

    protected CustomItemData _draft = new CustomItemData();

    /// <summary>The panel's rect: docked at the right edge of the screen, below the top bar.</summary>
    protected virtual Rectangle ComputeBounds()
    {
        int width = 380;
        // The panel is 380 px wide, 20 px in from the right edge, and runs from y 195 to 20 px
        // above the bottom.
        return new Rectangle(GameSession.GetInstance().ScreenWidth - width - 20, 195, width,
            GameSession.GetInstance().ScreenHeight - 195 - 20);
    }

    public void Draw(SpriteBatch sb)
    {
        if (!HasSelection)
        {
            return;
        }
        // Bounds are recomputed on every pass, so the panel follows changes to screen size.
        _bounds = ComputeBounds();
        _processing = false;
        _mouse = ScaledMouse.GetScaledState();
        _sb = sb;
        sb.Draw(_pixel, _bounds, _bg);
        DrawBorder(_bounds, _accent, 2);
        Walk();
        // Clearing _sb afterwards keeps later walks from painting by mistake, since widgets draw
        // only when _sb is set.
        _sb = null;
    }

    private void Walk()
    {
        _cursorY = _bounds.Y + 10 - _scroll;
        bool processing = _processing;
        // Rows hidden under the open creator card take no clicks.
        if (_showItemCreator && HasSelection && CreatorCardRect().Contains(_mouse.Position))
        {
            _processing = false;
        }
        WalkPanel();
        _processing = processing;
        // Content height leaves out the scroll offset, so it measures the full layout. Example:
        // bounds.Y 195, scroll 40, cursor ends at 700 gives 700 + 40 - 195 + 20 = 565. It is taken
        // before the creator card and dropdown are walked, so neither adds to the scroll range.
        _contentHeight = _cursorY + _scroll - _bounds.Y + 20;
        if (_showItemCreator && HasSelection)
        {
            WalkItemCreator();
        }
        WalkDropdownOverlay();
    }

    public bool HandleInput(MouseState mouse, MouseState prevMouse, KeyboardState kb, KeyboardState prevKb,
        List<CustomItemData> library)
    {
        if (!HasSelection)
        {
            return false;
        }
        _library = library;
        _bounds = ComputeBounds();

        // Any click cancels an open name field. This runs before the
        // mouse-over-panel test so clicking the canvas cancels too.
        if (mouse.LeftButton == ButtonState.Pressed && prevMouse.LeftButton == ButtonState.Released)
        {
            _typingItemName = false;
            CancelExtraTyping();
        }

        // While the name is being typed, every key and mouse event goes to the field and the walk
        // does not run.
        if (_typingItemName)
        {
            string name = _draft.Name;
            if (HandleTyping(kb, prevKb, ref name, 24))
            {
                _typingItemName = false;
            }
            // The edited name is written back even on the pass that ends typing, so text typed
            // before Enter is kept.
            _draft.Name = name;
            return true;
        }
        if (ProcessExtraTyping(kb, prevKb))
        {
            return true;
        }

        bool inside = _bounds.Contains(mouse.Position);
        // The walk still runs with the mouse outside the panel when the creator card or a dropdown
        // is open. The card starts 40 px left of the panel, and a click outside an open list must
        // still close it.
        if (!inside && !_showItemCreator && _ddId == null)
        {
            return false;
        }
        int wheel = mouse.ScrollWheelValue - prevMouse.ScrollWheelValue;
        if (wheel != 0 && inside && _ddId == null)
        {
            // Scroll is clamped to 0 through content height minus panel height plus 20. A wheel
            // delta of 120 scrolls 60 px. Scrolling is ignored while a dropdown is open, because
            // the list takes the wheel instead.
            _scroll = Math.Max(0, Math.Min(Math.Max(0, _contentHeight - _bounds.Height + 20), _scroll - wheel / 2));
        }
        _stepBig = kb.IsKeyDown(Keys.LeftShift) || kb.IsKeyDown(Keys.RightShift);
        _processing = true;
        _mouse = mouse;
        _prevMouse = prevMouse;
        // With _sb null, every widget skips drawing and only runs its hit test.
        _sb = null;
        Walk();
        _processing = false;
        return true;
    }

    /// <summary>An open custom-name field, or anything else a panel keeps open past the mouse.</summary>
    protected virtual bool ProcessExtraTyping(KeyboardState kb, KeyboardState prevKb) => false;

    /// <summary>Called on any click -- cancel an open name field.</summary>
    protected virtual void CancelExtraTyping()
    {
    }

    public bool CancelOverlay()
    {
        if (_ddId != null)
        {
            CloseDropdown();
            return true;
        }
        if (_showItemCreator)
        {
            _showItemCreator = false;
            _typingItemName = false;
            return true;
        }
        return false;
    }

    protected void ResetView()
    {
        _scroll = 0;
        _showItemCreator = false;
        _typingItemName = false;
        CloseDropdown();
    }
    protected void CloseDropdown()
    {
        CollapseDropdown();
        // A full close also drops any pick not yet delivered. CollapseDropdown keeps it, so a pick
        // survives the list closing.
        _ddPickedId = null;
        _ddPickedValue = null;
    }

    private void CollapseDropdown()
    {
        _ddId = null;
        _ddOptions = null;
        _ddJustOpened = false;
    }

    private Rectangle CreatorCardRect() => new Rectangle(_bounds.X - 40, _bounds.Y + 60, _bounds.Width + 20, 330);

    /// <summary>The item-creator card, drawn over the panel.</summary>
    private void WalkItemCreator()
    {
        Rectangle card = CreatorCardRect();
        if (_sb != null)
        {
            _sb.Draw(_pixel, card, new Color(18, 14, 28) * 0.98f);
            DrawBorder(card, Color.Gold, 2);
        }
        // The card lays out its rows with its own rect as _bounds. The panel's bounds and cursor
        // are restored at the end, so the overlay still anchors to panel space.
        int saveY = _cursorY;
        Rectangle saveBounds = _bounds;
        _bounds = card;
        _cursorY = card.Y + 8;

        Header("Create Item", Color.Gold);
        if (TextRow("Name", _draft.Name, _typingItemName))
        {
            _typingItemName = true;
        }
        if (CycleRow("Stat", _draft.Stat, out int dir) && dir != 0)
        {
            _draft.Stat = CycleValue(Stats, _draft.Stat, dir);
        }
        if (StepRow("Amount", _draft.Amount.ToString(), out dir))
        {
            // Amount never drops below 0. It steps by 5, or by 50 with Shift held.
            _draft.Amount = Math.Max(0, _draft.Amount + dir * (_stepBig ? 50 : 5));
        }
        if (CycleRow("Rarity", _draft.Rarity, out dir) && dir != 0)
        {
            _draft.Rarity = CycleValue(Rarities, _draft.Rarity, dir);
        }
        if (CycleRow("Trait", _draft.Trait, out dir) && dir != 0)
        {
            _draft.Trait = CycleValue(Traits, _draft.Trait, dir);
        }
        if (Button("Equip + Save to Library"))
        {
            List<CustomItemData> selected = SelectedItemList;
            if (selected != null && selected.Count < MaxItems)
            {
                // The panel item and the library entry are separate clones, so editing one never
                // changes the other. The library gets its copy even when the selection is full.
                selected.Add(CloneItem(_draft));
            }
            _library?.Add(CloneItem(_draft));
            _showItemCreator = false;
        }
        if (Button("Cancel"))
        {
            _showItemCreator = false;
        }

        _bounds = saveBounds;
        _cursorY = saveY;
    }

    protected static CustomItemData CloneItem(CustomItemData s) => new CustomItemData
    {
        Name = s.Name, Stat = s.Stat, Amount = s.Amount, Rarity = s.Rarity, Trait = s.Trait
    };

    /// <summary>
    /// Walk the shared Items block: the selection's Items list and the
    /// tool-level library. Nothing is walked when the selection has no list.
    /// </summary>
    protected void WalkItemsSection()
    {
        List<CustomItemData> items = SelectedItemList;
        if (items == null)
        {
            return;
        }
        Header($"Items ({items.Count}/{MaxItems})", Color.LightGray);
        // Walking backwards lets RemoveAt drop the clicked row without shifting rows not yet
        // visited. It also lists the newest items first.
        for (int i = items.Count - 1; i >= 0; i--)
        {
            CustomItemData item = items[i];
            string text = $"{item.Name}  [{item.Stat} +{item.Amount}]" +
                          (item.Trait == "None" ? "" : " (" + item.Trait + ")");
            if (RemovableRow(text))
            {
                items.RemoveAt(i);
            }
        }
        if (Button($"+ Create Item"))
        {
            // Each new creator session starts from a fresh draft instead of the last one saved.
            _draft = new CustomItemData();
            _showItemCreator = true;
        }
        if (_library != null && _library.Count > 0)
        {
            Label("Item library (click to equip, x deletes):", Color.Gray);
            // The loop runs over a copy so that removing a library entry mid-loop does not break
            // the enumeration.
            foreach (CustomItemData item in new List<CustomItemData>(_library))
            {
                string text = $"{item.Name}  [{item.Stat} +{item.Amount}]";
                if (RemovableRow(text, equipStyle: true))
                {
                    // This flag is valid only right after RemovableRow returns, since every row
                    // resets it.
                    if (RemoveClickedInstead)
                    {
                        _library.Remove(item);
                    }
                    else if (items.Count < MaxItems)
                    {
                        // Equipping adds a clone, and only while the selection is under MaxItems.
                        items.Add(CloneItem(item));
                    }
                }
            }
        }
    }

    // ------------------------------------------------------------------
    // Widget layout state, toggled by the two passes below.
    // ------------------------------------------------------------------
    protected Rectangle _bounds;
    protected int _cursorY;
    /// <summary>True during input handling, false while drawing.</summary>
    protected bool _processing;
    protected MouseState _mouse;
    protected MouseState _prevMouse;
    protected List<CustomItemData> _library;
    protected SpriteBatch _sb;
    protected bool _stepBig;
    protected int _scroll;
    protected int _contentHeight;
    protected bool _showItemCreator;
    protected bool _typingItemName;
    protected const int RowH = 30;
    protected bool RemoveClickedInstead;

    /// <summary>
    /// A row counts as visible if any part of it falls within the panel, inset by 4 px at top and
    /// bottom.
    /// </summary>
    protected bool RowVisible(Rectangle r) => r.Bottom > _bounds.Y + 4 && r.Y < _bounds.Bottom - 4;

    /// <summary>True only on the pass where the left button has just gone down over r.</summary>
    protected bool Clicked(Rectangle r)
    {
        // No widget accepts a click while a dropdown is open. Only the overlay handles it.
        return _processing && _ddId == null
            && _mouse.LeftButton == ButtonState.Pressed && _prevMouse.LeftButton == ButtonState.Released
            && r.Contains(_mouse.Position);
    }

    // How long a step button must be held (while hovering) before it starts
    // repeating, and the gap between repeats.
    private const long HoldDelayMs = 400;
    private const long RepeatIntervalMs = 80;

    private Rectangle _heldRect;
    private long _heldSinceMs;
    private long _lastRepeatMs;

    /// <summary>
    /// A step button that fires once on the initial click, then auto-repeats
    /// while the mouse is held and hovering - like a scroll bar arrow.
    /// Releasing or drifting off the button stops it.
    /// </summary>
    protected bool ClickedOrHeld(Rectangle r)
    {
        if (!_processing || _ddId != null)
        {
            return false;
        }
        if (_mouse.LeftButton != ButtonState.Pressed || !r.Contains(_mouse.Position))
        {
            return false;
        }

        // Timing uses real time, so the repeat rate does not depend on how often input passes run.
        long now = Environment.TickCount64;
        if (_prevMouse.LeftButton == ButtonState.Released)
        {
            _heldRect = r;
            _heldSinceMs = now;
            _lastRepeatMs = now;
            return true;
        }
        // Repeats fire only for the rect that took the initial press. Sliding onto a different
        // button while held does nothing. The first repeat comes after 400 ms, then at most one
        // every 80 ms, checked once per input pass.
        if (_heldRect != r || now - _heldSinceMs < HoldDelayMs)
        {
            return false;
        }
        if (now - _lastRepeatMs < RepeatIntervalMs)
        {
            return false;
        }
        _lastRepeatMs = now;
        return true;
    }

    protected void Header(string text, Color color)
    {
        Rectangle r = new Rectangle(_bounds.X + 8, _cursorY, _bounds.Width - 16, RowH);
        if (_sb != null && RowVisible(r) &&
            text.Length > 0) // an empty header is a spacer
        {
            _sb.DrawString(_font, text, new Vector2(r.X, r.Y + 6), color);
        }
        // An empty header advances the cursor by 10 px instead of a full row.
        _cursorY += text.Length > 0 ? RowH : 10;
    }

    /// <summary>A smaller text line, 24 px tall -- for grouping
    /// multiple status lines together without spending vertical space.</summary>
    protected void Label(string text, Color color)
    {
        Rectangle r = new Rectangle(_bounds.X + 8, _cursorY, _bounds.Width - 16, 24);
        if (_sb != null && RowVisible(r))
        {
            _sb.DrawString(_font, text, new Vector2(r.X, r.Y + 3), color, 0, Vector2.Zero, 0.85f, SpriteEffects.None, 0);
        }
        _cursorY += 24;
    }

    // Returns true when the input field was clicked (caller starts typing).
    protected bool TextRow(string label, string value, bool typing)
    {
        Rectangle r = new Rectangle(_bounds.X + 8, _cursorY, _bounds.Width - 16, RowH);
        Rectangle inputRect = new Rectangle(r.X + 110, r.Y + 2, r.Width - 110, 24);
        if (_sb != null && RowVisible(r))
        {
            _sb.DrawString(_font, label, new Vector2(r.X, r.Y + 5), Color.White);
            _sb.Draw(_pixel, inputRect, typing ? new Color(55, 48, 70) : _rowBg);
            DrawBorder(inputRect, typing ? Color.Gold : _accent * 0.6f, 1);
            _sb.DrawString(_font, value + (typing ? "|" : ""), new Vector2(inputRect.X + 5, inputRect.Y + 3),
                Color.White, 0, Vector2.Zero, 0.9f, SpriteEffects.None, 0);
        }
        _cursorY += RowH;
        // Rows scrolled past the panel edge cannot be clicked, even if the mouse lies over where
        // they would be.
        return Clicked(inputRect) && RowVisible(r);
    }

    /// <summary>A label, value and -/+ row; dir is -1 or 1 on the pass where a button is clicked or held.</summary>
    protected bool StepRow(string label, string value, out int dir)
    {
        dir = 0;
        Rectangle r = new Rectangle(_bounds.X + 8, _cursorY, _bounds.Width - 16, RowH);
        Rectangle dec = new Rectangle(r.Right - 66, r.Y + 2, RowH, 24);
        Rectangle inc = new Rectangle(r.Right - 32, r.Y + 2, RowH, 24);
        if (_sb != null && RowVisible(r))
        {
            _sb.DrawString(_font, label, new Vector2(r.X, r.Y + 5), Color.White);
            _sb.DrawString(_font, value, new Vector2(r.X + 130, r.Y + 5), Color.Cyan, 0, Vector2.Zero, 0.9f,
                SpriteEffects.None, 0);
            DrawMiniButton(dec, "-");
            DrawMiniButton(inc, "+");
        }
        _cursorY += RowH;
        if (!RowVisible(r))
        {
            return false;
        }
        if (ClickedOrHeld(dec))
        {
            dir = -1;
            return true;
        }
        if (ClickedOrHeld(inc))
        {
            dir = 1;
            return true;
        }
        return false;
    }

    // A < value > row; dir is -1 or 1 on the pass where an arrow is clicked or held.
    protected bool CycleRow(string label, string value, out int dir)
    {
        dir = 0;
        Rectangle r = new Rectangle(_bounds.X + 8, _cursorY, _bounds.Width - 16, RowH);
        Rectangle prev = new Rectangle(r.X + 110, r.Y + 2, 26, 24);
        Rectangle next = new Rectangle(r.Right - 26, r.Y + 2, 26, 24);
        if (_sb != null && RowVisible(r))
        {
            _sb.DrawString(_font, label, new Vector2(r.X, r.Y + 5), Color.White);
            DrawMiniButton(prev, "<");
            DrawMiniButton(next, ">");
            Vector2 valueSize = _font.MeasureString(value) * 0.85f;
            // Centers the scaled value text in the gap between the two arrows.
            float vx = prev.Right + (next.X - prev.Right - valueSize.X) / 2f;
            _sb.DrawString(_font, value, new Vector2(vx, r.Y + 6), Color.Cyan, 0, Vector2.Zero, 0.85f,
                SpriteEffects.None, 0);
        }
        _cursorY += RowH;
        if (!RowVisible(r))
        {
            return false;
        }
        if (ClickedOrHeld(prev))
        {
            dir = -1;
            return true;
        }
        if (ClickedOrHeld(next))
        {
            dir = 1;
            return true;
        }
        return false;
    }

    // ---- Floating dropdown --------------------------------------------
    // One option list open at a time, drawn after the panel's rows so long
    // lists stay readable. DropdownRow records the anchor, opens the list on
    // a click, and returns the picked option on a later pass.

    private string _ddId;
    private string[] _ddOptions;
    private Rectangle _ddAnchor;
    private int _ddScroll;
    private string _ddPickedId;
    private string _ddPickedValue;
    private bool _ddJustOpened;

    /// <summary>
    /// A labelled control opening a scrollable option list beneath it.
    /// Returns true with the picked option on the pass after a pick;
    /// otherwise false and picked is null.
    /// </summary>
    protected bool DropdownRow(string id, string label, string[] options, string current, out string picked)
    {
        picked = null;
        Rectangle r = new Rectangle(_bounds.X + 8, _cursorY, _bounds.Width - 16, RowH);
        Rectangle button = new Rectangle(r.X + 110, r.Y + 2, r.Width - 110, 24);
        bool open = _ddId == id;
        if (_sb != null && RowVisible(r))
        {
            _sb.DrawString(_font, label, new Vector2(r.X, r.Y + 5), Color.White);
            bool hover = button.Contains(_mouse.Position);
            _sb.Draw(_pixel, button, open || hover ? new Color(55, 48, 70) : _rowBg);
            DrawBorder(button, open ? Color.Gold : _accent * 0.6f, 1);
            _sb.DrawString(_font, current, new Vector2(button.X + 6, button.Y + 3), Color.Cyan, 0, Vector2.Zero,
                0.85f, SpriteEffects.None, 0);
            _sb.DrawString(_font, "v", new Vector2(button.Right - 18, button.Y + 3), open ? Color.Gold : Color.Gray,
                0, Vector2.Zero, 0.85f, SpriteEffects.None, 0);
        }
        _cursorY += RowH;

        // A pick made by the overlay is handed back on the next walk, draw or input, by the row
        // with the matching id. That row then clears it so it is delivered once.
        if (_ddPickedId == id)
        {
            picked = _ddPickedValue;
            _ddPickedId = null;
            _ddPickedValue = null;
            return true;
        }

        // While the list is open, the anchor follows the row, so scrolling the panel keeps the
        // list attached to it.
        if (open)
        {
            _ddAnchor = button;
        }
        else if (RowVisible(r) && Clicked(button) && options != null && options.Length > 0)
        {
            _ddId = id;
            _ddOptions = options;
            _ddAnchor = button;
            _ddJustOpened = true;
            // Park the list so the current value sits inside the window.
            int curIndex = Array.IndexOf(options, current);
            // Example: current at index 10 sets scroll to 6, putting it fifth in the window. An
            // absent value gives -1, which clamps to 0.
            _ddScroll = Math.Max(0, curIndex - 4);
        }
        return false;
    }

    /// <summary>Draw the open list and resolve its pass. Called inside Walk.</summary>
    private void WalkDropdownOverlay()
    {
        if (_ddId == null || _ddOptions == null || _ddOptions.Length == 0)
        {
            return;
        }

        const int itemH = 26;
        const int showMax = 12;
        int shown = Math.Min(_ddOptions.Length, showMax);
        int scrollMax = Math.Max(0, _ddOptions.Length - shown);
        _ddScroll = Math.Clamp(_ddScroll, 0, scrollMax);

        int width = Math.Max(_ddAnchor.Width, 240);
        int height = shown * itemH + 8;
        int x = Math.Min(_ddAnchor.X, _bounds.Right - width - 4);
        int y = _ddAnchor.Bottom + 2;
        if (y + height > _bounds.Bottom - 4)
        {
            // If the list would run past the panel bottom, it flips above the anchor, but never
            // above the panel top plus 4.
            y = Math.Max(_bounds.Y + 4, _ddAnchor.Y - height - 2);
        }
        Rectangle list = new Rectangle(x, y, width, height);

        if (_processing)
        {
            int wheel = _mouse.ScrollWheelValue - _prevMouse.ScrollWheelValue;
            if (wheel != 0)
            {
                _ddScroll = Math.Clamp(_ddScroll - Math.Sign(wheel) * 3, 0, scrollMax);
            }
            // The click that opened the list is not a pick.
            if (_ddJustOpened)
            {
                _ddJustOpened = false;
                return;
            }
            if (_mouse.LeftButton == ButtonState.Pressed && _prevMouse.LeftButton == ButtonState.Released)
            {
                if (list.Contains(_mouse.Position))
                {
                    // Example: list.Y 300, mouse Y 360 and scroll 2 give (360 - 304) / 26 = 2, so
                    // the row is 4.
                    int row = _ddScroll + (_mouse.Position.Y - (list.Y + 4)) / itemH;
                    if (row >= 0 && row < _ddOptions.Length)
                    {
                        _ddPickedId = _ddId;
                        _ddPickedValue = _ddOptions[row];
                    }
                }
                // Any fresh click closes the list, whether it lands inside or outside. Rows
                // underneath never see it, because Clicked refuses while _ddId is set.
                CollapseDropdown();
            }
            return;
        }

        // The list is drawn last in the walk so it paints over the rows and the creator card.
        _sb.Draw(_pixel, list, new Color(18, 14, 28) * 0.98f);
        DrawBorder(list, Color.Gold, 2);
        for (int i = 0; i < shown; i++)
        {
            int index = _ddScroll + i;
            if (index >= _ddOptions.Length)
            {
                break;
            }
            Rectangle slot = new Rectangle(list.X + 4, list.Y + 4 + i * itemH, list.Width - 8, itemH);
            bool hover = slot.Contains(_mouse.Position);
            if (hover)
            {
                _sb.Draw(_pixel, slot, _btnHover * 0.6f);
            }
            _sb.DrawString(_font, _ddOptions[index], new Vector2(slot.X + 4, slot.Y + 3),
                hover ? Color.White : Color.LightGray, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
        }
        if (scrollMax > 0)
        {
            // Example: 30 options with 12 shown gives height 320 and a bar of 320 * 12 / 30 = 128
            // px, never less than 20.
            int barH = Math.Max(20, height * shown / _ddOptions.Length);
            int barY = list.Y + (int)((height - barH) * ((float)_ddScroll / scrollMax));
            _sb.Draw(_pixel, new Rectangle(list.Right - 6, barY, 4, barH), _accent);
        }
    }

    /// <summary>A square sprite preview under its picker; src crops a region
    /// of the texture when set, otherwise the whole texture is drawn.</summary>
    protected void PreviewRow(Texture2D tex, Rectangle? src, int size = 96)
    {
        Rectangle r = new Rectangle(_bounds.X + 118, _cursorY, size, size);
        if (_sb != null && tex != null && RowVisible(r))
        {
            _sb.Draw(_pixel, r, new Color(20, 16, 30));
            DrawBorder(r, _accent * 0.6f, 1);
            Rectangle dst = r;
            dst.Inflate(-4, -4);
            if (src.HasValue)
            {
                _sb.Draw(tex, dst, src.Value, Color.White);
            }
            else
            {
                _sb.Draw(tex, dst, Color.White);
            }
        }
        _cursorY += size + 6;
    }

    // A checkbox row; returns true on the pass where it is clicked.
    protected bool ToggleRow(string label, bool on)
    {
        Rectangle r = new Rectangle(_bounds.X + 16, _cursorY, _bounds.Width - 24, 26);
        Rectangle box = new Rectangle(r.X, r.Y + 4, 18, 18);
        if (_sb != null && RowVisible(r))
        {
            _sb.Draw(_pixel, box, _rowBg);
            DrawBorder(box, on ? Color.Gold : _accent * 0.5f, 1);
            if (on)
            {
                _sb.Draw(_pixel, new Rectangle(box.X + 4, box.Y + 4, 10, 10), Color.Gold);
            }
            _sb.DrawString(_font, label, new Vector2(box.Right + 8, r.Y + 3), on ? Color.White : Color.Gray,
                0, Vector2.Zero, 0.85f, SpriteEffects.None, 0);
        }
        _cursorY += 26;
        return RowVisible(r) && Clicked(r);
    }

    /// <summary>A list row with an x; RemoveClickedInstead tells the caller which one was clicked.</summary>
    protected bool RemovableRow(string label, bool equipStyle = false)
    {
        // The flag is reset at the start of every row, so the caller must read it before walking
        // the next one.
        RemoveClickedInstead = false;
        Rectangle r = new Rectangle(_bounds.X + 12, _cursorY, _bounds.Width - 20, 26);
        Rectangle removeRect = new Rectangle(r.Right - 24, r.Y + 3, 20, 20);
        if (_sb != null && RowVisible(r))
        {
            _sb.Draw(_pixel, r, equipStyle ? new Color(30, 45, 35) : _rowBg);
            DrawBorder(r, equipStyle ? Color.LimeGreen * 0.5f : _accent * 0.5f, 1);
            _sb.DrawString(_font, label, new Vector2(r.X + 5, r.Y + 4), Color.White, 0, Vector2.Zero, 0.75f,
                SpriteEffects.None, 0);
            _sb.DrawString(_font, "x", new Vector2(removeRect.X + 5, removeRect.Y), Color.Red);
        }
        _cursorY += 28;
        if (!RowVisible(r))
        {
            return false;
        }
        if (Clicked(removeRect))
        {
            RemoveClickedInstead = true;
            return true;
        }
        return Clicked(r);
    }

    protected bool Button(string label, bool danger = false)
    {
        Rectangle r = new Rectangle(_bounds.X + 8, _cursorY, _bounds.Width - 16, 34);
        if (_sb != null && RowVisible(r))
        {
            bool hover = r.Contains(_mouse.Position);
            Color color = danger ? (hover ? Color.Red : Color.DarkRed) : (hover ? _btnHover : _btn);
            _sb.Draw(_pixel, r, color);
            Vector2 size = _font.MeasureString(label);
            _sb.DrawString(_font, label, new Vector2(r.X + (r.Width - size.X) / 2f, r.Y + (r.Height - size.Y) / 2f),
                Color.White);
        }
        _cursorY += 38;
        return RowVisible(r) && Clicked(r);
    }

    private void DrawMiniButton(Rectangle r, string glyph)
    {
        bool hover = r.Contains(_mouse.Position);
        _sb.Draw(_pixel, r, hover ? _btnHover : _btn);
        Vector2 size = _font.MeasureString(glyph);
        _sb.DrawString(_font, glyph, new Vector2(r.X + (r.Width - size.X) / 2f, r.Y + (r.Height - size.Y) / 2f),
            Color.White);
    }

    protected void DrawBorder(Rectangle rect, Color color, int thickness)
    {
        if (_sb == null)
        {
            return;
        }
        _sb.Draw(_pixel, new Rectangle(rect.X, rect.Y, rect.Width, thickness), color);
        _sb.Draw(_pixel, new Rectangle(rect.X, rect.Bottom - thickness, rect.Width, thickness), color);
        _sb.Draw(_pixel, new Rectangle(rect.X, rect.Y, thickness, rect.Height), color);
        _sb.Draw(_pixel, new Rectangle(rect.Right - thickness, rect.Y, thickness, rect.Height), color);
    }

    /// <summary>
    /// Step a value that has a "no cap" sentinel below zero (e.g. cost/kills cap).
    /// `-` from the sentinel lands back on the default; `+` from it lands on one step.
    /// </summary>
    protected long StepLong(long value, int dir, long step, long defaultSentinel)
    {
        long size = step * (_stepBig ? 10 : 1);
        // A negative value means the sentinel. From it, + lands on one step, and - stays on the
        // sentinel. Example: step 5 from -1 with + gives 5. Then - gives 0, and another - gives
        // -5, which becomes the sentinel. Shift multiplies the step by 10.
        if (value < 0)
        {
            return dir > 0 ? size : defaultSentinel;
        }
        long next = value + dir * size;
        return next < 0 ? defaultSentinel : next;
    }

    protected float StepFloat(float value, int dir, float step, float defaultSentinel, float min = 0f)
    {
        float size = step * (_stepBig ? 10 : 1);
        if (value < 0)
        {
            // Same as StepLong, but the floor is min rather than 0. Leaving the sentinel with +
            // never lands below min.
            return dir > 0 ? Math.Max(min, size) : defaultSentinel;
        }
        float next = value + dir * size;
        return next < min ? defaultSentinel : next;
    }

    protected static string CycleValue(string[] options, string current, int dir)
    {
        int i = Array.IndexOf(options, current);
        if (i < 0)
        {
            i = 0;
        }
        // Adding Length keeps the sum non-negative when dir is -1. An unknown current counts as
        // index 0, so + from it gives options[1].
        i = (i + dir + options.Length) % options.Length;
        return options[i];
    }

    /// <summary>Applies newly pressed keys to text; returns true on Enter or Escape.</summary>
    protected static bool HandleTyping(KeyboardState kb, KeyboardState prevKb, ref string text, int maxLen)
    {
        // Keys.OemMinus is the MonoGame enum for the '-'/'_' key.
        bool shift = kb.IsKeyDown(Keys.LeftShift) || kb.IsKeyDown(Keys.RightShift);
        // Only keys newly pressed this frame count, so a held key types once.
        foreach (Keys key in kb.GetPressedKeys())
        {
            if (prevKb.IsKeyDown(key))
            {
                continue;
            }
            if (key == Keys.Enter || key == Keys.Escape)
            {
                // Enter or Escape ends typing immediately. Any other keys pressed in the same
                // frame are dropped.
                return true;
            }
            if (key == Keys.Back)
            {
                if (text.Length > 0)
                {
                    text = text.Substring(0, text.Length - 1);
                }
                // Backspace works even at maxLen, which is why it is handled before the length
                // check.
                continue;
            }
            if (text.Length >= maxLen)
            {
                continue;
            }
            switch (key)
            {
                case Keys.Space:
                    text += " ";
                    break;
                case >= Keys.A and <= Keys.Z:
                {
                    // Letters come out lowercase unless Shift is held. Digits ignore Shift.
                    char ch = (char)('A' + (key - Keys.A));
                    text += shift ? ch.ToString() : ch.ToString().ToLower();
                    break;
                }
                case >= Keys.D0 and <= Keys.D9:
                    text += (char)('0' + (key - Keys.D0));
                    break;
                case Keys.OemMinus:
                    text += shift ? "_" : "-";
                    break;
            }
        }
        return false;
    }

    protected static readonly string[] Elements = Enum.GetNames(typeof(ElementType));
    protected static readonly string[] Rarities = Enum.GetNames(typeof(EvvaBex.Interfaces.rarity));
    protected static readonly string[] Traits = Enum.GetNames(typeof(ItemTrait));

    protected static readonly string[] Stats =
        ["Damage", "Crit", "Armor", "Health", "AttackSpeed", "HealthPercent", "DotPercent"];
}
