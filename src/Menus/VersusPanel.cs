using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;
using System.Linq;
using App.Rendering;
using App.Strings;
using Core;


namespace Menus
{
    /// <summary>
    /// Modal panel that lists TraceRecord entries filtered by versus mode, keeps a short message
    /// log and a one-line text box, and reports user actions through its Action fields. The owner
    /// calls Update and Draw each frame; both return at once while the panel is closed.
    /// UpdateLayout runs on each Update, so all hit rectangles follow the current screen size.
    /// </summary>
    public class VersusPanel
    {
        public const string ModeName = "Versus";

        /// <summary>
        /// Each of these callbacks is invoked only when it is non-null, so leaving one unassigned
        /// silently disables that action.
        /// </summary>
        public Action<TraceRecord> ItemSelected;
        public Action<string> MessageSubmitted;
        public Action SecondaryPressed;
        public Action StartRequested;
        public Action CloseRequested;

        /// <summary>
        /// While false, Update and Draw return immediately without touching any state.
        /// </summary>
        private bool isOpen = false;
        public bool IsOpen() { return isOpen; }
        /// <summary>
        /// Holds only the records that passed the versus-mode filter in SetItems, in source order;
        /// indexes in selectedIndex and scrollOffset refer to this list.
        /// </summary>
        private List<TraceRecord> items = new List<TraceRecord>();
        /// <summary>
        /// -1 means no row is selected; SetItems and Open reset it, and every use checks it against
        /// items.Count.
        /// </summary>
        private int selectedIndex = -1;
        /// <summary>
        /// Index of the first item drawn in the list; it is kept between 0 and items.Count - 3 by
        /// the wheel clamp and EnsureSelectionVisible.
        /// </summary>
        private int scrollOffset = 0;
        private float animationTime = 0f;
        /// <summary>
        /// Runs from 0 to 1 and multiplies the alpha of every color drawn, giving the fade-in after
        /// Open.
        /// </summary>
        private float fade = 0f;

        
        /// <summary>
        /// Set by Open so that no input is processed until the left mouse button has been seen
        /// released at least once.
        /// </summary>
        private bool waitForRelease = true;
        private bool versusMode = false;
        public bool GetVersusMode() { return versusMode; }
        public void SetVersusMode(bool value) { versusMode = value; }
        /// <summary>
        /// While true the start button is drawn disabled and ignores clicks; SetItems clears it.
        /// </summary>
        private bool busy = false;
        /// <summary>
        /// Seconds since the last accepted start click; it only grows inside Update and is not
        /// reset by Open.
        /// </summary>
        private float startCooldown = 0f;
        private const int LogPageSize = 10;
        private string statusText = StringTable.aXR();
        private int logScroll = 0;
        /// <summary>
        /// Capped at 20 entries by AppendLog, with the oldest dropped first.
        /// </summary>
        private List<string> logLines = new List<string>();


        private Rectangle panelBounds, listBounds, logBounds;

        private Rectangle startButton, sendButton, secondaryButton, closeButton;

        private Rectangle inputBounds;
        private bool inputFocused = false;
        private string inputText = StringTable.t();


        private Rectangle renderToggleBounds, toggle2DBounds, toggle3DBounds;


        private readonly Color panelBackground = new Color(12, 10, 22);
        private readonly Color accentPurple = new Color(138, 43, 226);
        private readonly Color gold = new Color(255, 215, 0);
        private readonly Color lightPurple = new Color(180, 100, 255);
        private readonly Color buttonBackground = new Color(18, 14, 32);
        private readonly Color buttonHover = new Color(35, 25, 60);
        private readonly Color rowBackground = new Color(25, 20, 40);
        private readonly Color rowSelected = new Color(50, 35, 80);
        private readonly Color rowHover = new Color(40, 30, 60);
        private readonly Color textColor = Color.White;
        private readonly Color mutedText = new Color(180, 180, 200);
        private readonly Color warningColor = new Color(255, 180, 50);
        private readonly Color successColor = new Color(100, 255, 100);

        private Texture2D pixel;
        private SpriteFont font;


