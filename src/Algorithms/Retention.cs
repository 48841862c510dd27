using System;

namespace Algorithms
{
    /// <summary>
    /// Exponential retention — heavier items are less likely to be kept,
    /// and the scale shrinks with each decay step.
    /// </summary>
    internal struct Retention
    {
        public double Scale;
        public double DecayRate;

        public Retention(double scale, double decayRate)
        {
            Scale = Math.Max(0, scale);
            DecayRate = Math.Max(0, Math.Min(1, decayRate));
        }

        public bool ShouldKeep(double weight, double probe)
        {
            if (weight <= 0) return true; // zero weight always kept
            // With zero scale, only zero-weight items are kept.
            if (Scale <= 0) return false;
            // When the weight equals Scale, the threshold is about 0.37, so a probe below that
            // keeps the item.
            double threshold = Math.Exp(-weight / Scale);
            return probe < threshold;
        }

        public void Decay()
        {
            // DecayRate is clamped to 0..1, so Scale never goes negative; rate 1 drops it to zero.
            Scale *= (1 - DecayRate);
        }
    }
}
