/*
 * Interns strings into dense ids 0, 1, 2 and so on, in first-seen order. byName maps names to ids
 * and names maps ids back, and the two grow together.
 */
using System;
using System.Collections.Generic;

namespace Algorithms2
{
    internal sealed class SymbolTable
    {
        private readonly Dictionary<string, int> byName = new Dictionary<string, int>(StringComparer.Ordinal);

        private readonly List<string> names = new List<string>();

        public int Intern(string name)
        {
            int index;
            if (this.byName.TryGetValue(name, out index))
            {
                return index;
            }

            // The new id is the list length before adding, so ids and list positions agree.
            int nextIndex = this.names.Count;
            this.byName[name] = nextIndex;
            this.names.Add(name);
            return nextIndex;
        }

        public string NameOf(int index)
        {
            // Unknown ids give null.
            if (index < 0 || index >= this.names.Count)
            {
                return null;
            }

            return this.names[index];
        }

        public bool TryGetId(string name, out int index)
        {
            return this.byName.TryGetValue(name, out index);
        }

        public int Count => this.names.Count;
    }
}
