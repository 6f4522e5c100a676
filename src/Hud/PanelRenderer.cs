/*
 * Draws HUD panel chrome through a SpriteBatch. The drawing helpers fall into two groups. One
 * group slices a supplied texture into caps, edges and corners. The other stretches, rotates and
 * scales the caller's pixel texture into rectangles, bars and 45° diamonds, so vector scales and
 * centred origins match pixels only when that texture is 1x1. The animated panels turn a
 * caller-supplied time into sine pulses, sweeps and orbits, so calling them every frame with a
 * growing time animates them. Each panel draws its layers back to front, so later draws cover
 * earlier ones. No method calls Begin or End, so the batch must already be begun. The
 * rounded-rectangle texture is built once and kept in static fields tied to the GraphicsDevice
 * that made it.
 */
using System;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hud;

internal static class PanelRenderer
{
    /// <summary>
    /// Capsule alpha texture built by GetRoundedTexture and reused on later calls.
    /// </summary>
    private static Texture2D roundedTexture;
    /// <summary>
    /// Device that created roundedTexture; a different device makes GetRoundedTexture build a new
    /// texture.
    /// </summary>
    private static GraphicsDevice roundedTextureDevice;
    /// <summary>
    /// Radius of the generated capsule, which makes the texture 48 tall and 50 wide.
    /// DrawRoundedRect also passes it as the cap width, so each cap is exactly one semicircle.
    /// </summary>
    private const int RoundedRadius = 24;

    /// <summary>
    /// Shared palette for the dark panels, from the darkest backing (DarkColor) through the
    /// recessed field and border band to the pale highlight lines.
    /// </summary>
    private static readonly Color DarkColor = new Color(10, 13, 20);
    private static readonly Color FieldColor = new Color(24, 29, 41);
    private static readonly Color BandColor = new Color(52, 63, 84);
    private static readonly Color HighlightColor = new Color(120, 138, 168);

    /// <summary>
    /// Three-slice draw: the left and right caps keep their aspect ratio and the middle stretches
    /// to fill. Caps scale by dest.Height / texture height. Example: 50x48 texture, cap 24, dest
    /// 200x24 gives scale 0.5, destCap 12, srcMiddle 2 and destMiddle 176, so a 2-texel column is
    /// stretched to 176 px.
    /// </summary>
    public static void DrawSplitHorizontal(SpriteBatch batch, Texture2D texture, Rectangle dest, int capWidth, Color color)
    {
        // Null texture or empty destination draws nothing.
        if (texture == null || dest.Width <= 0 || dest.Height <= 0) return;
        int texWidth = texture.Width, texHeight = texture.Height;
        if (texWidth <= 0 || texHeight <= 0) return;
        // Caps are capped at half the texture width so the left and right source slices never
        // overlap; a negative cap becomes 0.
        capWidth = Math.Max(0, Math.Min(capWidth, texWidth / 2));
        float scale = (float)dest.Height / texHeight;
        int destCap = (int)Math.Round(capWidth * scale);
        // If the scaled caps would not fit, each takes half the width and the middle shrinks to 0
        // (or 1 px for odd widths).
        if (destCap * 2 > dest.Width) destCap = dest.Width / 2;
        int srcMiddle = texWidth - capWidth * 2;
        int destMiddle = dest.Width - destCap * 2;
        // With a zero cap no caps are drawn and the whole texture is drawn as the middle slice.
        if (destCap > 0 && capWidth > 0)
        {
            Rectangle leftSrc = new Rectangle(0, 0, capWidth, texHeight);
            Rectangle leftDest = new Rectangle(dest.X, dest.Y, destCap, dest.Height);
            batch.Draw(texture, leftDest, leftSrc, color);
            Rectangle rightSrc = new Rectangle(texWidth - capWidth, 0, capWidth, texHeight);
            Rectangle rightDest = new Rectangle(dest.Right - destCap, dest.Y, destCap, dest.Height);
            batch.Draw(texture, rightDest, rightSrc, color);
        }
        // When the caps use the whole texture (even width, cap = width/2) there is no middle slice
        // to stretch.
        if (destMiddle > 0 && srcMiddle > 0)
        {
            Rectangle middleSrc = new Rectangle(capWidth, 0, srcMiddle, texHeight);
            Rectangle middleDest = new Rectangle(dest.X + destCap, dest.Y, destMiddle, dest.Height);
            batch.Draw(texture, middleDest, middleSrc, color);
        }
    }

    /// <summary>
    /// Builds a white horizontal capsule with a one-pixel anti-aliased edge. Each pixel's alpha
    /// comes from its centre's distance to the segment y = radius, x in [radius, width − radius].
    /// Example with radius 24: pixel (0,24) has its centre at distance ≈23.5, so alpha ≈1. Pixel
    /// (0,0) is ≈33.2 away, so alpha is 0.
    /// </summary>
    private static Texture2D GetRoundedTexture(GraphicsDevice device)
    {
        // The cached texture is reused unless it was disposed or belongs to another device.
        if (roundedTexture != null && !roundedTexture.IsDisposed && roundedTextureDevice == device) return roundedTexture;
        int radius = RoundedRadius, height = radius * 2, width = height + 2;
        Color[] pixels = new Color[width * height];
        for (int row = 0; row < height; row++)
        {
            for (int col = 0; col < width; col++)
            {
                float px = col + 0.5f, py = row + 0.5f;
                // Clamping x to the segment gives the nearest segment point, so the middle two
                // columns measure only vertical distance and the ends measure radial distance.
                float nearestX = MathHelper.Clamp(px, radius, width - radius);
                float dx = px - nearestX, dy = py - radius;
                float distance = (float)Math.Sqrt(dx * dx + dy * dy);
                // Alpha falls from 1 to 0 over the pixel straddling the circle edge: at distance r
                // − 0.5 it is 1, at r + 0.5 it is 0.
                float alpha = MathHelper.Clamp(radius - distance + 0.5f, 0f, 1f);
                // Multiplying the colour scales all four channels, so the pixel stays
                // premultiplied white.
                pixels[row * width + col] = Color.White * alpha;
            }
        }
        Texture2D texture = new Texture2D(device, width, height);
        texture.SetData(pixels);
        // The cache and its device are updated together so the check above stays consistent.
        roundedTexture = texture; roundedTextureDevice = device;
        return texture;
    }

    /// <summary>
    /// Draws a pill shape of any size tinted by color. Caps scale with dest.Height, so the ends
    /// stay semicircular. Example: a 24-px tall rectangle gets 12-px caps, and the 2-column middle
    /// of the texture stretches between them.
    /// </summary>
    public static void DrawRoundedRect(SpriteBatch batch, Rectangle dest, Color color)
    {
        if (dest.Width <= 0 || dest.Height <= 0) return;
        DrawSplitHorizontal(batch, GetRoundedTexture(batch.GraphicsDevice), dest, RoundedRadius, color);
    }

