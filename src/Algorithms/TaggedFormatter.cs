/*
 * Converts a Tagged to and from the text form id, colon, label.
 */
using System.Globalization;

namespace Algorithms
{
    /// <summary>
    /// Formats and parses "id:label" strings.
    /// </summary>
    internal static class TaggedFormatter
    {
        public static string Format(Tagged tagged)
        {
            return tagged.Id.ToString(CultureInfo.InvariantCulture) + ":" + tagged.Label;
        }

        public static bool TryParse(string text, out Tagged tagged)
        {
            // Splitting at the first colon lets the label contain colons, e.g. "7:a:b" parses to
            // id 7 and label "a:b".
            int separator = text.IndexOf(':');
            if (separator < 0)
            {
                tagged = default(Tagged);
                return false;
            }
            // A non-numeric id part fails the parse and leaves a default Tagged.
            if (!int.TryParse(text.Substring(0, separator), out int id))
            {
                tagged = default(Tagged);
                return false;
            }
            tagged = new Tagged(id, text.Substring(separator + 1));
            return true;
        }
    }
}
