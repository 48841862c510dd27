namespace Alvadex.Compiler.Hosting;

/// <summary>
/// A frame's message type byte.
/// </summary>
public enum ServerMessage : byte
{
    /// <summary>
    /// Backed by a byte and starting at 1, so a zero byte matches no member.
    /// </summary>
    Hello = 1,
    HelloReply,
    Compile,
    Progress,
    ExternQuestion,
    ExternAnswer,
    Results,
    Failed,
    Cancel
}
