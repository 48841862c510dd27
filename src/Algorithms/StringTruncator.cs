namespace Algorithms
{
    /// <summary>
    /// Shortens a string by replacing its middle with "...".
    /// </summary>
    internal static class StringTruncator
    {
        public static string TruncateMiddle(string text, int maxLength)
        {
            // Limits of 3 or less return the text whole; null becomes empty.
            if (text == null || text.Length <= maxLength || maxLength <= 3)
                return text ?? string.Empty;
            // The tail gets the odd character: limit 10 keeps 3 head and 4 tail characters.
            int head = (maxLength - 3) / 2;
            return text.Substring(0, head) + "..." + text.Substring(text.Length - (maxLength - 3 - head));
        }
    }
}