    /// <summary>
    /// Nine-slice draw that also reports the inner rectangle between the scaled borders. The out
    /// value is Rectangle.Empty whenever nothing is drawn. Borders are measured in texels and
    /// multiplied by scale; a scale of zero or below is treated as 1.
    /// </summary>
    public static void DrawNineSliceInset(SpriteBatch batch, Texture2D texture, Rectangle dest, int left, int right, int top, int bottom, float scale, Color tint, bool drawCenter, out Rectangle inner)
    {
        inner = Rectangle.Empty;
        if (texture == null || dest.Width <= 0 || dest.Height <= 0) return;
        int texWidth = texture.Width, texHeight = texture.Height;
        if (texWidth <= 0 || texHeight <= 0) return;
        // Borders are clamped so left + right and top + bottom each leave at least one texel of
        // middle.
        left = Math.Max(0, Math.Min(left, texWidth - 1));
        right = Math.Max(0, Math.Min(right, texWidth - 1 - left));
        top = Math.Max(0, Math.Min(top, texHeight - 1));
        bottom = Math.Max(0, Math.Min(bottom, texHeight - 1 - top));
        if (scale <= 0f) scale = 1f;
        int destLeft = (int)Math.Round(left * scale), destRight = (int)Math.Round(right * scale), destTop = (int)Math.Round(top * scale), destBottom = (int)Math.Round(bottom * scale);
        // Borders too wide for dest shrink in proportion, and the right border takes the remainder
        // so both sum exactly to dest.Width. Example: 30 + 30 into a 40-px width gives shrink
        // 0.667, so left 20 and right 20.
        if (destLeft + destRight > dest.Width) { float shrink = (float)dest.Width / (destLeft + destRight); destLeft = (int)(destLeft * shrink); destRight = dest.Width - destLeft; }
        if (destTop + destBottom > dest.Height) { float shrink = (float)dest.Height / (destTop + destBottom); destTop = (int)(destTop * shrink); destBottom = dest.Height - destTop; }
        int srcMiddleWidth = texWidth - left - right, srcMiddleHeight = texHeight - top - bottom, destMiddleWidth = dest.Width - destLeft - destRight, destMiddleHeight = dest.Height - destTop - destBottom;
        int srcRightX = texWidth - right, srcBottomY = texHeight - bottom, destRightX = dest.Right - destRight, destBottomY = dest.Bottom - destBottom;
        // Inner is set before drawing, so it can have zero width or height when the borders fill
        // dest.
        inner = new Rectangle(dest.X + destLeft, dest.Y + destTop, destMiddleWidth, destMiddleHeight);
        // Tiles are drawn row by row: top, middle, bottom. The centre tile is drawn only when
        // drawCenter is set, leaving a hollow frame otherwise.
        DrawTile(0, 0, left, top, dest.X, dest.Y, destLeft, destTop);
        DrawTile(left, 0, srcMiddleWidth, top, dest.X + destLeft, dest.Y, destMiddleWidth, destTop);
        DrawTile(srcRightX, 0, right, top, destRightX, dest.Y, destRight, destTop);
        DrawTile(0, top, left, srcMiddleHeight, dest.X, dest.Y + destTop, destLeft, destMiddleHeight);
        if (drawCenter) DrawTile(left, top, srcMiddleWidth, srcMiddleHeight, dest.X + destLeft, dest.Y + destTop, destMiddleWidth, destMiddleHeight);
        DrawTile(srcRightX, top, right, srcMiddleHeight, destRightX, dest.Y + destTop, destRight, destMiddleHeight);
        DrawTile(0, srcBottomY, left, bottom, dest.X, destBottomY, destLeft, destBottom);
        DrawTile(left, srcBottomY, srcMiddleWidth, bottom, dest.X + destLeft, destBottomY, destMiddleWidth, destBottom);
        DrawTile(srcRightX, srcBottomY, right, bottom, destRightX, destBottomY, destRight, destBottom);

        void DrawTile(int srcX, int srcY, int srcWidth, int srcHeight, int destX, int destY, int destWidth, int destHeight)
        {
            // Skips any tile whose source or destination is empty, which happens for zero borders
            // or shrunk-away middles.
            if (srcWidth <= 0 || srcHeight <= 0 || destWidth <= 0 || destHeight <= 0) return;
            batch.Draw(texture, new Rectangle(destX, destY, destWidth, destHeight), new Rectangle(srcX, srcY, srcWidth, srcHeight), tint);
        }
    }

    // Dark panel: chamfered border band, recessed field and pulsing studs along the bands.
    public static Rectangle DrawPanelWithGlow(SpriteBatch batch, Texture2D pixel, Rectangle bounds, Color glow, float time, float scale)
    {
        // Too-small bounds or a null pixel return the bounds unchanged. Otherwise the method
        // returns the content rectangle, which is bounds inset by ComputeFrameInset(scale).
        if (pixel == null || bounds.Width <= 4 || bounds.Height <= 4) return bounds;
        int inset = ComputeFrameInset(scale), corner = ComputeCornerRadius(scale), line = Math.Max(1, (int)Math.Round(scale));
        Color dark = DarkColor, field = FieldColor, edge = BandColor, light = HighlightColor;
        int chamfer = Math.Max(0, inset * 2 - line);
        // Pulse swings between 0.5 and 1.0 and scales the outer glow.
        float pulse = 0.75f + 0.25f * (float)Math.Sin(time * 1.15f);
        // Soft outer glow around the frame.
        for (int ring = 4; ring >= 1; ring--)
        {
            // Rings are drawn from the largest outward one inward. Each ring is fainter by 1/ring,
            // so overlapping layers build up brightness near the frame. Below scale 1/3 the
            // inflate step truncates to 0 and all rings cover bounds exactly.
            Rectangle glowRect = bounds; glowRect.Inflate(ring * (int)(3f * scale), ring * (int)(3f * scale));
            batch.Draw(pixel, glowRect, glow * (0.055f / ring * pulse));
        }
        // Opaque panel with chamfered top corners.
        FillChamferedTop(batch, pixel, bounds, chamfer, dark);
        // Body is inset by one line with a chamfer one line smaller, so the dark fill shows as a
        // thin rim around the field-coloured body.
        Rectangle body = bounds; body.Inflate(-line, -line);
        int bodyChamfer = Math.Max(0, chamfer - line);
        FillChamferedTop(batch, pixel, body, bodyChamfer, field);
        // Shaded strips along the top and bottom of the border band.
        int bandHeight = Math.Max(1, inset - line * 2);
        // Five strips blend from BandColor to FieldColor down from the top and up from the bottom.
        // Top strips are indented to stay inside the cut corners. Bottom strips are not indented,
        // because FillChamferedTop leaves the bottom corners square, and they are dimmed to 80%.
        for (int step = 0; step < 5; step++)
        {
            float t = step / 4f; Color stripColor = Color.Lerp(edge, field, t);
            // Integer division spreads the band over five strips. Example with band 13: the strip
            // boundaries fall at 0, 2, 5, 7, 10 and 13. Max(1, …) keeps each strip at least 1 px.
            int top = body.Y + bandHeight * step / 5, next = body.Y + bandHeight * (step + 1) / 5;
            // The indent is one step per strip, the chamfer minus the strip's offset, so it only
            // approximates the diagonal.
            int indent = Math.Max(0, bodyChamfer - (top - body.Y));
            batch.Draw(pixel, new Rectangle(body.X + indent, top, body.Width - indent * 2, Math.Max(1, next - top)), stripColor);
            int bottom = body.Bottom - bandHeight * step / 5, above = body.Bottom - bandHeight * (step + 1) / 5;
            batch.Draw(pixel, new Rectangle(body.X, above, body.Width, Math.Max(1, bottom - above)), stripColor * 0.8f);
        }
        // Left and right border band sides.
        batch.Draw(pixel, new Rectangle(body.X, body.Y + bodyChamfer, bandHeight, body.Height - bodyChamfer), edge * 0.75f);
        // The right side of the band is drawn dimmer than the left (0.6 vs 0.75 of BandColor).
        batch.Draw(pixel, new Rectangle(body.Right - bandHeight, body.Y + bodyChamfer, bandHeight, body.Height - bodyChamfer), edge * 0.6f);
        // Top highlight strip, continued along the chamfers.
        batch.Draw(pixel, new Rectangle(body.X + bodyChamfer, body.Y, body.Width - bodyChamfer * 2, line), light * 0.75f);
        if (bodyChamfer > 0)
        {
            // Each chamfer is a 45° diagonal of length chamfer·√2. DrawBar at −45° from the left
            // corner point and +45° from the right one traces the two cut edges.
            float diagonal = bodyChamfer * 1.4142f;
            DrawBar(batch, pixel, new Vector2(body.X, body.Y + bodyChamfer), -MathF.PI / 4, diagonal, line, light * 0.6f);
            DrawBar(batch, pixel, new Vector2(body.Right - bodyChamfer, body.Y), MathF.PI / 4, diagonal, line, light * 0.6f);
        }
        // Faint line along the bottom edge.
        batch.Draw(pixel, new Rectangle(body.X, body.Bottom - line, body.Width, line), light * 0.3f);
        // Inner boundary of the border band.
        int innerInset = inset - line * 2;
        // Inner edge of the band: inset − 2·line inside bounds. Example at scale 1: 13 px inside,
        // with chamfer 29 − 26 = 3.
        Rectangle innerRect = bounds; innerRect.Inflate(-innerInset, -innerInset);
        int innerChamfer = Math.Max(0, chamfer - innerInset * 2);
        FillChamferedTop(batch, pixel, innerRect, innerChamfer, dark);
        // Field-coloured caps cut the inner dark fill's corners. Their top thickness is about the
        // corner triangle's height, (size − innerChamfer)·√½.
        DrawCornerCaps(batch, pixel, innerRect, corner + line * 2, field, (corner + line * 2 - innerChamfer) * 0.7071f);
        // Recessed field.
        Rectangle content = bounds; content.Inflate(-inset, -inset);
        // If the content area is too small, it is returned without the black fill or studs.
        if (content.Width <= 2 || content.Height <= 2) return content;
        // Black fill for the recessed field, with its four corners then cut by dark caps.
        batch.Draw(pixel, content, Color.Black);
        DrawCornerCaps(batch, pixel, content, corner, dark, (corner + line) * 0.7071f);
        // Pulsing studs along the top and bottom bands.
        int spacing = Math.Max(40, (int)(84f * scale)), studSize = Math.Max(3, (int)(5f * scale));
        int span = content.Width - corner * 2;
        if (span > spacing)
        {
            int count = span / spacing; float gap = (float)span / (count + 1);
            for (int i = 1; i <= count; i++)
            {
                float studX = content.X + corner + gap * i;
                // Sine raised to the 8th power, floored at 0, gives a short sharp flash. Phase
                // steps of 0.85 per stud make it travel. The top wave moves toward higher i
                // (rightward) as time grows, and the bottom wave moves the other way.
                float topPulse = (float)Math.Pow(Math.Max(0, Math.Sin(i * 0.85f - time * 2.4f)), 8);
                float bottomPulse = (float)Math.Pow(Math.Max(0, Math.Sin(i * 0.85f + time * 2.4f)), 8);
                // Studs sit halfway through the border band, inset/2 from the outer edge.
                DrawPulseDiamond(batch, pixel, new Vector2(studX, bounds.Y + inset * 0.5f), studSize, glow, light, topPulse);
                DrawPulseDiamond(batch, pixel, new Vector2(studX, bounds.Bottom - inset * 0.5f), studSize, glow, light, bottomPulse);
            }
        }
        return content;
    }

