using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Tools;

/// <summary>One outline line: its nesting level and text.</summary>
public sealed record OutlineBullet(int Level, string Text);

/// <summary>One outline paragraph: the slide title followed by its content bullets.</summary>
public sealed record OutlineEntry(string Title, IReadOnlyList<OutlineBullet> Bullets)
{
    /// <summary>
    /// Compares bullets element by element because record equality would only compare list
    /// references.
    /// </summary>
    public bool Equals(OutlineEntry? other) =>
        other is not null && Title == other.Title && Bullets.SequenceEqual(other.Bullets);

    /// <summary>
    /// Hashes only the bullet count, keeping the hash consistent with Equals without walking the
    /// list; entries with the same title and bullet count collide.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Title, Bullets.Count);
}

/// <summary>Result of applying an outline: the undoable command plus what it changed.</summary>
public sealed record OutlineApplyResult(
    IModelCommand Command, int Changed, IReadOnlyList<Slide> Added, int Untouched)
{
    public string Summary
    {
        get
        {
            var parts = new List<string>();
            if (Changed > 0) parts.Add(Changed == 1 ? "1 slide changed" : $"{Changed} slides changed");
            if (Added.Count > 0) parts.Add(Added.Count == 1 ? "1 new slide" : $"{Added.Count} new slides");
            if (Untouched > 0) parts.Add(Untouched == 1 ? "1 slide after the outline is kept" : $"{Untouched} slides after the outline are kept");
            // Parts join as, for example, "2 slides changed, 1 new slide"; with all counts zero
            // the summary reads "No changes".
            return parts.Count == 0 ? "No changes" : string.Join(", ", parts);
        }
    }
}
