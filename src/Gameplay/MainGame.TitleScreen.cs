/*
 * Draws the layered title screen, and this partial class also declares a Win32
 * `SystemParametersInfo` binding. It covers a scrolling tinted backdrop with gradient, ember,
 * vignette and fog bands, three particle lists (`hot`, `glowOrbs`, `ashes`), a bobbing logo with
 * an optional shader pass, a coin card and a modal title card. Every animation is a sine of the
 * shared `animTime`, so the drawn shapes and the lights added in `RenderLights` move in step.
 * `GetLogoBounds` repeats the placement math of `DrawLogo`, so its light and bloom land on the
 * drawn logo. The draw methods assume `spriteBatch` is already begun, and `DrawLogo` may end it
 * and begin it again. `DrawLogoBloom` instead begins and ends its own batch.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Game;
using Boss;
using Game.Ui;

namespace Gameplay;

public partial class MainGame : Microsoft.Xna.Framework.Game
{
    /// <summary>
    /// P/Invoke binding to the user32 `SystemParametersInfo` function, which fills a `WorkAreaRect`
    /// passed by reference.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SystemParametersInfo")]
    private static extern bool SystemParametersInfo(int p0, int p1, ref WorkAreaRect p2, int p3);

    /// <summary>
    /// Draws a 200x70 panel pinned to the top-right corner with a pulsing gold glow, gold corner
    /// brackets, an avatar square and the player's `ltd` value as large text. It returns at once
    /// when there is no `Player`.
    /// </summary>
    private void DrawPlayerCard()
    {
        if (this.Player == null)
        {
            return;
        }
        Microsoft.Xna.Framework.Color deep = new Microsoft.Xna.Framework.Color(12, 10, 22);
        Microsoft.Xna.Framework.Color violet = new Microsoft.Xna.Framework.Color(138, 43, 226);
        Microsoft.Xna.Framework.Color gold = new Microsoft.Xna.Framework.Color(255, 215, 0);
        Microsoft.Xna.Framework.Color violetBright = new Microsoft.Xna.Framework.Color(180, 100, 255);
        int panelW = 200;
        int panelH = 70;
        int margin = 20;
        int topMargin = 20;
        // The panel is right-aligned with a 20 px margin, e.g. with a width of 1280 the panel
        // starts at x = 1280 - 200 - 20 = 1060.
        int panelX = this.ScreenWidth - panelW - margin;
        int panelY = topMargin;
        Microsoft.Xna.Framework.Rectangle panelRect = new Microsoft.Xna.Framework.Rectangle(panelX, panelY, panelW, panelH);
        // The sine is remapped from -1..1 to 0..1, so `glowStrength` swings between 0.15 and 0.25
        // at 2.5 rad per second.
        float pulse = (float)(Math.Sin(Elapsed().TotalSeconds * 2.5) * 0.5 + 0.5);
        float glowStrength = 0.15f + pulse * 0.1f;
        // Three rectangles are drawn behind the panel, each smaller than the one before: an 8 px
        // gold halo, a 4 px gold halo, then a solid 2 px violet rim. The panel body is drawn last
        // so it covers their centres and only the rings show.
        Microsoft.Xna.Framework.Rectangle outerGlow = panelRect;
        outerGlow.Inflate(8, 8);
        this.spriteBatch.Draw(this.PixelTexture, outerGlow, gold * (glowStrength * 0.3f));
        Microsoft.Xna.Framework.Rectangle midGlow = panelRect;
        midGlow.Inflate(4, 4);
        this.spriteBatch.Draw(this.PixelTexture, midGlow, gold * (glowStrength * 0.5f));
        Microsoft.Xna.Framework.Rectangle innerGlow = panelRect;
        innerGlow.Inflate(2, 2);
        this.spriteBatch.Draw(this.PixelTexture, innerGlow, violet * 0.7f);
        this.spriteBatch.Draw(this.PixelTexture, panelRect, deep * 0.95f);
        Microsoft.Xna.Framework.Rectangle innerBorder = new Microsoft.Xna.Framework.Rectangle(panelRect.X + 2, panelRect.Y + 2, panelRect.Width - 4, 2);
        this.spriteBatch.Draw(this.PixelTexture, innerBorder, gold * 0.2f);
        // Each corner gets two gold bars, one 12x2 and one 2x12, sharing the corner point, which
        // form an L bracket; the eight draws cover the four corners.
        int corner = 12;
        int cornerThickness = 2;
        this.spriteBatch.Draw(this.PixelTexture, new Microsoft.Xna.Framework.Rectangle(panelRect.X, panelRect.Y, corner, cornerThickness), gold * 0.9f);
        this.spriteBatch.Draw(this.PixelTexture, new Microsoft.Xna.Framework.Rectangle(panelRect.X, panelRect.Y, cornerThickness, corner), gold * 0.9f);
        this.spriteBatch.Draw(this.PixelTexture, new Microsoft.Xna.Framework.Rectangle(panelRect.Right - corner, panelRect.Y, corner, cornerThickness), gold * 0.9f);
        this.spriteBatch.Draw(this.PixelTexture, new Microsoft.Xna.Framework.Rectangle(panelRect.Right - cornerThickness, panelRect.Y, cornerThickness, corner), gold * 0.9f);
        this.spriteBatch.Draw(this.PixelTexture, new Microsoft.Xna.Framework.Rectangle(panelRect.X, panelRect.Bottom - cornerThickness, corner, cornerThickness), gold * 0.9f);
        this.spriteBatch.Draw(this.PixelTexture, new Microsoft.Xna.Framework.Rectangle(panelRect.X, panelRect.Bottom - corner, cornerThickness, corner), gold * 0.9f);
        this.spriteBatch.Draw(this.PixelTexture, new Microsoft.Xna.Framework.Rectangle(panelRect.Right - corner, panelRect.Bottom - cornerThickness, corner, cornerThickness), gold * 0.9f);
        this.spriteBatch.Draw(this.PixelTexture, new Microsoft.Xna.Framework.Rectangle(panelRect.Right - cornerThickness, panelRect.Bottom - corner, cornerThickness, corner), gold * 0.9f);
        int avatarSize = 32;
        int avatarX = panelRect.X + 15;
        // The avatar is centred vertically: (70 - 32) / 2 = 19 px below the panel top.
        int avatarY = panelRect.Y + (panelH - avatarSize) / 2;
        Microsoft.Xna.Framework.Rectangle avatarGlow = new Microsoft.Xna.Framework.Rectangle(avatarX - 4, avatarY - 4, avatarSize + 8, avatarSize + 8);
        this.spriteBatch.Draw(this.PixelTexture, avatarGlow, gold * (0.2f + pulse * 0.1f));
        // When `Be()` returns a texture it is drawn as the avatar; otherwise a 24x24 gold square,
        // inset 4 px, is drawn in its place.
        if (this.pixelTexture2.Be() != null)
        {
            this.spriteBatch.Draw(this.pixelTexture2.Be(), new Microsoft.Xna.Framework.Rectangle(avatarX, avatarY, avatarSize, avatarSize), Microsoft.Xna.Framework.Color.White);
        }
        else
        {
            this.spriteBatch.Draw(this.PixelTexture, new Microsoft.Xna.Framework.Rectangle(avatarX + 4, avatarY + 4, avatarSize - 8, avatarSize - 8), gold);
        }
        // `ltd` is formatted with the value from `DN()` and drawn at 1.2x scale, starting 15 px
        // right of the avatar and centred vertically on the panel.
        string coinsText = this.Player.ltd.ToString(Localization.LocalizedText.DN());
        float coinsScale = 1.2f;
        Microsoft.Xna.Framework.Vector2 coinsSize = this.Font.MeasureString(coinsText) * coinsScale;
        float textX = avatarX + avatarSize + 15;
        float textY = panelRect.Y + (panelH - coinsSize.Y) / 2f;
        // The three draws must stay in this order: a black shadow offset by 2 px, a faint violet
        // copy offset by 1 px, then the gold text on top.
        this.spriteBatch.DrawString(this.Font, coinsText, new Microsoft.Xna.Framework.Vector2(textX + 2f, textY + 2f), Microsoft.Xna.Framework.Color.Black * 0.6f, 0f, Microsoft.Xna.Framework.Vector2.Zero, coinsScale, SpriteEffects.None, 0f);
        this.spriteBatch.DrawString(this.Font, coinsText, new Microsoft.Xna.Framework.Vector2(textX + 1f, textY + 1f), violetBright * 0.4f, 0f, Microsoft.Xna.Framework.Vector2.Zero, coinsScale, SpriteEffects.None, 0f);
        this.spriteBatch.DrawString(this.Font, coinsText, new Microsoft.Xna.Framework.Vector2(textX, textY), gold, 0f, Microsoft.Xna.Framework.Vector2.Zero, coinsScale, SpriteEffects.None, 0f);
        string humanLabel = Localization.LocalizedText.Ft();
        float humanLabelScale = 0.6f;
        Microsoft.Xna.Framework.Vector2 humanLabelSize = this.Font.MeasureString(humanLabel) * humanLabelScale;
        // The small grey label is centred horizontally over the coin text and sits 2 px above it.
        float lx = textX + (coinsSize.X - humanLabelSize.X) / 2f;
        float ly = textY - humanLabelSize.Y - 2f;
        this.spriteBatch.DrawString(this.Font, humanLabel, new Microsoft.Xna.Framework.Vector2(lx, ly), Microsoft.Xna.Framework.Color.Gray * 0.8f, 0f, Microsoft.Xna.Framework.Vector2.Zero, humanLabelScale, SpriteEffects.None, 0f);
    }

    /// <summary>
    /// Dims the whole screen and draws a centred 620x250 modal with a title, a body line, an action
    /// line and a close hint. It returns when the pixel texture or font is not loaded, because
    /// every draw below needs both.
    /// </summary>
    private void DrawTitleCard()
    {
        if (this.PixelTexture == null || this.Font == null)
        {
            return;
        }
        // A 55% black overlay drawn across the whole screen before the panel pushes everything
        // already drawn into the background.
        this.spriteBatch.Draw(this.PixelTexture, new Microsoft.Xna.Framework.Rectangle(0, 0, this.ScreenWidth, this.ScreenHeight), Microsoft.Xna.Framework.Color.Black * 0.55f);
        int w = 620;
        int h = 250;
        // Centring example: on a 1280x720 screen the panel's top-left corner is (330, 235).
        int pbx = (this.ScreenWidth - w) / 2;
        int pby = (this.ScreenHeight - h) / 2;
        Microsoft.Xna.Framework.Rectangle panel = new Microsoft.Xna.Framework.Rectangle(pbx, pby, w, h);
        Microsoft.Xna.Framework.Rectangle outer = panel;
        outer.Inflate(8, 8);
        this.spriteBatch.Draw(this.PixelTexture, outer, Microsoft.Xna.Framework.Color.Gold * 0.16f);
        Microsoft.Xna.Framework.Rectangle inner = panel;
        inner.Inflate(2, 2);
        this.spriteBatch.Draw(this.PixelTexture, inner, new Microsoft.Xna.Framework.Color(138, 43, 226) * 0.85f);
        this.spriteBatch.Draw(this.PixelTexture, panel, new Microsoft.Xna.Framework.Color(18, 12, 30) * 0.97f);
        string helpTitle = Localization.LocalizedText.FU();
        float titleScale = 1.6f;
        Microsoft.Xna.Framework.Vector2 titleSize = this.Font.MeasureString(helpTitle) * titleScale;
        Microsoft.Xna.Framework.Vector2 titlePos = new Microsoft.Xna.Framework.Vector2(panel.X + (panel.Width - titleSize.X) / 2f, (float)(panel.Y + 30));
        this.spriteBatch.DrawString(this.Font, helpTitle, titlePos + new Microsoft.Xna.Framework.Vector2(2f, 2f), Microsoft.Xna.Framework.Color.Black * 0.65f, 0f, Microsoft.Xna.Framework.Vector2.Zero, titleScale, SpriteEffects.None, 0f);
        this.spriteBatch.DrawString(this.Font, helpTitle, titlePos, Microsoft.Xna.Framework.Color.Gold, 0f, Microsoft.Xna.Framework.Vector2.Zero, titleScale, SpriteEffects.None, 0f);
        // Both the body and action lines depend on `HasLevel()`. When it is true, the body is
        // built by placing the literal 300 between the `FV()` and `Fv()` strings.
        string body = ((!HasLevel()) ? Localization.LocalizedText.Fu() : $"{Localization.LocalizedText.FV()}{300}{Localization.LocalizedText.Fv()}");
        string action = (HasLevel() ? Localization.LocalizedText.Fw() : Localization.LocalizedText.FW());
        string close = Localization.LocalizedText.FX();
        float bodyScale = 0.85f;
        Microsoft.Xna.Framework.Vector2 bodySize = this.Font.MeasureString(body) * bodyScale;
        Microsoft.Xna.Framework.Vector2 actionSize = this.Font.MeasureString(action) * bodyScale;
        // The close hint uses its own smaller scale of 0.78, and that same factor must be passed
        // again at its draw call, or the measured width and the centring will not match.
        Microsoft.Xna.Framework.Vector2 closeSize = this.Font.MeasureString(close) * 0.78f;
        this.spriteBatch.DrawString(this.Font, body, new Microsoft.Xna.Framework.Vector2(panel.X + (panel.Width - bodySize.X) / 2f, (float)(panel.Y + 105)), Microsoft.Xna.Framework.Color.White, 0f, Microsoft.Xna.Framework.Vector2.Zero, bodyScale, SpriteEffects.None, 0f);
        this.spriteBatch.DrawString(this.Font, action, new Microsoft.Xna.Framework.Vector2(panel.X + (panel.Width - actionSize.X) / 2f, (float)(panel.Y + 138)), Microsoft.Xna.Framework.Color.LightGoldenrodYellow, 0f, Microsoft.Xna.Framework.Vector2.Zero, bodyScale, SpriteEffects.None, 0f);
        // The close hint is anchored 38 px above the panel bottom, not from the top like the lines
        // above it.
        this.spriteBatch.DrawString(this.Font, close, new Microsoft.Xna.Framework.Vector2(panel.X + (panel.Width - closeSize.X) / 2f, (float)(panel.Bottom - 38)), Microsoft.Xna.Framework.Color.Gray, 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.78f, SpriteEffects.None, 0f);
    }

    /// <summary>
    /// Paints the backdrop in back-to-front passes: the image from `d()` when there is one, a
    /// darkening gradient at the top, warm ember bands at the bottom, dark side vignettes, drifting
    /// fog strips and a glowing floor line.
    /// </summary>
    private void DrawBackdrop()
    {
        if (this.pixelTexture2.d() != null)
        {
            // The image scale breathes between 1.035 and 1.085, so the image is always larger than
            // the screen. At a width of 1280 the overscan is at least about 22 px per side, which
            // is more than the at most ±15 px parallax shift, so the left and right edges stay
            // covered.
            float scale = 1.06f + 0.025f * (float)Math.Sin(this.animTime * 0.05f);
            float parallaxX = (float)Math.Sin(this.animTime * 0.031f) * (float)this.ScreenWidth * 0.012f;
            int w = (int)((float)this.ScreenWidth * scale);
            int h = (int)((float)this.ScreenHeight * scale);
            Microsoft.Xna.Framework.Rectangle bgRect = new Microsoft.Xna.Framework.Rectangle((this.ScreenWidth - w) / 2 + (int)parallaxX, (this.ScreenHeight - h) / 2, w, h);
            this.spriteBatch.Draw(this.pixelTexture2.d(), bgRect, new Microsoft.Xna.Framework.Color(165, 150, 170));
        }
        // The top 35% of the screen is split into 24 horizontal slices. The +1 on each slice
        // height closes the gaps that integer truncation would leave.
        float drk = (float)this.ScreenHeight * 0.35f;
        for (int i = 0; i < 24; i++)
        {
            float fade = (1f - (float)i / 24f) * 0.8f;
            // Squaring-style falloff: slice 0 gets 0.8 * (0.72 + 0.1) = 0.656, slice 12 gets 0.4 *
            // (0.36 + 0.1) = 0.184, and the darkness fades quickly downward.
            fade *= fade * 0.9f + 0.1f;
            Microsoft.Xna.Framework.Rectangle slice = new Microsoft.Xna.Framework.Rectangle(0, (int)((float)i * drk / 24f), this.ScreenWidth, (int)(drk / 24f) + 1);
            this.spriteBatch.Draw(this.PixelTexture, slice, new Microsoft.Xna.Framework.Color(4, 2, 10) * fade);
        }
        // The ember glow covers the bottom 45%. `t` runs from 0 at y = 0.55 * height to just below
        // 1 near the bottom edge.
        float baseY = (float)this.ScreenHeight * 0.45f;
        float emberPulse = 0.85f + 0.15f * (float)Math.Sin(this.animTime * 1.3f);
        for (int j = 0; j < 32; j++)
        {
            float t = (float)j / 32f;
            // Alpha grows with t², so the bands are clear at the top and strongest at the bottom.
            // For example, t = 0.5 gives 0.1875 times the pulse.
            float a = t * t * 0.75f * emberPulse;
            int y = this.ScreenHeight - (int)(baseY * (1f - t));
            // Each band is 2 px taller than its step, so neighbouring bands overlap and leave no
            // seams.
            Microsoft.Xna.Framework.Rectangle band = new Microsoft.Xna.Framework.Rectangle(0, y, this.ScreenWidth, (int)(baseY / 32f) + 2);
            Microsoft.Xna.Framework.Color col = Microsoft.Xna.Framework.Color.Lerp(new Microsoft.Xna.Framework.Color(28, 6, 14), new Microsoft.Xna.Framework.Color(140, 42, 12), t);
            this.spriteBatch.Draw(this.PixelTexture, band, col * a);
        }
        // The vignette is 14% of the width, e.g. 179 px at 1280. Integer division gives a 12 px
        // step and 13 px strips, so neighbouring strips overlap by 1 px.
        int vig = (int)((float)this.ScreenWidth * 0.14f);
        for (int layer = 0; layer < 14; layer++)
        {
            float ea = 1f - (float)layer / 14f;
            // Alpha falls quadratically from 0.35 at the outermost strip toward 0 at the inner
            // edge. The same strip is mirrored on the right side.
            ea = ea * ea * 0.35f;
            int sw = vig / 14 + 1;
            this.spriteBatch.Draw(this.PixelTexture, new Microsoft.Xna.Framework.Rectangle(layer * (vig / 14), 0, sw, this.ScreenHeight), Microsoft.Xna.Framework.Color.Black * ea);
            this.spriteBatch.Draw(this.PixelTexture, new Microsoft.Xna.Framework.Rectangle(this.ScreenWidth - layer * (vig / 14) - sw, 0, sw, this.ScreenHeight), Microsoft.Xna.Framework.Color.Black * ea);
        }
        float fogOffset = (float)Math.Sin(this.animTime * 0.3f) * 22f;
        for (int k = 0; k < 5; k++)
        {
            // Five 90 px strips start at 62% height, 42 px apart, so they overlap. Even strips
            // move with `fogOffset` and odd strips against it, and the layers drift past each
            // other by up to ±22 px.
            float yy = (float)this.ScreenHeight * 0.62f + (float)(k * 42) + fogOffset * (float)((k % 2 == 0) ? 1 : -1);
            Microsoft.Xna.Framework.Rectangle strip = new Microsoft.Xna.Framework.Rectangle(0, (int)yy, this.ScreenWidth, 90);
            // The first two strips are purple and the rest orange. Alpha drops by 0.005 per strip,
            // from 0.035 down to 0.015.
            Microsoft.Xna.Framework.Color fcol = ((k < 2) ? new Microsoft.Xna.Framework.Color(120, 70, 160) : new Microsoft.Xna.Framework.Color(220, 90, 30));
            this.spriteBatch.Draw(this.PixelTexture, strip, fcol * (0.035f - (float)k * 0.005f));
        }
        float breath = 0.5f + 0.5f * (float)Math.Sin(this.animTime * 2.2f);
        // A 6 px strip along the bottom edge, whose alpha breathes between 0.18 and 0.30.
        Microsoft.Xna.Framework.Rectangle ground = new Microsoft.Xna.Framework.Rectangle(0, this.ScreenHeight - 6, this.ScreenWidth, 6);
        this.spriteBatch.Draw(this.PixelTexture, ground, new Microsoft.Xna.Framework.Color(255, 110, 30) * (0.18f + breath * 0.12f));
    }

    /// <summary>
    /// Draws each entry of `hot` as a square glow plus a solid core, both sized by `duration *
    /// elapsed` and faded by `elapsed`. Bright, large sparks also get a thin cross.
    /// </summary>
    private void DrawSparks()
    {
        List<FadeParams> array = this.hot;
        foreach (FadeParams spark in array)
        {
            // Worked example: duration 3 and elapsed 0.8 give size 2.4, a glow of int(9.6) = 9 px
            // square and a core of 2 px.
            float size = spark.duration * spark.elapsed;
            Microsoft.Xna.Framework.Vector2 basePos = spark.Position;
            Microsoft.Xna.Framework.Rectangle glow = new Microsoft.Xna.Framework.Rectangle((int)(basePos.X - size * 2f), (int)(basePos.Y - size * 2f), (int)(size * 4f), (int)(size * 4f));
            this.spriteBatch.Draw(this.PixelTexture, glow, spark.tint * (spark.elapsed * 0.3f));
            // The core is clamped to at least 1 px, so small sparks stay visible instead of
            // truncating to zero width.
            Microsoft.Xna.Framework.Rectangle core = new Microsoft.Xna.Framework.Rectangle((int)(basePos.X - size / 2f), (int)(basePos.Y - size / 2f), (int)Math.Max(1f, size), (int)Math.Max(1f, size));
            this.spriteBatch.Draw(this.PixelTexture, core, spark.tint * spark.elapsed);
            // The cross is drawn only when `elapsed` > 0.7 and `duration` > 2. Its arm length is
            // size * 3 * elapsed, e.g. 2.4 * 3 * 0.8 = 5.76, truncated to 5 px.
            if (!(spark.elapsed <= 0.7f) && !(spark.duration <= 2f))
            {
                float sparkleSize = size * 3f * spark.elapsed;
                Microsoft.Xna.Framework.Rectangle hSpark = new Microsoft.Xna.Framework.Rectangle((int)(basePos.X - sparkleSize / 2f), (int)basePos.Y, (int)sparkleSize, 1);
                this.spriteBatch.Draw(this.PixelTexture, hSpark, spark.tint * (spark.elapsed * 0.5f));
                Microsoft.Xna.Framework.Rectangle vSpark = new Microsoft.Xna.Framework.Rectangle((int)basePos.X, (int)(basePos.Y - sparkleSize / 2f), 1, (int)sparkleSize);
                this.spriteBatch.Draw(this.PixelTexture, vSpark, spark.tint * (spark.elapsed * 0.5f));
            }
        }
    }

    /// <summary>
    /// Draws each `glowOrbs` entry with `glowTexture` as three centred squares: a halo at 1.8x
    /// radius, a body at the radius, and a white core at 0.35x. It returns when the texture is
    /// missing.
    /// </summary>
    private void DrawGlowOrbs()
    {
        if (this.glowTexture == null)
        {
            return;
        }
        List<DrawParams> array = this.glowOrbs;
        foreach (DrawParams ember in array)
        {
            Microsoft.Xna.Framework.Vector2 pos = ember.Position;
            // Within this method, `rotation` is used as the orb radius and `endDepth` as its
            // alpha; `RenderLights` reads the same two fields for the orb's light radius and
            // strength.
            float size = ember.rotation;
            float alpha = ember.endDepth;
            float glowSize = size * 1.8f;
            this.spriteBatch.Draw(this.glowTexture, new Microsoft.Xna.Framework.Rectangle((int)(pos.X - glowSize), (int)(pos.Y - glowSize), (int)(glowSize * 2f), (int)(glowSize * 2f)), ember.tint * (alpha * 0.3f));
            this.spriteBatch.Draw(this.glowTexture, new Microsoft.Xna.Framework.Rectangle((int)(pos.X - size), (int)(pos.Y - size), (int)(size * 2f), (int)(size * 2f)), ember.tint * (alpha * 0.45f));
            float coreSize = size * 0.35f;
            this.spriteBatch.Draw(this.glowTexture, new Microsoft.Xna.Framework.Rectangle((int)(pos.X - coreSize), (int)(pos.Y - coreSize), (int)(coreSize * 2f), (int)(coreSize * 2f)), Microsoft.Xna.Framework.Color.White * (alpha * 0.6f));
        }
    }

    /// <summary>
    /// Draws the `ashes` motes, each as an optional soft glow, a solid core and four dots circling
    /// the core. Entries whose `endScale` is zero or less are skipped.
    /// </summary>
    private void DrawMotes()
    {
        List<DeferredCall> array = this.ashes;
        foreach (DeferredCall star in array)
        {
            if (!(star.endScale <= 0f))
            {
                Microsoft.Xna.Framework.Vector2 pos = star.Position;
                Microsoft.Xna.Framework.Rectangle glow = new Microsoft.Xna.Framework.Rectangle((int)(pos.X - star.startScale), (int)(pos.Y - star.startScale), (int)(star.startScale * 2f), (int)(star.startScale * 2f));
                // The colour swings between violet and gold once every 2π of `animTime`. Adding
                // `frameIndex` to the phase lets each mote cycle out of step with the others.
                Microsoft.Xna.Framework.Color color = Microsoft.Xna.Framework.Color.Lerp(new Microsoft.Xna.Framework.Color(138, 43, 226), new Microsoft.Xna.Framework.Color(255, 215, 0), (float)Math.Sin(this.animTime + star.frameIndex) * 0.5f + 0.5f);
                // The glow layer is skipped without `glowTexture`, but the core and the four dots
                // are still drawn with the pixel texture.
                if (this.glowTexture != null)
                {
                    this.spriteBatch.Draw(this.glowTexture, glow, color * (star.endScale * 0.35f));
                }
                float coreW = star.startScale * 0.3f;
                Microsoft.Xna.Framework.Rectangle core = new Microsoft.Xna.Framework.Rectangle((int)(pos.X - coreW / 2f), (int)(pos.Y - coreW / 2f), (int)coreW, (int)coreW);
                this.spriteBatch.Draw(this.PixelTexture, core, color * star.endScale);
                float angle = star.duration;
                float offset = star.startScale * 0.4f;
                // Four 4x4 dots are spaced 90° apart, starting at the angle stored in `duration`,
                // at 0.4x `startScale` from the centre.
                for (int i = 0; i < 4; i++)
                {
                    float a = angle + (float)i * ((float)Math.PI / 2f);
                    Microsoft.Xna.Framework.Vector2 sp = pos + new Microsoft.Xna.Framework.Vector2((float)Math.Cos(a) * offset, (float)Math.Sin(a) * offset);
                    Microsoft.Xna.Framework.Rectangle spark = new Microsoft.Xna.Framework.Rectangle((int)(sp.X - 2f), (int)(sp.Y - 2f), 4, 4);
                    this.spriteBatch.Draw(this.PixelTexture, spark, color * (star.endScale * 0.7f));
                }
            }
        }
    }

    /// <summary>
    /// Returns the logo's on-screen rectangle, including its bob, or `Rectangle.Empty` when
    /// `cursorTexture` is missing; `RenderLights` and `DrawLogoBloom` treat Empty as "no logo". The
    /// scale and offsets must match `DrawLogo`, or the logo's light and bloom will drift off the
    /// drawn logo.
    /// </summary>
    private Microsoft.Xna.Framework.Rectangle GetLogoBounds()
    {
        if (this.cursorTexture == null)
        {
            return Microsoft.Xna.Framework.Rectangle.Empty;
        }
        // The logo fits within 40% of the width and 20% of the height and is never enlarged. For
        // example, an 800x400 texture on 1280x720 gives min(1, 0.64, 0.36) = 0.36, i.e. 288x144.
        float scale = (Math.Min(1f, Math.Min((float)this.ScreenWidth * 0.4f / (float)this.cursorTexture.Width, (float)this.ScreenHeight * 0.2f / (float)this.cursorTexture.Height)));
        float bob = (float)Math.Sin(this.animTime * 1.5f) * 6f;
        int w = (int)((float)this.cursorTexture.Width * scale);
        int h = (int)((float)this.cursorTexture.Height * scale);
        int x = (int)((float)this.ScreenWidth * 0.055f);
        int y = (int)((float)this.ScreenHeight * 0.05f + bob);
        return new Microsoft.Xna.Framework.Rectangle(x, y, w, h);
    }

    /// <summary>
    /// Adds lights to the `LightLayer` from `GetLighting()` for the orbs, the motes, four glows
    /// below the screen, the logo, each menu button, the mouse pointer, and any lights the particle
    /// system registers.
    /// </summary>
    private void RenderLights()
    {
        LightLayer lighting = this.GetLighting();
        List<DrawParams> array = this.glowOrbs;
        foreach (DrawParams ember in array)
        {
            // Each orb pulses between 0.64 and 1.0 of its `endDepth` strength. `startDepth` shifts
            // the phase so the orbs do not flicker in unison.
            float pulse = 0.82f + 0.18f * (float)Math.Sin(this.animTime * 5.1f + ember.startDepth * 3f);
            lighting.AddLightAt(ember.Position, ember.rotation * 9f, ember.tint, ember.endDepth * pulse);
        }
        List<DeferredCall> array2 = this.ashes;
        foreach (DeferredCall star in array2)
        {
            // The same skip rule and colour formula as `DrawMotes`, so each mote's light matches
            // its drawn colour.
            if (!(star.endScale <= 0f))
            {
                Microsoft.Xna.Framework.Color col = Microsoft.Xna.Framework.Color.Lerp(new Microsoft.Xna.Framework.Color(138, 43, 226), new Microsoft.Xna.Framework.Color(255, 215, 0), (float)Math.Sin(this.animTime + star.frameIndex) * 0.5f + 0.5f);
                lighting.AddLightAt(star.Position, star.startScale * 5f, col, star.endScale * 0.5f);
            }
        }
        float chimney = 0.85f + 0.15f * (float)Math.Sin(this.animTime * 1.3f);
        for (int i = 0; i < 4; i++)
        {
            // Four lights sit at 12.5%, 37.5%, 62.5% and 87.5% of the width, 40 px below the
            // bottom edge, each swaying ±60 px with its own phase. With a radius of a third of the
            // width, only their upper parts reach the screen.
            float cx = (float)this.ScreenWidth * (0.125f + 0.25f * (float)i) + (float)Math.Sin(this.animTime * 0.6f + (float)i * 1.7f) * 60f;
            lighting.AddLightAt(new Microsoft.Xna.Framework.Vector2(cx, (float)this.ScreenHeight + 40f), (float)this.ScreenWidth * 0.33f, new Microsoft.Xna.Framework.Color(200, 70, 20), 0.5f * chimney);
        }
        Microsoft.Xna.Framework.Rectangle logo = GetLogoBounds();
        // The logo light is added only when `GetLogoBounds` returned a real rectangle, and it is
        // centred on the bobbing logo.
        if (logo != Microsoft.Xna.Framework.Rectangle.Empty)
        {
            lighting.AddLightAt(new Microsoft.Xna.Framework.Vector2(logo.Center.X, logo.Center.Y), (float)logo.Width * 0.9f, new Microsoft.Xna.Framework.Color(255, 140, 50), 0.8f);
        }
        if (this.menuButtons != null)
        {
            foreach (MenuButton flame in this.menuButtons)
            {
                // The light is centred on the button, using `a()` as its corner and `ptl`/`ptm` as
                // its extent. The value of `c()` raises the radius from 0.85 toward 1.4 times
                // `ptl`, the strength from 0.28 toward 0.9, and the colour toward pale yellow.
                Microsoft.Xna.Framework.Vector2 fpos = new Microsoft.Xna.Framework.Vector2(flame.a().X + flame.ptl / 2f, flame.a().Y + flame.ptm / 2f);
                Microsoft.Xna.Framework.Color fcol = Microsoft.Xna.Framework.Color.Lerp(new Microsoft.Xna.Framework.Color(255, 150, 60), new Microsoft.Xna.Framework.Color(255, 210, 120), flame.c());
                lighting.AddLightAt(fpos, flame.ptl * (0.85f + 0.55f * flame.c()), fcol, 0.28f + 0.62f * flame.c());
            }
        }
        Microsoft.Xna.Framework.Input.MouseState ms = Boss.MouseInput.A();
        // A fixed violet light of radius 260 follows the mouse position from `MouseInput.A()`.
        lighting.AddLightAt(new Microsoft.Xna.Framework.Vector2(ms.X, ms.Y), 260f, new Microsoft.Xna.Framework.Color(170, 110, 240), 0.5f);
        // The particle system adds its own lights only when `Particles()` returns an instance.
        this.Particles()?.RegisterLights(lighting);
    }

    /// <summary>
    /// Draws the logo in additive orange into the batch passed in, with every coordinate of the
    /// logo rectangle divided by 4. This method begins and ends that batch itself, so the batch
    /// must not already be open when it is called.
    /// </summary>
    private void DrawLogoBloom(SpriteBatch batch)
    {
        if (this.cursorTexture == null)
        {
            return;
        }
        Microsoft.Xna.Framework.Rectangle r = GetLogoBounds();
        // A second Empty check covers the case where `GetLogoBounds` yields Empty even though the
        // texture check above passed.
        if (r == Microsoft.Xna.Framework.Rectangle.Empty)
        {
            return;
        }
        Microsoft.Xna.Framework.Rectangle smallDest = new Microsoft.Xna.Framework.Rectangle(r.X / 4, r.Y / 4, r.Width / 4, r.Height / 4);
        batch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearClamp, null, null, null, null);
        batch.Draw(this.cursorTexture, smallDest, new Microsoft.Xna.Framework.Color(255, 120, 45) * 0.4f);
        batch.End();
    }

    /// <summary>
    /// Draws the logo at the position given by `GetLogoBounds`. Without `effect`, a stack of
    /// tinted, slightly enlarged copies sits behind it; with `effect`, a shader copy is drawn over
    /// it. The method then sometimes emits a rising particle from the logo area.
    /// </summary>
    private void DrawLogo()
    {
        if (this.cursorTexture == null)
        {
            return;
        }
        float scale = (Math.Min(1f, Math.Min((float)this.ScreenWidth * 0.4f / (float)this.cursorTexture.Width, (float)this.ScreenHeight * 0.2f / (float)this.cursorTexture.Height)));
        float bob = (float)Math.Sin(this.animTime * 1.5f) * 6f;
        Microsoft.Xna.Framework.Vector2 size = new Microsoft.Xna.Framework.Vector2((float)this.cursorTexture.Width, (float)this.cursorTexture.Height) * scale;
        float x = (float)this.ScreenWidth * 0.055f;
        float y = (float)this.ScreenHeight * 0.05f;
        Microsoft.Xna.Framework.Vector2 pos = new Microsoft.Xna.Framework.Vector2(x, y + bob);
        if (this.effect == null)
        {
            Microsoft.Xna.Framework.Color[] hues = new Microsoft.Xna.Framework.Color[3]
            {
                new Microsoft.Xna.Framework.Color(170, 30, 18),
                new Microsoft.Xna.Framework.Color(255, 110, 40),
                new Microsoft.Xna.Framework.Color(255, 205, 95)
            };
            // The five halo layers are drawn from largest to smallest, so the brighter inner
            // layers land on top. Layer 4 is 11.2% larger at alpha 0.046, and layer 0 matches the
            // base logo at alpha 0.11.
            for (int layer = 4; layer >= 0; layer--)
            {
                float s = scale * (1f + (float)layer * 0.028f);
                float aa = 0.11f - (float)layer * 0.016f;
                Microsoft.Xna.Framework.Vector2 lsize = new Microsoft.Xna.Framework.Vector2((float)this.cursorTexture.Width, (float)this.cursorTexture.Height) * s;
                // Each enlarged layer is shifted up and left by half its extra size, which keeps
                // it centred on the base logo.
                Microsoft.Xna.Framework.Vector2 lpos = new Microsoft.Xna.Framework.Vector2((float)x - (s - scale) * (float)this.cursorTexture.Width / 2f, (float)y + bob - (s - scale) * (float)this.cursorTexture.Height / 2f);
                // The colours cycle by `layer % 3`, so from outermost to innermost the layers are
                // orange, deep red, yellow, orange, deep red.
                Microsoft.Xna.Framework.Color hc = hues[layer % hues.Length];
                this.spriteBatch.Draw(this.cursorTexture, new Microsoft.Xna.Framework.Rectangle((int)lpos.X, (int)lpos.Y, (int)lsize.X, (int)lsize.Y), hc * aa);
            }
        }
        Microsoft.Xna.Framework.Rectangle dst = new Microsoft.Xna.Framework.Rectangle((int)pos.X, (int)pos.Y, (int)size.X, (int)size.Y);
        this.spriteBatch.Draw(this.cursorTexture, dst, Microsoft.Xna.Framework.Color.White);
        if (this.effect != null)
        {
            // The parameter is looked up by the name from `a()`, and `?.` silently skips it when
            // the effect has no such parameter. The time passed in always stays in [0, 600).
            this.effect.Parameters[Localization.LocalizedText.a()]?.SetValue(this.animTime % 600f);
            // The open batch is ended so the shader copy can be drawn in its own Immediate batch.
            // That batch has no transform matrix, so the rectangle is multiplied by `GetUiScale()`
            // by hand to land over the base logo.
            this.spriteBatch.End();
            this.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null, this.effect, null);
            float ratio = this.GetUiScale();
            Microsoft.Xna.Framework.Rectangle warped = new Microsoft.Xna.Framework.Rectangle((int)((float)dst.X * ratio), (int)((float)dst.Y * ratio), (int)((float)dst.Width * ratio), (int)((float)dst.Height * ratio));
            this.spriteBatch.Draw(this.cursorTexture, warped, Microsoft.Xna.Framework.Color.White);
            this.spriteBatch.End();
            // A Deferred batch with the UI matrix is begun again, because the caller expects an
            // open batch when this method returns.
            this.spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, new Microsoft.Xna.Framework.Matrix?(this.GetUiMatrix()));
        }
        // Each call has a 12% chance to spawn one upward particle at a random point inside the
        // logo. `Math.Max(1, ...)` keeps each random range at least one wide even when the logo
        // size truncates to zero.
        if (RandomRange.A(this.Rng, 0f, 1f) < 0.12f)
        {
            Microsoft.Xna.Framework.Vector2 p = pos + new Microsoft.Xna.Framework.Vector2(this.Rng.Next(0, Math.Max(1, (int)size.X)), this.Rng.Next(0, Math.Max(1, (int)size.Y)));
            Microsoft.Xna.Framework.Color col = ((!(RandomRange.A(this.Rng, 0f, 1f) < 0.5f)) ? new Microsoft.Xna.Framework.Color(255, 205, 95) : new Microsoft.Xna.Framework.Color(255, 110, 40));
            this.Particles().SpawnUpwardParticles(p, 1, col * 0.7f, 10f, 2.2f);
        }
    }
}
