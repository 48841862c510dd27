/*
 * Checks which GC environment variables ServerRuntime.Environment returns, using a temporary
 * dotnet root whose shared framework version folders are the only runtimes it can find. Ample
 * memory yields server GC without adaptation. At 4096 MB, either no host on the search path or
 * only 7.0.20 and a 9.0.0 preview gives no variables. Once 8.0.1 exists, the result turns on
 * adaptive mode.
 */
using System.Collections.Generic;
using System.IO;
using Alvadex.Compiler.Hosting;
using Xunit;

namespace Alvadex.Compiler.Tests;

public class ServerRuntimeTests
{
    [Fact]
    public void TheEnvironmentFollowsMemoryAndTheRuntimeThatWouldRunTheServer()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        var empty = Directory.CreateTempSubdirectory().FullName;
        // An empty file named dotnet is enough for root to be used as a host folder in these
        // calls.
        File.WriteAllText(Path.Combine(root, "dotnet"), "");
        var shared = Path.Combine(root, "shared", "Microsoft.NETCore.App");
        Directory.CreateDirectory(Path.Combine(shared, "7.0.20"));
        Directory.CreateDirectory(Path.Combine(shared, "9.0.0-preview.1"));

        var ample = ServerRuntime.Environment(null, null, ServerRuntime.AmpleMemoryMegabytes);
        var noneFound = ServerRuntime.Environment("dotnet", empty, 4096);
        // The search path lists the empty folder first, so the host is found only in root.
        var tooOld = ServerRuntime.Environment("dotnet", empty + Path.PathSeparator + root, 4096);
        // Created only after the two empty results, so adding 8.0.1 is what changes the last
        // call's outcome.
        Directory.CreateDirectory(Path.Combine(shared, "8.0.1"));
        var adaptive = ServerRuntime.Environment(Path.Combine(root, "dotnet"), null, 4096);

        Assert.Equal(new Dictionary<string, string> { ["DOTNET_gcServer"] = "1", ["DOTNET_GCDynamicAdaptationMode"] = "0" }, ample);
        Assert.Empty(noneFound);
        Assert.Empty(tooOld);
        Assert.Equal(new Dictionary<string, string> { ["DOTNET_gcServer"] = "1", ["DOTNET_GCDynamicAdaptationMode"] = "1" }, adaptive);
        // The temporary folders are removed only after every assertion passes.
        Directory.Delete(root, true);
        Directory.Delete(empty, true);
    }
}
