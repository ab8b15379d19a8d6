using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using NortaRo.App.ViewModels;

namespace NortaRo.App.Views;

/// <summary>The rehearsal bar: the running clock, the next object to time, Next and Finish.</summary>
public static class RehearseTimingsWindow
{
    /// <summary>Runs the rehearsal modally until it finishes or the window is closed.</summary>
    public static void Run(Window owner, RehearseTimingsViewModel vm)
    {
        var elapsed = new TextBlock { FontSize = 20, Margin = new Thickness(0, 0, 0, 6) };
        elapsed.SetBinding(TextBlock.TextProperty, new Binding(nameof(RehearseTimingsViewModel.ElapsedText)));
        var next = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 10) };
        next.SetBinding(TextBlock.TextProperty, new Binding(nameof(RehearseTimingsViewModel.NextText)));
        var nextButton = new Button { Content = "Next", Command = vm.NextCommand, IsDefault = true, MinWidth = 90, Margin = new Thickness(0, 0, 8, 0) };
        var finish = new Button { Content = "Finish", Command = vm.FinishCommand, MinWidth = 90 };
        var window = new Window
        {
            Title = "Rehearse Timings", Owner = owner, DataContext = vm, SizeToContent = SizeToContent.WidthAndHeight,
            ResizeMode = ResizeMode.NoResize, ShowInTaskbar = false, WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Content = new StackPanel
            {
                Margin = new Thickness(16), MinWidth = 320,
                Children = { elapsed, next, new StackPanel { Orientation = Orientation.Horizontal, Children = { nextButton, finish } } },
            },
        };
        window.SetResourceReference(Control.BackgroundProperty, "PaneBackgroundBrush");
        var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
        timer.Tick += (_, _) => vm.Tick();
        void OnFinished(object? s, EventArgs e) => window.Close();
        vm.Finished += OnFinished;
        window.Closed += (_, _) => { timer.Stop(); vm.Finished -= OnFinished; };
        timer.Start();
        window.ShowDialog();
    }
}
