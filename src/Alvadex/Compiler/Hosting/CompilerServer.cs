using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Alvadex.Compiler.Scope;

namespace Alvadex.Compiler.Hosting;

/// <summary>
/// The resident compiler server: the program a host starts. It reads frames from its standard input
/// and answers on its standard output until its input ends.
/// </summary>
/// <remarks>
/// The frame bodies, each in BinaryWriter's plain forms:
/// Hello: nothing. HelloReply: int ProtocolVersion, string Stamp.
/// Compile: the batch, CompileWire.WriteBatch. Progress: int index of the root that finished.
/// ExternQuestion: int question id, bool whether a type is asked about (IsTypeSupported) rather than
/// a signature (IsSupported), string the signature or the Udon type name.
/// ExternAnswer: int question id, bool usable.
/// Results: int root count, then CompileWire.WriteResult for each root in RootTypeNames order.
/// Failed: string message; also the answer to a frame of a kind the server does not take.
/// Cancel: nothing.
/// </remarks>
internal sealed class CompilerServer
{
    /// <summary>The shape of AlvadexCompiler.CompileAll, which the server runs each batch through.</summary>
    internal delegate IReadOnlyList<CompilationResult> CompileAll(
        CompilationRequest request,
        IReadOnlyList<string> rootTypeNames,
        Action<int> rootCompiled,
        CancellationToken cancellation);

    private readonly Stream input;
    private readonly Stream output;
    private readonly CompileAll compile;

    /// <summary>Taken around every frame written, since compiles write from worker threads.</summary>
    private readonly object writing = new object();

    /// <summary>Questions sent to the host and not yet answered, by id; null once the input has ended.</summary>
    private Dictionary<int, TaskCompletionSource<bool>>? questions = new Dictionary<int, TaskCompletionSource<bool>>();
    private int lastQuestion;

    /// <summary>
    /// Each source's text as last read from disk. Compiles run one after another, so only one
    /// touches this at a time. Paths compare without regard to case, as the excluded paths do.
    /// </summary>
    private readonly Dictionary<string, string> texts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>Read and replaced only on the reading thread.</summary>
    private CancellationTokenSource cancel = new CancellationTokenSource();
    private Task work = Task.CompletedTask;

    internal CompilerServer(Stream input, Stream output, CompileAll? compile = null)
    {
        this.input = input;
        this.output = output;
        this.compile = compile ?? AlvadexCompiler.CompileAll;
    }

    public static int Main()
    {
        using var input = Console.OpenStandardInput();
        using var output = Console.OpenStandardOutput();
        return new CompilerServer(input, output).Run();
    }

    /// <summary>
    /// Reads frames until the input ends, then lets the compiles already received finish. A damaged
    /// frame header cannot be stepped over, so it is reported as Failed and ends the reading too,
    /// with exit code 1.
    /// </summary>
    internal int Run()
    {
        var exitCode = 0;
        try
        {
            while (ServerFrames.TryRead(input, out var kind, out var body))
            {
                Receive(kind, body);
            }
        }
        catch (InvalidDataException error)
        {
            Send(ServerMessage.Failed, writer => writer.Write(error.Message));
            exitCode = 1;
        }
        Dictionary<int, TaskCompletionSource<bool>> unanswered;
        lock (writing)
        {
            unanswered = questions!;
            questions = null;
        }
        foreach (var answer in unanswered.Values)
        {
            answer.TrySetException(new IOException("The host's input ended before it answered."));
        }
        work.Wait();
        return exitCode;
    }

