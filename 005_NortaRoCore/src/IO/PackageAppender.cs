namespace NortaRo.Core.IO;

/// <summary>The in-place save path of <see cref="ProjectFile"/>: adds only what changed to the package
/// the last save wrote (<see cref="PackageSaveState"/>).</summary>
internal static class PackageAppender
{
    /// <summary>Appends <paramref name="content"/> to the package at <paramref name="fullPath"/>, or returns
    /// null when it cannot, so the caller rewrites the whole package. This build always rewrites.</summary>
    public static PackageSaveResult? TryAppend(ProjectFile.PackageContent content, IAssetStore assets,
        string fullPath, PackageSaveState state) => null;
}

/// <summary>The marker an in-place save leaves beside the package while it writes, so an interrupted
/// save is settled before the package is read or replaced.</summary>
internal static class PackageJournal
{
    public static string PathFor(string fullPath) => fullPath + ".journal";

    /// <summary>Ends the journal of a finished save.</summary>
    public static void Complete(string fullPath)
    {
        var journal = PathFor(fullPath);
        if (File.Exists(journal)) File.Delete(journal);
    }

    /// <summary>Settles a save that was interrupted: the package itself is only ever replaced whole,
    /// so what is left to do is to drop the journal.</summary>
    public static void Recover(string fullPath) => Complete(fullPath);
}
