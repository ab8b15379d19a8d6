/*
 * Shows a modal picker bound to a ScreenshotViewModel: Show loads the view model, then blocks in
 * ShowDialog until the view model's Finished event closes the window. Double-clicking inserts
 * through the view model's command.
 */
using System;
using System.Windows;
using System.Windows.Input;
using NortaRo.App.ViewModels.Recording;

namespace NortaRo.App.Views;

/// <summary>A window / screenshot picker.</summary>
public partial class ScreenshotWindow : Window
{
    private readonly ScreenshotViewModel _vm;

    public ScreenshotWindow(ScreenshotViewModel vm)
    {
        _vm = vm;
        DataContext = vm;
        InitializeComponent();
        vm.Finished += OnFinished;
        // Detach on close so a later Finished raise never reaches this closed window.
        Closed += (_, _) => vm.Finished -= OnFinished;
    }

    /// <summary>Load and show, blocking until the window is closed.</summary>
    public static void Show(Window owner, ScreenshotViewModel vm)
    {
        vm.Load();
        var window = new ScreenshotWindow(vm) { Owner = owner };
        window.ShowDialog();
    }

    private void OnFinished(object? sender, EventArgs e) => Close();

    private void OnWindowDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // The CanExecute check stops a double-click from inserting when nothing can be inserted.
        if (_vm.InsertCommand.CanExecute(null))
            _vm.InsertCommand.Execute(null);
    }
}
