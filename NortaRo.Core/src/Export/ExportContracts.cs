namespace NortaRo.Core.Export;

/// <summary>
/// Resolve treats CurrentSlide, and a SelectedSlides choice that matches nothing, the same way: as
/// the open slide only.
/// </summary>
public enum ExportScope
{
    /// <summary>The slide currently open in the editor.</summary>
    CurrentSlide,
    /// <summary>Everything in the project, in section and module order.</summary>
    AllSlides,
    /// <summary>Whatever the user has ticked in the structure tree.</summary>
    SelectedSlides,
}

/// <summary>File format for slide graphics.</summary>
public enum ImageFormat
{
    /// <summary>
    /// Anything other than Jpeg gets the "png" extension in SlideImageOptions.
    /// </summary>
    Png,
    Jpeg,
}

/// <summary>What one transcript block represents — the renderer decides how each kind looks.</summary>
public enum TranscriptBlockKind
{
    Heading,
    /// <summary>A heading inside a slide (a layer, the notes, a caption track).</summary>
    Subheading,
    /// <summary>A short line that names what follows (an object, a question).</summary>
    Label,
    /// <summary>Spoken text (a media transcript).</summary>
    Quote,
    Paragraph,
    BulletItem,
    NumberedItem,
    Table,
    Caption,
    PageBreak,
}

/// <summary>Progress pushed up to the UI while an export runs.</summary>
public sealed record ExportProgress(int Done, int Total, string Message);

/// <summary>The files an export wrote, plus anything it had to leave out.</summary>
public sealed record ExportResult(IReadOnlyList<string> Files, IReadOnlyList<string> Warnings);
