using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;

namespace Alvadex.Compiler.Scope
{
    /// <summary>
    /// The project's excluded source files, each with the reason it is excluded. Paths compare without regard
    /// to case.
    /// </summary>
    public sealed class ExcludedSources
    {
        /// <summary>Path to the stated reason.</summary>
        private readonly IReadOnlyDictionary<string, string> byPath;

        /// <summary>
        /// Shared empty set, for which Classify always answers None.
        /// </summary>
        public static ExcludedSources None { get; } = new ExcludedSources(new Dictionary<string, string>());

        public bool IsEmpty
        {
            get { return byPath.Count == 0; }
        }

        public IReadOnlyCollection<string> Paths
        {
            // The cast holds because a Dictionary's key collection implements IReadOnlyCollection.
            get { return (IReadOnlyCollection<string>)byPath.Keys; }
        }

        public ExcludedSources(IReadOnlyDictionary<string, string> reasonsByPath)
        {
            if (reasonsByPath == null)
            {
                throw new ArgumentNullException(nameof(reasonsByPath));
            }
            // Copies the input, so later changes to the caller's dictionary have no effect. Keys
            // that differ only in case, such as "A.cs" and "a.cs", make this constructor throw.
            byPath = new Dictionary<string, string>(reasonsByPath.ToDictionary(p => p.Key, p => p.Value), StringComparer.OrdinalIgnoreCase);
        }

        public static ExcludedSources FromPaths(IEnumerable<string> paths)
        {
            // Null gives an empty set. Paths differing only in case collapse to one. Every reason
            // is the same fixed text.
            return new ExcludedSources((paths ?? Enumerable.Empty<string>()).Distinct(StringComparer.OrdinalIgnoreCase).ToDictionary(p => p, p => "the project excludes it", StringComparer.OrdinalIgnoreCase));
        }

        public bool Excludes(string path)
        {
            // A null path is never excluded.
            return path != null && byPath.ContainsKey(path);
        }

        /// <summary>
        /// Why each excluded file is excluded.
        /// </summary>
        public IReadOnlyDictionary<string, string> Reasons
        {
            get { return byPath; }
        }

        /// <summary>
        /// The reason for the first excluded declaration of this type, or an empty string where none of its
        /// declarations is excluded.
        /// </summary>
        public string Reason(INamedTypeSymbol type)
        {
            foreach (var declaration in type.DeclaringSyntaxReferences)
            {
                if (byPath.TryGetValue(declaration.SyntaxTree.FilePath, out var reason))
                {
                    return reason;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Whether the type's source is excluded, and if only some of it is (<see cref="ExclusionState"/>).
        /// </summary>
        public ExclusionState Classify(INamedTypeSymbol type)
        {
            // Types with no source declarations are never excluded.
            if (type == null || byPath.Count == 0 || type.DeclaringSyntaxReferences.Length == 0)
            {
                return ExclusionState.None;
            }
            var excluded = type.DeclaringSyntaxReferences.Count(d => Excludes(d.SyntaxTree.FilePath));
            if (excluded == 0)
            {
                return ExclusionState.None;
            }
            // Of 3 declarations, 2 excluded gives Split and 3 gives Excluded.
            return excluded == type.DeclaringSyntaxReferences.Length ? ExclusionState.Excluded : ExclusionState.Split;
        }
    }
}
