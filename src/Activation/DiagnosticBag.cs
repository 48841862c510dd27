/*
 * Collects diagnostics in the order they are added, turns an id, message and location into an
 * error or warning, and answers error questions by scanning the whole list on each call.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Alvadex.Compiler.Diagnostics;

namespace Activation;

/// <summary>An ordered collection of the problems reported during a compilation.</summary>
internal sealed class DiagnosticBag : IEnumerable<Diagnostic>
{
    private readonly List<Diagnostic> diagnostics = new List<Diagnostic>();

    public bool HasErrors
    {
        // Only Error severity counts, so a bag holding only warnings reports false.
        get { return diagnostics.Any(diagnostic => diagnostic.Severity == DiagnosticSeverity.Error); }
    }

    public int Count
    {
        get { return diagnostics.Count; }
    }

    public int ErrorCount
    {
        get { return diagnostics.Count(diagnostic => diagnostic.Severity == DiagnosticSeverity.Error); }
    }

    public void Add(Diagnostic diagnostic)
    {
        diagnostics.Add(diagnostic);
    }

    public void AddError(string id, string message, SourceLocation location)
    {
        Add(new Diagnostic(id, DiagnosticSeverity.Error, message, location));
    }

    public void AddWarning(string id, string message, SourceLocation location)
    {
        Add(new Diagnostic(id, DiagnosticSeverity.Warning, message, location));
    }

    public void Clear()
    {
        diagnostics.Clear();
    }

    public IReadOnlyList<Diagnostic> Snapshot()
    {
        // Copies into a new array, so later Add or Clear calls do not change a snapshot already
        // handed out.
        return diagnostics.ToArray();
    }

    public IEnumerator<Diagnostic> GetEnumerator()
    {
        // Enumerates the live list, so adding during enumeration makes the enumerator throw.
        return diagnostics.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