        private const int MaxInputLength = 12;
        private const int ItemHeight = 80;
        private const int VisibleItems = 3;
        private const float StartCooldownSeconds = 3f;
        /// <summary>
        /// Takes the shared 1x1 texture and font from the GameSession singleton, so that session
        /// must exist before the panel is built.
        /// </summary>
        public VersusPanel()
        {
            pixel = GameSession.GetInstance().textures.GetTexture01();
            font = GameSession.GetInstance().Font;
        }
        /// <summary>
        /// Resets fade, selection, scroll and input so each opening starts clean; the log, the
        /// items and startCooldown are kept.
        /// </summary>
        public void Open()
        {
            isOpen = true;
            fade = 0f;
            waitForRelease = true;
            selectedIndex = -1;
            scrollOffset = 0;
            inputText = StringTable.t();
            inputFocused = false;
            UpdateLayout();
        }
        public void Close()
        {
            isOpen = false;
        }
        /// <summary>
        /// Rebuilds items from source, keeping non-null records whose Description equality with
        /// StringTable.jO() matches GetVersusMode(). In versus mode only matching records pass,
        /// otherwise only non-matching ones. A null source yields an empty list. The first row is
        /// selected when any record passes, and the status line is set to an empty-list text or a
        /// count, e.g. 4 records gives aXS() + "4" + aXs().
        /// </summary>
        public void SetItems(List<TraceRecord> source)
        {
            items = new List<TraceRecord>();
            if (source != null)
            {
                foreach (TraceRecord item in source)
                {
                    if (item != null && (item.Description == StringTable.jO()) == GetVersusMode())
                    {
                        items.Add(item);
                    }
                }
            }
            busy = false;
            if (items.Count == 0)
            {
                statusText = StringTable.aXr();
            }
            else
            {
                statusText = StringTable.aXS() + items.Count + StringTable.aXs();
            }
            selectedIndex = (items.Count > 0) ? 0 : -1;
            scrollOffset = 0;
        }

        /// <summary>
        /// Setting true also replaces the status text; setting false leaves the status text as it
        /// was.
        /// </summary>
        public void SetBusy(bool value)
        {
            busy = value;
            if (value)
            {
                statusText = StringTable.aXT();
            }
        }
        public void SetStatus(string text)
        {
            statusText = text;
        }
        /// <summary>
        /// A line starting with aXt() loses its first eight characters before it is stored. After
        /// adding, the oldest lines are dropped until at most 20 remain, and logScroll points ten
        /// lines from the end, e.g. 20 lines give 10 and 6 lines give 0.
        /// </summary>
        public void AppendLog(string line)
        {
            if (line.StartsWith(StringTable.aXt()))
            {
                line = line.Substring(8);
            }
            logLines.Add(line);
            while (logLines.Count > 20)
            {
                logLines.RemoveAt(0);
            }
            logScroll = System.Math.Max(0, logLines.Count - 10);
        }
        public void ClearLog()
        {
            logLines.Clear();
            logScroll = 0;
        }

