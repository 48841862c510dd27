/*
 * Holds the fully qualified names of the base types that mark a behaviour as Alvadex's, and of the
 * bases that hand it to another compiler. MonoBehaviours is the preset for Unity behaviours, with
 * UdonSharp behaviours as the foreign base.
 */
using System.Collections.Generic;
using System.Linq;

namespace Alvadex.Compiler.Scope
{
    /// <summary>
    /// Which root makes a class Alvadex's, and which base types another compiler owns.
    /// </summary>
    public sealed class RootRule
    {
        public static RootRule MonoBehaviours { get; } = new RootRule(
            new[] { "UnityEngine.MonoBehaviour" },
            foreignBaseTypes: new[] { "UdonSharp.UdonSharpBehaviour" });

        public IReadOnlyList<string> RootBaseTypes { get; }
        public IReadOnlyList<string> ForeignBaseTypes { get; }

        public RootRule(IEnumerable<string> rootBaseTypes, IEnumerable<string> foreignBaseTypes = null)
        {
            if (rootBaseTypes == null) throw new System.ArgumentNullException(nameof(rootBaseTypes));
            RootBaseTypes = rootBaseTypes.ToArray();
            ForeignBaseTypes = (foreignBaseTypes ?? System.Linq.Enumerable.Empty<string>()).ToArray();
            // Roots must be given and non-empty, while a null foreign list simply becomes empty.
            if (RootBaseTypes.Count == 0) throw new System.ArgumentException("A root rule with no root base type can never find a program.", nameof(rootBaseTypes));
        }
    }
}
