using System.ComponentModel;
using System.Windows;
using NortaRo.App.ViewModels;
using NortaRo.Core.Model;

namespace NortaRo.App.Questions;

/// <summary>
/// Lets a question body take over the canvas selection once, to pick up one
/// slide object, then hand the editing over to it again.
///
/// The form view is left while the pick waits. Afterwards, whether an object
/// was accepted or not, the question is selected again and the form view is
/// restored, as long as the document is still on the same slide.
/// </summary>
public static class ObjectPick
{
    private static Pending? _pending;

    /// <summary>What the canvas should say while a pick is waiting, or null when none is.</summary>
    public static string? Prompt => _pending?.Prompt;

    /// <summary>
    /// Starts a pick on the document's current slide. The next selection of
    /// an object ends the pick; if it passes <paramref name="accepts"/> it is
    /// handed to <paramref name="apply"/>. Returns false when the document has
    /// no slide to pick from.
    /// </summary>
    public static bool Begin(
        DocumentViewModel doc,
        QuizQuestionObject question,
        string? prompt,
        Func<SlideObject, bool> accepts,
        Action<SlideObject> apply)
    {
        // Only one pick can be pending at a time; starting a new one ends the previous one without
        // a result.
        Cancel();
        Slide? slide = doc.CurrentSlide;
        if (slide is null) return false;

        var pick = new Pending(doc, question, slide, prompt, accepts, apply);
        // The form view is left before the handlers are attached, so this change cannot end the
        // new pick straight away.
        doc.IsFormView = false;
        doc.Selection.Clear();
        // _pending is set before the handlers are attached, because Finish acts only while
        // _pending is this pick.
        _pending = pick;
        doc.Selection.Changed += pick.OnChanged;
        doc.PropertyChanged += pick.OnDocChanged;
        return true;
    }

    /// <summary>Cancels a pending pick and restores the form's own selection, if there is one.</summary>
    public static void Cancel() => _pending?.Finish(null);

    private sealed class Pending(
        DocumentViewModel doc,
        QuizQuestionObject question,
        Slide slide,
        string? prompt,
        Func<SlideObject, bool> accepts,
        Action<SlideObject> apply)
    {
        public string? Prompt { get; } = prompt;

        public void OnChanged(object? sender, EventArgs e)
        {
            // Moving to a different slide ends the pick without a result.
            if (!ReferenceEquals(doc.CurrentSlide, slide))
            {
                Finish(null);
                return;
            }

            SlideObject? picked = doc.Selection.Primary;
            // A selection that is cleared or has no primary object keeps the pick waiting.
            if (picked is null) return;

            // Selecting the question itself, or an object the caller does not
            // accept, ends the pick without a result.
            Finish(!ReferenceEquals(picked, question) && accepts(picked) ? picked : null);
        }

        public void OnDocChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName is nameof(DocumentViewModel.CurrentSlide)
                || (e.PropertyName == nameof(DocumentViewModel.IsFormView) && doc.IsFormView))
                Finish(null);
        }

        public void Finish(SlideObject? picked)
        {
            // Finish can run from several handlers or from Cancel; only the first call for the
            // current pick does anything.
            if (!ReferenceEquals(_pending, this)) return;

            doc.Selection.Changed -= OnChanged;
            doc.PropertyChanged -= OnDocChanged;
            // Cleared before apply runs, so selection changes made by apply or by the reselect
            // below are not taken as a new pick.
            _pending = null;

            if (picked is not null) apply(picked);

            // Back on the same slide, the question is selected again and the
            // form view returns.
            if (ReferenceEquals(doc.CurrentSlide, slide))
            {
                doc.Selection.Select(question);
                doc.IsFormView = true;
            }
        }
    }
}
