namespace NortaRo.Core.IO.Parts;

/// <summary>A place that may still hold a good copy of a damaged package part
/// (<see cref="ProjectRecoverySource"/>).</summary>
public interface IPartRecoverySource
{
    /// <summary>Where the copy came from, as told to the user.</summary>
    string Label { get; }

    /// <summary>The part's JSON bytes, or null when this source has no copy of it.</summary>
    byte[]? TryGetPart(PartKind kind, string id);
}
