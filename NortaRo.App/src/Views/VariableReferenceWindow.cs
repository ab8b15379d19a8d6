using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using NortaRo.App.ViewModels;

namespace NortaRo.App.Views;

/// <summary>
/// Picker for inserting a variable reference: search-filtered list and a format list (value
/// formatting at render time). The choices are computed by the caller from the project's
/// variables; OK inserts the filled-in reference.
/// </summary>
public sealed class VariableReferenceWindow : Window
{
    private readonly IReadOnlyList<VariableReferenceChoice> _all;
    private readonly TextBox _search;
    private readonly CheckBox _builtIns;
    private readonly ListBox _list;
    private readonly ComboBox _format;
    private readonly TextBlock _sample;
    private readonly string? _language;

    public VariableReferenceWindow(IReadOnlyList<VariableReferenceChoice> choices, string? language = null)
    {
        _search = new TextBox { Margin = new Thickness(0, 0, 0, 6) };
        _builtIns = new CheckBox
        {
            Content = "Show built-in variables", IsChecked = true, Margin = new Thickness(0, 6, 0, 0),
        };
        _list = new ListBox { Width = 380, Height = 300, DisplayMemberPath = "Display" };
        _format = new ComboBox { Width = 300, DisplayMemberPath = "Label" };
        _sample = new TextBlock { Margin = new Thickness(0, 4, 0, 0) };
        _all = choices;
        _language = language;
        Title = "Insert Variable Reference";
        SizeToContent = SizeToContent.WidthAndHeight;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        SetResourceReference(BackgroundProperty, "PaneBackgroundBrush");

        // A name that tells a screen reader what the field is for (a placeholder hint is not a
        // label).
        AutomationProperties.SetName(_search, "Search variables");
        AutomationProperties.SetName(_list, "Variables");

        _search.TextChanged += (_, _) => Filter(_search.Text);
        _builtIns.Checked += (_, _) => Filter(_search.Text);
        _builtIns.Unchecked += (_, _) => Filter(_search.Text);
        _list.MouseDoubleClick += (_, _) => Accept();
        _list.SelectionChanged += (_, _) => FillFormats();
        _format.SelectionChanged += (_, _) => UpdateSample();
        AutomationProperties.SetName(_format, "Format");
        _sample.SetResourceReference(TextBlock.ForegroundProperty, "TextSecondaryBrush");
        // Runs after every handler is attached, so filling the list fires SelectionChanged and
        // FillFormats, giving the format box and sample their first state before the window shows.
        Filter("");

        var ok = new Button
            { Content = "OK", IsDefault = true, MinWidth = 80, Margin = new Thickness(0, 0, 8, 0) };
        var cancel = new Button { Content = "Cancel", IsCancel = true, MinWidth = 80 };
        ok.Click += (_, _) => Accept();
        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 12, 0, 0),
        };
        actions.Children.Add(ok);
        actions.Children.Add(cancel);

        var note = new TextBlock
        {
            Text = "The reference shows the variable's value when the slide plays, and updates when it changes.",
            TextWrapping = TextWrapping.Wrap,
            MaxWidth = 380,
            Margin = new Thickness(0, 8, 0, 0),
            Opacity = 0.75,
        };

        var panel = new StackPanel { Margin = new Thickness(16) };
        panel.Children.Add(new TextBlock { Text = "Search", Margin = new Thickness(0, 0, 0, 2) });
        panel.Children.Add(_search);
        panel.Children.Add(_list);
        panel.Children.Add(_builtIns);
        var formatRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 10, 0, 0) };
        var formatIcon = new Image { Width = 16, Height = 16, Margin = new Thickness(0, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center };
        formatIcon.SetResourceReference(Image.SourceProperty, "Icon.VariableFormat");
        formatRow.Children.Add(formatIcon);
        formatRow.Children.Add(new TextBlock { Text = "Format", Width = 68, VerticalAlignment = VerticalAlignment.Center });
        formatRow.Children.Add(_format);
        panel.Children.Add(formatRow);
        panel.Children.Add(_sample);
        panel.Children.Add(note);
        panel.Children.Add(actions);
        Content = panel;
        // Focus goes to the search box once the window is loaded, so typing filters right away.
        Loaded += (_, _) => Keyboard.Focus(_search);
    }

    public string? Result { get; private set; }

    /// <summary>The entries currently shown in the list (after filtering).</summary>
    public IReadOnlyList<VariableReferenceChoice> Shown =>
        _list.Items.OfType<VariableReferenceChoice>().ToList();

    /// <summary>The formats offered for a variable of the given type.</summary>
    public static IReadOnlyList<VariableFormatChoice> FormatChoices(Core.Model.VariableType type)
    {
        if (type == Core.Model.VariableType.Text)
        {
            return [new("As is", "")];
        }
        // codes are value formats (Core.Runtime.VariableFormat)
        VariableFormatChoice[] numbers =
        [
            new("Number, whole (1,235)", "n"),
            new("Number, 1 decimal (1,234.5)", "n1"),
            new("Number, 2 decimals (1,234.50)", "n2"),
            new("Fixed, 2 decimals, no separators (1234.50)", "f2"),
            new("Currency (course language)", "c"),
            new("Currency, whole", "c0"),
            new("Currency, euro", "cEUR"),
            new("Currency, US dollar", "cUSD"),
            new("Currency, pound", "cGBP"),
            new("Percent (75%)", "p"),
            new("Percent, 1 decimal (75.5%)", "p1"),
        ];
        VariableFormatChoice[] dates =
        [
            new("Date, short", "d"),
            new("Date, long", "D"),
        ];
        if (type == Core.Model.VariableType.List)
        {
            return
            [
                new("Items, separated by commas", ""),
                new("Number of items", "count"),
                new("One item per line", "lines"),
                .. numbers.Select(n => n with { Label = "Each item: " + n.Label }),
            ];
        }
        if (type == Core.Model.VariableType.Number)
        {
            // Numbers list their number formats before the dates, while the remaining types list
            // dates first; "As is" stays at the top either way.
            return [new("As is", ""), .. numbers, .. dates];
        }
        return [new("As is", ""), .. dates, .. numbers];
    }

    /// <summary>The format currently selected (a format code, empty for "As is").</summary>
    public string FormatCode =>
        (_format.SelectedItem as VariableFormatChoice)?.Code ?? "";

    /// <summary>The formatted sample of the current choice, for tests and the label below.</summary>
    public string SampleText => _sample.Text;

    /// <summary>Picks the format with the given code in the drop-down.</summary>
    public void ChooseFormat(string code) =>
        _format.SelectedItem = _format.Items.OfType<VariableFormatChoice>().FirstOrDefault(c => c.Code == code);

    /// <summary>Filters the list by a search string (matches the name); for tests and by typing.</summary>
    public void Filter(string text)
    {
        // Clearing the items drops the selection, and the first match is then selected again, so
        // each keystroke resets the pick to the top match.
        _list.Items.Clear();
        string query = (text ?? "").Trim();
        // Built-ins are hidden only when the box is unchecked; the search is a case-insensitive
        // substring of the name, and a blank or all-space query matches every entry.
        foreach (VariableReferenceChoice choice in _all.Where(c =>
                     (_builtIns.IsChecked == true || !c.BuiltIn) &&
                     (query.Length == 0 || c.Name.Contains(query, StringComparison.OrdinalIgnoreCase))))
        {
            _list.Items.Add(choice);
        }
        // With no matches nothing is selected, so OK and Enter do nothing until the query matches
        // again.
        if (_list.Items.Count > 0)
        {
            _list.SelectedIndex = 0;
        }
    }

    /// <summary>Selects the entry with the given variable name (for tests).</summary>
    public void Choose(string name) =>
        _list.SelectedItem = _list.Items.OfType<VariableReferenceChoice>().FirstOrDefault(c => c.Name == name);

    /// <summary>
    /// Offers the formats that make sense for the chosen variable's type and keeps the previous
    /// choice where possible.
    /// </summary>
    private void FillFormats()
    {
        // Read before Clear, because clearing drops the selection and FormatCode would then give
        // "".
        string keep = FormatCode;
        _format.Items.Clear();
        // With no selection the type falls back to the enum default, so the format box still gets
        // a list instead of staying empty.
        var type = (_list.SelectedItem as VariableReferenceChoice)?.Type ?? default(Core.Model.VariableType);
        foreach (var choice in FormatChoices(type))
        {
            _format.Items.Add(choice);
        }
        // Keeps the earlier code if the new type offers it too, e.g. "n2" survives a move between
        // two number variables; otherwise the first entry, "As is" or the comma-separated list, is
        // chosen.
        ChooseFormat(keep);
        if (_format.SelectedItem is null)
        {
            _format.SelectedIndex = 0;
        }
        // A type with a single format (text gives only "As is") has nothing to choose, so the box
        // is greyed out.
        _format.IsEnabled = _format.Items.Count > 1;
        UpdateSample();
    }

    /// <summary>Shows the current format applied to a sample value of the chosen variable's type.</summary>
    private void UpdateSample()
    {
        string code = FormatCode;
        // "As is" and the plain list format both use the empty code, so neither has an example to
        // show.
        if (code.Length == 0)
        {
            _sample.Text = "Shows the value as it is stored.";
            return;
        }
        // A sample value of a suited type (text stands in for a text variable only formatted "as
        // is", so it never reaches here).
        var type = (_list.SelectedItem as VariableReferenceChoice)?.Type;
        // Picks a sample that suits the code: item names for count and lines, numeric strings for
        // the per-item number formats, today's date as invariant yyyy-MM-dd text for d and D, and
        // 75.5 for percent codes so they read as 75.5% instead of a huge percentage.
        Core.Model.VarValue sample = type == Core.Model.VariableType.List
            ? Core.Model.VarValue.FromList(
                code is "count" or "lines"
                    ? new[] { "apple", "pear", "kiwi" }
                    : ["1234.5", "75.5"])
            : code is "d" or "D"
                ? Core.Model.VarValue.FromText(DateTime.Today.ToString("yyyy-MM-dd",
                    System.Globalization.CultureInfo.InvariantCulture))
                : Core.Model.VarValue.FromNumber(code[0] == 'p' ? 75.5 : 1234.5);
        _sample.Text =
            $"Example: {Core.Runtime.VariableFormat.Format(sample, code, _language)}" +
            $"   (inserted as %{(_list.SelectedItem as VariableReferenceChoice)?.Name}:{code}%)";
    }

    /// <summary>
    /// Confirms the choice: "Name", or "Name:code" for a formatted reference. Ignores an empty
    /// list (Enter in the search box before anything matches does not close the dialog).
    /// </summary>
    public void Accept()
    {
        if (_list.SelectedItem is not VariableReferenceChoice choice)
        {
            return; // nothing to insert
        }
        // A formatted reference is "Name:code", e.g. "Score:n2"; the "As is" entry gives just the
        // name.
        Result = FormatCode.Length > 0 ? choice.Name + ":" + FormatCode : choice.Name;
        // DialogResult may only be set on a window shown as a dialog, so without a visible window
        // only Result is filled in.
        if (IsVisible)
        {
            DialogResult = true; // tests run without a dialog host
        }
    }

    /// <summary>Opens the picker with these choices; returns the reference, or null on cancel.</summary>
    public static string? Pick(Window owner, IReadOnlyList<VariableReferenceChoice> choices, string? language = null)
    {
        var window = new VariableReferenceWindow(choices, language) { Owner = owner };
        // Result is read only after an OK close; Cancel or the close box gives null even if a
        // result was set.
        return window.ShowDialog() == true ? window.Result : null;
    }
}

/// <summary>
/// A value format for the variable reference picker: a label for the drop-down and the format
/// code ("" = as is).
/// </summary>
public sealed record VariableFormatChoice(string Label, string Code);
