using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Activation;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Alvadex.Compiler.Diagnostics;
using Alvadex.Compiler.Udon;
using Diagnostic = Microsoft.CodeAnalysis.Diagnostic;
using DiagnosticSeverity = Microsoft.CodeAnalysis.DiagnosticSeverity;

namespace Alvadex.Compiler
{
    /// <summary>
    /// Compiles Alvadex C# source into UdonSharp-compatible heap-plus-code programs.
    /// </summary>
    public static class AlvadexCompiler
    {
        // Stack size of the thread each root is compiled on: the compile recurses
        // deeply, far past what a default thread stack allows.
        private const int CompilerStackBytes = 64 * 1024 * 1024;

        /// <summary>
        /// Compiles one root behaviour.
        /// </summary>
        public static CompilationResult Compile(CompilationRequest request)
        {
            // The licence is checked before anything is parsed, so an unlicensed caller gets the
            // refusal without paying for a compile.
            var refusal = LicenceMessages.RefuseIfUnlicensed();
            if (refusal != null)
            {
                return refusal;
            }

            return CompileLicensed(request);
        }

        /// <summary>
        /// Compile's work behind the licence check.
        /// </summary>
        internal static CompilationResult CompileLicensed(CompilationRequest request)
        {
            var compilation = CreateCompilation(request);
            var refusals = new DiagnosticBag();
            // Any compiler error in any source refuses the request before the root is looked at.
            if (!AssertNoReferenceErrors(compilation, refusals))
            {
                return CompilationResult.Refused(refusals.Snapshot());
            }

            // The single-root path passes no shared type graph or index, so the root builds its
            // own.
            return CompileRootToResult(compilation, request, request.RootTypeName, refusals);
        }

        /// <summary>
        /// Compiles several root behaviours in one run, sharing the expensive work
        /// between them instead of repeating it per root.
        /// </summary>
        /// <remarks>
        /// The compilation, the type graph and the operation index depend only on the
        /// request, not on the root, so they are built once and shared. A failure before
        /// the roots are compiled is reported once and attached to every root.
        /// </remarks>
        public static IReadOnlyList<CompilationResult> CompileAll(
            CompilationRequest request,
            IReadOnlyList<string> rootTypeNames)
        {
            return CompileAll(request, rootTypeNames, null);
        }

        /// <param name="rootCompiled">
        /// Invoked once per root as it finishes, from the worker thread that compiled
        /// it — so it must be thread-safe, and cheap. The argument is the root's
        /// index in <paramref name="rootTypeNames"/>.
        /// </param>
        public static IReadOnlyList<CompilationResult> CompileAll(
            CompilationRequest request,
            IReadOnlyList<string> rootTypeNames,
            Action<int> rootCompiled)
        {
            return CompileAll(request, rootTypeNames, rootCompiled, CancellationToken.None);
        }

        /// <param name="cancellation">
        /// Checked between roots and once before the parallel phase: a root already
        /// being compiled runs to completion.
        /// </param>
        public static IReadOnlyList<CompilationResult> CompileAll(
            CompilationRequest request,
            IReadOnlyList<string> rootTypeNames,
            Action<int> rootCompiled,
            CancellationToken cancellation)
        {
            // Cancellation is checked before the arguments, so a cancelled token throws even when
            // rootTypeNames is null.
            cancellation.ThrowIfCancellationRequested();
            if (rootTypeNames == null)
            {
                throw new ArgumentNullException(nameof(rootTypeNames));
            }
            var earlyResult = LicenceMessages.RefuseIfUnlicensed();
            if (earlyResult != null)
            {
                // One shared result, same as the other per-root failures here.
                return rootTypeNames.Select(_ => earlyResult).ToArray();
            }

            return CompileAllLicensed(request, rootTypeNames, rootCompiled, cancellation);
        }

