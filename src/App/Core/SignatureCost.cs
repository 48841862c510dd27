/*
 * Turns a parsed signature into an integer call cost, which feeds the allocators' spill weights
 * through the pipeline's cost delegate.
 */
using System;
using System.Linq;

namespace App.Core
{
    internal static class SignatureCost
    {
        public const int BaseCost = 6;
        public const int UnitCost = 1;
        public const int ObjectParamCost = 3;

        /// <summary>
        /// Sums base 6, the declaring type's category, the signature's own Cost and 3 per
        /// SystemObject parameter, then subtracts 2 for op_ names, with a floor of 1.
        /// SystemString.__Equals__SystemObject__SystemBoolean gives 6 + 0 + 3 + 3 = 12.
        /// </summary>
        public static int ComputeCost(MethodSignature signature)
        {
            int total = BaseCost + CategoryOf(signature.DeclaringType()) + signature.Cost();
            foreach (string t in signature.ParameterTypes()) if (t == "SystemObject") total += ObjectParamCost;
            if (signature.MethodName().StartsWith("op_", StringComparison.Ordinal)) total -= 2;
            return Math.Max(1, total);
        }

        /// <summary>
        /// Prefixes are checked in order: System gives 0, or 2 when the name ends in Array;
        /// UnityEngine gives 3; VRC gives 5; anything else gives 4.
        /// </summary>
        public static int CategoryOf(string typeName)
        {
            if (typeName.StartsWith("System", StringComparison.Ordinal)) return typeName.EndsWith("Array", StringComparison.Ordinal) ? 2 : 0;
            if (typeName.StartsWith("UnityEngine", StringComparison.Ordinal)) return 3;
            return typeName.StartsWith("VRC", StringComparison.Ordinal) ? 5 : 4;
        }

        /// <summary>
        /// A name that cannot be parsed costs a flat 12.
        /// </summary>
        public static int LookupCost(string name, SignatureCache cache)
        {
            return cache.TryGetOrAdd(name, out MethodSignature signature) ? ComputeCost(signature) : 12;
        }
    }
}
