using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using Alvadex.Compiler.Scope;

namespace Activation;

/// <summary>What BoundaryScanner found in one type, in the order it found it.</summary>
internal sealed class ScanResult
{
    private readonly List<ISymbol> staticMembers = new List<ISymbol>();
    private readonly List<INamedTypeSymbol> referencedTypes = new List<INamedTypeSymbol>();
    private readonly List<BoundaryCrossing> crossings = new List<BoundaryCrossing>();

    public ICollection<ISymbol> StaticMembers() => this.staticMembers;

    public ICollection<INamedTypeSymbol> ReferencedTypes() => this.referencedTypes;

    public ICollection<BoundaryCrossing> Crossings() => this.crossings;
}

/// <summary>
/// Scans each type of one compilation once and keeps the result, so every root reads the same
/// scan. Safe to read from several threads.
/// </summary>
internal sealed class ScanCache
{
    private readonly Compilation compilation;
    private readonly ExcludedSources excluded;
    private readonly Dictionary<INamedTypeSymbol, ScanResult> results = new Dictionary<INamedTypeSymbol, ScanResult>(SymbolEqualityComparer.Default);

    public ScanCache(Compilation compilation, ExcludedSources excluded)
    {
        this.compilation = compilation;
        this.excluded = excluded;
    }

    public ScanResult Get(INamedTypeSymbol type)
    {
        lock (this.results)
        {
            if (!this.results.TryGetValue(type, out var result))
            {
                result = new ScanResult();
                new BoundaryScanner(this.compilation, this.excluded, type, result).Scan();
                this.results.Add(type, result);
            }

            return result;
        }
    }
}