    /// <summary>
    /// Outline-only frame with glowing chamfered strokes, moving sparks, corner ticks and
    /// ornaments. Nothing inside frame is filled except the dark corner caps.
    /// </summary>
    public static void DrawBevelFrame(SpriteBatch batch, Texture2D pixel, Rectangle bounds, Color glow, float time, float scale)
    {
        if (pixel == null || bounds.Width <= 4 || bounds.Height <= 4) return;
        int inset = ComputeFrameInset(scale), corner = ComputeCornerRadius(scale), line = Math.Max(1, (int)Math.Round(scale));
        Color edge = BandColor, light = HighlightColor;
        // The frame sits inset inside bounds; the ornaments on the top and bottom edges are placed
        // in that inset margin.
        Rectangle frame = bounds; frame.Inflate(-inset, -inset);
        if (frame.Width <= 2 || frame.Height <= 2) return;
        DrawCornerCaps(batch, pixel, frame, corner, DarkColor, (corner + line) * 0.7071f);
        // Pulse ranges 0.6–1.0 and drives the outline layers.
        float pulse = 0.8f + 0.2f * (float)Math.Sin(time * 1.9f);
        int thickness = Math.Max(1, (int)(2f * scale));
        // Three outlines are drawn widest and faintest first. Example at scale 1: thickness 6 at
        // glow·0.1·pulse, then 4 at glow·0.2·pulse, then a 2-px core blended 35% toward white.
        for (int layer = 2; layer >= 0; layer--)
        {
            int layerThickness = thickness + layer * Math.Max(1, (int)(2f * scale));
            Color layerColor = layer == 0 ? Color.Lerp(glow, Color.White, 0.35f) * pulse : glow * (0.2f / layer * pulse);
            DrawChamferedOutline(batch, pixel, frame, corner, layerThickness, layerColor);
        }
        int innerGap = Math.Max(3, (int)(6f * scale));
        Rectangle innerFrame = frame; innerFrame.Inflate(-innerGap, -innerGap);
        if (innerFrame.Width > 4 && innerFrame.Height > 4)
        {
            // Offsetting the inner outline's pulse by π puts it in antiphase with the outer one;
            // its range is 0.3–1.0.
            float innerPulse = 0.65f + 0.35f * (float)Math.Sin(time * 1.9f + MathF.PI);
            DrawChamferedOutline(batch, pixel, innerFrame, Math.Max(2, corner - innerGap), Math.Max(1, (int)scale), glow * (0.3f * innerPulse));
        }
        DrawOutlineSparks(batch, pixel, frame, corner, thickness, glow, time);
        // Eight ticks mark where each chamfer meets a straight edge. Each corner gets one tick
        // across the horizontal edge and one across the vertical edge.
        int tick = Math.Max(3, (int)(7f * scale));
        Color tickColor = Color.Lerp(glow, Color.White, 0.25f) * 0.9f;
        batch.Draw(pixel, new Rectangle(frame.X + corner, frame.Y, thickness, tick), tickColor);
        batch.Draw(pixel, new Rectangle(frame.X, frame.Y + corner, tick, thickness), tickColor);
        batch.Draw(pixel, new Rectangle(frame.Right - corner - thickness, frame.Y, thickness, tick), tickColor);
        batch.Draw(pixel, new Rectangle(frame.Right - tick, frame.Y + corner, tick, thickness), tickColor);
        batch.Draw(pixel, new Rectangle(frame.X + corner, frame.Bottom - tick, thickness, tick), tickColor);
        batch.Draw(pixel, new Rectangle(frame.X, frame.Bottom - corner - thickness, tick, thickness), tickColor);
        batch.Draw(pixel, new Rectangle(frame.Right - corner - thickness, frame.Bottom - tick, thickness, tick), tickColor);
        batch.Draw(pixel, new Rectangle(frame.Right - tick, frame.Bottom - corner - thickness, tick, thickness), tickColor);
        int ornamentSize = Math.Max(6, (int)(14f * scale));
        float ornamentPulse = 0.7f + 0.3f * (float)Math.Sin(time * 2.6f + 1f);
        // The corner order is top-left, top-right, bottom-left, bottom-right. The index alternates
        // spinner direction and staggers phases.
        int cornerIndex = 0;
        foreach (Vector2 cornerCenter in new[] { new Vector2(frame.X + corner * 0.5f, frame.Y + corner * 0.5f), new Vector2(frame.Right - corner * 0.5f, frame.Y + corner * 0.5f), new Vector2(frame.X + corner * 0.5f, frame.Bottom - corner * 0.5f), new Vector2(frame.Right - corner * 0.5f, frame.Bottom - corner * 0.5f) })
        {
            DrawCornerSpinner(batch, pixel, cornerCenter, ornamentSize, glow, time, cornerIndex++, scale);
            DrawDiamondStud(batch, pixel, cornerCenter, ornamentSize, glow, ornamentPulse, light);
        }
        // Winged ornaments are centred horizontally on bounds, halfway through the top and bottom
        // margins.
        float centerX = bounds.Center.X;
        DrawWingedOrnament(batch, pixel, new Vector2(centerX, bounds.Y + inset * 0.5f), ornamentSize * 1.25f, glow, ornamentPulse, edge, light, scale);
        DrawWingedOrnament(batch, pixel, new Vector2(centerX, bounds.Bottom - inset * 0.5f), ornamentSize * 1.25f, glow, ornamentPulse, edge, light, scale);
    }

