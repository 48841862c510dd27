using System.Collections.Generic;
using Microsoft.CodeAnalysis.CSharp;
using SyntaxNodes;
using Alvadex.Compiler.Diagnostics;
using Alvadex.Compiler.Scope;
using Alvadex.Compiler.Udon;

namespace Activation;

/// <summary>
/// The compiler core: turns one root behaviour into a ProgramLayout.
/// </summary>
internal sealed class AlvadexBehaviourCompilation
{
    private readonly DiagnosticBag refusals;

    public AlvadexBehaviourCompilation(
        CSharpCompilation compilation,
        DiagnosticBag refusals,
        string rootTypeName,
        ExcludedSources excluded,
        IExternRegistry externRegistry,
        bool heapPairingOff,
        IReadOnlyDictionary<string, byte> eventIds,
        TypeGraph sharedVisibility,
        CompilationIndex sharedUsage)
    {
        this.refusals = refusals;
    }

    public int CellsAdded { get; private set; }

    public IEnumerable<string> VisibilityEvidence { get; } = new List<string>();

    public ProgramLayout Compile()
    {
        this.refusals.AddError(DiagnosticCodes.Udn0003, "The compiler core is not built yet.", SourceLocation.None);
        return null;
    }
}
