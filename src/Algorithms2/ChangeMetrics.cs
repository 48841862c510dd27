/*
 * Computes the percentage change between two counts and compares it with a threshold; for example,
 * 50 to 75 gives 50.
 */
namespace Algorithms2
{
    internal static class ChangeMetrics
    {
        public static double PercentChange(int before, int after)
        {
            // A zero base has no ratio, so any change from zero counts as 100 percent and no
            // change counts as 0.
            if (before == 0)
            {
                return after != 0 ? 100d : 0d;
            }

            return (double)(after - before) / before * 100d;
        }

        public static bool ExceedsThreshold(int before, int after, double threshold)
        {
            return PercentChange(before, after) > threshold;
        }
    }
}
