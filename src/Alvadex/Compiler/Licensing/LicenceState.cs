namespace Alvadex.Compiler.Licensing;

/// <summary>
/// A licence's state.
/// </summary>
public enum LicenceState
{
    /// <summary>
    /// Active is 0, so default(LicenceState) reads as Active.
    /// </summary>
    Active,
    NotActivated,
    Expired,
    OtherMachine,
    Invalid
}
