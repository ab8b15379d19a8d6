using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;

namespace NortaRo.App.ViewModels;

/// <summary>One editable line of the menu editor.</summary>
public sealed class MenuEditorRow : ObservableObject
{
    private readonly MenuEditorViewModel _owner;
    private string _title;
    private int _level;

    internal MenuEditorRow(
        MenuEditorViewModel owner,
        string? slideId,
        string? sceneId,
        string defaultTitle,
        string title,
        int level)
    {
        _owner = owner;
        SlideId = slideId;
        SceneId = sceneId;
        DefaultTitle = defaultTitle;
        _title = title;
        _level = level;
    }

    public string? SlideId { get; }
    public string? SceneId { get; }

    /// <summary>The title the entry falls back to when left blank.</summary>
    public string DefaultTitle { get; }

    /// <summary>
    /// Entries with no slide are headings; a scene id then only picks the heading's label.
    /// </summary>
    public bool IsHeading => SlideId == null;
    public string KindText => IsHeading ? SceneId == null ? "Heading" : "Scene heading" : "Slide";
    public string Icon => IsHeading ? "Icon.Scene" : "Icon.Slide";

    /// <summary>The entry's title; a blank value falls back to the default title.</summary>
    public string Title
    {
        get => _title;
        set
        {
            // A blank entry reverts to the default title and other text is stored trimmed, so
            // stored titles never carry surrounding spaces.
            var next = string.IsNullOrWhiteSpace(value) ? DefaultTitle : value.Trim();
            if (SetProperty(ref _title, next))
            {
                OnPropertyChanged(nameof(IsRenamed));
                // The owner is told only when the stored title actually changes.
                _owner.Changed();
            }
            else if (value != next)
            {
                OnPropertyChanged(nameof(Title));
            }
        }
    }

    /// <summary>Whether the title differs from the default.</summary>
    public bool IsRenamed => _title != DefaultTitle;

    /// <summary>Nesting depth of the entry; sets the indent.</summary>
    public int Level
    {
        get => _level;
        internal set
        {
            if (SetProperty(ref _level, value))
            {
                OnPropertyChanged(nameof(Indent));
            }
        }
    }

    /// <summary>
    /// Each level indents by 22 units.
    /// </summary>
    public Thickness Indent => new(Level * 22, 0, 0, 0);
}
