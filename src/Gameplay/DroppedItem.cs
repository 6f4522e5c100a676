using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EvvaBex.Interfaces;
using Game;
using Game.Ui;
using Microsoft.Xna.Framework.Media;
using Console = System.Console;
using Math = System.Math;
using Single = System.Single;
using Double = System.Double;
using Action = System.Action;
using Array = System.Array;
using DateTime = System.DateTime;
using Object = System.Object;
using String = System.String;
using Type = System.Type;
using Uri = System.Uri;
using Thread = System.Threading.Thread;
using Microsoft.Xna.Framework.Input;

namespace Gameplay
{
    internal class DroppedItem
    {
        private Ui.Item item;
        private Vector2 position;
        private float time;
        private Texture2D texture;
        private Vector2 anchor;
        private int seed;

        private float bobAmplitude = 10.0F;
        private float bobSpeed = 2.0F;
        private float lifetime = 180.0F;
        private const int MoteCount = 4; // mote slots drifting around the drop

        public Ui.Item Item
        {
            get { return item; }
            private set { item = value; }
        }

        public Vector2 Position
        {
            get { return position; }
            private set { position = value; }
        }

        public bool IsExpired
        {
            get { return lifetime <= 0.0F; }
        }

        // A dropped item: floats in place with a gentle bob, drawn with a soft
        // rarity-tinted glow and its name, glides toward the hero when close and
        // is picked up by proximity, until the despawn timer runs out.
        public DroppedItem(Ui.Item item, Vector2 position, Texture2D texture)
        {
            Item = item;
            Position = position;
            anchor = position;
            this.texture = texture;
            // Drops at the same whole-pixel position get the same seed, so their motes move in
            // lockstep.
            seed = (int)position.X * 31 + (int)position.Y * 17;

            ParticleSystem particles = MainGame.Instance()?.Particles();
            if (particles != null)
            {
                Color rarityColor = GetRarityColor(item.C());
                particles.SpawnDivinePillar(position, 16, Color.White, rarityColor, 320.0F, 30.0F);
                particles.SpawnGlowingExplosionParticles(position, 10, rarityColor, 0.9F);
                particles.SpawnUpwardParticles(position, 14,
                    Color.Lerp(rarityColor, Color.White, 0.4F), 0.8F, 1F);
            }
        }

        private static Color GetRarityColor(rarity value)
        {
            switch (value)
            {
                case rarity.COMMON:
                    return Color.White;
                case rarity.RARE:
                    return Color.DeepSkyBlue;
                case rarity.MYTHIC:
                    return Color.MediumPurple;
                case rarity.LEGENDARY:
                    return Color.Orange;
                case rarity.GODLY:
                    return Color.Crimson;
                case rarity.CURSED:
                    return Color.DarkOrchid;
                default:
                    return Color.White;
            }
        }

        private const float SpriteScale = 2.0F; // scales the sprite
        private const float LabelScale = 2.0F; // scales the name label
        private const float MagnetRadius = 200.0F; // magnet radius
        private const float MagnetSpeedFar = 70.0F;  // magnet speed at the edge of the radius
        private const float MagnetSpeedNear = 190.0F; // magnet speed right next to the hero

        private const float MoteCycle = 1.1F; // seconds each mote lives before its slot emits again

        private float labelWidth = -1.0F; // measured label width cache, -1 = not yet measured

        // Cheap deterministic hash -> [0,1]. Gives every drop (and every mote
        // slot) its own stable drift without any per-instance state.
        private static float Hash(int value)
        {
            // Multiplication wraps silently (unchecked by default), and >>> shifts in zeros even
            // for negative values. Masking to 16 bits and dividing by 65535 gives a value from 0
            // to 1 inclusive.
            int h = (value * 374761393 ^ (value * 374761393) >>> 13) * 1274126177;
            return ((h ^ (h >>> 16)) & 0xFFFF) / 65535.0F;
        }

