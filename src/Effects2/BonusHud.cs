/*
 * Runs a damage-measuring decoy and its on-screen readout. Update advances its own clock and drops
 * the decoy whenever play conditions fail. It respawns the decoy if the level no longer holds it,
 * then drains the decoy's banked damage into the totals. Draw reads the same static state and
 * fills a reused four-slot line array. It formats each number only when its value changes, then
 * draws a bordered panel above the decoy.
 */
using System;
using System.Globalization;
using App.Strings;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Effects2;

/// <summary>
/// Keeps a spawned target next to the player and draws a panel above it with the
/// rate, the running total and the last amount it received. Counters reset when
/// nothing has been received for a while or when tracking stops.
/// </summary>
internal static class BonusHud
{
    // Seconds without any new amount before the counters reset.
    private const float QuietTimeout = 10.0f;

    private const float MinRateWindow = 1.0f;

    private const int ValueLineCount = 3;

    /// <summary>
    /// Update and Draw each check this against the level's enemy table by Id and by reference,
    /// since the level can remove or replace it.
    /// </summary>
    private static Enemy target;

    /// <summary>
    /// Summed from Update's deltas; it keeps advancing even while tracking is stopped.
    /// </summary>
    private static double clock;

    private static bool isTracking;

    /// <summary>
    /// The clock time of the first gain in the current run, which the rate is measured from.
    /// </summary>
    private static double trackingStart;

    private static double lastGainTime;

    private static long totalAmount;

    private static long lastAmount;

    private const float TitleScale = 1.2f;

    private const float RateScale = 2.6f;

    private const float DetailScale = 1.6f;

    private const float LineSpacing = 0.92f;

    private const float HorizontalPadding = 34f;

    private const float TopPadding = 22f;

    private const float MinPanelWidth = 420f;

    /// <summary>
    /// Every condition must hold. A single failure makes Update stop tracking and remove the
    /// decoys.
    /// </summary>
    private static bool CanTrack(GameSession session)
    {
        if (!session.HasActiveLayout())
        {
            return false;
        }
        if (session.ActiveDialog is not null)
        {
            return false;
        }
        if (session.Grid is null || session.ActiveLevel is null)
        {
            return false;
        }
        if (session.player is null || session.player.IsDead2())
        {
            return false;
        }
        if (!session.IsLevelActive)
        {
            return false;
        }
        if (session.IsPausedState())
        {
            return false;
        }
        if (session.IsDialogOpen())
        {
            return false;
        }
        return true;
    }

    public static void Update(float deltaSeconds)
    {
        GameSession session = GameSession.GetInstance();
        if (session == null)
        {
            return;
        }
        clock += deltaSeconds;
        if (!CanTrack(session))
        {
            StopTracking();
            return;
        }
        // The target is lost when it is null, missing by Id, or when its Id now maps to another
        // enemy. Existing decoys are removed first, so at most one remains after the respawn.
        if (target is null || !session.ActiveLevel.GetEnemies().TryGetValue(target.Id, out var value) || value != target)
        {
            session.ActiveLevel.RemoveDecoys();
            int cellSize = session.Grid.GetTileSize();
            // The anchor is three tiles below the grid offset. The decoy goes at the centre of the
            // nearest open cell; e.g. with 32-pixel tiles, cell (4,7) gives (144,240).
            Vector2 anchor = session.Grid.GetOffset2() + new Vector2(0f, 3 * cellSize);
            Point cell = session.Grid.FindNearestOpenCell(new Point((int)(anchor.X / cellSize), (int)(anchor.Y / cellSize)), 6);
            Vector2 cellCenter = new Vector2((cell.X + 0.5f) * cellSize, (cell.Y + 0.5f) * cellSize);
            // Capacity is ten times the spawn ticks, at least 10000. The inner Min caps the ticks
            // so the multiplication by 10 cannot overflow a long.
            long capacity = Math.Max(10000L, Math.Min(0x07FFFFFFFFFFFFFFL, session.player.GetSpawnTicks()) * 10);
            target = session.ActiveLevel.AddDecoy(cellCenter, capacity);
            // A new target starts with empty counters.
            ResetCounters();
        }
        // Banked damage is read and then zeroed, so each amount is counted once.
        long gained = target.BankedDamage;
        if (gained > 0)
        {
            target.BankedDamage = 0L;
            // The first gain after a reset starts a new run and its rate window.
            if (!isTracking)
            {
                isTracking = true;
                trackingStart = clock;
                totalAmount = 0L;
            }
            // The total saturates at this cap instead of growing further.
            totalAmount = Math.Min(0x3FFFFFFFFFFFFFFFL, totalAmount + gained);
            lastAmount = gained;
            lastGainTime = clock;
        }
        else if (isTracking && clock - lastGainTime >= QuietTimeout)
        {
            // After QuietTimeout seconds with no gain the counters clear, but the decoy stays in
            // place.
            ResetCounters();
        }
    }

