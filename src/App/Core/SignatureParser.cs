/*
 * Parses encoded callable names of the form Receiver.__name__param...__return into MethodSignature
 * and supplies the string hash that the signature types share.
 */
using System;
using System.Collections.Generic;

namespace App.Core
{
    internal static class SignatureParser
    {
        public static bool TryParse(string text, out MethodSignature signature)
        {
            signature = null;
            if (string.IsNullOrEmpty(text)) return false;
            int dot = text.IndexOf('.');
            // Needs a non-empty receiver before the first dot and at least three characters after
            // it.
            if (dot <= 0 || dot + 3 >= text.Length) return false;
            string receiver = text.Substring(0, dot);
            string rest = text.Substring(dot + 1);
            if (!rest.StartsWith("__", StringComparison.Ordinal)) return false;
            // SystemInt32.__op_Addition__SystemInt32__SystemInt32__SystemInt32 splits into
            // op_Addition, two SystemInt32 parameters and a SystemInt32 return type. A single part
            // has no parameters and returns SystemVoid.
            List<string> parts = SplitParts(rest.Substring(2));
            if (parts.Count == 0) return false;
            string name = parts[0];
            string returnType = parts.Count > 1 ? parts[parts.Count - 1] : "SystemVoid";
            List<string> args = new List<string>();
            for (int i = 1; i < parts.Count - 1; i++) args.Add(parts[i]);
            // && binds before ||. Names not starting with op_ or get_ are instance members, and
            // the rest are too when their first parameter type equals the receiver, as in the
            // op_Addition example.
            bool isInstance = !name.StartsWith("op_", StringComparison.Ordinal) && !name.StartsWith("get_", StringComparison.Ordinal) || (args.Count > 0 && args[0] == receiver);
            signature = new MethodSignature(receiver, name, args, returnType, isInstance);
            return true;
        }

        /// <summary>
        /// Splits on non-overlapping double underscores from the left. Three underscores leave one
        /// at the start of the next part, and a trailing __ yields an empty last part.
        /// </summary>
        private static List<string> SplitParts(string text)
        {
            List<string> list = new List<string>();
            int start = 0;
            for (int i = 0; i + 1 < text.Length; i++)
            {
                if (text[i] == '_' && text[i + 1] == '_')
                {
                    list.Add(text.Substring(start, i - start));
                    start = i + 2;
                    i++;
                }
            }
            list.Add(text.Substring(start));
            return list;
        }

        /// <summary>
        /// Mixes the characters in order onto a fixed seed. Null returns the seed unchanged.
        /// </summary>
        public static int HashString(string text)
        {
            int h = 12058;
            if (text == null) return h;
            for (int i = 0; i < text.Length; i++) h = HashMixer.Combine(h, text[i]);
            return h;
        }
    }
}