        // Position + fade for one mote. Slot s emits once every MoteCycle seconds,
        // staggered a quarter-cycle apart, so there are always ~4 motes drifting
        // around the drop, fading in and out over their life.
        private void GetMote(int slot, out Vector2 offset, out float alpha)
        {
            // The quarter-slot offset staggers the four slots. For example, at time 0 slot 2 has
            // phase 0.5, so it starts at mid-life, fully visible.
            float phase = time / MoteCycle + slot / 4.0F;
            int cycle = (int)phase;
            float progress = phase - cycle;
            // Keying the hash on the cycle number gives a mote a new angle and distance each time
            // its slot re-emits. Within one cycle it stays put.
            int h = seed + slot * 101 + cycle * 7919;
            float angle = Hash(h) * 6.2831855F;
            // Distance runs from 22 to 68 px. The vertical axis is squashed to 0.75 and lifted 6
            // px.
            float distance = 22.0F + Hash(h + 1) * 46.0F;
            offset = new Vector2(MathF.Cos(angle) * distance, MathF.Sin(angle) * distance * 0.75F - 6.0F);
            alpha = MathF.Sin(progress * 3.1415927F);
            // sin² of progress·π is 0 at emission and at expiry and 1 at mid-life, so motes never
            // pop in or out.
            alpha = alpha * alpha;
        }

        public void DrawAura(LightLayer lights)
        {
            if (lights == null || IsExpired)
            {
                return;
            }
            Color rarityColor = GetRarityColor(Item.C());
            Color poolColor = Color.Lerp(rarityColor, Color.White, 0.45F);
            // The two pool lights sit at the anchor, so they do not follow the bob, while the
            // label and mote lights use the bobbed screen position.
            lights.AddLight(anchor, 620.0F, poolColor, 0.8F); // Broad soft pool underneath
            lights.AddLight(anchor, 210.0F, Color.Lerp(rarityColor, Color.White, 0.7F), 0.95F); // Brighter core so the drop reads as a light source

            // Light the name label below the sprite, spread across its width.
            Vector2 screenPos = Camera.lxv ? Camera.a(Position.X, Position.Y) : Position;
            SpriteFont font = MainGame.Instance()?.Font;
            if (font != null && texture != null)
            {
                if (labelWidth < 0.0F)
                {
                    // Measured once and cached, so a name that changes later keeps the first
                    // width.
                    labelWidth = font.MeasureString(Item.b()).X * LabelScale;
                }
                float labelLineHeight = font.LineSpacing * LabelScale;
                // Mirrors the label position in Draw but adds half a line so the light sits on the
                // text's middle. It assumes SpriteScale and LabelScale match the local scales in
                // Draw.
                Vector2 labelPos = screenPos + new Vector2(0.0F, texture.Height * SpriteScale / 2.0F + 10.0F + labelLineHeight / 2.0F);
                Color labelColor = Color.Lerp(rarityColor, Color.White, 0.8F);

                const float LabelZoneWidth = 110.0F;
                const int LabelMaxZones = 6;
                // One light per 110 px of label, 1 to 6 lights. For example, a 300 px label gives
                // 3 lights at −122.5, 0 and +122.5 px.
                int zones = Math.Clamp((int)MathF.Ceiling(labelWidth / LabelZoneWidth), 1, LabelMaxZones);
                for (int zone = 0; zone < zones; zone++)
                {
                    float zoneOffset = zones == 1 ? 0.0F :
                        (zone / (float)(zones - 1) - 0.5F) * (labelWidth - LabelZoneWidth * 0.5F);
                    lights.AddLightAt(labelPos + new Vector2(zoneOffset, 0.0F), 150.0F, labelColor, 0.9F);
                }
            }

            // Small lights follow the drifting motes around the drop.
            Color moteTint = Color.Lerp(rarityColor, Color.White, 0.75F);
            for (int slot = 0; slot < MoteCount; slot++)
            {
                Vector2 offset;
                float opacity;
                GetMote(slot, out offset, out opacity);
                // Nearly faded motes add no light. The cutoff here is 0.05, while sparks in
                // DrawGlow stop at 0.02.
                if (opacity > 0.05F)
                {
                    lights.AddLightAt(screenPos + offset, 190.0F, moteTint, 0.85F * opacity);
                }
            }
        }