    public static void StopTracking()
    {
        // With no target this returns early, so calling it every frame while conditions fail costs
        // nothing.
        if (target == null)
        {
            return;
        }
        try
        {
            // Exceptions are swallowed so that the target and counters are still cleared below.
            GameSession.GetInstance()?.ActiveLevel?.RemoveDecoys();
        }
        catch
        {
        }
        target = null;
        ResetCounters();
    }

    private static void ResetCounters()
    {
        isTracking = false;
        totalAmount = 0L;
        lastAmount = 0L;
    }

    public static void Draw(SpriteBatch spriteBatch)
    {
        if (target == null)
        {
            return;
        }
        GameSession session = GameSession.GetInstance();
        // Draw only checks that the target is still valid and never respawns it; Update does that.
        if (!session.HasActiveLayout() || session.ActiveLevel == null || !session.ActiveLevel.GetEnemies().TryGetValue(target.Id, out var value) || value != target)
        {
            return;
        }
        SpriteFont font = session.Font;
        if (font == null)
        {
            return;
        }
        Vector2 anchor = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(target.Position.X, target.Position.Y) : target.Position;
        int lineCount = 0;
        lines[lineCount++] = (StringTable.aHG(), 1.2f, new Color(170, 200, 255));
        float valueAlpha = 1f;
        if (!isTracking)
        {
            // When idle, only the title and one status line are shown.
            lines[lineCount++] = (StringTable.aHg(), 1.6f, new Color(170, 175, 190));
        }
        else
        {
            // The rate is the total divided by the time from the first gain to the last, with a
            // minimum window of 1 s. For example, 5000 over 2.5 s gives 2000, and a single gain
            // gives a rate equal to the total.
            double duration = Math.Max(1.0, lastGainTime - trackingStart);
            long rate = (long)Math.Min(4.611686018427388E+18, totalAmount / duration);
            // The cached values start at -1, so the first draw always formats. After that, a
            // string is rebuilt only when its value changes.
            if (rate != shownRate)
            {
                shownRate = rate;
                rateText = StringTable.aHH() + rate.ToString(StringTable.DO(), CultureInfo.InvariantCulture);
            }
            if (totalAmount != shownTotal)
            {
                shownTotal = totalAmount;
                totalText = StringTable.aHh() + totalAmount.ToString(StringTable.DO(), CultureInfo.InvariantCulture);
            }
            if (lastAmount != shownLast)
            {
                shownLast = lastAmount;
                lastText = StringTable.aHI() + lastAmount.ToString(StringTable.DO(), CultureInfo.InvariantCulture);
            }
            float quietSeconds = (float)(clock - lastGainTime);
            // Value lines stay fully opaque for up to 8 s of quiet and then fade, reaching 0.5 at
            // 9 s. The floor is 0.45, and the reset at 10 s ends the fade.
            valueAlpha = MathHelper.Clamp((QuietTimeout - quietSeconds) / 2f, 0.45f, 1f);
            lines[lineCount++] = (rateText, 2.6f, new Color(255, 210, 90));
            lines[lineCount++] = (totalText, 1.6f, Color.White);
            lines[lineCount++] = (lastText, 1.6f, new Color(255, 150, 130));
        }
        // One reference measurement gives the base line height, which each line multiplies by its
        // own scale.
        float lineHeight = font.MeasureString(StringTable.DS()).Y;
        float maxWidth = 0f;
        float totalHeight = 0f;
        for (int i = 0; i < lineCount; i++)
        {
            maxWidth = Math.Max(maxWidth, font.MeasureString(lines[i].Item1).X * lines[i].Item2);
            totalHeight += lineHeight * lines[i].Item2 * LineSpacing;
        }
        // The 68 and 44 are twice HorizontalPadding and twice TopPadding.
        float width = Math.Max(MinPanelWidth, maxWidth + 68f);
        float height = totalHeight + 44f;
        // The panel is centred on the anchor horizontally. Its bottom edge sits 90 pixels plus
        // half of target.Charges above the anchor.
        Rectangle panel = new Rectangle((int)MathF.Round(anchor.X - width / 2f), (int)MathF.Round(anchor.Y - target.Charges * 0.5f - 90f - height), (int)MathF.Round(width), (int)MathF.Round(height));
        // One texture is stretched for the border, background and separator. Without it, only the
        // text is drawn.
        Texture2D whitePixel = session.textures?.GetTexture01();
        if (whitePixel != null)
        {
            Rectangle border = panel;
            border.Inflate(4, 4);
            spriteBatch.Draw(whitePixel, border, new Color(90, 140, 220) * 0.9f);
            spriteBatch.Draw(whitePixel, panel, new Color(12, 16, 30) * 0.88f);
            // The separator sits under the title line and uses the title's scale of 1.2.
            int separatorY = panel.Y + (int)(TopPadding + lineHeight * 1.2f * LineSpacing) - 4;
            spriteBatch.Draw(whitePixel, new Rectangle(panel.X + 14, separatorY, panel.Width - 28, 2), new Color(90, 140, 220) * 0.6f);
        }
        float lineY = panel.Y + TopPadding;
        for (int j = 0; j < lineCount; j++)
        {
            Color lineColor = ((j == 0) ? lines[j].Item3 : (lines[j].Item3 * valueAlpha));
            // Each line is centred on the anchor's X, with lineY as its top edge.
            DrawOutlinedText(spriteBatch, font, lines[j].Item1, new Vector2(anchor.X, lineY), lines[j].Item2, lineColor);
            lineY += lineHeight * lines[j].Item2 * LineSpacing;
        }
    }

