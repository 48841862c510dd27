/*
 * A fixed-size set of small non-negative integers stored as bits in 64-bit words, used for
 * per-block register sets in the liveness analysis. Because it is a struct that holds only an
 * array reference, copies share the same words, so a change through one copy shows in the others
 * and Clone is the way to get an independent set. A default value has no array and acts as an
 * empty set of capacity zero that ignores Set. Binary operations work only over the words both
 * sets have.
 */
using System;
using System.Collections.Generic;

namespace App.Core;

internal struct BitSet
{
    private readonly ulong[]? _words;

    public BitSet(int bits)
    {
        // Rounds up to whole words: 65 bits gives (65 + 63) >> 6 = 2 words, so Capacity is 128,
        // not 65.
        _words = new ulong[(bits + 63) >> 6];
    }

    private BitSet(ulong[]? words)
    {
        _words = words;
    }

    public int Capacity => _words == null ? 0 : _words.Length << 6;
    public IEnumerable<int> Values => ToList();

    public bool Contains(int index)
    {
        if (_words == null || index < 0 || (index >> 6) >= _words.Length)
        {
            return false;
        }

        // index >> 6 picks the word and index & 63 the bit inside it; index 70 is bit 6 of word 1.
        return (_words[index >> 6] & (1UL << (index & 63))) != 0UL;
    }

    public void Set(int index)
    {
        if (_words == null || index < 0 || (index >> 6) >= _words.Length)
        {
            return;
        }

        _words[index >> 6] |= 1UL << (index & 63);
    }

    public void Clear(int index)
    {
        if (_words == null || index < 0 || (index >> 6) >= _words.Length)
        {
            return;
        }

        _words[index >> 6] &= ~(1UL << (index & 63));
    }

    public BitSet Clone()
    {
        if (_words == null)
        {
            return new BitSet(0);
        }

        ulong[] copy = new ulong[_words.Length];
        Array.Copy(_words, copy, _words.Length);
        return new BitSet(copy);
    }

    /// <summary>
    /// Reports whether any bit was newly added, which the liveness loop uses to decide when its
    /// fixed point is reached; it returns false when either side has no array.
    /// </summary>
    public bool UnionWith(BitSet other)
    {
        if (_words == null || other._words == null)
        {
            return false;
        }

        bool changed = false;
        int limit = Math.Min(_words.Length, other._words.Length);
        for (int i = 0; i < limit; i++)
        {
            ulong before = _words[i];
            _words[i] |= other._words[i];
            changed |= _words[i] != before;
        }

        return changed;
    }

    public void ExceptWith(BitSet other)
    {
        if (_words == null || other._words == null)
        {
            return;
        }

        int limit = Math.Min(_words.Length, other._words.Length);
        for (int i = 0; i < limit; i++)
        {
            _words[i] &= ~other._words[i];
        }
    }

    public void IntersectWith(BitSet other)
    {
        if (_words == null || other._words == null)
        {
            return;
        }

        int limit = Math.Min(_words.Length, other._words.Length);
        for (int i = 0; i < limit; i++)
        {
            _words[i] &= other._words[i];
        }

        // Words past the end of the shorter other set count as empty there, so they are zeroed
        // here.
        for (int i = limit; i < _words.Length; i++)
        {
            _words[i] = 0UL;
        }
    }

    public bool ContentEquals(BitSet other)
    {
        if (_words == null || other._words == null)
        {
            // Two array-less sets are equal; an array-less set never equals one with an array,
            // even an all-empty one.
            return _words == other._words;
        }

        if (_words.Length != other._words.Length)
        {
            return false;
        }

        for (int i = 0; i < _words.Length; i++)
        {
            if (_words[i] != other._words[i])
            {
                return false;
            }
        }

        return true;
    }

    public int PopCount
    {
        get
        {
            if (_words == null)
            {
                return 0;
            }

            int count = 0;
            foreach (ulong word in _words)
            {
                count += Popcount(word);
            }

            return count;
        }
    }

    public bool IsEmpty
    {
        get
        {
            if (_words == null)
            {
                return true;
            }

            foreach (ulong word in _words)
            {
                if (word != 0UL)
                {
                    return false;
                }
            }

            return true;
        }
    }

    public System.Collections.Generic.List<int> ToList()
    {
        List<int> indices = new List<int>();
        if (_words == null)
        {
            return indices;
        }

        for (int w = 0; w < _words.Length; w++)
        {
            ulong word = _words[w];
            while (word != 0UL)
            {
                int bit = TrailingZeros(word);
                indices.Add((w << 6) + bit);
                // Clears the lowest set bit, so the loop runs once per set bit; word 0b1010 at w =
                // 1 yields 65 and then 67.
                word &= word - 1UL;
            }
        }

        return indices;
    }

    private static int Popcount(ulong value)
    {
        // Counts bits in parallel: first per 2-bit field, then per 4-bit field, then per byte; the
        // multiply adds all eight byte counts into the top byte, which the shift by 56 extracts.
        value -= (value >> 1) & 0x5555_5555_5555_5555UL;
        value = (value & 0x3333_3333_3333_3333UL) + ((value >> 2) & 0x3333_3333_3333_3333UL);
        value = (value + (value >> 4)) & 0x0F0F_0F0F_0F0F_0F0FUL;
        return (int)((value * 0x0101_0101_0101_0101UL) >> 56);
    }

    private static int TrailingZeros(ulong value)
    {
        if (value == 0UL)
        {
            return 64;
        }

        int n = 0;
        while ((value & 1UL) == 0UL)
        {
            value >>= 1;
            n++;
        }

        return n;
    }

    public int ComputeHash()
    {
        int code = 17;
        if (_words == null)
        {
            return code;
        }

        foreach (ulong word in _words)
        {
            // Each word is folded into 32 bits by XOR-ing its high half onto its low half before
            // mixing, starting from 17; the result depends on word count as well as on the bits
            // set.
            code = HashMixer.Combine(code, unchecked((int)(word ^ (word >> 32))));
        }

        return code;
    }
}
