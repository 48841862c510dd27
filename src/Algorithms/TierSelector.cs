/*
 * Picks an Extension: Value2 when forced, otherwise Value0 for sizes up to 8 and Value1 above.
 */
namespace Algorithms
{
    internal static class TierSelector
    {
        public static Extension SelectTier(int size, bool forced)
        {
            if (forced)
                return Extension.Value2;
            if (size <= 8)
                return Extension.Value0;
            return Extension.Value1;
        }
    }
}
