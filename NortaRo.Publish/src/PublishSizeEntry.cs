namespace NortaRo.Publish;

/// <summary>One file of a <see cref="PublishSizeReport"/>: its package path, kind and size, the size it had before
/// minifying (null when not minified), and whether it sits inside index.html instead of being a file.</summary>
public sealed record PublishSizeEntry(string Path, string Kind, long Bytes, long? OriginalBytes, bool Embedded);
