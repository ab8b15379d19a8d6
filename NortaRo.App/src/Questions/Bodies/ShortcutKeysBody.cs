using NortaRo.App.Views;
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using NortaRo.Core.Commands;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;

namespace NortaRo.App.Questions.Bodies;

/// <summary>
/// Perform a Keyboard Shortcut. An entry grid with one column: each accepted shortcut is a row, with a
/// capture box below the list that records a pressed key combination.
/// </summary>
public sealed class ShortcutKeysBody : IQuestionFormBody
{
    /// <summary>The accepted-shortcuts grid is the body.</summary>
    public string Heading(QuizQuestionObject question) => "Enter the accepted shortcuts";

    public QuestionFormCapabilities Capabilities(QuizQuestionObject question) =>
        QuestionFormCapabilities.Basic;

    private const double RecorderWidth = 220;

    public static ShortcutKeysBody Instance { get; } = new();

    public FrameworkElement Build(QuestionFormContext ctx)
    {
        var question = ctx.Question;
        var capture = new TextBox
        {
            IsReadOnly = true, Width = RecorderWidth, HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
            Margin = new Thickness(0, 2, 0, 2),
            ToolTip = "Press a key combination to add it to the list"
        };
        AutomationProperties.SetName(capture, "Record a shortcut");
        capture.PreviewKeyDown += (_, e) =>
        {
            // With Alt held, WPF reports the real key in SystemKey and Key.System in Key.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (key == Key.Tab && Keyboard.Modifiers == ModifierKeys.None)
                return; // a plain Tab still moves the focus on
            // Every other key is swallowed, so shortcuts such as Ctrl+S record here instead of
            // reaching the window. The box is read-only, so nothing is typed into it.
            e.Handled = true;
            string? combo = ShortcutCapture.ToCanonical(key, Keyboard.Modifiers);
            // A bare modifier gives an empty string, which is ignored. The handler also returns on
            // null.
            if (combo is null || combo.Length == 0) return;
            capture.Text = combo;
            // Saved answers are normalized before comparing, so a combination already listed in
            // another spelling is not added twice.
            if (question.AcceptedAnswers.Any(a => ShortcutKeys.Normalize(a) == combo)) return;
            ctx.Run(new InsertItemCommand<string>(question.AcceptedAnswers, combo, -1, "Add accepted shortcut"));
        };
        return BodyParts.Stack(
            BodyParts.Grid(ctx, GridSources.Strings(question.AcceptedAnswers, "Edit accepted shortcut"),
                new EntryGridOptions(["Accepted shortcut"], CorrectMarker.None, false,
                    "Click to type a shortcut, e.g. Ctrl+Shift+S")),
            FormControls.Caption("Or press the keys here to add them (Cmd is the same as Meta):"),
            capture);
    }
}

/// <summary>Turns a key combination into the canonical written form the grader reads, for example
/// "Ctrl+Shift+S". The Windows key (Cmd on a Mac) is written as Meta.</summary>
internal static class ShortcutCapture
{
    /// <summary>The shortcut the pressed combination stands for, or an empty string for a bare modifier
    /// or system key.</summary>
    public static string ToCanonical(Key key, ModifierKeys modifiers)
    {
        string? name = key is Key.None or Key.LeftShift or Key.RightShift or Key.LeftCtrl or Key.RightCtrl
            or Key.LeftAlt or Key.RightAlt or Key.LWin or Key.RWin
            or Key.ImeProcessed or Key.System or Key.DeadCharProcessed
            ? null
            : key switch
            {
                >= Key.D0 and <= Key.D9 => ((int)key - (int)Key.D0).ToString(CultureInfo.InvariantCulture),
                >= Key.NumPad0 and <= Key.NumPad9 => ((int)key - (int)Key.NumPad0).ToString(CultureInfo.InvariantCulture),
                Key.OemPlus => "+", Key.OemMinus => "-", Key.OemComma => ",", Key.OemPeriod => ".",
                Key.Enter => "Enter", Key.Escape => "Escape", Key.Space => "Space", Key.Back => "Backspace",
                Key.Up => "ArrowUp", Key.Down => "ArrowDown", Key.Left => "ArrowLeft", Key.Right => "ArrowRight",
                Key.PageUp => "PageUp", Key.PageDown => "PageDown",
                _ => key.ToString()
            };
        // Modifiers are always written in the order Ctrl, Alt, Shift, Meta, whatever order they
        // were pressed in. Ctrl plus Shift plus S gives "Ctrl+Shift+S".
        return (name is null ? string.Empty
            : (modifiers.HasFlag(ModifierKeys.Control) ? "Ctrl+" : "")
            + (modifiers.HasFlag(ModifierKeys.Alt) ? "Alt+" : "")
            + (modifiers.HasFlag(ModifierKeys.Shift) ? "Shift+" : "")
            + (modifiers.HasFlag(ModifierKeys.Windows) ? "Meta+" : "")) + name;
    }
}
