/*
 * Code-behind for the timeline panel that handles two keys and fills the align-to-cue menu each
 * time the menu opens.
 */
using System.Windows;
using System.Windows.Input;
using NortaRo.App.ViewModels;

namespace NortaRo.App.Views;

/// <summary>Timeline: narration row + voice-cue rows with word waveforms.</summary>
public partial class TimelinePanel
{
    public TimelinePanel() => InitializeComponent();

    // When the timeline holds focus, Delete removes the selection and the
    // spacebar plays / pauses.
    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        // A key counts only when View itself is the original source, so keys typed into a child
        // element pass through. Delete uses the MainViewModel in View.Tag, while Space uses the
        // DocumentViewModel data context.
        if (e.Key == Key.Delete && Keyboard.Modifiers == ModifierKeys.None
            && ReferenceEquals(e.OriginalSource, View)
            && View.Tag is MainViewModel main && main.DeleteSelectionCommand.CanExecute(null))
        {
            main.DeleteSelectionCommand.Execute(null);
            // Handling stops further routing, and the return keeps a handled Delete from reaching
            // the Space check.
            e.Handled = true;
            return;
        }

        if (e.Key != Key.Space || Keyboard.Modifiers != ModifierKeys.None
            || !ReferenceEquals(e.OriginalSource, View)
            || DataContext is not DocumentViewModel doc
            || !doc.PlayPauseTimelineCommand.CanExecute(null)) return;
        doc.PlayPauseTimelineCommand.Execute(null);
        e.Handled = true;
    }

    private void OnTimelineMenuOpened(object sender, RoutedEventArgs e)
    {
        // With no MainViewModel behind the sender, the list is empty and the submenu is disabled.
        var choices = (sender as FrameworkElement)?.DataContext is MainViewModel main
            ? main.TimelineCueChoices : Array.Empty<MainViewModel.TimelineCueChoice>();
        AlignToCueMenu.ItemsSource = choices;
        AlignToCueMenu.IsEnabled = choices.Count > 0;
    }
}