        /// <summary>
        /// CompileAll's work behind the licence check.
        /// </summary>
        internal static IReadOnlyList<CompilationResult> CompileAllLicensed(
            CompilationRequest request,
            IReadOnlyList<string> rootTypeNames,
            Action<int> rootCompiled,
            CancellationToken cancellation)
        {
            var compilation = CreateCompilation(request, cancellation);
            var refusals = new DiagnosticBag();
            if (!AssertNoReferenceErrors(compilation, refusals, cancellation))
            {
                var refused = CompilationResult.Refused(refusals.Snapshot());
                return rootTypeNames.Select(_ => refused).ToArray();
            }

            // Results are stored by root index, so the output order matches rootTypeNames whatever
            // order the workers finish in.
            var results = new CompilationResult[rootTypeNames.Count];
            // The graph and the index are read by several worker threads at once.
            var visibility = new TypeGraph(compilation, request.Excluded);
            var usageAnalysis = new CompilationIndex(compilation);
            try
            {
                ParallelOptions options = new ParallelOptions { CancellationToken = cancellation };
                // Build the shared operation cache once before fanning out.
                usageAnalysis.BuildOperationCache(cancellation);
                // Each root gets its own DiagnosticBag, so one root's errors never appear in
                // another root's result.
                Parallel.For(0, results.Length, options, (i) =>
                {
                    // A root already in flight runs to completion.
                    cancellation.ThrowIfCancellationRequested();
                    results[i] = CompileRootToResult(
                        compilation,
                        request,
                        rootTypeNames[i],
                        new DiagnosticBag(),
                        visibility,
                        usageAnalysis);
                    // The callback runs only after the root's slot is filled. If it throws, the
                    // loop fails and the exception is rethrown below.
                    rootCompiled?.Invoke(i);
                });
            }
            catch (AggregateException error) when (error.InnerExceptions.Count > 0)
            {
                // A dispatch failure (cancellation is the normal case) surfaces
                // as itself rather than as a one-element aggregate.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo
                    .Capture(error.InnerExceptions[0]).Throw();
            }
            // Any cancellation or worker exception leaves through the catch, so a partially filled
            // array is never returned.
            return results;
        }

        /// <summary>
        /// Parses the request's sources and binds them with its reference assemblies.
        /// Everything here is independent of the root being compiled, which is what
        /// lets CompileAll call it once for many components.
        /// </summary>
        private static CSharpCompilation CreateCompilation(
            CompilationRequest request,
            CancellationToken cancellation = default)
        {
            var parseOptions = new CSharpParseOptions(
                    request.LanguageVersion,
                    DocumentationMode.Parse,
                    SourceCodeKind.Regular)
                .WithPreprocessorSymbols(request.PreprocessorSymbols);

            // A cached tree is reused only when it was parsed with the same language
            // version and preprocessor symbols.
            var parseFingerprint = request.LanguageVersion + "|" +
                string.Join(",", request.PreprocessorSymbols);
            // The fingerprint joins the symbols in request order: version CSharp9 with symbols A
            // and B gives "CSharp9|A,B". The same symbols in another order miss the cache and are
            // parsed again.
            var trees = new List<SyntaxTree>();
            foreach (var source in request.Sources)
            {
                // Trees are added in the order of request.Sources.
                trees.Add(ParseSource(source, parseOptions, parseFingerprint, cancellation));
            }

            var references = new List<MetadataReference>();
            foreach (var path in request.ReferencePaths)
            {
                references.Add(ReferenceFor(path));
            }

            // A library output kind means the sources need no entry point.
            var options = new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary);
            return CSharpCompilation.Create(request.AssemblyName, trees, references, options);
        }

        // Parsed trees, keyed by source path; an entry is reused only while the
        // source text and the parse fingerprint are unchanged.
        private static SyntaxTree ParseSource(
            SourceFile source,
            CSharpParseOptions parseOptions,
            string fingerprint,
            CancellationToken cancellation)
        {
            // The cache is keyed by path alone, and the full text is compared ordinally on every
            // lookup. Two requests that alternate different text for one path each parse again
            // every time.
            if (CachedTrees.TryGetValue(source.Path, out var entry) &&
                entry.Fingerprint == fingerprint &&
                string.Equals(entry.Text, source.Text, StringComparison.Ordinal))
            {
                return entry.Tree;
            }
            var tree = CSharpSyntaxTree.ParseText(
                source.Text,
                parseOptions,
                source.Path,
                cancellationToken: cancellation);
            // Concurrent callers may both parse and overwrite this entry, but the stored text is
            // compared on each lookup, so a tree is never returned for different text.
            CachedTrees[source.Path] = (source.Text, fingerprint, tree);
            return tree;
        }

        /// <summary>
        /// This static cache lives for the whole process. Nothing in this class removes entries, so
        /// it grows with each distinct source path.
        /// </summary>
        private static readonly ConcurrentDictionary<string, (string Text, string Fingerprint, SyntaxTree Tree)> CachedTrees =
            new ConcurrentDictionary<string, (string Text, string Fingerprint, SyntaxTree Tree)>(StringComparer.Ordinal);

