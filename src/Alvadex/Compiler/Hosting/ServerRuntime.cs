using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Alvadex.Compiler.Hosting;

/// <summary>
/// The .NET runtime settings a resident compiler server is started with, given to that process
/// alone as environment variables.
/// </summary>
public static class ServerRuntime
{
    /// <summary>
    /// The runtime major version from which adaptive heap sizing is turned on.
    /// </summary>
    public const int AdaptiveCollectionMajor = 8;

    /// <summary>
    /// From this much physical memory, server collection is used with adaptive sizing turned off.
    /// </summary>
    public const int AmpleMemoryMegabytes = 32768;

    /// <summary>
    /// These segments are joined with the platform's separator.
    /// </summary>
    private static readonly string[] SharedBase = new[] { "shared", "Microsoft.NETCore.App" };
    private static readonly IReadOnlyDictionary<string, string> None = new Dictionary<string, string>();
    private const string ServerGarbageCollection = "DOTNET_gcServer";
    private const string AdaptiveSizing = "DOTNET_GCDynamicAdaptationMode";

    /// <summary>
    /// The environment variables one resident server is started with. With ample memory, server
    /// collection without adaptive sizing; otherwise server collection with adaptive sizing when the
    /// runtime that would run the server is at least <see cref="AdaptiveCollectionMajor"/>, and
    /// nothing, leaving the runtime's defaults, when it is older or cannot be found.
    /// </summary>
    public static IReadOnlyDictionary<string, string> Environment(string? dotnet, string? searchPath, int physicalMemoryMegabytes)
    {
        // Ample memory is checked first, so no runtime lookup happens in that case.
        if (physicalMemoryMegabytes >= AmpleMemoryMegabytes)
        {
            return new Dictionary<string, string>
            {
                [ServerGarbageCollection] = "1",
                [AdaptiveSizing] = "0",
            };
        }
        var root = SharedRuntimeRoot(dotnet, searchPath);
        // When the runtime is missing or too old, no variables are set and the runtime keeps its
        // defaults.
        if (root is null || NewestMajor(root) < AdaptiveCollectionMajor)
            return None;
        return new Dictionary<string, string>
        {
            [ServerGarbageCollection] = "1",
            [AdaptiveSizing] = "1",
        };
    }

    /// <summary>
    /// The newest major version among the stable runtimes installed under a .NET root, read from the
    /// names of their folders. Zero when none is found.
    /// </summary>
    public static int NewestMajor(string root)
    {
        var shared = Path.Combine(root, Path.Combine(SharedBase));
        if (!Directory.Exists(shared))
            return 0;
        // Folder names containing '-' are skipped. Version.TryParse needs at least major.minor, so
        // "8.0.1" gives 8 while a bare "8" or any unparsable name counts as 0.
        return Directory.GetDirectories(shared)
            .Select(Path.GetFileName)
            .Where(name => name!.IndexOf('-') < 0)
            .Select(name => Version.TryParse(name, out var version) ? version.Major : 0)
            .DefaultIfEmpty(0)
            .Max();
    }

    /// <summary>
    /// The folder of the given dotnet executable, taken as a path or found on the search path.
    /// Null when it is not found.
    /// </summary>
    private static string? SharedRuntimeRoot(string? dotnet, string? searchPath)
    {
        if (string.IsNullOrEmpty(dotnet))
            return null;
        // A rooted path is used as given, with no search.
        if (Path.IsPathRooted(dotnet))
            return File.Exists(dotnet) ? Path.GetDirectoryName(dotnet) : null;
        if (string.IsNullOrEmpty(searchPath))
            return null;
        // Directories are tried in search-path order, and the first match wins.
        foreach (var directory in searchPath.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries))
        {
            // The bare name is tried before the ".exe" form in each directory.
            foreach (var file in new[] { dotnet, dotnet + ".exe" })
            {
                string candidate;
                try
                {
                    candidate = Path.Combine(directory.Trim(), file);
                }
                catch (ArgumentException)
                {
                    // An entry that Path.Combine rejects is skipped instead of ending the search.
                    continue;
                }
                if (File.Exists(candidate))
                    return Path.GetDirectoryName(candidate);
            }
        }
        return null;
    }
}
