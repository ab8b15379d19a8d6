using System.Windows;
using System.Windows.Controls;
using NortaRo.App.ViewModels;
using NortaRo.Core.Localization;

namespace NortaRo.App.Views;

/// <summary>Picks a language to translate the course into, and its reading direction.</summary>
public static class AddLanguageWindow
{
    /// <summary>The picked language; null when cancelled. Languages in <paramref name="existing"/> are not offered.</summary>
    public static LanguagePick? Pick(IReadOnlyCollection<string> existing)
    {
        if (Application.Current?.MainWindow is not { } owner) return null;
        var search = new TextBox { Margin = new Thickness(0, 0, 0, 6) };
        System.Windows.Automation.AutomationProperties.SetName(search, "Search languages");
        var list = new ListBox { Height = 280, DisplayMemberPath = nameof(LanguageChoice.Label) };
        void Fill() => list.ItemsSource = LanguageCatalog.Search(search.Text)
            .Where(c => !existing.Contains(c.Code, StringComparer.OrdinalIgnoreCase)).ToList();
        search.TextChanged += (_, _) => Fill();
        Fill();
        var rtl = new CheckBox { Content = "Right-to-left", Margin = new Thickness(0, 6, 0, 0) };
        list.SelectionChanged += (_, _) => rtl.IsChecked = list.SelectedItem is LanguageChoice { IsRightToLeft: true };
        var body = new StackPanel { Children = { search, list, rtl } };
        if (!DialogShell.Run(owner, "Add Language", body, 420, 460, accept: () => list.SelectedItem is LanguageChoice, okText: "Add")) return null;
        var choice = (LanguageChoice)list.SelectedItem;
        return new LanguagePick(choice.Code, rtl.IsChecked == true ? LanguageDirection.RightToLeft : LanguageDirection.LeftToRight);
    }
}
