/*
 * Parses text with {key} placeholders into parallel lists, where literals[i] is followed by the
 * value of keys[i], and renders it by substituting values from a dictionary. Parsing "Hi {name}!"
 * yields the literals "Hi " and "!" with the keys "name" and null. A null key marks a trailing
 * literal with no placeholder.
 */
using System.Collections.Generic;
using System.Text;

namespace Algorithms2
{
    internal sealed class Template
    {
        private readonly List<string> literals = new List<string>();

        private readonly List<string> keys = new List<string>();

        private Template()
        {
        }

        public static Template Parse(string text)
        {
            Template template = new Template();
            int position = 0;
            while (position < text.Length)
            {
                int open = text.IndexOf('{', position);
                if (open < 0)
                {
                    template.literals.Add(text.Substring(position));
                    template.keys.Add(null);
                    break;
                }

                // The search for '}' starts at the '{', and nested braces are not matched: "{a{b}"
                // gives the key "a{b".
                int close = text.IndexOf('}', open);
                // An unclosed brace is kept as literal text from the current position on.
                if (close < 0)
                {
                    template.literals.Add(text.Substring(position));
                    template.keys.Add(null);
                    break;
                }

                template.literals.Add(text.Substring(position, open - position));
                template.keys.Add(text.Substring(open + 1, close - open - 1));
                // Text that ends right after a '}' adds no trailing null entry.
                position = close + 1;
            }

            return template;
        }

        public string Render(IReadOnlyDictionary<string, string> values)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < this.literals.Count; i++)
            {
                builder.Append(this.literals[i]);
                string key = this.keys[i];
                if (key == null)
                {
                    continue;
                }

                string value;
                // A key with no value is written back as "{key}" so it stays visible in the
                // output.
                builder.Append(values.TryGetValue(key, out value) ? value : "{" + key + "}");
            }

            return builder.ToString();
        }

        public IReadOnlyList<string> DistinctKeys()
        {
            List<string> distinct = new List<string>();
            foreach (string key in this.keys)
            {
                // Keeps first-appearance order, and repeated keys appear once.
                if (key != null && !distinct.Contains(key))
                {
                    distinct.Add(key);
                }
            }

            return distinct;
        }
    }
}
