using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using NortaRo.Core.Commands;

namespace NortaRo.App.Questions;

/// <summary>
/// Dialog for editing an outcome's feedback text. When the outcome has a
/// feedback box with rich text, that text is edited in a <see cref="RichField"/>
/// with bold, italic and underline buttons.
/// </summary>
public partial class OutcomeDialog : Window
{
    private readonly RichField? _field;

    private OutcomeDialog(OutcomeDialogViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;

        // The rich editor is only used when there is a feedback box with text.
        if (vm.FeedbackBox?.Text is { } rich)
        {
            _field = new RichField(rich, vm.Project, vm.Slide, "Feedback text", true);
            EditorHost.Content = _field.Box;

            BoldButton.Click += (_, _) => EditingCommands.ToggleBold.Execute(null, _field.Box);
            ItalicButton.Click += (_, _) => EditingCommands.ToggleItalic.Execute(null, _field.Box);
            UnderlineButton.Click += (_, _) => EditingCommands.ToggleUnderline.Execute(null, _field.Box);
        }

        OkButton.Click += (_, _) =>
        {
            // The rich text is read back only on OK; closing the window in any other way leaves
            // EditedRichText unchanged.
            if (_field is not null) vm.EditedRichText = _field.Read();
            DialogResult = true;
        };

        // Focus goes to the rich editor when it exists, otherwise to the plain text box.
        Loaded += (_, _) => (_field?.Box as UIElement ?? PlainEditor).Focus();
    }

    /// <summary>
    /// Shows the dialog modally. Returns true when it was closed with OK.
    /// </summary>
    public static bool Show(Window? owner, OutcomeDialogViewModel vm)
        => new OutcomeDialog(vm) { Owner = owner }.ShowDialog() == true;
}
