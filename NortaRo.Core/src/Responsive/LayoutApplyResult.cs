using System.Collections.ObjectModel;
using NortaRo.Core.Model;

namespace NortaRo.Core.Responsive;

/// <summary>
/// Result of applying a <see cref="Model.SlideLayout"/> to a slide.
/// </summary>
public sealed record LayoutApplyResult(
    IReadOnlyList<(ObservableCollection<SlideObject> Target, SlideObject Object)> Added,
    IReadOnlyList<SlideObject> Remapped,
    IReadOnlyList<SlideObject> Orphans,
    IReadOnlyList<string> Warnings);
