using System;
using System.IO;

namespace Alvadex.Compiler.Hosting;

/// <summary>
/// The framing of the server's request and its reports: a four-byte length, one kind byte, and the
/// body the kind names.
/// </summary>
public static class ServerFrames
{
    /// <summary>The version of this frame format.</summary>
    public const int ProtocolVersion = 1;

    /// <summary>Far larger than any program, but small enough that a damaged header cannot exhaust memory.</summary>
    private const int MaximumFrame = 256 * 1024 * 1024;

    /// <summary>
    /// The built file's own revision identifier.
    /// </summary>
    public static string Stamp { get; } = typeof(ServerFrames).Assembly.ManifestModule.ModuleVersionId.ToString();

    /// <summary>
    /// The frame is built in memory so its length is known before anything reaches the stream. The
    /// length counts the kind byte and the body but not the four header bytes. For example, a kind
    /// with no body has length 1 and is 5 bytes on the wire.
    /// </summary>
    public static void Write(Stream stream, ServerMessage kind, Action<BinaryWriter>? body = null)
    {
        using var buffer = new MemoryStream();
        using var writer = new BinaryWriter(buffer);
        writer.Write((byte)kind);
        body?.Invoke(writer);
        writer.Flush();
        // BitConverter uses machine byte order, and TryRead decodes it the same way.
        var length = BitConverter.GetBytes((int)buffer.Length);
        stream.Write(length, 0, length.Length);
        buffer.Position = 0;
        buffer.CopyTo(stream);
        stream.Flush();
    }

    /// <summary>
    /// False when the stream ends before a whole frame has arrived.
    /// </summary>
    public static bool TryRead(Stream stream, out ServerMessage kind, out BinaryReader body)
    {
        kind = default;
        body = null!;
        var header = new byte[sizeof(int)];
        if (!ReadFully(stream, header))
            return false;
        var length = BitConverter.ToInt32(header, 0);
        // A valid frame always holds at least its kind byte, so zero or a negative length is
        // refused.
        if (length <= 0 || length > MaximumFrame)
            throw new InvalidDataException($"A frame of {length} bytes is not one this protocol sends.");
        var frame = new byte[length];
        // A stream that ends midway through the body returns false, and the partly read bytes are
        // dropped.
        if (!ReadFully(stream, frame))
            return false;
        body = new BinaryReader(new MemoryStream(frame));
        kind = (ServerMessage)body.ReadByte();
        return true;
    }

    private static bool ReadFully(Stream stream, byte[] into)
    {
        var filled = 0;
        while (filled < into.Length)
        {
            var read = stream.Read(into, filled, into.Length - filled);
            if (read == 0)
                return false;
            filled += read;
        }
        return true;
    }
}
