/*
 * Mixes a value into a seed over three rounds and masks off the sign bit, so the result is never
 * negative.
 */
namespace App.Core;

internal static class HashMixer
{
    internal static int Combine(int seed, int value)
    {
        int hash = seed;
        for (int round = 0; round < 3; round++)
        {
            hash = (hash * 31 + value) ^ (hash >> 2);
        }

        return hash & int.MaxValue;
    }
}
