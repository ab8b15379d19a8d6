/*
 * Hosts a code-built editor for one course theme around a ThemeEditorViewModel, which owns the
 * draft and the row collections. The tabs of editable rows come from two XAML row templates that
 * the constructor parses once. BuildTabs rebuilds every tab from the view model whenever the
 * advanced checkbox or Reset changes what should be shown, and it keeps the selected tab by
 * matching its header text. A right-hand column shows light, dark and high-contrast thumbnails and
 * the view model's warnings, and Redraw refreshes them on load, on Reset and on each DraftChanged.
 * Save and Save as New close the dialog with a true result only when the commit to the document
 * succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NortaRo.App.ViewModels;
using NortaRo.App.ViewModels.Design;
using NortaRo.Core.Theming;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using NortaRo.App.Services;

namespace NortaRo.App.Views;

/// <summary>
/// The advanced theme editor. The everyday work is in the Project Style ribbon tab; this is
/// where the fine-grained token roles live.
/// </summary>
public sealed class ThemeEditorWindow : Window
{
    /// <summary>
    /// A plain two-way binding per row with a live swatch: works for tokens and roles alike.
    /// </summary>
    private const string RowTemplateXaml =
        "<DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>" +
        "<Grid Margin='0,2'><Grid.ColumnDefinitions>" +
        "<ColumnDefinition Width='170'/><ColumnDefinition Width='220'/><ColumnDefinition Width='26'/><ColumnDefinition Width='*'/>" +
        "</Grid.ColumnDefinitions>" +
        "<TextBlock Text='{Binding Label}' ToolTip='{Binding Hint}' VerticalAlignment='Center' TextTrimming='CharacterEllipsis'/>" +
        "<TextBox Grid.Column='1' Text='{Binding Value, UpdateSourceTrigger=PropertyChanged}' ToolTip='{Binding Hint}' Margin='0,0,6,0'/>" +
        "<Border Grid.Column='2' Width='20' Height='20' BorderBrush='Gray' BorderThickness='1'" +
        " Background='{Binding SwatchBrush}' VerticalAlignment='Center'/>" +
        "<StackPanel Grid.Column='3' Margin='8,0,0,0' VerticalAlignment='Center'>" +
        "<TextBlock Text='{Binding Info2}' Opacity='0.8' FontSize='11'/>" +
        "<TextBlock Text='{Binding Error}' Foreground='#C62828' FontSize='11'/></StackPanel>" +
        "</Grid></DataTemplate>";

    /// <summary>The everyday colour row: a colour picker per palette entry.</summary>
    private const string ColorRowTemplateXaml =
        "<DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'" +
        " xmlns:wpf='clr-namespace:NortaRo.Wpf.Controls;assembly=NortaRo.Wpf'>" +
        "<Grid Margin='0,3'><Grid.ColumnDefinitions>" +
        "<ColumnDefinition Width='190'/><ColumnDefinition Width='150'/><ColumnDefinition Width='*'/>" +
        "</Grid.ColumnDefinitions>" +
        "<TextBlock Text='{Binding Label}' ToolTip='{Binding Hint}' VerticalAlignment='Center' TextTrimming='CharacterEllipsis'/>" +
        "<wpf:ColorPicker Grid.Column='1' SelectedColor='{Binding Value, Mode=TwoWay}' AllowNone='False' AllowAlpha='False'" +
        " AutomationProperties.Name='{Binding Label}' ToolTip='{Binding Label}'/>" +
        "<StackPanel Grid.Column='2' Margin='10,0,0,0' VerticalAlignment='Center'>" +
        "<TextBlock Text='{Binding Info2}' Opacity='0.8' FontSize='11'/>" +
        "<TextBlock Text='{Binding Error}' Foreground='#C62828' FontSize='11'/></StackPanel>" +
        "</Grid></DataTemplate>";

    /// <summary>
    /// Created from the document's project and the theme; every row binds to its collections and
    /// every preview renders its Draft.
    /// </summary>
    private readonly ThemeEditorViewModel _vm;
    private readonly DocumentViewModel _doc;
    private readonly IDialogService _dialogs;
    /// <summary>
    /// The three images are shown at 200 by 112, about half of the 400 by 225 thumbnails that
    /// Redraw renders, so each one appears downscaled.
    /// </summary>
    private readonly Image _light = new() { Width = 200, Height = 112, Margin = new(0, 0, 0, 6) };
    private readonly Image _dark = new() { Width = 200, Height = 112, Margin = new(0, 0, 0, 6) };
    private readonly Image _hc = new() { Width = 200, Height = 112, Margin = new(0, 0, 0, 6) };
    private readonly TabControl _tabs;
    private readonly CheckBox _advanced;
    private readonly DataTemplate _template;
    private readonly DataTemplate _colorTemplate;
    /// <summary>
    /// These are the captioned wrappers around _dark and _hc, kept so BuildTabs can collapse the
    /// whole caption and image together in the everyday view.
    /// </summary>
    private readonly FrameworkElement _darkPreview, _hcPreview;

    public bool ShowAdvanced
    {
        // IsChecked is a nullable bool, so an indeterminate checkbox counts as not advanced.
        get => _advanced.IsChecked == true;
        // Setting IsChecked from code does not raise Click, so the setter must call BuildTabs
        // itself to rebuild the tabs.
        set { _advanced.IsChecked = value; BuildTabs(); }
    }

    /// <summary>The visible tab headers, for self-tests of in-dialog filtering.</summary>
    public IReadOnlyList<string> TabHeaders => _tabs.Items.OfType<TabItem>()
        .Select(t => t.Header?.ToString() ?? "").ToList();

    public ThemeEditorWindow(DocumentViewModel doc, NortaRo.Core.Theming.CourseTheme theme, IDialogService dialogs)
    {
        _doc = doc;
        _dialogs = dialogs;
        _vm = new ThemeEditorViewModel(doc.Project, theme);
        Title = "Advanced Theme Editor - " + theme.Name;
        Width = 1020;
        Height = 720;
        MinWidth = 800;
        MinHeight = 520;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        SetResourceReference(BackgroundProperty, "PaneBackgroundBrush");
        SetResourceReference(ForegroundProperty, "TextPrimaryBrush");
        AutomationProperties.SetName(this, "Advanced Theme Editor");

        // Both templates are parsed once and shared by every rebuild; the colour template resolves
        // its picker from the NortaRo.Wpf assembly at parse time.
        _template = (DataTemplate)XamlReader.Parse(RowTemplateXaml);
        _colorTemplate = (DataTemplate)XamlReader.Parse(ColorRowTemplateXaml);

        _tabs = new TabControl { Margin = new(8) };
        _advanced = new CheckBox
        {
            Content = "Show advanced options", VerticalAlignment = VerticalAlignment.Center,
            Margin = new(8, 0, 0, 0),
            ToolTip = "Shows the settings most authors never need: color roles, fonts for other alphabets and the size scale, " +
                      "fill tints, text styles, player and quiz colors, spacing tokens, and the dark and high-contrast previews"
        };
        AutomationProperties.SetName(_advanced, "Show advanced options");
        // Click fires only on user toggles; programmatic changes go through the ShowAdvanced
        // setter instead.
        _advanced.Click += (_, _) => BuildTabs();   // rebuilds, preserving the selected tab
        var tabs = _tabs;

        // The preview column: light first, then one per alternate scheme.
        var previews = new StackPanel { Margin = new(8), Width = 220 };
        previews.Children.Add(new TextBlock { Text = "Preview", FontWeight = FontWeights.SemiBold, Margin = new(0, 0, 0, 4) });
        previews.Children.Add(Captioned("Light", _light));
        previews.Children.Add(_darkPreview = Captioned("Dark mode (learner setting)", _dark));
        previews.Children.Add(_hcPreview = Captioned("High contrast (learner setting)", _hc));
        var warningList = new ItemsControl
        {
            ItemsSource = _vm.Warnings,
            ItemTemplate = (DataTemplate)XamlReader.Parse(
                "<DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>" +
                "<TextBlock Text='{Binding}' TextWrapping='Wrap' Margin='0,2' FontSize='11' Foreground='#B26A00'/>" +
                "</DataTemplate>")
        };
        previews.Children.Add(new TextBlock { Text = "Checks", FontWeight = FontWeights.SemiBold, Margin = new(0, 6, 0, 2) });
        previews.Children.Add(warningList);
        // This call must come after _darkPreview and _hcPreview are assigned, because BuildTabs
        // sets their Visibility and would hit null references earlier.
        BuildTabs();

        // Name + the actions.
        var nameBox = new TextBox { Width = 240, VerticalAlignment = VerticalAlignment.Center };
        // PropertyChanged pushes each keystroke into _vm.Name, so Save commits the typed name and
        // the Save as New prompt starts from it without waiting for focus to leave the box.
        nameBox.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding(nameof(_vm.Name)) { Source = _vm, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged });
        AutomationProperties.SetName(nameBox, "Theme name");
        var save = new Button { Content = "Save", Width = 90, IsDefault = true, Margin = new(6, 0, 0, 0) };
        var saveAs = new Button { Content = "Save as New...", Width = 110, Margin = new(6, 0, 0, 0) };
        var reset = new Button { Content = "Reset", Width = 80, Margin = new(6, 0, 0, 0) };
        var cancel = new Button { Content = "Cancel", Width = 80, IsCancel = true, Margin = new(6, 0, 0, 0) };
        // Commit returns false while any entry is invalid, so the dialog stays open with an error;
        // a true DialogResult closes a window shown with ShowDialog.
        save.Click += (_, _) => { if (_vm.Commit(_doc)) DialogResult = true; else dialogs.ShowError("Fix the highlighted entries first.", "Theme Editor"); };
        saveAs.Click += (_, _) =>
        {
            var name = dialogs.Prompt("Name of the new theme:", _vm.Name, "Save as New Theme");
            // A cancelled or blank prompt returns quietly without committing or showing an error.
            if (string.IsNullOrWhiteSpace(name)) return;
            // CommitAsNew signals failure with null, which is then handled like a failed Save.
            if (_vm.CommitAsNew(_doc, name) != null) DialogResult = true;
            else dialogs.ShowError("Fix the highlighted entries first.", "Theme Editor");
        };
        // After the view model resets, the tabs are rebuilt from its current rows and the previews
        // are redrawn directly instead of relying on DraftChanged.
        reset.Click += (_, _) => { _vm.Reset(); BuildTabs(); Redraw(); };

        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new(8)
        };
        // LastChildFill is off so the right-docked actions keep their natural width, while the
        // checkbox stays at the default left dock.
        var bottomRow = new DockPanel { LastChildFill = false };
        DockPanel.SetDock(actions, Dock.Right);
        bottomRow.Children.Add(_advanced);
        bottomRow.Children.Add(actions);
        actions.Children.Add(new TextBlock { Text = "Name:", VerticalAlignment = VerticalAlignment.Center, Margin = new(0, 0, 6, 0) });
        actions.Children.Add(nameBox);
        actions.Children.Add(save);
        actions.Children.Add(saveAs);
        actions.Children.Add(reset);
        actions.Children.Add(cancel);

        // Children dock in the order they are added: the bottom row first, then the preview column
        // on the right, and the tabs last so they fill the remaining space.
        var root = new DockPanel();
        DockPanel.SetDock(bottomRow, Dock.Bottom);
        DockPanel.SetDock(previews, Dock.Right);
        root.Children.Add(bottomRow);
        root.Children.Add(previews);
        root.Children.Add(tabs);
        Content = root;

        // Thumbnails are rendered on Loaded rather than in the constructor, then again after every
        // draft edit.
        _vm.DraftChanged += (_, _) => Redraw();
        Loaded += (_, _) => Redraw();
    }

    private static FrameworkElement Captioned(string caption, Image image) => new StackPanel
    {
        Children =
        {
            new TextBlock { Text = caption, FontSize = 11, Opacity = 0.7 },
            image
        }
    };

    /// <summary>
    /// Stacks the given sections in one padded panel that scrolls vertically only when it
    /// overflows.
    /// </summary>
    private static ScrollViewer ScrollOf(params UIElement[] parts)
    {
        var panel = new StackPanel { Margin = new(10) };
        foreach (var p in parts) panel.Children.Add(p);
        return new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = panel };
    }

    /// <summary>
    /// ToList snapshots the rows, including any filtered query, when the tab is built, so rows
    /// added to the source later appear only after the next BuildTabs.
    /// </summary>
    private static UIElement Headed(string header, IEnumerable<EditorRow> rows, DataTemplate template) => new StackPanel
    {
        Margin = new(0, 0, 0, 12),
        Children =
        {
            new TextBlock { Text = header, FontWeight = FontWeights.SemiBold, Margin = new(0, 0, 0, 4) },
            new ItemsControl { ItemsSource = rows.ToList(), ItemTemplate = template }
        }
    };

    /// <summary>
    /// The template argument is used only in advanced view; the everyday view always uses the
    /// colour-picker template and shows only the palette.
    /// </summary>
    private UIElement ColorsPanel(DataTemplate template)
    {
        if (!ShowAdvanced)
            // One picker per colour: no question about palette vs semantic roles.
            return ScrollOf(Headed("Theme colors", _vm.Palette, _colorTemplate));
        return ScrollOf(
            Headed("Palette (12 colors)", _vm.Palette, template),
            Headed("Roles (derived from the palette; type a color to override, clear to derive)", _vm.Semantic, template));
    }

    /// <summary>The dark/HC previews show only in advanced view: they are representations of the
    /// learner's scheme setting, not something to retune per scheme (the everyday view).</summary>
    public bool ShowsSchemePreviews => _darkPreview.Visibility == Visibility.Visible;

    /// <summary>The simple font row the everyday view keeps: the theme's own roles only (named
    /// "Heading font"/"Body font"), not the per-alphabet overrides or the export variants.</summary>
    private static bool IsSimpleFontRow(EditorRow r) => r.Label.EndsWith(" font", StringComparison.Ordinal);

    /// <summary>
    /// The header must be read before Items.Clear, which drops the current selection.
    /// </summary>
    private void BuildTabs()
    {
        var selected = (_tabs.SelectedItem as TabItem)?.Header as string;
        var template = _template;
        _tabs.Items.Clear();

        _tabs.Items.Add(new TabItem { Header = "Colors", Content = ColorsPanel(template) });
        // In the everyday view, only rows whose label ends in " font" are kept, compared
        // case-sensitively, so "Body font" stays but a label ending "Font" is dropped.
        _tabs.Items.Add(Raw("Fonts", ShowAdvanced ? _vm.Fonts : _vm.Fonts.Where(IsSimpleFontRow)));
        // In the everyday view, Effects rows whose label ends exactly with "(advanced)" are
        // hidden.
        _tabs.Items.Add(Raw("Effects", ShowAdvanced
            ? _vm.Effects
            : _vm.Effects.Where(r => !r.Label.EndsWith("(advanced)", StringComparison.Ordinal))));

        // The dark and high-contrast previews are visible only in advanced view; Redraw still
        // renders them while they are collapsed.
        _darkPreview.Visibility = _hcPreview.Visibility = ShowAdvanced ? Visibility.Visible : Visibility.Collapsed;

        if (ShowAdvanced)
        {
            _tabs.Items.Add(new TabItem { Header = "Text Styles", Content = TextStylesPanel(template) });
            _tabs.Items.Add(new TabItem
            {
                Header = "Player & Quiz",
                Content = ScrollOf(Headed("Player chrome", _vm.Chrome, template), Headed("Quiz and feedback", _vm.Quiz, template))
            });
            _tabs.Items.Add(Raw("Tokens", _vm.Tokens));
        }

        // On the first build nothing is selected, and no header equals null, so Colors is chosen;
        // the same fallback applies when an advanced-only tab was selected and advanced view is
        // then turned off.
        _tabs.SelectedItem = _tabs.Items.OfType<TabItem>().FirstOrDefault(t => Equals(t.Header, selected)) ?? _tabs.Items[0];
    }

    /// <summary>
    /// Raw tabs always use the text-box template, whatever template the caller holds.
    /// </summary>
    private TabItem Raw(string header, IEnumerable<EditorRow> rows) => new()
    {
        Header = header,
        Content = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = new ItemsControl { ItemsSource = rows.ToList(), ItemTemplate = _template, Margin = new(10) }
        }
    };

    /// <summary>
    /// One expander per text style, with the header built as name then id in parentheses, for
    /// example "Title (t1)". Unlike Headed and Raw, Fields is bound directly rather than copied, so
    /// changes the collection reports will show without a rebuild.
    /// </summary>
    private UIElement TextStylesPanel(DataTemplate template)
    {
        var panel = new StackPanel { Margin = new(10) };
        foreach (var style in _vm.TextStyles)
        {
            var expander = new Expander
            {
                Header = style.Name + " (" + style.Style.Id + ")",
                Margin = new(0, 0, 0, 4),
                Content = new ItemsControl { ItemsSource = style.Fields, ItemTemplate = template, Margin = new(12, 4, 0, 4) }
            };
            panel.Children.Add(expander);
        }
        return new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = panel };
    }

    private void Redraw()
    {
        // Each Source is assigned separately, so if the dark render throws, the light image keeps
        // its new thumbnail while the dark and high-contrast images keep their previous ones. Only
        // InvalidOperationException and ArgumentException are swallowed; any other exception
        // propagates.
        try
        {
            _light.Source = NortaRo.Wpf.Rendering.ThemePreview.ThemeThumbnail(_vm.Draft, ThemeScheme.Light, 400, 225);
            _dark.Source = NortaRo.Wpf.Rendering.ThemePreview.ThemeThumbnail(_vm.Draft, ThemeScheme.Dark, 400, 225);
            _hc.Source = NortaRo.Wpf.Rendering.ThemePreview.ThemeThumbnail(_vm.Draft, ThemeScheme.HighContrast, 400, 225);
        }
        catch (Exception ex) when (ex is InvalidOperationException or ArgumentException)
        {
            // mid-edit, a half-typed value is not yet an accepted color: keep the last preview
        }
    }
}