    private void Receive(ServerMessage kind, BinaryReader body)
    {
        switch (kind)
        {
            case ServerMessage.Hello:
                Send(ServerMessage.HelloReply, writer =>
                {
                    writer.Write(ServerFrames.ProtocolVersion);
                    writer.Write(ServerFrames.Stamp);
                });
                break;
            case ServerMessage.Compile:
                // The batch is read on the compile's own thread, so a damaged one ends in Failed
                // like any other compile that throws. Compiles run in the order they arrive.
                var cancellation = cancel.Token;
                work = work.ContinueWith(_ => Compile(body, cancellation), TaskScheduler.Default);
                break;
            case ServerMessage.ExternAnswer:
                var id = body.ReadInt32();
                var usable = body.ReadBoolean();
                TaskCompletionSource<bool>? answer = null;
                lock (writing)
                {
                    questions?.Remove(id, out answer);
                }
                answer?.TrySetResult(usable);
                break;
            case ServerMessage.Cancel:
                // Every compile received before the Cancel is cancelled; later ones get a fresh token.
                cancel.Cancel();
                cancel = new CancellationTokenSource();
                break;
            default:
                Send(ServerMessage.Failed, writer => writer.Write($"A {kind} frame is not one the server answers."));
                break;
        }
    }

    private void Compile(BinaryReader body, CancellationToken cancellation)
    {
        try
        {
            var batch = CompileWire.ReadBatch(body);
            var roots = batch.RootTypeNames;
            var reported = new bool[roots.Count];
            var results = compile(Request(batch, cancellation), roots, index =>
            {
                reported[index] = true;
                Send(ServerMessage.Progress, writer => writer.Write(index));
            }, cancellation);
            // A root refused before it was compiled (by the licence check, say) is finished too, so
            // the host gets one Progress for every root.
            for (var index = 0; index < roots.Count; index++)
            {
                if (!reported[index])
                {
                    Send(ServerMessage.Progress, writer => writer.Write(index));
                }
            }
            Send(ServerMessage.Results, writer =>
            {
                writer.Write(results.Count);
                foreach (var result in results)
                {
                    CompileWire.WriteResult(writer, result);
                }
            });
        }
        catch (Exception error)
        {
            Send(ServerMessage.Failed, writer => writer.Write(error.Message));
        }
    }

    /// <summary>
    /// A source is read from disk when the batch lists it in ReadPaths or when the server has not
    /// read it before; otherwise it keeps the text read for an earlier batch, so the parse of it
    /// that the compiler keeps is reused.
    /// </summary>
    private CompilationRequest Request(CompileBatch batch, CancellationToken cancellation)
    {
        var reread = new HashSet<string>(batch.ReadPaths, StringComparer.OrdinalIgnoreCase);
        var sources = new List<SourceFile>();
        foreach (var path in batch.SourcePaths)
        {
            if (reread.Contains(path) || !texts.TryGetValue(path, out var text))
            {
                text = File.ReadAllText(path);
                texts[path] = text;
            }
            sources.Add(new SourceFile(path, text));
        }
        return new CompilationRequest(
            sources,
            batch.ReferencePaths,
            batch.Defines,
            batch.AssemblyName,
            excluded: new ExcludedSources(batch.Excluded),
            externRegistry: new HostExternRegistry(this, cancellation),
            languageVersion: batch.LanguageVersion,
            eventIds: batch.EventIds);
    }

    /// <summary>
    /// Sends an ExternQuestion and waits for the host's ExternAnswer. Throws when the compile is
    /// cancelled first or the input ends first.
    /// </summary>
    internal bool Ask(bool type, string name, CancellationToken cancellation)
    {
        var answer = new TaskCompletionSource<bool>();
        int id;
        lock (writing)
        {
            if (questions is null)
            {
                throw new IOException("The host's input has ended, so no question can be answered.");
            }
            id = ++lastQuestion;
            questions.Add(id, answer);
            ServerFrames.Write(output, ServerMessage.ExternQuestion, writer =>
            {
                writer.Write(id);
                writer.Write(type);
                writer.Write(name);
            });
        }
        using (cancellation.Register(() => answer.TrySetCanceled(cancellation)))
        {
            try
            {
                return answer.Task.GetAwaiter().GetResult();
            }
            finally
            {
                lock (writing)
                {
                    questions?.Remove(id);
                }
            }
        }
    }

    private void Send(ServerMessage kind, Action<BinaryWriter> body)
    {
        lock (writing)
        {
            ServerFrames.Write(output, kind, body);
        }
    }
}
