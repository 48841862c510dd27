/*
 * Compares two string-to-string dictionaries and reports each key whose value differs, with an
 * absent key shown as the MissingValue marker. Format then renders the entries one per line.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Algorithms2
{
    internal struct DiffEntry
    {
        public string Key;

        public string Left;

        public string Right;

        public DiffEntry(string key, string left, string right)
        {
            this.Key = key;
            this.Left = left;
            this.Right = right;
        }
    }

    internal static class DictionaryDiff
    {
        public const string MissingValue = "<missing>";

        public static List<DiffEntry> Diff(IReadOnlyDictionary<string, string> left, IReadOnlyDictionary<string, string> right)
        {
            List<DiffEntry> differences = new List<DiffEntry>();
            // Takes the union of both key sets, so keys present on only one side are compared too.
            HashSet<string> allKeys = new HashSet<string>(left.Keys);
            foreach (string key in right.Keys)
            {
                allKeys.Add(key);
            }

            List<string> sortedKeys = new List<string>(allKeys);
            // Ordinal sorting gives a fixed, culture-independent order for the report.
            sortedKeys.Sort(StringComparer.Ordinal);
            foreach (string key in sortedKeys)
            {
                string leftValue;
                if (!left.TryGetValue(key, out leftValue))
                {
                    // An absent key and the MissingValue text compare as equal, so a key missing
                    // on one side and mapped to that exact text on the other is not reported.
                    leftValue = MissingValue;
                }

                string rightValue;
                if (!right.TryGetValue(key, out rightValue))
                {
                    rightValue = MissingValue;
                }

                if (!string.Equals(leftValue, rightValue, StringComparison.Ordinal))
                {
                    differences.Add(new DiffEntry(key, leftValue, rightValue));
                }
            }

            return differences;
        }

        public static string Format(IReadOnlyList<DiffEntry> differences)
        {
            StringBuilder builder = new StringBuilder();
            foreach (DiffEntry entry in differences)
            {
                // Each entry becomes a line such as "timeout: 30 -> 60"; an empty list gives an
                // empty string.
                builder.Append(entry.Key).Append(": ").Append(entry.Left).Append(" -> ").Append(entry.Right).Append('\n');
            }

            return builder.ToString();
        }
    }
}
