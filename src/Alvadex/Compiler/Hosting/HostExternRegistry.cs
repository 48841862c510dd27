using System.Threading;
using Alvadex.Compiler.Udon;

namespace Alvadex.Compiler.Hosting;

/// <summary>
/// The extern registry of one batch on the server: each question goes to the host as an
/// ExternQuestion frame, and the asking thread, whichever worker it is, waits for the answer.
/// </summary>
internal sealed class HostExternRegistry : IExternRegistry
{
    private readonly CompilerServer server;
    private readonly CancellationToken cancellation;

    public HostExternRegistry(CompilerServer server, CancellationToken cancellation)
    {
        this.server = server;
        this.cancellation = cancellation;
    }

    public bool IsSupported(string signature) => server.Ask(false, signature, cancellation);

    public bool IsTypeSupported(string udonName) => server.Ask(true, udonName, cancellation);
}
