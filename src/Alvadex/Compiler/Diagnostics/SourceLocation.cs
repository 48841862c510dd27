namespace Alvadex.Compiler.Diagnostics {

public sealed class SourceLocation {
    public static readonly SourceLocation None = new SourceLocation("<none>", 0, 0);
    public string Path { get; }
    public int Line { get; }
    public int Character { get; }

    public SourceLocation(string path, int line, int character) {
        Path = path;
        Line = line;
        Character = character;
    }

    /// <summary>
    /// Formats as path(line,character), for example "a.cs(3,7)".
    /// </summary>
    public override string ToString()
        => string.Format("{0}({1},{2})", Path, Line, Character);
}

}
