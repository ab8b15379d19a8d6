using System.Windows;
using System.Windows.Controls;
using NortaRo.App.Views;

namespace NortaRo.App.Questions.Bodies;

/// <summary>The note shown when the question has no typed settings to edit.</summary>
internal static class MissingSpec
{
    public static FrameworkElement Note()
    {
        // Shown in place of the form so the author is sent to choose the type again rather than
        // editing an empty spec.
        return FormControls.Caption("This question has no type settings. Use Question > Edit Question to choose its type again.", wrap: true);
    }
}
