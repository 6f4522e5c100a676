/*
 * Draws the animated menu screen for the game session and moves items between the local player and
 * a pending entity's slots. DrawSlotCards slides each card in after a staggered delay based on
 * revealTime. Its hover effects come from each card's own hover progress, and it spawns smoke
 * particles on clicks and at random. DrawPortrait, DrawSelectedSlot, DrawBackground and
 * DrawMessage issue draws into a spriteBatch that the caller must already have begun, while
 * DrawPanel begins its own batch into a blur render target. HandleRightClick and HandleLeftRelease
 * compare the scaled mouse with PreviousMouse to detect button edges, change the item lists, tell
 * ActiveDialog and refresh the board.
 */
using System;
using App.Rendering;
using App.Strings;
using Effects2;
using Hud;
using Items;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Core
{
    public partial class GameSession : Game
    {
        /// <summary>
        /// Draws every card in Embers, animated by revealTime, Time and each card's hover progress,
        /// and keeps the previous left-button state in wasLeftDown so a click registers on one
        /// frame only. If there are no cards, the method returns before wasLeftDown is written.
        /// </summary>
        private void DrawSlotCards()
        {
            if (Embers == null || Embers.Count == 0) return;
            var bgBase = new Color(16, 11, 13);
            var bgBorder = new Color(42, 24, 18);
            var emberColor = new Color(205, 95, 35);
            var highlightColor = new Color(255, 200, 100);
            var titleTextColor = new Color(225, 210, 185);
            var borderColor = new Color(85, 62, 95);
            var borderHover = new Color(255, 125, 45);

            var mouse = ScaledMouse.GetScaledState();
            bool isMouseDown = mouse.LeftButton == ButtonState.Pressed;
            // True only on the frame the left button goes from released to pressed, because
            // wasLeftDown holds the state from the previous call (set at the end of this method).
            bool clickPulse = isMouseDown && !wasLeftDown;

            // Painel de fundo luxuoso com gradiente escuro que envolve os botões
            if (Embers.Count > 0)
            {
                // The panel is sized from the first and last card only. It takes X and width from
                // the first card and spans vertically from the first card's top to the last card's
                // bottom, padded 30px on every side.
                var first = Embers[0];
                var last = Embers[Embers.Count - 1];
                int panelPad = 30;
                var panelRect = new Rectangle((int)first.GetPosition().X - panelPad, (int)first.GetPosition().Y - panelPad, 
                    first.width + panelPad * 2, (int)(last.GetPosition().Y - first.GetPosition().Y) + last.height + panelPad * 2);
                
                // Desenhar gradiente de fundo escuro e acolhedor
                for (int i = 0; i < 12; i++)
                {
                    // t runs 0..1 over 12 horizontal slices. centerGlow peaks in the middle, so
                    // alpha goes from 0.22 at the top and bottom slices to about 0.47 at slices 5
                    // and 6 (t≈0.45, centerGlow≈0.91).
                    float t = i / 11.0f;
                    float centerGlow = 1.0f - Math.Abs(t - 0.5f) * 2f;
                    float alpha = 0.22f + centerGlow * 0.28f;
                    // The extra pixel of height covers gaps left by the integer division of the
                    // panel height into 12 slices.
                    var slice = new Rectangle(panelRect.X, panelRect.Y + (i * panelRect.Height / 12), panelRect.Width, (panelRect.Height / 12) + 1);
                    spriteBatch.Draw(pixelTexture, slice, new Color(8, 5, 9) * alpha);
                }
                
                // Borda superior e inferior do painel com efeito "brasa viva"
                float emberPulse = 0.35f + 0.15f * (float)Math.Sin(Time * 1.7f);
                // Top and bottom edges are inset 8px and pulse between 0.2 and 0.5 opacity. The
                // side edges below stay at a fixed 0.15.
                spriteBatch.Draw(pixelTexture, new Rectangle(panelRect.X + 8, panelRect.Y, panelRect.Width - 16, 1), emberColor * emberPulse);
                spriteBatch.Draw(pixelTexture, new Rectangle(panelRect.X + 8, panelRect.Bottom, panelRect.Width - 16, 1), emberColor * emberPulse);
                spriteBatch.Draw(pixelTexture, new Rectangle(panelRect.X, panelRect.Y + 8, 1, panelRect.Height - 16), emberColor * 0.15f);
                spriteBatch.Draw(pixelTexture, new Rectangle(panelRect.Right - 1, panelRect.Y + 8, 1, panelRect.Height - 16), emberColor * 0.15f);
            }

            int btnIndex = 0;
            foreach (var t in this.Embers)
            {
                // Each card starts 0.07s after the previous one and takes 0.35s to appear. For
                // card 2 with revealTime 0.3: delay 0.14, xTime = 0.16/0.35 ≈ 0.46.
                float delay = btnIndex * 0.07f;
                float xTime = MathHelper.Clamp((this.revealTime - delay) / 0.35f, 0f, 1f);
                
                // Enquanto não aparecer (delay), pula
                if (xTime <= 0f) { btnIndex++; continue; }
                
                // Suavizar deslizamento com um ease-out quadrático
                float ease = 1f - (1f - xTime) * (1f - xTime);
                // With xTime ≈ 0.46, ease ≈ 1 - 0.54² ≈ 0.71, giving offset (int)(0.29 × -70) =
                // -20px. The offset reaches 0 once the card is fully revealed.
                int slideOffset = (int)((1f - ease) * -70f); // Desliza 70px da esquerda para a direita
                
                // Hover visuals use the card's own progress value (0..1), not isHovered. isHovered
                // below only triggers click smoke.
                float hoverScale = t.GetHoverProgress();
                Rectangle rect = new Rectangle((int)t.GetPosition().X + slideOffset, (int)t.GetPosition().Y, t.width, t.height);

                // The hit test uses the slid position before the hover inflation is applied.
                bool isHovered = rect.Contains(mouse.Position);
                // At full hover the card grows 3px on each side.
                int scaleExtra = (int)(3f * hoverScale);
                rect.Inflate(scaleExtra, scaleExtra);

                // Fontes de partículas de fumaça animadas nas cliques
                if (clickPulse && isHovered)
                {
                    float relX = rect.Center.X;
                    float relY = rect.Center.Y;
                    // A click on a card bursts 20 smoke particles from its center in the hover
                    // border color.
                    this.GetParticleSystem().SpawnMenuSmoke(
                        new Vector2(relX, relY), 
                        20, 
                        borderHover * 0.85f, 
                        1.5f, 
                        1.4f
                    );
                }

                // Pulso de energia no hover e animação idle com efeito de flama/flicker
                float smoothPulse = (float)Math.Sin(Time * 5f) * 0.5f + 0.5f;
                // Both pulses are the same sine of Time, mapped to 0..1.
                float idleFlame = (float)Math.Sin(Time * 5f) * 0.5f + 0.5f;

                // Sombra suave na base do botão para dar profundidade
                Rectangle shadowRect = rect;
                // The shadow sits 4px lower and 1px wider than the card, and fades in with ease.
                shadowRect.Offset(0, 4);
                shadowRect.Inflate(1, 1);
                spriteBatch.Draw(pixelTexture, shadowRect, Color.Black * (0.45f * ease));

                // Aura externa brilhante de energia tipo chama/vela
                if (hoverScale > 0.02f && glowTexture != null)
                {
                    // The outer aura is 1.3–1.42× the card's width and 3.4–3.9× its height,
                    // centered on the card. The inner core below is 1.1× by 2.3× and blended
                    // toward white.
                    Color glow = Color.Lerp(emberColor, highlightColor, 0.4f + 0.4f * idleFlame);
                    Vector2 center = new Vector2(rect.Center.X, rect.Center.Y);
                    float glowW = rect.Width * (1.3f + 0.12f * idleFlame);
                    float glowH = rect.Height * (3.4f + 0.5f * idleFlame);
                    spriteBatch.Draw(glowTexture, new Rectangle((int)(center.X - glowW / 2), (int)(center.Y - glowH / 2), (int)glowW, (int)glowH), 
                        glow * (hoverScale * 0.6f));
                    
                    // Inner core glow
                    spriteBatch.Draw(glowTexture, new Rectangle((int)(center.X - rect.Width * 0.55f), (int)(center.Y - rect.Height * 1.15f), (int)(rect.Width * 1.1f), (int)(rect.Height * 2.3f)),
                        Color.Lerp(glow, Color.White, 0.35f) * (hoverScale * 0.38f));
                }

                // Brilho externo glow no deslocamento de hover original
                if (hoverScale > 0.02f)
                {
                    Rectangle outerGlow = rect;
                    // A flat ember tint grows from 5px to 9px beyond the card as hover reaches 1.
                    outerGlow.Inflate(5 + (int)(4 * hoverScale), 5 + (int)(4 * hoverScale));
                    Color borderGlowColor = emberColor * (hoverScale * (0.14f + smoothPulse * 0.08f));
                    spriteBatch.Draw(pixelTexture, outerGlow, borderGlowColor);
                }
                if (hoverScale > 0.02f)
                {
                    Color accentGlow = Color.Lerp(emberColor, highlightColor, smoothPulse);
                    // Three layers, inflated by 8, 6 and 4px, are drawn from largest to smallest
                    // with alpha divided by g. The overlap makes the halo brighter toward the
                    // card.
                    for (int g = 3; g >= 1; g--)
                    {
                        Rectangle glowR = rect;
                        glowR.Inflate(2 + g * 2, 2 + g * 2);
                        spriteBatch.Draw(pixelTexture, glowR, accentGlow * (hoverScale * 0.11f / g));
                    }
                }
                
                // Borda pulsante animada dinâmica (flickering flame effect)
                Rectangle borderR = rect;
                // The border is a filled rectangle 2px larger than the card. The background drawn
                // next covers its middle, leaving a 2px frame.
                borderR.Inflate(2, 2);
                var currentBorder = Color.Lerp(borderColor, Color.Lerp(emberColor, highlightColor, 0.5f * idleFlame), hoverScale);
                spriteBatch.Draw(pixelTexture, borderR, currentBorder * ((0.45f + hoverScale * 0.55f) * ease));
                
                // Fundo principal
                var currentBg = Color.Lerp(bgBase, bgBorder, hoverScale);
                // Background opacity follows ease, so the card fades in as it slides.
                spriteBatch.Draw(pixelTexture, rect, currentBg * ease);

                // Profundidade luxuosa: Highlight interno no topo e sombra no fundo
                // Biselado interno ("Inner Bevel")
                Rectangle topHighlight = new Rectangle(rect.X + 1, rect.Y + 1, rect.Width - 2, rect.Height / 3);
                // A faint highlight covers the top third inside a 1px inset, and a darker band
                // covers the bottom quarter.
                spriteBatch.Draw(pixelTexture, topHighlight, Color.Lerp(Color.White, highlightColor, hoverScale) * 0.05f);
                
                Rectangle bottomShadow = new Rectangle(rect.X + 1, rect.Bottom - rect.Height / 4, rect.Width - 2, rect.Height / 4);
                spriteBatch.Draw(pixelTexture, bottomShadow, Color.Black * 0.25f);

                // Cantoneiras decorativas nos quatro cantos
                int cornerLen = 8;
                // Each corner gets an L-shaped bracket of two 8×2 bars.
                int thickness = 2;
                var cornerColor = Color.Lerp(borderColor, highlightColor, hoverScale);
                
                // Canto superior esquerdo
                spriteBatch.Draw(pixelTexture, new Rectangle(rect.X, rect.Y, cornerLen, thickness), cornerColor);
                spriteBatch.Draw(pixelTexture, new Rectangle(rect.X, rect.Y, thickness, cornerLen), cornerColor);
                
                // Canto superior direito
                spriteBatch.Draw(pixelTexture, new Rectangle(rect.Right - cornerLen, rect.Y, cornerLen, thickness), cornerColor);
                spriteBatch.Draw(pixelTexture, new Rectangle(rect.Right - thickness, rect.Y, thickness, cornerLen), cornerColor);
                
                // Cantos inferiores
                spriteBatch.Draw(pixelTexture, new Rectangle(rect.X, rect.Bottom - thickness, cornerLen, thickness), cornerColor);
                spriteBatch.Draw(pixelTexture, new Rectangle(rect.X, rect.Bottom - cornerLen, thickness, cornerLen), cornerColor);
                
                spriteBatch.Draw(pixelTexture, new Rectangle(rect.Right - cornerLen, rect.Bottom - thickness, cornerLen, thickness), cornerColor);
                spriteBatch.Draw(pixelTexture, new Rectangle(rect.Right - thickness, rect.Bottom - cornerLen, thickness, cornerLen), cornerColor);

                // Detalhes no cantos com gradiente premium (pontinhos premium mais visíveis)
                if (hoverScale > 0.02f && glowTexture != null)
                {
                    // Glow dots grow from 9 to 18px in radius and are centered exactly on the four
                    // corner points, so they spill outside the card.
                    int cornerDotSize = 9 + (int)(9 * hoverScale);
                    Color cornerColor2 = Color.Lerp(highlightColor, Color.White, 0.3f) * (hoverScale * (0.45f + 0.3f * idleFlame));
                    foreach (var corner in new[] {
                        new Point(rect.X, rect.Y),
                        new Point(rect.Right, rect.Y),
                        new Point(rect.X, rect.Bottom),
                        new Point(rect.Right, rect.Bottom)
                    })
                    {
                        spriteBatch.Draw(glowTexture, new Rectangle(corner.X - cornerDotSize, corner.Y - cornerDotSize, cornerDotSize * 2, cornerDotSize * 2), cornerColor2);
                    }
                }

                // Shimmer: feixe de luz deslizando na diagonal sobre o botão
                if (hoverScale > 0.05f)
                {
                    // Each sweep cycle is 1.6 phase units, about 2.13s at 0.75 units per second.
                    // The beam moves during the first unit (about 1.33s) and is hidden for the
                    // rest. Adding 0.31 per card staggers the sweeps down the stack.
                    float sweepPhase = (Time * 0.75f + btnIndex * 0.31f) % 1.6f;
                    if (sweepPhase < 1f)
                    {
                        // The beam is at least 28px wide, e.g. 50px for a 300px card. It travels
                        // from one beam width left of the card to one beam width past its right
                        // edge.
                        int beamWidth = Math.Max(28, rect.Width / 6);
                        int x = rect.X - beamWidth + (int)((rect.Width + beamWidth * 2) * sweepPhase);
                        var beamColor = Color.Lerp(highlightColor, Color.White, 0.5f);
                        // The beam is drawn as 3px strips, and strips outside the card's inner
                        // area are skipped. edge is a triangle falloff: 0 at the beam's edges and
                        // 1 at its center.
                        for (int px = 0; px < beamWidth; px += 3)
                        {
                            int xp = x + px;
                            if (xp < rect.X + 2 || xp > rect.Right - 5) continue;
                            float edge = 1f - Math.Abs(px - beamWidth / 2f) / (beamWidth / 2f);
                            spriteBatch.Draw(pixelTexture, new Rectangle(xp, rect.Y + 2, 3, rect.Height - 4), beamColor * (hoverScale * 0.15f * edge));
                        }
                    }
                }

                // Indicador chama à esquerda
                int barHeight = (int)(rect.Height * (0.35f + 0.45f * hoverScale));
                Rectangle indicator = new Rectangle(rect.X, rect.Center.Y - barHeight / 2, 3, barHeight);
                spriteBatch.Draw(pixelTexture, indicator, Color.Lerp(borderColor, highlightColor, hoverScale) * ((0.5f + hoverScale * 0.5f) * ease));
                
                // Ponto de chama/brilho pulsante ao lado do indicador
                if (hoverScale > 0.02f)
                {
                    int flameSize = 5 + (int)(4 * hoverScale);
                    // The flame dot grows from 5 to 9px and slides from 24px to 14px inside the
                    // left edge as hover rises.
                    int iconOffset = 14 + (int)((1f - hoverScale) * 10f);
                    var flameColor = highlightColor * (hoverScale * (0.65f + idleFlame * 0.25f));
                    spriteBatch.Draw(pixelTexture, new Rectangle(rect.X + iconOffset, rect.Center.Y - flameSize / 2, flameSize, flameSize), flameColor);
                }
                
                // Linha de destaque inferior pulsante (aparece no hover)
                if (hoverScale > 0.02f)
                {
                    // The underline starts 24px in and grows to the right until it stops 24px
                    // short of the right edge at full hover.
                    int lineW = (int)((rect.Width - 48) * hoverScale);
                    Rectangle underLine = new Rectangle(rect.X + 24, rect.Bottom - 7, lineW, 2);
                    spriteBatch.Draw(pixelTexture, underLine, Color.Lerp(emberColor, highlightColor, idleFlame) * (hoverScale * 0.85f));
                }

                // Texto principal com sombra relevante (legibilidade premium)
                if (this.Font != null && !string.IsNullOrEmpty(t.label))
                {
                    Vector2 measure = this.Font.MeasureString(t.label);
                    int textPadLeft = 34;
                    // The label is scaled to fit between the 34px left pad and a 16px right
                    // margin, capped at 1.15. Math.Max avoids dividing by zero for an empty
                    // measurement. Example: a width of 300 and a measured width of 200 give
                    // 250/200 = 1.25, which is capped at 1.15.
                    float textScale = Math.Min(1.15f, (rect.Width - textPadLeft - 16) / Math.Max(1f, measure.X));
                    Vector2 textDrawSize = measure * textScale;
                    // The text moves 8px right at full hover and is centered vertically using its
                    // scaled height.
                    Vector2 textPos = new Vector2(rect.X + textPadLeft + 8f * hoverScale, rect.Y + (rect.Height - textDrawSize.Y) / 2f);
                    
                    spriteBatch.DrawString(this.Font, t.label, textPos + new Vector2(1f, 2f), Color.Black * (0.7f * ease), 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
                    if (hoverScale > 0.02f)
                    {
                        var textGlowColor = highlightColor * (hoverScale * (0.3f + 0.12f * idleFlame) * ease);
                        // Four copies offset 2px in each direction, drawn before the main text,
                        // form a glow outline behind it.
                        spriteBatch.DrawString(this.Font, t.label, textPos + new Vector2(-2f, 0f), textGlowColor, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
                        spriteBatch.DrawString(this.Font, t.label, textPos + new Vector2(2f, 0f), textGlowColor, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
                        spriteBatch.DrawString(this.Font, t.label, textPos + new Vector2(0f, -2f), textGlowColor, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
                        spriteBatch.DrawString(this.Font, t.label, textPos + new Vector2(0f, 2f), textGlowColor, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
                    }
                    var bodyColor = Color.Lerp(highlightColor, Color.White, 0.45f * hoverScale);
                    // At full hover the text color becomes the highlight color mixed 45% toward
                    // white.
                    var finalTextColor = Color.Lerp(titleTextColor, bodyColor, hoverScale) * ease;
                    spriteBatch.DrawString(this.Font, t.label, textPos, finalTextColor, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
                }

                // Efeito de faíscas e crepitar: partículas de fogo subindo do botão, mais frequentes no hover
                if (xTime >= 1f)
                {
                    // Rising sparks start only once the card has fully arrived. The chance of a
                    // spark is checked once per call, from 12% at rest to 50% at full hover.
                    float burstChance = 0.12f + (hoverScale * 0.38f);
                    if (global::Effects2.RandomExtensions.NextFloat(this.random, 0f, 1f) < burstChance)
                    {
                        // Math.Max keeps the upper bound above 6, so Random.Next gets a valid
                        // range even for very narrow cards.
                        float rx = rect.X + this.random.Next(6, Math.Max(7, rect.Width - 6));
                        this.GetParticleSystem().SpawnMenuSmoke(
                            new Vector2(rx, rect.Bottom - 4), 
                            1,           
                            borderHover * (0.32f + hoverScale * 0.18f), 
                            0.5f,        
                            0.9f + hoverScale * 0.3f 
                        );
                    }
                }
                
                btnIndex++;
            }
            // Written here, after the loop, so that every card in this frame sees the same click
            // edge.
            this.wasLeftDown = isMouseDown;
        }

        /// <summary>
        /// Returns a square portrait area near the top-right corner: 30px from the right edge and
        /// 22px from the top. The side is 8.5% of the screen height, clamped to 64..100, e.g. a
        /// height of 1080 gives 91px.
        /// </summary>
        private Rectangle GetPortraitBounds()
        {
            int num = (int)MathHelper.Clamp(ScreenHeight * 0.085f, 64f, 100f);
            return new Rectangle(ScreenWidth - num - 30, 22, num, num);
        }

        /// <summary>
        /// Draws the profile portrait, the rank title and the RP line in a panel below
        /// GetPortraitBounds. It only draws when the start entry is selected, the profile has a
        /// token and ParticleTexture is loaded.
        /// </summary>
        private void DrawPortrait()
        {
            if (!this.IsStartSelected() || !PlayerProfile.HasToken || ParticleTexture == null) return;
            var adventurBox = this.GetPortraitBounds();
            bool isHover = adventurBox.Contains(ScaledMouse.GetScaledState().Position);
            float cSeed = 0.5f + 0.5f * (float)Math.Sin(this.Time * 3f);
            var rect = adventurBox;
            // The panel extends 14px and 12px past the portrait and gets 46px of extra height to
            // hold the two text lines under the frame.
            rect.Inflate(14, 12);
            rect.Height += 46;
            var bgPanel = rect;
            bgPanel.Offset(0, 4);
            spriteBatch.Draw(pixelTexture, bgPanel, Color.Black * 0.4f);
            spriteBatch.Draw(pixelTexture, rect, new Color(16, 11, 13) * 0.85f);
            var emberColor = new Color(205, 95, 35);
            var highlightColor = new Color(255, 200, 100);
            // On hover the border pulses between the ember and highlight colors. Otherwise it
            // stays a dimmer ember. The side edges use 60% of the top and bottom alpha.
            var borderColor = isHover ? Color.Lerp(emberColor, highlightColor, cSeed) : emberColor;
            float borderAlpha = isHover ? 0.9f : 0.55f;
            spriteBatch.Draw(pixelTexture, new Rectangle(rect.X, rect.Y, rect.Width, 1), borderColor * borderAlpha);
            spriteBatch.Draw(pixelTexture, new Rectangle(rect.X, rect.Bottom - 1, rect.Width, 1), borderColor * borderAlpha);
            spriteBatch.Draw(pixelTexture, new Rectangle(rect.X, rect.Y, 1, rect.Height), borderColor * (borderAlpha * 0.6f));
            spriteBatch.Draw(pixelTexture, new Rectangle(rect.Right - 1, rect.Y, 1, rect.Height), borderColor * (borderAlpha * 0.6f));
            // Only the frame grows on hover. The panel behind it was sized before this, so the
            // panel stays put.
            if (isHover) adventurBox.Inflate(3, 3);
            DrawFrame(this.spriteBatch, this.ParticleTexture, PlayerProfile.Division, adventurBox, 1f);
            
            System.String advName = PlayerProfile.RankTitle;
            // From Division 5 upward, the RP value gets a different suffix string.
            var labelNivel = (PlayerProfile.Division >= 5 ? PlayerProfile.Rp.ToString() + StringTable.RpSuffixHigh() : PlayerProfile.Rp.ToString() + StringTable.RpSuffix());
            
            float textScale = 0.8f;
            Vector2 nameSize = this.Font.MeasureString(advName) * textScale; 
            // The title is centered on the panel 8px below the frame. The level line follows 2px
            // under the title.
            Vector2 namePos = new Vector2(rect.Center.X - nameSize.X / 2f, adventurBox.Bottom + 8);
            
            spriteBatch.DrawString(this.Font, advName, namePos + new Vector2(1f, 1f), Color.Black * 0.7f, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(this.Font, advName, namePos, isHover ? Color.White : highlightColor, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
            
            float levelScale = 0.65f;
            Vector2 lvSize = this.Font.MeasureString(labelNivel) * levelScale;
            Vector2 lvPos = new Vector2(rect.Center.X - lvSize.X / 2f, namePos.Y + nameSize.Y + 2f);
            spriteBatch.DrawString(this.Font, labelNivel, lvPos, new Color(225, 210, 185) * 0.8f, 0f, Vector2.Zero, levelScale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Draws the selected slot as a fixed button in the bottom-right corner. It only draws when
        /// the start entry is selected and a slot exists.
        /// </summary>
        private void DrawSelectedSlot()
        {
            if (!IsStartSelected() || this.selectedSlot == null) return;
            var bg = new Color(16, 11, 13);
            var bgB = new Color(42, 24, 18);
            var ember = new Color(205, 95, 35);
            var highlight = new Color(255, 200, 100);
            var txt = new Color(225, 210, 185);
            var border = new Color(85, 62, 95);

            // Botão fixo no canto inferior direito
            this.selectedSlot.SetPosition(new Vector2(this.ScreenWidth - this.selectedSlot.width - 24, this.ScreenHeight - this.selectedSlot.height - 24));
            float hoverScale = this.selectedSlot.GetHoverProgress();
            var rect = new Rectangle((int)this.selectedSlot.GetPosition().X, (int)this.selectedSlot.GetPosition().Y, this.selectedSlot.width, this.selectedSlot.height);
            int scaleExtra = (int)(2f * hoverScale);
            // The button grows up to 2px per side on hover, less than the 3px used by the cards.
            rect.Inflate(scaleExtra, scaleExtra);
            
            var bgPanel = rect;
            bgPanel.Offset(0, 3);
            spriteBatch.Draw(pixelTexture, bgPanel, Color.Black * 0.45f);
            
            if (hoverScale > 0.02f)
            {
                var glowR = rect;
                glowR.Inflate(4 + (int)(3 * hoverScale), 4 + (int)(3 * hoverScale));
                spriteBatch.Draw(pixelTexture, glowR, ember * (hoverScale * 0.16f));
            }
            
            var currentBorder = Color.Lerp(border, ember, hoverScale);
            var outB = rect;
            outB.Inflate(2, 2);
            spriteBatch.Draw(pixelTexture, outB, currentBorder * (0.45f + hoverScale * 0.45f));
            // This fill covers the middle of the 2px-larger border rectangle drawn just before it.
            spriteBatch.Draw(pixelTexture, rect, Color.Lerp(bg, bgB, hoverScale));
            
            // Shine de bisel interno
            spriteBatch.Draw(pixelTexture, new Rectangle(rect.X + 1, rect.Y + 1, rect.Width - 2, 1), Color.White * (0.12f + 0.20f * hoverScale));
            
            // Pequenos cantos nobres
            var cColor = Color.Lerp(border, highlight, hoverScale);
            // Only the top-left and bottom-right corners get 6×2 brackets.
            spriteBatch.Draw(pixelTexture, new Rectangle(rect.X, rect.Y, 6, 2), cColor);
            spriteBatch.Draw(pixelTexture, new Rectangle(rect.X, rect.Y, 2, 6), cColor);
            spriteBatch.Draw(pixelTexture, new Rectangle(rect.Right - 6, rect.Bottom - 2, 6, 2), cColor);
            spriteBatch.Draw(pixelTexture, new Rectangle(rect.Right - 2, rect.Bottom - 6, 2, 6), cColor);

            // DrawString
            if (this.Font != null)
            {
                string label = this.selectedSlot.label;
                var size = Font.MeasureString(label);
                // The label is centered and scaled to fit the width minus 20px, capped at 0.9.
                float textScale = Math.Min(0.9f, (rect.Width - 20) / Math.Max(1f, size.X));
                var textPos = new Vector2(rect.X + (rect.Width - size.X * textScale) / 2f, rect.Y + (rect.Height - size.Y * textScale) / 2f);
                spriteBatch.DrawString(this.Font, label, textPos + new Vector2(1f, 2f), Color.Black * 0.7f, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(this.Font, label, textPos, Color.Lerp(txt, highlight, hoverScale), 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Darkens all four screen edges with 1px strips and draws a faint light shaft that sways
        /// horizontally from the top.
        /// </summary>
        private void DrawBackground()
        {
            // The edge vignette is a third of the smaller screen dimension deep, e.g. 240 strips
            // for a height of 720.
            int num = Math.Min(this.ScreenWidth, this.ScreenHeight) / 3;
            for (int i = 0; i < num; i++)
            {
                // Squaring makes the fade drop off quickly from the edge. a is 0.16 at i=0 and
                // 0.04 halfway in. Top and sides use 30% of a. The bottom uses 50% and shifts from
                // a dark warm red to black.
                float a = (1f - (float)i / num) * 0.4f;
                a *= a;
                Rectangle rec = new Rectangle(0, i, this.ScreenWidth, 1);
                this.spriteBatch.Draw(this.pixelTexture, rec, Color.Black * (a * 0.3f));
                Rectangle rec2 = new Rectangle(0, this.ScreenHeight - i - 1, this.ScreenWidth, 1);
                Color color = Color.Lerp(new Color(30, 10, 5), Color.Black, (float)i / num);
                this.spriteBatch.Draw(this.pixelTexture, rec2, color * (a * 0.5f));
                Rectangle rec3 = new Rectangle(i, 0, 1, this.ScreenHeight);
                this.spriteBatch.Draw(this.pixelTexture, rec3, Color.Black * (a * 0.3f));
                Rectangle rec4 = new Rectangle(this.ScreenWidth - i - 1, 0, 1, this.ScreenHeight);
                this.spriteBatch.Draw(this.pixelTexture, rec4, Color.Black * (a * 0.3f));
            }
            // The shaft's center swings by ±20% of the screen width, with a period of 4π ≈ 12.6s.
            float num3 = (float)Math.Sin(this.Time * 0.5f) * this.ScreenWidth * 0.2f;
            float num4 = 200f;
            // num5 is the left edge of a 200px core centered on the swinging position.
            float num5 = this.ScreenWidth / 2 + num3 - num4 / 2f;
            for (int i = 0; i < 50; i++)
            {
                float num2 = i / 50f;
                float a = (1f - num2) * 0.03f;
                // Fifty slices cover the top 60% of the screen. Each widens from 200px to about
                // 592px and fades from 0.03 to near zero, and stays centered on the same axis.
                float width = num4 * (1f + num2 * 2f);
                Rectangle rec = new Rectangle((int)(num5 + (num4 - width) / 2f), (int)(num2 * this.ScreenHeight * 0.6f), (int)width, (int)(this.ScreenHeight * 0.6f / 50f) + 1);
                this.spriteBatch.Draw(this.pixelTexture, rec, new Color(255, 220, 180) * a);
            }
        }

        /// <summary>
        /// While showMessage is set, draws a title and the caption with its suffix at fixed offsets
        /// from the screen center.
        /// </summary>
        private void DrawMessage()
        {
            if (this.showMessage)
            {
                this.spriteBatch.DrawString(this.Font, StringTable.MessageTitle(), new Vector2(this.ScreenWidth / 2 - 100, this.ScreenHeight / 2 - 50), Color.White);
                this.spriteBatch.DrawString(this.Font, this.Caption + StringTable.MessageSuffix(), new Vector2(this.ScreenWidth / 2 - 100, this.ScreenHeight / 2), Color.Yellow);
            }
        }

        /// <summary>
        /// Renders the action panel, the unit card and the HUD into the panel's blur target, then
        /// asks the panel to build its fog from that target. It runs at most once per request
        /// because BlurRequested is cleared immediately. It calls Begin itself, so no other Begin
        /// may be pending on spriteBatch when it is called.
        /// </summary>
        private void DrawPanel()
        {
            HoverPanel cs = this.Actions;
            if (cs == null || !cs.BlurRequested)
            {
                return;
            }
            cs.BlurRequested = false;

            Rectangle rect = cs.Bounds;
            // The capture area reaches 12px beyond the panel. If that area is empty, or there is
            // no spriteBatch, the blur state is reset instead.
            rect.Inflate(12, 12);
            if (rect.Width <= 0 || rect.Height <= 0 || this.spriteBatch == null)
            {
                cs.ResetBlur();
                return;
            }

            cs.BeginBlur(GraphicsDevice, rect, GetUiScale());
            GraphicsDevice.SetRenderTarget(cs.GetBlurTarget());
            GraphicsDevice.Clear(Color.Transparent);
            // Draws are scaled by the UI scale so the capture matches what is drawn on screen.
            spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, Matrix.CreateScale(GetUiScale()));
            // Suppressed is set for the whole capture and cleared in finally, so it stays true
            // only while drawing into the target, even if a draw throws.
            cs.Suppressed = true;
            try
            {
                cs.Draw2(spriteBatch);
                DrawUnitCard();
                if (this.Hud != null)
                {
                    this.Hud.Draw(spriteBatch);
                }
            }
            finally
            {
                cs.Suppressed = false;
                // The batch must end before the render target is released, because ending the
                // batch flushes the queued draws into the blur target.
                spriteBatch.End();
                GraphicsDevice.SetRenderTarget(null);
            }

            // Runs only after the back buffer is restored, with the captured frame complete.
            cs.BuildFog();
        }

        /// <summary>
        /// Reports whether the point is inside an occupied slot of the pending entity. Slots beyond
        /// the entity's item count are not tested, and the result is false when there is no entity.
        /// </summary>
        private bool HitsAnySlot(Point point)
        {
            if (this.GetPendingEntity() == null)
            {
                return false;
            }
            for (int i = 0; i < this.GetPendingEntity().Effects2.Count; i++)
            {
                if (this.GetSlotBounds(i).Contains(point))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// When the right button is pressed this frame, moves the item under the cursor from the
        /// pending entity into the local player's items. This needs an enabled entity and an open
        /// board in Inventory mode.
        /// </summary>
        public void HandleRightClick()
        {
            if (ScaledMouse.GetScaledState().RightButton == ButtonState.Pressed && this.PreviousMouse.RightButton == ButtonState.Released)
            {
                if (this.GetPendingEntity() == null || this.GetPendingEntity().IsDisabled || !this.Board.IsOpen() || this.Board.GetMode() != PanelMode.Inventory)
                {
                    return;
                }
                MouseState ms = ScaledMouse.GetScaledState();
                Vector2 value = new Vector2(ms.X, ms.Y);
                for (int i = 0; i < this.GetPendingEntity().GetCapacity(); i++)
                {
                    // The loop covers every slot up to capacity, but only slots holding an item
                    // respond.
                    if (this.GetSlotBounds(i).Contains(value) && i < this.GetPendingEntity().Effects2.Count)
                    {
                        // The player holds at most 50 items. When full, a message is queued, with
                        // its timer added at the same index so Messages and MessageTimes stay
                        // aligned.
                        if (this.LocalPlayer.Items.Count >= 50)
                        {
                            this.Messages.Add(StringTable.InventoryFull());
                            this.MessageTimes.Add(0f);
                            return;
                        }
                        global::Items.ItemDefinition value2 = this.GetPendingEntity().Effects2[i];
                        this.LocalPlayer.Items.Add(value2);
                        // Removing by index shifts later items down one slot. After this the
                        // method returns or breaks, so at most one item moves per click.
                        this.GetPendingEntity().Effects2.RemoveAt(i);
                        // The entity's world position is divided by 300 on each axis to get the
                        // tile point sent with the removal.
                        Point point = new Point((int)(this.GetPendingEntity().Position.X / 300f), (int)(this.GetPendingEntity().Position.Y / 300f));
                        this.ActiveDialog?.SendItemRemove(point, value2.Sockets);
                        if (this.Board.GetMode() != PanelMode.Inventory)
                        {
                            break;
                        }
                        this.Board.RefreshMode();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Finishes a drag when the left button is released. Dropping on a slot places the dragged
        /// item there, and dropping anywhere else keeps it in the player's items. The drag state
        /// and SelectedIndex2 are cleared in every release case.
        /// </summary>
        private void HandleLeftRelease()
        {
            if (this.DraggedItem == null)
            {
                return;
            }
            if (ScaledMouse.GetScaledState().LeftButton == ButtonState.Released && this.PreviousMouse.LeftButton == ButtonState.Pressed)
            {
                // Without an enabled entity, the drag is cancelled and the item stays in the
                // player's items.
                if (this.GetPendingEntity() == null || this.GetPendingEntity().IsDisabled)
                {
                    this.DraggedItem = null;
                    this.SelectedIndex2 = -1;
                    return;
                }
                for (int i = 0; i < this.GetPendingEntity().GetCapacity(); i++)
                {
                    Rectangle rectangle = this.GetSlotBounds(i);
                    if (rectangle.Contains(ScaledMouse.GetScaledState().Position))
                    {
                        // Dropping on an occupied slot swaps the items. The old item is appended
                        // to the player's items, the dragged one takes its place, and the removal
                        // is sent before the spawn.
                        if (i < this.GetPendingEntity().Effects2.Count)
                        {
                            global::Items.ItemDefinition cs = this.GetPendingEntity().Effects2[i];
                            this.LocalPlayer.Items.Add(cs);
                            this.GetPendingEntity().Effects2[i] = (global::Items.ItemDefinition)this.DraggedItem;
                            this.ActiveDialog?.SendItemRemove(this.GetPendingEntity().TilePoint(), cs.Sockets);
                            this.ActiveDialog?.SendItemSpawn(this.GetPendingEntity().TilePoint(), this.DraggedItem.Sockets, (global::Items.ItemDefinition)this.DraggedItem);
                        }
                        else
                        {
                            // Dropping on any empty slot appends to the end of the entity's list,
                            // so the item takes the first free position whichever empty slot was
                            // hit.
                            this.GetPendingEntity().Effects2.Add((global::Items.ItemDefinition)this.DraggedItem);
                            this.ActiveDialog?.SendItemSpawn(this.GetPendingEntity().TilePoint(), this.DraggedItem.Sockets, (global::Items.ItemDefinition)this.DraggedItem);
                        }
                        // The dragged item is removed from the player's items by its original
                        // index. The swapped-out item was appended at the end, so this index still
                        // points to the dragged item.
                        this.LocalPlayer.Items.RemoveAt(this.SelectedIndex2);
                        if (this.Board.GetMode() != PanelMode.Inventory)
                        {
                            break;
                        }
                        this.Board.RefreshMode();
                        break;
                    }
                }
                this.DraggedItem = null;
                this.SelectedIndex2 = -1;
            }
        }

        /// <summary>
        /// Returns the label for Messages[index], rebuilding it only when its text changed. index
        /// must be valid for Messages. PendingChanges is first padded with nulls up to index so the
        /// cache can be read and written at that position.
        /// </summary>
        private LabelData GetCachedText(int index)
        {
            while (this.PendingChanges.Count <= index)
            {
                this.PendingChanges.Add(null);
            }
            string text = this.Messages[index];
            LabelData cached = this.PendingChanges[index];
            // A cached label is reused only if its title still matches the message text. Otherwise
            // a new one is built and stored.
            if (cached != null && cached.title == text)
            {
                return cached;
            }
            cached = this.BuildMessageLabel(text);
            this.PendingChanges[index] = cached;
            return cached;
        }
    }
}