        // Glow the drop is dressed in: a soft rarity-tinted halo and a
        // four-pointed sparkle on each drifting mote. Drawn under the sprite.
        private void DrawGlow(SpriteBatch spriteBatch, Vector2 center, Color color)
        {
            Texture2D pixel = MainGame.Instance()?.pixelTexture2?.A();
            if (pixel == null)
            {
                return; // texture not loaded yet
            }

            // Gentle global pulse so the whole glow seems to breathe.
            float pulse = 0.85F + 0.15F * MathF.Sin(time * 2.4F);
            Color haloColor = Color.Lerp(color, Color.White, 0.35F);
            // A half-texel origin centres a 1×1 texture. Rotation and scale then act around its
            // middle.
            Vector2 origin = new Vector2(0.5F, 0.5F);

            // Broad rarity-coloured halo, a little larger and dimmer each layer.
            for (int layer = 0; layer < 3; layer++)
            {
                // Halo sizes are 46, 72 and 98 px at full pulse, with alpha 0.10, 0.075 and 0.05.
                // The 45° rotation turns each square into a diamond.
                float size = (46.0F + layer * 26.0F) * pulse;
                spriteBatch.Draw(pixel, center, null, haloColor * (0.10F - layer * 0.025F),
                    0.7853982F, origin, size, SpriteEffects.None, 0.0F);
            }

            // Four-pointed sparkle, whitened so it reads as a bright spark of light.
            Color sparkColor = Color.Lerp(color, Color.White, 0.6F);
            for (int slot = 0; slot < MoteCount; slot++)
            {
                GetMote(slot, out Vector2 offset, out float alpha);
                if (alpha <= 0.02F)
                {
                    continue;
                }
                Vector2 sparkPos = center + offset;
                float length = 6.0F + 20.0F * alpha;
                spriteBatch.Draw(pixel, sparkPos, null, sparkColor * alpha, 0.0F, origin, new Vector2(length * 2.0F, 2.0F), SpriteEffects.None, 0.0F);
                spriteBatch.Draw(pixel, sparkPos, null, sparkColor * alpha, 0.0F, origin, new Vector2(2.0F, length * 2.0F), SpriteEffects.None, 0.0F);
                spriteBatch.Draw(pixel, sparkPos, null, sparkColor * (0.7F * alpha), 0.7853982F, origin, new Vector2(length, 2.0F), SpriteEffects.None, 0.0F);
                spriteBatch.Draw(pixel, sparkPos, null, sparkColor * (0.7F * alpha), -0.7853982F, origin, new Vector2(length, 2.0F), SpriteEffects.None, 0.0F);
                spriteBatch.Draw(pixel, sparkPos, null, Color.White * alpha, 0.0F, origin, 4.0F, SpriteEffects.None, 0.0F);
            }
        }

        public void Update(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            time += elapsed;

            PlayerState player = MainGame.Instance().Player;
            Hero hero = MainGame.Instance().Hero;

            // Magnet: glide toward a living hero, moving faster the closer it gets.
            bool heroAlive = hero != null && hero.IsDead() == false;
            if (heroAlive && player.g().Count < 50)
            {
                Vector2 toHero = hero.Position - anchor;
                float distance = toHero.Length();
                if (distance <= MagnetRadius && distance > 1.0F)
                {
                    // Speed falls linearly with distance. At 100 px, 190 → 70 gives 130 px/s; at
                    // the 200 px edge it is 70.
                    float speed = MathHelper.Lerp(MagnetSpeedNear, MagnetSpeedFar, distance / MagnetRadius);
                    // Clamping the step to the remaining distance keeps a large frame time from
                    // overshooting the hero. The distance > 1 guard above keeps the division away
                    // from zero.
                    anchor += toHero / distance * Math.Min(distance, speed * elapsed);
                }
            }

            // Float on the bob baseline so the idle motion never accumulates drift.
            float bob = (float)Math.Sin(time * bobSpeed) * bobAmplitude;
            // Only the anchor moves, and the bob is recomputed from time each frame rather than
            // added.
            Position = new Vector2(anchor.X, anchor.Y + bob);

            // Pick up by proximity to the player or the hero.
            const float PickupDistance = 115.0F;
            bool picked = Vector2.Distance(Position, player.lte) <= PickupDistance ||
                (heroAlive && Vector2.Distance(Position, hero.Position) <= PickupDistance);
            // The pickup effects only run when player.A returns true. Otherwise the drop stays, is
            // retried every frame, and keeps counting down.
            if (picked && player.A((global::f.Item)(object)Item))
            {
                // Log the pickup and show it in a popup.
                MainGame.Instance().Messages.Add($"{Localization.LocalizedText.Dj()}{Item.N()}{Localization.LocalizedText.DK()}{Item.b()}{Localization.LocalizedText.bS()}");
                MainGame.Instance().LogTimes.Add(0.0F);
                NotificationPopup.Enqueue((global::f.Item)(object)Item);
                MainGame.Instance().StopArena();
                // Returning here skips the countdown below. Zeroing lifetime is what makes
                // IsExpired true.
                lifetime = 0.0F; // Expire this drop now that it has been picked up.
                return;
            }

            // Count down towards despawn.
            lifetime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
        }

