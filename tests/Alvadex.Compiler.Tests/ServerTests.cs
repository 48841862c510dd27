/*
 * Tests the compiler server's framed protocol. One test runs a real child process over standard
 * input and output. The others run an in-process server on in-memory pipes with a replaced compile
 * function. Read fails the test whenever the next frame is not the expected kind, so each test
 * must read frames in the order the server sends them: the per-root Progress frames, then Results.
 * The tests cover the hello handshake, extern questions answered by the host while the compile
 * waits, cancellation followed by another compile, source caching between batches, and a damaged
 * frame header that ends the server with exit code 1.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipelines;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Alvadex.Compiler;
using Alvadex.Compiler.Diagnostics;
using Alvadex.Compiler.Hosting;
using Xunit;

namespace Alvadex.Compiler.Tests;

public class ServerTests
{
    [Fact]
    public void TheServerAnswersOverItsStandardInputAndOutput()
    {
        var source = Path.GetTempFileName();
        // Two empty behaviours, one per root; each result is expected to carry exactly one UDN0015
        // diagnostic.
        File.WriteAllText(source, "public class A : UnityEngine.MonoBehaviour { } public class B : UnityEngine.MonoBehaviour { }");
        // DOTNET_HOST_PATH, when set, names the dotnet host running the tests; otherwise dotnet is
        // looked up on the path.
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Alvadex.Compiler.dll"));
        using var server = Process.Start(start)!;
        var toServer = server.StandardInput.BaseStream;
        var fromServer = server.StandardOutput.BaseStream;

        ServerFrames.Write(toServer, ServerMessage.Hello);
        var hello = Read(fromServer, ServerMessage.HelloReply);
        Assert.Equal(ServerFrames.ProtocolVersion, hello.ReadInt32());
        Assert.Equal(ServerFrames.Stamp, hello.ReadString());
        SendCompile(toServer, new[] { source }, "A", "B");
        // Each Progress frame carries a root index, and the two may arrive in either order, so
        // they are sorted before comparing.
        var finished = new[] { Read(fromServer, ServerMessage.Progress).ReadInt32(), Read(fromServer, ServerMessage.Progress).ReadInt32() };
        Assert.Equal(new[] { 0, 1 }, finished.OrderBy(index => index));
        var results = Results(fromServer);
        // Closing standard input lets the server finish, and the test then expects exit code 0.
        toServer.Close();
        server.WaitForExit();
        File.Delete(source);

        Assert.Equal(2, results.Count);
        Assert.All(results, result => Assert.Equal("UDN0015", Assert.Single(result.Diagnostics).Id));
        Assert.Equal(0, server.ExitCode);
    }

    [Fact]
    public void TheRegistryAsksTheHostAndWaitsForItsAnswer()
    {
        using var server = new InProcess((request, roots, rootCompiled, cancellation) =>
        {
            // Both registry questions are asked at once from two threads, so the server must match
            // each answer to its question by id.
            var answers = new bool[2];
            Parallel.Invoke(
                () => answers[0] = request.ExternRegistry.IsSupported("UnityEngineDebug.__Log__SystemObject__SystemVoid"),
                () => answers[1] = request.ExternRegistry.IsTypeSupported("SystemDecimal"));
            return new[] { Refused($"{answers[0]} {answers[1]}") };
        });

        SendCompile(server.ToServer, Array.Empty<string>(), "A");
        for (var question = 0; question < 2; question++)
        {
            var body = Read(server.FromServer, ServerMessage.ExternQuestion);
            var id = body.ReadInt32();
            // The flag tells a type question from a member question. The reply is true for the
            // member and false for the type, which produces the expected message "True False".
            var type = body.ReadBoolean();
            Assert.Equal(type ? "SystemDecimal" : "UnityEngineDebug.__Log__SystemObject__SystemVoid", body.ReadString());
            ServerFrames.Write(server.ToServer, ServerMessage.ExternAnswer, writer =>
            {
                writer.Write(id);
                writer.Write(!type);
            });
        }
        // The single root's Progress frame precedes the results.
        Read(server.FromServer, ServerMessage.Progress);

        Assert.Equal("True False", Assert.Single(Assert.Single(Results(server.FromServer)).Diagnostics).Message);
    }

    [Fact]
    public void CancelEndsTheCompileInFailedAndTheServerGoesOn()
    {
        using var server = new InProcess((request, roots, rootCompiled, cancellation) =>
        {
            // Only the root named Waits blocks until the token is signalled and then throws, which
            // the server reports as a Failed frame.
            if (roots[0] == "Waits")
            {
                cancellation.WaitHandle.WaitOne();
                cancellation.ThrowIfCancellationRequested();
            }
            return new[] { Refused(roots[0]) };
        });

        SendCompile(server.ToServer, Array.Empty<string>(), "Waits");
        // Cancel is sent while Waits is still blocked, and the next Compile follows directly
        // behind it.
        ServerFrames.Write(server.ToServer, ServerMessage.Cancel);
        SendCompile(server.ToServer, Array.Empty<string>(), "After");

        // The default OperationCanceledException message is used for comparison, so the test does
        // not depend on its wording.
        Assert.Equal(new OperationCanceledException().Message, Read(server.FromServer, ServerMessage.Failed).ReadString());
        Read(server.FromServer, ServerMessage.Progress);
        Assert.Equal("After", Assert.Single(Assert.Single(Results(server.FromServer)).Diagnostics).Message);
    }

    [Fact]
    public void ASourceIsReadAgainOnlyWhenTheBatchListsIt()
    {
        var source = Path.GetTempFileName();
        // The compile echoes the first source's text as its message, which shows which content the
        // server compiled.
        using var server = new InProcess((request, roots, rootCompiled, cancellation) => new[] { Refused(request.Sources[0].Text) });
        string Compile(bool readAgain)
        {
            SendCompile(server.ToServer, new[] { source }, readAgain, "A");
            Read(server.FromServer, ServerMessage.Progress);
            return Assert.Single(Assert.Single(Results(server.FromServer)).Diagnostics).Message;
        }

        File.WriteAllText(source, "first");
        Assert.Equal("first", Compile(readAgain: false));
        File.WriteAllText(source, "second");
        // The file changed, but the batch did not list it for reading again, so the earlier text
        // is compiled.
        Assert.Equal("first", Compile(readAgain: false));
        Assert.Equal("second", Compile(readAgain: true));
        File.Delete(source);
    }

    [Fact]
    public async Task ADamagedFrameHeaderIsReportedAndEndsTheServer()
    {
        using var server = new InProcess((request, roots, rootCompiled, cancellation) => Array.Empty<CompilationResult>());

        // Four bytes holding a negative length in the machine's byte order, with no body. The
        // server names the length in its Failed message and Run returns 1.
        server.ToServer.Write(BitConverter.GetBytes(-1));

        Assert.Contains("-1 bytes", Read(server.FromServer, ServerMessage.Failed).ReadString());
        Assert.Equal(1, await server.Run);
    }

    private static CompilationResult Refused(string message) =>
        CompilationResult.Refused(new[] { new Diagnostic("TEST", DiagnosticSeverity.Warning, message, SourceLocation.None) });

    private static void SendCompile(Stream toServer, string[] sources, params string[] roots) =>
        SendCompile(toServer, sources, false, roots);

    private static void SendCompile(Stream toServer, string[] sources, bool readAgain, params string[] roots)
    {
        // The last argument lists the sources the server must read again: all of them when
        // readAgain is true, none otherwise.
        var batch = new CompileBatch(
            sources, Scripts.References.ToArray(), Array.Empty<string>(), "Test", new Dictionary<string, string>(),
            CompilationRequest.UnityLanguageVersion, null, roots, readAgain ? sources : Array.Empty<string>());
        ServerFrames.Write(toServer, ServerMessage.Compile, writer => CompileWire.WriteBatch(writer, batch));
    }

    private static BinaryReader Read(Stream fromServer, ServerMessage expected)
    {
        Assert.True(ServerFrames.TryRead(fromServer, out var kind, out var body));
        Assert.Equal(expected, kind);
        return body;
    }

    private static IReadOnlyList<CompilationResult> Results(Stream fromServer)
    {
        var body = Read(fromServer, ServerMessage.Results);
        // A Results body starts with a count, followed by that many results.
        return Enumerable.Range(0, body.ReadInt32()).Select(_ => CompileWire.ReadResult(body)).ToArray();
    }

    /// <summary>A server on in-memory pipes, compiling with the given stand-in for CompileAll.</summary>
    private sealed class InProcess : IDisposable
    {
        /// <summary>
        /// Tests write into input and read from output; the server gets the opposite ends.
        /// </summary>
        private readonly Pipe input = new Pipe();
        private readonly Pipe output = new Pipe();

        public InProcess(CompilerServer.CompileAll compile)
        {
            ToServer = input.Writer.AsStream();
            FromServer = output.Reader.AsStream();
            // The server runs on a thread-pool task so the test can talk to it synchronously; the
            // task's int is the server's exit code.
            Run = Task.Run(() => new CompilerServer(input.Reader.AsStream(), output.Writer.AsStream(), compile).Run());
        }

        public Stream ToServer { get; }
        public Stream FromServer { get; }
        public Task<int> Run { get; }

        public void Dispose()
        {
            // Closing the write side ends the server's input so Run can finish. Waiting lets an
            // exception thrown by the server surface in the test.
            ToServer.Close();
            Run.Wait();
        }
    }
}
