using NortaRo.Core.Model;

namespace NortaRo.Core.Export.Pdf;

/// <summary>Composes a handout PDF from slide pictures already rendered into a work folder.</summary>
public interface IPdfExporter
{
    /// <summary>Writes the handout to <see cref="PdfHandoutOptions.OutputPath"/>.</summary>
    /// <param name="project">The project the slides belong to.</param>
    /// <param name="images">Slide id to the picture's file name inside <paramref name="workFolder"/>.</param>
    /// <param name="workFolder">A folder the composer may write its own files to.</param>
    /// <param name="options">The handout's settings.</param>
    /// <param name="cancellation">Cancellation.</param>
    Task ComposeAsync(Project project, IReadOnlyDictionary<string, string> images, string workFolder,
        PdfHandoutOptions options, CancellationToken cancellation = default);
}