        // Keyed by full metadata reference path; an entry is reused only while the
        // file's write time and size are unchanged.
        private static readonly ConcurrentDictionary<string, (DateTime Time, long Length, MetadataReference Reference)> References =
            new ConcurrentDictionary<string, (DateTime Time, long Length, MetadataReference Reference)>();

        /// <summary>
        /// Reference assemblies are large and slow to load, so each metadata reference is
        /// built once and every compilation reuses it.
        /// </summary>
        private static MetadataReference ReferenceFor(string path)
        {
            // The reference cache uses the default ordinal, case-sensitive comparer, so paths that
            // differ only in case get separate entries. A missing reference file throws out of the
            // compile call instead of becoming a diagnostic.
            var info = new FileInfo(path);
            if (References.TryGetValue(path, out var entry) &&
                entry.Time == info.LastWriteTimeUtc && entry.Length == info.Length)
            {
                return entry.Reference;
            }

            var reference = MetadataReference.CreateFromFile(path);
            References[path] = (info.LastWriteTimeUtc, info.Length, reference);
            return reference;
        }

        /// <summary>
        /// Compiles one root against a prepared compilation, on a thread with a large stack.
        /// </summary>
        private static CompilationResult CompileRootToResult(
            CSharpCompilation compilation,
            CompilationRequest request,
            string rootTypeName,
            DiagnosticBag refusals,
            TypeGraph sharedVisibility = null,
            CompilationIndex sharedUsage = null)
        {
            // The compile recurses deeply, which needs a larger thread stack than the
            // host's default one.
            CompilationResult result = null;
            // These locals are written by the worker thread and read only after Join, which makes
            // the writes visible here.
            Exception failure = null;
            // A new thread is started per root, even inside Parallel.For, and the calling pool
            // thread blocks on Join. Each parallel root therefore holds two threads.
            var thread = new System.Threading.Thread(() =>
            {
                try
                {
                    result = CompileRootCore(
                        compilation,
                        request,
                        rootTypeName,
                        refusals,
                        sharedVisibility,
                        sharedUsage);
                }
                catch (Exception error)
                {
                    failure = error;
                }
            }, CompilerStackBytes);
            thread.Start();
            thread.Join();

            // Only InsufficientExecutionStackException becomes a diagnostic, because an actual
            // stack overflow cannot be caught and ends the process. Any errors recorded before it
            // are kept in the snapshot.
            if (failure is InsufficientExecutionStackException)
            {
                refusals.AddError(
                    "UDN0002",
                    "This code is nested or chained too deeply for the compiler to follow: " +
                    "one expression with thousands of operands, or blocks nested hundreds of " +
                    "levels. Split the expression into several statements.",
                    BestLocation(request, compilation, rootTypeName));
                return CompilationResult.Refused(refusals.Snapshot());
            }
            if (failure != null)
            {
                // Every other exception is rethrown with the worker thread's original stack trace.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
            }
            return result;
        }

