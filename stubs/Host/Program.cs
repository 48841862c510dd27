// Stand-in for the host that starts the resident compiler server (the editor plugin): it starts the
// built server with ServerRuntime.Environment, says Hello, sends one Compile batch built from its
// command line, answers each ExternQuestion from supported-externs.txt beside it and prints what
// the server sent back. It does the host's part and no more.
//
//     Host <root type name>... <source file .cs>...
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Alvadex.Compiler;
using Alvadex.Compiler.Hosting;

// Arguments ending in .cs, in any letter case, are source files made absolute, and every other
// argument names a root; a result's index picks its root's name. The exit code is 2 when either
// kind of argument is missing, 0 once Results arrive, and 1 when Failed comes or the stream ends
// first.
var roots = args.Where(arg => !arg.EndsWith(".cs", StringComparison.OrdinalIgnoreCase)).ToArray();
var sources = args.Where(arg => arg.EndsWith(".cs", StringComparison.OrdinalIgnoreCase)).Select(Path.GetFullPath).ToArray();
if (roots.Length == 0 || sources.Length == 0)
{
    Console.Error.WriteLine("usage: Host <root type name>... <source file .cs>...");
    return 2;
}

var here = AppContext.BaseDirectory;
var supported = File.ReadAllLines(Path.Combine(here, "supported-externs.txt"))
    .Where(line => line.Length > 0 && !line.StartsWith('#'))
    .ToHashSet(StringComparer.Ordinal);
var runtime = Path.GetDirectoryName(typeof(object).Assembly.Location)!;
var references = new[]
{
    Path.Combine(here, "StubReferences.dll"),
    typeof(object).Assembly.Location,
    Path.Combine(runtime, "System.Runtime.dll"),
};

var start = new ProcessStartInfo("dotnet")
{
    RedirectStandardInput = true,
    RedirectStandardOutput = true,
    UseShellExecute = false,
};
start.ArgumentList.Add(Path.Combine(here, "Alvadex.Compiler.dll"));
var memoryMegabytes = (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
foreach (var (name, value) in ServerRuntime.Environment("dotnet", Environment.GetEnvironmentVariable("PATH"), memoryMegabytes))
{
    start.Environment[name] = value;
}
using var server = Process.Start(start)!;
var toServer = server.StandardInput.BaseStream;
var fromServer = server.StandardOutput.BaseStream;

ServerFrames.Write(toServer, ServerMessage.Hello);
var batch = new CompileBatch(
    sources,
    references,
    Array.Empty<string>(),
    "AlvadexProgram",
    new Dictionary<string, string>(),
    CompilationRequest.UnityLanguageVersion,
    null,
    roots,
    sources);
ServerFrames.Write(toServer, ServerMessage.Compile, writer => CompileWire.WriteBatch(writer, batch));

var exitCode = 1;
var done = false;
while (!done && ServerFrames.TryRead(fromServer, out var kind, out var body))
{
    switch (kind)
    {
        case ServerMessage.HelloReply:
            Console.WriteLine($"server protocol {body.ReadInt32()}, build {body.ReadString()}");
            break;
        case ServerMessage.Progress:
            Console.WriteLine($"{roots[body.ReadInt32()]}: finished");
            break;
        case ServerMessage.ExternQuestion:
            var id = body.ReadInt32();
            body.ReadBoolean();
            var usable = supported.Contains(body.ReadString());
            ServerFrames.Write(toServer, ServerMessage.ExternAnswer, writer =>
            {
                writer.Write(id);
                writer.Write(usable);
            });
            break;
        case ServerMessage.Results:
            var count = body.ReadInt32();
            for (var index = 0; index < count; index++)
            {
                Print(roots[index], CompileWire.ReadResult(body));
            }
            exitCode = 0;
            done = true;
            break;
        case ServerMessage.Failed:
            Console.WriteLine($"failed: {body.ReadString()}");
            done = true;
            break;
    }
}
toServer.Close();
server.WaitForExit();
return exitCode;

static void Print(string root, CompilationResult result)
{
    Console.WriteLine();
    Console.WriteLine(root);
    foreach (var diagnostic in result.Diagnostics)
    {
        Console.WriteLine($"  {diagnostic}");
    }
    if (result.Program is not UdonProgramText program)
    {
        Console.WriteLine("  no program");
        return;
    }
    Console.WriteLine($"  heap {program.HeapSize}, sync {program.SyncMode}, entry points {string.Join(", ", program.EntryPoints)}");
    Console.WriteLine(program.Assembly);
}
