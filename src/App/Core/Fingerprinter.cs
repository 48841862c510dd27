namespace App.Core;

internal static class Fingerprinter
{
    /// <summary>
    /// Seed of the result fingerprint, mixed from the register and block counts.
    /// </summary>
    internal static int Compute(int registerCount, int blockCount)
    {
        return HashMixer.Combine(registerCount, blockCount);
    }
}
