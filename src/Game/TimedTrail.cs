using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Game;

using Microsoft.Xna.Framework;

/// <summary>
/// Short-horizon position interpolation: positions are buffered with their
/// receive times and sampled 80 ms in the past, so movement is a LERP
/// between observed points.
/// </summary>
public sealed class TimedTrail
{
    private readonly List<Sample> samples = [];
    private const long DelayMs = 80;
    private const float MaxJump = 400f;

    public Vector2 Current;

    /// <summary>
    /// Ticks are multiplied before dividing so the millisecond value keeps its precision.
    /// </summary>
    private static long NowMs() => Stopwatch.GetTimestamp() * 1000 / Stopwatch.Frequency;

    /// <summary>Starts buffering at a known position (e.g. on respawn teleport).</summary>
    public void Reset(Vector2 position)
    {
        this.samples.Clear();
        this.Current = position;
        this.samples.Add(new() { Position = position, TimeStamp = NowMs() });
    }

    /// <summary>Feeds a newly received absolute position.</summary>
    public void AddPoint(Vector2 position)
    {
        // A large jump means a teleport (respawn) — make it instant instead of lerping across.
        if (this.samples.Count == 0
            || Vector2.DistanceSquared(this.samples[^1].Position, position) > MaxJump * MaxJump)
        {
            // Reset re-adds the position, so the buffer always holds at least one sample after
            // this call.
            this.Reset(position);
            return;
        }

        this.samples.Add(new() { Position = position, TimeStamp = NowMs() });
    }

    /// <summary>Advances interpolation towards the buffered target.</summary>
    public void UpdatePosition()
    {
        if (this.samples.Count == 0)
        {
            return;
        }

        // Rendering 80 ms behind the newest receive leaves a later sample to interpolate toward in
        // most frames.
        long renderTime = NowMs() - DelayMs;

        // The head is dropped only once the next sample is at or before renderTime. This keeps
        // samples[0] and samples[1] bracketing the render time.
        while (this.samples.Count >= 2 && this.samples[1].TimeStamp <= renderTime)
        {
            this.samples.RemoveAt(0);
        }

        // With a single sample the position is held without extrapolation.
        if (this.samples.Count == 1)
        {
            this.Current = this.samples[0].Position;
            return;
        }

        var from = this.samples[0];
        var to = this.samples[1];
        // Max(1, ...) prevents division by zero when two samples share a millisecond. For example,
        // from at 1000, to at 1050 and renderTime 1025 give 0.5.
        float progress = (renderTime - from.TimeStamp) / (float)Math.Max(1, to.TimeStamp - from.TimeStamp);
        this.Current = Vector2.Lerp(from.Position, to.Position, Math.Clamp(progress, 0f, 1f));
    }

    private readonly struct Sample
    {
        public Vector2 Position { get; init; }
        public long TimeStamp { get; init; }
    }
}
