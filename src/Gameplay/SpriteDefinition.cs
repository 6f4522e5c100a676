using System;
using System.Globalization;
using Microsoft.Xna.Framework;

namespace Gameplay;

/// <summary>
/// Sprite data.
/// </summary>
public class SpriteDefinition
{
    public int Width = 256;
    public int Height = 256;
    public int Spacing = 2;
    public float Scale = 1;
    public string Identifier = Localization.LocalizedText.zT();
    public string Key = Localization.LocalizedText.zt();
    public string Label = Localization.LocalizedText.zU();
    public float TallRatio = 1.7f;
    public float ShortRatio = 0.82f;
    public int DefaultIndex = -1;

    /// <summary>
    /// Zero-based row index → angle in degrees, parsed from Angles.
    /// Cached on first access.
    /// </summary>
    private float[] _angleDegrees;

    /// <summary>
    /// Maps a 0-based row index to its angle in degrees.
    /// Returns 0 if the angle map is empty; out-of-range indices are clamped.
    /// </summary>
    public float GetAngle(int b0RowIdx)
    {
        // Parsed once with the invariant culture, so "22.5" reads the same under any locale.
        // Angles must be set before the first lookup.
        _angleDegrees ??= Array.ConvertAll(Angles, s => float.Parse(s, CultureInfo.InvariantCulture));
        if (_angleDegrees.Length == 0) return 0f;
        // Out-of-range rows clamp: with 8 angles, row 20 reads row 7 and row -3 reads row 0.
        int safeIdx = Math.Clamp(b0RowIdx, 0, _angleDegrees.Length - 1);
        return _angleDegrees[safeIdx];
    }

    /// <summary>
    /// Reverse lookup: given an angle in degrees, return the 0-based row index of the closest angle.
    /// Returns 0 if the angle map is empty.
    /// </summary>
    public int FindClosestIndex(float degrees)
    {
        _angleDegrees ??= Array.ConvertAll(Angles, s => float.Parse(s, CultureInfo.InvariantCulture));
        int bestIdx = 0;
        float bestDiff = float.MaxValue;
        for (int i = 0; i < _angleDegrees.Length; i++)
        {
            // WrapAngle folds the difference into [-π, π], so 355° against 5° counts as 10°, not
            // 350°.
            float diff = Math.Abs(MathHelper.WrapAngle(MathHelper.ToRadians(degrees - _angleDegrees[i])));
            // Strict comparison keeps the earliest row on ties.
            if (diff < bestDiff) { bestDiff = diff; bestIdx = i; }
        }
        return bestIdx;
    }

    public string Primary, Secondary;

    public string[] Angles, Labels, Variants, Sequence;

    public Color? PrimaryTint;
    public Color? SecondaryTint;

    public bool Mirrored;
    public SpriteDefinition WithPrimaryTint(Color tint)
    {
        // Shallow copy shares Angles and the other arrays with the original. Clearing the cache
        // makes the copy parse again on first use.
        SpriteDefinition copy = (SpriteDefinition)MemberwiseClone();
        copy.PrimaryTint = new Color?(tint);
        copy._angleDegrees = null;
        return copy;
    }
    public SpriteDefinition WithSecondaryTint(Color tint)
    {
        SpriteDefinition copy = (SpriteDefinition)MemberwiseClone();
        copy.SecondaryTint = new Color?(tint);
        copy._angleDegrees = null;
        return copy;
    }

    public bool FixedFrame;
}