    /// <summary>
    /// Pulsing stud made of up to three 45°-rotated squares. A halo appears only above intensity
    /// 0.05 and grows with it. The rim stays at 1.9·size. The core grows to 1.5·size and whitens as
    /// intensity nears 1.
    /// </summary>
    private static void DrawPulseDiamond(SpriteBatch batch, Texture2D pixel, Vector2 center, int size, Color glow, Color rim, float intensity)
    {
        if (intensity > 0.05f)
            batch.Draw(pixel, center, null, glow * (0.35f * intensity), MathF.PI / 4, new Vector2(0.5f, 0.5f),
                new Vector2(size * (2.6f + intensity * 2.2f)), SpriteEffects.None, 0f);
        batch.Draw(pixel, center, null, rim * 0.55f, MathF.PI / 4, new Vector2(0.5f, 0.5f),
            new Vector2(size * 1.9f), SpriteEffects.None, 0f);
        Color core = Color.Lerp(glow * 0.85f, Color.White, intensity * 0.85f);
        batch.Draw(pixel, center, null, core, MathF.PI / 4, new Vector2(0.5f, 0.5f),
            new Vector2(size * (1f + intensity * 0.5f)), SpriteEffects.None, 0f);
    }

    /// <summary>
    /// Four concentric diamonds drawn largest first: a faint halo at 2.1·size, a rim at 1.35·size,
    /// a glow body at size, and a white core at 0.36·size. The smaller ones stay on top.
    /// </summary>
    private static void DrawDiamondStud(SpriteBatch batch, Texture2D pixel, Vector2 center, int size, Color glow, float pulse, Color rim)
    {
        batch.Draw(pixel, center, null, glow * (0.22f * pulse), MathF.PI / 4, new Vector2(0.5f, 0.5f),
            new Vector2(size * 2.1f), SpriteEffects.None, 0f);
        batch.Draw(pixel, center, null, rim * 0.9f, MathF.PI / 4, new Vector2(0.5f, 0.5f),
            new Vector2(size * 1.35f), SpriteEffects.None, 0f);
        batch.Draw(pixel, center, null, glow * pulse, MathF.PI / 4, new Vector2(0.5f, 0.5f),
            new Vector2(size), SpriteEffects.None, 0f);
        batch.Draw(pixel, center, null, Color.White * (0.9f * pulse), MathF.PI / 4, new Vector2(0.5f, 0.5f),
            new Vector2(size * 0.36f), SpriteEffects.None, 0f);
    }

    /// <summary>
    /// Draws a halo, then three wing pairs, then a body diamond and a diamond stud on top. Wing 2
    /// is drawn first and is the shortest (1.6·size), thinnest, most tilted, most lifted and
    /// faintest. Wing 0 is last, flat and the longest (2.6·size).
    /// </summary>
    private static void DrawWingedOrnament(SpriteBatch batch, Texture2D pixel, Vector2 center, float size, Color glow, float pulse,
        Color body, Color rim, float scale)
    {
        batch.Draw(pixel, center, null, glow * (0.14f * pulse), MathF.PI / 4, new Vector2(0.5f, 0.5f),
            new Vector2(size * 3.4f), SpriteEffects.None, 0f);

        for (int wing = 2; wing >= 0; wing--)
        {
            float length = size * (2.6f - wing * 0.5f);
            float thickness = Math.Max(1f, (2f - wing * 0.4f) * scale);
            float tilt = wing * 0.17f;
            float lift = wing * Math.Max(1f, 1.6f * scale);
            // Wing alpha steps 0.72, 0.58 and 0.44 for wings 0, 1 and 2, while the colour shifts
            // from rim toward glow.
            Color wingColor = Color.Lerp(rim, glow, wing * 0.25f) * (0.72f - wing * 0.14f);
            Vector2 leftStart = new Vector2(center.X - size * 0.8f, center.Y - thickness * 0.5f - lift);
            Vector2 rightStart = new Vector2(center.X + size * 0.8f, center.Y - thickness * 0.5f - lift);
            // Rotation π + tilt sends the left bar leftward and up; −tilt sends the right bar
            // rightward and up. Thickness extends below each bar's start point.
            DrawBar(batch, pixel, leftStart, MathF.PI + tilt, length, thickness, wingColor);
            DrawBar(batch, pixel, rightStart, -tilt, length, thickness, wingColor);
            if (wing == 0)
            {
                float tipSize = Math.Max(2f, size * 0.28f);
                // Tips follow the same direction vectors as the bars; for wing 0 the tilt is 0, so
                // they lie level with the start points.
                Vector2 leftTip = leftStart + new Vector2(-MathF.Cos(tilt), -MathF.Sin(tilt)) * length;
                Vector2 rightTip = rightStart + new Vector2(MathF.Cos(tilt), -MathF.Sin(tilt)) * length;
                foreach (Vector2 tip in new[] { leftTip, rightTip })
                {
                    batch.Draw(pixel, tip, null, glow * (0.9f * pulse), MathF.PI / 4, new Vector2(0.5f, 0.5f),
                        new Vector2(tipSize), SpriteEffects.None, 0f);
                    batch.Draw(pixel, tip, null, Color.White * (0.8f * pulse), MathF.PI / 4, new Vector2(0.5f, 0.5f),
                        new Vector2(tipSize * 0.45f), SpriteEffects.None, 0f);
                }
            }
        }

        batch.Draw(pixel, center, null, body, MathF.PI / 4, new Vector2(0.5f, 0.5f),
            new Vector2(size * 1.55f), SpriteEffects.None, 0f);
        DrawDiamondStud(batch, pixel, center, (int)size, glow, pulse, rim);
    }

    /// <summary>
    /// Pads a position/size box for a glow backdrop. At scale 1 it adds 26 px each side
    /// horizontally and 7 vertically, with minimums 10 and 4. Example: position (100,50), size
    /// (200,20) gives (74, 43, 252, 34). Coordinates are truncated, not rounded.
    /// </summary>
    public static Rectangle GetGlowBounds(Vector2 position, Vector2 size, float scale = 1f)
    {
        int padX = Math.Max(10, (int)(26f * scale));
        int padY = Math.Max(4, (int)(7f * scale));
        return new Rectangle((int)position.X - padX, (int)position.Y - padY, (int)size.X + padX * 2, (int)size.Y + padY * 2);
    }

