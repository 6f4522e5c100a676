/*
 * Renders one enemy per frame in a fixed layer order: aura, active-unit halo, pulse, target
 * marker, optional outline shader, sprite with shadows, shield flare, labels, markers, health bar,
 * element dots, stack marker, boss status and attachments. Draw temporarily replaces Position with
 * its screen-space value so every nested drawing helper sees screen coordinates, then puts the
 * world value back at the end. The health bar and info plate draw text through cached helpers that
 * rebuild and re-measure their strings only when the values behind them change. The SpriteBatch
 * must already be begun when Draw is called, because the outline path ends it and restarts it.
 */
using System;
using App.Rendering;
using App.Strings;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#nullable disable
namespace Effects2;

public partial class Enemy
{
    /// <summary>
    /// Returns before touching any state when the unit is dead, flagged IsFrozen2, outside the
    /// grid, or hidden. After Position is swapped there is no early return, so the restore at the
    /// end always runs on a normal exit.
    /// </summary>
    public void Draw(SpriteBatch spriteBatch)
    {
        if (!IsAlive())
            return;
        if (IsFrozen2)
            return;
        TileMap grid = GameSession.GetInstance().Grid;
        // Converts world pixels to a tile index by integer division, e.g. Position (100, 70) with
        // 32-pixel tiles gives cell (3, 2).
        Point cell = new Point((int) (Position.X / grid.GetTileSize()), (int) (Position.Y / grid.GetTileSize()));
        if (cell.X < 0 || cell.Y < 0 || cell.X >= grid.GetWidth() || cell.Y >= grid.GetHeight())
            return;
        // Outside an active dialog, only units standing on a TileKind.B cell are drawn.
        if (GameSession.GetInstance().ActiveDialog == null && grid.Cells[cell.X, cell.Y] != TileKind.B)
            return;
        Vector2 oldPosition = Position;
        if (IsoGrid.IsometricEnabled)
            Position = IsoGrid.WorldToScreen(oldPosition.X, oldPosition.Y);
        // This is a reference comparison, not a string comparison, so the profile lookup reruns
        // only when Label points to a different string instance. Equal text in a new instance also
        // triggers a reload.
        if ((object) loadedStyleName != (object) Label)
        {
            loadedStyleName = Label;
            profile = MinionRegistry.Find(Label);
        }

        if (profile != null && profile.IsUnique)
        {
            // Radius is the larger sprite side times 1.1, times the animation scale on the
            // controller path, times FervorMultiplier. For example, 40x32 with no controller and a
            // multiplier of 1 gives 44, and the aura centre sits 44 * 0.28 = 12.32 pixels below
            // Position.
            float auraRadius = (CanUseController ? Math.Max(width, height) * AnimatedSprite.Scale * 1.1f : Math.Max(width, height) * 1.1f) * FervorMultiplier();
            // The primary element's colour replaces the profile colour only for the one Label that
            // matches this string-table entry, and only when an element is set.
            Color auraColour = Label == StringTable.ji() && GetPrimaryElement() != default
                ? ElementSpread.ElementColor(GetPrimaryElement())
                : profile.Color;
            AuraRenderer.DrawAura(spriteBatch, new Vector2(Position.X, Position.Y + auraRadius * 0.28f), auraRadius, auraColour, Id);
        }

        // Soft halo behind the active unit's sprite.
        if (GameSession.GetInstance().GetActiveEntity() == this)
        {
            float selfBacklightRadius = (CanUseController ? Math.Max(width, height) * AnimatedSprite.Scale * 1.1f : Math.Max(width, height) * 1.1f) * FervorMultiplier();
            Color selfBacklightColour = GetPrimaryElement() != default
                ? ElementSpread.ElementColor(GetPrimaryElement())
                : new Color(130, 205, 255);
            // The computed radius only sets the vertical offset. The glow itself is sized from
            // width * 0.55 * FervorMultiplier, e.g. 22 for a 40-pixel-wide unit at multiplier 1.
            GlowRenderer.DrawGlow(spriteBatch, new Vector2(Position.X, Position.Y + selfBacklightRadius * 0.28f), width * 0.55f * FervorMultiplier(), selfBacklightColour);
        }

        // Transient pulse fade-out.
        if (LastPulseTime >= 0.0)
        {
            // Normalises time since the pulse over 0.9 seconds, e.g. 0.45 s after LastPulseTime
            // gives 0.5. On reaching 1 the time is reset to -1, which disables this block until a
            // new pulse time is stored, and nothing is drawn on that frame.
            float elapsed = (float) ((GameSession.GetInstance().GetElapsedTime().TotalSeconds - LastPulseTime) / 0.9f);
            if (elapsed >= 1f)
            {
                LastPulseTime = -1.0;
            }
            else
            {
                float pulseRadius = (CanUseController ? Math.Max(width, height) * AnimatedSprite.Scale * 1.1f : Math.Max(width, height) * 1.1f) * FervorMultiplier();
                LightGlow.DrawGlowPulse(spriteBatch, new Vector2(Position.X, Position.Y + pulseRadius * 0.28f), LastPulseRange, HealTint, elapsed);
            }
        }

        // Marks the targeted unit's tile with waving text. ReservedCells lets each cell get the
        // marker only once, so several enemies aiming at one tile do not stack the text. The set
        // is not cleared in this method.
        if (currentTarget != null && currentTarget.RemainingLife() > 0L)
        {
            int tileSize = GameSession.GetInstance().Grid.GetTileSize();
            cell = new Point((int) (currentTarget.Position.X / tileSize), (int) (currentTarget.Position.Y / tileSize));
            if (!ReservedCells.Contains(cell))
            {
                ReservedCells.Add(cell);
                // Tile centre, e.g. cell (3, 2) with 32-pixel tiles gives (112, 80) before the
                // optional isometric conversion. The text is then lifted half a tile to y 64.
                Vector2 position = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(cell.X * tileSize + tileSize / 2f, cell.Y * tileSize + tileSize / 2f) : new Vector2(cell.X * tileSize + tileSize / 2f, cell.Y * tileSize + tileSize / 2f);
                SpriteFont font = GameSession.GetInstance().Font;
                Vector2 pos = new Vector2(position.X, position.Y - tileSize / 2f);
                TextRenderer.DrawWavingText(spriteBatch, font, StringTable.bS(), pos, Color.Red, 6f, 1.6f, Color.Black * 0.7f, 20f);
            }
        }
        bool elementOutline = GetPrimaryElement() != default && GetIsBoss();
        bool outlineActive = false;
        // The outline needs the post effect loaded and no external projector. Because the effect
        // must apply to this sprite alone, the current batch is ended and restarted in Immediate
        // mode with the effect, and restored after the sprite is drawn.
        if ((IsDirty || IsFrozen() || elementOutline) && !IsoGrid.ExternalProjectorEnabled && GameSession.GetInstance().textures.postEffect01 != null)
        {
            spriteBatch.End();
            outlineActive = true;
            float lifetime = (float) GameSession.GetInstance().GetElapsedTime().TotalSeconds;
            // Default red outline colour, used when the unit is frozen or dirty. The flash flag is
            // set for frozen units, and for the element outline below, but not for the dirty-only
            // case.
            Vector4 outlineColour = new Vector4(1f, 0.12f, 0.05f, 1f);
            bool outlineEnabled = IsFrozen();
            // The element colour is used only when neither frozen nor dirty apply. With two
            // different elements, the colour swings between them as sin(time * 2), a full cycle
            // about every 3.14 seconds.
            if (!IsFrozen() && !IsDirty && elementOutline)
            {
                Color elementColour = ElementSpread.ElementColor(GetPrimaryElement());
                if (GetSecondaryElement() != default && GetSecondaryElement() != GetPrimaryElement())
                {
                    Color secondary = ElementSpread.ElementColor(GetSecondaryElement());
                    float pulse = 0.5f + 0.5f * (float) Math.Sin(lifetime * 2.0);
                    elementColour = Color.Lerp(elementColour, secondary, pulse);
                }
                outlineColour = elementColour.ToVector4();
                outlineEnabled = true;
            }
            // Thickness priority is frozen 4, then dirty 3, then element-only 0.85.
            float outlineThickness = IsFrozen() ? 4f : IsDirty ? 3f : 0.85f;
            Effect outlineEffect = GameSession.GetInstance().textures.postEffect01;
            // Parameters are written after BindEffect and before Begin. The null-conditional calls
            // skip any parameter that is not present.
            BindEffect(outlineEffect);
            TimeParam?.SetValue(lifetime);
            ScaleParam?.SetValue(outlineThickness);
            OffsetParam?.SetValue(0.8f);
            FlashParam?.SetValue(outlineEnabled ? 1f : 0.0f);
            ColorParam?.SetValue(outlineColour);
            // The texture size fed to the shader comes from the animated frame on the controller
            // path, and from the static sprite frame otherwise.
            Vector2 outlineTextureSize = CanUseController ? AnimatedSprite.FrameSize : new Vector2(Sprite.FrameWidth, Sprite.FrameHeight);
            offsetParam?.SetValue(outlineTextureSize);
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, outlineEffect, GameSession.GetInstance().Camera2.Transform);
            ShaderPass.Apply();
        }
        // Tint pipeline: base colour, then a 65% blend toward green when Lane is non-negative,
        // then aggro red, aura tint and hit flash, each lerping from the previous result so the
        // later effects dominate.
        Color color = CanUseController && hasStatusEffect ? Color.White : GetTypeColor();
        if (Lane >= 0)
            color = Color.Lerp(color, new Color(50, 255, 70), 0.65f);
        if (IsTransformed() && !IsFrozen())
        {
            // The phase is offset by Id so that units do not pulse in step. The red blend
            // weight swings between 0.38 and 0.52.
            float aggroPulse = 0.5f + 0.5f * (float) Math.Sin((float) GameSession.GetInstance().GetElapsedTime().TotalSeconds * 6f + Id * 0.7f);
            Color aggroTarget = new Color(255, 55, 35);
            color = Color.Lerp(color, aggroTarget, 0.38f + 0.14f * aggroPulse);
        }
        if (TintBlend > 0f)
        {
            Color tintTarget = Color.Lerp(AuraColor, Color.White, 0.55f);
            // TintBlend only gates this step. The actual weight is half of GetPulseValue, toward
            // AuraColor lightened 55% toward white.
            color = Color.Lerp(color, tintTarget, 0.5f * GetPulseValue());
        }

