/*
 * Parses the exclusion file into entries plus diagnostics, answers whether an assembly name or
 * asset GUID is covered, and writes the list back out. Parse turns each usable line into one
 * Exclusion through TryClassify, drops later duplicates, and hands the result to the private
 * constructor. That constructor indexes only the enabled keys into two ordinal sets. Match and
 * Excludes look keys up in those sets and then fetch the entry from Exclusions. Write and
 * Unmatched walk every entry, disabled ones included, in kind-then-key order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Activation;
using Alvadex.Compiler.Diagnostics;

namespace Alvadex.Compiler.Scope
{
    /// <summary>
    /// The file the user edits to keep assemblies or assets away from Alvadex.
    ///
    /// # Lines, not an array
    ///
    /// One exclusion per line. A line starting with '#' is a comment, and anything after a '#' on an
    /// exclusion line is its note. <c>asm:</c> names an assembly, <c>guid:</c> names an asset by its
    /// 32-digit GUID, and a leading <c>!</c> keeps the line but disables it.
    /// </summary>
    public sealed class ExclusionList
    {
        public const string AssemblyPrefix = "asm:";
        public const string AssetPrefix = "guid:";
        public const string DisabledPrefix = "!";

        private const string Preamble = "# Alvadex exclusions. One per line; order is not significant.";

        public static ExclusionList Empty { get; } = new ExclusionList(Array.Empty<Exclusion>(), Array.Empty<Diagnostic>());

        /// <summary>
        /// These hold the keys of enabled exclusions only, so a disabled line stays in Exclusions
        /// and in Write but never matches. Both sets compare ordinally, and asset keys arrive
        /// already lowercased by TryClassify.
        /// </summary>
        private readonly HashSet<string> assemblies;
        private readonly HashSet<string> assets;
        public IReadOnlyList<Exclusion> Exclusions { get; }
        public IReadOnlyList<Diagnostic> Diagnostics { get; }

        private ExclusionList(IReadOnlyList<Exclusion> exclusions, IReadOnlyList<Diagnostic> diagnostics)
        {
            Exclusions = exclusions;
            Diagnostics = diagnostics;
            assemblies = new HashSet<string>(exclusions.Where(e => e.Kind == ExclusionKind.Assembly && e.Enabled).Select(e => e.Key), StringComparer.Ordinal);
            assets = new HashSet<string>(exclusions.Where(e => e.Kind == ExclusionKind.Asset && e.Enabled).Select(e => e.Key), StringComparer.Ordinal);
        }

        public static ExclusionList Parse(string text, string path = "<exclusions>")
        {
            if (text == null) throw new ArgumentNullException(nameof(text));

            var diagnostics = new DiagnosticBag();
            var exclusions = new List<Exclusion>();
            var seen = new HashSet<string>(StringComparer.Ordinal);

            // Windows line endings become '\n' before the split, and the trim below also strips a
            // lone '\r'. The index n gives the 1-based line number used in diagnostics.
            var lines = text.Replace("\r\n", "\n").Split('\n');
            for (var n = 0; n < lines.Length; n++)
            {
                var line = lines[n].Trim();
                if (line.Length == 0 || line[0] == '#') continue;

                // '#' after the key is the note.
                var hash = line.IndexOf('#');
                // Only the first '#' splits, so 'asm:Game # old # keep' gets the note 'old #
                // keep'. A '#' with nothing after it leaves an empty note, which is stored as
                // null.
                var note = hash < 0 ? null : line.Substring(hash + 1).Trim();
                var key = (hash < 0 ? line : line.Substring(0, hash)).Trim();

                var location = new SourceLocation(path, n + 1, 1);
                // A line that fails classification has already added an error and is skipped, so
                // one bad line does not stop the rest of the file from loading.
                if (!TryClassify(key, location, diagnostics, out var kind, out var normalized, out var enabled)) continue;

                // Duplicates are keyed on kind plus normalized key, so GUIDs differing only in
                // letter case collide. The first line wins, keeping its enabled flag and note, and
                // later copies are dropped without a diagnostic.
                if (!seen.Add(kind + ":" + normalized)) continue;
                exclusions.Add(new Exclusion(kind, normalized, string.IsNullOrEmpty(note) ? null : note, enabled));
            }

            return new ExclusionList(exclusions, diagnostics.Snapshot());
        }

        /// <summary>
        /// Writes back in the same shape. Keys are sorted within kind.
        /// </summary>
        public string Write()
        {
            var s = new StringBuilder();
            s.Append(Preamble).Append('\n');

            foreach (var e in AllInOrder())
            {
                s.Append(e.ToString());
                if (e.Note != null) s.Append("   # ").Append(e.Note);
                s.Append('\n');
            }
            return s.ToString();
        }

        public bool Excludes(string assemblyName, IEnumerable<string> assetGuids) =>
            Match(assemblyName, assetGuids) != null;

        /// <summary>
        /// The enabled exclusion that covers the assembly or one of the asset GUIDs, or null.
        /// </summary>
        public Exclusion Match(string assemblyName, IEnumerable<string> assetGuids)
        {
            // Assembly names match exactly and case-sensitively, and an assembly hit returns
            // before any GUID is checked. First cannot fail here because the set only holds keys
            // taken from Exclusions, and deduplication leaves one entry per kind and key.
            if (assemblyName != null && assemblies.Contains(assemblyName))
            {
                return Exclusions.First(e => e.Kind == ExclusionKind.Assembly && e.Key == assemblyName);
            }
            if (assetGuids != null)
            {
                foreach (var guid in assetGuids)
                {
                    if (guid == null) continue;
                    // Incoming GUIDs are trimmed and lowercased the same way as stored keys, so
                    // upper-case or padded input still matches. Null entries are skipped, and the
                    // first matching GUID in enumeration order decides the result.
                    var key = Normalize(guid);
                    if (assets.Contains(key)) return Exclusions.First(e => e.Kind == ExclusionKind.Asset && e.Key == key);
                }
            }
            return null;
        }

        /// <summary>
        /// Rules that match nothing in the current build.
        /// </summary>
        public IReadOnlyList<Exclusion> Unmatched(IEnumerable<string> assemblyNames, IEnumerable<string> assetGuids)
        {
            var assemblies = new HashSet<string>(assemblyNames ?? Enumerable.Empty<string>(), StringComparer.Ordinal);
            var assets = new HashSet<string>((assetGuids ?? Enumerable.Empty<string>()).Where(g => g != null).Select(Normalize), StringComparer.Ordinal);
            // Every entry, enabled or disabled, is reported when its key is absent from the given
            // names or GUIDs. Assembly names compare exactly here, and GUIDs compare after
            // normalizing.
            return AllInOrder().Where(e => e.Kind == ExclusionKind.Assembly ? !assemblies.Contains(e.Key) : !assets.Contains(e.Key)).ToArray();
        }

        private IEnumerable<Exclusion> AllInOrder() => Exclusions.OrderBy(e => e.Kind).ThenBy(e => e.Key, StringComparer.Ordinal);

        private static bool TryClassify(string text, SourceLocation location, DiagnosticBag diagnostics, out ExclusionKind kind, out string key, out bool enabled)
        {
            kind = ExclusionKind.Assembly;
            key = null;
            enabled = true;

            // The '!' must come first and the prefix must follow it directly, because the text is
            // not trimmed between them.
            if (text.StartsWith(DisabledPrefix, StringComparison.Ordinal))
            {
                enabled = false;
                text = text.Substring(DisabledPrefix.Length);
            }

            if (text.StartsWith(AssemblyPrefix, StringComparison.Ordinal))
            {
                key = text.Substring(AssemblyPrefix.Length).Trim();
                if (key.Length != 0) return true;
                diagnostics.AddError("UDN0007", "An 'asm:' exclusion needs an assembly name after it.", location);
                return false;
            }

            if (text.StartsWith(AssetPrefix, StringComparison.Ordinal))
            {
                kind = ExclusionKind.Asset;
                key = Normalize(text.Substring(AssetPrefix.Length).Trim());
                if (IsGuid(key)) return true;
                diagnostics.AddError("UDN0007", "A 'guid:' exclusion needs Unity's 32 hexadecimal digits, and '" + key + "' is not that.", location);
                return false;
            }

            diagnostics.AddError("UDN0007", "An exclusion starts with 'asm:' or 'guid:', and '" + text + "' starts with neither.", location);
            return false;
        }

        private static string Normalize(string guid) => guid.Trim().ToLowerInvariant();

        private static bool IsGuid(string text)
        {
            if (text.Length != 32) return false;
            foreach (var c in text) if (!(Uri.IsHexDigit(c))) return false;
            return true;
        }
    }
}