    /// <summary>
    /// Panel with pointed left and right ends. A vertical gradient body sits over an outline,
    /// framed by a pulsing glow, edge strokes, a moving sheen and optional end studs. Alpha
    /// multiplies every layer, and 0.01 or less draws nothing.
    /// </summary>
    public static void DrawRaisedPanel(SpriteBatch batch, Texture2D pixel, Rectangle bounds, Color glow, float time, float alpha,
        bool drawStuds = true, float scale = 1f)
    {
        if (pixel == null || bounds.Width <= 4 || bounds.Height <= 4 || alpha <= 0.01f) return;
        int line = Math.Max(1, (int)Math.Round(scale));
        // The bevel depth is capped at half the height, so the pointed ends never overrun the
        // vertical centre.
        var radius = Math.Min(bounds.Height / 2, Math.Max(4, (int)(13f * scale)));
        float centerY = bounds.Center.Y;
        float pulse = 0.75f + 0.25f * (float)Math.Sin(time * 2.1f);
        var outline = new Color(6, 8, 14);
        var topColor = new Color(32, 43, 68);
        var bottomColor = new Color(9, 13, 24);
        var rim = new Color(140, 160, 195);
        // Three glow layers are drawn, the outermost first. Each is inflated by 2·line per ring
        // and its bevel grows by the same amount.
        for (int ring = 3; ring >= 1; ring--)
        {
            Rectangle glowRect = bounds;
            int spread = ring * line * 2;
            glowRect.Inflate(spread, spread);
            DrawBeveledGradient(batch, pixel, glowRect, radius + spread, glow, glow, 8, 0.07f / ring * pulse * alpha);
        }
        // The opaque outline shape is drawn first, then the body one line smaller, leaving a
        // one-line dark border.
        DrawBeveledGradient(batch, pixel, bounds, radius, outline, outline, 16, alpha);
        Rectangle body = bounds;
        body.Inflate(-line, -line);
        int bodyRadius = Math.Max(1, radius - line);
        DrawBeveledGradient(batch, pixel, body, bodyRadius, topColor, bottomColor, 16, alpha);
        // Left and right bound the straight top and bottom edges between the two beveled ends; the
        // edge lines and sheen use only that span.
        int left = bounds.X + radius, right = bounds.Right - radius, stroke = Math.Max(1, line);
        var edgeColor = Color.Lerp(glow, Color.White, 0.35f) * (pulse * alpha);
        if (right > left)
        {
            batch.Draw(pixel, new Rectangle(left, bounds.Y + line, right - left, stroke), edgeColor);
            batch.Draw(pixel, new Rectangle(left, bounds.Bottom - line - stroke, right - left, stroke), edgeColor);
            batch.Draw(pixel, new Rectangle(left, bounds.Y + line + stroke, right - left, stroke), rim * (0.35f * alpha));
        }

        float diagonal = radius * 1.4142f;
        // Four 45° bars from the left and right midpoints trace the pointed ends. Each spans
        // radius horizontally and vertically, matching the body's indent.
        DrawBar(batch, pixel, new Vector2(bounds.X + line, centerY), -MathF.PI / 4, diagonal, stroke, edgeColor);
        DrawBar(batch, pixel, new Vector2(bounds.X + line, centerY), MathF.PI / 4, diagonal, stroke, edgeColor);
        DrawBar(batch, pixel, new Vector2(bounds.Right - line, centerY), -3 * MathF.PI / 4, diagonal, stroke, edgeColor);
        DrawBar(batch, pixel, new Vector2(bounds.Right - line, centerY), 3 * MathF.PI / 4, diagonal, stroke, edgeColor);
        if (right > left)
        {
            int width = right - left;
            int sweepWidth = Math.Max(18, (int)(70f * scale));
            // The sheen repeats every 1/0.22 ≈ 4.5 time units. sweepX runs from left − sweepWidth
            // to left + width, so it enters from the left and leaves past the right.
            float phase = time * 0.22f % 1f;
            int sweepX = left + (int)(phase * (width + sweepWidth)) - sweepWidth;
            int sliceWidth = Math.Max(1, sweepWidth / 6);
            for (int slice = 0; slice < 6; slice++)
            {
                // Triangular strength across six slices. The end slices (t = 0 and 1) come out 0
                // and are skipped. The rest get 0.054, 0.072, 0.072 and 0.054.
                float t = slice / 5f;
                float strength = (1f - Math.Abs(t - 0.5f) * 2f) * 0.09f;
                if (strength <= 0.005f) continue;
                // Slices are clipped to the straight span horizontally but cover the body's full
                // height.
                int sliceLeft = Math.Max(sweepX + sliceWidth * slice, left), sliceRight = Math.Min(sweepX + sliceWidth * (slice + 1), right);
                if (sliceRight > sliceLeft) batch.Draw(pixel, new Rectangle(sliceLeft, body.Y, sliceRight - sliceLeft, body.Height),
                    Color.Lerp(glow, Color.White, 0.6f) * (strength * alpha));
            }
        }

        if (drawStuds)
        {
            // End studs scale with the bevel, at 72% of radius and at least 3 px, and sit on the
            // two pointed tips.
            int studSize = Math.Max(3, (int)(radius * 0.72f));
            float studPulse = 0.7f + 0.3f * (float)Math.Sin(time * 2.6f + 1f);
            DrawDiamondStud(batch, pixel, new Vector2(bounds.X + line, centerY), studSize, glow * alpha, studPulse, rim * alpha);
            DrawDiamondStud(batch, pixel, new Vector2(bounds.Right - line, centerY), studSize, glow * alpha, studPulse, rim * alpha);
        }
    }

    /// <summary>
    /// Fills a hexagon with a vertical gradient. Bands are stepped outward from the vertical
    /// centre, and each is indented by inset × (distance / halfHeight). The shape is full width at
    /// the centre and inset-narrowed at the top and bottom. Colour runs from topColor at the top
    /// edge to bottomColor at the bottom, meeting at the midpoint blend in the centre.
    /// </summary>
    private static void DrawBeveledGradient(SpriteBatch batch, Texture2D pixel, Rectangle bounds, int inset, Color topColor, Color bottomColor, int steps, float alpha)
    {
        if (bounds.Width <= 0 || bounds.Height <= 0 || steps <= 0 || alpha <= 0.002f) return;
        float halfHeight = bounds.Height / 2f;
        if (halfHeight <= 0f) return;
        // Inset is limited to half the width so the narrowest band never goes negative.
        inset = Math.Max(0, Math.Min(inset, bounds.Width / 2));
        for (int step = 0; step < steps; step++)
        {
            float inner = halfHeight * step / steps, outer = halfHeight * (step + 1) / steps;
            // Example: inset 13 and halfHeight 13 with 16 steps; the outermost band (outer = 13)
            // is indented 13 px each side.
            int indent = (int)Math.Round(inset * (outer / halfHeight));
            int width = bounds.Width - indent * 2;
            if (width <= 0) continue;
            // Band edges are rounded around the integer centre, so sub-pixel bands can collapse to
            // zero height. Those are skipped by the checks below.
            int upperTop = (int)Math.Round(bounds.Center.Y - outer), upperBottom = (int)Math.Round(bounds.Center.Y - inner);
            int lowerTop = (int)Math.Round(bounds.Center.Y + inner), lowerBottom = (int)Math.Round(bounds.Center.Y + outer);
            float upperT = 0.5f - (inner + outer) * 0.5f / halfHeight * 0.5f;
            float lowerT = 0.5f + (inner + outer) * 0.5f / halfHeight * 0.5f;
            int left = bounds.X + indent;
            if (upperBottom > upperTop) batch.Draw(pixel, new Rectangle(left, upperTop, width, upperBottom - upperTop), Color.Lerp(topColor, bottomColor, upperT) * alpha);
            if (lowerBottom > lowerTop) batch.Draw(pixel, new Rectangle(left, lowerTop, width, lowerBottom - lowerTop), Color.Lerp(topColor, bottomColor, lowerT) * alpha);
        }
    }

    /// <summary>
    /// Shadow spread is 8.5% of the panel height, clamped to 26–60. Example: height 400 gives 34.
    /// </summary>
    public static int ComputeShadowSize(Rectangle bounds) { return MathHelper.Clamp((int)(bounds.Height * 0.085f), 26, 60); }