        private static CompilationResult CompileRootCore(
            CSharpCompilation compilation,
            CompilationRequest request,
            string rootTypeName,
            DiagnosticBag refusals,
            TypeGraph sharedVisibility,
            CompilationIndex sharedUsage)
        {
            var session = new AlvadexBehaviourCompilation(
                compilation,
                refusals,
                rootTypeName,
                request.Excluded,
                request.ExternRegistry,
                heapPairingOff: false,
                eventIds: request.EventIds,
                sharedVisibility: sharedVisibility,
                sharedUsage: sharedUsage);
            var compiled = session.Compile();
            // A null program or any recorded error refuses the root; warnings alone do not.
            if (compiled == null || refusals.HasErrors)
            {
                return CompilationResult.Refused(refusals.Snapshot());
            }

            var initial = UdonAssemblyEmitter.Emit(ProgramOptimizer.Optimize(compiled));
            // A second compile with the other heap layout is tried only when the first
            // one is over budget, and its result is kept only if its heap is smaller.
            if (initial.HeapSize > UdonProgramText.PruneThreshold && session.CellsAdded > 0)
            {
                var paired = new DiagnosticBag();
                var retry = new AlvadexBehaviourCompilation(
                    compilation, paired, rootTypeName, request.Excluded,
                    request.ExternRegistry,
                    heapPairingOff: true,
                    eventIds: request.EventIds,
                    sharedVisibility: sharedVisibility,
                    sharedUsage: sharedUsage)
                    .Compile();
                // A retry that returns null or reports errors is dropped along with its
                // diagnostics, and the first program stands.
                if (retry != null && !paired.HasErrors)
                {
                    var tighter = UdonAssemblyEmitter.Emit(ProgramOptimizer.Optimize(retry));
                    if (tighter.HeapSize < initial.HeapSize)
                    {
                        initial = tighter;
                        // From here the returned diagnostics are the retry's, so any warnings from
                        // the first compile are dropped.
                        refusals = paired;
                    }
                }
            }
            // A program whose heap cannot fit into an Udon heap is refused.
            if (initial.HeapSize > UdonProgramText.LiveHeapCeiling)
            {
                // The limit is inclusive: 1,048,576 slots compile, while 1,048,577 are refused.
                refusals.AddError(
                    "UDN0013",
                    $"This program needs {initial.HeapSize} heap slots and an Udon heap holds at most " +
                    $"{UdonProgramText.LiveHeapCeiling}. A slot is every declared field, local, temporary and constant " +
                    "plus one per distinct extern signature. Split the behaviour in two, or shrink its surface.",
                    BestLocation(request, compilation, rootTypeName));
                return CompilationResult.Refused(refusals.Snapshot());
            }
            return CompilationResult.Compiled(
                initial,
                refusals.Snapshot(),
                session.VisibilityEvidence.ToArray());
        }

        /// <summary>
        /// The first source location of the root type, else the start of the first source.
        /// </summary>
        private static SourceLocation BestLocation(
            CompilationRequest request,
            Compilation compilation,
            string rootTypeName)
        {
            // A null root name skips the lookup and falls back to the first source.
            if (rootTypeName != null)
            {
                // The name is a metadata name, so nested types need '+' and generic types a
                // backtick arity. An unknown or ambiguous name gives null and falls through.
                var rootType = compilation.GetTypeByMetadataName(rootTypeName);
                var location = rootType?.Locations.FirstOrDefault(l => l.IsInSource);
                if (location != null)
                {
                    // Roslyn positions are zero-based; adding one makes line and column one-based.
                    var span = location.GetLineSpan();
                    return new SourceLocation(
                        span.Path,
                        span.StartLinePosition.Line + 1,
                        span.StartLinePosition.Character + 1);
                }
            }

            // With no sources at all, the location is SourceLocation.None.
            return request.Sources.Count > 0
                ? new SourceLocation(request.Sources[0].Path, 1, 1)
                : SourceLocation.None;
        }

        /// <summary>
        /// Records every compiler error; known causes get an explanation instead of the
        /// bare compiler message. Returns false when there was any error.
        /// </summary>
        private static bool AssertNoReferenceErrors(
            Compilation compilation,
            DiagnosticBag refusals,
            CancellationToken cancellation = default)
        {
            bool clean = true;
            foreach (var diagnostic in compilation.GetDiagnostics(cancellation))
            {
                if (diagnostic.Severity != DiagnosticSeverity.Error)
                {
                    continue;
                }

                var span = diagnostic.Location.GetLineSpan();
                var location = new SourceLocation(
                    span.Path,
                    span.StartLinePosition.Line + 1,
                    span.StartLinePosition.Character + 1);
                // The explainers short-circuit in this order, so the first one that matches claims
                // the diagnostic, and each diagnostic adds exactly one error.
                bool explained =
                    ExplainMissingIsExternalInit(diagnostic, refusals, location) ||
                    ExplainUdonSharpType(diagnostic, refusals, location) ||
                    ExplainUdonSharpMember(diagnostic, refusals, location);
                if (!explained)
                {
                    refusals.AddError(diagnostic.Id, diagnostic.GetMessage(), location);
                }
                // An explained error still refuses the compile; the explanation only replaces the
                // message.
                clean = false;
            }
            return clean;
        }

