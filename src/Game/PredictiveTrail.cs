/*
 * Buffers timestamped remote positions. Each Update drops every frame whose successor is already
 * due, then interpolates between the two oldest frames left or, when only one remains,
 * extrapolates along the last velocity. AddSample and Update must share one time unit, while
 * deltaSeconds only drives the decay of the correction kept when prediction ends, so the shown
 * position eases back instead of jumping.
 */
using System;
using System.Collections.Generic;

namespace Game;

using Microsoft.Xna.Framework;

/// <summary>
/// Interpolates remote positions between two received frames. When only the newest
/// frame is left, the last known velocity is kept for a bounded time; afterwards the
/// remaining offset to the real frames decays over a short interval.
/// </summary>
public sealed class PredictiveTrail
{
    private readonly List<Sample> samples = new(4);
    private const float MaxJump = 400f;
    private const float SmoothingTime = 0.1f;

    public Vector2 Current;
    private Vector2 velocity;
    private Vector2 correction;
    private bool extrapolating;

    public bool HasSamples() => this.samples.Count > 0;

    /// <summary>Starts buffering at a known position (spawn/teleport), without velocity.</summary>
    public void Reset(Vector2 position)
    {
        this.samples.Clear();
        this.Current = position;
        this.velocity = Vector2.Zero;
        this.correction = Vector2.Zero;
        this.extrapolating = false;
    }

    /// <summary>Appends an absolute remote frame and refreshes its trailing velocity.</summary>
    public void AddSample(Vector2 position, double time)
    {
        // A first frame, a jump over 400 units, or a time more than 1000 units behind the newest
        // frame restarts the buffer with zero velocity.
        if (this.samples.Count == 0
            || Vector2.DistanceSquared(this.samples[^1].Position, position) > MaxJump * MaxJump
            || time < this.samples[^1].Time - 1000)
        {
            this.Reset(position);
            this.samples.Add(new() { Position = position, Time = time });
            return;
        }

        double sampleTime = time;
        // Frames not newer than the last one but still within that 1000-unit window are ignored,
        // which keeps the velocity divisor positive.
        if (sampleTime <= this.samples[^1].Time)
        {
            return;
        }

        this.velocity = (position - this.samples[^1].Position) / (float)(sampleTime - this.samples[^1].Time);
        this.samples.Add(new() { Position = position, Time = time });
    }

    /// <summary>Advances interpolation towards the recorded target.</summary>
    public void Update(double now, double maxExtrapolation = 0, float deltaSeconds = 0f)
    {
        if (this.samples.Count == 0)
        {
            return;
        }

        // Example: with frames at 100, 200 and 300 and now at 250, the frame at 100 is dropped,
        // then 200 to 300 is lerped with progress 0.5.
        while (this.samples.Count != 0)
        {
            if (this.samples.Count < 2 || this.samples[1].Time > now)
            {
                break;
            }

            this.samples.RemoveAt(0);
        }

        Vector2 position;
        bool predicted = false;

        if (this.samples.Count == 1)
        {
            position = this.samples[0].Position;
            double sinceLast = now - this.samples[0].Time;
            if (sinceLast > 0 && maxExtrapolation > 0)
            {
                // Prediction is capped at maxExtrapolation time units past the last frame; with
                // the default of zero the newest frame is shown as is.
                position += this.velocity * (float)Math.Min(sinceLast, maxExtrapolation);
                predicted = true;
            }
        }
        else
        {
            var from = this.samples[0];
            var to = this.samples[1];
            float progress = (float)((now - from.Time) / Math.Max(0.001, to.Time - from.Time));
            position = Vector2.Lerp(from.Position, to.Position, Math.Clamp(progress, 0f, 1f));
        }

        if (this.extrapolating && !predicted)
        {
            // Current still holds the last predicted output, so this is the gap that would
            // otherwise show as a snap; gaps over 400 units are discarded.
            this.correction = this.Current - position;
            if (this.correction.LengthSquared() > MaxJump * MaxJump)
            {
                this.correction = Vector2.Zero;
            }
        }

        this.extrapolating = predicted;
        if (this.correction != Vector2.Zero)
        {
            // Exponential decay with a 0.1 s time constant: a deltaSeconds of 0.1 keeps about 37%,
            // and the default of zero leaves it unchanged; below 0.5 units it is cleared.
            this.correction *= MathF.Exp(-Math.Max(0f, deltaSeconds) / SmoothingTime);
            if (this.correction.LengthSquared() < 0.25f)
            {
                this.correction = Vector2.Zero;
            }
        }

        this.Current = position + this.correction;
    }

    private readonly struct Sample
    {
        public Vector2 Position { get; init; }
        public double Time { get; init; }
    }
}
