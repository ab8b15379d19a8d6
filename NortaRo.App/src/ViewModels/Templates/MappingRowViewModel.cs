using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.Core.Model;
using NortaRo.Core.Templates;

namespace NortaRo.App.ViewModels.Templates;

/// <summary>
/// One layout of the old template and what it corresponds to in the new one, so a template switch
/// reads as pairs rather than as a list of everything in the file.
/// </summary>
public sealed partial class MappingRowViewModel : ObservableObject
{
    private readonly ChangeTemplateViewModel _owner;

    internal MappingRowViewModel(ChangeTemplateViewModel owner, LayoutMapping row)
    {
        _owner = owner;
        Row = row;
        // The field is set directly so that building the row does not mark it as a manual choice.
        _selectedTarget = row.New;
    }

    public LayoutMapping Row { get; }

    public string OldName => (Row.IsFeedback ? "Feedback: " : "") + Row.Old.Name;
    /// <summary>
    /// Feedback rows count layers, not slides; only slide rows get a singular form.
    /// </summary>
    public string Count => Row.IsFeedback ? $"{Row.SlideCount} layer(s)"
                         : Row.SlideCount == 1 ? "1 slide" : $"{Row.SlideCount} slides";
    public string Method => Row.Method switch
    {
        MapMethod.TypeKey => "same type",
        MapMethod.Name => "same name",
        MapMethod.RoleFit => "best fit for its role",
        MapMethod.RoleDefault => "default for its role",
        MapMethod.Manual => "your choice",
        _ => "no match",
    };

    /// <summary>The layouts a slide could be changed to — its own template's — or, for feedback, the
    /// new one's feedback layouts.</summary>
    public IReadOnlyList<SlideLayout> Targets =>
        Row.IsFeedback ? _owner.Design.Feedback?.Layouts.ToList() ?? [] : _owner.Design.Content.Layouts.ToList();

    [ObservableProperty] private SlideLayout? _selectedTarget;

    partial void OnSelectedTargetChanged(SlideLayout? value)
    {
        Row.New = value;
        // Clearing the choice marks the row unmapped rather than manual.
        Row.Method = value is null ? MapMethod.Unmapped : MapMethod.Manual;
        OnPropertyChanged(nameof(Method));
        // rebuildRows is false so the recompute keeps the rows and does not overwrite the choice
        // the user has just made.
        _owner.Recompute(rebuildRows: false);
    }
}
