/*
 * A dropped item marker that spawns a rarity-coloured particle burst once when created, then bobs
 * in place. Each Update checks whether the local player is close enough to take the item, and
 * otherwise counts down a 180-second life. IsExpired turns true either after a pickup or at
 * timeout. Draw tints a background texture and the item name with the rarity colour and skips
 * markers far off screen.
 */
using EvvaBex.Interfaces;
using Effects2;
using Items;
using Menus;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

using System;

namespace Core {
internal class LootBeacon {
    private IItem item;
    private Vector2 position;
    private Vector2 basePosition;
    private float Timer;
    private Texture2D backgroundTexture;
    /// <summary>
    /// Seconds left before expiry. A pickup sets it to 0.
    /// </summary>
    private float remainingTime = 180f;


    public IItem Item { get => item; }
    public Vector2 Position { get => position; }
    public bool IsExpired { get => remainingTime <= 0; }

    /// <summary>
    /// Particles spawn only when both the session and its particle system are present. Otherwise
    /// the beacon is created silently.
    /// </summary>
    public LootBeacon(IItem item, Vector2 position, Texture2D backgroundTexture) {
        this.item = item; 
        this.position = position;
        this.basePosition = position;
        this.backgroundTexture = backgroundTexture;

        ParticleSystem particles = GameSession.GetInstance()?.GetParticleSystem();
        if (particles != null) {
            Color rarityColor = GetRarityColor(item.Rarity);
            particles.SpawnDivinePillar(position, 16, Color.White, rarityColor, height: 320f, width: 30f);
            particles.SpawnGlowingExplosionParticles(position, 10, rarityColor, spread: 0.9f);
            particles.SpawnUpwardParticles(position, 14, Color.Lerp(rarityColor, Color.White, 0.4f), spread: 0.8f, lightBoost: 1f);
        }
    }

    /// <summary>
    /// Any rarity not listed falls back to white.
    /// </summary>
    private static Color GetRarityColor(rarity rarity) => rarity switch {
        rarity.COMMON => Color.White,
        rarity.RARE => Color.DeepSkyBlue,
        rarity.MYTHIC => Color.MediumPurple,
        rarity.LEGENDARY => Color.Orange,
        rarity.GODLY => Color.Crimson,
        rarity.CURSED => Color.DarkOrchid,
        _ => Color.White,
    };

    public void Update(GameTime gameTime) {
        Timer += (float)gameTime.ElapsedGameTime.TotalSeconds;

        // Bobs ±10 units around basePosition, with a period of π (about 3.14) seconds.
        float offsetY = (float)System.Math.Sin(Timer * floatSpeed) * floatAmplitude;
        position = new Vector2(basePosition.X, basePosition.Y + offsetY);

        var trigger = 115f;

        var p = GameSession.GetInstance().LocalPlayer;


        // Pickup is tested against the bobbing position within 115 units; a full inventory makes
        // TryAddItem fail and the item stays, still counting down.
        if (Vector2.Distance(Position, p.Position) <= trigger && p.TryAddItem((Items.ItemDefinition)Item)) {
            GameSession.GetInstance().Messages.Add($"Unlocked [c={Item.Summarize()}]{Item.Name}[/c]!");

            GameSession.GetInstance().MessageTimes.Add(0);

            // Zero makes IsExpired true on this frame.
            remainingTime = 0;
        } else remainingTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
    }

    const float floatSpeed = 2f; // Speed of floating animation
    const float floatAmplitude = 10f; // How much the item floats up and down

    public void Draw(SpriteBatch spriteBatch, SpriteFont spriteFont, Rectangle viewport) {
        // The cull margin is 250 pixels beyond the viewport on each side.
        Vector2 renderPosition = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(Position.X, Position.Y) : Position;

        // Culling básico
        if (renderPosition.X < viewport.Left - 250 || renderPosition.X > viewport.Right + 250 ||
            renderPosition.Y < viewport.Top - 250 || renderPosition.Y > viewport.Bottom + 250) {
            return;
        }

        Color rarityColor = GetRarityColor(Item.Rarity);

        // Scale
        float scale = 2f;
        float textScale = 2f;

        // Origin (centro da textura)
        Vector2 origin = new Vector2(backgroundTexture.Width / 2f, backgroundTexture.Height / 2f);

        // Desenhar a textura
        spriteBatch.Draw(backgroundTexture, renderPosition, null, rarityColor, 0f, origin, scale, SpriteEffects.None, 0f);

        // Centralizar o texto
        var textHeight = spriteFont.MeasureString(Item.Name) * textScale;

        // The name goes 10 px below the bottom of the 2× background and is centred using its
        // measured width.
        Vector2 textPosition = renderPosition + new Vector2(0, backgroundTexture.Height * scale / 2 + 10);

        // Desenhar o nome
        spriteBatch.DrawString(
            spriteFont,
            Item.Name,
            textPosition - new Vector2(textHeight.X / 2, 0),
            rarityColor,
            0f,
            Vector2.Zero,
            textScale,
            SpriteEffects.None,
            0f
        );
    }

    /// <summary>
    /// Uses the unscaled texture size, centred on the bobbing world Position rather than the
    /// projected screen position.
    /// </summary>
    public Rectangle GetBounds() {
        return new Rectangle(
            (int)(Position.X - backgroundTexture.Width / 2),
            (int)(Position.Y - backgroundTexture.Height / 2),
            backgroundTexture.Width,
            backgroundTexture.Height
        );
    }
}

}
