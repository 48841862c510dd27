/*
 * Runs a caller-supplied attempt up to a given number of times and stops at the first one that
 * returns false; a count of zero or below means the attempt is never called.
 */
using System;

namespace Algorithms2
{
    internal static class Attempts
    {
        public static bool AnyFailure(Func<bool> attempt, int count)
        {
            while (count-- > 0)
            {
                if (!attempt())
                {
                    return true;
                }
            }

            return false;
        }

        public static int CountAttempts(Func<bool> attempt, int count)
        {
            int made = 0;
            while (count-- > 0)
            {
                // Counted before the call, so the failing attempt is included: with count 5 and
                // results true, true, false, the result is 3.
                made++;
                if (!attempt())
                {
                    break;
                }
            }

            return made;
        }
    }
}
