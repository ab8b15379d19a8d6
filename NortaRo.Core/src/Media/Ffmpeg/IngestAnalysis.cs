using System;
using System.Collections.Generic;

namespace NortaRo.Core.Media.Ffmpeg;

/// <summary>
/// What was found in a file the author has chosen, before anything has been changed.
///
/// This is deliberately small. It is the fact base from which a dialog decides what to offer,
/// so it must not carry any part of the UI's opinion about what to do next.
/// </summary>
public sealed record IngestAnalysis(
    string Path,
    MediaInfo Info,
    WebCompatibility Compatibility)
{
    /// <summary>True when something was found that a browser would not play as it is.</summary>
    public bool NeedsConversion => Compatibility is { IsWebFriendly: false };

    /// <summary>Reasons, in plain English, for the sentence the dialog shows.</summary>
    public IReadOnlyList<string> Warnings => Compatibility?.Warnings ?? Array.Empty<string>();
}
