/*
 * Draws a wave countdown panel that slides down and fades in at the top centre of the screen. It
 * can also show a start button or an auto-start toggle, and it reports which of these, or the
 * icon, was clicked. Update runs once per frame: it moves visibility toward the requested state
 * and recomputes hover flags. Draw lays out the panel and records the icon, start-button and
 * toggle rectangles. Update and GetClickedAction test the mouse against those recorded rectangles,
 * so they see the layout from the most recent Draw. Rectangle.Empty marks an element that is not
 * currently shown.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using App.Rendering;
using App.Strings;
namespace Hud;

class WavePanel
{
    /// <summary>
    /// When null, DrawContent builds the title from string table parts placed around the wave
    /// number.
    /// </summary>
    public string Title;
    /// <summary>
    /// When null, a string table default is used; either way the text is scaled down to fit inside
    /// the button.
    /// </summary>
    public string ButtonLabel;
    private SpriteFont font;
    private Texture2D pixel;
    /// <summary>
    /// Accumulated seconds that drive every sine-based effect: the glow, the critical pulse, the
    /// button pulse and the spark position.
    /// </summary>
    private float elapsed = 0f;
    
    /// <summary>
    /// Ranges from 0 to 1; Update moves it toward the requested state, and Draw eases it into alpha
    /// and slide offset.
    /// </summary>
    private float visibility;
    private const float FadeSpeed = 3f;
    /// <summary>
    /// These rectangles are written during Draw and read by Update and GetClickedAction.
    /// </summary>
    private Rectangle iconBounds;
    private MouseState previousMouse;
    private bool iconHovered;
    private Rectangle startButtonBounds;
    private bool startButtonHovered;
    private Rectangle toggleBounds;
    private bool toggleHovered;
    
    private readonly Color backgroundColor = new Color(10, 16, 34, 240);
    private readonly Color borderColor = new Color(64, 132, 222);
    private readonly Color accentColor = new Color(120, 205, 255);
    private readonly Color dangerColor = new Color(255, 80, 80);
    
    public WavePanel(SpriteFont font, Texture2D pixel)
    {
        this.font = font;
        this.pixel = pixel;
    }
    
    public void Update(GameTime gameTime, bool visible)
    {
        // Moves visibility toward the target at 3 units per second, so a full fade takes about a
        // third of a second. At 60 fps each frame adds about 0.05. The Min and Max clamps stop it
        // from overshooting 0 or 1.
        float delta = (float)gameTime.ElapsedGameTime.TotalSeconds;
        elapsed += delta;
        
        float target = visible ? 1f : 0f;
        if (visibility < target)
        {
            visibility += delta * 3f;
            visibility = Math.Min(visibility, target);
        }
        else if (visibility > target)
        {
            visibility -= delta * 3f;
            visibility = Math.Max(visibility, target);
        }
        
        MouseState mouse = ScaledMouse.GetScaledState();
        // Because the rectangles come from the previous Draw, the hover flags lag layout changes
        // by one frame. A zero-size rectangle contains no point.
        iconHovered = iconBounds.Contains(mouse.Position);
        startButtonHovered = startButtonBounds != Rectangle.Empty && startButtonBounds.Contains(mouse.Position);
        toggleHovered = toggleBounds != Rectangle.Empty && toggleBounds.Contains(mouse.Position);
        previousMouse = mouse;
    }
    
    /// <summary>
    /// A click is a press edge: the left button is down now and was up in the caller's previous
    /// state. Overlapping targets are resolved in priority order: start button, then toggle, then
    /// icon. Any other input returns None.
    /// </summary>
    public PanelAction GetClickedAction(MouseState current, MouseState previous)
    {
        if (current.LeftButton == ButtonState.Pressed && previous.LeftButton == ButtonState.Released)
        {
            if (startButtonBounds != Rectangle.Empty && startButtonBounds.Contains(current.Position))
            {
                return PanelAction.StartClick;
            }
            if (toggleBounds != Rectangle.Empty && toggleBounds.Contains(current.Position))
            {
                return PanelAction.ToggleClick;
            }
            if (iconBounds.Contains(current.Position))
            {
                return PanelAction.IconClick;
            }
        }
        return PanelAction.None;
    }
    
    public void Draw(SpriteBatch spriteBatch, int screenWidth, int screenHeight, double secondsRemaining, int waveNumber, bool isPaused, Texture2D icon, bool awaitingStart = false, bool showAutoToggle = false)
    {
        // At or below 0.01 visibility, nothing is drawn and the recorded rectangles keep their
        // last values.
        if (visibility <= 0.01f)
        {
            return;
        }
        
        // Ease-out-cubic slide-down + fade-in
        float alpha = EaseOutCubic(visibility);
        
        int panelWidth = 380;
        int panelHeight = 100;
        // Centres the 380x100 panel horizontally; a 1280-wide screen gives panelX 450.
        int panelX = (screenWidth - panelWidth) / 2;
        // The offset runs from -60 down to 0 as the panel eases in. At visibility 0.5 the ease
        // gives 0.875, so the offset is -7.5 and panelY is 20 + (int)-7.5 = 13.
        float slideOffset = (1f - EaseOutCubic(visibility)) * -60f;
        int panelY = 20 + (int)slideOffset;
        
        Rectangle panel = new Rectangle(panelX, panelY, panelWidth, panelHeight);
        
        // Critical countdown pulse
        bool isCritical = secondsRemaining <= 3.0 && !awaitingStart;
        // The pulse swings between 0 and 1 about every 0.79 seconds and is only active in the last
        // three seconds of a running countdown.
        float pulse = isCritical ? (0.5f + 0.5f * (float)Math.Sin(elapsed * 8f)) : 0f;
        
        DrawFrame(spriteBatch, panel, alpha, isCritical, pulse);
        DrawContent(spriteBatch, panel, alpha, secondsRemaining, waveNumber, isPaused, icon, isCritical, awaitingStart);
        
        if (showAutoToggle)
        {
            DrawAutoStartToggle(spriteBatch, panel, alpha);
        }
        else
        {
            // Clearing the rectangle stops a hidden toggle from matching hover or clicks.
            toggleBounds = Rectangle.Empty;
        }
    }
    
    /// <summary>
    /// Layers are drawn back to front. The breathing glow comes first, then a border inflated by 3,
    /// then the background, which covers the border's middle and leaves a 3-pixel frame. The top
    /// shading, corner accents and travelling spark are drawn last.
    /// </summary>
    private void DrawFrame(SpriteBatch spriteBatch, Rectangle bounds, float alpha, bool isCritical, float pulse)
    {
        // Outer glow
        float glow = 0.5f + 0.5f * (float)Math.Sin(elapsed * 2f);
        // Truncating glow * 3 gives a glow margin of 8 to 11 pixels.
        int glowSize = 8 + (int)(glow * 3f);
        
        Rectangle glowRect = bounds;
        glowRect.Inflate(glowSize, glowSize);
        Color glowColor = isCritical ? Color.Lerp(borderColor, this.dangerColor, pulse) : borderColor;
        spriteBatch.Draw(pixel, glowRect, glowColor * (0.15f * alpha * glow));
        
        Rectangle borderRect = bounds;
        borderRect.Inflate(3, 3);
        Color frameColor = isCritical ? Color.Lerp(borderColor, this.dangerColor, pulse) : borderColor;
        spriteBatch.Draw(pixel, borderRect, frameColor * (0.8f * alpha));
        
        // Background
        spriteBatch.Draw(pixel, bounds, backgroundColor * alpha);
        
        // Subtle inner shading
        Rectangle shade = new Rectangle(bounds.X + 2, bounds.Y + 2, bounds.Width - 4, 20);
        // A faint 20-pixel band along the top edge gives a slight highlight.
        spriteBatch.Draw(pixel, shade, Color.White * (0.03f * alpha));
        
        // Corner accents
        DrawCornerAccents(spriteBatch, bounds, alpha);
        
        // Spark travelling around the border
        DrawTravelingSpark(spriteBatch, borderRect, alpha);
    }
    
    /// <summary>
    /// Draws a 15-pixel, 2-thick L shape inside each corner of the panel, using a horizontal strip
    /// and a vertical strip.
    /// </summary>
    private void DrawCornerAccents(SpriteBatch spriteBatch, Rectangle bounds, float alpha)
    {
        int length = 15;
        int thickness = 2;
        Color color = accentColor * alpha;
        
        // Top-left
        spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, length, thickness), color);
        spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, thickness, length), color);
        
        // Top-right
        spriteBatch.Draw(pixel, new Rectangle(bounds.Right - length, bounds.Y, length, thickness), color);
        spriteBatch.Draw(pixel, new Rectangle(bounds.Right - thickness, bounds.Y, thickness, length), color);
        
        // Bottom-left
        spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Bottom - thickness, length, thickness), color);
        spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Bottom - length, thickness, length), color);
        
        // Bottom-right
        spriteBatch.Draw(pixel, new Rectangle(bounds.Right - length, bounds.Bottom - thickness, length, thickness), color);
        spriteBatch.Draw(pixel, new Rectangle(bounds.Right - thickness, bounds.Bottom - length, thickness, length), color);
    }
    
    private void DrawTravelingSpark(SpriteBatch spriteBatch, Rectangle bounds, float alpha)
    {
        // The head moves clockwise at 80 pixels per second around the border rectangle. For the
        // 386x106 border the perimeter is 984, so a full lap takes about 12.3 seconds.
        float head = elapsed * 80f % (bounds.Width * 2 + bounds.Height * 2);
        int trailLength = 40;
        for (int i = 0; i < trailLength; i++)
        {
            // Each of the 40 trail dots sits 2 pixels behind the previous one. A negative distance
            // wraps back past the top-left corner onto the left edge.
            float distance = head - (float)i * 2f;
            if (distance < 0f)
            {
                distance += bounds.Width * 2 + bounds.Height * 2;
            }
            
            Vector2 point = PointOnPerimeter(bounds, distance);
            // The fade drops linearly from 0.6 * alpha at the head to 0.015 * alpha at the last
            // dot.
            float fade = (1f - (float)i / trailLength) * alpha * 0.6f;
            // Draws a 3x3 dot centred on the perimeter point.
            Rectangle dot = new Rectangle((int)point.X - 1, (int)point.Y - 1, 3, 3);
            spriteBatch.Draw(pixel, dot, accentColor * fade);
        }
    }
    
    /// <summary>
    /// Walks the perimeter clockwise from the top-left corner: across the top, down the right side,
    /// back along the bottom, and up the left side. For a 386x106 rectangle, distance 400 lands on
    /// the right edge, 14 pixels below the top.
    /// </summary>
    private Vector2 PointOnPerimeter(Rectangle bounds, float distance)
    {
        int topEnd = bounds.Width;
        int rightEnd = topEnd + bounds.Height;
        int bottomEnd = rightEnd + bounds.Width;
        int perimeter = bottomEnd + bounds.Height;
        distance %= perimeter;
        if (distance < topEnd)
        {
            return new Vector2(bounds.Left + distance, (float)bounds.Top);
        }
        if (distance < rightEnd)
        {
            return new Vector2((float)bounds.Right, bounds.Top + (distance - topEnd));
        }
        if (distance < bottomEnd)
        {
            return new Vector2(bounds.Right - (distance - rightEnd), (float)bounds.Bottom);
        }
        return new Vector2((float)bounds.Left, bounds.Bottom - (distance - bottomEnd));
    }
    
    /// <summary>
    /// Draws the title and a separator. Below them it draws either the start button or a countdown
    /// row of value, label and icon, centred as one group. It also keeps iconBounds and
    /// startButtonBounds in step with whatever is drawn.
    /// </summary>
    private void DrawContent(SpriteBatch spriteBatch, Rectangle bounds, float alpha, double secondsRemaining, int waveNumber, bool isPaused, Texture2D icon, bool isCritical, bool awaitingStart)
    {
        int padding = 15;
        int y = bounds.Y + padding;
        
        // Title
        string title = Title ?? $"{StringTable.CT()}{waveNumber}{StringTable.BkF()}";
        float titleScale = 0.9f;
        Vector2 titleSize = font.MeasureString(title) * titleScale;
        Vector2 titlePos = new Vector2(bounds.X + (bounds.Width - titleSize.X) / 2f, (float)y);
        
        // Each text element draws a black copy offset by (2,2) first, so the coloured copy sits on
        // a drop shadow.
        spriteBatch.DrawString(font, title, titlePos + new Vector2(2f, 2f), Color.Black * (0.5f * alpha), 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
        spriteBatch.DrawString(font, title, titlePos, accentColor * alpha, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
        
        y += (int)titleSize.Y + 8;
        
        // Separator
        int separatorWidth = bounds.Width - padding * 4;
        // Insets the separator by 30 pixels on each side.
        Rectangle separator = new Rectangle(bounds.X + padding * 2, y, separatorWidth, 2);
        spriteBatch.Draw(pixel, separator, borderColor * (0.4f * alpha));
        
        y += 10;
        
        if (awaitingStart)
        {
            // Clearing iconBounds keeps a stale icon area from being hovered or clicked while the
            // button is shown.
            iconBounds = Rectangle.Empty;
            DrawStartButton(spriteBatch, bounds, alpha, y);
            return;
        }
        
        startButtonBounds = Rectangle.Empty;
        // Rounds up, so 2.1 seconds shows 3 and only an exact 0 shows 0.
        int seconds = (int)Math.Ceiling(secondsRemaining);
        // While paused, the paused text replaces the number at a smaller scale and the label is
        // skipped.
        string valueText = isPaused ? StringTable.Bkf() : $"{seconds}";
        float valueScale = isPaused ? 1.2f : 1.8f;
        Vector2 valueSize = font.MeasureString(valueText) * valueScale;
        
        string labelText = isPaused ? StringTable.t() : StringTable.BkG();
        float labelScale = 0.7f;
        Vector2 labelSize = font.MeasureString(labelText) * labelScale;
        int iconSize = 36;
        int spacing = 15;
        // Adds up the widths of the value, the label and spacing (unless paused), one more
        // spacing, and the 36-pixel icon. With a value 40 wide and a label 60 wide this gives 166,
        // so startX sits 107 pixels into a 380-wide panel.
        float totalWidth = valueSize.X + (isPaused ? 0f : labelSize.X + spacing) + spacing + iconSize;
        float startX = bounds.X + (bounds.Width - totalWidth) / 2f;
        
        Color valueColor = isCritical ? Color.Lerp(accentColor, this.dangerColor, 0.5f + 0.5f * (float)Math.Sin(elapsed * 8f)) : (isPaused ? Color.SkyBlue : accentColor);
        // Centres the value vertically against the 36-pixel icon row; the label gets an extra
        // 5-pixel nudge down.
        Vector2 valuePos = new Vector2(startX, (float)(y + (iconSize - valueSize.Y) / 2f));
        
        spriteBatch.DrawString(font, valueText, valuePos + new Vector2(2f, 2f), Color.Black * (0.6f * alpha), 0f, Vector2.Zero, valueScale, SpriteEffects.None, 0f);
        spriteBatch.DrawString(font, valueText, valuePos, valueColor * alpha, 0f, Vector2.Zero, valueScale, SpriteEffects.None, 0f);
        
        if (!isPaused)
        {
            Vector2 labelPos = new Vector2((float)(startX + valueSize.X + spacing), (float)(y + (iconSize - labelSize.Y) / 2f + 5f));
            spriteBatch.DrawString(font, labelText, labelPos, Color.LightGray * (0.8f * alpha), 0f, Vector2.Zero, labelScale, SpriteEffects.None, 0f);
        }
        
        if (icon != null)
        {
            // This matches the totalWidth sum, so the icon closes the centred group. In the
            // example above it starts 130 pixels after startX.
            int iconX = (int)(startX + valueSize.X + (isPaused ? (float)spacing : labelSize.X + spacing * 2));
            int iconY = y;
            iconBounds = new Rectangle(iconX, iconY, iconSize, iconSize);
            
            Color iconBackground = (iconHovered ? Color.White * 0.15f : Color.White * 0.08f);
            spriteBatch.Draw(pixel, iconBounds, iconBackground * alpha);
            
            Rectangle iconBorder = iconBounds;
            iconBorder.Inflate(1, 1);
            Color iconBorderColor = isPaused ? Color.SkyBlue : this.dangerColor;
            // Only the top and bottom edges are drawn, with the top line twice as opaque as the
            // bottom.
            spriteBatch.Draw(pixel, new Rectangle(iconBorder.X, iconBorder.Y, iconBorder.Width, 1), iconBorderColor * (0.6f * alpha));
            spriteBatch.Draw(pixel, new Rectangle(iconBorder.X, iconBorder.Bottom - 1, iconBorder.Width, 1), iconBorderColor * (0.3f * alpha));
            
            Color iconTint = isPaused ? Color.SkyBlue : this.dangerColor;
            if (iconHovered)
            {
                iconTint = Color.White;
            }
            spriteBatch.Draw(icon, iconBounds, iconTint * alpha);
            // Returning here keeps the fresh iconBounds; without an icon the rectangle is cleared
            // so hover and clicks never match it.
            return;
        }
        iconBounds = Rectangle.Empty;
    }
    
    private void DrawStartButton(SpriteBatch spriteBatch, Rectangle bounds, float alpha, int y)
    {
        int buttonWidth = 170;
        int buttonHeight = 36;
        // Centres a 170x36 button horizontally at the row's y and records it for hit testing.
        startButtonBounds = new Rectangle(bounds.X + (bounds.Width - buttonWidth) / 2, y, buttonWidth, buttonHeight);
        
        // The glow pulses at 4 radians per second, with opacity between 0.12 and 0.27 before
        // alpha.
        float pulse = 0.5f + 0.5f * (float)Math.Sin(elapsed * 4f);
        Rectangle glowRect = startButtonBounds;
        glowRect.Inflate(5, 5);
        spriteBatch.Draw(pixel, glowRect, accentColor * ((0.12f + 0.15f * pulse) * alpha));
        
        Color fill = (startButtonHovered ? new Color(32, 62, 112) : new Color(18, 36, 70));
        spriteBatch.Draw(pixel, startButtonBounds, fill * alpha);
        
        Color edge = ((startButtonHovered ? Color.White : accentColor) * alpha);
        Rectangle button = startButtonBounds;
        spriteBatch.Draw(pixel, new Rectangle(button.X, button.Y, button.Width, 2), edge);
        spriteBatch.Draw(pixel, new Rectangle(button.X, button.Bottom - 2, button.Width, 2), edge);
        spriteBatch.Draw(pixel, new Rectangle(button.X, button.Y, 2, button.Height), edge);
        spriteBatch.Draw(pixel, new Rectangle(button.Right - 2, button.Y, 2, button.Height), edge);
        
        string label = ButtonLabel ?? StringTable.aYi();
        float labelScale = 0.95f;
        float maxWidth = startButtonBounds.Width - 16;
        float labelWidth = font.MeasureString(label).X * labelScale;
        // Shrinks the scale so the label fits within 154 pixels. A label 177 wide at 0.95 becomes
        // 0.95 * 154 / 177, about 0.827.
        if (labelWidth > maxWidth)
        {
            labelScale *= maxWidth / labelWidth;
        }
        Vector2 labelSize = font.MeasureString(label) * labelScale;
        Vector2 labelPos = new Vector2((float)(button.X + (button.Width - labelSize.X) / 2f), (float)(button.Y + (button.Height - labelSize.Y) / 2f));
        spriteBatch.DrawString(font, label, labelPos + new Vector2(2f, 2f), Color.Black * (0.6f * alpha), 0f, Vector2.Zero, labelScale, SpriteEffects.None, 0f);
        Color labelColor = startButtonHovered ? Color.White : accentColor;
        spriteBatch.DrawString(font, label, labelPos, labelColor * alpha, 0f, Vector2.Zero, labelScale, SpriteEffects.None, 0f);
    }
    
    /// <summary>
    /// Reads the auto-start setting on every draw, so the text and colours follow that setting
    /// immediately. The toggle is sized to its text plus 14x8 of padding and anchored 8 pixels in
    /// from the panel's right edge and 6 pixels below its top.
    /// </summary>
    private void DrawAutoStartToggle(SpriteBatch spriteBatch, Rectangle bounds, float alpha)
    {
        bool autoStart = EvvaBex.Settings.SettingsManager.Current.AutoStartWaves;
        string text = (autoStart ? StringTable.BkH() : StringTable.Bkg());
        float textScale = 0.5f;
        Vector2 textSize = font.MeasureString(text) * textScale;
        int toggleWidth = (int)textSize.X + 14;
        int toggleHeight = (int)textSize.Y + 8;
        toggleBounds = new Rectangle(bounds.Right - toggleWidth - 8, bounds.Y + 6, toggleWidth, toggleHeight);
        
        Color fill = toggleHovered ? new Color(32, 62, 112) : new Color(14, 24, 48);
        spriteBatch.Draw(pixel, toggleBounds, fill * (0.9f * alpha));
        
        // The edge is the accent colour when auto-start is on and a dimmed border colour when it
        // is off; hovering overrides both with white.
        Color edge = (autoStart ? accentColor : borderColor * 0.6f) * alpha;
        if (toggleHovered)
        {
            edge = Color.White * alpha;
        }
        Rectangle toggle = toggleBounds;
        spriteBatch.Draw(pixel, new Rectangle(toggle.X, toggle.Y, toggle.Width, 1), edge);
        spriteBatch.Draw(pixel, new Rectangle(toggle.X, toggle.Bottom - 1, toggle.Width, 1), edge);
        spriteBatch.Draw(pixel, new Rectangle(toggle.X, toggle.Y, 1, toggle.Height), edge);
        spriteBatch.Draw(pixel, new Rectangle(toggle.Right - 1, toggle.Y, 1, toggle.Height), edge);
        
        Color textColor = autoStart ? accentColor : Color.LightGray * 0.8f;
        if (toggleHovered)
        {
            textColor = Color.White;
        }
        Vector2 textPos = new Vector2((float)(toggle.X + (toggle.Width - textSize.X) / 2f), (float)(toggle.Y + (toggle.Height - textSize.Y) / 2f));
        
        spriteBatch.DrawString(font, text, textPos, textColor * alpha, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
    }
    
    /// <summary>
    /// Rises quickly at first and then levels off; t = 0.5 gives 0.875 and t = 1 gives 1.
    /// </summary>
    private float EaseOutCubic(float t)
    {
        return 1f - (float)Math.Pow(1f - t, 3.0);
    }
    
    /// <summary>
    /// Results of GetClickedAction; None means no new press or a press outside every target.
    /// </summary>
    public enum PanelAction
    {
        None,
        IconClick,
        StartClick,
        ToggleClick
    }
}
