using System;
using App.Rendering;
using App.Strings;
using Core;
using EvvaBex;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hud;

internal partial class TooltipRenderer
{
    /// <summary>
    /// The soft round glow that the element effects draw with: white, fading to nothing at the
    /// edge. Built once; later calls only pay for the null check.
    /// </summary>
    private void EnsureGlowTexture()
    {
        if (borderTexture != null)
        {
            return;
        }
        const int size = 32;
        Color[] data = new Color[size * size];
        float center = (size - 1) / 2f;
        float radius = size / 2f;
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                float dx = (x - center) / radius;
                float dy = (y - center) / radius;
                float falloff = MathHelper.Clamp(1f - (float)Math.Sqrt(dx * dx + dy * dy), 0f, 1f);
                falloff *= falloff;
                data[y * size + x] = Color.White * falloff;
            }
        }
        borderTexture = new Texture2D(GameSession.GetInstance().GraphicsDevice, size, size);
        borderTexture.SetData(data);
    }

    /// <summary>
    /// The building's notes, in the colour of its first element. False when the building has no
    /// notes (or there is no building).
    /// </summary>
    internal static bool TryDescribe(Building building, out string text, out Color color)
    {
        text = building == null ? null : BuildingCodex.GetBuildingNotes(BuildingCodex.ResolveBuildingName(building.Kind));
        color = building == null ? Color.White : GetElementColor(building.PrimaryElement());
        return !string.IsNullOrWhiteSpace(text);
    }

    /// <summary>
    /// Rebuilds the description lines when the actor's name key has changed since the last call.
    /// </summary>
    private void RefreshLines()
    {
        if (lastLabel != null && (object)lastLabel == (object)Actor.Kind)
        {
            return;
        }
        lastLabel = Actor.Kind;
        hasText = TryDescribe(Actor, out string text, out textColor);
        localizedTitle = hasText ? text : StringTable.t();
        lines = hasText ? localizedTitle.Split('\n') : Array.Empty<string>();
    }

    /// <summary>Height of the description lines drawn by DrawText.</summary>
    private float MeasureHeight()
    {
        return lines.Length * (font.LineSpacing * 0.85f + 2f);
    }

    /// <summary>The description lines, outlined, one under the other at 0.85 scale.</summary>
    private void DrawText(SpriteBatch spriteBatch, Vector2 position)
    {
        foreach (string line in lines)
        {
            this.DrawOutlinedText(spriteBatch, line, position + new Vector2(10f, 0f), textColor, 0.85f);
            position.Y += font.LineSpacing * 0.85f + 2f;
        }
    }

    /// <summary>
    /// One coloured entry: a small bullet, then the text 18 px in at 0.9 scale. noteWidth is kept
    /// free after the text; a positive maxWidth shrinks text that would run past it.
    /// </summary>
    private void DrawBonusEntry(SpriteBatch spriteBatch, Vector2 position, string text, Color color, float noteWidth, float maxWidth)
    {
        float bulletY = position.Y + (font.LineSpacing * 0.9f - 6f) / 2f;
        spriteBatch.Draw(PixelTexture, new Rectangle((int)position.X + 4, (int)bulletY, 6, 6), color);
        float scale = 0.9f;
        if (maxWidth > 0f)
        {
            float textWidth = font.MeasureString(text).X;
            float room = maxWidth - 18f - noteWidth;
            if (textWidth * scale > room && textWidth > 0f)
            {
                scale = Math.Max(0.5f, room / textWidth);
            }
        }
        this.DrawOutlinedText(spriteBatch, text, position + new Vector2(18f, 0f), color, scale);
    }

    /// <summary>
    /// A value in [0, 1) that depends only on the seed, so the element effects keep their shapes
    /// from frame to frame without stored state.
    /// </summary>
    private static float Hash01(int seed)
    {
        double value = Math.Sin(seed * 12.9898) * 43758.5453;
        return (float)(value - Math.Floor(value));
    }

    /// <summary>A card name maps to the building it places; every other key is its own name.</summary>
    private static string ResolveAlias(string key)
    {
        return BuildingCodex.ResolveBuildingName(key);
    }
}
