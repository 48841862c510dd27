/*
 * Holds the per-block gen, kill, live-in and live-out sets produced by Liveness.Analyze, indexed
 * by block id, along with the number of passes it took. The arrays are returned as stored, and
 * IsLiveIn and RegisterPressure treat an out-of-range block as having nothing live.
 */
namespace App.Core;

internal sealed class LivenessResult
{
    private readonly BitSet[] _gen;
    private readonly BitSet[] _kill;
    private readonly BitSet[] _liveIn;
    private readonly BitSet[] _liveOut;
    private readonly int _iterations;

    public BitSet[] Gen => _gen;
    public BitSet[] Kill => _kill;
    public BitSet[] LiveIn => _liveIn;
    public BitSet[] LiveOut => _liveOut;
    public int Iterations => _iterations;

    public LivenessResult(BitSet[] gen, BitSet[] kill, BitSet[] liveIn, BitSet[] liveOut, int iterations)
    {
        _gen = gen;
        _kill = kill;
        _liveIn = liveIn;
        _liveOut = liveOut;
        _iterations = iterations;
    }

    public bool IsLiveIn(int block, int bit)
        => block >= 0 && block < LiveIn.Length && LiveIn[block].Contains(bit);

    public int RegisterPressure(int block)
    {
        if (block < 0 || block >= LiveIn.Length)
        {
            return 0;
        }

        // Cloned so the union below does not change the stored live-in; pressure counts registers
        // live at entry or exit of the block.
        BitSet live = LiveIn[block].Clone();
        live.UnionWith(LiveOut[block]);
        return live.PopCount;
    }
}
