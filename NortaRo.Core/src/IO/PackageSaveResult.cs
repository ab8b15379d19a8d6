namespace NortaRo.Core.IO;

/// <summary>
/// The numbers behind one save, for the host to show.
/// </summary>
public sealed record PackageSaveResult(bool Incremental, long BytesWritten, int ReusedEntries, long StaleBytes);
