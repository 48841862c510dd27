using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvadex.Compiler.Scope
{
    public static class CompilationAssemblies
    {
        /// <summary>The assemblies that may share the root's sources: starting from the root, the non-editor assemblies it reaches that
        /// reference the runtime, and the non-editor assemblies that reference the runtime and reach it, repeated from each one found.</summary>
        public static IReadOnlyList<string> SharingSources(string root, IEnumerable<AssemblyEdges> assemblies, string runtime)
        {
            Dictionary<string, AssemblyEdges> byName = Index(assemblies);
            // An unknown or null root yields an empty list.
            if (!byName.TryGetValue(root ?? String.Empty, out AssemblyEdges rootEdges)) return Array.Empty<string>();

            HashSet<string> result = new HashSet<string>(StringComparer.Ordinal);
            Queue<AssemblyEdges> queue = new Queue<AssemblyEdges>();
            queue.Enqueue(rootEdges);
            while (queue.Count > 0)
            {
                AssemblyEdges current = queue.Dequeue();
                // Both sources only yield names taken from byName, so the indexer below cannot
                // miss.
                foreach (string next in ReferencedBy(current, byName, runtime).Concat(Referencing(current, byName, runtime)))
                {
                    // Root and runtime are never part of the result, and result.Add makes sure
                    // each assembly is expanded once. Example: A refs B and R, B refs R, C refs A
                    // and R, editor D refs A and R; root A gives B and C.
                    if (next == rootEdges.Name || next == runtime || !result.Add(next)) continue;
                    queue.Enqueue(byName[next]);
                }
            }
            // HashSet order is not promised, so callers should not rely on the order.
            return result.ToArray();
        }

        /// <summary>The non-editor assemblies in the root's reference closure that reference the runtime directly.</summary>
        private static IEnumerable<string> ReferencedBy(AssemblyEdges root, Dictionary<string, AssemblyEdges> byName, string runtime)
        {
            List<string> result = new List<string>();
            // The runtime is seeded so it is never returned; an editor assembly is marked seen
            // here and then skipped for good.
            HashSet<string> closure = new HashSet<string>(StringComparer.Ordinal) { root.Name, runtime };
            Queue<AssemblyEdges> queue = new Queue<AssemblyEdges>();
            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                foreach (string reference in queue.Dequeue().References)
                {
                    if (!byName.TryGetValue(reference, out AssemblyEdges referenced)) continue;
                    if (!closure.Add(reference)) continue;
                    if (referenced.Editor) continue;
                    // Traversal passes only through assemblies that reference the runtime
                    // directly, so a chain breaks at the first one that does not.
                    if (!Reaches(referenced, runtime)) continue;
                    result.Add(reference);
                    queue.Enqueue(referenced);
                }
            }
            return result;
        }

        /// <summary>The other non-editor assemblies that reference the runtime directly and whose references reach the root, directly or
        /// through others.</summary>
        private static IEnumerable<string> Referencing(AssemblyEdges root, Dictionary<string, AssemblyEdges> byName, string runtime)
        {
            return byName.Values
                .Where(edges => !edges.Editor)
                .Where(edges => edges.Name != root.Name)
                .Where(edges => Reaches(edges, runtime))
                .Where(edges => ReachesRoot(edges, root.Name, byName))
                .Select(edges => edges.Name);
        }

        private static bool Reaches(AssemblyEdges from, string target)
        {
            return from.References.Contains(target, StringComparer.Ordinal);
        }

        private static bool ReachesRoot(AssemblyEdges from, string rootName, Dictionary<string, AssemblyEdges> byName)
        {
            // Unlike ReferencedBy, this walk passes through editor assemblies and ones that do not
            // reference the runtime, but not through unknown names.
            HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal) { from.Name };
            Queue<AssemblyEdges> queue = new Queue<AssemblyEdges>();
            queue.Enqueue(from);
            while (queue.Count > 0)
            {
                foreach (string reference in queue.Dequeue().References)
                {
                    if (!seen.Add(reference)) continue;
                    if (reference == rootName) return true;
                    if (byName.TryGetValue(reference, out AssemblyEdges next)) queue.Enqueue(next);
                }
            }
            return false;
        }

        private static Dictionary<string, AssemblyEdges> Index(IEnumerable<AssemblyEdges> assemblies)
        {
            Dictionary<string, AssemblyEdges> result = new Dictionary<string, AssemblyEdges>(StringComparer.Ordinal);
            // Names compare ordinally, and a later entry with the same name replaces an earlier
            // one.
            foreach (AssemblyEdges assembly in assemblies ?? Enumerable.Empty<AssemblyEdges>()) result[assembly.Name] = assembly;
            return result;
        }
    }
}
