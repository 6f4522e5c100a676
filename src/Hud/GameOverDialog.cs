/*
 * Draws a modal update-status overlay from the static UpdateChecker and handles clicks on its one
 * button. Draw lays out a centered panel and chooses the title, subtitle, bar fill, status text
 * and button label by UpdateChecker.Status, storing the button bounds in _cancelRect. Update
 * hit-tests clicks against that stored rectangle, so it acts on the layout from the previous Draw.
 * In the Ready state a four-second countdown runs in Update and applies the update at zero or on a
 * click.
 */
using System;
using App.Rendering;
using App.Strings;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Hud
{
    /// <summary>
    /// Status panel covering the screen while an update is downloaded, ready to apply or has failed.
    /// </summary>
    public class GameOverDialog
    {
        private readonly SpriteFont _font;
        private readonly Texture2D _pixel;

        private static readonly Color _bgDark = new Color(16, 11, 13);
        private static readonly Color _panelBand = new Color(28, 19, 22);
        private static readonly Color _accent = new Color(205, 95, 35);
        private static readonly Color _textAccent = new Color(255, 200, 100);
        private static readonly Color _textLight = new Color(225, 210, 185);
        private static readonly Color _textDim = new Color(150, 135, 115);
        private static readonly Color _errorRed = new Color(230, 95, 85);
        private static readonly Color _creatingGreen = new Color(140, 200, 110);

        private const float _errorAutoCloseSec = 4f;
        /// <summary>
        /// Drives the Ready-state countdown. It is decreased only by Update while Ready and is not
        /// reset anywhere in this class.
        /// </summary>
        private float _errorCountdown = _errorAutoCloseSec;
        /// <summary>
        /// An empty rectangle has zero width, so Contains is false for every point and no click
        /// registers until Draw places a button.
        /// </summary>
        private Rectangle _cancelRect = Rectangle.Empty;

        public GameOverDialog(SpriteFont font, Texture2D pixel)
        {
            _font = font;
            _pixel = pixel;
        }

        public void Update(GameTime gameTime, MouseState mouse, MouseState prevMouse)
        {
            // Counts only the press edge: down now and up last frame. Holding the button therefore
            // fires once.
            bool clicked = mouse.LeftButton == ButtonState.Pressed
                           && prevMouse.LeftButton == ButtonState.Released
                           && _cancelRect.Contains(mouse.Position);

            switch (UpdateChecker.Status)
            {
                case UpdateChecker.UpdateStatus.Ready:
                    // Subtracts real frame time. At 60 fps that is about 0.0167 per frame, so a
                    // full 4 seconds runs out after about 240 frames.
                    _errorCountdown -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (clicked || _errorCountdown <= 0f)
                        UpdateChecker.ApplyUpdate();
                    break;
                case UpdateChecker.UpdateStatus.Failed:
                    // In Failed, a click only sets the error flag. While Downloading no case
                    // matches, so clicks do nothing.
                    if (clicked) UpdateChecker.HasError = true;
                    break;
            }
        }

        public void Draw(SpriteBatch sb, int w, int h)
        {
            // dim the whole screen
            sb.Draw(_pixel, new Rectangle(0, 0, w, h), Color.Black * 0.72f);

            int panelW = 560;
            int panelH = 260;
            // Centers the panel. For a 1280x720 screen it sits at (360, 230).
            Rectangle panel = new Rectangle((w - panelW) / 2, (h - panelH) / 2, panelW, panelH);
            // The accent rectangle is 2 pixels larger on each side and is drawn before the panel.
            // What stays visible is a 2-pixel frame.
            sb.Draw(_pixel, new Rectangle(panel.X - 2, panel.Y - 2, panel.Width + 4, panel.Height + 4), _accent);
            sb.Draw(_pixel, panel, _bgDark);
            sb.Draw(_pixel, new Rectangle(panel.X, panel.Y, panel.Width, 44), _panelBand);

            bool failed = UpdateChecker.Status == UpdateChecker.UpdateStatus.Failed;
            Color titleColor = failed ? _errorRed : _textAccent;

            string title = failed ? StringTable.UpdateFailedTitle() : StringTable.UpdateTitle();
            DrawCenteredString(sb, title, panel.Center.X, panel.Y + 22, titleColor, 1.1f);

            // Shows installed and latest versions when a latest version is known; otherwise the
            // no-version text. That text is skipped below when it is empty.
            string subtitle = UpdateChecker.LatestVersion.Length > 0
                ? StringTable.VersionFromPrefix() + UpdateChecker.InstalledVersion + StringTable.VersionToSeparator() + UpdateChecker.LatestVersion
                : StringTable.NoVersionText();
            if (subtitle.Length > 0)
                DrawCenteredString(sb, subtitle, panel.Center.X, panel.Y + 68, _textDim, 0.9f);

            // progress bar
            Rectangle bar = new Rectangle(panel.X + 48, panel.Y + 108, panel.Width - 96, 22);
            sb.Draw(_pixel, new Rectangle(bar.X - 1, bar.Y - 1, bar.Width + 2, bar.Height + 2), _panelBand);
            sb.Draw(_pixel, bar, new Color(8, 5, 6));

            string status;
            string cancelText = null;
            switch (UpdateChecker.Status)
            {
                case UpdateChecker.UpdateStatus.Downloading:
                {
                    // The clamp keeps the fill inside the 464-pixel bar. Progress 0.5 gives 232
                    // pixels. The percent text truncates, so 0.456 shows 45.
                    int fillW = (int)(bar.Width * MathHelper.Clamp(UpdateChecker.Progress, 0f, 1f));
                    sb.Draw(_pixel, new Rectangle(bar.X, bar.Y, fillW, bar.Height), _accent);
                    status = StringTable.DownloadingPrefix() + (int)(UpdateChecker.Progress * 100f) + StringTable.PercentSuffix();
                    break;
                }
                case UpdateChecker.UpdateStatus.Ready:
                {
                    sb.Draw(_pixel, bar, _creatingGreen);
                    // Rounds up and floors at 1. A countdown of 2.3 shows 3, and 0.2 or a slightly
                    // negative value shows 1, never 0.
                    int remain = Math.Max(1, (int)Math.Ceiling(_errorCountdown));
                    status = StringTable.ApplyingInPrefix() + remain + StringTable.SecondsSuffix();
                    cancelText = StringTable.ApplyNowLabel();
                    break;
                }
                // Covers Failed and any other status not listed above.
                default:
                    status = StringTable.UpdateFailedMessage();
                    cancelText = StringTable.CloseLabel();
                    break;
            }

            DrawCenteredString(sb, status, panel.Center.X, bar.Bottom + 26, _textLight, 0.95f);

            // action / close button
            if (cancelText != null)
            {
                // Sizes the button to the label width at scale 1 plus 44 pixels. The label is
                // drawn at 0.95, which leaves a little extra margin.
                int btnW = (int)_font.MeasureString(cancelText).X + 44;
                int btnH = 40;
                _cancelRect = new Rectangle(panel.Center.X - btnW / 2, panel.Bottom - btnH - 20, btnW, btnH);

                bool hot = _cancelRect.Contains(ScaledMouse.GetScaledState().Position);
                sb.Draw(_pixel, new Rectangle(_cancelRect.X - 1, _cancelRect.Y - 1, _cancelRect.Width + 2, _cancelRect.Height + 2), _accent);
                sb.Draw(_pixel, _cancelRect, hot ? new Color(74, 38, 22) : new Color(42, 24, 18));
                DrawCenteredString(sb, cancelText, _cancelRect.Center.X, _cancelRect.Center.Y, _textAccent, 0.95f);
            }
            else
            {
                // Clearing the rectangle keeps Update from reacting to clicks where no button is
                // drawn.
                _cancelRect = Rectangle.Empty;
            }
        }

        private void DrawCenteredString(SpriteBatch sb, string text, int cx, int cy, Color color, float scale)
        {
            // Centers on both axes by subtracting half the scaled size. The origin is zero, so
            // scaling grows from the computed top-left corner.
            Vector2 size = _font.MeasureString(text) * scale;
            sb.DrawString(_font, text, new Vector2(cx - size.X / 2f, cy - size.Y / 2f), color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }
    }
}
