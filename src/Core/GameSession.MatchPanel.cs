/*
 * Draws the match status panel in the top-left corner, and separately word-wraps text into lines
 * for other callers. DrawOverlay rebuilds PendingIds from the local player's level. It sizes the
 * panel from that count, optionally stretched to a frame sprite, and stores the outer rectangle in
 * Bounds. It then draws rows top to bottom: the team header, status, timer, gold, the two scores,
 * two building states and the upgrade list. A TextDrawInfo value carries the running cursor
 * through DrawLabelWithValue by ref.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using App.Strings;
using Hud;

namespace Core
{
    public partial class GameSession : Game
    {
        /// <summary>
        /// Greedy word wrap: each word is appended to the current line while the measured width
        /// times dc stays within db; otherwise the line is flushed and the word starts a new one. A
        /// single word wider than db still gets its own line, because a flush needs a non-empty
        /// current line. Labels and LabelIds are cleared first, so an empty input leaves both
        /// empty.
        /// </summary>
        private void WrapText(string da, int db, float dc)
        {
            Labels.Clear();
            LabelIds.Clear();
            if (string.IsNullOrEmpty(da))
                return;
            string[] ddd = da.Split(' ');
            string dd = StringTable.t();
            foreach (string df in ddd)
            {
                string de = string.IsNullOrEmpty(dd) ? df : dd + StringTable.DL() + df;
                if (Font.MeasureString(de).X * dc > (float)db && !string.IsNullOrEmpty(dd))
                {
                    Labels.Add(dd);
                    dd = df;
                }
                else
                    dd = de;
            }
            if (!string.IsNullOrEmpty(dd))
                Labels.Add(dd);
            // Each line height is its measured height scaled by dc plus 2 pixels of padding, kept
            // index-aligned with Labels.
            for (int dg = 0; dg < Labels.Count; dg++)
                LabelIds.Add((int)(Font.MeasureString(Labels[dg]).Y * dc) + 2);
        }

        private void DrawOverlay()
        {
            // Owner is assigned before the null checks, but nothing is drawn if they fail.
            TextDrawInfo daa = default;
            daa.Owner = this;
            if (LocalPlayer == null || Grid == null)
                return;
            daa.Font = Font;
            Texture2D dab = textures.GetTexture01();
            if (daa.Font == null || dab == null)
                return;
            Color dac = new(10, 16, 34);
            Color dad = new(64, 132, 222);
            Color dae = new(120, 205, 255);
            daa.Tint = new(150, 165, 195);
            Color daf = new(255, 210, 90);
            int dag = this.GetPlayerTeam();
            Color dah = dag == 0
                ? new(80, 150, 255)
                : new(255, 120, 80);
            string dai = GameSession.GetTeamLabel(dag) + StringTable.ew();
            PendingIds.Clear();
            // Only upgrade indices 0 to 11 are checked against the player's level.
            for (int daj = 0; daj < 12; daj++)
            {
                if (this.HasUpgrade(LocalPlayer.Level, daj))
                    PendingIds.Add(daj);
            }
            // The count is floored at 1, so an empty list still reserves one row for the
            // placeholder text. With 3 upgrades the height is 242 + 60 + 16 = 318.
            int dak = System.Math.Max(1, PendingIds.Count);
            int dal = 242 + (dak * 20) + 16;
            int dam = 300;
            int dan = dal;
            Texture2D dao = textures?.GetSprite08();
            if (dao != null)
            {
                // With a frame sprite the height is divided by just under 0.81, so 318 becomes
                // about 392. The width follows the sprite's aspect ratio times 0.72, clamped to
                // 300..400; a square sprite gives 282, which clamps to 300.
                dan = (int)(dal / 0.80999994f);
                float dbg = (float)dao.Width / dao.Height;
                dam = System.Math.Clamp((int)(dan * dbg * 0.72f), 300, 400);
            }
            var dap = new Rectangle(20, 20, dam, dan);
            // The content area is inset 13.5% from each side and 9.5% from the top, losing 19% of
            // the height in total. The Max calls keep the size from going negative.
            var daq = (dao != null)
                ? new Rectangle(
                    dap.X + (int)(dam * 0.135f),
                    dap.Y + (int)(dan * 0.095f),
                    System.Math.Max(0, dam - (int)(dam * 0.135f * 2)),
                    System.Math.Max(0, dan - (int)(dan * 0.19f))
                )
                : dap;
            Bounds = dap;
            if (dao != null)
            {
                spriteBatch.Draw(dao, dap, Color.White);
            }
            else
            {
                // Without a sprite, a faint glow is drawn 4 pixels beyond the panel, then the fill
                // and four 2-pixel borders.
                var dar = dap;
                dar.Inflate(4, 4);
                spriteBatch.Draw(dab, dar, dad * 0.18f);
                spriteBatch.Draw(dab, dap, dac * 0.95f);
                spriteBatch.Draw(dab, new Rectangle(dap.X, dap.Y, dap.Width, 2), dad * 0.8f);
                spriteBatch.Draw(dab, new Rectangle(dap.X, dap.Bottom - 2, dap.Width, 2), dad * 0.8f);
                spriteBatch.Draw(dab, new Rectangle(dap.X, dap.Y, 2, dap.Height), dad * 0.8f);
                spriteBatch.Draw(dab, new Rectangle(dap.Right - 2, dap.Y, 2, dap.Height), dad * 0.8f);
            }
            // Scale holds the left x, Spacing the running y, and Depth the right edge of the
            // content area; every row after this advances Spacing.
            daa.Scale = daq.X + 10;
            daa.Spacing = daq.Y + 12;
            daa.Depth = daq.Right - 12;
            spriteBatch.Draw(dab, new Rectangle((int)daa.Scale, (int)daa.Spacing + 2, 16, 16), dah);
            spriteBatch.DrawString(daa.Font, dai, new Vector2(daa.Scale + 24, daa.Spacing), dah, 0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0f);
            daa.Spacing += 28;
            spriteBatch.DrawString(daa.Font, HasStartTime ? StringTable.ex() : StringTable.eX(), new Vector2(daa.Scale, daa.Spacing), HasStartTime ? dae : daf, 0f, Vector2.Zero, 0.58f, SpriteEffects.None, 0f);
            daa.Spacing += 24;
            string das = StringTable.eY();
            if (HasStartTime)
            {
                // Time since start minus FadeTimer, floored at 0 and split into minutes and
                // seconds, so 125 seconds shows as 2 and 5.
                int dat = System.Math.Max(0, (int)(GetElapsedTime().TotalSeconds - FadeTimer));
                das = $"{dat / 60}{StringTable.ey()}{(dat % 60).ToString(StringTable.eZ())}";
            }
            this.DrawLabelWithValue(StringTable.ez(), das, Color.White, ref daa);
            this.DrawLabelWithValue(StringTable.FA(), $"{LocalPlayer.Gold.ToString(StringTable.DO())}", daf, ref daa);
            this.DrawLabelWithValue(StringTable.Fa(), $"{PlayerScore.ToString(StringTable.DO())}", new(120, 255, 120), ref daa);
            this.DrawLabelWithValue(StringTable.FB(), $"{RivalScore.ToString(StringTable.DO())}", new(255, 130, 110), ref daa);
            // Picks the other team: 0 for team 1, and 1 otherwise.
            int dau = 1 - dag;
            int dav = GameSession.FlipSide(dau);
            Point daw = dau == 0 ? Grid.GetStepSize() : Grid.GetGridOffset();
            Point dax = dau == 0 ? Grid.GetSampleOrigin() : Grid.GetSampleEnd();
            // A building counts only if its cell is occupied, it has health, and its Group equals
            // FlipSide of the opposing team.
            bool day = BuildingsByCell.TryGetValue(daw, out global::App.Rendering.Building daz) && daz != null && daz.HasHealth() && daz.Group == dav;
            bool dba = BuildingsByCell.TryGetValue(dax, out global::App.Rendering.Building dbb) && dbb != null && dbb.HasHealth() && dbb.Group == dav;
            this.DrawLabelWithValue(StringTable.Fb(), day ? StringTable.Fc() : StringTable.FC(), day ? daa.Tint : daf, ref daa);
            this.DrawLabelWithValue(StringTable.FD(), dba ? StringTable.Fc() : StringTable.Fd(), dba ? daa.Tint : daf, ref daa);
            daa.Spacing += 4f;
            spriteBatch.Draw(dab, new Rectangle((int)daa.Scale, (int)daa.Spacing, daq.Width - 20, 1), dad * 0.5f);
            spriteBatch.DrawString(daa.Font, StringTable.FE(), new Vector2(daa.Scale, daa.Spacing + 5f), dae, 0f, Vector2.Zero, 0.58f, SpriteEffects.None, 0f);
            daa.Spacing += 26f;
            // With no upgrades, a placeholder line is drawn and the method returns early.
            if (PendingIds.Count == 0)
            {
                spriteBatch.DrawString(daa.Font, StringTable.Fe(), new Vector2(daa.Scale, daa.Spacing), daa.Tint * 0.8f, 0f, Vector2.Zero, 0.56f, SpriteEffects.None, 0f);
                return;
            }
            foreach (int dbc in PendingIds)
            {
                // Each upgrade row draws an 8-pixel swatch colored by its palette row and a title
                // lightened 35% toward white. The row advances 20 pixels, matching the 20 per row
                // in the height calculation.
                GameConfig.Item dbd = GameConfig.Entries[dbc];
                Color dbe = GameConfig.Palette[GameConfig.RowOf(dbc)];
                spriteBatch.Draw(dab, new Rectangle((int)daa.Scale, (int)daa.Spacing + 4, 8, 8), dbe);
                spriteBatch.DrawString(daa.Font, dbd.Title, new Vector2(daa.Scale + 14f, daa.Spacing), Color.Lerp(dbe, Color.White, 0.35f), 0f, Vector2.Zero, 0.6f, SpriteEffects.None, 0f);
                daa.Spacing += 20f;
            }
        }
    }
}
