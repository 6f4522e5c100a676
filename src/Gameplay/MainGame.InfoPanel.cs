/*
 * Draws two on-screen overlays with SpriteBatch, a frame-rate badge and a side info panel, and
 * holds the text helpers they use. DrawFrameRate keeps its counter, timer and cached string in
 * fields across frames, so it must run once per drawn frame. DrawInfoPanel sizes its panel from
 * how many of twelve indices are marked and then writes status rows, two gate checks and a team
 * list top to bottom. The panel's Scale, Spacing and Depth fields serve as the left x, the running
 * y and the right x of the text. PositionPanel sets the shared GridBounds when any cell matches a
 * localized value.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Runtime.InteropServices;

namespace Gameplay;

public partial class MainGame : Microsoft.Xna.Framework.Game
{
    /// <summary>
    /// Binds the Win32 SystemParametersInfo function through P/Invoke, with the WorkAreaRect passed
    /// by reference so the native call can write into it.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern bool SystemParametersInfo(int action, int param, ref WorkAreaRect rect, int flags);

    private void DrawFrameRate(GameTime gameTime)
    {
        // Frames and seconds pile up until half a second has passed, so the shown rate changes
        // twice a second at most. For example, 31 frames over 0.516 s gives about 60.1.
        this.flashCount++;
        this.flashTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
        if (this.flashTimer >= 0.5f)
        {
            this.fps = this.flashCount / this.flashTimer;
            this.flashCount = 0;
            this.flashTimer = 0f;
            // Clearing the cached text makes the block below rebuild and re-measure it, but only
            // when the rate changes, not on every frame.
            this.fpsText = null!;
        }

        if (this.fpsText == null)
        {
            this.fpsText = $"{Localization.LocalizedText.eu()}{this.fps.ToString(Localization.LocalizedText.Dw())}";
            // Holds the unscaled size of the text. It is scaled by 0.8 below to match the 0.8 draw
            // scale.
            this.cursorPosition = this.Font.MeasureString(this.fpsText);
        }

        string text = this.fpsText;
        Vector2 position = new(10, 10), size = this.cursorPosition * 0.8f;
        // Pads the text by 5 px on each side horizontally and 3 px vertically.
        Rectangle box = new((int)position.X - 5, (int)position.Y - 3, (int)size.X + 10, (int)size.Y + 6);
        Color background = new Color(12, 10, 22) * 0.8f, outline = new Color(138, 43, 226) * 0.5f;
        // Green at 55 fps or more, gold from 30 up to 55, and red below 30.
        Color textColor = this.fps >= 55f ? new(100, 255, 100) : this.fps >= 30f ? new(255, 215, 0) : new(255, 80, 80);
        // The outline is the box grown by 1 px and drawn first, so the background drawn over it
        // leaves a 1 px border.
        Rectangle outlineBox = box; outlineBox.Inflate(1, 1);
        this.spriteBatch.Draw(this.PixelTexture, outlineBox, outline);
        this.spriteBatch.Draw(this.PixelTexture, box, background);
        this.spriteBatch.DrawString(this.Font, text, position, textColor, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
    }

    public void PositionPanel()
    {
        bool hasPending = false;

        // The scan stops at the first cell whose myh equals the localized value. If no cell
        // matches, GridBounds is left as it was.
        foreach (global::Boss.GameContext cell in this.Instance().Cells.Values)
            if (cell.myh == Localization.LocalizedText.eV())
            {
                hasPending = true; break;
            }
        if (hasPending)
        {
            int screenWidth = this.Instance().ScreenWidth, screenHeight = this.Instance().ScreenHeight;
            int panelWidth = 280, panelHeight = 50, margin = 20;
            // Puts a 280x50 box 20 px from the right edge and 150 px above the bottom. On a
            // 1920x1080 screen that is (1620, 930, 280, 50).
            Rectangle panelBounds = new(screenWidth - panelWidth - margin, screenHeight - panelHeight - 100, panelWidth, panelHeight);
            this.Instance().GridBounds = panelBounds;
        }
    }

    private void SetLabelText(ref PositionedText label, string text)
    {
        text = this.StripNonPrintable(text);
        // The label is passed by ref so the caller's label gets both the cleaned text and its
        // measured size.
        label.Text = text;
        label.Offset = this.Font.MeasureString(text);
    }

    private static string RankLabel(global::Game.Affinity affinity)
    {
        // Upper- and lower-case letters are separate enum members with their own strings. Any
        // other value falls back to the enum's name.
        return affinity switch
        {
            global::Game.Affinity.A => Localization.LocalizedText.ev(),
            global::Game.Affinity.a => Localization.LocalizedText.bg(),
            global::Game.Affinity.B => Localization.LocalizedText.bf(),
            global::Game.Affinity.b => Localization.LocalizedText.bI(),
            global::Game.Affinity.C => Localization.LocalizedText.eW(),
            global::Game.Affinity.c => Localization.LocalizedText.bQ(),
            global::Game.Affinity.D => Localization.LocalizedText.ew(),
            global::Game.Affinity.d => Localization.LocalizedText.eX(),
            global::Game.Affinity.E => Localization.LocalizedText.ex(),
            global::Game.Affinity.e => Localization.LocalizedText.eY(),
            _ => affinity.ToString(),
        };
    }

    private void WrapText(string text, int maxWidth, float scale)
    {
        // Both lists are cleared first, so null or empty text leaves them empty and not stale.
        this.footerLines.Clear();
        this.footerHeights.Clear();
        if (string.IsNullOrEmpty(text)) return;
        string[] words = text.Split(' ');
        string line = Localization.LocalizedText.t();
        foreach (string word in words)
        {
            string candidate = string.IsNullOrEmpty(line) ? word : line + Localization.LocalizedText.DK() + word;
            // Greedy wrap that breaks only when the line already has content. A single word wider
            // than maxWidth still gets a line of its own and is not split.
            if (this.Font.MeasureString(candidate).X * scale > maxWidth && !string.IsNullOrEmpty(line))
            {
                this.footerLines.Add(line); line = word;
            }
            else line = candidate;
        }
        if (!string.IsNullOrEmpty(line)) this.footerLines.Add(line);
        // Each height is the scaled font height plus 2 px. A 24 px line at scale 0.5 gives 14.
        for (int index = 0; index < this.footerLines.Count; index++) this.footerHeights.Add((int)(this.Font.MeasureString(this.footerLines[index]).Y * scale) + 2);
    }

    private void DrawInfoPanel()
    {
        TextRenderData panel = new() { Owner = this };
        if (this.Player == null || this.tileMap == null) return;

        panel.Font = this.Font;
        Texture2D pixel = this.pixelTexture2.A();
        if (panel.Font == null || pixel == null) return;
        Color background = new(10, 16, 34), border = new(64, 132, 222), highlight = new(120, 205, 255);
        panel.Tint = new Color(150, 165, 195);
        Color warning = new(255, 210, 90);
        int ownerSlot = this.CurrentOwnerSlot();
        Color ownerColor = ownerSlot == 0 ? new(80, 150, 255) : new(255, 120, 80);
        string title = this.GetOwnerTag(ownerSlot) + Localization.LocalizedText.ey();
        this.activeIndices.Clear();
        // Tests exactly twelve indices and keeps the marked ones in order, for sizing and for the
        // team list at the end.
        for (int index = 0; index < 12; index++)
            if (this.IsMarked(this.Player.A(), index)) this.activeIndices.Add(index);

        // At least one row is reserved, so the message shown when nothing is marked still has
        // room.
        int rowCount = System.Math.Max(1, this.activeIndices.Count);
        // With 3 marked rows the height is 242 + 60 + 16 = 318.
        int contentHeight = 242 + rowCount * 20 + 16;

        int panelWidth = 300, panelHeight = contentHeight;
        Texture2D frame = this.pixelTexture2?.ao();
        if (frame != null)
        {
            // Dividing by 0.81 makes room for the frame's borders, since the inner area below
            // keeps 81% of the height (9.5% off top and bottom). 318 becomes 392.
            panelHeight = (int)(contentHeight / 0.80999994f);
            float aspect = (float)frame.Width / frame.Height;
            // The width follows the frame's aspect ratio, clamped to 300–400. A square frame at
            // height 392 gives 282, which rises to 300.
            panelWidth = System.Math.Clamp((int)(panelHeight * aspect * 0.72f), 300, 400);
        }
        Rectangle bounds = new(20, 20, panelWidth, panelHeight);
        // Insets the text area 13.5% from each side and 9.5% from top and bottom. With no frame
        // the text uses the full bounds.
        Rectangle inner = frame != null
            ? new Rectangle(bounds.X + (int)(panelWidth * 0.135f), bounds.Y + (int)(panelHeight * 0.095f),
                            System.Math.Max(0, panelWidth - (int)(panelWidth * 0.135f * 2)), System.Math.Max(0, panelHeight - (int)(panelHeight * 0.19f)))
            : bounds;

        this.SetViewArea(bounds);
        Rectangle glow;
        // With no frame texture, the panel is drawn as a faint glow 4 px beyond the bounds, a dark
        // fill and four 2 px border strips.
        if (frame != null) this.spriteBatch.Draw(frame, bounds, Color.White);
        else { glow = bounds; glow.Inflate(4, 4); this.spriteBatch.Draw(pixel, glow, border * 0.18f);
                           this.spriteBatch.Draw(pixel, bounds, background * 0.95f);
                           this.spriteBatch.Draw(pixel, new(bounds.X, bounds.Y, bounds.Width, 2), border * 0.8f);
                           this.spriteBatch.Draw(pixel, new(bounds.X, bounds.Bottom - 2, bounds.Width, 2), border * 0.8f);
                           this.spriteBatch.Draw(pixel, new(bounds.X, bounds.Y, 2, bounds.Height), border * 0.8f);
                           this.spriteBatch.Draw(pixel, new(bounds.Right - 2, bounds.Y, 2, bounds.Height), border * 0.8f); }

        panel.Scale = inner.X + 10; panel.Spacing = inner.Y + 12; panel.Depth = inner.Right - 12;

        this.spriteBatch.Draw(pixel, new((int)panel.Scale, (int)panel.Spacing + 2, 16, 16), ownerColor);
        this.spriteBatch.DrawString(panel.Font, title, new Vector2(panel.Scale + 24, panel.Spacing), ownerColor, 0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0f); panel.Spacing += 28f;
        this.spriteBatch.DrawString(panel.Font, this.Active ? Localization.LocalizedText.ez() : Localization.LocalizedText.eZ(), new Vector2(panel.Scale, panel.Spacing), this.Active ? highlight : warning, 0f, Vector2.Zero, 0.58f, SpriteEffects.None, 0f); panel.Spacing += 24f;
        string sessionText = Localization.LocalizedText.FA();
        if (this.Active)
        {
            // Elapsed seconds since sessionStart, never negative. 125 s shows as 2 minutes and a
            // two-part 5-second remainder.
            int seconds = System.Math.Max(0, (int)(this.Elapsed().TotalSeconds - this.sessionStart));
            sessionText = $"{seconds / 60}{Localization.LocalizedText.Fa()}{(seconds % 60).ToString(Localization.LocalizedText.FB())}";
        }

        this.DrawRowLabel(Localization.LocalizedText.Fb(), sessionText, Color.White, ref panel);
        this.DrawRowLabel(Localization.LocalizedText.FC(), this.Player.ltd.ToString(Localization.LocalizedText.DN()), warning, ref panel);
        this.DrawRowLabel(Localization.LocalizedText.Fc(), this.EnemyKills.ToString(Localization.LocalizedText.DN()), new(120, 255, 120), ref panel);
        this.DrawRowLabel(Localization.LocalizedText.FD(), this.AllyKills.ToString(Localization.LocalizedText.DN()), new(255, 130, 110), ref panel);

        // The opponent is the other of slots 0 and 1, and it decides which pair of tile-map points
        // is checked.
        int opponent = 1 - ownerSlot;
        int opponentCode = this.GetOwnerCode(opponent);
        Point firstGate = opponent == 0 ? this.tileMap.Corner() : this.tileMap.Size();
        Point secondGate = opponent == 0 ? this.tileMap.Tile() : this.tileMap.Center();
        // A gate counts as held only if its cell exists, is non-null, passes W() and has mxu equal
        // to the opponent's code.
        bool firstHeld = this.Cells.TryGetValue(firstGate, out var firstCell) && firstCell != null && firstCell.W() && firstCell.mxu == opponentCode;
        bool secondHeld = this.Cells.TryGetValue(secondGate, out var secondCell) && secondCell != null && secondCell.W() && secondCell.mxu == opponentCode;
        this.DrawRowLabel(Localization.LocalizedText.Fd(), firstHeld ? Localization.LocalizedText.Fe() : Localization.LocalizedText.FE(), firstHeld ? panel.Tint : warning, ref panel);
        this.DrawRowLabel(Localization.LocalizedText.FF(), secondHeld ? Localization.LocalizedText.Fe() : Localization.LocalizedText.Ff(), secondHeld ? panel.Tint : warning, ref panel);

        panel.Spacing += 4f;
        // A 1 px divider that stops 10 px short of the inner right edge, matching the 10 px left
        // inset.
        this.spriteBatch.Draw(pixel, new((int)panel.Scale, (int)panel.Spacing, inner.Width - 20, 1), border * 0.5f);
        this.spriteBatch.DrawString(panel.Font, Localization.LocalizedText.FG(), new Vector2(panel.Scale, panel.Spacing + 5), highlight, 0f, Vector2.Zero, 0.58f, SpriteEffects.None, 0f); panel.Spacing += 26f;
        // When nothing is marked, a single message is drawn in the reserved row and the method
        // returns before the list.
        if (this.activeIndices.Count == 0)
        {
            this.spriteBatch.DrawString(panel.Font, Localization.LocalizedText.Fg(), new Vector2(panel.Scale, panel.Spacing), panel.Tint * 0.8f, 0f, Vector2.Zero, 0.56f, SpriteEffects.None, 0f);
            return;
        }

        foreach (int index in this.activeIndices)
        {
            global::Game.Ui.Teams.TeamInfo team = global::Game.Ui.Teams.rec[index];
            // The team's name comes from rec at the same index, and its color comes from reb at
            // the slot given by Teams.A.
            Color teamColor = global::Game.Ui.Teams.reb[global::Game.Ui.Teams.A(index)];
            this.spriteBatch.Draw(pixel, new((int)panel.Scale, (int)panel.Spacing + 4, 8, 8), teamColor);
            this.spriteBatch.DrawString(panel.Font, team.red, new Vector2(panel.Scale + 14, panel.Spacing),
                Color.Lerp(teamColor, Color.White, 0.35f), 0f, Vector2.Zero, 0.60f, SpriteEffects.None, 0f);
            // Each row moves down 20 px, the same per-row height used to size the panel.
            panel.Spacing += 20f;
        }
    }
}
