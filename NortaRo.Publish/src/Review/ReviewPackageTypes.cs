/*
 * Immutable records: export options (zip and comments default true) and resulting paths.
 */
namespace NortaRo.Publish.Review;

public sealed record ReviewExport(
    string Directory,
    string ZipPath,
    string EntryPoint);

public sealed record ReviewExportOptions(
    string OutputDirectory,
    bool CreateZip = true,
    bool IncludeExistingComments = true);
