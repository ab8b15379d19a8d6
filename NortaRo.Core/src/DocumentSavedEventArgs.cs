using NortaRo.Core.Versioning;

namespace NortaRo.Core;

/// <summary>The payload of <see cref="ProjectDocument.Saved"/>: where the project was written
/// and a snapshot of exactly what was written.</summary>
public sealed class DocumentSavedEventArgs(string path, VersionSnapshot snapshot) : EventArgs
{
    public string Path { get; } = path;

    public VersionSnapshot Snapshot { get; } = snapshot;
}
