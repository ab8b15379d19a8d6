using System.Collections.Generic;
using NortaRo.Core.Model;

namespace NortaRo.Core.Export;

/// <summary>One slide's worth of transcript — a flat list of
/// speaker-ready <see cref="TranscriptBlock"/>s.</summary>
public sealed record TranscriptSlide(
    string SlideId,
    int Number,
    string SceneName,
    string Title,
    IReadOnlyList<TranscriptBlock> Blocks);

/// <summary>The whole course as a linear, speaker-ready text transcript
/// (Feature 2.11). <see cref="Slides"/> follow course order on the
/// current slide axis.</summary>
public sealed record TranscriptDocument(
    string Title,
    string Language,
    IReadOnlyList<TranscriptSlide> Slides);

/// <summary>What a transcript build includes. The defaults mirror the
/// UI defaults: everything textual on, thumbnails off (they need raster
/// access and bloat .srt).</summary>
public sealed record TranscriptContent(
    IReadOnlyList<string>? SlideIds = null,
    bool IncludeNotes = true,
    bool IncludeAltText = true,
    bool IncludeQuizAnswers = true,
    bool IncludeMediaText = true,
    bool IncludeThumbnails = false);
