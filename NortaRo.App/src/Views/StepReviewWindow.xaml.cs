using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using NortaRo.App.ViewModels.Recording;
using NortaRo.Core.Media.Recording;
using NortaRo.Core.Templates;

namespace NortaRo.App.Views;

/// <summary>
/// Dialog that reviews and tidies recorded steps before they become slides.
/// Returns <see cref="DialogResult"/> = true with <see cref="Result"/> set to
/// the tidied steps when the user confirms; false when cancelled.
/// </summary>
public partial class StepReviewWindow : Window
{
    private readonly StepReviewViewModel _vm;

    public StepReviewWindow(IReadOnlyList<StepDraft> steps,
        bool editing = false, SimulationScoring? scoring = null)
    {
        InitializeComponent();
        if (editing)
        {
            Title = "Edit Steps";
            InsertButton.Content = "Apply";
            IntroText.Text = "Reorder, delete, merge and re-caption the steps of these "
                + "step-by-step slides. The slides change in place (one undo step); your "
                + "own edits on them stay.";
        }
        _vm = new StepReviewViewModel(steps, scoring);
        DataContext = _vm;
        // Setting DialogResult closes the dialog: true when inserting, false otherwise.
        _vm.Closed += (_, insert) => DialogResult = insert;
        // The list takes focus on load, so the shortcuts work without a click first.
        Loaded += (_, _) => StepList.Focus();
    }

    /// <summary>The tidied steps, available after the dialog returns true.</summary>
    public IReadOnlyList<StepDraft>? Result => DialogResult == true ? _vm.Steps : null;

    /// <summary>The underlying ViewModel, exposed so callers and tests can
    /// pre-select a step before showing the dialog.</summary>
    public StepReviewViewModel ViewModel => _vm;

    /// <summary>Keyboard shortcuts for the relay commands. Alt+Up/Alt+Down get
    /// swallowed to System key events, so Key.System is checked as well.</summary>
    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        // While a caption TextBox has focus, Delete and Ctrl+Z stay with the text editing.
        bool textFocus = Keyboard.FocusedElement is System.Windows.Controls.TextBox;
        // This is an exact match, so Alt+Shift+Up does not trigger a move.
        bool alt = Keyboard.Modifiers == ModifierKeys.Alt;
        // Alt combinations arrive as Key.System with the real key in SystemKey.
        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        System.Windows.Input.ICommand? command = key switch
        {
            Key.Up when alt => _vm.MoveUpCommand,
            Key.Down when alt => _vm.MoveDownCommand,
            Key.Delete when !alt && !textFocus => _vm.DeleteCommand,
            Key.Z when !textFocus && Keyboard.Modifiers == ModifierKeys.Control => _vm.UndoCommand,
            _ => null,
        };
        if (command == null) return;
        if (command.CanExecute(null)) command.Execute(null);
        // The key is marked handled even when the command can't execute, so Alt+Up/Down never
        // falls through to the list's own navigation.
        e.Handled = true;
    }
}