    /// <summary>
    /// Draws a nine-slice shadow around bounds plus a 30% black wash over bounds itself. Returns
    /// false without drawing when an input is missing or empty.
    /// </summary>
    public static bool DrawDropShadow(SpriteBatch batch, Texture2D shadow, Texture2D pixel, Rectangle bounds, Color tint, float tintAmount, float alpha)
    {
        if (shadow == null || pixel == null || bounds.Width <= 0 || bounds.Height <= 0) return false;
        int size = ComputeShadowSize(bounds);
        Viewport viewport = GameSession.GetScreenViewport();
        // Room is the smallest distance from bounds to any viewport edge, minus 2. It limits the
        // spread so the shadow stays on screen when possible.
        int room = Math.Min(Math.Min(bounds.X, bounds.Y), Math.Min(viewport.Width - bounds.Right, viewport.Height - bounds.Bottom)) - 2;
        // The spread is still clamped to at least 6, so a panel flush with a screen edge gets a
        // shadow past that edge.
        size = MathHelper.Clamp(Math.Min(size, room), 6, 60);
        Rectangle shadowRect = bounds; shadowRect.Inflate(size, size);
        Color color = Color.White;
        // The tint blend is weighted by both tintAmount (clamped to 0–1) and the tint's own alpha.
        // The tint's RGB only shifts the white multiplier, and alpha is applied afterwards.
        float blend = MathHelper.Clamp(tintAmount, 0f, 1f) * (tint.A / 255f);
        if (blend > 0.001f) color = Color.Lerp(Color.White, new Color(tint.R, tint.G, tint.B), blend);
        // Borders are 150 texels scaled by size/40. Example: size 40 gives 150-px borders from the
        // inflated rectangle's edge, reaching 110 px inside the panel. DrawNineSliceInset shrinks
        // them if they exceed the rectangle.
        float sliceScale = size / 40f;
        DrawNineSliceInset(batch, shadow, shadowRect, 150, 150, 150, 150, sliceScale, color * alpha, true, out Rectangle inner);
        batch.Draw(pixel, bounds, Color.Black * (0.3f * alpha));
        return true;
    }

    /// <summary>
    /// Solid fill whose top two corners are cut at 45° and whose bottom corners stay square. The
    /// chamfer is limited to half the width and the full height; 0 draws a plain rectangle.
    /// </summary>
    private static void FillChamferedTop(SpriteBatch batch, Texture2D pixel, Rectangle bounds, int chamfer, Color color)
    {
        chamfer = Math.Max(0, Math.Min(chamfer, Math.Min(bounds.Width / 2, bounds.Height)));
        if (chamfer == 0) { batch.Draw(pixel, bounds, color); return; }
        // A top strip between the cuts and a full-width body below it leave two corner triangles
        // empty. The rotated quads then fill those triangles.
        batch.Draw(pixel, new Rectangle(bounds.X + chamfer, bounds.Y, bounds.Width - chamfer * 2, chamfer), color);
        batch.Draw(pixel, new Rectangle(bounds.X, bounds.Y + chamfer, bounds.Width, bounds.Height - chamfer), color);
        // Each filler quad runs along the diagonal and is as thick as the triangle's height
        // (chamfer·√½). One extra pixel in each dimension closes seams at the joins.
        float length = chamfer * 1.4142f + 1f, width = chamfer * 0.7071f + 1f;
        // At −45° the quad's width extends down-right from the diagonal, into the panel rather
        // than out of the cut corner.
        batch.Draw(pixel, new Vector2(bounds.X, bounds.Y + chamfer), null, color, -MathF.PI / 4, Vector2.Zero, new Vector2(length, width), SpriteEffects.None, 0f);
        batch.Draw(pixel, new Vector2(bounds.Right - chamfer, bounds.Y), null, color, MathF.PI / 4, Vector2.Zero, new Vector2(length, width), SpriteEffects.None, 0f);
    }

    /// <summary>
    /// Chamfered outline: four straight strokes between the chamfers plus four 45° bars joining
    /// them. Thickness grows inward from bounds on the straight edges.
    /// </summary>
    private static void DrawChamferedOutline(SpriteBatch batch, Texture2D pixel, Rectangle bounds, int chamfer, int thickness, Color color)
    {
        batch.Draw(pixel, new Rectangle(bounds.X + chamfer, bounds.Y, bounds.Width - chamfer * 2, thickness), color);
        batch.Draw(pixel, new Rectangle(bounds.X + chamfer, bounds.Bottom - thickness, bounds.Width - chamfer * 2, thickness), color);
        batch.Draw(pixel, new Rectangle(bounds.X, bounds.Y + chamfer, thickness, bounds.Height - chamfer * 2), color);
        batch.Draw(pixel, new Rectangle(bounds.Right - thickness, bounds.Y + chamfer, thickness, bounds.Height - chamfer * 2), color);
        float diagonal = chamfer * 1.4142f;
        DrawBar(batch, pixel, new Vector2(bounds.X, bounds.Y + chamfer), -MathF.PI / 4, diagonal, thickness, color);
        DrawBar(batch, pixel, new Vector2(bounds.Right - chamfer, bounds.Y), MathF.PI / 4, diagonal, thickness, color);
        DrawBar(batch, pixel, new Vector2(bounds.X + chamfer, bounds.Bottom - thickness), -3 * MathF.PI / 4, diagonal, thickness, color);
        DrawBar(batch, pixel, new Vector2(bounds.Right - thickness, bounds.Bottom - chamfer), 3 * MathF.PI / 4, diagonal, thickness, color);
    }

    // Maps 0..1 around a chamfered rectangle's outline, starting along the top edge and going right.
    private static void GetOutlinePoint(Rectangle bounds, int chamfer, float t, out Vector2 position, out Vector2 direction)
    {
        // The outline has four straight edges and four diagonals of length chamfer·√2, and the
        // distance is walked through them in order. Using t − floor(t) wraps any t, negative
        // included, into one lap. Example: 100x60 with chamfer 10 gives a perimeter ≈296.6; t =
        // 0.25 falls on the top edge at x = X + 84.1.
        float edgeWidth = bounds.Width - chamfer * 2f, edgeHeight = bounds.Height - chamfer * 2f, diagonal = chamfer * 1.4142f;
        float perimeter = edgeWidth * 2 + edgeHeight * 2 + diagonal * 4, distance = (t - MathF.Floor(t)) * perimeter;
        if (distance < edgeWidth) { position = new Vector2(bounds.X + chamfer + distance, bounds.Y); direction = Vector2.UnitX; return; }
        distance -= edgeWidth;
        if (distance < diagonal) { float f = distance / diagonal; position = new Vector2(bounds.Right - chamfer + f * chamfer, bounds.Y + f * chamfer); direction = new Vector2(0.7071f, 0.7071f); return; }
        distance -= diagonal;
        if (distance < edgeHeight) { position = new Vector2(bounds.Right, bounds.Y + chamfer + distance); direction = Vector2.UnitY; return; }
        distance -= edgeHeight;
        if (distance < diagonal) { float f = distance / diagonal; position = new Vector2(bounds.Right - f * chamfer, bounds.Bottom - chamfer + f * chamfer); direction = new Vector2(-0.7071f, 0.7071f); return; }
        distance -= diagonal;
        if (distance < edgeWidth) { position = new Vector2(bounds.Right - chamfer - distance, bounds.Bottom); direction = -Vector2.UnitX; return; }
        distance -= edgeWidth;
        if (distance < diagonal) { float f = distance / diagonal; position = new Vector2(bounds.X + chamfer - f * chamfer, bounds.Bottom - f * chamfer); direction = new Vector2(-0.7071f, -0.7071f); return; }
        distance -= diagonal;
        if (distance < edgeHeight) { position = new Vector2(bounds.X, bounds.Bottom - chamfer - distance); direction = -Vector2.UnitY; return; }
        distance -= edgeHeight;
        // The remainder falls on the final top-left diagonal. With chamfer 0 the guard avoids
        // dividing by a zero-length diagonal.
        float last = diagonal <= 0f ? 0f : distance / diagonal;
        position = new Vector2(bounds.X + last * chamfer, bounds.Y + chamfer - last * chamfer);
        direction = new Vector2(0.7071f, -0.7071f);
    }

