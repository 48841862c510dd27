namespace Alvadex.Compiler.Diagnostics;

/// <summary>One problem reported against source, carrying the rule identifier and exact location.</summary>
public sealed class Diagnostic
{
    public Diagnostic(string id, DiagnosticSeverity severity, string message, SourceLocation location)
    {
        Id = id;
        Severity = severity;
        Message = message;
        Location = location;
    }

    /// <summary>The rule identifier.</summary>
    public string Id { get; }

    public DiagnosticSeverity Severity { get; }
    public string Message { get; }
    public SourceLocation Location { get; }

    /// <summary>
    /// The severity is lowercased, so an Error renders as "location: error id: message".
    /// </summary>
    public override string ToString()
        => string.Format(
            "{0}: {1} {2}: {3}",
            Location, Severity.ToString().ToLowerInvariant(), Id, Message);
}
