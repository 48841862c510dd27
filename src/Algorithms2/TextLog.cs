/*
 * Keeps per-key lists of text entries. Each entry is stamped from one counter shared by all keys,
 * so the sequence numbers give a global order of appends.
 */
using System;
using System.Collections.Generic;
using Algorithms;

namespace Algorithms2
{
    /// <summary>
    /// Per-key text entries stamped with a global sequence number.
    /// </summary>
    internal sealed class TextLog
    {
        private int _nextSequence;
        private readonly Dictionary<int, List<SequencedText>> _entries =
            new Dictionary<int, List<SequencedText>>();

        public void Append(int key, string text)
        {
            if (!_entries.TryGetValue(key, out var list))
            {
                list = new List<SequencedText>();
                _entries[key] = list;
            }
            // Because the counter is shared, one key's numbers can have gaps; e.g. appends to keys
            // 1, 2, 1 get 0, 1, 2.
            list.Add(new SequencedText(text, _nextSequence++));
        }

        public IReadOnlyList<SequencedText> GetEntries(int key)
        {
            // An unknown key yields an empty array; a known key returns the live list.
            if (!_entries.TryGetValue(key, out var list))
                return Array.Empty<SequencedText>();
            return list;
        }

        public string GetLatest(int key)
        {
            var entries = GetEntries(key);
            // Returns the most recently appended text, or an empty string for a key with no
            // entries.
            return entries.Count > 0 ? entries[entries.Count - 1].Text : string.Empty;
        }
    }
}
