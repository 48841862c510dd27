using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvadex.Compiler.Scope
{
    /// <summary>The references and editor flag of one assembly in the compilation, keyed by simple name.</summary>
    public sealed class AssemblyEdges
    {
        public string Name { get; }
        public bool Editor { get; }
        public IReadOnlyList<string> References { get; }

        /// <summary>
        /// A null reference list becomes empty; references are copied, so later changes to the
        /// source sequence do not show.
        /// </summary>
        public AssemblyEdges(string name, bool editor, IEnumerable<string> references)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Editor = editor;
            References = (references ?? Enumerable.Empty<string>()).ToArray();
        }
    }
}