        private static bool ExplainMissingIsExternalInit(
            Diagnostic diagnostic,
            DiagnosticBag refusals,
            SourceLocation location)
        {
            if (diagnostic.Id != "CS0518" || !diagnostic.GetMessage().Contains("IsExternalInit"))
            {
                return false;
            }

            string newLine = Environment.NewLine;
            refusals.AddError(
                "UDN0014",
                "A 'record' or an 'init' setter needs 'System.Runtime.CompilerServices.IsExternalInit', " +
                "and Unity compiles world code against a .NET version whose class library does not have it. " +
                "Nothing here is unsupported — declare the type once, anywhere in your own scripts, and this compiles:" +
                newLine + newLine +
                "namespace System.Runtime.CompilerServices" + newLine +
                "{" + newLine +
                "    internal static class IsExternalInit { }" + newLine +
                "}",
                location);
            return true;
        }

        private static bool ExplainUdonSharpType(
            Diagnostic diagnostic,
            DiagnosticBag refusals,
            SourceLocation location)
        {
            if (diagnostic.Id != "CS0246")
            {
                return false;
            }

            string message = diagnostic.GetMessage();
            // Matching is by substring of the whole message, in table order. A missing type whose
            // name merely contains an entry, such as "MyUdonSyncedThing", also gets that hint.
            foreach (var (name, port) in UdonSharpTypeHints)
            {
                if (message.Contains(name))
                {
                    refusals.AddError("UDN0014", PortingHint(name, port), location);
                    return true;
                }
            }
            return false;
        }

        private static bool ExplainUdonSharpMember(
            Diagnostic diagnostic,
            DiagnosticBag refusals,
            SourceLocation location)
        {
            if (diagnostic.Id != "CS0103")
            {
                return false;
            }

            string message = diagnostic.GetMessage();
            // The text between the first two single quotes is taken as the missing name. For "The
            // name 'RequestSerialization' does not exist in the current context", that is
            // RequestSerialization. A message without two quotes is left unexplained.
            int open = message.IndexOf('\'');
            int close = open < 0 ? -1 : message.IndexOf('\'', open + 1);
            if (open < 0 || close < 0)
            {
                return false;
            }

            string missing = message.Substring(open + 1, close - open - 1);
            foreach (var (name, port) in UdonSharpMemberHints)
            {
                // Unlike type hints, member hints require an exact, case-sensitive name match.
                if (missing == name)
                {
                    refusals.AddError("UDN0014", PortingHint(missing, port), location);
                    return true;
                }
            }
            return false;
        }

        private static string PortingHint(string name, string port) =>
            "'" + name + "' is UdonSharp, not Alvadex. Porting an UdonSharp script is a mechanical rewrite; this one is " +
            port + ". See 'reference/developer-guide.md' for the full table.";

        /// <summary>
        /// Every porting hint and the IsExternalInit explanation share the code UDN0014, so callers
        /// cannot tell them apart by code alone.
        /// </summary>
        private static readonly (string Name, string Port)[] UdonSharpTypeHints =
        {
            ("UdonSharpBehaviour", "the base class: 'UdonSharpBehaviour' -> 'AlvadexBehaviour'"),
            ("UdonSynced", "a synced field: '[UdonSynced] T x;' -> 'Synced<T> x;' (Alvadex's networking package)"),
            ("FieldChangeCallback", "a change callback: '[FieldChangeCallback(nameof(On))]' on a synced field -> 'Synced<T>.Subscribe(handler)' on the 'Synced<T>' it became"),
            ("UdonBehaviourSyncMode", "the sync-mode attribute: it has no Alvadex equivalent to declare — sync mode follows from how the 'Synced<T>' fields are used"),
        };

        private static readonly (string Name, string Port)[] UdonSharpMemberHints =
        {
            ("SendCustomNetworkEvent", "an inherited call: 'SendCustomNetworkEvent(...)' -> 'this.SendCustomNetworkEvent(...)' (an extension method from 'using Alvadex;', not a member Alvadex gives 'this')"),
            ("SendCustomEventDelayedSeconds", "an inherited call: 'SendCustomEventDelayedSeconds(...)' -> 'this.SendCustomEventDelayedSeconds(...)' (an extension method from 'using Alvadex;')"),
            ("SendCustomEventDelayedFrames", "an inherited call: 'SendCustomEventDelayedFrames(...)' -> 'this.SendCustomEventDelayedFrames(...)' (an extension method from 'using Alvadex;')"),
            ("RequestSerialization", "nothing to call: writing a 'Synced<T>' field's '.Value' already requests serialization, so delete the call (and port the '[UdonSynced]' field to 'Synced<T>' if that has not happened yet)"),
        };
    }
}
