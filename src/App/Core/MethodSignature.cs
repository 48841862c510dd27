/*
 * Holds the parts of one decoded callable name and offers a cost count, an order-sensitive hash
 * and a re-encoding back to text. SignatureParser creates instances, and SignatureCost and
 * OverloadResolver read them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace App.Core
{
    /// <summary>Decoded callable name using Udon's dotted receiver/name/underscore encoding.</summary>
    internal sealed class MethodSignature
    {
        private readonly string declaringType;
        private readonly string methodName;
        private readonly IReadOnlyList<string> parameterTypes;
        private readonly string returnType;
        private readonly bool isInstance;

        public string DeclaringType() { return declaringType; }

        public string MethodName() { return methodName; }

        public IReadOnlyList<string> ParameterTypes() { return parameterTypes; }

        public string ReturnType { get { return returnType; } }

        public bool IsInstance() { return isInstance; }

        public MethodSignature(string declaringType, string methodName, IReadOnlyList<string> parameterTypes, string returnType, bool isInstance)
        {
            this.declaringType = declaringType;
            this.methodName = methodName;
            this.parameterTypes = parameterTypes;
            this.returnType = returnType;
            this.isInstance = isInstance;
        }

        /// <summary>
        /// Counts the parameters, adds one for an instance receiver and one for a non-empty return
        /// type other than SystemVoid. An instance method with two parameters returning SystemInt32
        /// costs 4.
        /// </summary>
        public int Cost() { return parameterTypes.Count + (isInstance ? 1 : 0) + (returnType.Length > 0 && returnType != "SystemVoid" ? 1 : 0); }

        /// <summary>
        /// Parts are mixed in order, so swapping two parameter types changes the hash.
        /// </summary>
        public int Hash()
        {
            int h = SignatureParser.HashString(declaringType);
            h = HashMixer.Combine(h, SignatureParser.HashString(methodName));
            foreach (string t in parameterTypes) h = HashMixer.Combine(h, SignatureParser.HashString(t));
            return HashMixer.Combine(h, SignatureParser.HashString(returnType));
        }

        /// <summary>
        /// Rebuilds the dotted, double-underscore form. The return type is always appended, so a
        /// name parsed without one comes back ending in __SystemVoid.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(declaringType).Append(".__").Append(methodName);
            foreach (string t in parameterTypes) sb.Append("__").Append(t);
            sb.Append("__").Append(returnType);
            return sb.ToString();
        }
    }
}
