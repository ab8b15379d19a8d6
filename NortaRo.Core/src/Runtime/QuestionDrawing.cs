namespace NortaRo.Core.Runtime;

/// <summary>
/// Deterministic selection of which bank questions a quiz instance receives: locked questions first,
/// then a seeded draw from the rest, skipping excluded and - when asked - already-drawn ones. It takes
/// the bank-ordered identifiers and exactly one deterministic random source so preview and export
/// draw identically from one seed.
/// </summary>
public static class QuestionDrawing
{
    public static IReadOnlyList<string> Draw(IReadOnlyList<string> bankIds, int count, bool shuffle,
        IReadOnlyCollection<string> locked, IReadOnlyCollection<string> excluded,
        IReadOnlyCollection<string> alreadyDrawn, bool excludeAlreadyDrawn, SeededRandom rng)
    {
        // Locked questions come first, in bank order - they are certain to appear, and the seeded
        // draw fills the rest around them.
        var chosen = bankIds.Where(id => locked.Contains(id) && !excluded.Contains(id)).Take(count).ToList();
        // Locked questions beyond the count are not in chosen, and they are not in the pool
        // either.
        var pool = bankIds.Where(id => !chosen.Contains(id) && !excluded.Contains(id) && (!excludeAlreadyDrawn || !alreadyDrawn.Contains(id))).ToList();
        // The full pool is shuffled even when nothing more is needed, so the random stream
        // advances by the same amount for a given pool size.
        rng.Shuffle(pool);
        foreach (var id in pool)
        {
            if (chosen.Count >= count)
            {
                break;
            }
            chosen.Add(id);
        }
        if (shuffle)
        {
            rng.Shuffle(chosen);
        }
        else
        {
            // Without shuffle, the result is back in bank order, with locked questions mixed in
            // among the drawn ones.
            chosen = bankIds.Where(chosen.Contains).ToList();
        }
        return chosen;
    }
}
