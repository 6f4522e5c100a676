/*
 * Keeps a small static pool of drifting glow particles over the visible, walkable tiles of a
 * loaded map. Update ages and steers existing sparkles, removes expired ones, and spawns new ones
 * up to a count scaled by intensity. Draw renders each sparkle as two squares from a one-pixel
 * texture, and DrawOverlay adds a light for each one. Both use Brightness, which combines a pulse
 * with fade-in and fade-out. DrawOverlay also scales by the intensity saved in the last Update.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Effects2 {
  internal static class Sparkles {
    public static void Reset() {
      Active.Clear();
    }
    public static void Update(float deltaSeconds, float intensity, global::Core.TileMap map, global::Core.GameCamera camera) {
      Intensity = intensity;
      // Clears every sparkle instead of just skipping the frame.
      if (map == null || camera == null || !map.IsLoaded) {
        Active.Clear();
        return;
      }
      var time = (float) global::Core.GameSession.GetInstance().GetElapsedTime().TotalSeconds;
      // Walks backward so RemoveAt does not skip the element after a removed one.
      for (int index = Active.Count - 1; index >= 0; index--) {
        var sparkle = Active[index];
        sparkle.Age += deltaSeconds;
        if (sparkle.Age >= sparkle.Lifetime) {
          Active.RemoveAt(index);
          continue;
        }
        // Rotates velocity by a small angle whose rate stays within ±1.1 radians per second and
        // drifts with time and Spin, so paths curve while speed stays the same.
        var turn = MathF.Sin(time * 0.35f + sparkle.Spin) * 1.1f * deltaSeconds;
        var cos = MathF.Cos(turn);
        var sin = MathF.Sin(turn);
        sparkle.Velocity = new Vector2(sparkle.Velocity.X * cos - sparkle.Velocity.Y * sin, sparkle.Velocity.X * sin + sparkle.Velocity.Y * cos);
        sparkle.Position += sparkle.Velocity * deltaSeconds;
      }

      // For example, intensity 0.5 allows 8 sparkles; values above 1 cap at 16, and negative
      // values allow none.
      var target = (int) (MaxSparkles * MathHelper.Clamp(intensity, 0f, 1f));
      if (Active.Count >= target) {
        return;
      }

      IsoGrid.GetTileBounds(camera.GetVisibleBounds(), out var minX, out var minY, out var maxX, out var maxY);
      minX = Math.Max(0, minX);
      minY = Math.Max(0, minY);
      maxX = Math.Min(map.Width() - 1, maxX);
      maxY = Math.Min(map.Height() - 1, maxY);
      // Empty when the visible tile range lies entirely outside the map.
      if (maxX < minX || maxY < minY) {
        return;
      }

      var tileSize = map.GetTileSize();
      // At most four tries per Update, so the pool fills gradually and a view full of walls may
      // gain nothing. Rng.Next excludes its upper bound, hence the +1.
      for (int attempt = 0; attempt < 4 && Active.Count < target; attempt++) {
        int tileX = Rng.Next(minX, maxX + 1);
        int tileY = Rng.Next(minY, maxY + 1);
        // Skips wall tiles and tiles of kind Empty.
        if (map.Walls[tileX, tileY] != 0 || map.Kinds[tileX, tileY] == TileKind.Empty) {
          continue;
        }

        // Puts the sparkle at a random point inside the tile, with random direction components in
        // -1..1 scaled by 28–68 and a lifetime of 9–17 seconds.
        Active.Add(new Sparkle {
          Position = new Vector2(tileX * tileSize + (float) Rng.NextDouble() * tileSize, tileY * tileSize + (float) Rng.NextDouble() * tileSize),
          Velocity = new Vector2((float) Rng.NextDouble() * 2f - 1f, (float) Rng.NextDouble() * 2f - 1f) * (28f + (float) Rng.NextDouble() * 40f),
          Wobble = (float) Rng.NextDouble() * MathHelper.TwoPi,
          Phase = (float) Rng.NextDouble() * MathHelper.TwoPi,
          Spin = (float) Rng.NextDouble() * MathHelper.TwoPi,
          Lifetime = 9f + (float) Rng.NextDouble() * 8f
        });
      }
    }

    private static float Brightness(Sparkle sparkle, float time) {
      // The pulse runs from 0.3 to 1. The fade ramps in and out over 1.6 seconds: at age 0.8 it is
      // 0.5, and it also drops toward 0 in the final 1.6 seconds.
      float pulse = 0.3f + 0.7f * MathHelper.Clamp(0.5f + 0.5f * MathF.Sin(time * 2.1f + sparkle.Phase), 0f, 1f);
      float fade = Math.Min(1f, Math.Min(sparkle.Age / FadeSeconds, (sparkle.Lifetime - sparkle.Age) / FadeSeconds));
      return pulse * fade;
    }

    public static void Draw(SpriteBatch spriteBatch) {
      if (Active.Count == 0) {
        return;
      }

      var pixel = global::Core.GameSession.GetInstance().textures?.GetTexture01();
      if (pixel == null) {
        return;
      }

      var time = (float) global::Core.GameSession.GetInstance().GetElapsedTime().TotalSeconds;
      foreach (var sparkle in Active) {
        var brightness = Brightness(sparkle, time);
        if (brightness <= 0.02f) {
          continue;
        }

        // Converts to screen space only in isometric mode, then lifts the sparkle 14–54 pixels
        // with a slow bob.
        var screen = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(sparkle.Position.X, sparkle.Position.Y) : sparkle.Position;
        screen.Y -= 34f + 20f * MathF.Sin(time * 0.9f + sparkle.Wobble);
        // A faint 12×12 glow at 28% brightness, then a 5×5 core over it.
        spriteBatch.Draw(pixel, new Rectangle((int) screen.X - 6, (int) screen.Y - 6, 12, 12), GlowColor * (0.28f * brightness));
        spriteBatch.Draw(pixel, new Rectangle((int) screen.X - 2, (int) screen.Y - 2, 5, 5), CoreColor * brightness);
      }
    }

    public static void DrawOverlay(LightRenderer lights) {
      if (Active.Count == 0 || lights == null) {
        return;
      }

      var time = (float) global::Core.GameSession.GetInstance().GetElapsedTime().TotalSeconds;
      foreach (var sparkle in Active) {
        var strength = Brightness(sparkle, time) * Intensity;
        // A higher cutoff than Draw's because strength also includes intensity.
        if (strength <= 0.05f) {
          continue;
        }

        // Passes the world position rather than the lifted screen position used in Draw.
        lights.AddLight(sparkle.Position, 230f, GlowColor, 0.45f * strength);
      }
    }

    private const int MaxSparkles = 16;
    private const float FadeSeconds = 1.6f;
    private static float Intensity;
    /// <summary>
    /// Its initial capacity matches MaxSparkles.
    /// </summary>
    private static readonly System.Collections.Generic.List<Sparkle> Active = new System.Collections.Generic.List<Sparkle>(16);
    private static readonly System.Random Rng = new System.Random();
    private static readonly Color CoreColor = new Color(255, 255, 205);
    private static readonly Color GlowColor = new Color(185, 255, 130);

    private class Sparkle {
      public Vector2 Position;
      public Vector2 Velocity;
      public float Wobble;
      public float Phase;
      public float Spin;
      public float Age;
      public float Lifetime;
    }
  }
}