    /// <summary>
    /// Three sparks run around the chamfered outline. Each has a 14-step fading trail, and the head
    /// is drawn as four layered, tangent-aligned quads.
    /// </summary>
    private static void DrawOutlineSparks(SpriteBatch batch, Texture2D pixel, Rectangle bounds, int chamfer, int thickness, Color color, float time)
    {
        // Nothing is drawn when the chamfers use up the whole width or height.
        if (bounds.Width <= chamfer * 2 || bounds.Height <= chamfer * 2) return;
        Color core = Color.Lerp(color, Color.White, 0.75f);
        for (int spark = 0; spark < 3; spark++)
        {
            // Sparks start a third of a lap apart but move at 1, 1.22 and 1.44 times the base
            // rate, so their spacing drifts over time.
            float t = time * 0.045f * (1 + spark * 0.22f) + spark / 3f;
            for (int trail = 14; trail >= 1; trail--)
            {
                // Trail points lag by 0.0024 of a lap each and are drawn oldest first. Fade = 1 −
                // trail/15 is squared for alpha, so the tail fades quickly and thins toward the
                // back.
                GetOutlinePoint(bounds, chamfer, t - trail * 0.0024f, out Vector2 trailPosition, out Vector2 trailDirection);
                float fade = 1f - trail / 15f, trailSize = Math.Max(1f, thickness * (0.7f + 1.7f * fade));
                batch.Draw(pixel, trailPosition, null, color * (0.42f * fade * fade), MathF.Atan2(trailDirection.Y, trailDirection.X), new Vector2(0.5f, 0.5f),
                    new Vector2(trailSize * 2.6f, trailSize), SpriteEffects.None, 0f);
            }
            GetOutlinePoint(bounds, chamfer, t, out Vector2 position, out Vector2 direction);
            float angle = MathF.Atan2(direction.Y, direction.X);
            batch.Draw(pixel, position, null, color * 0.55f, angle, new Vector2(0.5f, 0.5f), new Vector2(thickness * 7f, thickness * 3.2f), SpriteEffects.None, 0f);
            batch.Draw(pixel, position, null, core, angle, new Vector2(0.5f, 0.5f), new Vector2(thickness * 3.4f, thickness * 1.6f), SpriteEffects.None, 0f);
            batch.Draw(pixel, position, null, Color.White, angle, new Vector2(0.5f, 0.5f), new Vector2(thickness * 1.5f), SpriteEffects.None, 0f);
            // The last quad is rotated 90° from the path, adding a short cross flare through the
            // head.
            batch.Draw(pixel, position, null, Color.White * 0.45f, angle + MathF.PI / 2, new Vector2(0.5f, 0.5f),
                new Vector2(thickness * 5f, Math.Max(1f, thickness * 0.6f)), SpriteEffects.None, 0f);
        }
    }

    /// <summary>
    /// Corner ornament with three spinning spokes, two orbiting diamonds and a repeating
    /// diamond-shaped wave. Even indices spin one way and odd ones the other. The index also
    /// offsets each phase so the corners stay out of sync.
    /// </summary>
    private static void DrawCornerSpinner(SpriteBatch batch, Texture2D pixel, Vector2 center, int size, Color glow, float time, int index, float scale)
    {
        float spin = index % 2 == 0 ? 1f : -1f;
        float thickness = Math.Max(1f, 1.2f * scale);

        for (int spoke = 0; spoke < 3; spoke++)
        {
            // Three full-length bars 60° apart, each centred on the corner, form a six-pointed
            // star.
            float angle = time * 0.55f * spin + spoke * MathF.PI / 3 + index * 0.7f;
            batch.Draw(pixel, center, null, glow * 0.2f, angle, new Vector2(0.5f, 0.5f),
                new Vector2(size * 5.2f, thickness), SpriteEffects.None, 0f);
        }

        for (int orbit = 0; orbit < 2; orbit++)
        {
            // The two orbiters are π apart, so they sit on opposite sides at 1.45·size from the
            // centre.
            float orbitAngle = time * 1.6f * spin + orbit * MathF.PI + index * 1.3f;
            Vector2 orbitPosition = center + new Vector2(MathF.Cos(orbitAngle), MathF.Sin(orbitAngle)) * size * 1.45f;
            batch.Draw(pixel, orbitPosition, null, glow * 0.75f, MathF.PI / 4, new Vector2(0.5f, 0.5f),
                new Vector2(Math.Max(2f, size * 0.3f)), SpriteEffects.None, 0f);
            batch.Draw(pixel, orbitPosition, null, Color.White * 0.85f, MathF.PI / 4, new Vector2(0.5f, 0.5f),
                new Vector2(Math.Max(1f, size * 0.14f)), SpriteEffects.None, 0f);
        }

        // The wave phase loops 0–1, growing the radius from 0.9·size to 3.2·size. Alpha (1 −
        // wave)²·0.55 drops below 0.02 once the phase passes about 0.81, and the wave is then
        // skipped.
        float wave = (time * 0.42f + index * 0.25f) % 1f;
        float waveRadius = size * (0.9f + wave * 2.3f);
        float waveAlpha = (1f - wave) * (1f - wave) * 0.55f;
        if (waveAlpha > 0.02f)
        {
            Color waveColor = Color.Lerp(glow, Color.White, 0.3f) * waveAlpha;
            float waveLength = waveRadius * 1.4142f;
            // Four bars join the top, right, bottom and left points at waveRadius, outlining a
            // diamond.
            DrawBar(batch, pixel, new Vector2(center.X, center.Y - waveRadius), MathF.PI / 4, waveLength, thickness, waveColor);
            DrawBar(batch, pixel, new Vector2(center.X + waveRadius, center.Y), 3 * MathF.PI / 4, waveLength, thickness, waveColor);
            DrawBar(batch, pixel, new Vector2(center.X, center.Y + waveRadius), -3 * MathF.PI / 4, waveLength, thickness, waveColor);
            DrawBar(batch, pixel, new Vector2(center.X - waveRadius, center.Y), -MathF.PI / 4, waveLength, thickness, waveColor);
        }
    }

    /// <summary>
    /// At scale 1 the radius is 26 and the inset 15. The floors of 8 and 6 take over below scales
    /// of about 0.31 and 0.4.
    /// </summary>
    public static int ComputeCornerRadius(float scale) { return Math.Max(8, (int)(26f * scale)); }
    public static int ComputeFrameInset(float scale) { return Math.Max(6, (int)(15f * scale)); }

