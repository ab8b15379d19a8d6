/*
 * Turns a 32-bit seed into a repeatable stream of doubles in [0, 1), which Shuffle consumes, so
 * one seed always gives one order.
 */
namespace NortaRo.Core.Runtime;

/// <summary>Mulberry32 seeded RNG for deterministic bank draws and shuffles.</summary>
public sealed class SeededRandom
{
    private uint _state;

    public SeededRandom(uint seed) => _state = seed;

    public double NextDouble()
    {
        _state += 0x6D2B79F5;
        var z = _state;
        z = (z ^ (z >> 15)) * (z | 1);
        z ^= z + (z ^ (z >> 7)) * (z | 61);
        return (z ^ (z >> 14)) / 4294967296.0;
    }

    public void Shuffle<T>(IList<T> list)
    {
        for (var i = list.Count - 1; i > 0; i--)
        {
            // j falls in 0..i, since NextDouble stays below 1.
            var j = (int)Math.Floor(NextDouble() * (i + 1));
            (list[i], list[j]) = (list[j], list[i]);
        }
    }
}
