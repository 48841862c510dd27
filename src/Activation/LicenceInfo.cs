/*
 * Holds a licence state together with optional start and end dates, stored exactly as given and
 * never changed afterwards.
 */
using Alvadex.Compiler.Licensing;

namespace Activation;

internal sealed class LicenceInfo
{
    /// <summary>
    /// Both dates default to null, and no relation between them is checked here.
    /// </summary>
    public LicenceInfo(
        LicenceState licenceState,
        System.DateTimeOffset? validFrom = null,
        System.DateTimeOffset? validUntil = null)
    {
        LicenceState = licenceState;
        ValidFrom = validFrom;
        ValidUntil = validUntil;
    }

    public LicenceState LicenceState { get; }

    public System.DateTimeOffset? ValidFrom { get; }

    public System.DateTimeOffset? ValidUntil { get; }
}