    private static void DrawOutlinedText(SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 center, float scale, Color color)
    {
        // The text is drawn four times in black, offset diagonally by 2 * scale, and then once in
        // colour on top. The outline takes the text's alpha, so faded lines fade their outline
        // too.
        Vector2 size = font.MeasureString(text) * scale;
        Vector2 position = new Vector2(MathF.Round(center.X - size.X / 2f), MathF.Round(center.Y));
        Color outline = Color.Black * (color.A / 255f);
        float offset = 2f * scale;
        spriteBatch.DrawString(font, text, position + new Vector2(-offset, -offset), outline, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        spriteBatch.DrawString(font, text, position + new Vector2(offset, -offset), outline, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        spriteBatch.DrawString(font, text, position + new Vector2(-offset, offset), outline, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        spriteBatch.DrawString(font, text, position + new Vector2(offset, offset), outline, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        spriteBatch.DrawString(font, text, position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
    }

    private static string rateText = StringTable.t();

    private static string totalText = StringTable.t();

    private static string lastText = StringTable.t();

    private static long shownRate = -1L;

    private static long shownTotal = -1L;

    private static long shownLast = -1L;

    /// <summary>
    /// Reused on every draw; four slots hold the title plus three value lines.
    /// </summary>
    private static readonly (string, float, Color)[] lines = new (string, float, Color)[4];
}
