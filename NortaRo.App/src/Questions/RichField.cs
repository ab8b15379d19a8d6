namespace NortaRo.App.Questions;

/// <summary>A rich text field (stem, choice, feedback, distractor) edited at form scale
/// against the slide's theme.</summary>
public sealed class RichField
{
    /// <summary>The scale form text is shown at, relative to its design size.</summary>
    public const double FormScale = 0.6;

    /// <summary>
    /// The unedited text is kept so Read can carry over whatever the flow document does not hold.
    /// </summary>
    readonly Core.Model.RichText _original;
    readonly Core.Model.Theme _theme;

    /// <summary>The text lays out against the slide's resolved theme and is shown at
    /// <see cref="FormScale"/>.</summary>
    public RichField(Core.Model.RichText text, Core.Model.Project project, Core.Model.Slide slide,
        string automationName, bool spellCheck)
    {
        _original = text;
        // The theme is resolved once and used for both directions, so Read converts against the
        // same theme the box was filled with.
        _theme = Core.Theming.ThemeView.ForSlide(project, slide);
        Box = new System.Windows.Controls.RichTextBox
        {
            Document = Wpf.Editing.RichTextFlow.ToFlowDocument(text, fontScale: FormScale,
                theme: _theme),
            AcceptsReturn = true,
            MinHeight = 70,
            Padding = new System.Windows.Thickness(6, 4, 6, 4),
            VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
        };
        // Zero page padding keeps the visible text inset to the box's own Padding alone.
        Box.Document.PagePadding = new System.Windows.Thickness(0);
        System.Windows.Controls.SpellCheck.SetIsEnabled(Box, spellCheck);
        System.Windows.Automation.AutomationProperties.SetName(Box, automationName);
    }

    public System.Windows.Controls.RichTextBox Box { get; }

    /// <summary>The field's text converted back from form scale.</summary>
    public Core.Model.RichText Read()
    {
        // Reading with the same scale and theme as the constructor turns form-scale sizes back
        // into design sizes, so 12pt text read at 0.6 comes back as 12pt.
        return Wpf.Editing.RichTextFlow.FromFlowDocument(Box.Document, _original,
            fontScale: FormScale, theme: _theme);
    }
}
