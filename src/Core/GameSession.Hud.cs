/*
 * Draws the in-game side panel near the top-left of the screen, or hands off to DrawOverlay while
 * CanSpawnEnemies is true. DrawHud lays it out top to bottom with a running innerY cursor: the
 * background, the stage title, the stat rows queued in DrawQueue, an optional help bar, and a
 * readout for the first living boss. Each text label has cache fields, so SetLabelText runs only
 * when its source value changes. The label's Position is read as the text's measured size for
 * centring and right-alignment. Scene enter and leave hooks have empty bodies.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using EvvaBex.Bosses;
using App.Strings;
using Effects2;

namespace Core;

public partial class GameSession
{
    private void DrawHud()
    {
        // When this is true the overlay is drawn in place of the panel, and nothing below runs on
        // that call.
        if (CanSpawnEnemies())
        {
            DrawOverlay();
            return;
        }

        // With no level or player, nothing is drawn and Bounds keeps its previous value.
        if (ActiveLevel is null || LocalPlayer is null) return;

        // Styling constants
        Color panelBg = new(10, 16, 34);
        Color borderCol = new(64, 132, 222);
        Color accentCol = new(120, 205, 255);
        Color accentTextCol = new(90, 150, 220);
        Color innerPanelCol = new(16, 24, 42); // subtle inner panel tone

        // Baseline dimensions
        int panelWidth = 300;
        int padding = 18;

        // First living boss, if any
        Enemy activeWave = null;
        // The scan stops at the first boss with positive health. The loop's order is the
        // enumeration order of GetEnemies().Values.
        if (ActiveLevel != null)
        {
            foreach (var attempt in ActiveLevel.GetEnemies().Values)
            {
                if (attempt.GetIsBoss() && attempt.Health > 0)
                {
                    activeWave = attempt;
                    break;
                }
            }
        }

        // Compute an estimate for height (title + stats + boss readout)
        int baseHeight = 320;
        // A living boss adds 180 to the estimate. With padding 18 the height is 320 + 36 = 356, or
        // 536 with a boss.
        int extraIfBase = activeWave != null ? 180 : 0;
        int panelHeight = baseHeight + extraIfBase + padding * 2;

        int measuredHeight = panelHeight;
        int x = 20;
        int y = 20;

        // Background panel texture
        var bgPanelTex = textures?.GetSprite08();
        // With the texture, the height is grown so the art's borders fit around the estimate. For
        // example, 356 / 0.81 gives 439. The width then follows the art's aspect ratio scaled by
        // 0.72, clamped to 300..400. An aspect of 1 gives 439 * 0.72 = 316.
        if (bgPanelTex != null)
        {
            panelHeight = (int)(measuredHeight / (0.9f * 0.9f));
            float aspect = (float)bgPanelTex.Width / (float)bgPanelTex.Height;
            panelWidth = Math.Clamp((int)(panelHeight * aspect * 0.72f), 300, 400);
        }

        var panelRect = new Rectangle(x, y, panelWidth, panelHeight);

        // Safe content zone inside the panel art
        int borderWidth = (int)(panelWidth * 0.135f);
        // The art's borders take 13.5% of the width on each side and 9.5% of the height at top and
        // bottom. For 316 x 439 this gives an offset of 42 x 41 and a content area of 231 x 356.
        // Without a texture the content area is the whole panel.
        int borderHeight = (int)(panelHeight * 0.095f);
        var contentRect = bgPanelTex != null 
            ? new Rectangle(panelRect.X + borderWidth, panelRect.Y + borderHeight, Math.Max(0, panelWidth - (int)(panelWidth * 0.135f * 2f)), Math.Max(0, panelHeight - (int)(panelHeight * 0.19f)))
            : panelRect;

        // Bounds is set to the outer panel rectangle, not the content area.
        Bounds = panelRect;

        if (bgPanelTex != null)
        {
            spriteBatch.Draw(bgPanelTex, panelRect, Color.White);
        }
        else
        {
            // Animated glowing border effect
            float glowPulse = (float)(Math.Sin(GetElapsedTime().TotalSeconds * 2) * 0.5 + 0.5);
            // The sine is mapped from -1..1 to 0..1, so the glow alpha swings between 0.12 and
            // 0.20 about once every 3.14 seconds.
            float baseGlow = 0.12f + glowPulse * 0.08f;

            // Outer glow effect
            var glowRect = panelRect;
            // The glow layers go from largest and faintest to smallest and strongest, so each
            // inner layer is drawn over the outer ones. The main fill then covers everything but
            // the outer rims.
            glowRect.Inflate(12, 12);
            spriteBatch.Draw(pixelTexture, glowRect, borderCol * (baseGlow * 0.3f));

            var glowRect2 = panelRect;
            glowRect2.Inflate(8, 8);
            spriteBatch.Draw(pixelTexture, glowRect2, borderCol * (baseGlow * 0.5f));

            var glowRect3 = panelRect;
            glowRect3.Inflate(4, 4);
            spriteBatch.Draw(pixelTexture, glowRect3, borderCol * baseGlow);

            var glowFill = panelRect;
            glowFill.Inflate(2, 2);
            spriteBatch.Draw(pixelTexture, glowFill, borderCol * 0.7f);

            // Main panel background
            spriteBatch.Draw(pixelTexture, panelRect, panelBg * 0.97f);

            // Top highlight line
            var topHighlight = new Rectangle(panelRect.X + 2, panelRect.Y + 2, panelRect.Width - 4, 2);
            spriteBatch.Draw(pixelTexture, topHighlight, Color.White * 0.08f);

            // Left highlight
            var leftHighlight = new Rectangle(panelRect.X + 2, panelRect.Y + 2, 2, panelRect.Height - 4);
            spriteBatch.Draw(pixelTexture, leftHighlight, Color.White * 0.05f);

            // Top accent strip
            var accentStrip = new Rectangle(panelRect.X + 1, panelRect.Y + 1, panelRect.Width - 2, 4);
            spriteBatch.Draw(pixelTexture, accentStrip, accentCol * 0.25f);

            // Corner accents
            var cornerSize = 16;
            var cornerThickness = 2;
            // Top-left corner
            spriteBatch.Draw(pixelTexture, new Rectangle(panelRect.X, panelRect.Y, cornerSize, cornerThickness), accentCol * 0.9f);
            spriteBatch.Draw(pixelTexture, new Rectangle(panelRect.X, panelRect.Y, cornerThickness, cornerSize), accentCol * 0.9f);
            // These two short strokes sit just inside the top-left corner. The other three corners
            // get only the two main strokes.
            spriteBatch.Draw(pixelTexture, new Rectangle(panelRect.X + cornerSize - 4, panelRect.Y + cornerThickness, 4, cornerThickness), accentCol * 0.6f);
            spriteBatch.Draw(pixelTexture, new Rectangle(panelRect.X + cornerThickness, panelRect.Y + cornerSize - 4, cornerThickness, 4), accentCol * 0.6f);

            // Top-right corner
            spriteBatch.Draw(pixelTexture, new Rectangle(panelRect.Right - cornerSize, panelRect.Y, cornerSize, cornerThickness), accentCol * 0.9f);
            spriteBatch.Draw(pixelTexture, new Rectangle(panelRect.Right - cornerThickness, panelRect.Y, cornerThickness, cornerSize), accentCol * 0.9f);

            // Bottom-left corner
            spriteBatch.Draw(pixelTexture, new Rectangle(panelRect.X, panelRect.Bottom - cornerThickness, cornerSize, cornerThickness), accentCol * 0.9f);
            spriteBatch.Draw(pixelTexture, new Rectangle(panelRect.X, panelRect.Bottom - cornerSize, cornerThickness, cornerSize), accentCol * 0.9f);

            // Bottom-right corner
            spriteBatch.Draw(pixelTexture, new Rectangle(panelRect.Right - cornerSize, panelRect.Bottom - cornerThickness, cornerSize, cornerThickness), accentCol * 0.9f);
            spriteBatch.Draw(pixelTexture, new Rectangle(panelRect.Right - cornerThickness, panelRect.Bottom - cornerSize, cornerThickness, cornerSize), accentCol * 0.9f);
        }

        // Inner panel content area
        int innerX = bgPanelTex != null ? contentRect.X : x + padding;
        int innerY = bgPanelTex != null ? contentRect.Y : y + padding;
        int innerWidth = bgPanelTex != null ? contentRect.Width : panelWidth - padding * 2;

        // Subtle inner panel border area
        var innerPanelRect = new Rectangle(innerX - 8, innerY - 6, innerWidth + 16, baseHeight);
        // The inner backing uses baseHeight (320) as its height, whether or not the boss readout
        // adds space below it.
        spriteBatch.Draw(pixelTexture, innerPanelRect, innerPanelCol * 0.7f);
        var innerBorder = innerPanelRect;
        innerBorder.Inflate(-1, -1);
        spriteBatch.Draw(pixelTexture, new Rectangle(innerBorder.X, innerBorder.Y, innerBorder.Width, 1), borderCol * 0.3f);
        spriteBatch.Draw(pixelTexture, new Rectangle(innerBorder.X, innerBorder.Bottom - 1, innerBorder.Width, 1), borderCol * 0.2f);

        // Title with improved styling
        if (CacheKeyA != stage || stageLabel.Text is null)
        {
            // The title string is rebuilt only when stage changes, or the first time when the
            // label has no text yet.
            CacheKeyA = stage;
            SetLabelText(ref stageLabel, $"{StringTable.FF()}{stage}{StringTable.Ff()}");
        }
        var title = stageLabel.Text;
        var titleMeasured = stageLabel.Position;
        float titleScale = 1f;
        float titleWidth = titleMeasured.X * titleScale;
        // titleWidth comes from the label's stored Position, read as the text's measured size. The
        // title is centred on the content zone's midpoint.
        float titleCenterX = innerX + innerWidth / 2f;
        // Title centered within the content zone
        var titlePos = new Vector2(titleCenterX - titleWidth / 2f, innerY);

        // Draw stylistic borders around title area
        int dividerMargin = 16;
        // Each divider fills the space beside the title less a 16px margin. With innerWidth 264
        // and a 100px title, (264 - 100) / 2 - 16 = 66.
        int dividerWidth = (int)((innerWidth - titleWidth) / 2f - dividerMargin);
        int dividerY = innerY + (int)(titleMeasured.Y * titleScale / 2f);

        // Left divider
        spriteBatch.Draw(pixelTexture, new Rectangle(innerX, dividerY, dividerWidth, 2), accentCol * 0.4f);
        spriteBatch.Draw(pixelTexture, new Rectangle(innerX, dividerY + 4, dividerWidth / 2, 1), accentCol * 0.2f);

        // Right divider
        spriteBatch.Draw(pixelTexture, new Rectangle((int)(titlePos.X + titleWidth + 8), dividerY, dividerWidth, 2), accentCol * 0.4f);
        spriteBatch.Draw(pixelTexture, new Rectangle((int)(titlePos.X + titleWidth + 8 + dividerWidth / 2), dividerY + 4, dividerWidth / 2, 1), accentCol * 0.2f);

        // Title text with multiple shadow layers for depth
        spriteBatch.DrawString(Font, title, titlePos + new Vector2(2, 2), Color.Black * 0.6f, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
        spriteBatch.DrawString(Font, title, titlePos + Vector2.One, accentTextCol * 0.5f, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
        spriteBatch.DrawString(Font, title, titlePos, accentCol, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);

        // The cursor moves past the title height plus a 16px gap before the stat rows begin.
        innerY += (int)(titleMeasured.Y * titleScale) + 16;

        // Stat entries - using scaled icon textures
        var iconSize = new Vector2(24, 24);
        float rowH = 30f; // Fixed row height
        float numScale = 0.9f;

        // Build the sample lines to measure and display
        if (CacheKeyB != LocalPlayer.Gold || killLabel.Text is null)
        {
            CacheKeyB = LocalPlayer.Gold;
            SetLabelText(ref killLabel, LocalPlayer.Gold.ToString(StringTable.DO()));
        }
        // This becomes -1 when HasActiveLayout() and CanDamage are true and IsBossTurn is false;
        // otherwise it is ActionLimit. At -1 the label shows ScoreValue alone, and otherwise it
        // shows "score, separator, limit". CacheKeyD tracks this value so that switching between
        // the two forms rebuilds the text even if ScoreValue is unchanged.
        var resolvedLiveConnections = HasActiveLayout() && this.CanDamage && !this.IsBossTurn ? -1 : this.ActionLimit;
        if (CacheKeyC != ScoreValue || CacheKeyD != resolvedLiveConnections || chargeLabel.Text is null)
        {
            CacheKeyC = ScoreValue;
            CacheKeyD = resolvedLiveConnections;
            SetLabelText(ref chargeLabel, resolvedLiveConnections >= 0 ? $"{ScoreValue}{StringTable.cp()}{ActionLimit}" : $"{ScoreValue}");
        }
        if (CacheStampA != ActiveLevel.baseHealth || goldLabel.Text is null)
        {
            CacheStampA = ActiveLevel.baseHealth;
            SetLabelText(ref goldLabel, ActiveLevel.baseHealth.ToString(StringTable.DO()));
        }
        if (CacheStampB != ActiveLevel.baseDamage || scoreLabel.Text is null)
        {
            CacheStampB = ActiveLevel.baseDamage;
            SetLabelText(ref scoreLabel, $"{ActiveLevel.baseDamage}");
        }
        if (CacheScale != DifficultyScale || timeLabel.Text is null)
        {
            CacheScale = DifficultyScale;
            SetLabelText(ref timeLabel, $"{DifficultyScale.ToString(StringTable.FG())}{StringTable.Fg()}");
        }
        if (CacheKeyE != (int)ActiveLevel.element || stateLabel.Text is null)
        {
            CacheKeyE = (int)ActiveLevel.element;
            SetLabelText(ref stateLabel, LocalizeBiomeName(ActiveLevel.element));
        }

        // Compile entries
        DrawQueue.Clear();
        DrawQueue.Add((textures.GetSprite40(), StringTable.FA(), killLabel.Text, new Color(255, 215, 0), killLabel.Position));
        DrawQueue.Add((textures.GetSprite15(), StringTable.FH(), chargeLabel.Text, Color.White, chargeLabel.Position));
        DrawQueue.Add((textures.GetTexture28(), StringTable.Fh(), goldLabel.Text, new Color(100, 255, 100), goldLabel.Position));
        DrawQueue.Add((textures.GetTexture272(), StringTable.Em(), scoreLabel.Text, new Color(255, 120, 120), scoreLabel.Position));
        DrawQueue.Add((textures.GetTexture292(), StringTable.FI(), timeLabel.Text, new Color(135, 206, 250), timeLabel.Position));
        // The last fixed row is coloured by the level's element through KeyColor.
        DrawQueue.Add((textures.GetTexture26(), StringTable.Fi(), stateLabel.Text, ActiveLevel.KeyColor(ActiveLevel.element), stateLabel.Position));

        // Progress row
        if (ActiveLevel.extraDamage > 0)
        {
            if (CacheStampC != ActiveLevel.extraDamage || xpLabel.Text is null)
            {
                CacheStampC = ActiveLevel.extraDamage;
                float progress = (float)ActiveLevel.extraDamage / (ActiveLevel.extraDamage + 100) * 100f;
                SetLabelText(ref xpLabel, $"{ActiveLevel.extraDamage}{StringTable.FJ()}{progress.ToString(StringTable.DX())}{StringTable.Fj()}");
            }
            DrawQueue.Add((textures.GetSprite09(), StringTable.EM(), xpLabel.Text, Color.SandyBrown, xpLabel.Position));
        }

        // Modifier row
        if (IsNoDialog() || IsTransitionActive())
        {
            if (Difficulty != null)
            {
                string modDesc = Difficulty.FontName;
                if (lastTitle != modDesc || titleLabel.Text is null)
                {
                    lastTitle = modDesc;
                    // The first matching prefix picks the colour, so the order of the checks
                    // matters if prefixes overlap. Text matching none of them is white. The colour
                    // is stored in titleColor, so it is recomputed only with the text.
                    titleColor = modDesc.StartsWith(StringTable.FK()) ? Color.Gold :
                               modDesc.StartsWith(StringTable.Fk()) ? Color.Crimson :
                               modDesc.StartsWith(StringTable.FL()) ? Color.MediumPurple :
                               modDesc.StartsWith(StringTable.Fl()) ? Color.Red :
                               modDesc.StartsWith(StringTable.FM()) ? Color.Orange :
                               modDesc.StartsWith(StringTable.Fm()) ? Color.LimeGreen :
                               Color.White;
                    SetLabelText(ref titleLabel, modDesc);
                }
                DrawQueue.Add((textures.GetTexture292(), StringTable.FN(), titleLabel.Text, titleColor, titleLabel.Position));
            }
        }

        // Render rows
        int rowIndex = 0;
        // Each row takes a fixed 30px, so n queued rows move the cursor down 30 * n.
        foreach (var (tex, lab, val, col, valueMeasured) in DrawQueue)
        {
            var rowRect = new Rectangle(innerX - 4, innerY - 2, innerWidth + 8, (int)rowH - 2);

            // Subtle separator/highlight on alternate rows
            if (rowIndex % 2 == 0)
            {
                spriteBatch.Draw(pixelTexture, rowRect, Color.White * 0.03f);
            }

            // A null icon leaves out both the tinted backing square and the icon. The label still
            // starts at the same x, so text columns line up.
            if (tex != null)
            {
                var iconRect = new Rectangle(innerX - 2, innerY - 2, (int)iconSize.X + 4, (int)iconSize.Y + 4);
                spriteBatch.Draw(pixelTexture, iconRect, col * 0.15f);
                spriteBatch.Draw(tex, new Rectangle(innerX, innerY, (int)iconSize.X, (int)iconSize.Y), Color.White);
            }

            // Label on left
            var labelText = lab;
            var labelPos = new Vector2(innerX + iconSize.X + 10, innerY + 2);
            spriteBatch.DrawString(Font, labelText, labelPos, new Color(180, 180, 200), 0f, Vector2.Zero, numScale, SpriteEffects.None, 0f);

            // Value right aligned within scaled contained width
            var valMeasured = valueMeasured * numScale;
            var valPos = new Vector2(innerX + innerWidth - valMeasured.X - 8, innerY + 2);
            spriteBatch.DrawString(Font, val, valPos + Vector2.One, Color.Black * 0.5f, 0f, Vector2.Zero, numScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(Font, val, valPos, col, 0f, Vector2.Zero, numScale, SpriteEffects.None, 0f);

            innerY += (int)rowH;
            rowIndex++;
        }

        // Feedback bar
        if (CacheKeyF != (int)ActiveLevel.element)
        {
            CacheKeyF = (int)ActiveLevel.element;
            helpText = ActiveLevel.KeyLabel(ActiveLevel.element);
            helpSize = string.IsNullOrEmpty(helpText) ? Vector2.Zero : Font.MeasureString(helpText);
        }
        var msg = helpText;
        // The bar is skipped for empty text and for text equal to StringTable.Fn().
        if (!string.IsNullOrEmpty(msg) && msg != StringTable.Fn())
        {
            innerY += 6;

            float feedbackScale = 0.75f;
            // helpSize was measured at scale 1 and is scaled to the 0.75 draw scale for the bar's
            // height and the cursor advance.
            var msgSize = helpSize * feedbackScale;
            var feedbackRect = new Rectangle(innerX - 4, innerY - 4, innerWidth + 8, (int)msgSize.Y + 10);
            spriteBatch.Draw(pixelTexture, feedbackRect, accentTextCol * 0.1f);

            spriteBatch.Draw(pixelTexture, new Rectangle(feedbackRect.X, feedbackRect.Y, 3, feedbackRect.Height), accentCol * 0.5f);
            spriteBatch.DrawString(Font, msg, new Vector2(innerX + 6, innerY), Color.Goldenrod, 0f, Vector2.Zero, feedbackScale, SpriteEffects.None, 0f);
            innerY += (int)msgSize.Y + 16;
        }

        // Boss Readout
        if (activeWave != null && activeWave.GetStatus() != null)
        {
            innerY += 10;
            var sepRect = new Rectangle(innerX, innerY, innerWidth, 2);
            spriteBatch.Draw(pixelTexture, sepRect, accentCol * 0.3f);
            innerY += 12;

            var bossLabel = StringTable.FO();
            float bossLabelScale = 0.9f;
            // The header's size is measured on the first call that reaches here and reused after
            // that.
            if (!footerMeasured)
            {
                footerSize = Font.MeasureString(bossLabel);
                footerMeasured = true;
            }
            var bossLabelSize = footerSize * bossLabelScale;
            float bossLabelX = innerX + (innerWidth - bossLabelSize.X) / 2f;
            spriteBatch.DrawString(Font, bossLabel, new Vector2(bossLabelX + 1, innerY + 1), Color.Black * 0.5f, 0f, Vector2.Zero, bossLabelScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(Font, bossLabel, new Vector2(bossLabelX, innerY), Color.OrangeRed, 0f, Vector2.Zero, bossLabelScale, SpriteEffects.None, 0f);
            innerY += (int)bossLabelSize.Y + 8;

            // The name, colour and measured size are cached by boss type. A type outside the four
            // listed uses StringTable.Fq() and white.
            if (CacheKeyG != (int)activeWave.GetBossType() || bossName == null)
            {
                CacheKeyG = (int)activeWave.GetBossType();
                bossName = activeWave.GetBossType() switch
                {
                    EvvaBex.Bosses.BossType.Golem => StringTable.Fo(),
                    EvvaBex.Bosses.BossType.Crystal => StringTable.FP(),
                    EvvaBex.Bosses.BossType.Stone => StringTable.Fp(),
                    EvvaBex.Bosses.BossType.Tree => StringTable.FQ(),
                    _ => StringTable.Fq()
                };
                bossNameColor = activeWave.GetBossType() switch
                {
                    EvvaBex.Bosses.BossType.Golem => new Color(255, 180, 80),
                    EvvaBex.Bosses.BossType.Crystal => new Color(180, 100, 255),
                    EvvaBex.Bosses.BossType.Stone => new Color(160, 160, 160),
                    EvvaBex.Bosses.BossType.Tree => new Color(34, 180, 34),
                    _ => Color.White
                };
                bossNameSize = Font.MeasureString(bossName);
            }
            var bossType = bossName;
            var bossColor = bossNameColor;
            float bossTypeScale = 0.85f;
            var typeSize = bossNameSize * bossTypeScale;
            spriteBatch.DrawString(Font, bossType, new Vector2(innerX, innerY), bossColor, 0f, Vector2.Zero, bossTypeScale, SpriteEffects.None, 0f);
            innerY += (int)typeSize.Y + 4;

            // Everything below in the readout needs a non-null attack from the boss status.
            // Without one, only the header and type name are drawn.
            var bossBoss = activeWave.GetStatus().GetAttack();
            if (bossBoss != null)
            {
                // Name Row with sub-bar backing
                var nameBarRect = new Rectangle(innerX - 4, innerY - 2, innerWidth + 8, 24);
                spriteBatch.Draw(pixelTexture, nameBarRect, bossBoss.Tint * 0.15f);
                spriteBatch.Draw(pixelTexture, new Rectangle(nameBarRect.X, nameBarRect.Y, 3, nameBarRect.Height), bossBoss.Tint * 0.6f);

                // When the attack object differs from lastBoss, the subtitle is rebuilt and
                // WrapText runs on its description. The width is the content width less 8, at
                // scale 0.6.
                if (lastBoss != bossBoss)
                {
                    lastBoss = bossBoss;
                    bossSubtitle = $"{StringTable.FR()}{bossBoss.Name}";
                    WrapText(bossBoss.Description, innerWidth - 8, 0.6f);
                }
                var nameStr = bossSubtitle;
                float nameScale = 0.75f;
                spriteBatch.DrawString(Font, nameStr, new Vector2(innerX + 6, innerY + 2), bossBoss.Tint, 0f, Vector2.Zero, nameScale, SpriteEffects.None, 0f);
                innerY += 28;

                // Health Bar
                int barHeight = 12;
                int barWidth = innerWidth - 8;
                var barBgRect = new Rectangle(innerX, innerY, barWidth, barHeight);
                // Draw layered double-bar backing for aesthetic polish
                spriteBatch.Draw(pixelTexture, barBgRect, Color.Black * 0.6f);

                // The bar fill is charge over max charge. For example, 30 of 120 gives 0.25, so a
                // 256px bar fills 64px. The colour at that ratio is a quarter of the way from the
                // blue toward the purple.
                float healthRatio = activeWave.GetStatus().GetCharge() / activeWave.GetStatus().GetMaxCharge();
                int fillWidth = (int)(barWidth * healthRatio);
                var bossFillRect = new Rectangle(innerX, innerY, fillWidth, barHeight);

                // Color shifts from blue to purple with remaining health
                var fillColor = Color.Lerp(new Color(50, 100, 200), new Color(150, 50, 255), healthRatio);

                // Draw bar fill
                spriteBatch.Draw(pixelTexture, bossFillRect, fillColor);

                // Health Text inside bar
                int displayCur = (int)activeWave.GetStatus().GetCharge();
                int displayMax = (int)activeWave.GetStatus().GetMaxCharge();
                // The "current, separator, max" text is rebuilt only when either whole-number
                // value changes.
                if (CacheKeyH != displayCur || CacheKeyI != displayMax || barLabel.Text is null)
                {
                    CacheKeyH = displayCur;
                    CacheKeyI = displayMax;
                    SetLabelText(ref barLabel, $"{displayCur}{StringTable.cp()}{displayMax}");
                }
                var healthStr = barLabel.Text;
                float healthStrScale = 0.6f;
                var healthStrSize = barLabel.Position * healthStrScale;
                // The scaled text size centres the text both ways inside the 12px bar.
                var healthStrPos = new Vector2(innerX + (barWidth - healthStrSize.X) / 2f, innerY + (barHeight - healthStrSize.Y) / 2f);
                spriteBatch.DrawString(Font, healthStr, healthStrPos, Color.White, 0f, Vector2.Zero, healthStrScale, SpriteEffects.None, 0f);

                innerY += barHeight + 8;

                // Boss description
                if (!string.IsNullOrEmpty(bossBoss.Description))
                {
                    float descScale = 0.6f;
                    // Labels and LabelIds are read as parallel lists of line text and line height.
                    // The cursor moves down by each line's stored height.
                    var wrappedLines = Labels;
                    var lineHeights = LabelIds;

                    for (int i = 0; i < wrappedLines.Count; i++)
                    {
                        var lineStr = wrappedLines[i];
                        var lineHeight = lineHeights[i];
                        var linePos = new Vector2(innerX, innerY);
                        spriteBatch.DrawString(Font, lineStr, linePos, Color.LightGray * 0.9f, 0f, Vector2.Zero, descScale, SpriteEffects.None, 0f);
                        innerY += lineHeight;
                    }
                }
            }
        }

        // Layout corner bracket
        if (bgPanelTex is null)
        {
            spriteBatch.Draw(pixelTexture, new Rectangle(panelRect.X, panelRect.Bottom - 2, 16, 2), accentCol * 0.8f);
            spriteBatch.Draw(pixelTexture, new Rectangle(panelRect.X, panelRect.Bottom - 16, 2, 16), accentCol * 0.8f);

            spriteBatch.Draw(pixelTexture, new Rectangle(panelRect.Right - 16, panelRect.Bottom - 2, 16, 2), accentCol * 0.8f);
            spriteBatch.Draw(pixelTexture, new Rectangle(panelRect.Right - 2, panelRect.Bottom - 16, 2, 16), accentCol * 0.8f);
        }
    }

    /// <summary>
    /// The body is empty, so calling it has no effect.
    /// </summary>
    private void OnEnterScene()
    {
    }

    /// <summary>
    /// The body is empty, like OnEnterScene.
    /// </summary>
    private void OnLeaveScene()
    {
    }
}
