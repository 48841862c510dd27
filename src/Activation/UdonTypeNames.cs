namespace Activation;

/// <summary>
/// Type-name forms for extern signatures and type descriptors. A name in final form, such as
/// SystemInt32 or SystemInt32Array, comes back unchanged.
/// </summary>
internal static class UdonTypeNames
{
    /// <summary>
    /// The source name of a type descriptor: its name in final form.
    /// </summary>
    public static string SourceName(string name) => SignatureName(name);

    /// <summary>
    /// The final form of a type name in a signature: namespace dots, nesting marks and generic
    /// punctuation dropped, and array brackets written as "Array", so System.Int32[] gives
    /// SystemInt32Array.
    /// </summary>
    public static string SignatureName(string name)
    {
        var builder = new System.Text.StringBuilder(name.Length);
        for (var index = 0; index < name.Length; index++)
        {
            var character = name[index];
            if (character == '[' && index + 1 < name.Length && name[index + 1] == ']')
            {
                builder.Append("Array");
                index++;
            }
            else if (char.IsLetterOrDigit(character) || character == '_')
            {
                builder.Append(character);
            }
        }

        return builder.ToString();
    }
}
