using CommunityToolkit.Mvvm.ComponentModel;

namespace NortaRo.Core.Model;

/// <summary>
/// Accessibility metadata for an element.
/// </summary>
public sealed class AccessibilityInfo : ObservableObject
{
    private string? _altText;
    private int? _tabIndex;
    private bool _hiddenFromScreenReaders;
    private int? _headingLevel;

    /// <summary>Text for screen readers.</summary>
    public string? AltText
    {
        get => _altText;
        // SetProperty raises change notification only when the value actually differs.
        set => SetProperty(ref _altText, value);
    }

    public int? TabIndex
    {
        get => _tabIndex;
        set => SetProperty(ref _tabIndex, value);
    }

    /// <summary>Whether screen readers skip the element.</summary>
    public bool HiddenFromScreenReaders
    {
        get => _hiddenFromScreenReaders;
        set => SetProperty(ref _hiddenFromScreenReaders, value);
    }

    /// <summary>Heading level, clamped to 0–6, or null.</summary>
    public int? HeadingLevel
    {
        get => _headingLevel;
        // Out-of-range levels are stored clamped, so setting 9 stores 6 and setting -1 stores 0;
        // null stays null.
        set => SetProperty(ref _headingLevel, value is null ? null : Math.Clamp(value.Value, 0, 6));
    }
}
