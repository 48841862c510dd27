using System.Collections.Generic;
using Microsoft.CodeAnalysis.CSharp;

namespace Alvadex.Compiler.Hosting;

/// <summary>
/// One compile request to the resident server: what CompileWire writes, field for field.
/// </summary>
public sealed class CompileBatch
{
    public CompileBatch(
        string[] sourcePaths,
        string[] referencePaths,
        string[] defines,
        string assemblyName,
        Dictionary<string, string> excluded,
        LanguageVersion languageVersion,
        Dictionary<string, byte>? eventIds,
        string[] rootTypeNames,
        string[] readPaths)
    {
        SourcePaths = sourcePaths;
        ReferencePaths = referencePaths;
        Defines = defines;
        AssemblyName = assemblyName;
        Excluded = excluded;
        LanguageVersion = languageVersion;
        EventIds = eventIds;
        RootTypeNames = rootTypeNames;
        ReadPaths = readPaths;
    }

    public IReadOnlyList<string> SourcePaths { get; }
    public IReadOnlyList<string> ReferencePaths { get; }
    public IReadOnlyList<string> Defines { get; }
    public string AssemblyName { get; }

    /// <summary>Excluded source paths, each with the reason it is excluded.</summary>
    public IReadOnlyDictionary<string, string> Excluded { get; }
    public LanguageVersion LanguageVersion { get; }

    /// <summary>The host's ids for event names; null when it gives none.</summary>
    public IReadOnlyDictionary<string, byte>? EventIds { get; }
    public IReadOnlyList<string> RootTypeNames { get; }

    /// <summary>The source paths to read again from disk for this batch.</summary>
    public IReadOnlyList<string> ReadPaths { get; }
}
