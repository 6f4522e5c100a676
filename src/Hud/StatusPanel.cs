/*
 * Shows a centered HUD panel that lists the modifiers of a ModifierStack, with an optional
 * countdown bar and two clickable buttons. Open stores the stack and resets the animation state.
 * Update then advances the timers each frame and handles clicks, and Draw lays out and paints the
 * panel. Draw records the button and panel rectangles and their visibility flags. The next Update
 * hit-tests clicks against them, so Draw must run between Updates for clicks to land where the
 * buttons were last drawn. The panel slides in from above, auto-collapses after a delay, and eases
 * toward the top edge once collapsed.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using App.Rendering;
using App.Strings;
using Core;

namespace Hud
{
    /// <summary>
    /// Holds one ModifierStack between Open and Close; every timer and progress value lives in 0..1
    /// or seconds and is advanced only in Update, while Draw reads them and writes back the
    /// hit-test rectangles.
    /// </summary>
    internal class StatusPanel
    {
        // Graphics resources
        private SpriteFont _font;
        private Texture2D _pixel;
        
        // State
        private ModifierStack _modifiers;
        /// <summary>
        /// Gates both Update and Draw; set by Open and cleared by Close.
        /// </summary>
        private bool _isActive;
        /// <summary>
        /// Fade and drop-in progress from 0 to 1, reaching 1 after _introDuration seconds (0.5 s at
        /// 0.5 per second of progress).
        /// </summary>
        private float _introProgress;
        /// <summary>
        /// Seconds since the panel was last opened or clicked; once it reaches AutoCollapseDelay
        /// while expanded, Update collapses the panel.
        /// </summary>
        private float _expandedTime;
        private const float AutoCollapseDelay = 5.0f;
        public bool IsActive {
            get { return _isActive; }
        }
        /// <summary>
        /// Rate of _expandProgress per second, so a full expand or collapse takes 1 / 4 = 0.25 s.
        /// </summary>
        private const float CollapseSpeed = 4.0f;
        
        // Animation states
        private bool _slideToTop;
        /// <summary>
        /// Seconds the intro takes; Update divides elapsed time by it.
        /// </summary>
        private float _introDuration = 0.5f; // Slide in duration
        /// <summary>
        /// Target state for the height animation; _expandProgress chases it.
        /// </summary>
        private bool _expanded = true;
        /// <summary>
        /// Eased in Draw to blend between collapsed and expanded height and to cross-fade the
        /// compact timer with the full content.
        /// </summary>
        private float _expandProgress = 1.0f;

        // Colors
        private readonly Color _backgroundColor = new Color(10, 16, 34, 240);
        private readonly Color _borderColor = new Color(64, 132, 222);
        private readonly Color _accentColor = new Color(120, 205, 255);

        // Layout / Animation
        private float _slideProgress;
        /// <summary>
        /// Rate of _slideProgress per second, so the move from startY to endY takes about 0.33 s.
        /// </summary>
        private const float SlideSpeed = 3.0f;
        /// <summary>
        /// Running clock in seconds that drives every sine pulse and the moving border trail.
        /// </summary>
        private float _time;

        // Interaction
        private Rectangle _panelBounds;
        /// <summary>
        /// Kept so a click counts only on the frame the left button goes from released to pressed,
        /// not on every frame it is held.
        /// </summary>
        private MouseState _previousMouse;
        /// <summary>
        /// Written by DrawToggleButton and read by Update's click test, so clicks use the rectangle
        /// from the last drawn frame.
        /// </summary>
        private Rectangle _toggleButtonBounds;
        private bool _toggleButtonVisible;
        /// <summary>
        /// Written by DrawReadyPrompt; like the toggle bounds, it is stale until the next Draw.
        /// </summary>
        private Rectangle _readyButtonBounds;
        private bool _readyPromptVisible;

        public StatusPanel(SpriteFont font, Texture2D pixel)
        {
            _font = font;
            _pixel = pixel;
        }

        /// <summary>
        /// Resets the intro so the panel fades in again. When startCollapsed is true, the panel
        /// starts already at the top and collapsed, with no slide or height animation to play.
        /// Otherwise it starts expanded at the lower position.
        /// </summary>
        public void Open(ModifierStack modifiers, bool startCollapsed = false)
        {
            _modifiers = modifiers;
            _isActive = true;
            _introProgress = 0f;
            _expandedTime = 0f;
            _expanded = !startCollapsed;
            _expandProgress = startCollapsed ? 0f : 1f;
            _slideToTop = startCollapsed;
            // Slide progress starts at its target when collapsed, so Update's slide step has
            // nothing left to do.
            this._slideProgress = startCollapsed ? 1f : 0f;
        }

        /// <summary>
        /// True only when a session exists and its HasActiveLayout, CanDamage and IsLevelActive all
        /// return true and IsGameOver is false. DrawTimer and DrawCompactTimer rely on this check
        /// for a non-null session.
        /// </summary>
        private static bool ShowTimer
        {
            get
            {
                GameSession session = GameSession.GetInstance();
                return session != null && session.HasActiveLayout() && session.CanDamage && session.IsLevelActive && !session.IsGameOver;
            }
        }

        /// <summary>
        /// Dropping the stack also makes Draw return early, since it checks for a null stack.
        /// </summary>
        public void Close()
        {
            _isActive = false;
            _modifiers = null;
        }

        /// <summary>
        /// Advances the intro, the auto-collapse clock, the height and slide animations, then
        /// handles one click. Each progress value moves toward its target by rate times elapsed
        /// seconds and is clamped so it never overshoots.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (!_isActive) return;
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            
            // Stops at 1; for example, with 0.016 s frames and a 0.5 s duration, it rises by 0.032
            // a frame and is capped after about 32 frames.
            if (_introProgress < 1.0f)
            {
                _introProgress += elapsed / _introDuration;
                _introProgress = Math.Min(_introProgress, 1.0f);
            }
            
            // This clock keeps counting while collapsed too; only a click on the panel resets it.
            _expandedTime += elapsed;
            this._time += elapsed;

            // Auto-collapse also starts the slide to the top. Nothing in Update sets _slideToTop
            // back to false, so the panel stays at the top until Open runs again.
            if (_expanded && _expandedTime >= AutoCollapseDelay)
            {
                _expanded = false;
                _slideToTop = true;
            }

            // Collapsible height animation
            float expandTarget = _expanded ? 1.0f : 0.0f;
            // Moves in either direction because a click can re-expand the panel after it has
            // collapsed.
            if (_expandProgress < expandTarget)
            {
                _expandProgress += elapsed * CollapseSpeed;
                _expandProgress = Math.Min(_expandProgress, expandTarget);
            }
            else if (_expandProgress > expandTarget)
            {
                _expandProgress -= elapsed * CollapseSpeed;
                _expandProgress = Math.Max(_expandProgress, expandTarget);
            }

            // Slide toward the top edge
            float slideTarget = _slideToTop ? 1.0f : 0.0f;
            // Only an upward step exists, because the slide target only switches from 0 to 1
            // within Update.
            if (this._slideProgress < slideTarget)
            {
                this._slideProgress += elapsed * SlideSpeed;
                this._slideProgress = Math.Min(this._slideProgress, slideTarget);
            }

            // Uses the scaled mouse state, the same source DrawReadyPrompt uses for hover, so hit
            // tests match the drawn rectangles.
            MouseState mouse = ScaledMouse.GetScaledState();
            // The checks run in priority order: toggle button, then ready button, then the panel
            // body. A click on a button drawn over the panel therefore never also toggles the
            // panel.
            if (mouse.LeftButton == ButtonState.Pressed && _previousMouse.LeftButton == ButtonState.Released)
            {
                // The visibility flags come from the last Draw, so a button hidden last frame
                // cannot be clicked even if its old rectangle still contains the mouse.
                if (_toggleButtonVisible && _toggleButtonBounds.Contains(mouse.Position))
                {
                    GameSession.GetInstance()?.TogglePause();
                }
                else if (_readyPromptVisible && _readyButtonBounds.Contains(mouse.Position))
                {
                    GameSession.GetInstance()?.TryStartBoss();
                }
                else if (_panelBounds.Contains(mouse.Position) && _modifiers.HasModifiers)
                {
                    // Toggling needs at least one modifier. Each toggle restarts the auto-collapse
                    // clock, so a re-expanded panel gets another full AutoCollapseDelay.
                    _expanded = !_expanded;
                    _expandedTime = 0;
                    
                    if (!_expanded)
                    {
                        _slideToTop = true;
                    }
                }
            }
            // Stored on every Update so the next frame can detect the press edge.
            _previousMouse = mouse;
        }

        /// <summary>
        /// Computes the panel rectangle from the eased animation values, then draws frame, content,
        /// hint and buttons in that order so later layers paint over earlier ones.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, int screenWidth, int screenHeight)
        {
            // Covers drawing after Close and before any Open.
            if (!_isActive || _modifiers == null) return;
            
            int panelWidth = 500;
            int padding = 20;
            int bottomMargin = 15;
            
            bool showTimer = ShowTimer;
            int timerHeight = showTimer ? 54 : 0;
            
            // Each modifier row takes 50 px, matching the 50 px step DrawContent uses, plus 30 px
            // of slack; an empty stack reserves 45 px for the empty message. For example, 3
            // modifiers give 3 * 50 + 30 = 180.
            int listHeight = _modifiers.HasModifiers ? _modifiers.Modifiers.Count * 50 + 30 : 45;
            // The 85 px covers the padded title and divider area. With 3 modifiers and the timer
            // shown: 85 + 180 + 15 + 54 = 334.
            int expandedHeight = 85 + listHeight + bottomMargin + timerHeight;
            
            // The collapsed height grows from 55 to 72 when the timer is shown, leaving room for
            // the compact bar at the bottom.
            int collapsedHeight = showTimer ? 72 : 55;
            float expand = EaseOutCubic(_expandProgress);
            // With expand progress 0.5, the eased value is 1 - 0.5^3 = 0.875, so the height is 72
            // + 0.875 * (334 - 72) = 301.25, truncated to 301.
            int height = (int)MathHelper.Lerp(collapsedHeight, expandedHeight, expand);
            
            // The panel starts 100 px above its resting spot and drops into place as the intro
            // eases to 1.
            float introOffset = (1f - EaseOutCubic(_introProgress)) * -100f;
            int panelX = (screenWidth - panelWidth) / 2;
            int startY = 180;
            int endY = 10;

            float slide = EaseOutCubic(this._slideProgress);
            // startY 180 is the open position and endY 10 is the top position. At intro progress 0
            // and slide 0 the panel sits at 180 - 100 = 80.
            int panelY = (int)MathHelper.Lerp(startY, endY, slide) + (int)introOffset;

            Rectangle bounds = new Rectangle(panelX, panelY, panelWidth, height);
            // Saved for Update's panel-click test on the next frame.
            _panelBounds = bounds;

            float alpha = EaseOutCubic(_introProgress);
            // The same eased intro value fades every layer, so the whole panel appears together.
            DrawFrame(spriteBatch, bounds, alpha);
            DrawContent(spriteBatch, bounds, padding, alpha, expand);
            DrawCollapseHint(spriteBatch, bounds, alpha);
            DrawToggleButton(spriteBatch, bounds, alpha);
            DrawReadyPrompt(spriteBatch, bounds, alpha);
        }

        /// <summary>
        /// Shows a prompt box just below the panel when the session's CanOpenMenu returns true. The
        /// box is sized from the measured prompt and button text, and the button rectangle is
        /// stored for clicking.
        /// </summary>
        private void DrawReadyPrompt(SpriteBatch spriteBatch, Rectangle bounds, float alpha)
        {
            GameSession session = GameSession.GetInstance();
            // The flag is set before the early return, so a hidden prompt also disables its click
            // in Update.
            _readyPromptVisible = session != null && session.CanOpenMenu();
            if (!_readyPromptVisible) return;

            string promptText = StringTable.ReadyPrompt();
            float promptScale = 0.8f;
            Vector2 promptSize = _font.MeasureString(promptText) * promptScale;

            string buttonText = StringTable.ReadyButton();
            float buttonScale = 0.85f;
            Vector2 buttonTextSize = _font.MeasureString(buttonText) * buttonScale;
            
            int buttonWidth = (int)buttonTextSize.X + 30;
            int buttonHeight = 30;
            int sidePadding = 14;
            int gap = 12;
            // The box width is both side paddings, the prompt, a gap and the button. For example,
            // a 200 px prompt and an 80 px button label give a 110 px button and a box of 14 + 200
            // + 12 + 110 + 14 = 350.
            int boxWidth = sidePadding + (int)promptSize.X + gap + buttonWidth + sidePadding;
            int boxHeight = 44;
            
            // The box is centered under the panel, 12 px below its bottom edge, so it moves with
            // the panel's height and slide.
            Rectangle box = new Rectangle(
                bounds.X + (bounds.Width - boxWidth) / 2,
                bounds.Bottom + 12,
                boxWidth,
                boxHeight
            );
            
            Rectangle boxBorder = box;
            boxBorder.Inflate(2, 2);
            spriteBatch.Draw(_pixel, boxBorder, _borderColor * (0.8f * alpha));
            spriteBatch.Draw(_pixel, box, _backgroundColor * alpha);
            
            Vector2 promptPosition = new Vector2(box.X + sidePadding, box.Y + (box.Height - promptSize.Y) / 2);
            spriteBatch.DrawString(_font, promptText, promptPosition + Vector2.One, Color.Black * (0.5f * alpha), 0f, Vector2.Zero, promptScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(_font, promptText, promptPosition, Color.White * alpha, 0f, Vector2.Zero, promptScale, SpriteEffects.None, 0f);

            // The button is right-aligned inside the box and vertically centered in its 44 px
            // height.
            _readyButtonBounds = new Rectangle(box.Right - sidePadding - buttonWidth, box.Y + (box.Height - buttonHeight) / 2, buttonWidth, buttonHeight);
            bool hovered = _readyButtonBounds.Contains(ScaledMouse.GetScaledState().Position);
            // When not hovered, brightness pulses between 0.7 and 1.0; hovering pins it at full.
            float pulse = 0.85f + 0.15f * (float)Math.Sin(this._time * 4f);
            Color buttonColor = new Color(46, 204, 113) * (hovered ? 1f : pulse);
            Color buttonBorderColor = new Color(120, 255, 170);
            
            Rectangle buttonBorder = _readyButtonBounds;
            buttonBorder.Inflate(2, 2);
            spriteBatch.Draw(_pixel, buttonBorder, buttonBorderColor * ((hovered ? 1f : 0.9f) * alpha));
            spriteBatch.Draw(_pixel, _readyButtonBounds, buttonColor * alpha);
            
            Vector2 buttonTextPosition = new Vector2(_readyButtonBounds.X + (_readyButtonBounds.Width - buttonTextSize.X) / 2, _readyButtonBounds.Y + (_readyButtonBounds.Height - buttonTextSize.Y) / 2);
            spriteBatch.DrawString(_font, buttonText, buttonTextPosition, Color.Black * alpha, 0f, Vector2.Zero, buttonScale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Draws a small on/off button in the panel's top-right corner whenever the session's
        /// IsNotDialogActive returns true. It is green with black text when IsPausedAndHidden
        /// returns true, and dark otherwise.
        /// </summary>
        private void DrawToggleButton(SpriteBatch spriteBatch, Rectangle bounds, float alpha)
        {
            GameSession session = GameSession.GetInstance();
            // As with the ready prompt, this flag also controls whether Update accepts clicks on
            // the button.
            _toggleButtonVisible = session != null && session.IsNotDialogActive();
            if (!_toggleButtonVisible) return;

            bool isOn = session.IsPausedAndHidden();
            int buttonWidth = 74;
            int buttonHeight = 28;
            
            // The button sits 10 px from the panel's right edge and 8 px from its top.
            _toggleButtonBounds = new Rectangle(bounds.Right - buttonWidth - 10, bounds.Y + 8, buttonWidth, buttonHeight);
            
            Color fillColor = isOn ? new Color(46, 204, 113) : new Color(30, 26, 46);
            Color edgeColor = isOn ? new Color(120, 255, 170) : _borderColor;
            
            Rectangle border = _toggleButtonBounds;
            border.Inflate(2, 2);
            spriteBatch.Draw(_pixel, border, edgeColor * (0.9f * alpha));
            spriteBatch.Draw(_pixel, _toggleButtonBounds, fillColor * alpha);

            string text = StringTable.ToggleButton();
            float textScale = 0.7f;
            Vector2 textSize = _font.MeasureString(text) * textScale;
            
            Vector2 textPosition = new Vector2(_toggleButtonBounds.X + (_toggleButtonBounds.Width - textSize.X) / 2, _toggleButtonBounds.Y + (_toggleButtonBounds.Height - textSize.Y) / 2);
            Color textColor = isOn ? Color.Black : Color.White;
            spriteBatch.DrawString(_font, text, textPosition, textColor * alpha, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Paints, back to front: a pulsing glow, the border, the background, a faint highlight
        /// over the top third, corner brackets, and a moving dot trail on the border.
        /// </summary>
        private void DrawFrame(SpriteBatch spriteBatch, Rectangle bounds, float alpha)
        {
            // The pulse runs from 0 to 1, so the glow margin swings between 10 and 14 px.
            float pulse = 0.5f + 0.5f * (float)Math.Sin(this._time * 2f);
            int glowSize = 10 + (int)(pulse * 4f);
            
            Rectangle glow = bounds;
            glow.Inflate(glowSize, glowSize);
            // The glow and border take the first modifier's tint, falling back to the default
            // border color when the stack is empty.
            Color frameColor = _modifiers.HasModifiers ? _modifiers.Modifiers[0].Tint : _borderColor;
            
            spriteBatch.Draw(_pixel, glow, frameColor * (0.15f * alpha * pulse));
            
            Rectangle border = bounds;
            border.Inflate(3, 3);
            spriteBatch.Draw(_pixel, border, frameColor * (0.8f * alpha));
            
            spriteBatch.Draw(_pixel, bounds, _backgroundColor * alpha);
            
            // Covers the top third of the panel at 3 percent white for a subtle sheen.
            Rectangle highlight = new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height / 3);
            spriteBatch.Draw(_pixel, highlight, Color.White * (0.03f * alpha));
            
            DrawCorners(spriteBatch, bounds, alpha);
            // The trail runs on the inflated border rectangle, not the inner bounds, so it follows
            // the outer edge.
            DrawBorderTrail(spriteBatch, border, alpha);
        }

        /// <summary>
        /// Draws an L-shaped accent at each corner from two 20 x 3 px bars, one horizontal and one
        /// vertical, each flush with the corner.
        /// </summary>
        private void DrawCorners(SpriteBatch spriteBatch, Rectangle bounds, float alpha)
        {
            int length = 20;
            int thickness = 3;
            Color color = _accentColor * alpha;
            
            spriteBatch.Draw(_pixel, new Rectangle(bounds.X, bounds.Y, length, thickness), color);
            spriteBatch.Draw(_pixel, new Rectangle(bounds.X, bounds.Y, thickness, length), color);
            
            spriteBatch.Draw(_pixel, new Rectangle(bounds.Right - length, bounds.Y, length, thickness), color);
            spriteBatch.Draw(_pixel, new Rectangle(bounds.Right - thickness, bounds.Y, thickness, length), color);
            
            spriteBatch.Draw(_pixel, new Rectangle(bounds.X, bounds.Bottom - thickness, length, thickness), color);
            spriteBatch.Draw(_pixel, new Rectangle(bounds.X, bounds.Bottom - length, thickness, length), color);
            
            spriteBatch.Draw(_pixel, new Rectangle(bounds.Right - length, bounds.Bottom - thickness, length, thickness), color);
            spriteBatch.Draw(_pixel, new Rectangle(bounds.Right - thickness, bounds.Bottom - length, thickness, length), color);
        }

        /// <summary>
        /// Draws 60 small squares chasing around the perimeter at 100 px per second. Each square
        /// trails the previous one by 2 px and fades from 0.7 times alpha at the head toward 0 at
        /// the tail.
        /// </summary>
        private void DrawBorderTrail(SpriteBatch spriteBatch, Rectangle bounds, float alpha)
        {
            // The head position wraps at the perimeter length, so the trail loops without a jump.
            float head = this._time * 100f % (bounds.Width * 2 + bounds.Height * 2);
            int segments = 60;
            
            for (int i = 0; i < segments; i++)
            {
                // A negative distance behind the head is wrapped forward by one perimeter, keeping
                // the tail continuous across the start corner.
                float distance = head - i * 2;
                if (distance < 0) distance += bounds.Width * 2 + bounds.Height * 2;
                
                Vector2 point = PointOnPerimeter(bounds, distance);
                // Segment 0 gets 0.7 times alpha and segment 59 gets (1 - 59/60) * 0.7, about
                // 0.012 times alpha.
                float segmentAlpha = (1f - (float)i / segments) * alpha * 0.7f;
                Rectangle dot = new Rectangle((int)point.X - 2, (int)point.Y - 2, 4, 4);
                spriteBatch.Draw(_pixel, dot, _accentColor * segmentAlpha);
            }
        }

        /// <summary>
        /// Maps a distance along the edge to a point, walking clockwise from the top-left: top
        /// edge, right edge, bottom edge leftward, then left edge upward.
        /// </summary>
        private Vector2 PointOnPerimeter(Rectangle bounds, float distance)
        {
            int topEnd = bounds.Width;
            int rightEnd = topEnd + bounds.Height;
            int bottomEnd = rightEnd + bounds.Width;
            int perimeter = bottomEnd + bounds.Height;
            
            // For a 100 x 50 rectangle the breakpoints are 100, 150, 250 and 300. A distance of
            // 170 falls on the bottom edge, 20 px left of the right corner.
            distance %= perimeter;
            if (distance < topEnd) return new Vector2(bounds.Left + distance, bounds.Top);
            if (distance < rightEnd) return new Vector2(bounds.Right, bounds.Top + (distance - topEnd));
            if (distance < bottomEnd) return new Vector2(bounds.Right - (distance - rightEnd), bounds.Bottom);
            return new Vector2(bounds.Left, bounds.Bottom - (distance - bottomEnd));
        }

        /// <summary>
        /// Lays content out top to bottom with a running y: title, then either the compact timer
        /// beside it or the full timer, a divider and modifier rows. The expand value cross-fades
        /// the two views.
        /// </summary>
        private void DrawContent(SpriteBatch spriteBatch, Rectangle bounds, int padding, float alpha, float expand)
        {
            float y = bounds.Y + padding;
            
            string title = $"{StringTable.RankPrefix()}{_modifiers.Rank}";
            
            Vector2 titleSize = _font.MeasureString(title) * 1.2f;
            Vector2 titlePosition = new Vector2(bounds.X + (bounds.Width - titleSize.X) / 2, y);
            
            spriteBatch.DrawString(_font, title, titlePosition + new Vector2(2, 2), Color.Black * (0.5f * alpha), 0f, Vector2.Zero, 1.2f, SpriteEffects.None, 0f);
            spriteBatch.DrawString(_font, title, titlePosition, _accentColor * alpha, 0f, Vector2.Zero, 1.2f, SpriteEffects.None, 0f);

            bool showTimer = ShowTimer;
            // The compact timer fades out as expand rises and is skipped once expand reaches 0.9.
            if (showTimer && expand < 0.9f)
            {
                DrawCompactTimer(spriteBatch, bounds, titlePosition, titleSize, alpha * (1f - expand));
            }
            
            // Full content appears only above 0.1 expand. Between 0.1 and 0.9 both views are
            // drawn, each with its own fading alpha.
            if (expand > 0.1f)
            {
                float contentAlpha = alpha * expand;
                y += titleSize.Y + 10;
                
                if (showTimer)
                {
                    // DrawTimer returns the y just below what it drew, so the divider follows the
                    // timer whichever branch ran.
                    y = (float)DrawTimer(spriteBatch, bounds, padding, (int)y, contentAlpha);
                }
                
                int dividerWidth = bounds.Width - (padding * 2);
                Rectangle divider = new Rectangle(bounds.X + padding, (int)y, dividerWidth, 2);
                spriteBatch.Draw(_pixel, divider, _borderColor * (0.5f * contentAlpha));
                // The 15 px step puts the first row below the divider.
                y += 15f;

                if (!_modifiers.HasModifiers)
                {
                    string emptyText = StringTable.NoModifiers();
                    Vector2 emptySize = _font.MeasureString(emptyText);
                    Vector2 emptyPosition = new Vector2(bounds.X + (bounds.Width - emptySize.X) / 2, y);
                    
                    spriteBatch.DrawString(_font, emptyText, emptyPosition, Color.LightGray * contentAlpha);
                }
                else
                {
                    foreach (Modifier modifier in _modifiers.Modifiers)
                    {
                        DrawModifierRow(spriteBatch, bounds, (int)y, modifier, contentAlpha);
                        // The 50 px step matches the per-row height that Draw reserves, leaving 8
                        // px between 42 px rows.
                        y += 50f;
                    }
                }
            }
        }

        /// <summary>
        /// Draws the full timer line and progress bar, or an expired banner when the session's
        /// Invulnerable is true. It returns the next free y.
        /// </summary>
        private int DrawTimer(SpriteBatch spriteBatch, Rectangle bounds, int padding, int y, float alpha)
        {
            GameSession session = GameSession.GetInstance();
            bool isFinalRound = session.IsBossTurn;
            // The fill fraction is clamped to 0..1, so a value above FieldOfView draws a full bar
            // and a negative one draws none.
            float fraction = MathHelper.Clamp(session.ShieldStrength / session.FieldOfView, 0f, 1f);
            Color warningColor = new Color(255, 60, 40);

            int barWidth = bounds.Width - (padding * 2);

            if (!session.Invulnerable)
            {
                // At or below 15, the text and bar switch to warning colors and pulse faster (8
                // instead of 2.2 radians per second).
                bool isLow = session.ShieldStrength <= 15f;
                float pulse = 0.5f + 0.5f * (float)Math.Sin(this._time * (isLow ? 8f : 2.2f));
                // The value is rounded up, then split into minutes and seconds; for example, 75.2
                // becomes 76, shown as 1 and 16 around the separator.
                int seconds = (int)Math.Ceiling(session.ShieldStrength);
                string timeText = $"{seconds / 60}{StringTable.TimeSeparator()}{(seconds % 60).ToString(StringTable.SecondsFormat())}";
                string labelText = isFinalRound ? StringTable.FinalTimerLabel() : StringTable.TimerLabel();

                float timeScale = 1.05f;
                float labelScale = 0.62f;
                Vector2 timeSize = _font.MeasureString(timeText) * timeScale;
                Vector2 labelSize = _font.MeasureString(labelText) * labelScale;
                
                // Centers the label, a 12 px gap and the time text as one line.
                float lineX = bounds.X + (bounds.Width - (labelSize.X + 12f + timeSize.X)) / 2;
                Color timeColor = isLow ? Color.Lerp(new Color(255, 150, 110), warningColor, pulse) : Color.Lerp(_accentColor, Color.White, 0.35f);
                
                spriteBatch.DrawString(_font, labelText, new Vector2(lineX, (float)y + (timeSize.Y - labelSize.Y) / 2), Color.LightGray * (0.75f * alpha), 0f, Vector2.Zero, labelScale, SpriteEffects.None, 0f);
                
                Vector2 timePosition = new Vector2(lineX + labelSize.X + 12f, y);
                spriteBatch.DrawString(_font, timeText, timePosition + new Vector2(2, 2), Color.Black * (0.6f * alpha), 0f, Vector2.Zero, timeScale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(_font, timeText, timePosition, timeColor * alpha, 0f, Vector2.Zero, timeScale, SpriteEffects.None, 0f);
                
                y += (int)timeSize.Y + 5;
                Rectangle bar = new Rectangle(bounds.X + padding, y, barWidth, 8);
                
                Rectangle barBorder = bar;
                barBorder.Inflate(1, 1);
                spriteBatch.Draw(_pixel, barBorder, _borderColor * (0.55f * alpha));
                spriteBatch.Draw(_pixel, bar, new Color(8, 12, 24) * alpha);
                
                // A full fraction shows the accent color and an empty one the warning color,
                // blended in between. The fill is drawn only when at least 1 px wide.
                int fillWidth = (int)((float)barWidth * fraction);
                if (fillWidth > 0)
                {
                    Color fillColor = Color.Lerp(warningColor, _accentColor, fraction);
                    if (isLow)
                    {
                        fillColor = Color.Lerp(fillColor, warningColor, pulse * 0.6f);
                    }
                    
                    spriteBatch.Draw(_pixel, new Rectangle(bar.X, y, fillWidth, 8), fillColor * alpha);
                    spriteBatch.Draw(_pixel, new Rectangle(bar.X, y, fillWidth, 2), Color.White * (0.22f * alpha));
                    // The 3 px bright cap marks the fill's leading edge; Math.Max keeps it from
                    // starting left of the bar when the fill is under 3 px wide.
                    spriteBatch.Draw(_pixel, new Rectangle(bar.X + Math.Max(0, fillWidth - 3), y, 3, 8), Color.Lerp(fillColor, Color.White, 0.65f) * alpha);
                }
                y += 20;
            }
            else
            {
                // The expired banner breathes between 1.0 and 1.05 scale, and its bar flashes in
                // the warning color with no fill.
                float pulse = 0.5f + 0.5f * (float)Math.Sin(this._time * 6f);
                string expiredText = isFinalRound ? StringTable.FinalTimeUp() : StringTable.TimeUp();
                float expiredScale = 1f + 0.05f * pulse;
                Vector2 expiredSize = _font.MeasureString(expiredText);
                Vector2 expiredPosition = new Vector2(bounds.X + (bounds.Width - (expiredSize.X * expiredScale)) / 2, y);
                
                Color expiredColor = Color.Lerp(new Color(255, 140, 100), warningColor, pulse);
                
                spriteBatch.DrawString(_font, expiredText, expiredPosition + new Vector2(2, 2), Color.Black * (0.65f * alpha), 0f, Vector2.Zero, expiredScale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(_font, expiredText, expiredPosition, expiredColor * alpha, 0f, Vector2.Zero, expiredScale, SpriteEffects.None, 0f);

                // Advances by the measured height scaled by 1.08, just above the largest banner
                // scale of 1.05, so the bar never overlaps the text.
                y += (int)(expiredSize.Y * 1.08f) + 5;
                
                Rectangle bar = new Rectangle(bounds.X + padding, y, barWidth, 8);
                
                Rectangle barBorder = bar;
                barBorder.Inflate(1, 1);
                spriteBatch.Draw(_pixel, barBorder, warningColor * (0.45f * alpha));
                spriteBatch.Draw(_pixel, bar, warningColor * ((0.45f + 0.35f * pulse) * alpha));
                
                y += 20;
            }
            return y;
        }

        /// <summary>
        /// Draws a short timer readout to the right of the title and a 12 px bar along the panel's
        /// bottom edge, used while the panel is collapsed or collapsing.
        /// </summary>
        private void DrawCompactTimer(SpriteBatch spriteBatch, Rectangle bounds, Vector2 titlePosition, Vector2 titleSize, float alpha)
        {
            // Skips nearly invisible frames; with alpha scaled by (1 - expand), this happens when
            // expand is close to 1.
            if (alpha <= 0.05f) return;
            
            GameSession session = GameSession.GetInstance();
            float fraction = MathHelper.Clamp(session.ShieldStrength / session.FieldOfView, 0f, 1f);
            Color warningColor = new Color(255, 60, 40);

            string text;
            Color textColor;
            float pulse, textScale;
            Vector2 textSize, textPosition;
            int barWidth;
            
            Rectangle bar, barBorder;
            
            if (!session.Invulnerable)
            {
                bool isLow = session.ShieldStrength <= 15f;
                pulse = 0.5f + 0.5f * (float)Math.Sin(this._time * (isLow ? 8f : 2.2f));
                int seconds = (int)Math.Ceiling(session.ShieldStrength);
                text = $"{seconds / 60}{StringTable.TimeSeparator()}{(seconds % 60).ToString(StringTable.SecondsFormat())}";
                textColor = isLow ? Color.Lerp(new Color(255, 150, 110), warningColor, pulse) : Color.Lerp(_accentColor, Color.White, 0.35f);
            }
            else
            {
                pulse = 0.5f + 0.5f * (float)Math.Sin(this._time * 6f);
                text = StringTable.TimeUpShort();
                textColor = Color.Lerp(new Color(255, 140, 100), warningColor, pulse);
            }

            textScale = 1.1f;
            textSize = _font.MeasureString(text) * textScale;
            // The text sits 16 px right of the title and is vertically centered on it.
            textPosition = new Vector2(titlePosition.X + titleSize.X + 16, titlePosition.Y + (titleSize.Y - textSize.Y) / 2);
            
            // The faint, slightly enlarged copy drawn first gives a soft glow behind the shadow
            // and the main text.
            spriteBatch.DrawString(_font, text, textPosition + new Vector2(0, 1), textColor * (0.3f * alpha), 0f, Vector2.Zero, textScale * 1.06f, SpriteEffects.None, 0f);
            spriteBatch.DrawString(_font, text, textPosition + new Vector2(2, 2), Color.Black * (0.6f * alpha), 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(_font, text, textPosition, textColor * alpha, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);

            barWidth = bounds.Width - 8;
            // The bar is inset 4 px on each side and ends 4 px above the panel's bottom, inside
            // the 55 or 72 px collapsed height.
            bar = new Rectangle(bounds.X + 4, bounds.Bottom - 12 - 4, barWidth, 12);
            barBorder = bar;
            barBorder.Inflate(1, 1);
            
            spriteBatch.Draw(_pixel, barBorder, _borderColor * (0.55f * alpha));
            spriteBatch.Draw(_pixel, bar, new Color(8, 12, 24) * alpha);

            if (!session.Invulnerable)
            {
                int fillWidth = (int)((float)barWidth * fraction);
                if (fillWidth > 0)
                {
                    bool isLow = session.ShieldStrength <= 15f;
                    Color fillColor = Color.Lerp(warningColor, _accentColor, fraction);
                    if (isLow)
                    {
                        fillColor = Color.Lerp(fillColor, warningColor, pulse * 0.6f);
                    }
                    
                    spriteBatch.Draw(_pixel, new Rectangle(bar.X, bar.Y, fillWidth, 12), fillColor * alpha);
                    spriteBatch.Draw(_pixel, new Rectangle(bar.X, bar.Y, fillWidth, 3), Color.White * (0.22f * alpha));
                    spriteBatch.Draw(_pixel, new Rectangle(bar.X + Math.Max(0, fillWidth - 3), bar.Y, 3, 12), Color.Lerp(fillColor, Color.White, 0.65f) * alpha);
                }
            }
            else
            {
                spriteBatch.Draw(_pixel, bar, warningColor * ((0.5f + 0.35f * pulse) * alpha));
                spriteBatch.Draw(_pixel, new Rectangle(bar.X, bar.Y, barWidth, 3), Color.White * (0.15f * alpha));
            }
        }

        /// <summary>
        /// Shows a small hint near the bottom of the panel, only when the panel has modifiers, is
        /// set to expanded and has finished at least 90 percent of its expand animation.
        /// </summary>
        private void DrawCollapseHint(SpriteBatch spriteBatch, Rectangle bounds, float alpha)
        {
            // The _expanded check hides the hint as soon as a collapse starts, before the height
            // shrinks below the hint's position.
            if (!_modifiers.HasModifiers || !_expanded || _expandProgress < 0.9f) return;

            string hint = StringTable.CollapseHint();
            float hintScale = 0.6f;
            Vector2 hintSize = _font.MeasureString(hint) * hintScale;
            Vector2 hintPosition = new Vector2(bounds.X + (bounds.Width - hintSize.X) / 2, bounds.Bottom - hintSize.Y - 8f);
            
            float hintAlpha = alpha * 0.6f;
            
            spriteBatch.DrawString(_font, hint, hintPosition + Vector2.One, Color.Black * (hintAlpha * 0.5f), 0f, Vector2.Zero, hintScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(_font, hint, hintPosition, Color.LightGray * hintAlpha, 0f, Vector2.Zero, hintScale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Draws one 42 px tinted row, inset 20 px on each side, with a strong top line, a weaker
        /// bottom line and a solid left bar. The label goes on top and a smaller description below
        /// it.
        /// </summary>
        private void DrawModifierRow(SpriteBatch spriteBatch, Rectangle bounds, int y, Modifier modifier, float alpha)
        {
            // The 40 px width cut and 20 px offset match the default padding Draw passes to
            // DrawContent, so rows line up with the divider.
            int rowWidth = bounds.Width - 40;
            int rowHeight = 42;
            int rowX = bounds.X + 20;
            
            Rectangle row = new Rectangle(rowX, y, rowWidth, rowHeight);
            spriteBatch.Draw(_pixel, row, modifier.Tint * (0.25f * alpha));
            
            spriteBatch.Draw(_pixel, new Rectangle(row.X, row.Y, row.Width, 2), modifier.Tint * (0.8f * alpha));
            spriteBatch.Draw(_pixel, new Rectangle(row.X, row.Bottom - 2, row.Width, 2), modifier.Tint * (0.4f * alpha));
            spriteBatch.Draw(_pixel, new Rectangle(row.X, row.Y, 4, row.Height), modifier.Tint * alpha);

            float labelScale = 1f;
            Vector2 labelPosition = new Vector2(row.X + 12, row.Y + 5);
            spriteBatch.DrawString(_font, modifier.Label, labelPosition + Vector2.One, Color.Black * (0.5f * alpha), 0f, Vector2.Zero, labelScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(_font, modifier.Label, labelPosition, modifier.Tint * alpha, 0f, Vector2.Zero, labelScale, SpriteEffects.None, 0f);

            float descriptionScale = 0.75f;
            Vector2 descriptionPosition = new Vector2(row.X + 12, row.Y + 24);
            spriteBatch.DrawString(_font, modifier.Description, descriptionPosition, Color.White * (0.8f * alpha), 0f, Vector2.Zero, descriptionScale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Maps 0..1 to 0..1 with fast start and slow finish; for example, 0.5 becomes 0.875 and
        /// 0.25 becomes about 0.58.
        /// </summary>
        private float EaseOutCubic(float t)
        {
            return 1f - (float)Math.Pow(1 - t, 3);
        }
    }
}
