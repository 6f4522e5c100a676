/*
 * Describes a sprite set: frame size, spacing, display text keys, and the names of its events,
 * animations and overlays. It also holds a list of authored angles as raw strings. ValueAt and
 * NearestIndex lazily parse those strings once into a float cache and then look up an angle by
 * index or the index nearest to an angle.
 */
using System;
using System.Globalization;
using EvvaBex;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core;

public class SpriteSetData
{
    public int Width = 256;

    public int Height = 256;

    public int Spacing = 2;

    public string Title;

    public string TitleKey = App.Strings.StringTable.xH();

    public string SubtitleKey = App.Strings.StringTable.xh();

    public string FooterKey = App.Strings.StringTable.xI();

    public bool IsLooping;

    public string Tag;

    public string[] RawValues;

    public float PixelScale = 1.7f;
    public string[] EventNames;
    public string[] AnimationNames;
    public string[] OverlayNames;

    /// <summary>
    /// Filled on the first call to either method and reused afterwards, so later edits to RawValues
    /// are not seen.
    /// </summary>
    private float[] values;

    /// <summary>
    /// Indices out of range clamp to the ends; an empty list gives 0. A value that does not parse
    /// (a hidden-text placeholder) counts as 0.
    /// </summary>
    public float ValueAt(int index)
    {
        if (values == null)
        {
            values = Array.ConvertAll(RawValues, (string text) => float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float angle) ? angle : 0f);
        }
        if (values.Length == 0)
        {
            return 0f;
        }
        return values[Math.Clamp(index, 0, values.Length - 1)];
    }

    /// <returns>
    /// The index of the authored angle nearest to <paramref name="angle"/>.
    /// </returns>
    public int NearestIndex(float angle)
    {
        if (values == null)
        {
            values = Array.ConvertAll(RawValues, (string text) => float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float angle) ? angle : 0f);
        }
        int result = 0;
        float best = float.MaxValue;
        for (int i = 0; i < values.Length; i++)
        {
            // The difference is wrapped into -π..π, so 350° against an authored 10° counts as 20°
            // apart, not 340°.
            float difference = Math.Abs(MathHelper.WrapAngle(MathHelper.ToRadians(angle - values[i])));
            // The strict comparison keeps the earlier index on ties, and an empty list returns 0.
            if (difference < best)
            {
                best = difference;
                result = i;
            }
        }
        return result;
    }
}
