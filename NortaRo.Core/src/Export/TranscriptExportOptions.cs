namespace NortaRo.Core.Export;

/// <summary>
/// Everything a transcript export needs: where to write, what to include, which writer, and
/// optionally how to render page images.
/// </summary>
public sealed record TranscriptExportOptions(
	string OutputPath,
	TranscriptContent Content,
	ITranscriptWriter? Writer = null,
	ThumbnailProvider? Thumbnails = null);
