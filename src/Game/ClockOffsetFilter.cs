using System;

namespace Game;

public sealed class ClockOffsetFilter
{
    private const int WindowSize = 32;
    private readonly double[] samples = new double[WindowSize];
    private int sampleCount;
    private int writeIndex;
    private double windowMinimum;
    private double smoothedOffset;
    private bool ready;

    /// <remarks>True once an offset estimate is available.</remarks>
    public bool IsReady() => this.ready;

    /// <summary>
    /// Feeds a measured offset sample. The smallest offset in the recent window
    /// is used as the baseline.
    /// </summary>
    public void AddSample(double localTime, double remoteTime)
    {
        double offset = remoteTime - localTime;
        // A sample more than 5000 away from the window minimum discards the window and starts
        // over.
        if (this.ready && Math.Abs(offset - this.windowMinimum) > 5000)
        {
            // Old values stay in the array, but a zero sampleCount keeps them out of the minimum
            // scan.
            this.sampleCount = 0;
            this.writeIndex = 0;
            this.ready = false;
        }

        this.samples[this.writeIndex] = offset;
        this.writeIndex = (this.writeIndex + 1) % WindowSize;
        if (this.sampleCount < WindowSize)
        {
            this.sampleCount++;
        }

        // The baseline is the smallest offset among the filled slots, up to the 32 most recent.
        double minimum = double.MaxValue;
        for (int i = 0; i < this.sampleCount; i++)
        {
            if (this.samples[i] < minimum)
            {
                minimum = this.samples[i];
            }
        }

        this.windowMinimum = minimum;
        // The first estimate, or a minimum more than 400 from the estimate, snaps. Smaller
        // differences are reached gradually through Step.
        if (!this.ready || Math.Abs(this.windowMinimum - this.smoothedOffset) > 400)
        {
            this.smoothedOffset = this.windowMinimum;
            this.ready = true;
        }
    }

    /// <summary>Slews the local estimate towards the newest window minimum.</summary>
    public void Step(double elapsed)
    {
        if (!this.ready)
        {
            return;
        }

        // The estimate slews at most 0.15 per unit of elapsed. For example, elapsed 16 allows a
        // change of 2.4, and a negative elapsed allows none.
        double maxStep = Math.Max(0, elapsed) * 0.15;
        this.smoothedOffset += Math.Clamp(this.windowMinimum - this.smoothedOffset, -maxStep, maxStep);
    }

    /// <summary>Subtracts the smoothed offset and the given delay from a time value.</summary>
    public double Residual(double time, double delay) => time - this.smoothedOffset - delay;
}