        public void Draw(SpriteBatch spriteBatch, SpriteFont font, Rectangle view)
        {
            Vector2 screenPos = Camera.lxv ? Camera.a(Position.X, Position.Y) : Position;

            // The 250 px margin keeps drops whose glow, motes or label still reach into view from
            // being culled.
            if (screenPos.X < view.Left - 250 || screenPos.X > view.Right + 250 || screenPos.Y < view.Top - 250 || screenPos.Y > view.Bottom + 250)
            {
                return; // Cull offscreen drops
            }

            Color color = GetRarityColor(Item.C());
            // These must stay equal to SpriteScale and LabelScale, or the label light in DrawAura
            // drifts off the text.
            float spriteScale = 2.0F;
            float textScale = 2.0F;

            DrawGlow(spriteBatch, screenPos, color); // Glow first; everything else draws over it

            Vector2 origin = new Vector2(texture.Width / 2.0F, texture.Height / 2.0F);
            spriteBatch.Draw(texture, screenPos, null, color, 0.0F, origin, spriteScale, SpriteEffects.None, 0.0F);

            Vector2 textSize = font.MeasureString(Item.b()) * textScale;
            Vector2 labelPos = screenPos + new Vector2(0.0F, texture.Height * spriteScale / 2.0F + 10.0F);
            Texture2D pixel = MainGame.Instance()?.pixelTexture2?.A();
            if (pixel != null)
            {
                Color backColor = Color.Lerp(color, Color.White, 0.3F);
                // Backing panels grow 10 px wider and 5 px taller per layer, with alpha 0.09, 0.07
                // and 0.05.
                for (int layer = 0; layer < 3; layer++)
                {
                    int padX = 10 + layer * 10;
                    int padY = 2 + layer * 5;
                    spriteBatch.Draw(pixel, new Rectangle(
                        (int)(labelPos.X - textSize.X / 2.0F) - padX,
                        (int)(labelPos.Y) - padY,
                        (int)textSize.X + padX * 2,
                        (int)textSize.Y + padY * 2),
                        backColor * (0.09F - layer * 0.02F));
                }
            }

            Vector2 textPos = labelPos - new Vector2(textSize.X / 2.0F, 0.0F);
            // The 2 px offset black copy is drawn first as a drop shadow under the coloured name.
            spriteBatch.DrawString(font, Item.b(), textPos + new Vector2(2.0F, 2.0F),
                Color.Black * 0.75F, 0.0F, Vector2.Zero, textScale, SpriteEffects.None, 0.0F);
            spriteBatch.DrawString(font, Item.b(), labelPos - new Vector2(textSize.X / 2.0F, 0.0F),
                color, 0.0F, Vector2.Zero, textScale, SpriteEffects.None, 0.0F);
        }

        // World-space bounds of the sprite.
        public Rectangle Bounds()
        {
            // Centred on the bobbed Position, sized by the unscaled texture.
            return new Rectangle(
                (int)(Position.X - texture.Width / 2), (int)(Position.Y - texture.Height / 2),
                texture.Width, texture.Height);
        }
    }
}
