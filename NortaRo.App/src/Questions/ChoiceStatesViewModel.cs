using System.Collections.ObjectModel;
using NortaRo.App.ViewModels;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace NortaRo.App.Questions;

/// <summary>
/// Edits the display states of the choice the editor's cursor is in, through
/// <see cref="ChoiceStateCommands"/> and the document's undo history.
///
/// A row is one state the choice has. The colour fields offer a suggestion
/// list: the theme's own <c>@token</c> names, then common colours.
/// </summary>
public sealed partial class ChoiceStatesViewModel : ObservableObject
{
    /// <summary>Offered in the colour fields' dropdown: the theme's own tokens, then the common named colours.</summary>
    public static IReadOnlyList<string> ColorSuggestions { get; } =
    [
        "",
        "@accent1", "@accent2", "@accent3", "@accent4", "@accent5", "@accent6",
        "@text", "@background",
        "#FFFFFF", "#000000", "#DCFCE7", "#FEE2E2", "#E0F2FE",
    ];

    private readonly DocumentViewModel _doc;

    /// <summary>The states of the selected choice.</summary>
    public ObservableCollection<ChoiceStateRowViewModel> Rows { get; } = [];

    /// <summary>
    /// Both subscriptions keep the rows in line with the cursor and with undo and redo; they live
    /// as long as the document does.
    /// </summary>
    public ChoiceStatesViewModel(DocumentViewModel doc)
    {
        _doc = doc;
        doc.Selection.Changed += (_, _) => Refresh();
        doc.ModelChanged += (_, _) => Refresh();
        Refresh();
    }

    /// <summary>The choice whose states are shown, when the cursor is on one.</summary>
    public QuizChoice? Choice => _doc.Selection.SubItem as QuizChoice;

    /// <summary>The question <see cref="Choice"/> belongs to.</summary>
    public QuizQuestionObject? Question => _doc.Selection.Primary as QuizQuestionObject;

    /// <summary>True when there is a choice to show states for.</summary>
    public bool HasChoice => Choice is not null && Question is not null;

    /// <summary>The panel's heading — which choice the states below belong to.</summary>
    public string Header =>
        Choice is { } choice && Question is { } question
            ? $"States of choice {ChoiceLetters.For(System.Math.Max(0, question.Choices.IndexOf(choice)))}: {choice.Text}"
            : string.Empty;

    /// <summary>Rebuilds <see cref="Rows"/> from the selected choice.</summary>
    public void Refresh()
    {
        // Rows are rebuilt, not patched, so each row reads its style fresh from the model rather
        // than caching it.
        Rows.Clear();
        if (Choice is { } choice && HasChoice)
        {
            foreach (var name in ChoiceStates.NamesOf(choice))
            {
                Rows.Add(new ChoiceStateRowViewModel(this, choice, name));
            }
        }

        OnPropertyChanged(nameof(Choice));
        OnPropertyChanged(nameof(HasChoice));
        OnPropertyChanged(nameof(Header));
    }

    /// <summary>Applies a command through the document's undo history.</summary>
    internal void Execute(NortaRo.Core.Commands.IModelCommand? command)
    {
        if (command is not null)
        {
            _doc.Execute(command);
        }
    }

    [RelayCommand]
    private void AddState()
    {
        // Returns when there is no choice or the prompt is cancelled; only a name given in the
        // prompt becomes a command.
        if (Choice is not { } choice ||
            _doc.Dialogs.Prompt("Name of the new state", "Custom", "Add choice state") is not { } name)
        {
            return;
        }

        Execute(ChoiceStateCommands.AddCustom(choice, name));
    }
}

/// <summary>
/// One state of one choice. Blanking a colour field stops that colour from
/// being overridden.
/// </summary>
public sealed partial class ChoiceStateRowViewModel : ObservableObject
{
    private readonly ChoiceStatesViewModel _owner;
    private readonly QuizChoice _choice;

    internal ChoiceStateRowViewModel(ChoiceStatesViewModel owner, QuizChoice choice, string name)
    {
        _owner = owner;
        _choice = choice;
        Name = name;
    }

    /// <summary>The state's name.</summary>
    public string Name { get; }

    /// <summary>True unless the name is one of the built-in states.</summary>
    public bool IsCustom => ChoiceStates.BuiltIn.Contains(Name, System.StringComparer.OrdinalIgnoreCase) is false;

    /// <summary>
    /// Looked up on every read, so the getters reflect undo and redo without the row being rebuilt.
    /// </summary>
    private ChoiceStateStyle? Style => ChoiceStates.Find(_choice, Name);

    public string Fill
    {
        get => Style?.Fill ?? string.Empty;
        set => Set(nameof(Fill), value);
    }

    public string TextColor
    {
        get => Style?.TextColor ?? string.Empty;
        set => Set(nameof(TextColor), value);
    }

    public string BorderColor
    {
        get => Style?.BorderColor ?? string.Empty;
        set => Set(nameof(BorderColor), value);
    }

    public bool? Bold
    {
        get => Style?.Bold;
        // An equal value sends nothing, so setting the checkbox to its current state adds no undo
        // step.
        set { if (value != Style?.Bold) { _owner.Execute(ChoiceStateCommands.Set(_choice, Name, nameof(ChoiceStateStyle.Bold), value)); } }
    }

    /// <summary>
    /// Applies a colour field's text. A blank value is sent as null. Only a
    /// change is sent, so merely focusing a field does not add an undo step.
    /// </summary>
    private void Set(string property, string value)
    {
        // Whitespace-only input counts as blank, and other text is trimmed, so " #FFF " and "#FFF"
        // compare equal.
        string? normalized = string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        // Reads the current value by property name, so the one method serves Fill, TextColor and
        // BorderColor alike.
        string? current = Style is { } style
            ? (string?)typeof(ChoiceStateStyle).GetProperty(property)!.GetValue(style)
            : null;
        if (normalized == current)
        {
            return;
        }

        _owner.Execute(ChoiceStateCommands.Set(_choice, Name, property, normalized));
    }

    [RelayCommand]
    private void Reset() => _owner.Execute(ChoiceStateCommands.Reset(_choice, Name));
}
