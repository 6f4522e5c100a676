/*
 * Draws one creature each frame into a SpriteBatch that the caller has already begun. Draw returns
 * early for creatures with no health, flagged by IsDead2, off the map, or on an unrevealed tile
 * outside battle. Otherwise it layers ground markers, then the body with its tints, shadows and
 * overlays, then shields, bars, debuff marks, icons and status effects. Position is swapped for
 * its isometric screen point and restored at the end, so helpers that read Position in between get
 * screen coordinates. A glow ends the caller's batch and reopens it with a shader in Immediate
 * mode, then reopens it in Deferred mode. The Update*Text methods cache label strings and their
 * measured sizes, which DrawHealthBar and DrawNameplate read.
 */
namespace Game
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;
    using System.Collections.Generic;

    public partial class Creature
    {
        /// <summary>
        /// Colour of the timed hit pulse. Being static readonly, it can only be assigned by a
        /// static initializer or static constructor, and every creature shares it.
        /// </summary>
        private readonly static Microsoft.Xna.Framework.Color PoisonColor;
        /// <summary>
        /// Base of the dissipate tint: while DissipateTimer is positive, Draw blends toward a 55%
        /// mix of this colour and white.
        /// </summary>
        private Microsoft.Xna.Framework.Color AuraColor;
        /// <summary>
        /// Each entry is drawn as a faint red mark at its own Offset. That is a world position,
        /// independent of this creature's Position, and its alpha follows Scale clamped to 0..1.
        /// </summary>
        private System.Collections.Generic.List<Anchor> ActiveDebuffs;
        /// <summary>
        /// Drawn last in Draw, after the body and all bars, so these effects sit on top.
        /// </summary>
        internal System.Collections.Generic.List<global::Gameplay.StatusEffect> ActiveEffects;
        private global::Gameplay.StaticSprite Animator;
        /// <summary>
        /// Draw uses Controller when HasSprite() is true and Animator otherwise; each branch
        /// dereferences only its own one.
        /// </summary>
        private global::Gameplay.SpriteAnimator Controller;
        /// <summary>
        /// When set on a creature with a sprite, the base draw colour is plain white instead of
        /// GetAuraColor().
        /// </summary>
        private bool useWhiteTint;
        /// <summary>
        /// Shared by all creatures; debuff marks are skipped while it is null.
        /// </summary>
        private static Microsoft.Xna.Framework.Graphics.Texture2D SharedSprite;
        /// <summary>
        /// The six glow parameters are static and shared, and each is written only when non-null.
        /// Go by what is written, not by the names: ParamTint gets the time, ParamTime the glow
        /// strength, ParamGlow 0.8, ParamScale the tint switch, ParamOffset the glow colour and
        /// ParamAlpha the frame size.
        /// </summary>
        private static Microsoft.Xna.Framework.Graphics.EffectParameter ParamTint;
        private static Microsoft.Xna.Framework.Graphics.EffectParameter ParamTime;
        private static Microsoft.Xna.Framework.Graphics.EffectParameter ParamGlow;
        private static Microsoft.Xna.Framework.Graphics.EffectParameter ParamScale;
        private static Microsoft.Xna.Framework.Graphics.EffectParameter ParamOffset;
        private static Microsoft.Xna.Framework.Graphics.EffectParameter ParamAlpha;
        /// <summary>
        /// Applied right after the shader batch begins, so the pass state is in effect for the
        /// Immediate-mode body draw.
        /// </summary>
        private static Microsoft.Xna.Framework.Graphics.EffectPass shaderPass;
        /// <summary>
        /// When positive, Essence adds a shield ring and a blue bar above the health bar. It also
        /// makes the health bar appear even at full health.
        /// </summary>
        public long Essence;
        public string AbilityName;
        /// <summary>
        /// Key and Container cache the AbilityRegistry.Find result for the AbilityName string
        /// reference last seen.
        /// </summary>
        private string Key;
        private Slot Container;
        /// <summary>
        /// Phase and Clock are absolute times in seconds, compared with the game's elapsed time.
        /// The white overlay fades over the 0.45 s before Phase and is held at half strength or
        /// more while Clock is still ahead.
        /// </summary>
        internal double Phase;
        internal double Clock;
        /// <summary>
        /// Read on a 0.4-second scale: 0.4 means the flash has just started and 0 means it is over.
        /// </summary>
        private float hitFlashTimer;
        private float DissipateTimer;
        private float Brace;
        /// <summary>
        /// Start time in seconds of the hit pulse. Any negative value means no pulse, and Draw sets
        /// it to -1 once 0.9 s have passed.
        /// </summary>
        private double hitEffectStart;
        /// <summary>
        /// Lifts the sprite, and draws a ground shadow, only for sprite creatures that are
        /// empowered or shrunk.
        /// </summary>
        public float FallHeight;
        /// <summary>
        /// Honoured only while IsEmpowered() is true; it is clamped to 0..1 before it scales the
        /// colour.
        /// </summary>
        public float Opacity;
        /// <summary>
        /// A negative OwnerId skips the owner tint in Draw.
        /// </summary>
        public int OwnerId;
        public long MaxHealth;
        public Microsoft.Xna.Framework.Vector2 Position;
        /// <summary>
        /// While its GetRemaining() is positive, a red label is drawn once over the tile containing
        /// its Origin.
        /// </summary>
        private DamageZone Host;
        /// <summary>
        /// Skips drawing entirely. This differs from IsDead(), which only adds a red blink.
        /// </summary>
        public bool IsDead2;
        public bool IsDisabled;
        /// <summary>
        /// Hits and Shots are the cache keys UpdateLevelText compares against lastSell and
        /// lastCast.
        /// </summary>
        private int Hits;
        private int Shots;
        /// <summary>
        /// Mark, Sigil and Glyph are the nameplate strings. Pivot, Origin and Focal hold their
        /// unscaled measured sizes, in that order.
        /// </summary>
        private string Mark;
        private string Sigil;
        private string Glyph;
        private Microsoft.Xna.Framework.Vector2 Pivot;
        private Microsoft.Xna.Framework.Vector2 Origin;
        private Microsoft.Xna.Framework.Vector2 Focal;
        /// <summary>
        /// InstallTick value the nameplate strings were last built for.
        /// </summary>
        private long cachedCount;
        /// <summary>
        /// Banner is the health text and Aim its unscaled measured size, rebuilt only when health
        /// or MaxHealth changes.
        /// </summary>
        private string Banner;
        private Microsoft.Xna.Framework.Vector2 Aim;
        private long cachedHealth;
        private long cachedMaxHealth;
        /// <summary>
        /// Motto and Rune are the level strings; Cursor and Marker hold their measured sizes.
        /// </summary>
        private string Motto;
        private string Rune;
        private Microsoft.Xna.Framework.Vector2 Cursor;
        private Microsoft.Xna.Framework.Vector2 Marker;
        private int lastSell;
        private int lastCast;
        /// <summary>
        /// The larger of BodyWidth and BodyHeight, times 1.1, is the base of every size Draw
        /// computes.
        /// </summary>
        private int BodyWidth;
        private int BodyHeight;
        /// <summary>
        /// Static, so shared across all creatures. Draw only adds cells to it, so once any creature
        /// labels a cell, no other creature's label is drawn there.
        /// </summary>
        private static System.Collections.Generic.HashSet<Microsoft.Xna.Framework.Point> reservedCells;

        /// <summary>
        /// Must be called between Begin and End on spriteBatch, because the glow path ends and
        /// restarts the batch.
        /// </summary>
        public void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {
            if (!this.HasHealth())
            {
                return;
            }
            if (this.IsDead2)
            {
                return;
            }
            // Converts world position to a tile cell by dividing each axis by the tile size.
            // Example: Position (130, 70) with 32-px tiles gives cell (4, 2).
            DungeonMap map = (global::Gameplay.MainGame.Instance().tileMap);
            Microsoft.Xna.Framework.Point cell = new Microsoft.Xna.Framework.Point((int)(this.Position.X / (float)map.TileSize()), (int)(this.Position.Y / (float)map.TileSize()));
            // Bounds check before Tiles2 is indexed. X is tested against Rows() and Y against
            // Columns(), matching how Tiles2 is indexed below.
            if (cell.X < 0 || cell.Y < 0 || cell.X >= map.Rows() || cell.Y >= map.Columns())
            {
                return;
            }
            // Outside a battle, creatures on tiles that are not Revealed stay hidden; during a
            // battle they are drawn whatever the tile state.
            if (global::Gameplay.MainGame.Instance().ActiveBattle == null && map.Tiles2[cell.X, cell.Y] != Tile.Revealed)
            {
                return;
            }
            // From here until the restore at the end there is no return, so Position always gets
            // its world value back.
            Microsoft.Xna.Framework.Vector2 savedPosition = this.Position;
            if (Camera.IsIsometric)
            {
                this.Position = Camera.ToScreen(savedPosition.X, savedPosition.Y);
            }
            // A reference compare, so a new string instance with the same text just repeats the
            // lookup. This keeps AbilityRegistry.Find off the per-frame path while AbilityName is
            // unchanged.
            if ((object)this.Key != (object)this.AbilityName)
            {
                this.Key = this.AbilityName;
                this.Container = AbilityRegistry.Find(this.AbilityName);
            }
            if (this.Container != null && this.Container.HasAura)
            {
                // Example: BodyWidth 40, BodyHeight 50, no sprite and stack bonus 1 give a size of
                // 55, and the ring is centred 55 × 0.28 = 15.4 px below Position.
                float auraSize = (this.HasSprite() ? ((float)System.Math.Max(this.BodyWidth, this.BodyHeight) * this.Controller.Scale() * 1.1f) : ((float)System.Math.Max(this.BodyWidth, this.BodyHeight) * 1.1f)) * this.GetStackBonus();
                // The element colour replaces the container tint only when AbilityName equals Km()
                // and a primary element exists.
                Microsoft.Xna.Framework.Color auraTint = (this.AbilityName == Localization.LocalizedText.Km() && this.PrimaryElement() != ElementType.None) ? global::Gameplay.ElementColors.Get(this.PrimaryElement()) : this.Container.Tint;
                global::Gameplay.AuraRing.Draw(spriteBatch, new Microsoft.Xna.Framework.Vector2(this.Position.X, this.Position.Y + auraSize * 0.28f), auraSize, auraTint, this.Id());
            }
            // Reference compare against the game's Spell(): the selection marker appears under
            // this instance only.
            if ((object)global::Gameplay.MainGame.Instance().Spell() == (object)this)
            {
                float selectionSize = (this.HasSprite() ? ((float)System.Math.Max(this.BodyWidth, this.BodyHeight) * this.Controller.Scale() * 1.1f) : ((float)System.Math.Max(this.BodyWidth, this.BodyHeight) * 1.1f)) * this.GetStackBonus();
                Microsoft.Xna.Framework.Color selectionColor = this.PrimaryElement() != ElementType.None ? global::Gameplay.ElementColors.Get(this.PrimaryElement()) : new Microsoft.Xna.Framework.Color(130, 205, 255);
                global::Boss.SelectionMarker.Draw(spriteBatch, new Microsoft.Xna.Framework.Vector2(this.Position.X, this.Position.Y + selectionSize * 0.28f), (float)this.BodyWidth * 0.55f * this.GetStackBonus(), selectionColor);
            }
            if (this.hitEffectStart >= 0)
            {
                // Seconds since the pulse started, divided by 0.9. Example: started at 10.0, now
                // 10.45, gives 0.5.
                float hitProgress = (float)((global::Gameplay.MainGame.Instance().Elapsed().TotalSeconds - this.hitEffectStart) / 0.8999999761581421);
                if (hitProgress >= 1)
                {
                    this.hitEffectStart = -1;
                }
                else
                {
                    // pulseSize only sets the vertical offset of the pulse centre; Brace is what
                    // gets passed to DrawPulse.
                    float pulseSize = (this.HasSprite() ? ((float)System.Math.Max(this.BodyWidth, this.BodyHeight) * this.Controller.Scale() * 1.1f) : ((float)System.Math.Max(this.BodyWidth, this.BodyHeight) * 1.1f)) * this.GetStackBonus();
                    EffectRenderer.DrawPulse(spriteBatch, new Microsoft.Xna.Framework.Vector2(this.Position.X, this.Position.Y + pulseSize * 0.28f), this.Brace, PoisonColor, hitProgress);
                }
            }
            if (this.Host != null && this.Host.GetRemaining() > 0)
            {
                int tileSize = (global::Gameplay.MainGame.Instance().tileMap.TileSize());
                // Reuses cell for the Host origin's tile; the creature's own cell is not needed
                // after the visibility checks.
                cell = new Microsoft.Xna.Framework.Point((int)(this.Host.Origin.X / (float)tileSize), (int)(this.Host.Origin.Y / (float)tileSize));
                if (!reservedCells.Contains(cell))
                {
                    reservedCells.Add(cell);
                    // Label anchor is the tile centre, converted to screen space in isometric mode
                    // so it lines up with the swapped Position.
                    Microsoft.Xna.Framework.Vector2 cellCenter = (Camera.IsIsometric ? Camera.ToScreen(cell.X * tileSize + tileSize / 2f, cell.Y * tileSize + tileSize / 2f) : new Microsoft.Xna.Framework.Vector2(cell.X * tileSize + tileSize / 2f, cell.Y * tileSize + tileSize / 2f));
                    Microsoft.Xna.Framework.Graphics.SpriteFont font = global::Gameplay.MainGame.Instance().Font;
                    Microsoft.Xna.Framework.Vector2 labelPosition = (new Microsoft.Xna.Framework.Vector2(cellCenter.X, cellCenter.Y - tileSize / 2f));
                    global::Boss.TextRenderer.DrawOutlined(spriteBatch, font, Localization.LocalizedText.bS(), labelPosition, Microsoft.Xna.Framework.Color.Red, 6f, 1.6f, new Microsoft.Xna.Framework.Color?(Microsoft.Xna.Framework.Color.Black * 0.7f), 20f);
                }
            }
            // The glow is needed when disabled, placed, or stunned with a primary element. In the
            // condition below, && binds looser than |, so that group is tested first, then low
            // detail and shader presence.
            bool stunnedGlow = (this.PrimaryElement() != ElementType.None && this.IsStunned());
            bool shaderActive = false;
            if ((this.IsDisabled || this.IsPlaced()) | stunnedGlow && !Camera.IsLowDetail && (object)global::Gameplay.MainGame.Instance().pixelTexture2.GlowShader != null)
            {
                // Ends the caller's batch so that the body can be drawn in a batch that carries
                // the glow effect.
                spriteBatch.End();
                shaderActive = true;
                float time = (float)(global::Gameplay.MainGame.Instance().Elapsed().TotalSeconds);
                // Default glow is a fixed red-orange, used for disabled or placed creatures.
                Microsoft.Xna.Framework.Vector4 glowColor = new Microsoft.Xna.Framework.Vector4(1f, 0.12f, 0.05f, 1f);
                bool useTint = this.IsPlaced();
                // Only the pure stunned case switches to element colours. Placed or disabled
                // creatures keep the red glow even when also stunned.
                if ((!this.IsPlaced() && !this.IsDisabled) & stunnedGlow)
                {
                    Microsoft.Xna.Framework.Color elementColor = global::Gameplay.ElementColors.Get(this.PrimaryElement());
                    if (this.SecondaryElement2() != ElementType.None && this.SecondaryElement2() != this.PrimaryElement())
                    {
                        Microsoft.Xna.Framework.Color secondaryColor = global::Gameplay.ElementColors.Get(this.SecondaryElement2());
                        // With two different elements the colour swings between them. 0.5 +
                        // 0.5·sin(2t) runs 0..1 with a period of about 3.14 s.
                        elementColor = (Microsoft.Xna.Framework.Color.Lerp(elementColor, secondaryColor, 0.5f + 0.5f * (float)(System.Math.Sin(time * 2))));
                    }
                    glowColor = elementColor.ToVector4();
                    useTint = true;
                }
                // Placed creatures glow strongest (4), then disabled ones (3), with stunned-only
                // creatures at 0.85.
                float glowStrength = (this.IsPlaced() ? 4f : (this.IsDisabled ? 3f : 0.85f));
                Microsoft.Xna.Framework.Graphics.Effect shader = global::Gameplay.MainGame.Instance().pixelTexture2.GlowShader;
                LoadShader(shader);
                if (ParamTint != null) ParamTint.SetValue(time);
                if (ParamTime != null) ParamTime.SetValue(glowStrength);
                if (ParamGlow != null) ParamGlow.SetValue(0.8f);
                if (ParamScale != null) ParamScale.SetValue(useTint ? 1f : 0f);
                if (ParamOffset != null) ParamOffset.SetValue(glowColor);
                // Frame size comes from the animated sprite when there is one, otherwise from the
                // static sprite's width and height.
                Microsoft.Xna.Framework.Vector2 frameSize = (this.HasSprite() ? this.Controller.FrameSize() : new Microsoft.Xna.Framework.Vector2((float)Animator.Width(), (float)Animator.Height()));
                if (ParamAlpha != null) ParamAlpha.SetValue(frameSize);
                // Immediate mode draws each sprite at once with the shader bound, so the
                // parameters just written apply to this body.
                spriteBatch.Begin(Microsoft.Xna.Framework.Graphics.SpriteSortMode.Immediate, Microsoft.Xna.Framework.Graphics.BlendState.AlphaBlend, Microsoft.Xna.Framework.Graphics.SamplerState.PointClamp, null, null, shader, global::Gameplay.MainGame.Instance().Camera.GetTransform());
                shaderPass.Apply();
            }
            // White base for sprites flagged useWhiteTint; otherwise GetAuraColor(). Every later
            // tint lerps from this colour.
            Microsoft.Xna.Framework.Color drawColor = (this.HasSprite() && this.useWhiteTint ? Microsoft.Xna.Framework.Color.White : this.GetAuraColor());
            if (this.OwnerId >= 0)
            {
                if (global::Gameplay.MainGame.Instance().IsEndlessMode())
                {
                    if (this.GetAuraId() < 63)
                    {
                        // A negative current slot counts as slot 0. Tiles with GetAuraId() of 63
                        // or more get no owner tint.
                        int ownerSlot = ((global::Gameplay.MainGame.Instance().CurrentOwnerSlot() >= 0) ? global::Gameplay.MainGame.Instance().CurrentOwnerSlot() : 0);
                        drawColor = (Microsoft.Xna.Framework.Color.Lerp(drawColor, ((global::Gameplay.MainGame.GetOwnerSlot(this.OwnerId) == ownerSlot) ? global::Gameplay.SpriteLibrary.AllyColor : global::Gameplay.SpriteLibrary.HighlightColor), 0.6f));
                    }
                }
                else
                {
                    // Outside endless mode, any owned creature is pulled 65% toward green.
                    drawColor = (Microsoft.Xna.Framework.Color.Lerp(drawColor, new Microsoft.Xna.Framework.Color(50, 255, 70), 0.65f));
                }
            }
            if (this.IsDead() && !this.IsPlaced())
            {
                // Blinks at 6 rad/s. The Id() × 0.7 phase keeps dead creatures from blinking in
                // sync, and the red weight ranges from 0.38 to 0.52.
                float blink = (0.5f + 0.5f * (float)(System.Math.Sin((float)global::Gameplay.MainGame.Instance().Elapsed().TotalSeconds * 6f + this.Id() * 0.7f)));
                drawColor = (Microsoft.Xna.Framework.Color.Lerp(drawColor, new Microsoft.Xna.Framework.Color(255, 55, 35), 0.38f + 0.14f * blink));
            }
            if (this.DissipateTimer > 0)
            {
                Microsoft.Xna.Framework.Color fadeColor = Microsoft.Xna.Framework.Color.Lerp(this.AuraColor, Microsoft.Xna.Framework.Color.White, 0.55f);
                drawColor = (Microsoft.Xna.Framework.Color.Lerp(drawColor, fadeColor, 0.5f * this.ShakeStrength()));
            }
            float pulse = this.PulseScale();
            if (this.hitFlashTimer > 0)
            {
                // Example: timer 0.4 gives progress 0 and a 90% white flash. Timer 0.2 gives
                // progress 0.5, in the red phase, at sin(0.22/0.72·π) ≈ 0.82.
                float flashProgress = 1f - this.hitFlashTimer / 0.4f;
                if (flashProgress < 0.28f)
                {
                    drawColor = (Microsoft.Xna.Framework.Color.Lerp(drawColor, Microsoft.Xna.Framework.Color.White, 0.9f * (1f - flashProgress / 0.28f)));
                }
                else
                {
                    // Red rises and falls on half a sine over the last 72% of the flash, reaching
                    // full red at progress 0.64.
                    float redAmount = (float)(System.Math.Sin((flashProgress - 0.28f) / 0.72f * System.Math.PI));
                    drawColor = Microsoft.Xna.Framework.Color.Lerp(drawColor, Microsoft.Xna.Framework.Color.Red, redAmount);
                }
            }
            if (this.IsHighlighted())
            {
                // Uses the same body size, including pulse, as the sprite draw, so the label
                // tracks the pulsing body.
                float labelSize = ((float)System.Math.Max(this.BodyWidth, this.BodyHeight) * 1.1f * this.GetStackBonus() * pulse) * (this.HasSprite() ? this.Controller.Scale() : 1f);
                this.DrawNameLabel(spriteBatch, this.Position, labelSize);
            }
            // In low-detail mode a successful MarkerRenderer.TryDraw replaces the body; in normal
            // detail the body is always drawn.
            if (!Camera.IsLowDetail || !global::Gameplay.Ui.MarkerRenderer.TryDraw(this))
            {
                if (this.HasSprite())
                {
                    Microsoft.Xna.Framework.Vector2 spritePosition = this.Position;
                    // Multiplying a Color scales all four channels, which suits premultiplied
                    // AlphaBlend.
                    float opacity = (this.IsEmpowered() ? Microsoft.Xna.Framework.MathHelper.Clamp(this.Opacity, 0, 1) : 1f);
                    if (opacity < 1f)
                    {
                        drawColor *= opacity;
                    }
                    float jumpOffset = this.JumpArcOffset();
                    if (jumpOffset > 1f)
                    {
                        // Only the sprite is lifted; the shadow stays at the ground Position, so
                        // height reads as a gap.
                        spritePosition.Y -= jumpOffset;
                        Microsoft.Xna.Framework.Graphics.Texture2D jumpShadow = (global::Gameplay.MainGame.Instance().pixelTexture2.ShadowTexture());
                        if ((object)jumpShadow != null)
                        {
                            // The shadow shrinks and fades with height. Example: jumpOffset 300
                            // gives factor 0.5, so BodyWidth 40 yields an 18×9 shadow at alpha
                            // 0.2. The factor never falls below 0.4.
                            float jumpShadowFactor = Microsoft.Xna.Framework.MathHelper.Clamp(1f - jumpOffset / 600f, 0.4f, 1f);
                            float jumpShadowWidth = (float)(this.BodyWidth) * 0.9f * jumpShadowFactor;
                            spriteBatch.Draw(jumpShadow, new Microsoft.Xna.Framework.Rectangle((int)(this.Position.X - jumpShadowWidth / 2f), (int)(this.Position.Y - jumpShadowWidth * 0.25f), (int)jumpShadowWidth, (int)(jumpShadowWidth * 0.5f)), Microsoft.Xna.Framework.Color.Black * (0.4f * jumpShadowFactor));
                        }
                    }
                    if (this.IsEmpowered() || this.IsShrunk())
                    {
                        if (this.FallHeight > 1)
                        {
                            // Stacks on any jump offset already applied, using the same
                            // ground-shadow scheme with a 900-px range, a 0.35 floor and scaling
                            // by opacity.
                            spritePosition.Y -= this.FallHeight;
                            Microsoft.Xna.Framework.Graphics.Texture2D fallShadow = (global::Gameplay.MainGame.Instance().pixelTexture2.ShadowTexture());
                            if ((object)fallShadow != null)
                            {
                                float fallShadowFactor = Microsoft.Xna.Framework.MathHelper.Clamp(1f - this.FallHeight / 900f, 0.35f, 1f);
                                float fallShadowWidth = (float)(this.BodyWidth) * 1.1f * fallShadowFactor;
                                spriteBatch.Draw(fallShadow, new Microsoft.Xna.Framework.Rectangle((int)(this.Position.X - fallShadowWidth / 2f), (int)(this.Position.Y - fallShadowWidth * 0.25f), (int)fallShadowWidth, (int)(fallShadowWidth * 0.5f)), Microsoft.Xna.Framework.Color.Black * (0.45f * fallShadowFactor * opacity));
                            }
                        }
                    }

                    // The lock-on outline is skipped while the glow shader is bound, in low
                    // detail, and outside endless mode.
                    if (!shaderActive && !Camera.IsLowDetail && global::Gameplay.MainGame.Instance().IsEndlessMode())
                    {
                        global::Gameplay.Hero hero = global::Gameplay.MainGame.Instance().Hero;
                        if (hero != null && hero.IsLockedOn(this))
                        {
                            float lockTime = hero.GetLockDuration();
                            // Alpha ramps to full over the first 0.16 s of the lock; lockTime /
                            // 0.5 is also passed on.
                            global::Boss.EffectSpriteDrawer.DrawAnimatedSprite(spriteBatch, this.Controller, spritePosition, (float)(System.Math.Max(this.BodyWidth, this.BodyHeight)) * this.Controller.Scale() * 1.1f * this.GetStackBonus() * pulse, global::Gameplay.Hero.RedColor, System.Math.Min(1f, lockTime / 0.16f), lockTime / 0.5f, 0.27f, 1f);
                        }
                    }

                    this.Controller.Draw(spriteBatch, spritePosition, (float)(System.Math.Max(this.BodyWidth, this.BodyHeight)) * this.Controller.Scale() * 1.1f * this.GetStackBonus() * pulse, drawColor);
                    // Fraction of the 0.45-s overlay window left before Phase. Example: Phase
                    // 0.225 s ahead gives 0.5. It is negative once Phase has passed.
                    float overlayStrength = (float)((this.Phase - global::Gameplay.MainGame.Instance().Elapsed().TotalSeconds) / 0.44999998807907104);
                    if (this.Clock > global::Gameplay.MainGame.Instance().Elapsed().TotalSeconds)
                    {
                        overlayStrength = (float)(System.Math.Max(overlayStrength, 0.5));
                    }
                    if (overlayStrength > 0)
                    {
                        overlayStrength = (float)(System.Math.Min(1.0, overlayStrength));
                        // Brightness runs from 30% to 85% of 255. Example: strength 0.5 gives 255
                        // × 0.575 ≈ 146.
                        int overlayValue = (int)(255.0 * (0.30000001192092896 + 0.550000011920929 * overlayStrength));
                        // Zero alpha under AlphaBlend (source One, destination InverseSourceAlpha)
                        // adds the RGB on top, so this second pass brightens the body.
                        this.Controller.Draw(spriteBatch, spritePosition, (float)(System.Math.Max(this.BodyWidth, this.BodyHeight)) * this.Controller.Scale() * 1.1f * this.GetStackBonus() * pulse, new Microsoft.Xna.Framework.Color(overlayValue, overlayValue, overlayValue, 0));
                    }
                    // Passes the total lift from jump and fall (ground Y minus sprite Y) and the
                    // current alpha, taken from the final draw colour.
                    this.Controller.DrawAt(spritePosition, (float)(System.Math.Max(this.BodyWidth, this.BodyHeight)) * this.Controller.Scale() * 1.1f * this.GetStackBonus() * pulse, 0.27f, this.Position.Y - spritePosition.Y, drawColor.A / 255f);
                }
                else
                {
                    // The static-sprite path applies only the jump lift: no fall height, opacity,
                    // shadow or overlay.
                    Microsoft.Xna.Framework.Vector2 staticPosition = this.Position;
                    float staticJumpOffset = this.JumpArcOffset();
                    if (staticJumpOffset > 1f)
                    {
                        staticPosition.Y -= staticJumpOffset;
                    }
                    this.Animator.Draw(spriteBatch, staticPosition, false, (float)(System.Math.Max(this.BodyWidth, this.BodyHeight)) * 1.1f * this.GetStackBonus() * pulse, drawColor);
                }
            }
            if (shaderActive)
            {
                // Reopens in Deferred mode without an effect. The caller's later draws assume
                // AlphaBlend, PointClamp and the camera transform, as set here.
                spriteBatch.End();
                spriteBatch.Begin(Microsoft.Xna.Framework.Graphics.SpriteSortMode.Deferred, Microsoft.Xna.Framework.Graphics.BlendState.AlphaBlend, Microsoft.Xna.Framework.Graphics.SamplerState.PointClamp, null, null, null, global::Gameplay.MainGame.Instance().Camera.GetTransform());
            }
            if (this.Essence > 0)
            {
                float shieldSize = (this.HasSprite() ? ((float)System.Math.Max(this.BodyWidth, this.BodyHeight) * this.Controller.Scale() * 1.1f) : ((float)System.Math.Max(this.BodyWidth, this.BodyHeight) * 1.1f)) * this.GetStackBonus();
                // Shield ring drawn after the body, so it overlays the sprite.
                global::Boss.ShieldRenderer.Draw(spriteBatch, this.Position, shieldSize * 0.28f, this.Id());
            }
            if (this.IsPlaced())
            {
                if (this.GetHealth() > 0L)
                {
                    Microsoft.Xna.Framework.Graphics.SpriteFont warningFont = global::Gameplay.MainGame.Instance().Font;
                    // The warning sits 0.55 of the body size above Position, using the unscaled
                    // size without sprite scale or stack bonus.
                    Microsoft.Xna.Framework.Vector2 warningPosition = new Microsoft.Xna.Framework.Vector2(this.Position.X, this.Position.Y - System.Math.Max(this.BodyWidth, this.BodyHeight) * 1.1f * 0.55f);
                    global::Boss.TextRenderer.DrawOutlined(spriteBatch, warningFont, Localization.LocalizedText.aHo(), warningPosition, Microsoft.Xna.Framework.Color.Red, 1.6f, 1.1f, new Microsoft.Xna.Framework.Color?(Microsoft.Xna.Framework.Color.Black * 0.7f), 10f);
                }
            }
            foreach (Anchor debuff in this.ActiveDebuffs)
            {
                if (SharedSprite != null)
                {
                    float strength = (Microsoft.Xna.Framework.MathHelper.Clamp(debuff.Scale, 0f, 1f));
                    Microsoft.Xna.Framework.Color debuffColor = (new Microsoft.Xna.Framework.Color(255, 0, 0) * (0.2f * strength));
                    // Debuff offsets are world positions, so they go through the same isometric
                    // conversion as Position.
                    Microsoft.Xna.Framework.Vector2 debuffPosition = (Camera.IsIsometric ? Camera.ToScreen(debuff.Offset.X, debuff.Offset.Y) : debuff.Offset);
                    // Centred on the texture at half scale, in red at 20% of its strength.
                    spriteBatch.Draw(SharedSprite, debuffPosition, default(Microsoft.Xna.Framework.Rectangle?), debuffColor, 0f, new Microsoft.Xna.Framework.Vector2((float)(SharedSprite.Width / 2), (float)(SharedSprite.Height / 2)), 0.5f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
                }
            }
            if (!this.IsEmpowered())
            {
                // Full health with no Essence hides the bar; the settings flag can hide it in
                // every case.
                if (this.GetHealth() < this.MaxHealth || this.Essence > 0)
                {
                    if (EvvaBex.Settings.SettingsManager.Current.ShowHealthBars)
                    {
                        this.DrawHealthBar(spriteBatch);
                    }
                }
            }
            // shaderActive stays true after the batch is restored, so glowing creatures skip their
            // status icons this frame.
            if (this.PrimaryElement() != ElementType.None && !shaderActive)
            {
                this.DrawStatusIcons(spriteBatch);
            }
            if (this.HasHitBonus())
            {
                this.DrawNameplate(spriteBatch);
            }
            if (this.IsStunned() && this.Aura() != null)
            {
                this.Aura().Draw(spriteBatch, this.Position, this.BodyWidth);
            }
            foreach (global::Gameplay.StatusEffect effect in this.ActiveEffects)
            {
                effect.Draw(spriteBatch, global::Gameplay.MainGame.Instance().FontMedium);
            }
            // Restores the world position saved before the isometric swap.
            this.Position = savedPosition;
        }

        /// <summary>
        /// Chooses between a wide labelled bar for stunned creatures and a compact bar with quarter
        /// ticks. Both sit above GetBounds() and are raised when InstallTick() is positive, so the
        /// nameplate fits below them.
        /// </summary>
        private void DrawHealthBar(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {
            Microsoft.Xna.Framework.Graphics.Texture2D pixel = global::Gameplay.MainGame.Instance().pixelTexture2.PixelTexture();
            Microsoft.Xna.Framework.Graphics.Texture2D counterIcon = (global::Gameplay.MainGame.Instance().pixelTexture2.CounterIcon());
            Microsoft.Xna.Framework.Graphics.SpriteFont font = global::Gameplay.MainGame.Instance().Font;
            // Clamped to 0..1 so overheal or negative health cannot push the fill past the bar.
            float healthRatio = Microsoft.Xna.Framework.MathHelper.Clamp((float)this.GetHealth() / (float)this.MaxHealth, 0f, 1f);
            Microsoft.Xna.Framework.Rectangle bounds = this.GetBounds();
            if (this.IsStunned())
            {
                float textScale = 1.5f;
                this.UpdateHealthText(font);
                string healthText = this.Banner;
                Microsoft.Xna.Framework.Vector2 textSize = this.Aim * textScale;
                // Width follows the scaled health text plus 60 px of padding, with a 200-px
                // minimum. Example: text 80 px wide at scale 1.5 gives 180, so 200 is used.
                int barWidth = (int)System.Math.Max(textSize.X + 60f, 200);
                int barHeight = 32;
                int border = 3;
                float barX = bounds.X + bounds.Width / 2f - barWidth / 2f;
                Microsoft.Xna.Framework.Vector2 barPosition = new Microsoft.Xna.Framework.Vector2(barX, (float)(bounds.Y - barHeight - 25));
                if (this.InstallTick() > 0)
                {
                    barPosition.Y -= 24f;
                }
                // Layers, from outside in: a black border 3 px wide, a 1-px frame in the team
                // colour darkened 35%, the dark background, then the fill.
                Microsoft.Xna.Framework.Rectangle outerRect = new Microsoft.Xna.Framework.Rectangle((int)(barPosition.X - border), (int)(barPosition.Y - border), barWidth + border * 2, barHeight + border * 2);
                spriteBatch.Draw(pixel, outerRect, Microsoft.Xna.Framework.Color.Black);
                Microsoft.Xna.Framework.Color frameColor = Microsoft.Xna.Framework.Color.Lerp(global::Gameplay.TeamColors.Get(this), Microsoft.Xna.Framework.Color.Black, 0.35f);
                Microsoft.Xna.Framework.Rectangle frameRect = (new Microsoft.Xna.Framework.Rectangle((int)(barPosition.X - 1), (int)(barPosition.Y - 1), barWidth + 2, barHeight + 2));
                spriteBatch.Draw(pixel, frameRect, frameColor);
                Microsoft.Xna.Framework.Rectangle backgroundRect = (new Microsoft.Xna.Framework.Rectangle((int)barPosition.X, (int)barPosition.Y, barWidth, barHeight));
                spriteBatch.Draw(pixel, backgroundRect, new Microsoft.Xna.Framework.Color(20, 15, 25) * 0.95f);
                Microsoft.Xna.Framework.Color fillColor = this.GetTargetingColor(healthRatio);
                int fillWidth = (int)(barWidth * healthRatio);
                Microsoft.Xna.Framework.Rectangle fillRect = new Microsoft.Xna.Framework.Rectangle((int)barPosition.X, (int)barPosition.Y, fillWidth, barHeight);
                spriteBatch.Draw(pixel, fillRect, fillColor);
                Microsoft.Xna.Framework.Rectangle shineRect = new Microsoft.Xna.Framework.Rectangle((int)barPosition.X, (int)barPosition.Y, fillWidth, barHeight / 3);
                spriteBatch.Draw(pixel, shineRect, Microsoft.Xna.Framework.Color.White * 0.25f);
                // A faint 20-px trail past the fill end, shortened near full health; at full
                // health its width is 0.
                Microsoft.Xna.Framework.Rectangle trailRect = new Microsoft.Xna.Framework.Rectangle((int)barPosition.X + fillWidth, (int)barPosition.Y, Math.Min(20, barWidth - fillWidth), barHeight);
                spriteBatch.Draw(pixel, trailRect, fillColor * 0.3f);
                // Centres the measured text inside the bar and draws a 2-px shadow under the white
                // text.
                Microsoft.Xna.Framework.Vector2 textPosition = new Microsoft.Xna.Framework.Vector2(barPosition.X + (barWidth - textSize.X) / 2, barPosition.Y + (barHeight - textSize.Y) / 2);
                spriteBatch.DrawString(font, healthText, textPosition + new Microsoft.Xna.Framework.Vector2(2f, 2f), Microsoft.Xna.Framework.Color.Black * 0.8f, 0f, Microsoft.Xna.Framework.Vector2.Zero, textScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, healthText, textPosition, Microsoft.Xna.Framework.Color.White, 0f, Microsoft.Xna.Framework.Vector2.Zero, textScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
                Microsoft.Xna.Framework.Color cornerColor = fillColor * 0.7f;
                int cornerLength = 6;
                // Eight 2-px strokes, each 6 px long, make L-shaped brackets at the four corners
                // of the outer border.
                spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle((int)barPosition.X - border, (int)barPosition.Y - border, cornerLength, 2), cornerColor);
                spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle((int)barPosition.X - border, (int)barPosition.Y - border, 2, cornerLength), cornerColor);
                spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle((int)barPosition.X + barWidth + border - cornerLength, (int)barPosition.Y - border, cornerLength, 2), cornerColor);
                spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle((int)barPosition.X + barWidth + border - 2, (int)barPosition.Y - border, 2, cornerLength), cornerColor);
                spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle((int)barPosition.X - border, (int)barPosition.Y + barHeight + border - 2, cornerLength, 2), cornerColor);
                spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle((int)barPosition.X - border, (int)barPosition.Y + barHeight + border - cornerLength, 2, cornerLength), cornerColor);
                spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle((int)barPosition.X + barWidth + border - cornerLength, (int)barPosition.Y + barHeight + border - 2, cornerLength, 2), cornerColor);
                spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle((int)barPosition.X + barWidth + border - 2, (int)barPosition.Y + barHeight + border - cornerLength, 2, cornerLength), cornerColor);
                if (this.InstallTick() > 0)
                {
                    // Nameplate hangs below the bar, offset by bar height, border and a 4-px gap.
                    this.DrawNameplate(spriteBatch, barPosition, barWidth, barHeight + border + 4, true);
                    return;
                }
            }
            else
            {
                // Highlighted or special creatures get a 130×15 bar with a 2-px frame; others get
                // 60×7 with 1 px.
                bool large = this.HasSpecial() || this.IsHighlighted();
                int barWidth = (large ? 130 : 60);
                int barHeight = (large ? 15 : 7);
                int frame = (large ? 2 : 1);
                float barX = (bounds.X + bounds.Width / 2f - barWidth / 2f);
                Microsoft.Xna.Framework.Vector2 barPosition = new Microsoft.Xna.Framework.Vector2(barX, (float)(bounds.Y - barHeight - (large ? 14 : 8)));
                if (this.InstallTick() > 0)
                {
                    barPosition.Y -= 14f;
                }
                if (large)
                {
                    // Large bars add a black outline and a gold ring outside the team frame, 4 px
                    // and 2 px beyond it.
                    Microsoft.Xna.Framework.Rectangle outlineRect = new Microsoft.Xna.Framework.Rectangle((int)(barPosition.X - frame) - 4, (int)(barPosition.Y - frame) - 4, barWidth + (frame + 4) * 2, barHeight + (frame + 4) * 2);
                    spriteBatch.Draw(pixel, outlineRect, Microsoft.Xna.Framework.Color.Black * 0.9f);
                    Microsoft.Xna.Framework.Rectangle goldRect = new Microsoft.Xna.Framework.Rectangle((int)(barPosition.X - frame) - 2, (int)(barPosition.Y - frame) - 2, barWidth + (frame + 2) * 2, barHeight + (frame + 2) * 2);
                    spriteBatch.Draw(pixel, goldRect, new Microsoft.Xna.Framework.Color(255, 190, 60));
                }
                Microsoft.Xna.Framework.Rectangle frameRect = new Microsoft.Xna.Framework.Rectangle((int)(barPosition.X - frame), (int)(barPosition.Y - frame), barWidth + frame * 2, barHeight + frame * 2);
                spriteBatch.Draw(pixel, frameRect, Microsoft.Xna.Framework.Color.Lerp(global::Gameplay.TeamColors.Get(this), Microsoft.Xna.Framework.Color.Black, 0.25f));
                Microsoft.Xna.Framework.Rectangle backgroundRect = new Microsoft.Xna.Framework.Rectangle((int)barPosition.X, (int)barPosition.Y, barWidth, barHeight);
                spriteBatch.Draw(pixel, backgroundRect, new Microsoft.Xna.Framework.Color(30, 25, 35));
                Microsoft.Xna.Framework.Color fillColor = this.GetTargetingColor(healthRatio);
                int fillWidth = (int)(barWidth * healthRatio);
                // Skips the fill and its shine and shade when the rounded-down width is 0.
                if (fillWidth > 0)
                {
                    Microsoft.Xna.Framework.Rectangle fillRect = new Microsoft.Xna.Framework.Rectangle((int)barPosition.X, (int)barPosition.Y, fillWidth, barHeight);
                    spriteBatch.Draw(pixel, fillRect, fillColor);
                    Microsoft.Xna.Framework.Rectangle shineRect = new Microsoft.Xna.Framework.Rectangle((int)barPosition.X, (int)barPosition.Y, fillWidth, barHeight / 2);
                    spriteBatch.Draw(pixel, shineRect, Microsoft.Xna.Framework.Color.White * 0.2f);
                    Microsoft.Xna.Framework.Rectangle shadeRect = new Microsoft.Xna.Framework.Rectangle((int)barPosition.X, (int)barPosition.Y + barHeight - 1, fillWidth, 1);
                    spriteBatch.Draw(pixel, shadeRect, Microsoft.Xna.Framework.Color.Black * 0.3f);
                }
                Microsoft.Xna.Framework.Color tickColor = Microsoft.Xna.Framework.Color.Black * 0.4f;
                // Ticks at 25%, 50% and 75%. Example: a 60-px bar gets ticks at x + 15, 30 and 45.
                for (int tick = 1; tick <= 3; tick++)
                {
                    int tickX = (int)(barPosition.X + barWidth * (tick / 4f));
                    spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle(tickX, (int)barPosition.Y, 1, barHeight), tickColor);
                }
                if (this.Essence > 0)
                {
                    // The shield is measured against MaxHealth in double. Example: Essence 250 of
                    // 1000 on a large bar gives 32 px of blue, with at least 2 px shown for any
                    // shield.
                    float shieldRatio = Microsoft.Xna.Framework.MathHelper.Clamp((float)((double)this.Essence / (double)this.MaxHealth), 0f, 1f);
                    int shieldHeight = (large ? 5 : 3);
                    int shieldGap = (large ? 7 : 2);
                    // The shield strip sits above the health bar, separated by a 7-px gap on large
                    // bars and 2 px otherwise.
                    int shieldY = (int)(barPosition.Y - shieldHeight - shieldGap);
                    int shieldWidth = Math.Max(2, (int)(barWidth * shieldRatio));
                    Microsoft.Xna.Framework.Rectangle shieldFrame = (new Microsoft.Xna.Framework.Rectangle((int)(barPosition.X - frame), shieldY - frame, barWidth + frame * 2, shieldHeight + frame * 2));
                    spriteBatch.Draw(pixel, shieldFrame, Microsoft.Xna.Framework.Color.Black * 0.9f);
                    spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle((int)barPosition.X, shieldY, barWidth, shieldHeight), new Microsoft.Xna.Framework.Color(15, 30, 45));
                    spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle((int)barPosition.X, shieldY, shieldWidth, shieldHeight), Microsoft.Xna.Framework.Color.DeepSkyBlue);
                    spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle((int)barPosition.X, shieldY, shieldWidth, 1), Microsoft.Xna.Framework.Color.White * 0.35f);
                }
                if (this.InstallTick() > 0)
                {
                    this.DrawNameplate(spriteBatch, barPosition, barWidth, barHeight + frame + (large ? 6 : 2), false);
                }
            }
        }

        /// <summary>
        /// Rebuilds the nameplate strings only when InstallTick() changes, and stores sizes
        /// measured at scale 1 for the callers to scale.
        /// </summary>
        private void UpdateCounterText(Microsoft.Xna.Framework.Graphics.SpriteFont font)
        {
            if (this.cachedCount == this.InstallTick())
            {
                return;
            }
            this.cachedCount = this.InstallTick();
            // t/(t+100) as a percent, which stays under 100 for non-negative t. Example: 50 gives
            // 33.3 and 100 gives 50.
            float percent = ((float)(this.InstallTick()) / (float)(this.InstallTick() + 100L)) * 100f;
            this.Mark = this.InstallTick().ToString(Localization.LocalizedText.DN());
            this.Sigil = $"{Localization.LocalizedText.ge()}{percent.ToString(Localization.LocalizedText.Dw())}{Localization.LocalizedText.aHP()}";
            this.Glyph = $"{this.InstallTick()}";
            this.Pivot = (font.MeasureString(this.Mark));
            this.Origin = font.MeasureString(this.Sigil);
            this.Focal = font.MeasureString(this.Glyph);
        }

        /// <summary>
        /// Rebuilds the health text only when current or maximum health changes; both values form
        /// the cache key.
        /// </summary>
        private void UpdateHealthText(Microsoft.Xna.Framework.Graphics.SpriteFont font)
        {
            if (this.cachedHealth == this.GetHealth() && this.cachedMaxHealth == this.MaxHealth)
            {
                return;
            }
            this.cachedHealth = (this.GetHealth());
            this.cachedMaxHealth = this.MaxHealth;
            // The current and maximum health, formatted with DN(), joined by Dn().
            this.Banner = $"{this.GetHealth().ToString(Localization.LocalizedText.DN())}{Localization.LocalizedText.Dn()}{this.MaxHealth.ToString(Localization.LocalizedText.DN())}";
            this.Aim = (font.MeasureString(this.Banner));
        }

        /// <summary>
        /// Rebuilds the level strings only when Hits or Shots changes; Rune's DamageBonus value is
        /// read only at that time.
        /// </summary>
        private void UpdateLevelText(Microsoft.Xna.Framework.Graphics.SpriteFont font)
        {
            if (this.lastSell == this.Hits && this.lastCast == this.Shots)
            {
                return;
            }
            this.lastSell = this.Hits;
            this.lastCast = this.Shots;
            this.Motto = $"{Localization.LocalizedText.Fi()}{this.Hits}";
            this.Cursor = font.MeasureString(this.Motto);
            // DamageBonus() is multiplied by 100 and formatted with Dr(), between bm() and DQ().
            this.Rune = $"{Localization.LocalizedText.bm()}{(this.DamageBonus() * 100f).ToString(Localization.LocalizedText.Dr())}{Localization.LocalizedText.DQ()}";
            this.Marker = font.MeasureString(this.Rune);
        }

        /// <summary>
        /// Centres an icon plus the counter text horizontally over width, starting offsetY below
        /// anchor. The large form adds the percent text; the small form shows the plain count only.
        /// </summary>
        private void DrawNameplate(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Vector2 anchor, int width, int offsetY, bool large)
        {
            Microsoft.Xna.Framework.Graphics.Texture2D pixel = (global::Gameplay.MainGame.Instance().pixelTexture2.PixelTexture());
            Microsoft.Xna.Framework.Graphics.Texture2D icon = (global::Gameplay.MainGame.Instance().pixelTexture2.CounterIcon());
            Microsoft.Xna.Framework.Graphics.SpriteFont font = global::Gameplay.MainGame.Instance().Font;
            // Refreshes Mark, Sigil, Glyph and their sizes before any of them is read below.
            this.UpdateCounterText(font);
            if (large)
            {
                int iconSize = 20;
                float textScale = 1f;
                string countText = this.Mark;
                string percentText = this.Sigil;
                Microsoft.Xna.Framework.Vector2 countSize = this.Pivot * textScale;
                Microsoft.Xna.Framework.Vector2 percentSize = this.Origin * textScale * 0.8f;
                // Example: count 30 px wide and percent measured at 50 px (40 after the 0.8 scale)
                // give 20 + 4 + 30 + 4 + 40 = 98 px. Under a 200-px bar, startX is anchor.X + 51.
                float totalWidth = iconSize + 4 + countSize.X + 4f + percentSize.X;
                float startX = anchor.X + (width - totalWidth) / 2f;
                float startY = anchor.Y + offsetY;
                // The panel pads the content 4 px left and right and 2 px top and bottom, with
                // thin sandy-brown lines on its top and bottom edges.
                Microsoft.Xna.Framework.Rectangle panel = new Microsoft.Xna.Framework.Rectangle((int)(startX - 4f), (int)(startY - 2f), (int)(totalWidth + 8f), iconSize + 4);
                spriteBatch.Draw(pixel, panel, new Microsoft.Xna.Framework.Color(40, 35, 50) * 0.9f);
                spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle(panel.X, panel.Y, panel.Width, 1), Microsoft.Xna.Framework.Color.SandyBrown * 0.5f);
                spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle(panel.X, panel.Bottom - 1, panel.Width, 1), Microsoft.Xna.Framework.Color.SandyBrown * 0.5f);
                // Without the icon texture the text keeps its place, leaving an empty icon slot.
                if ((object)icon != null)
                {
                    Microsoft.Xna.Framework.Rectangle iconRect = (new Microsoft.Xna.Framework.Rectangle((int)startX, (int)startY, iconSize, iconSize));
                    spriteBatch.Draw(icon, iconRect, Microsoft.Xna.Framework.Color.White);
                }
                Microsoft.Xna.Framework.Vector2 countPosition = (new Microsoft.Xna.Framework.Vector2(startX + iconSize + 4f, startY + (iconSize - countSize.Y) / 2f));
                spriteBatch.DrawString(font, countText, countPosition + new Microsoft.Xna.Framework.Vector2(1f, 1f), Microsoft.Xna.Framework.Color.Black * 0.6f, 0f, Microsoft.Xna.Framework.Vector2.Zero, textScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, countText, countPosition, Microsoft.Xna.Framework.Color.SandyBrown, 0f, Microsoft.Xna.Framework.Vector2.Zero, textScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
                // The percent text follows the count with a 4-px gap, vertically centred at 0.8
                // scale in grey.
                Microsoft.Xna.Framework.Vector2 percentPosition = (new Microsoft.Xna.Framework.Vector2(countPosition.X + countSize.X + 4f, startY + (iconSize - percentSize.Y) / 2f));
                spriteBatch.DrawString(font, percentText, percentPosition, Microsoft.Xna.Framework.Color.Gray * 0.8f, 0f, Microsoft.Xna.Framework.Vector2.Zero, textScale * 0.8f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
                return;
            }
            int smallIconSize = 10;
            float smallScale = 0.6f;
            string smallText = this.Glyph;
            // The small form scales Glyph's measured size by 0.6. Example: 20 px wide becomes 12,
            // giving a total width of 10 + 3 + 12 = 25.
            Microsoft.Xna.Framework.Vector2 smallTextSize = this.Focal * smallScale;
            float smallWidth = smallIconSize + 3 + smallTextSize.X;
            float smallX = anchor.X + (width - smallWidth) / 2f;
            float smallY = anchor.Y + offsetY;
            Microsoft.Xna.Framework.Rectangle smallPanel = (new Microsoft.Xna.Framework.Rectangle((int)(smallX - 2f), (int)(smallY - 1f), (int)(smallWidth + 4f), smallIconSize + 2));
            spriteBatch.Draw(pixel, smallPanel, new Microsoft.Xna.Framework.Color(40, 35, 50) * 0.85f);
            if ((object)icon != null)
            {
                Microsoft.Xna.Framework.Rectangle smallIconRect = new Microsoft.Xna.Framework.Rectangle((int)smallX, (int)smallY, smallIconSize, smallIconSize);
                spriteBatch.Draw(icon, smallIconRect, Microsoft.Xna.Framework.Color.White);
            }
            Microsoft.Xna.Framework.Vector2 smallTextPosition = (new Microsoft.Xna.Framework.Vector2(smallX + smallIconSize + 3f, smallY + (smallIconSize - smallTextSize.Y) / 2f));
            spriteBatch.DrawString(font, smallText, smallTextPosition, Microsoft.Xna.Framework.Color.SandyBrown, 0f, Microsoft.Xna.Framework.Vector2.Zero, smallScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
        }
    }
}
