// Stand-in for the maker's licence service, which is not rebuilt here. It always answers that no
// licence is activated on this machine, so every compile is refused by the licence check.
namespace Activation;

internal static class LicenceService
{
    public static LicenceInfo Current() => new LicenceInfo(Alvadex.Compiler.Licensing.LicenceState.NotActivated);
}
