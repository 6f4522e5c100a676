/*
 * Draws one building per frame and the overlays that go with it. Draw may move Position into
 * isometric space, blends a tint from several timers and states, and may swap the caller's
 * SpriteBatch for a shader batch for the body. It then restores the standard batch and adds a
 * range glow, an element halo and at most one stat tooltip. Tooltip strings are cached in
 * DamageLabel structs through IsLabelCurrent and UpdateLabel, so text is rebuilt and measured only
 * when its value changes; that change also starts DrawTooltip's flash. DrawTitle and DrawHint are
 * separate overlay passes that move Position into screen space and put it back.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using App.Strings;
using Core;
using Effects2;
using Menus;

namespace App.Rendering
{
    public partial class Building
    {
        /// <summary>
        /// Expects spriteBatch to be already begun, because each shader branch calls End first.
        /// After shaded drawing the batch is begun again with Deferred, AlphaBlend, PointClamp and
        /// Camera2.Transform, so the caller's batch is assumed to use those same settings.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            // Position is overwritten for isometric drawing and written back on the last line, so
            // an early return added in between would leave the building displaced.
            Vector2 savedPosition = this.Position;
            GameSession session = GameSession.GetInstance();

            if (IsoGrid.IsometricEnabled)
            {
                float halfTile = session.Grid.GetTileSize();
                // Subtracting half the tile size turns the isometric tile centre into a top-left
                // corner, so the later "+ currentTileSize / 2" offsets land back on that centre.
                this.Position = IsoGrid.TileCenterToWorld(this.TilePoint().X, this.TilePoint().Y) - new Vector2(halfTile * 0.5f, halfTile * 0.5f);
            }

            // Tint steps run in a fixed order (rank, hit flash, warning pulse, orange override,
            // charge glow). Later steps blend from the earlier result, and the orange step
            // replaces it outright.
            Color colour = Color.White;
            if (this.Level2 > 1 && this.Kind != StringTable.eT())
            {
                colour = this.GetRankColor();
            }

            if (this.hitFlash > 0f)
            {
                // flashProgress is 0 when hitFlash is 0.2 and 1 when it is 0. For the first 0.3 of
                // progress the colour fades from 90% white back to the base; after that it blends
                // toward red along a sine that peaks at progress 0.65. For example, hitFlash 0.1
                // gives progress 0.5 and a red weight of sin(0.2/0.7·π) ≈ 0.78.
                float flashProgress = 1f - this.hitFlash / 0.2f;
                colour = flashProgress < 0.3f
                    ? Color.Lerp(colour, Color.White, 0.9f * (1f - flashProgress / 0.3f))
                    : Color.Lerp(colour, Color.Red, (float)Math.Sin((flashProgress - 0.3f) / 0.7f * Math.PI));
            }

            // warnPulse swings between 0.5 and 1.0 at 4 rad/s, so the blend toward light red
            // ranges from 0.35 to 0.7.
            if (this.Group == -500)
            {
                float warnPulse = 0.75f + 0.25f * (float)Math.Sin(session.GetElapsedTime().TotalSeconds * 4d);
                Color warnColour = new Color(255, 90, 90);
                colour = Color.Lerp(colour, warnColour, 0.7f * warnPulse);
            }

            // Plain assignment, so any rank, flash or pulse colour chosen above is discarded for
            // this kind.
            if (this.Kind == StringTable.aHv() && this.Bonus > 0L)
            {
                colour = Color.Orange;
            }

            // Skipped while hitFlash is active so the flash stays readable; at ChargeProgress 1
            // the glow weight is 0.8.
            if (this.Kind == StringTable.jc() && this.ChargeProgress > 0f && this.hitFlash <= 0f)
            {
                colour = Color.Lerp(colour, GlowColor, this.ChargeProgress * 0.8f);
            }

            float currentTileSize = session.Grid.GetTileSize();
            // Compared by reference; this flag drives both the outline shader and the range glow
            // below.
            bool isPending = ReferenceEquals(session.GetPendingEntity(), this);
            bool shaded = false;

            // At most one shader branch runs, tried in this order: charge, recoil, a single Kind's
            // wobble, then the pending outline. Each ends the caller's batch and sets shaded, so
            // the standard batch is restored after the body is drawn. The ?. lookups skip any
            // parameter the effect does not declare.
            if (!this.IsFullyCharged() && session.textures.postEffect08 != null && !this.IsDisabled)
            {
                spriteBatch.End();
                shaded = true;
                Effect chargeEffect = session.textures.postEffect08;
                chargeEffect.Parameters[StringTable.ahj()]?.SetValue(this.GetChargeRatio());
                chargeEffect.Parameters[StringTable.ahK()]?.SetValue(new Vector2(8f, 4f));
                chargeEffect.Parameters[StringTable.ahk()]?.SetValue(0.5f);
                this.BeginShaded(spriteBatch, chargeEffect);
            }
            else if (this.RecoilTimer > 0f && session.textures.postEffect02 != null && !this.IsDisabled)
            {
                spriteBatch.End();
                shaded = true;
                Effect recoilEffect = session.textures.postEffect02;
                recoilEffect.Parameters[StringTable.a()]?.SetValue((float)session.GetElapsedTime().TotalSeconds);
                // recoilStrength is 1 when RecoilTimer is 0.4 and falls to 0 as the timer reaches
                // 0, so the effect amplitude scales from 0.8 down to 0.
                float recoilStrength = this.RecoilTimer / 0.4f;
                recoilEffect.Parameters[StringTable.ahL()]?.SetValue(0.8f * recoilStrength);
                recoilEffect.Parameters[StringTable.ahl()]?.SetValue(6f);
                recoilEffect.Parameters[StringTable.ahM()]?.SetValue(0f);
                recoilEffect.Parameters[StringTable.aBE()]?.SetValue(this.tint.ToVector4());
                this.BeginShaded(spriteBatch, recoilEffect);
            }
            else if (this.Kind == StringTable.ER() && session.textures.postEffect02 != null)
            {
                spriteBatch.End();
                shaded = true;
                Effect wobbleEffect = session.textures.postEffect02;
                wobbleEffect.Parameters[StringTable.a()]?.SetValue((float)session.GetElapsedTime().TotalSeconds);
                wobbleEffect.Parameters[StringTable.ahL()]?.SetValue(0.6f);
                wobbleEffect.Parameters[StringTable.ahl()]?.SetValue(4f);
                wobbleEffect.Parameters[StringTable.ahM()]?.SetValue(1.2f);
                wobbleEffect.Parameters[StringTable.aBE()]?.SetValue(new Vector4(0.2f, 0.7f, 0.3f, 1f));
                this.BeginShaded(spriteBatch, wobbleEffect);
            }
            else if (isPending && session.textures.postEffect01 != null && !this.IsDisabled && !IsoGrid.IsometricEnabled)
            {
                spriteBatch.End();
                shaded = true;
                Effect outlineEffect = session.textures.postEffect01;
                outlineEffect.Parameters[StringTable.a()]?.SetValue((float)session.GetElapsedTime().TotalSeconds);
                outlineEffect.Parameters[StringTable.B()]?.SetValue(8f);
                outlineEffect.Parameters[StringTable.b()]?.SetValue(0.25f);
                this.BeginShaded(spriteBatch, outlineEffect);
            }

            // stretch is a vertical scale factor applied to sprite draws. It stays 1 unless a
            // recoil is running and a Sprite exists.
            float stretch = 1f;
            if (this.RecoilTimer > 0f && this.Sprite != null)
            {
                // bulge rises from 0 to 63.75 px at mid-recoil and back to 0. For a 255 px tall
                // sprite, mid-recoil gives (255 + 63.75) / 255 = 1.25.
                float recoilProgress = 1f - this.RecoilTimer / 0.4f;
                float bulge = 63.75f * (float)Math.Sin(recoilProgress * Math.PI);
                stretch = (this.Sprite.Height + bulge) / this.Sprite.Height;
            }

            // Isometric mode uses a fixed base of 240 instead of Alpha2. Disabled isometric
            // buildings shrink to 55%. This value is used only for the Emitter draw.
            float emitterScale = IsoGrid.IsometricEnabled ? 240 : this.Alpha2;
            emitterScale *= this.Scale2;
            if (IsoGrid.IsometricEnabled && this.IsDisabled)
            {
                emitterScale *= 0.55f;
            }

            // With ExternalProjectorEnabled the body is not drawn here at all, but batch
            // restoration and the overlays below still run.
            if (!IsoGrid.ExternalProjectorEnabled)
            {
                // An Emitter takes precedence over Sprite. The offset centres one emitter frame
                // within the tile.
                if (this.Emitter() != null)
                {
                    Vector2 emitterOffset = new Vector2((currentTileSize - this.Emitter().FrameWidth) / 2f, (currentTileSize - this.Emitter().FrameHeight) / 2f);
                    this.Emitter().Draw(spriteBatch, this.Position + emitterOffset, false, emitterScale, colour, 1f);
                }
                else if (IsoGrid.IsometricEnabled && this.Kind == StringTable.fC())
                {
                    // Width-based fit: for a 400 px wide sprite, 424 / (400·0.92)·0.75 ≈ 0.86. The
                    // origin sits at 94% of the height and the anchor 90 px below the tile centre.
                    // Scale2 is not applied in this branch.
                    float isoScale = 424f / (this.Sprite.Width * 0.92f) * 0.75f;
                    Vector2 isoAnchor = this.Position + new Vector2(currentTileSize / 2f, currentTileSize / 2f) + new Vector2(0f, 90f);
                    Vector2 isoOrigin = new Vector2(this.Sprite.Width / 2f, this.Sprite.Height * 0.94f);
                    spriteBatch.Draw(this.Sprite, isoAnchor, null, colour, 0f, isoOrigin, new Vector2(isoScale, isoScale * stretch), SpriteEffects.None, 0f);
                }
                else if (IsoGrid.IsometricEnabled)
                {
                    // Fits the larger side to 240 px, so a 480×320 sprite at Scale2 1 gets 0.5. A
                    // bottom-centre origin stands the sprite on a point 79.2 px below the tile
                    // centre.
                    float isoScale = 240f / Math.Max(this.Sprite.Width, this.Sprite.Height) * this.Scale2;
                    Vector2 isoAnchor = this.Position + new Vector2(currentTileSize / 2f, currentTileSize / 2f) + new Vector2(0f, 79.200005f);
                    Vector2 isoOrigin = new Vector2(this.Sprite.Width / 2f, this.Sprite.Height);
                    spriteBatch.Draw(this.Sprite, isoAnchor, null, colour, 0f, isoOrigin, new Vector2(isoScale, isoScale * stretch), SpriteEffects.None, 0f);
                }
                else
                {
                    // Top-left offset that centres the unscaled sprite in the tile.
                    Vector2 posAdjusted = new Vector2((currentTileSize - this.Sprite.Width) / 2f, (currentTileSize - this.Sprite.Height) / 2f);
                    // When scaled or stretched, the sprite is drawn about its bottom-centre, so
                    // growth goes upward and the base stays put. footPosition is exactly where
                    // that bottom-centre sits in the unscaled layout.
                    if (stretch != 1f || this.Scale2 != 1f)
                    {
                        Vector2 footOrigin = new Vector2(this.Sprite.Width / 2f, this.Sprite.Height);
                        Vector2 footPosition = this.Position + posAdjusted + new Vector2(this.Sprite.Width / 2f, this.Sprite.Height);
                        spriteBatch.Draw(this.Sprite, footPosition, null, colour, 0f, footOrigin, new Vector2(this.Scale2, this.Scale2 * stretch), SpriteEffects.None, 0f);
                    }
                    else
                    {
                        spriteBatch.Draw(this.Sprite, this.Position + posAdjusted, colour);
                    }
                }
            }

            // Returns to the standard deferred batch so the overlays below are not drawn through
            // the shader.
            if (shaded)
            {
                spriteBatch.End();
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, session.Camera2.Transform);
            }

            if (isPending)
            {
                Vector2 rangeCentre = this.Position + new Vector2(currentTileSize / 2f, currentTileSize / 2f);
                // Radius is AttackRange scaled by the session boost. The colour comes from the
                // primary element, or light blue when the element is the default value.
                float rangeRadius = this.AttackRange() * session.GetBoostMultiplier();
                Color rangeColour = this.PrimaryElement() != default
                    ? ElementSpread.ElementColor(this.PrimaryElement())
                    : new Color(130, 205, 255);
                LightGlow.DrawGlow(spriteBatch, rangeCentre, rangeRadius, rangeColour);
            }

            // Elemental halo for default-type buildings that have a primary element: a soft
            // ellipse plus two rings of orbiting sparks.
            if (this.IsDefaultType() && this.PrimaryElement() != default)
            {
                Texture2D glowTexture = CreateGlowTexture();
                Vector2 glowOrigin = new Vector2(glowTexture.Width / 2f, glowTexture.Height / 2f);
                Color elementColour = ElementSpread.ElementColor(this.PrimaryElement());
                Color coreColour = Color.Lerp(elementColour, Color.White, 0.65f);
                float time = (float)session.GetElapsedTime().TotalSeconds;
                // haloPulse runs from 0.5 to 1.0, and bob moves the halo up and down by up to 5
                // px.
                float haloPulse = 0.75f + 0.25f * (float)Math.Sin(time * 2.2f);
                float bob = (float)Math.Sin(time * 1.6f) * 5f;
                Vector2 haloCentre;
                float haloRadius;

                if (IsoGrid.IsometricEnabled)
                {
                    // The halo sits 10 px (plus bob) above the top of the sprite fitted to 240 px,
                    // measured from the same 79.2 px anchor used for the body.
                    float isoScale = 240f / Math.Max(this.Sprite.Width, this.Sprite.Height);
                    haloCentre = this.Position + new Vector2(currentTileSize / 2f, currentTileSize / 2f) + new Vector2(0f, 79.200005f)
                                 - new Vector2(0f, this.Sprite.Height * isoScale + 10f + bob);
                    haloRadius = 178.08f;
                }
                else
                {
                    haloCentre = this.Position + new Vector2(currentTileSize / 2f, -currentTileSize * 0.35f - bob);
                    haloRadius = currentTileSize * 0.55f;
                }

                // With haloPulse between 0.5 and 1.0, the radius breathes between 97% and 100%.
                haloRadius *= 0.94f + 0.06f * haloPulse;
                // Flattened ellipse 2.6 radii wide and 1.3 tall. For example, a radius of 100 on a
                // 64 px texture gives a scale of about (4.06, 2.03).
                Vector2 haloScale = new Vector2(haloRadius * 2.6f / glowTexture.Width, haloRadius * 1.3f / glowTexture.Height);
                spriteBatch.Draw(glowTexture, haloCentre, null, elementColour * (0.1f + 0.12f * haloPulse), 0f, glowOrigin, haloScale, SpriteEffects.None, 0f);

                // The outer ring has 12 sparks turning at 1.2 rad/s. The inner ring has 8 sparks
                // at 68% radius turning the other way at 2 rad/s. The y offset is squashed to 0.38
                // to match the ellipse.
                for (int ring = 0; ring < 2; ring++)
                {
                    int sparkCount = ring == 0 ? 12 : 8;
                    float spin = ring == 0 ? 1f : -1f;
                    float ringRadius = haloRadius * (ring == 0 ? 1f : 0.68f);
                    float spinSpeed = ring == 0 ? 1.2f : 2f;
                    for (int spark = 0; spark < sparkCount; spark++)
                    {
                        float angle = spin * time * spinSpeed + spark * MathHelper.TwoPi / sparkCount;
                        Vector2 sparkPosition = haloCentre + new Vector2((float)Math.Cos(angle) * ringRadius, (float)Math.Sin(angle) * ringRadius * 0.38f);
                        // Each spark's phase offset desynchronises its flicker, which ranges from
                        // 0.4 to 1.0.
                        float flicker = 0.7f + 0.3f * (float)Math.Sin(time * 3.5f + spark * 2.1f + ring * 1.3f);
                        float sparkSize = ringRadius * (ring == 0 ? 0.34f : 0.28f) * flicker * haloPulse;
                        Vector2 sparkScale = new Vector2(sparkSize / glowTexture.Width, sparkSize / glowTexture.Height);
                        // Each spark is drawn twice: a tinted glow, then a smaller core at 45%
                        // size blended toward white.
                        spriteBatch.Draw(glowTexture, sparkPosition, null, elementColour * (0.55f * flicker * haloPulse), 0f, glowOrigin, sparkScale, SpriteEffects.None, 0f);
                        spriteBatch.Draw(glowTexture, sparkPosition, null, coreColour * (0.85f * flicker), 0f, glowOrigin, sparkScale * 0.45f, SpriteEffects.None, 0f);
                    }
                }
            }

            // Only the first matching Kind shows a tooltip. Each branch keeps its own DamageLabel,
            // and its changed result starts the tooltip's flash.
            SpriteFont font = session.Font;
            if (this.Kind == StringTable.jd() && (this.Bonus > 0L || this.ChargeBonus > 0f))
            {
                bool changed = !IsLabelCurrent(ref HealthStat, 0, this.Bonus, font);
                if (changed)
                {
                    UpdateLabel(ref HealthStat, 0, this.Bonus, StringTable.bm() + this.Bonus.ToString(), font);
                }
                this.DrawTooltip(spriteBatch, StringTable.ahm(), HealthStat.Text, HealthStat.Anchor, Color.Orange, changed);
            }
            else if (this.Kind == StringTable.hP() && this.Lane > 0)
            {
                bool changed = !IsLabelCurrent(ref AttackStat, 0, this.Lane, font);
                if (changed)
                {
                    UpdateLabel(ref AttackStat, 0, this.Lane, this.Lane.ToString(), font);
                }
                this.DrawTooltip(spriteBatch, StringTable.ahN(), AttackStat.Text, AttackStat.Anchor, Color.CornflowerBlue, changed);
            }
            else if (this.Kind == StringTable.EL() && this.PendingBonus > 0L)
            {
                bool changed = !IsLabelCurrent(ref DefenseStat, 0, this.PendingBonus, font);
                if (changed)
                {
                    UpdateLabel(ref DefenseStat, 0, this.PendingBonus, this.PendingBonus.ToString(), font);
                }
                this.DrawTooltip(spriteBatch, StringTable.ahn(), DefenseStat.Text, DefenseStat.Anchor, Color.Cyan, changed);
            }
            else if (this.Kind == StringTable.JZ())
            {
                // The result is truncated toward zero: BonusValue 50 at Level2 3 gives 15. Any
                // result below 1 shows no tooltip.
                int bonusAmount = (int)(this.BonusValue * (this.Level2 * 0.1f));
                if (bonusAmount > 0)
                {
                    bool changed = !IsLabelCurrent(ref SpeedStat, 0, bonusAmount, font);
                    if (changed)
                    {
                        UpdateLabel(ref SpeedStat, 0, bonusAmount, StringTable.bm() + bonusAmount.ToString(), font);
                    }
                    this.DrawTooltip(spriteBatch, StringTable.ahm(), SpeedStat.Text, SpeedStat.Anchor, Color.MediumPurple, changed);
                }
            }
            else if (this.Kind == StringTable.fa() && this.Link != null && this.Link.HasHealth())
            {
                // These defaults are used when ActiveArena matches none of the three modes. Their
                // value is measured fresh each frame and changed stays false, so there is no
                // flash.
                string title = StringTable.ahO();
                string value = StringTable.DS();
                bool cached = false;
                bool changed = false;

                // All three modes share RangeStat. The slot argument (1, 2, 3) forces a rebuild
                // when the mode switches, even if the numeric value is the same.
                if (this.ActiveArena == LinkType.Regen)
                {
                    title = StringTable.aho();
                    // Rounds halves away from zero, so 2.5 becomes 3.
                    int glowAmount = (int)Math.Round((double)this.Link.Glow, MidpointRounding.AwayFromZero);
                    changed = !IsLabelCurrent(ref RangeStat, 1, glowAmount, font);
                    if (changed)
                    {
                        UpdateLabel(ref RangeStat, 1, glowAmount, StringTable.bm() + glowAmount.ToString(), font);
                    }
                    value = RangeStat.Text;
                    cached = true;
                }
                else if (this.ActiveArena == LinkType.Health)
                {
                    title = StringTable.ahP();
                    long linkCount = this.Link.LinkCount;
                    changed = !IsLabelCurrent(ref RangeStat, 2, linkCount, font);
                    if (changed)
                    {
                        UpdateLabel(ref RangeStat, 2, linkCount, StringTable.bm() + linkCount.ToString(), font);
                    }
                    value = RangeStat.Text;
                    cached = true;
                }
                else if (this.ActiveArena == LinkType.Speed)
                {
                    title = StringTable.ahp();
                    float jump = this.Link.Jump;
                    // Ticks is a long, so the float's raw bits act as the cache key; any change to
                    // Jump, however small, rebuilds the text.
                    long jumpBits = BitConverter.SingleToInt32Bits(jump);
                    changed = !IsLabelCurrent(ref RangeStat, 3, jumpBits, font);
                    if (changed)
                    {
                        UpdateLabel(ref RangeStat, 3, jumpBits, TimeFormatter.FormatRemainder(jump), font);
                    }
                    value = RangeStat.Text;
                    cached = true;
                }

                // Cached modes reuse the measured size stored in RangeStat; the default text is
                // measured here instead.
                Vector2 valueSize = cached ? RangeStat.Anchor : font.MeasureString(value);
                this.DrawTooltip(spriteBatch, title, value, valueSize, Color.Gold, changed);
            }

            // Called before Position is restored, so DrawLabel2 still sees the isometric position.
            this.DrawLabel2(spriteBatch);
            this.Position = savedPosition;
        }

        /// <summary>
        /// Sends the frame or sprite size to the effect and begins an Immediate batch so the effect
        /// applies to each draw. The caller must already have ended the previous batch.
        /// </summary>
        private void BeginShaded(SpriteBatch spriteBatch, Effect effect)
        {
            Vector2 spriteSize = this.Emitter() != null
                ? new Vector2((float)this.Emitter().FrameWidth, (float)this.Emitter().FrameHeight)
                : new Vector2(this.Sprite.Width, this.Sprite.Height);
            effect.Parameters[StringTable.C()]?.SetValue(spriteSize);
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, effect, GameSession.GetInstance().Camera2.Transform);
            effect.CurrentTechnique.Passes[0].Apply();
        }

        /// <summary>
        /// A label is reused only when it is active and matches the slot, the value, non-null text
        /// and the same font instance. A font swap therefore forces the text to be measured again.
        /// </summary>
        private static bool IsLabelCurrent(ref DamageLabel label, int kind, long ticks, SpriteFont font)
        {
            return label.Active && label.Amount == kind && label.Ticks == ticks && label.Text != null && ReferenceEquals(label.Font, font);
        }

        /// <summary>
        /// Anchor stores the measured text size rather than a position, and it is what the tooltip
        /// uses for layout.
        /// </summary>
        private static void UpdateLabel(ref DamageLabel label, int kind, long ticks, string text, SpriteFont font)
        {
            label.Active = true;
            label.Amount = kind;
            label.Ticks = ticks;
            label.Text = text;
            label.Font = font;
            label.Anchor = font.MeasureString(text);
        }

        /// <summary>
        /// Draws a panel centred above the tile: halo, shadow, gradient body, border, corner
        /// brackets, title and value. A true changed sets rate 0.4 s ahead, and flash decays from 1
        /// to 0 over that window; rate is per building.
        /// </summary>
        private void DrawTooltip(SpriteBatch spriteBatch, string title, string value, Vector2 valueSize, Color accent, bool changed)
        {
            GameSession session = GameSession.GetInstance();
            SpriteFont font = session.Font;
            Texture2D pixel = session.textures.GetTexture01();
            float now = (float)session.GetElapsedTime().TotalSeconds;
            if (changed)
            {
                this.rate = now + 0.4f;
            }

            // For example, 0.1 s after a change flash is 0.75 and flashSquared is about 0.56, so
            // valueScale is 1.3·1.084 ≈ 1.41.
            float flash = MathHelper.Clamp((this.rate - now) / 0.4f, 0f, 1f);
            float flashSquared = flash * flash;
            float pulse = 0.5f + 0.5f * (float)Math.Sin(now * 2.4f);
            float valueScale = 1.3f * (1f + 0.15f * flashSquared);
            Vector2 titleSize = font.MeasureString(title) * 0.75f;
            Vector2 scaledValueSize = valueSize * valueScale;
            // Width is the wider of the title (drawn at 0.75 scale) and the scaled value, plus 20.
            // Height is title plus a 3 px gap plus value, plus 10.
            int width = (int)Math.Max(titleSize.X, scaledValueSize.X) + 20;
            int height = (int)(titleSize.Y + 3f + scaledValueSize.Y) + 10;
            Vector2 anchor = this.Position + new Vector2(session.Grid.GetTileSize() / 2f, 100f);
            // The box's bottom edge sits 12 px above a point 100 px below the tile's top, centred
            // horizontally.
            Rectangle box = new Rectangle((int)(anchor.X - width / 2f), (int)(anchor.Y - height - 12f), width, height);

            // A halo inflated by 3 px, then a black shadow offset by (3, 4), both drawn behind the
            // body.
            Rectangle halo = box;
            halo.Inflate(3, 3);
            spriteBatch.Draw(pixel, halo, accent * (0.12f + 0.08f * pulse + 0.3f * flashSquared));
            spriteBatch.Draw(pixel, new Rectangle(box.X + 3, box.Y + 4, box.Width, box.Height), Color.Black * 0.35f);

            Color topColour = new Color(26, 34, 56);
            Color bottomColour = new Color(10, 14, 26);
            // Six bands form the gradient, and the last band takes the leftover height so integer
            // division leaves no gap: a 50 px box gives five 8 px bands and a final 10 px band.
            // Math.Max keeps bands at least 1 px tall.
            int bandHeight = Math.Max(1, box.Height / 6);
            for (int band = 0; band < 6; band++)
            {
                int bandY = box.Y + band * bandHeight;
                int thisBandHeight = band == 5 ? box.Bottom - bandY : bandHeight;
                spriteBatch.Draw(pixel, new Rectangle(box.X, bandY, box.Width, thisBandHeight), Color.Lerp(topColour, bottomColour, band / 5f) * 0.95f);
            }

            Color border = accent * (0.65f + 0.35f * flashSquared);
            // One-pixel border on all four sides, then a 2 px lighter strip over the top edge.
            spriteBatch.Draw(pixel, new Rectangle(box.X, box.Y, box.Width, 1), border);
            spriteBatch.Draw(pixel, new Rectangle(box.X, box.Bottom - 1, box.Width, 1), border);
            spriteBatch.Draw(pixel, new Rectangle(box.X, box.Y, 1, box.Height), border);
            spriteBatch.Draw(pixel, new Rectangle(box.Right - 1, box.Y, 1, box.Height), border);
            spriteBatch.Draw(pixel, new Rectangle(box.X, box.Y, box.Width, 2), Color.Lerp(accent, Color.White, 0.35f + 0.3f * flashSquared));

            Color corner = Color.Lerp(accent, Color.White, 0.3f);
            // L-shaped 6 px corner marks placed one pixel outside each corner of the box.
            spriteBatch.Draw(pixel, new Rectangle(box.X - 1, box.Y - 1, 6, 1), corner);
            spriteBatch.Draw(pixel, new Rectangle(box.X - 1, box.Y - 1, 1, 6), corner);
            spriteBatch.Draw(pixel, new Rectangle(box.Right - 5, box.Y - 1, 6, 1), corner);
            spriteBatch.Draw(pixel, new Rectangle(box.Right, box.Y - 1, 1, 6), corner);
            spriteBatch.Draw(pixel, new Rectangle(box.X - 1, box.Bottom, 6, 1), corner);
            spriteBatch.Draw(pixel, new Rectangle(box.X - 1, box.Bottom - 5, 1, 6), corner);
            spriteBatch.Draw(pixel, new Rectangle(box.Right - 5, box.Bottom, 6, 1), corner);
            spriteBatch.Draw(pixel, new Rectangle(box.Right, box.Bottom - 5, 1, 6), corner);

            // The title is centred 5 px below the box top and underlined at half accent strength.
            Vector2 titlePosition = new Vector2(box.Center.X - titleSize.X / 2f, box.Y + 5);
            spriteBatch.DrawString(font, title, titlePosition, Color.Lerp(accent, Color.White, 0.25f), 0f, Vector2.Zero, 0.75f, SpriteEffects.None, 0f);
            spriteBatch.Draw(pixel, new Rectangle((int)titlePosition.X, (int)(titlePosition.Y + titleSize.Y + 1f), (int)titleSize.X, 1), accent * 0.5f);

            Vector2 valuePosition = new Vector2(box.Center.X - scaledValueSize.X / 2f, box.Y + 5 + titleSize.Y + 3f);
            Color valueColour = Color.Lerp(Color.White, Color.Lerp(accent, Color.White, 0.5f), flashSquared);
            // A black copy offset by 1.5 px is drawn first as a drop shadow; the value colour
            // shifts toward the accent while flashing.
            spriteBatch.DrawString(font, value, valuePosition + new Vector2(1.5f, 1.5f), Color.Black * 0.6f, 0f, Vector2.Zero, valueScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, value, valuePosition, valueColour, 0f, Vector2.Zero, valueScale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Shown only when survivability is positive and MaxHealth is below half of it. With
        /// survivability 1000, a MaxHealth of 499 shows the label and 500 does not.
        /// </summary>
        public void DrawTitle(SpriteBatch spriteBatch)
        {
            if (!this.HasHealth() || this.ComputeSurvivability() <= 0L)
            {
                return;
            }
            if (this.MaxHealth() >= this.ComputeSurvivability() * 0.5f)
            {
                return;
            }

            TileMap grid = GameSession.GetInstance().Grid;
            if (grid == null)
            {
                return;
            }

            Vector2 savedPosition = this.Position;
            // Isometric mode maps the tile centre through WorldToScreen, then shifts back by half
            // a tile so the shared layout below still works.
            if (IsoGrid.IsometricEnabled)
            {
                float isoTile = grid.GetTileSize();
                Vector2 tileCentre = savedPosition + new Vector2(isoTile / 2f, isoTile / 2f);
                Vector2 screenCentre = IsoGrid.WorldToScreen(tileCentre.X, tileCentre.Y);
                this.Position = screenCentre - new Vector2(isoTile / 2f, isoTile / 2f);
            }

            float currentTileSize = grid.GetTileSize();
            Vector2 centre = this.Position + new Vector2(currentTileSize / 2f, currentTileSize / 2f);
            SpriteFont font = GameSession.GetInstance().Font;
            // Places the label six font line heights below the tile top, or 60 px when there is no
            // font.
            float lineOffset = font != null ? font.MeasureString(StringTable.bS()).Y * 6f : 60f;
            float padding = 20f;
            Vector2 labelPosition = new Vector2(centre.X, centre.Y - currentTileSize / 2f + lineOffset + padding);
            // Position is restored right after so other draws see the world position.
            TextRenderer.DrawWavingSegments(spriteBatch, font, TierLabels, labelPosition, 2f, 1.2f, Color.Black * 0.7f, 20f);
            this.Position = savedPosition;
        }

        /// <summary>
        /// Drawn only when CanUpgrade is true. Uses the same position swap as DrawTitle, with the
        /// labels 20 px below the tile top and a smaller wave.
        /// </summary>
        public void DrawHint(SpriteBatch spriteBatch)
        {
            if (!this.CanUpgrade())
            {
                return;
            }

            TileMap grid = GameSession.GetInstance().Grid;
            if (grid == null)
            {
                return;
            }

            Vector2 savedPosition = this.Position;
            if (IsoGrid.IsometricEnabled)
            {
                float isoTile = grid.GetTileSize();
                Vector2 tileCentre = savedPosition + new Vector2(isoTile / 2f, isoTile / 2f);
                Vector2 screenCentre = IsoGrid.WorldToScreen(tileCentre.X, tileCentre.Y);
                this.Position = screenCentre - new Vector2(isoTile / 2f, isoTile / 2f);
            }

            float currentTileSize = grid.GetTileSize();
            Vector2 centre = this.Position + new Vector2(currentTileSize / 2f, currentTileSize / 2f);
            SpriteFont font = GameSession.GetInstance().Font;
            Vector2 hintPosition = new Vector2(centre.X, centre.Y - currentTileSize / 2f + 20f);
            TextRenderer.DrawWavingSegments(spriteBatch, font, ExtraTierLabels, hintPosition, 1.3f, 1.1f, Color.Black * 0.7f, 10f);
            this.Position = savedPosition;
        }
    }
}
