namespace Alvadex.Compiler.Scope;

/// <summary>
/// Each enum's first member is 0, so Assembly, None and Alvadex are the defaults.
/// </summary>
public enum ExclusionKind { Assembly, Asset }
public enum ExclusionState { None, Excluded, Split }
public enum ProgramOwner { Alvadex, AnotherCompiler }
