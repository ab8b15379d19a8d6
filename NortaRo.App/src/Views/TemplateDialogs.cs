using System.Windows;
using System.Windows.Controls;
using NortaRo.App.ViewModels;

namespace NortaRo.App.Views;

/// <summary>
/// What the three template dialogs (change template, insert from template, save as template)
/// share: opening one by its kind, their button row and their field labels.
/// </summary>
public static class TemplateDialogs
{
    /// <summary>Opens the dialog for <paramref name="kind"/> ("Change", "Insert" or "Save") over
    /// <paramref name="owner"/>; any other kind opens nothing.</summary>
    public static void Show(Window owner, MainViewModel main, string kind)
    {
        if (kind == "MasterLayout")
        {
            ShowMasterLayout(owner, main.MasterView);
            return;
        }
        Window? dialog = kind switch
        {
            "Change" => new ChangeTemplateWindow(main),
            "Insert" => new InsertFromTemplateWindow(main),
            "Save" => new SaveAsTemplateWindow(main),
            _ => null,
        };
        if (dialog is null) return;
        dialog.Owner = owner;
        dialog.ShowDialog();
    }

    /// <summary>
    /// The right-aligned OK/Cancel row: the primary button runs <paramref name="primary"/> and
    /// closes the dialog when it returns true. The primary button is handed back in the row's
    /// <see cref="FrameworkElement.Tag"/>.
    /// </summary>
    public static FrameworkElement Buttons(Window dialog, string primaryLabel, Func<bool> primary)
    {
        var ok = new Button { Content = primaryLabel, IsDefault = true, MinWidth = 80 };
        ok.Click += (_, _) =>
        {
            if (primary()) dialog.DialogResult = true;
        };
        var cancel = new Button { Content = "Cancel", IsCancel = true, MinWidth = 80, Margin = new Thickness(8, 0, 0, 0) };
        return new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 12, 0, 0),
            Children = { ok, cancel },
            Tag = ok,
        };
    }

    /// <summary>The Master Layout dialog: which placeholders the selected master shows, applied
    /// as one step on OK.</summary>
    private static void ShowMasterLayout(Window owner, NortaRo.App.ViewModels.Design.MasterViewModel view)
    {
        if (!view.CanMasterLayout) return;
        var boxes = NortaRo.App.ViewModels.Design.MasterViewModel.MasterPlaceholderKinds
            .Select(k => new CheckBox { Content = k.ToString(), Tag = k, IsChecked = view.MasterHas(k), Margin = new Thickness(0, 2, 0, 2) })
            .ToList();
        var body = new StackPanel();
        foreach (var box in boxes) body.Children.Add(box);
        if (DialogShell.Run(owner, "Master Layout", body, 320, 340))
            view.SetMasterPlaceholders(boxes.ToDictionary(b => (NortaRo.Core.Model.PlaceholderKind)b.Tag, b => b.IsChecked == true));
    }

    /// <summary>A field caption with <paramref name="top"/> pixels above it.</summary>
    public static TextBlock Label(string text, double top = 0) =>
        new() { Text = text, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, top, 0, 4) };
}
