using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using NortaRo.App.Services;

namespace NortaRo.App.Views;

/// <summary>Diagnostics: the machine and NortaRo details a support request needs, in one
/// scrolling, readable box, and buttons to copy the whole report, open the log folder (the newest
/// log file is within) or open the settings folder.</summary>
public sealed class DiagnosticsWindow : Window
{
    /// <summary>The exact text the window shows and Copy to Clipboard copies.</summary>
    public string ReportText { get; }

    /// <summary>Builds the dialog from the diagnostics <paramref name="items"/>.</summary>
    public DiagnosticsWindow(IReadOnlyList<(string Name, string Value)> items)
    {
        Title = "Diagnostics";
        Width = 640;
        Height = 440;
        MinWidth = 420;
        MinHeight = 300;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        SetResourceReference(BackgroundProperty, "PaneBackgroundBrush");

        // The report is built once and kept, so the copied text always equals the text shown.
        ReportText = DiagnosticsInfo.Text(items);
        TextBox report = new()
        {
            Text = ReportText,
            IsReadOnly = true,
            TextWrapping = TextWrapping.Wrap,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            FontFamily = new FontFamily("Consolas, Courier New"),
            Margin = new Thickness(12, 4, 12, 8),
        };
        AutomationProperties.SetName(report, "Diagnostics details");
        TextBlock note = new()
        {
            Text = "Details of this computer and NortaRo for a support request. Copy them, or attach the newest file from the log folder.",
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(12, 12, 12, 4),
        };

        Button copy = Btn("Copy to Clipboard", () =>
        {
            // A clipboard held by another application is ignored.
            try { Clipboard.SetText(ReportText); }
            catch (COMException) { }
        });
        Button logs = Btn("Open Log Folder", () => OpenFolder(DiagnosticsInfo.LogFolder));
        Button settings = Btn("Open Settings Folder", () => OpenFolder(DiagnosticsInfo.DataFolder));
        // Close is both the cancel and the default button, so Esc and Enter both close the window.
        Button close = new() { Content = "Close", IsCancel = true, IsDefault = true,
            MinWidth = 80, Margin = new Thickness(8, 0, 0, 0) };
        StackPanel buttons = new()
        {
            Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(12, 0, 12, 12),
        };
        foreach (UIElement item in new UIElement[] { copy, logs, settings, close })
        {
            buttons.Children.Add(item);
        }

        // A DockPanel's last child fills the space left over. The note and buttons are docked and
        // added first so the report, added last, takes the rest and scrolls.
        DockPanel panel = new();
        DockPanel.SetDock(note, Dock.Top);
        DockPanel.SetDock(buttons, Dock.Bottom);
        panel.Children.Add(note);
        panel.Children.Add(buttons);
        panel.Children.Add(report);
        Content = panel;
    }

    /// <summary>Opens <paramref name="folder"/> in the shell: the folder is created first when
    /// missing, and the user's blocked process or a missing shell is quietly ignored, the dialog
    /// still offering the other buttons.</summary>
    public static void OpenFolder(string folder)
    {
        try
        {
            // CreateDirectory does nothing for an existing folder. For a missing one it lets
            // Explorer open it instead of failing.
            Directory.CreateDirectory(folder);
            // The path is quoted so a folder whose path has spaces reaches explorer.exe as one
            // argument.
            Process.Start(new ProcessStartInfo("explorer.exe", $"\"{folder}\"") { UseShellExecute = true });
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or Win32Exception)
        {
        }
    }

    static Button Btn(string text, Action click)
    {
        Button button = new() { Content = text, Padding = new Thickness(10, 3, 10, 3),
            Margin = new Thickness(8, 0, 0, 0) };
        button.Click += (_, _) => click();
        return button;
    }
}
