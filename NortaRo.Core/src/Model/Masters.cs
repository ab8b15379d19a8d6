using System.Collections.ObjectModel;

namespace NortaRo.Core.Model;

/// <summary>
/// A placeholder on a master or layout: its index and kind, the template it carries and
/// its prompt text.
/// </summary>
public sealed class Placeholder : ModelObject
{
    /// <summary>
    /// Placeholders are looked up by Idx, so it should be unique within one layout.
    /// </summary>
    public int Idx { get; set; }
    public PlaceholderKind Kind { get; set; }
    public string Name { get; set; } = "";

    /// <summary>
    /// Defaults to shown.
    /// </summary>
    public bool Visible { get; set; } = true;

    /// <summary>The ghost prompt a layout copy paints until the author types.</summary>
    public string? PromptText { get; set; }

    /// <summary>The definition only (position, size, geometry, fill, outline); never its text.</summary>
    public SlideObject? Template { get; set; }
}

/// <summary>Markup defaults for a layout's bundled feedback.</summary>
public sealed class FeedbackDefaults
{
    /// <summary>
    /// Every member is nullable; null means no default is given.
    /// </summary>
    public bool? Modal { get; set; }
    public string? FocusTarget { get; set; }
    public string? AccessibleLabel { get; set; }
    public bool? ResetOnRevisit { get; set; }
    public double? AutoCloseSeconds { get; set; }
}

/// <summary>Theme-controlled page defaults for one template document.</summary>
public sealed class SlideMaster : ModelObject
{
    public string Name { get; set; } = "Master";
    public MasterKind Kind { get; set; }
    public string? ThemeId { get; set; }
    /// <summary>
    /// Preserve only records a flag; nothing shown here reads it.
    /// </summary>
    public bool Preserve { get; set; }
    public string? Background { get; set; }
    public string? BackgroundAssetId { get; set; }
    public ObservableCollection<Placeholder> Placeholders { get; set; } = [];

    public ObservableCollection<SlideObject> Decorations { get; set; } = [];
    public ObservableCollection<SlideLayout> Layouts { get; set; } = [];
    public ObservableCollection<Trigger> Triggers { get; set; } = [];
}

/// <summary>One layout of a master: its body and the placeholders it expects.</summary>
public sealed class SlideLayout : ModelObject
{
    public string Name { get; set; } = "Layout";
    public LayoutRole Role { get; set; }

    public string? TypeKey { get; set; }
    /// <summary>
    /// Null and empty are both possible; callers must handle each.
    /// </summary>
    public List<string>? SuggestFor { get; set; }
    public string? MatchingName { get; set; }
    public SlideLayoutMode Mode { get; set; }
    public string? Background { get; set; }
    public string? BackgroundAssetId { get; set; }
    public LayerDefaults? LayerDefaults { get; set; }
    public ContainerObject? Skeleton { get; set; }
    public FeedbackDefaults? Feedback { get; set; }
    /// <summary>
    /// Defaults to drawing the master's decorations under this layout.
    /// </summary>
    public bool ShowMasterDecorations { get; set; } = true;
    public ObservableCollection<Placeholder> Placeholders { get; set; } = [];
    public ObservableCollection<SlideObject> Decorations { get; set; } = [];
    public ObservableCollection<Trigger> Triggers { get; set; } = [];

    /// <summary>The template copied when a slide is added from this layout.</summary>
    public SlideObject? SourceFor(int idx)
    {
        // A skeleton element tagged with the index wins over a placeholder's template; with no
        // match either way, the result is null.
        if (Skeleton is not null)
            foreach (var d in Skeleton.SelfAndDescendants())
                if (d.PlaceholderIdx == idx) return d;
        // Returns the stored object itself, not a copy; a caller that changes it changes the
        // layout.
        return Placeholders.FirstOrDefault(p => p.Idx == idx)?.Template;
    }

    /// <summary>
    /// With duplicate indices, the first in collection order is returned.
    /// </summary>
    public Placeholder? FindPlaceholder(int idx) => Placeholders.FirstOrDefault(p => p.Idx == idx);

    /// <summary>Next free index for a user-added placeholder, starting at 1.</summary>
    public int NextIdx() => Placeholders.Count == 0 ? 1 : Placeholders.Max(p => p.Idx) + 1;
}