    // Hollow frame outline; interior left transparent.
    private static void DrawHollowFrame(SpriteBatch batch, Texture2D pixel, Rectangle bounds, int thickness, Color color)
    {
        // The four strips overlap at the corners, so a translucent colour stacks there.
        if (bounds.Width <= 0 || bounds.Height <= 0 || thickness <= 0) return;
        batch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, bounds.Width, thickness), color);
        batch.Draw(pixel, new Rectangle(bounds.X, bounds.Bottom - thickness, bounds.Width, thickness), color);
        batch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, thickness, bounds.Height), color);
        batch.Draw(pixel, new Rectangle(bounds.Right - thickness, bounds.Y, thickness, bounds.Height), color);
    }

    // Rotated bar drawn from its top-left origin.
    private static void DrawBar(SpriteBatch batch, Texture2D pixel, Vector2 origin, float rotation, float length, float thickness, Color color)
    {
        // A zero origin puts the bar's start edge on origin. Thickness extends to the clockwise
        // side of the rotated direction, and length and thickness are pixel sizes only for a 1x1
        // texture.
        batch.Draw(pixel, origin, null, color, rotation, new Vector2(0f, 0f), new Vector2(length, thickness), SpriteEffects.None, 0f);
    }

    /// <summary>
    /// Covers the area outside a 45° cut at each corner with a rotated quad. Origin (0,1) puts the
    /// quad's lower edge on the diagonal from (X, Y+size) to (X+size, Y), so its thickness extends
    /// toward the corner. A thickness of size·√½ just reaches the corner point.
    /// </summary>
    private static void DrawCornerCaps(SpriteBatch batch, Texture2D pixel, Rectangle bounds, int size, Color color, float topThickness = -1f)
    {
        if (size <= 0) return;
        float length = size * 1.4142f, defaultThickness = size * 1.5f;
        // Only the top two caps use a supplied thickness; the bottom two always use 1.5·size,
        // which overshoots the corner.
        float thickness = topThickness >= 0f ? topThickness : defaultThickness;
        batch.Draw(pixel, new Vector2(bounds.X, bounds.Y + size), null, color, -MathF.PI / 4, new Vector2(0f, 1f),
            new Vector2(length, thickness), SpriteEffects.None, 0f);
        batch.Draw(pixel, new Vector2(bounds.Right - size, bounds.Y), null, color, MathF.PI / 4, new Vector2(0f, 1f),
            new Vector2(length, thickness), SpriteEffects.None, 0f);
        batch.Draw(pixel, new Vector2(bounds.X + size, bounds.Bottom), null, color, -3 * MathF.PI / 4, new Vector2(0f, 1f),
            new Vector2(length, defaultThickness), SpriteEffects.None, 0f);
        batch.Draw(pixel, new Vector2(bounds.Right, bounds.Bottom - size), null, color, 3 * MathF.PI / 4, new Vector2(0f, 1f),
            new Vector2(length, defaultThickness), SpriteEffects.None, 0f);
    }

    /// <summary>
    /// Draws only the four corner tiles of a nine-slice texture, leaving edges and centre empty. It
    /// uses the same clamping, scale defaulting and proportional shrink as DrawNineSliceInset.
    /// Example: 20-texel corners at scale 2 into a 60-px tall rectangle become 40 + 40, which
    /// shrink to 30 + 30.
    /// </summary>
    public static void DrawCornerSlices(SpriteBatch batch, Texture2D texture, Rectangle dest, int left, int right, int top, int bottom,
        float scale, Color tint)
    {
        if (texture == null || dest.Width <= 0 || dest.Height <= 0) return;
        int texWidth = texture.Width, texHeight = texture.Height;
        if (texWidth <= 0 || texHeight <= 0) return;

        left = Math.Max(0, Math.Min(left, texWidth - 1));
        right = Math.Max(0, Math.Min(right, texWidth - 1 - left));
        top = Math.Max(0, Math.Min(top, texHeight - 1));
        bottom = Math.Max(0, Math.Min(bottom, texHeight - 1 - top));
        if (scale <= 0f) scale = 1f;

        int destLeft = (int)Math.Round(left * scale), destRight = (int)Math.Round(right * scale);
        int destTop = (int)Math.Round(top * scale), destBottom = (int)Math.Round(bottom * scale);

        if (destLeft + destRight > dest.Width)
        {
            float shrink = (float)dest.Width / (destLeft + destRight);
            destLeft = (int)(destLeft * shrink);
            destRight = dest.Width - destLeft;
        }
        if (destTop + destBottom > dest.Height)
        {
            float shrink = (float)dest.Height / (destTop + destBottom);
            destTop = (int)(destTop * shrink);
            destBottom = dest.Height - destTop;
        }

        DrawTile(0, 0, left, top, dest.X, dest.Y, destLeft, destTop);
        DrawTile(texWidth - right, 0, right, top, dest.Right - destRight, dest.Y, destRight, destTop);
        DrawTile(0, texHeight - bottom, left, bottom, dest.X, dest.Bottom - destBottom, destLeft, destBottom);
        DrawTile(texWidth - right, texHeight - bottom, right, bottom, dest.Right - destRight, dest.Bottom - destBottom, destRight, destBottom);

        // Zero-sized corners are skipped, as with the nine-slice tile helper.
        void DrawTile(int srcX, int srcY, int srcWidth, int srcHeight, int destX, int destY, int destWidth, int destHeight)
        {
            if (srcWidth <= 0 || srcHeight <= 0 || destWidth <= 0 || destHeight <= 0) return;
            batch.Draw(texture, new Rectangle(destX, destY, destWidth, destHeight), new Rectangle(srcX, srcY, srcWidth, srcHeight), tint);
        }
    }

    /// <summary>
    /// Glow fading inward from the edges of bounds, optionally over a black fill. The spreads are
    /// limited to half the width and height; if both are 0 only the fill is drawn.
    /// </summary>
    public static void DrawInnerGlow(SpriteBatch batch, Texture2D pixel, Rectangle bounds, Color color, int spreadX, int spreadY,
        float alpha = 1f, bool fillBackground = true)
    {
        if (pixel == null || bounds.Width <= 0 || bounds.Height <= 0) return;
        if (fillBackground) batch.Draw(pixel, bounds, Color.Black * alpha);
        spreadX = Math.Max(0, Math.Min(spreadX, bounds.Width / 2));
        spreadY = Math.Max(0, Math.Min(spreadY, bounds.Height / 2));
        if (spreadX <= 0 && spreadY <= 0) return;

        // Twenty-two concentric rings each cover spread/22 of the margin. Integer division can
        // give some rings zero thickness on an axis, and then only the other axis draws. Example:
        // spreadX 44 gives 2-px side strips.
        for (int step = 0; step < 22; step++)
        {
            int x0 = spreadX * step / 22, x1 = spreadX * (step + 1) / 22;
            int y0 = spreadY * step / 22, y1 = spreadY * (step + 1) / 22;
            int left = bounds.X + x0, top = bounds.Y + y0;
            int width = bounds.Width - x0 * 2, height = bounds.Height - y0 * 2;
            if (width <= 0 || height <= 0) break;
            int sideWidth = x1 - x0, bandHeight = y1 - y0;
            // Alpha follows (1 − t)² at each ring's middle. The outermost ring gets about 0.955 of
            // the colour and the innermost about 0.0005.
            float t = (step + 0.5f) / 22f;
            float falloff = 1f - t;
            Color stepColor = color * (falloff * falloff * alpha);
            // Side strips start below the top band and stop above the bottom band, so the strips
            // of one ring never overlap.
            int sideTop = top + bandHeight, sideHeight = height - bandHeight * 2;
            if (bandHeight > 0)
            {
                batch.Draw(pixel, new Rectangle(left, top, width, bandHeight), stepColor);
                batch.Draw(pixel, new Rectangle(left, top + height - bandHeight, width, bandHeight), stepColor);
            }
            if (sideWidth > 0 && sideHeight > 0)
            {
                batch.Draw(pixel, new Rectangle(left, sideTop, sideWidth, sideHeight), stepColor);
                batch.Draw(pixel, new Rectangle(left + width - sideWidth, sideTop, sideWidth, sideHeight), stepColor);
            }
        }
    }
}
