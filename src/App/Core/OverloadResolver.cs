/*
 * Picks the best overload for a list of argument types by scoring each candidate and keeping the
 * lowest non-negative score.
 */
using System.Collections.Generic;
using System.Linq;

namespace App.Core
{
    internal static class OverloadResolver
    {
        public static MethodSignature Resolve(IReadOnlyList<MethodSignature> candidates, IReadOnlyList<string> argumentTypes, out int bestScoreOut)
        {
            MethodSignature best = null;
            int bestScore = int.MaxValue;
            foreach (MethodSignature o in candidates)
            {
                int score = ScoreMatch(o, argumentTypes);
                // Equal scores resolve to the smaller signature Hash rather than by list position.
                // With no match, the result is null and the score is -1.
                if (score >= 0 && (score < bestScore || (score == bestScore && best != null && o.Hash() < best.Hash())))
                {
                    best = o;
                    bestScore = score;
                }
            }
            bestScoreOut = best == null ? -1 : bestScore;
            return best;
        }

        public static int ScoreMatch(MethodSignature candidate, IReadOnlyList<string> argumentTypes)
        {
            if (candidate.ParameterTypes().Count != argumentTypes.Count) return -1;
            int score = 0;
            for (int i = 0; i < argumentTypes.Count; i++)
            {
                Phase conversion = TypeConversions.Classify(argumentTypes[i], candidate.ParameterTypes()[i]);
                if (conversion == Phase.Value4) return -1;
                // Each argument multiplies the running score by 5 before adding its conversion's
                // numeric value, so earlier arguments weigh more. With values below 5, values 1
                // then 0 give 5, while 0 then 2 give 2. No arguments score 0.
                score = score * 5 + (int)conversion;
            }
            return score;
        }
    }
}
