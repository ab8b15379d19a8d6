using NortaRo.Publish;

namespace NortaRo.App.Views;

/// <param name="SelectedOnly">true = just the selected picture/SVG; false = every
/// project asset.</param>
public sealed record PictureCompressRequest(bool SelectedOnly, PictureCompressOptions Options);
