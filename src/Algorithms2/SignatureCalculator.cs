/*
 * Folds each value of a sequence through HashMixer.Combine, starting from a fixed seed, and
 * records the sequence length alongside the hash.
 */
using System.Collections.Generic;
using App.Core;

namespace Algorithms2
{
    /// <summary>
    /// Computes a hash-and-length signature for an integer sequence.
    /// </summary>
    internal static class SignatureCalculator
    {
        public static Signature Compute(IReadOnlyList<int> values)
        {
            int hash = 16777619;
            foreach (int value in values)
                hash = HashMixer.Combine(hash, value);
            return new Signature { Hash = hash, Count = values.Count };
        }

        public static bool SignaturesEqual(Signature first, Signature second)
        {
            // Comparing the count as well as the hash separates sequences whose hashes match but
            // whose lengths differ.
            return first.Count == second.Count && first.Hash == second.Hash;
        }
    }
}
