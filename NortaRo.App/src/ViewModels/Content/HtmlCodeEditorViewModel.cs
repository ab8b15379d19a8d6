using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using NortaRo.Core.Interactions;

namespace NortaRo.App.ViewModels.Content;

/// <summary>
/// The ViewModel behind the HTML code editor dialog.
/// </summary>
/// <remarks>
/// The dialog edits the code and the title of an HTML code object, either a new one or one
/// that is already on the slide. <see cref="BuildDocument"/> turns the result into the
/// complete document the course will contain.
/// </remarks>
public sealed partial class HtmlCodeEditorViewModel : ObservableObject
{
    /// <summary>The HTML being edited.</summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(Summary), nameof(CanApply), nameof(Problem))][NotifyCanExecuteChangedFor(nameof(ClearCommand))]
    private string _code;

    /// <summary>The page title; empty means "take it from the code, or ask".</summary>
    [ObservableProperty]
    private string _title;

    /// <param name="code">The code to start with; null means none.</param>
    /// <param name="title">The title to start with; null means none.</param>
    /// <param name="isNew">True when the dialog creates a new code object.</param>
    public HtmlCodeEditorViewModel(string code, string title, bool isNew)
    {
        // A null code becomes empty, so Problem, Summary and CanClear never see null.
        _code = code ?? string.Empty;
        _title = title ?? string.Empty;
        IsNew = isNew;
    }

    /// <summary>True when the dialog creates a new code object instead of changing it.</summary>
    public bool IsNew { get; }

    /// <summary>The title of the action button.</summary>
    public string ApplyText => IsNew ? "Insert" : "OK";

    /// <summary>
    /// What the code will show a learner (a fragment, a whole page, or both together).
    /// </summary>
    public string Summary => HtmlCode.Describe(Code);

    /// <summary>Why the code cannot be used yet; empty when it can.</summary>
    public string Problem
    {
        get
        {
            // Whitespace alone counts as no code, so "   " cannot be applied, while Clear stays
            // enabled for it because CanClear looks at the raw length.
            if (Code.Trim().Length == 0)
            {
                return "Write or paste some HTML first.";
            }

            // The limit counts characters, not bytes, and is checked on the untrimmed code, so
            // leading and trailing spaces count towards it.
            if (Code.Length > 2000000)
            {
                return $"The code is longer than {2000000:N0} characters.";
            }

            return string.Empty;
        }
    }

    /// <summary>True when the code can be applied.</summary>
    public bool CanApply => Problem.Length == 0;

    /// <summary>
    /// The title the object will have: the one in the box if there is one, otherwise the
    /// one in the code, otherwise a neutral default.
    /// </summary>
    public string EffectiveTitle
    {
        get
        {
            // A title of spaces counts as empty, so the code's own title or the default is used
            // instead.
            if (!string.IsNullOrWhiteSpace(Title))
            {
                return Title.Trim();
            }

            return HtmlCode.FindTitle(Code) ?? "HTML code";
        }
    }

    /// <summary>
    /// The complete document the course will contain, built from the code and the
    /// effective title.
    /// </summary>
    public string BuildDocument() => HtmlCode.ToDocument(Code, EffectiveTitle);

    /// <summary>Fills the editor with a complete page.</summary>
    [RelayCommand]
    private void UsePageTemplate()
    {
        // The template goes through the same wrapping as BuildDocument, so the page it shows has
        // the shape the course would store.
        string document = HtmlCode.ToDocument(Starter, string.IsNullOrWhiteSpace(Title) ? "My page" : Title.Trim());

        Code = document
            .Replace("<!-- nortaro:fragment -->\n", string.Empty, StringComparison.Ordinal)
            .Replace("<!-- /nortaro:fragment -->\n", string.Empty, StringComparison.Ordinal);
    }

    /// <summary>Fills the editor with a fragment to which the course supplies the rest.</summary>
    [RelayCommand]
    private void UseFragmentTemplate()
        => Code = Starter;

    /// <summary>Removes all of the code.</summary>
    [RelayCommand(CanExecute = nameof(CanClear))]
    private void Clear()
        => Code = string.Empty;

    /// <summary>
    /// Only this method gates ClearCommand, and the Code property raises its can-execute change, so
    /// the button follows every edit.
    /// </summary>
    private bool CanClear() => Code.Length > 0;

    private const string Starter = "<style>\n"
        + "  body { font-family: system-ui, sans-serif; margin: 16px; color: #1f2937; }\n"
        + "  .card { padding: 16px 20px; border-radius: 12px; background: #eef2ff; }\n"
        + "</style>\n"
        + "<div class=\"card\">\n"
        + "  <h2>Hello!</h2>\n"
        + "  <p>Write or paste HTML here: a fragment like this one, or a whole page from &lt;!doctype html&gt; to &lt;/html&gt;.</p>\n"
        + "</div>\n";
}
