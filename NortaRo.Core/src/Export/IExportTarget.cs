using NortaRo.Core.IO;
using NortaRo.Core.Model;

namespace NortaRo.Core.Export;

/// <summary>One kind of export (slide images, PDF handout, transcript, course video): writes
/// the project's chosen content with the given options.</summary>
/// <typeparam name="TOptions">The export's settings.</typeparam>
public interface IExportTarget<in TOptions>
{
    /// <summary>The export's name as the user sees it.</summary>
    string Name { get; }

    /// <summary>Runs the export; the result lists the files written and what was left out.</summary>
    Task<ExportResult> ExportAsync(Project project, IAssetStore assets, TOptions options,
        IProgress<ExportProgress>? progress = null, CancellationToken cancellation = default);
}