        // The name says alpha, but the value is used as a size multiplier for the ember aura and
        // the sprite.
        float spawnAlpha = GetScaleMultiplier();
        if (hitFlashTimer > 0f)
        {
            // With the timer counting down from 0.4, t runs from 0 to 1. For the first 28% the
            // colour fades from 0.9 white toward the tint; after that red rises and falls on a
            // half sine. For example, a timer of 0.3 gives t = 0.25 and a white weight of about
            // 0.10, and a timer of 0.14 gives t = 0.65 and nearly full red.
            float t = 1f - hitFlashTimer / 0.4f;
            if (t < 0.28f)
            {
                color = Color.Lerp(color, Color.White, 0.9f * (1f - t / 0.28f));
            }
            else
            {
                float flash = (float) Math.Sin((t - 0.28f) / 0.72f * Math.PI);
                color = Color.Lerp(color, Color.Red, flash);
            }
        }
        if (IsEmittingEmbers())
        {
            float auraSize = Math.Max(width, height) * 1.1f * FervorMultiplier() * spawnAlpha * (CanUseController ? AnimatedSprite.Scale : 1f);
            DrawAura(spriteBatch, Position, auraSize);
        }
        // The sprite is skipped only when the external projector is enabled and CreatureRenderer
        // reports this entity as visible. The outline batch is still closed afterwards.
        if (!IsoGrid.ExternalProjectorEnabled || !CreatureRenderer.IsVisibleEntity(this))
        {
            if (CanUseController)
            {
                Vector2 position = Position;
                // The fade applies only to boosted units, premultiplied into the colour. It also
                // dims the second shadow below.
                float alpha = IsBoosted() ? MathHelper.Clamp(FadeAmount, 0f, 1f) : 1f;
                if (alpha < 1f)
                    color *= alpha;
                float airborneHeight = DashArcOffset();
                if (airborneHeight > 1f)
                {
                    position.Y -= airborneHeight;
                    Texture2D texture = GameSession.GetInstance().textures.GetTexture29();
                    if (texture != null)
                    {
                        // The shadow shrinks with height and stops shrinking at 0.4 from 360
                        // pixels up. For example, 300 pixels gives a scale of 0.5, so a 40-wide
                        // unit casts an 18x9 shadow at 20% black.
                        float shadowScale = MathHelper.Clamp(1f - airborneHeight / 600f, 0.4f, 1f);
                        float shadowWidth = width * 0.9f * shadowScale;
                        spriteBatch.Draw(texture, new Rectangle(
                            (int) (Position.X - shadowWidth / 2f),
                            (int) (Position.Y - shadowWidth * 0.25f),
                            (int) shadowWidth,
                            (int) (shadowWidth * 0.5f)), Color.Black * (0.4f * shadowScale));
                    }
                }
                // The shadow stays at the unit's real position while the sprite is lifted.
                if (IsBoosted() || IsSlowed())
                {
                    // For boosted or slowed units, Acceleration lifts the sprite further on top of
                    // the dash arc. Its shadow shrinks over 900 pixels down to 0.35, e.g. 450
                    // gives a scale of 0.5 and a 22-wide shadow for a 40-wide unit.
                    if (Acceleration > 1f)
                    {
                        position.Y -= Acceleration;
                        Texture2D texture = GameSession.GetInstance().textures.GetTexture29();
                        if (texture != null)
                        {
                            float renderShadowScale = MathHelper.Clamp(1f - Acceleration / 900f, 0.35f, 1f);
                            float renderShadowWidth = width * 1.1f * renderShadowScale;
                            spriteBatch.Draw(texture, new Rectangle(
                                (int) (Position.X - renderShadowWidth / 2f),
                                (int) (Position.Y - renderShadowWidth * 0.25f),
                                (int) renderShadowWidth,
                                (int) (renderShadowWidth * 0.5f)), Color.Black * (0.45f * renderShadowScale * alpha));
                        }
                    }
                }
                // Drawn at the lifted position with size max side * scale * 1.1 * fervor * spawn
                // multiplier, the same base size used for the aura radius above.
                AnimatedSprite.Draw(spriteBatch, position, Math.Max(width, height) * AnimatedSprite.Scale * 1.1f * FervorMultiplier() * spawnAlpha, color, 1f);
            }
            else
            {
                // The static-sprite path applies only the dash lift. It has no shadow, no fade and
                // no Acceleration lift.
                Vector2 position = Position;
                float airborneHeight = DashArcOffset();
                if (airborneHeight > 1f)
                {
                    position.Y -= airborneHeight;
                }
                Sprite.Draw(spriteBatch, position, false, Math.Max(width, height) * 1.1f * FervorMultiplier() * spawnAlpha, color, 1f);
            }
        }
        if (outlineActive)
        {
            spriteBatch.End();
            // Restarts in Deferred mode without an effect, so after an outlined unit the batch no
            // longer carries whatever settings the caller began with.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, GameSession.GetInstance().Camera2.Transform);
        }
        if (Shield > 0L)
        {
            float flareRadius = (CanUseController ? Math.Max(width, height) * AnimatedSprite.Scale * 1.1f : Math.Max(width, height) * 1.1f) * FervorMultiplier();
            // The flare radius is 28% of the same base radius used by the aura.
            FlareRenderer.DrawFlare(spriteBatch, Position, flareRadius * 0.28f, Id);
        }
        if (IsFrozen() && Health > 0L)
        {
            SpriteFont font = GameSession.GetInstance().Font;
            // The label sits 55% of the scaled sprite size above the centre, e.g. 24.2 pixels for
            // a 40-pixel unit.
            Vector2 pos = new Vector2(Position.X, Position.Y - Math.Max(width, height) * 1.1f * 0.55f);
            TextRenderer.DrawWavingText(spriteBatch, font, StringTable.aDy(), pos, Color.Red, 1.6f, 1.1f, Color.Black * 0.7f, 10f);
        }
        foreach (Marker marker in activeEffects)
        {
            if (sharedSprite != null)
            {
                float fade = MathHelper.Clamp(marker.Scale, 0f, 1f);
                // Each marker is red at 20% opacity, further scaled by its Scale clamped to 0..1.
                // It is drawn centred on the texture at half size.
                Color markerColour = new Color(255, 0, 0) * 0.2f * fade;
                Vector2 position = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(marker.Location.X, marker.Location.Y) : marker.Location;
                spriteBatch.Draw(sharedSprite, position, null, markerColour, 0f, new Vector2(sharedSprite.Width / 2, sharedSprite.Height / 2), 0.5f, SpriteEffects.None, 0.0f);
            }
        }
        // Boosted units get no bar. Others show one only when damaged or shielded, and only if the
        // health-bar setting is on.
        if (!IsBoosted())
        {
            if (Health < MaxHealth || Shield > 0L)
            {
                if (EvvaBex.Settings.SettingsManager.Current.ShowHealthBars)
                    DrawHealthBar(spriteBatch);
            }
        }
        // Dots are skipped while the outline is active, since the outline already shows the
        // element colour.
        if (GetPrimaryElement() != default && !outlineActive)
            DrawStatusDots(spriteBatch);
        if (HasStacks())
            DrawMarker(spriteBatch);
        if (GetIsBoss() && GetStatus() != null)
            GetStatus().Draw(spriteBatch, Position, width);
        foreach (FloatingText text in attachments)
            text.Draw(spriteBatch, GameSession.GetInstance().HudFont);
        // Restores the world position so that game logic never sees the screen-space value.
        Position = oldPosition;
    }

    /// <summary>
    /// Draws either the wide boss bar or the compact standard bar above GetBounds. When
    /// GetLastHitTick is positive, the bar is moved up and DrawInfoPlate fills the space beneath
    /// it.
    /// </summary>
    private void DrawHealthBar(SpriteBatch spriteBatch)
    {
        Texture2D pixel = GameSession.GetInstance().textures.GetTexture01();
        GameSession.GetInstance().textures.GetSprite09();
        SpriteFont font = GameSession.GetInstance().Font;
        // Fill fraction clamped to 0..1, so overheal never draws past the bar.
        float healthRatio = MathHelper.Clamp((float) Health / MaxHealth, 0f, 1f);
        Rectangle bounds = GetBounds();
        if (GetIsBoss())
        {
            float textScale = 1.5f;
            UpdateHealthText(font);
            string healthText = dialogueKey;
            Vector2 textSize = healthTextSize * textScale;
            // The bar fits the 1.5x health text plus 60 pixels, but is never under 200. For
            // example, text 100 wide gives 150 + 60 = 210.
            int barWidth = Math.Max((int) (textSize.X + 60f), 200);
            int barHeight = 32;
            int border = 3;
            float barX = bounds.X + bounds.Width / 2f - barWidth / 2f;
            Vector2 barPos = new Vector2(barX, bounds.Y - barHeight - 25);
            if (GetLastHitTick() > 0L)
                barPos.Y -= 24f;
            // Layers, back to front: 3-pixel black border, state-coloured frame darkened 35%, dark
            // background, health fill, a highlight on the top third, then a 20-pixel glow past the
            // fill edge. The glow is cut to the empty width, so at full health it has zero width.
            spriteBatch.Draw(pixel, new Rectangle((int) barPos.X - border, (int) barPos.Y - border, barWidth + border * 2, barHeight + border * 2), Color.Black);
            Color frameColour = Color.Lerp(Core.GlowRenderer.GetStateColor(this), Color.Black, 0.35f);
            spriteBatch.Draw(pixel, new Rectangle((int) barPos.X - 1, (int) barPos.Y - 1, barWidth + 2, barHeight + 2), frameColour);
            spriteBatch.Draw(pixel, new Rectangle((int) barPos.X, (int) barPos.Y, barWidth, barHeight), new Color(20, 15, 25) * 0.95f);
            Color healthColour = GetHealthColor(healthRatio);
            int fillWidth = (int) (barWidth * healthRatio);
            spriteBatch.Draw(pixel, new Rectangle((int) barPos.X, (int) barPos.Y, fillWidth, barHeight), healthColour);
            spriteBatch.Draw(pixel, new Rectangle((int) barPos.X, (int) barPos.Y, fillWidth, barHeight / 3), Color.White * 0.25f);
            spriteBatch.Draw(pixel, new Rectangle((int) barPos.X + fillWidth, (int) barPos.Y, Math.Min(20, barWidth - fillWidth), barHeight), healthColour * 0.3f);
            // Text is centred in the bar using the cached size scaled by 1.5, with a black copy
            // offset 2 pixels as a drop shadow.
            Vector2 textPos = new Vector2(barPos.X + (barWidth - textSize.X) / 2f, barPos.Y + (barHeight - textSize.Y) / 2f);
            spriteBatch.DrawString(font, healthText, textPos + new Vector2(2f, 2f), Color.Black * 0.8f, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, healthText, textPos, Color.White, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
            Color cornerColour = healthColour * 0.7f;
            int cornerLength = 6;
            int left = (int) barPos.X - border;
            int top = (int) barPos.Y - border;
            int right = (int) barPos.X + barWidth + border;
            int bottom = (int) barPos.Y + barHeight + border;
            // Each pair draws one L-shaped bracket, 6 pixels long and 2 thick, at a corner of the
            // outer border.
            spriteBatch.Draw(pixel, new Rectangle(left, top, cornerLength, 2), cornerColour);
            spriteBatch.Draw(pixel, new Rectangle(left, top, 2, cornerLength), cornerColour);
            spriteBatch.Draw(pixel, new Rectangle(right - cornerLength, top, cornerLength, 2), cornerColour);
            spriteBatch.Draw(pixel, new Rectangle(right - 2, top, 2, cornerLength), cornerColour);
            spriteBatch.Draw(pixel, new Rectangle(left, bottom - 2, cornerLength, 2), cornerColour);
            spriteBatch.Draw(pixel, new Rectangle(left, bottom - cornerLength, 2, cornerLength), cornerColour);
            spriteBatch.Draw(pixel, new Rectangle(right - cornerLength, bottom - 2, cornerLength, 2), cornerColour);
            spriteBatch.Draw(pixel, new Rectangle(right - 2, bottom - cornerLength, 2, cornerLength), cornerColour);
            if (GetLastHitTick() > 0L)
            {
                // The plate goes barHeight + border + 4 = 39 pixels below the bar top, inside the
                // 24 pixels the bar was raised.
                DrawInfoPlate(spriteBatch, barPos, barWidth, barHeight + border + 4, true);
                return;
            }
        }
        else
        {
            int barWidth = 60;
            int barHeight = 7;
            int border = 1;
            float barX = bounds.X + bounds.Width / 2f - barWidth / 2f;
            Vector2 barPos = new Vector2(barX, bounds.Y - barHeight - 8);
            if (GetLastHitTick() > 0L)
                barPos.Y -= 14f;
            // Standard bar is 60x7 with a 1-pixel border tinted 25% toward black. The fill is
            // drawn only when at least one pixel wide.
            spriteBatch.Draw(pixel, new Rectangle((int) barPos.X - border, (int) barPos.Y - border, barWidth + border * 2, barHeight + border * 2), Color.Lerp(Core.GlowRenderer.GetStateColor(this), Color.Black, 0.25f));
            spriteBatch.Draw(pixel, new Rectangle((int) barPos.X, (int) barPos.Y, barWidth, barHeight), new Color(30, 25, 35));
            Color healthColour = GetHealthColor(healthRatio);
            int fillWidth = (int) (barWidth * healthRatio);
            if (fillWidth > 0)
            {
                spriteBatch.Draw(pixel, new Rectangle((int) barPos.X, (int) barPos.Y, fillWidth, barHeight), healthColour);
                spriteBatch.Draw(pixel, new Rectangle((int) barPos.X, (int) barPos.Y, fillWidth, barHeight / 2), Color.White * 0.2f);
                spriteBatch.Draw(pixel, new Rectangle((int) barPos.X, (int) barPos.Y + barHeight - 1, fillWidth, 1), Color.Black * 0.3f);
            }
            Color tickColour = Color.Black * 0.4f;
            for (int i = 1; i <= 3; i++)
            {
                // Quarter ticks at 15, 30 and 45 pixels from the left edge.
                int tickX = (int) (barPos.X + barWidth * (i / 4f));
                spriteBatch.Draw(pixel, new Rectangle(tickX, (int) barPos.Y, 1, barHeight), tickColour);
            }
            if (Shield > 0L)
            {
                // A 3-pixel shield strip sits 2 pixels above the bar, sized by Shield / MaxHealth
                // clamped to 1 and never under 2 pixels. For example, shield 50 of max 200 gives
                // 15 pixels.
                float shieldRatio = MathHelper.Clamp((float) ((double) Shield / MaxHealth), 0f, 1f);
                int shieldHeight = 3;
                int shieldWidth = Math.Max(2, (int) (barWidth * shieldRatio));
                spriteBatch.Draw(pixel, new Rectangle((int) barPos.X - border, (int) barPos.Y - shieldHeight - 2 - border, barWidth + border * 2, shieldHeight + border * 2), Color.Black * 0.9f);
                spriteBatch.Draw(pixel, new Rectangle((int) barPos.X, (int) barPos.Y - shieldHeight - 2, barWidth, shieldHeight), new Color(15, 30, 45));
                spriteBatch.Draw(pixel, new Rectangle((int) barPos.X, (int) barPos.Y - shieldHeight - 2, shieldWidth, shieldHeight), Color.DeepSkyBlue);
                spriteBatch.Draw(pixel, new Rectangle((int) barPos.X, (int) barPos.Y - shieldHeight - 2, shieldWidth, 1), Color.White * 0.35f);
            }
            if (GetLastHitTick() > 0L)
                DrawInfoPlate(spriteBatch, barPos, barWidth, barHeight + border + 2, false);
        }
    }

    /// <summary>
    /// Cache keyed on GetLastHitTick. It rebuilds three strings (the value, a percentage and the
    /// raw count) and their measured sizes only when the tick changes, so text is not re-formatted
    /// every frame.
    /// </summary>
    private void UpdateValueText(SpriteFont font)
    {
        if (lastCount == GetLastHitTick())
            return;
        lastCount = GetLastHitTick();
        // The percentage is v / (v + 100) * 100, which rises with diminishing returns: 50 gives
        // about 33.3, 100 gives 50, and it stays below 100 for positive values.
        float percent = (float) GetLastHitTick() / (GetLastHitTick() + 100L) * 100f;
        soundEffect = GetLastHitTick().ToString(StringTable.DO());
        musicTrack = StringTable.gB() + percent.ToString(StringTable.DX()) + StringTable.aDZ();
        animationName = $"{GetLastHitTick()}";
        spawnOffset = font.MeasureString(soundEffect);
        percentSize = font.MeasureString(musicTrack);
        countSize = font.MeasureString(animationName);
    }

    /// <summary>
    /// Cache keyed on both Health and MaxHealth. It stores the health text and its unscaled size,
    /// which the boss bar multiplies by 1.5.
    /// </summary>
    private void UpdateHealthText(SpriteFont font)
    {
        if (lastBurnTick == Health && lastMaxHealth == MaxHealth)
            return;
        lastBurnTick = Health;
        lastMaxHealth = MaxHealth;
        dialogueKey = Health.ToString(StringTable.DO()) + StringTable.DA() + MaxHealth.ToString(StringTable.DO());
        healthTextSize = font.MeasureString(dialogueKey);
    }

    /// <summary>
    /// Rebuilds the level and stack-bonus strings only when chargeHits or chargeStacks change. A
    /// change in GetStackBonus alone does not refresh the text.
    /// </summary>
    private void UpdateLevelText(SpriteFont font)
    {
        if (lastLevel == chargeHits && lastLevelProgress == chargeStacks)
            return;
        lastLevel = chargeHits;
        lastLevelProgress = chargeStacks;
        idleAnimation = StringTable.Fg() + chargeHits;
        levelTextSize = font.MeasureString(idleAnimation);
        deathAnimation = StringTable.bm() + (GetStackBonus() * 100f).ToString(StringTable.DS()) + StringTable.Dq();
        patrolEnd = font.MeasureString(deathAnimation);
    }

    /// <summary>
    /// The large plate centres icon, value and smaller percentage text across plateWidth. The small
    /// plate shows only the icon and count. Both refresh the cached strings first.
    /// </summary>
    private void DrawInfoPlate(SpriteBatch spriteBatch, Vector2 anchor, int plateWidth, int offsetY, bool large)
    {
        Texture2D pixel = GameSession.GetInstance().textures.GetTexture01();
        Texture2D icon = GameSession.GetInstance().textures.GetSprite09();
        SpriteFont font = GameSession.GetInstance().Font;
        UpdateValueText(font);
        if (large)
        {
            int iconSize = 20;
            float textScale = 1f;
            string valueText = soundEffect;
            string percentText = musicTrack;
            Vector2 valueSize = spawnOffset * textScale;
            Vector2 percentTextSize = percentSize * textScale * 0.8f;
            // Content width is icon + 4 + value + 4 + percent at 0.8 scale. For example, value 30
            // and percent 50 give 20 + 4 + 30 + 4 + 40 = 98, so on a 210 bar the content starts 56
            // pixels in.
            float contentWidth = iconSize + 4 + valueSize.X + 4f + percentTextSize.X;
            float x = anchor.X + (plateWidth - contentWidth) / 2f;
            float y = anchor.Y + offsetY;
            // The background pads 4 pixels left and right and 2 top and bottom around the icon
            // row, with half-opacity lines on its top and bottom edges.
            Rectangle background = new Rectangle((int) (x - 4f), (int) (y - 2f), (int) (contentWidth + 8f), iconSize + 4);
            spriteBatch.Draw(pixel, background, new Color(40, 35, 50) * 0.9f);
            spriteBatch.Draw(pixel, new Rectangle(background.X, background.Y, background.Width, 1), Color.SandyBrown * 0.5f);
            spriteBatch.Draw(pixel, new Rectangle(background.X, background.Bottom - 1, background.Width, 1), Color.SandyBrown * 0.5f);
            if (icon != null)
                spriteBatch.Draw(icon, new Rectangle((int) x, (int) y, iconSize, iconSize), Color.White);
            Vector2 valuePos = new Vector2(x + iconSize + 4f, y + (iconSize - valueSize.Y) / 2f);
            spriteBatch.DrawString(font, valueText, valuePos + new Vector2(1f, 1f), Color.Black * 0.6f, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, valueText, valuePos, Color.SandyBrown, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
            Vector2 percentPos = new Vector2(valuePos.X + valueSize.X + 4f, y + (iconSize - percentTextSize.Y) / 2f);
            spriteBatch.DrawString(font, percentText, percentPos, Color.Gray * 0.8f, 0f, Vector2.Zero, textScale * 0.8f, SpriteEffects.None, 0f);
            return;
        }
        int smallIconSize = 10;
        float smallScale = 0.6f;
        string countText = animationName;
        // The small plate uses a 10-pixel icon and count text at 0.6 scale, with 2 and 1 pixels of
        // padding.
        Vector2 countTextSize = countSize * smallScale;
        float smallWidth = smallIconSize + 3 + countTextSize.X;
        float smallX = anchor.X + (plateWidth - smallWidth) / 2f;
        float smallY = anchor.Y + offsetY;
        spriteBatch.Draw(pixel, new Rectangle((int) (smallX - 2f), (int) (smallY - 1f), (int) (smallWidth + 4f), smallIconSize + 2), new Color(40, 35, 50) * 0.85f);
        if (icon != null)
            spriteBatch.Draw(icon, new Rectangle((int) smallX, (int) smallY, smallIconSize, smallIconSize), Color.White);
        Vector2 countPos = new Vector2(smallX + smallIconSize + 3f, smallY + (smallIconSize - countTextSize.Y) / 2f);
        spriteBatch.DrawString(font, countText, countPos, Color.SandyBrown, 0f, Vector2.Zero, smallScale, SpriteEffects.None, 0f);
    }

    /// <summary>
    /// Draws one glowing dot per distinct element, 4 pixels above the unit's bounds. It does
    /// nothing if the pixel texture is missing.
    /// </summary>
    private void DrawStatusDots(SpriteBatch spriteBatch)
    {
        Texture2D pixel = GameSession.GetInstance().textures.GetTexture01();
        if (pixel == null)
            return;
        // A second dot appears only when a secondary element is set and differs from the primary.
        int dotCount = GetSecondaryElement() != default && GetSecondaryElement() != GetPrimaryElement() ? 2 : 1;
        Rectangle bounds = GetBounds();
        float centerX = bounds.X + bounds.Width / 2f;
        float dotY = bounds.Y - 4f;
        // Dots are 6 wide with 3-pixel gaps. Two dots make a 15-pixel row starting 7.5 left of
        // centre, with centres at +3 and +12.
        float rowWidth = dotCount * 6f + (dotCount - 1) * 3f;
        float startX = centerX - rowWidth / 2f;
        float time = (float) GameSession.GetInstance().GetElapsedTime().TotalSeconds;
        // Brightness swings between 0.78 and 1.0. The phase is offset by Id so units do not
        // pulse in step.
        float pulse = 0.78f + 0.22f * (float) Math.Sin(time * 4f + Id * 0.7f);
        for (int i = 0; i < dotCount; i++)
        {
            Color dotColour = ElementSpread.ElementColor(i == 0 ? GetPrimaryElement() : GetSecondaryElement());
            float dotX = startX + i * 9f + 3f;
            // Each dot stacks a 12-pixel glow at 26% brightness, a 6-pixel body and a 2-pixel
            // white core. The fractional sizes truncate to whole pixels in the rectangles.
            float glowSize = 12.599999f;
            spriteBatch.Draw(pixel, new Rectangle((int) (dotX - glowSize / 2f), (int) (dotY - glowSize / 2f), (int) glowSize, (int) glowSize), dotColour * (0.26f * pulse));
            spriteBatch.Draw(pixel, new Rectangle((int) (dotX - 3f), (int) (dotY - 3f), 6, 6), dotColour * pulse);
            float coreSize = 2.6999998f;
            spriteBatch.Draw(pixel, new Rectangle((int) (dotX - coreSize / 2f), (int) (dotY - coreSize / 2f), (int) Math.Max(1f, coreSize), (int) Math.Max(1f, coreSize)), Color.White * (0.85f * pulse));
        }
    }
}
