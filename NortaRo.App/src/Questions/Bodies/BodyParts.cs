/*
 * Small factories shared by the question bodies: an entry grid bound to a grid model built by the
 * context, a sub-heading, and a vertical stack of the given elements in order.
 */
using NortaRo.App.Views;

namespace NortaRo.App.Questions.Bodies;

/// <summary>Shared building blocks for the question form bodies.</summary>
internal static class BodyParts
{
    public static EntryGridView Grid(QuestionFormContext ctx, IEntryGridSource source, EntryGridOptions options)
    {
        // The view receives its data only through DataContext, which ctx.Grid builds from the
        // source and options.
        return new EntryGridView { DataContext = ctx.Grid(source, options) };
    }

    public static System.Windows.Controls.TextBlock SubHeading(string text)
        => FormControls.Heading(text);

    public static System.Windows.Controls.StackPanel Stack(params System.Windows.UIElement[] children)
    {
        var panel = new System.Windows.Controls.StackPanel();
        foreach (var child in children)
        {
            panel.Children.Add(child);
        }
        return panel;
    }
}