        /// <summary>
        /// Centers a 750x720 panel and stacks the regions down it: list at +100 (250 tall), log 15
        /// below (150 tall), input row 15 below that, and the button row 20 below the input. Four
        /// 160-wide buttons with three 15-pixel gaps take 685 pixels, so they start (750 - 685) / 2
        /// = 32 pixels in. The render toggle shares the input row at the right margin and is split
        /// into two equal halves.
        /// </summary>
        private void UpdateLayout()
        {
            int screenWidth = GameSession.GetInstance().ScreenWidth;
            int screenHeight = GameSession.GetInstance().ScreenHeight;
            int panelWidth = 750;
            int panelHeight = 720;
            panelBounds = new Rectangle((screenWidth - panelWidth) / 2, (screenHeight - panelHeight) / 2, panelWidth, panelHeight);
            int margin = 30;
            int buttonWidth = 160;
            int buttonHeight = 50;
            int buttonGap = 15;
            listBounds = new Rectangle(panelBounds.X + margin, panelBounds.Y + 100, panelBounds.Width - margin * 2, 250);
            int logHeight = 150;
            logBounds = new Rectangle(panelBounds.X + margin, listBounds.Bottom + 15, panelBounds.Width - margin * 2, logHeight);
            int inputY = logBounds.Bottom + 15;
            inputBounds = new Rectangle(panelBounds.X + margin, inputY, 300, 40);
            int toggleWidth = 180;
            renderToggleBounds = new Rectangle(panelBounds.Right - margin - toggleWidth, inputY, toggleWidth, 40);
            int halfWidth = renderToggleBounds.Width / 2;
            toggle2DBounds = new Rectangle(renderToggleBounds.X, renderToggleBounds.Y, halfWidth, renderToggleBounds.Height);
            toggle3DBounds = new Rectangle(renderToggleBounds.X + halfWidth, renderToggleBounds.Y, renderToggleBounds.Width - halfWidth, renderToggleBounds.Height);
            int buttonsY = inputBounds.Bottom + 20;
            int buttonsWidth = buttonWidth * 4 + buttonGap * 3;
            int buttonsX = panelBounds.X + (panelBounds.Width - buttonsWidth) / 2;
            startButton = new Rectangle(buttonsX, buttonsY, buttonWidth, buttonHeight);
            sendButton = new Rectangle(buttonsX + buttonWidth + buttonGap, buttonsY, buttonWidth, buttonHeight);
            secondaryButton = new Rectangle(buttonsX + (buttonWidth + buttonGap) * 2, buttonsY, buttonWidth, buttonHeight);
            closeButton = new Rectangle(buttonsX + (buttonWidth + buttonGap) * 3, buttonsY, buttonWidth, buttonHeight);
        }
        /// <summary>
        /// Advances timers, then handles input in a fixed order: list scroll, keyboard navigation,
        /// Escape, text entry, then mouse clicks. The previous-state arguments turn key and button
        /// states into single-frame press edges.
        /// </summary>
        public void Update(GameTime gameTime, MouseState mouse, MouseState previousMouse, KeyboardState keyboard, KeyboardState previousKeyboard)
        {
            if (!isOpen)
            {
                return;
            }
            float delta = (float)gameTime.ElapsedGameTime.TotalSeconds;
            animationTime += delta;
            // Adding delta * 4 brings fade from 0 to 1 in a quarter second.
            fade = System.Math.Min(1f, fade + delta * 4f);
            startCooldown += delta;
            UpdateLayout();
            // Returns early every frame until the button is up, so a press still held from before
            // opening cannot trigger anything.
            if (waitForRelease)
            {
                if (mouse.LeftButton == ButtonState.Released)
                {
                    waitForRelease = false;
                }
                return;
            }
            // Scrolling only applies while the cursor is over the list. Each 120 units of wheel
            // movement shift one row, and integer division ignores smaller amounts; wheel up
            // (positive) moves toward the top, e.g. offset 4 with delta +240 becomes 2.
            int scrollDelta = mouse.ScrollWheelValue - previousMouse.ScrollWheelValue;
            if (scrollDelta != 0 && listBounds.Contains(mouse.Position))
            {
                int maxScroll = System.Math.Max(0, items.Count - 3);
                scrollOffset = MathHelper.Clamp(scrollOffset - scrollDelta / 120, 0, maxScroll);
            }
            // Arrow keys and Enter drive the list only when the text box is unfocused; while it is
            // focused, Enter is handled by HandleTextInput instead.
            if (!inputFocused)
            {
                if (keyboard.IsKeyDown(Keys.Up) && !previousKeyboard.IsKeyDown(Keys.Up) && selectedIndex > 0)
                {
                    selectedIndex--;
                    EnsureSelectionVisible();
                }
                if (keyboard.IsKeyDown(Keys.Down) && !previousKeyboard.IsKeyDown(Keys.Down) && selectedIndex < items.Count - 1)
                {
                    selectedIndex++;
                    EnsureSelectionVisible();
                }
                if (keyboard.IsKeyDown(Keys.Enter) && !previousKeyboard.IsKeyDown(Keys.Enter) && selectedIndex >= 0)
                {
                    ActivateSelected();
                }
            }
            // Escape first only removes focus from the text box; a second press, with the box
            // unfocused, asks the owner to close.
            if (keyboard.IsKeyDown(Keys.Escape) && !previousKeyboard.IsKeyDown(Keys.Escape))
            {
                if (inputFocused)
                {
                    inputFocused = false;
                }
                else if (CloseRequested != null)
                {
                    CloseRequested();
                }
            }
            if (inputFocused)
            {
                HandleTextInput(keyboard, previousKeyboard);
            }
            // Runs once per fresh left-button press. Every region below is tested independently
            // against the same click position.
            if (mouse.LeftButton == ButtonState.Pressed && previousMouse.LeftButton == ButtonState.Released)
            {
                // Any click outside the text box removes its focus.
                if (inputBounds.Contains(mouse.Position))
                {
                    inputFocused = true;
                }
                else
                {
                    inputFocused = false;
                }
                if (listBounds.Contains(mouse.Position))
                {
                    // Maps the click to a row by 80-pixel steps from the list top, e.g. offsetY
                    // 170 with scrollOffset 2 gives index 4; indexes outside the item list are
                    // ignored.
                    int offsetY = mouse.Y - listBounds.Y;
                    int clickedIndex = scrollOffset + offsetY / 80;
                    if (clickedIndex >= 0 && clickedIndex < items.Count)
                    {
                        selectedIndex = clickedIndex;
                    }
                }
                // The click is accepted only when not busy and at least 3 seconds have passed
                // since the last accepted start; it then marks the panel busy before notifying the
                // owner.
                if (startButton.Contains(mouse.Position) && !busy && startCooldown >= 3f)
                {
                    startCooldown = 0f;
                    busy = true;
                    statusText = StringTable.aXT();
                    if (StartRequested != null)
                    {
                        StartRequested();
                    }
                }
                // Non-blank text takes priority and is sent trimmed; the box is not cleared
                // afterwards. With blank text the button acts like Enter on the selected row.
                if (sendButton.Contains(mouse.Position))
                {
                    if (!string.IsNullOrWhiteSpace(inputText))
                    {
                        if (MessageSubmitted != null)
                        {
                            MessageSubmitted(inputText.Trim());
                        }
                    }
                    else if (selectedIndex >= 0 && selectedIndex < items.Count)
                    {
                        ActivateSelected();
                    }
                }
                // The left half selects 2D and the right half 3D; the settings are saved only when
                // the value actually changes.
                if (renderToggleBounds.Contains(mouse.Position))
                {
                    bool render3D = toggle3DBounds.Contains(mouse.Position);
                    if (EvvaBex.Settings.SettingsManager.Current.Render3D != render3D)
                    {
                        EvvaBex.Settings.SettingsManager.Current.Render3D = render3D;
                        EvvaBex.Settings.SettingsManager.Save();
                    }
                }
                if (secondaryButton.Contains(mouse.Position) && SecondaryPressed != null)
                {
                    SecondaryPressed();
                }
                if (closeButton.Contains(mouse.Position) && CloseRequested != null)
                {
                    CloseRequested();
                }
            }
        }

