using System;
using Microsoft.Xna.Framework;

namespace Effects2;

/// <summary>
/// Computes the sky tint for the environmentals and a darkness level derived
/// from it. In the cycling phase the tint drifts along a sine over time.
/// </summary>
internal class SkyColorBlender
{
    public enum SkyPhase
    {
        Cycle,
        Bright,
        Dark
    }

    public SkyPhase CurrentPhase;

    /// <summary>Period of the tint drift, in seconds.</summary>
    private const float ShiftPeriod = 300f;

    /// <summary>How far the tint is pulled toward the night shade when darkened.</summary>
    private const float DarkBlend = 0.65f;

    /// <summary>Follow speed of the drifted tint. It chases its target rather than
    /// snapping.</summary>
    private const float FollowSpeed = 0.8f;

    private float brightness;

    private Vector3 currentTint = new Vector3(96f, 90f, 122f);

    private static readonly Vector3 CycleHigh = new Vector3(114f, 108f, 134f);
    private static readonly Vector3 CycleLow = new Vector3(78f, 72f, 110f);
    private static readonly Vector3 NightShade = new Vector3(56f, 47f, 88f);
    private static readonly Vector3 BrightPalette = new Vector3(132f, 124f, 148f);
    private static readonly Vector3 DarkPalette = new Vector3(56f, 52f, 96f);

    public Color ComputeTint(float elapsed, double time, bool darken)
    {
        Vector3 target;
        if (CurrentPhase == SkyPhase.Bright) target = BrightPalette;
        else if (CurrentPhase == SkyPhase.Dark) target = DarkPalette;
        else
        {
            // One full low-to-high-to-low cycle every ShiftPeriod (300) seconds of time.
            float blend = 0.5f + 0.5f * MathF.Sin((float)(time * Math.PI * 2.0 / ShiftPeriod));
            target = Vector3.Lerp(CycleLow, CycleHigh, blend);
            if (darken) target = Vector3.Lerp(target, NightShade, DarkBlend);
        }
        // Frame-rate independent smoothing: at elapsed 1 s about 55% of the gap closes.
        float follow = 1f - MathF.Exp(-FollowSpeed * elapsed);
        currentTint = Vector3.Lerp(currentTint, target, follow);
        float average = (currentTint.X + currentTint.Y + currentTint.Z) / 3f;
        // Maps average tint to darkness: about 86.7 or less gives 1, 118.7 or more gives 0.
        SetBrightness(MathHelper.Clamp((118.666664f - average) / 32f, 0f, 1f));
        return new Color((int)currentTint.X, (int)currentTint.Y, (int)currentTint.Z);
    }

    private void SetBrightness(float value)
    {
        brightness = value;
    }

    public float GetBrightness()
    {
        return brightness;
    }
}
