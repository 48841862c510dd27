namespace Alvadex.Compiler.Diagnostics;

/// <summary>
/// A diagnostic's severity.
/// </summary>
public enum DiagnosticSeverity
{
    /// <summary>
    /// Warning is 0, so an unset severity reads as Warning.
    /// </summary>
    Warning,
    Error
}