        /// <summary>
        /// Backspace removes one character per press edge, and Enter with non-blank text submits
        /// and returns so no other key is typed that frame. Only keys newly pressed this frame are
        /// typed, and only while the text is under 12 characters.
        /// </summary>
        private void HandleTextInput(KeyboardState keyboard, KeyboardState previousKeyboard)
        {
            if (keyboard.IsKeyDown(Keys.Back) && !previousKeyboard.IsKeyDown(Keys.Back) && inputText.Length > 0)
            {
                inputText = inputText.Substring(0, inputText.Length - 1);
            }
            if (keyboard.IsKeyDown(Keys.Enter) && !previousKeyboard.IsKeyDown(Keys.Enter) && !string.IsNullOrWhiteSpace(inputText))
            {
                if (MessageSubmitted != null)
                {
                    MessageSubmitted(inputText.Trim());
                }
                return;
            }
            Keys[] pressedKeys = keyboard.GetPressedKeys();
            foreach (Keys key in pressedKeys)
            {
                if (previousKeyboard.IsKeyDown(key))
                {
                    continue;
                }
                char? typed = KeyToChar(key, keyboard.IsKeyDown(Keys.LeftShift) || keyboard.IsKeyDown(Keys.RightShift));
                if (typed.HasValue && inputText.Length < 12)
                {
                    inputText += typed.Value;
                }
            }
        }
        /// <summary>
        /// Relies on the XNA Keys values matching character codes: A..Z are 65..90 and D0..D9 are
        /// 48..57, so those map straight through, while NumPad0..NumPad9 are 96..105 and are
        /// shifted down, e.g. NumPad7 (103) gives 48 + 7 = '7'. Letters are lowercased unless shift
        /// is held; any other key returns null.
        /// </summary>
        private char? KeyToChar(Keys key, bool shift)
        {
            if (key >= Keys.A && key <= Keys.Z)
            {
                char c = (char)(65 + ((int)key - 65));
                return shift ? c : char.ToLower(c);
            }
            if (key >= Keys.D0 && key <= Keys.D9)
            {
                return (char)(48 + ((int)key - 48));
            }
            if (key >= Keys.NumPad0 && key <= Keys.NumPad9)
            {
                return (char)(48 + ((int)key - 96));
            }
            return null;
        }

        /// <summary>
        /// Records whose IsEnabled is true are not passed on; the status text changes instead, and
        /// only other records reach ItemSelected.
        /// </summary>
        private void ActivateSelected()
        {
            if (selectedIndex >= 0 && selectedIndex < items.Count)
            {
                if (items[selectedIndex].IsEnabled)
                {
                    statusText = StringTable.aXU();
                }
                else if (ItemSelected != null)
                {
                    ItemSelected(items[selectedIndex]);
                }
            }
        }
        /// <summary>
        /// Scrolls the three-row window just enough to include the selection, e.g. offset 0 with
        /// selection 3 becomes 3 - 3 + 1 = 1.
        /// </summary>
        private void EnsureSelectionVisible()
        {
            if (selectedIndex < scrollOffset)
            {
                scrollOffset = selectedIndex;
            }
            else if (selectedIndex >= scrollOffset + 3)
            {
                scrollOffset = selectedIndex - 3 + 1;
            }
        }

        /// <summary>
        /// Draws back to front: a darkening overlay at up to 85% black, the frame, a title with a
        /// 2-pixel shadow, status, list, log, input, toggle and buttons. The title text depends on
        /// versus mode, and the start and send buttons show as disabled under the same conditions
        /// Update uses to accept them.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            if (!isOpen)
            {
                return;
            }
            float overlayAlpha = fade * 0.85f;
            spriteBatch.Draw(pixel, new Rectangle(0, 0, GameSession.GetInstance().ScreenWidth, GameSession.GetInstance().ScreenHeight), Color.Black * overlayAlpha);
            DrawPanelFrame(spriteBatch);
            string title = (GetVersusMode() ? StringTable.aXV() : StringTable.aXu());
            Vector2 titleSize = font.MeasureString(title);
            Vector2 titlePos = new Vector2(panelBounds.X + (panelBounds.Width - titleSize.X) / 2f, panelBounds.Y + 25);
            spriteBatch.DrawString(font, title, titlePos + new Vector2(2f, 2f), lightPurple * 0.5f * fade);
            spriteBatch.DrawString(font, title, titlePos, gold * fade);
            Vector2 statusSize = font.MeasureString(statusText);
            Vector2 statusPos = new Vector2(panelBounds.X + (panelBounds.Width - statusSize.X) / 2f, panelBounds.Y + 65);
            spriteBatch.DrawString(font, statusText, statusPos, mutedText * fade);
            DrawItemList(spriteBatch);
            DrawLog(spriteBatch);
            DrawInputBox(spriteBatch);
            // Update and Draw get the mouse differently; Draw reads ScaledMouse directly for hover
            // effects.
            MouseState mouse = ScaledMouse.GetScaledState();
            DrawRenderToggle(spriteBatch, mouse);
            DrawButton(spriteBatch, startButton, busy ? StringTable.hs() : StringTable.aXv(), mouse, !busy && startCooldown >= 3f);
            DrawButton(spriteBatch, sendButton, StringTable.aXW(), mouse, selectedIndex >= 0 || !string.IsNullOrWhiteSpace(inputText));
            DrawButton(spriteBatch, secondaryButton, StringTable.aXw(), mouse, true);
            DrawButton(spriteBatch, closeButton, StringTable.aWY(), mouse, true);
        }
        private void DrawPanelFrame(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(pixel, panelBounds, panelBackground * fade);
            // Sine at 2 radians per second gives a border brightness between 0.4 and 1.0 that
            // repeats about every 3.14 seconds.
            float pulse = (float)System.Math.Sin(animationTime * 2f) * 0.3f + 0.7f;
            Color borderColor = accentPurple * pulse * fade;
            int thickness = 3;
            spriteBatch.Draw(pixel, new Rectangle(panelBounds.X, panelBounds.Y, panelBounds.Width, thickness), borderColor);
            spriteBatch.Draw(pixel, new Rectangle(panelBounds.X, panelBounds.Bottom - thickness, panelBounds.Width, thickness), borderColor);
            spriteBatch.Draw(pixel, new Rectangle(panelBounds.X, panelBounds.Y, thickness, panelBounds.Height), borderColor);
            spriteBatch.Draw(pixel, new Rectangle(panelBounds.Right - thickness, panelBounds.Y, thickness, panelBounds.Height), borderColor);
            DrawCorner(spriteBatch, panelBounds.X, panelBounds.Y, 1, 1);
            DrawCorner(spriteBatch, panelBounds.Right, panelBounds.Y, -1, 1);
            DrawCorner(spriteBatch, panelBounds.X, panelBounds.Bottom, 1, -1);
            DrawCorner(spriteBatch, panelBounds.Right, panelBounds.Bottom, -1, -1);
        }
        /// <summary>
        /// Draws an L-shaped 15-pixel gold mark at a panel corner; the direction signs pick which
        /// way each 2-pixel arm extends, and negative directions step back 2 pixels so the arm
        /// stays inside the panel edge.
        /// </summary>
        private void DrawCorner(SpriteBatch spriteBatch, int x, int y, int directionX, int directionY)
        {
            int length = 15;
            Color color = gold * fade;
            if (directionX > 0)
            {
                spriteBatch.Draw(pixel, new Rectangle(x, y, length, 2), color);
            }
            else
            {
                spriteBatch.Draw(pixel, new Rectangle(x - length, y + ((directionY > 0) ? 0 : (-2)), length, 2), color);
            }
            if (directionY > 0)
            {
                spriteBatch.Draw(pixel, new Rectangle((directionX > 0) ? x : (x - 2), y, 2, length), color);
            }
            else
            {
                spriteBatch.Draw(pixel, new Rectangle((directionX > 0) ? x : (x - 2), y - length, 2, length), color);
            }
        }
        /// <summary>
        /// Shows an empty-list message when there are no items; otherwise it draws up to three
        /// 75-pixel rows spaced 80 apart from scrollOffset. Selection outranks hover for highlight
        /// and border. Heading and detail pass through Sanitize, while summary and state are drawn
        /// as given and right-aligned; enabled records show their state in the warning color.
        /// </summary>
        private void DrawItemList(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(pixel, listBounds, new Color(15, 12, 25) * fade);
            DrawBorder(spriteBatch, listBounds, accentPurple * 0.5f * fade, 1);
            if (items.Count == 0)
            {
                string emptyText = StringTable.aXX();
                Vector2 emptySize = font.MeasureString(emptyText);
                Vector2 emptyPos = new Vector2(listBounds.X + (listBounds.Width - emptySize.X) / 2f, listBounds.Y + (listBounds.Height - emptySize.Y) / 2f);
                spriteBatch.DrawString(font, emptyText, emptyPos, mutedText * 0.7f * fade);
                return;
            }
            MouseState mouse = ScaledMouse.GetScaledState();
            int visibleCount = System.Math.Min(3, items.Count - scrollOffset);
            for (int row = 0; row < visibleCount; row++)
            {
                int index = scrollOffset + row;
                TraceRecord item = items[index];
                Rectangle rowBounds = new Rectangle(listBounds.X + 5, listBounds.Y + 5 + row * 80, listBounds.Width - 10, 75);
                bool hovered = rowBounds.Contains(mouse.Position);
                bool selected = index == selectedIndex;
                Color background = (selected ? rowSelected : (hovered ? rowHover : rowBackground));
                spriteBatch.Draw(pixel, rowBounds, background * fade);
                if (selected)
                {
                    DrawBorder(spriteBatch, rowBounds, gold * fade, 2);
                }
                else if (hovered)
                {
                    DrawBorder(spriteBatch, rowBounds, lightPurple * 0.7f * fade, 1);
                }
                string heading = Sanitize(item.Subtitle + StringTable.aXx());
                Vector2 headingPos = new Vector2(rowBounds.X + 15, rowBounds.Y + 10);
                spriteBatch.DrawString(font, heading, headingPos, textColor * fade);
                string detail = Sanitize(StringTable.aXY() + item.Description);
                Vector2 detailPos = new Vector2(rowBounds.X + 15, rowBounds.Y + 40);
                spriteBatch.DrawString(font, detail, detailPos, mutedText * fade);
                string summary = item.BuildSummary;
                Vector2 summarySize = font.MeasureString(summary);
                Vector2 summaryPos = new Vector2(rowBounds.Right - summarySize.X - 80f, (float)(rowBounds.Y + 15));
                spriteBatch.DrawString(font, summary, summaryPos, lightPurple * fade);
                string state = item.DescribeState;
                Vector2 stateSize = font.MeasureString(state);
                Vector2 statePos = new Vector2(rowBounds.Right - stateSize.X - 15f, (float)(rowBounds.Y + 40));
                Color stateColor = (item.IsEnabled ? warningColor : successColor);
                spriteBatch.DrawString(font, state, statePos, stateColor * fade);
            }
            // Scrollbar height scales with the visible share, at least 30 pixels, e.g. 10 items
            // give 250 * 3 / 10 = 75, and the thumb moves (250 - 75) / 7 = 25 pixels per row of
            // offset.
            if (items.Count > 3)
            {
                int trackHeight = listBounds.Height;
                int thumbHeight = System.Math.Max(30, trackHeight * 3 / items.Count);
                int maxScroll = items.Count - 3;
                int thumbY = listBounds.Y + scrollOffset * (trackHeight - thumbHeight) / maxScroll;
                Rectangle track = new Rectangle(listBounds.Right - 8, listBounds.Y, 6, trackHeight);
                spriteBatch.Draw(pixel, track, new Color(30, 25, 50) * fade);
                Rectangle thumb = new Rectangle(listBounds.Right - 8, thumbY, 6, thumbHeight);
                spriteBatch.Draw(pixel, thumb, lightPurple * fade);
            }
        }
        /// <summary>
        /// The caret string is appended during alternate half-second intervals of animationTime,
        /// making it blink. When the box is empty and unfocused a dim placeholder replaces the
        /// text.
        /// </summary>
        private void DrawInputBox(SpriteBatch spriteBatch)
        {
            string label = StringTable.aXy();
            Vector2 labelPos = new Vector2(inputBounds.X, inputBounds.Y - 25);
            spriteBatch.DrawString(font, label, labelPos, mutedText * fade);
            Color background = (inputFocused ? new Color(35, 30, 55) : new Color(25, 20, 40));
            spriteBatch.Draw(pixel, inputBounds, background * fade);
            Color borderColor = (inputFocused ? gold : (accentPurple * 0.5f));
            DrawBorder(spriteBatch, inputBounds, borderColor * fade, inputFocused ? 2 : 1);
            string shown = inputText;
            if (inputFocused && (int)(animationTime * 2f) % 2 == 0)
            {
                shown += StringTable.FX();
            }
            if (string.IsNullOrEmpty(inputText) && !inputFocused)
            {
                shown = StringTable.aXZ();
                spriteBatch.DrawString(font, shown, new Vector2(inputBounds.X + 10, inputBounds.Y + 8), mutedText * 0.5f * fade);
            }
            else
            {
                spriteBatch.DrawString(font, shown, new Vector2(inputBounds.X + 10, inputBounds.Y + 8), textColor * fade);
            }
        }
        /// <summary>
        /// With the 150-pixel log height, (150 - 30) / 18 gives 6 lines, so only the newest six
        /// entries are drawn even though up to 20 are kept.
        /// </summary>
        private void DrawLog(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(pixel, logBounds, new Color(8, 6, 15) * fade);
            DrawBorder(spriteBatch, logBounds, new Color(80, 60, 120) * fade, 1);
            string header = StringTable.aXz();
            spriteBatch.DrawString(font, header, new Vector2(logBounds.X + 8, logBounds.Y + 4), lightPurple * 0.8f * fade);
            if (logLines.Count == 0)
            {
                spriteBatch.DrawString(font, StringTable.axA(), new Vector2(logBounds.X + 8, logBounds.Y + 28), mutedText * 0.4f * fade);
                return;
            }
            int lineHeight = 18;
            int startY = logBounds.Y + 26;
            int maxLines = (logBounds.Height - 30) / lineHeight;
            int first = System.Math.Max(0, logLines.Count - maxLines);
            for (int i = first; i < logLines.Count; i++)
            {
                int line = i - first;
                if (line >= maxLines)
                {
                    break;
                }
                string text = logLines[i];
                float maxWidth = logBounds.Width - 16;
                // Each pass cuts four characters and appends hs() until the line fits the log
                // width or is too short to cut further.
                while (font.MeasureString(text).X > maxWidth && text.Length > 3)
                {
                    text = text.Substring(0, text.Length - 4) + StringTable.hs();
                }
                // The first matching substring test picks the color, so a line matching more than
                // one group takes the earliest group below.
                Color color = mutedText * 0.7f;
                if (text.Contains(StringTable.axa()) || text.Contains(StringTable.axB()))
                {
                    color = successColor * 0.9f;
                }
                else if (text.Contains(StringTable.axb()) || text.Contains(StringTable.axC()))
                {
                    color = warningColor * 0.9f;
                }
                else if (text.Contains(StringTable.axc()) || text.Contains(StringTable.axD()))
                {
                    color = Color.Salmon * 0.9f;
                }
                else if (text.Contains(StringTable.axd()))
                {
                    color = lightPurple * 0.9f;
                }
                spriteBatch.DrawString(font, text, new Vector2(logBounds.X + 8, startY + line * lineHeight), color * fade);
            }
        }
        /// <summary>
        /// Draws a small scaled label above the toggle, a 2-pixel accent frame made by filling an
        /// inflated rectangle and covering its middle, the two options, and a divider at the split.
        /// The active half comes from the saved Render3D setting.
        /// </summary>
        private void DrawRenderToggle(SpriteBatch spriteBatch, MouseState mouse)
        {
            bool render3D = EvvaBex.Settings.SettingsManager.Current.Render3D;
            string label = StringTable.aWS();
            float labelScale = 0.7f;
            Vector2 labelSize = font.MeasureString(label) * labelScale;
            spriteBatch.DrawString(font, label, new Vector2(renderToggleBounds.Center.X - labelSize.X / 2f, (float)(renderToggleBounds.Y) - labelSize.Y - 4f), gold * (0.75f * fade), 0f, Vector2.Zero, labelScale, SpriteEffects.None, 0f);
            Rectangle outline = renderToggleBounds;
            outline.Inflate(2, 2);
            spriteBatch.Draw(pixel, outline, accentPurple * (0.55f * fade));
            spriteBatch.Draw(pixel, renderToggleBounds, buttonBackground * fade);
            DrawToggleOption(spriteBatch, toggle2DBounds, StringTable.aWs(), !render3D, mouse);
            DrawToggleOption(spriteBatch, toggle3DBounds, StringTable.aWT(), render3D, mouse);
            spriteBatch.Draw(pixel, new Rectangle(toggle3DBounds.X - 1, renderToggleBounds.Y + 4, 2, renderToggleBounds.Height - 8), accentPurple * (0.5f * fade));
        }
        private void DrawToggleOption(SpriteBatch spriteBatch, Rectangle bounds, string text, bool active, MouseState mouse)
        {
            bool hovered = bounds.Contains(mouse.Position);
            if (active)
            {
                // The active fill alpha pulses between 0.28 and 0.36 of fade.
                float pulse = (float)System.Math.Sin(animationTime * 3f) * 0.5f + 0.5f;
                Rectangle inner = bounds;
                inner.Inflate(-3, -3);
                spriteBatch.Draw(pixel, inner, gold * ((0.28f + pulse * 0.08f) * fade));
                spriteBatch.Draw(pixel, new Rectangle(inner.X, inner.Bottom - 2, inner.Width, 2), gold * (0.9f * fade));
            }
            else if (hovered)
            {
                Rectangle inner = bounds;
                inner.Inflate(-3, -3);
                spriteBatch.Draw(pixel, inner, buttonHover * fade);
            }
            float scale = 0.9f;
            Vector2 size = font.MeasureString(text) * scale;
            Vector2 position = new Vector2(bounds.Center.X - size.X / 2f, bounds.Center.Y - size.Y / 2f);
            // An active option stays white even under the cursor; inactive ones turn gold on hover
            // and dim otherwise.
            Color color = (active ? Color.White : (hovered ? gold : Color.White * 0.55f));
            spriteBatch.DrawString(font, text, position + Vector2.One, Color.Black * (0.6f * fade), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, text, position, color * fade, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }
        /// <summary>
        /// Hover effects apply only to enabled buttons; a hovered border pulses between 0.8 and 1.0
        /// brightness and thickens to 2 pixels.
        /// </summary>
        private void DrawButton(SpriteBatch spriteBatch, Rectangle bounds, string text, MouseState mouse, bool enabled)
        {
            bool hovered = bounds.Contains(mouse.Position) && enabled;
            float pulse = (hovered ? ((float)System.Math.Sin(animationTime * 4f) * 0.1f + 0.9f) : 1f);
            Color background = (enabled ? (hovered ? buttonHover : buttonBackground) : new Color(20, 18, 30));
            spriteBatch.Draw(pixel, bounds, background * fade);
            Color borderColor = (enabled ? (hovered ? gold : accentPurple * 0.7f) : new Color(50, 45, 70));
            DrawBorder(spriteBatch, bounds, borderColor * pulse * fade, hovered ? 2 : 1);
            Vector2 size = font.MeasureString(text);
            Vector2 position = new Vector2(bounds.X + (bounds.Width - size.X) / 2f, bounds.Y + (bounds.Height - size.Y) / 2f);
            Color color = (enabled ? (hovered ? gold : textColor) : (mutedText * 0.5f));
            spriteBatch.DrawString(font, text, position, color * fade);
        }
        /// <summary>
        /// All four strips are drawn inside bounds, so a thicker border grows inward and never
        /// covers neighboring regions.
        /// </summary>
        private void DrawBorder(SpriteBatch spriteBatch, Rectangle bounds, Color color, int thickness)
        {
            spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, bounds.Width, thickness), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Bottom - thickness, bounds.Width, thickness), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, thickness, bounds.Height), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.Right - thickness, bounds.Y, thickness, bounds.Height), color);
        }
        /// <summary>
        /// Keeps only printable ASCII characters 32 through 126, so newlines, tabs and non-ASCII
        /// letters are removed; null or empty input returns StringTable.t().
        /// </summary>
        private string Sanitize(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return StringTable.t();
            }
            return new string(Enumerable.ToArray(Enumerable.Where(text, (char c) => c >= 32 && c <= 126)));
        }
    }
}
