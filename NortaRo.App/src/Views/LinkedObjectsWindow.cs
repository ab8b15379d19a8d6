/*
 * Shows a modal WPF window that lists the project's linked objects with a thumbnail, a rename box
 * and action buttons, and passes every action to LinkedObjectsViewModel. The constructor builds
 * the layout and subscribes to the document's ModelChanged event, so every model change rebuilds
 * the list through Refresh. Refresh keeps the selected definition by reference and otherwise
 * selects the first row. SyncSelection then enables the name box and the row buttons only when a
 * row is selected. Thumbnails come from an injected picture function and are cached per definition
 * Id until the next refresh. Show supplies a renderer; Create passes none, so every row shows an
 * icon.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NortaRo.App.ViewModels;
using NortaRo.Core.Linking;
using NortaRo.Core.Model;
using NortaRo.Wpf.Export;

namespace NortaRo.App.Views;

/// <summary>The Edit ▸ Linked Objects cockpit: every shared object in the open project,
/// where it appears and which copies exist. Rename, place, find next use, update the copies that
/// have drifted, repair links and delete are one thin shell over
/// <see cref="LinkedObjectsViewModel"/> — the designer's checks run the same methods headlessly.
/// Modal.</summary>
public sealed class LinkedObjectsWindow : Window
{
    private readonly LinkedObjectsViewModel _vm;
    private readonly DocumentViewModel _doc;
    private readonly ListBox _list;
    private readonly TextBox _name;
    private readonly TextBlock _summary;
    /// <summary>
    /// Holds only the buttons made by SideButton, which need a selected row; SyncSelection enables
    /// or disables them together. Update Copies and Repair Links are not in this list, so they stay
    /// enabled with nothing selected.
    /// </summary>
    private readonly List<Button> _rowButtons = new();
    /// <summary>
    /// Thumbnail cache keyed by definition Id with ordinal comparison. A null value records an
    /// empty or failed render, so that definition is not rendered again until Refresh clears the
    /// cache.
    /// </summary>
    private readonly Dictionary<string, ImageSource?> _pictures = new(StringComparer.Ordinal);
    /// <summary>
    /// Never null after construction: a missing function becomes one that returns null for every
    /// definition.
    /// </summary>
    private readonly Func<SymbolDefinition, ImageSource?> _picture;

    private LinkedObjectsWindow(MainViewModel shell, Func<SymbolDefinition, ImageSource?>? picture)
    {
        _vm = new LinkedObjectsViewModel(shell);
        // Asserted non-null. Show returns before constructing when there is no document, but
        // Create does no such check.
        _doc = shell.Document!;
        _picture = picture ?? (_ => null);
        Title = "Linked Objects";
        Width = 560;
        Height = 470;
        MinWidth = 440;
        MinHeight = 340;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ShowInTaskbar = false;
        KeyboardFocus.CloseOnEscape(this);
        SetResourceReference(BackgroundProperty, "PaneBackgroundBrush");
        SetResourceReference(ForegroundProperty, "TextPrimaryBrush");

        _list = new ListBox { Margin = new Thickness(12, 0, 8, 0), MinHeight = 200 };
        _name = new TextBox { Margin = new Thickness(0, 0, 0, 10), MinWidth = 150 };
        _summary = new TextBlock { Margin = new Thickness(12, 8, 12, 0), TextWrapping = TextWrapping.Wrap };
        _summary.SetResourceReference(TextBlock.ForegroundProperty, "TextSecondaryBrush");
        AutomationProperties.SetName(_list, "Linked objects");
        AutomationProperties.SetName(_name, "Name of the linked object");
        ScrollViewer.SetHorizontalScrollBarVisibility(_list, ScrollBarVisibility.Disabled);

        TextBlock description = new()
        {
            Text = "Objects linked across slides. Editing any copy changes every copy; a copy can keep its own "
                + "position, size, text or visibility (right-click it > Linked Object).",
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(12, 10, 12, 8)
        };
        description.SetResourceReference(TextBlock.ForegroundProperty, "TextSecondaryBrush");

        StackPanel side = new() { Width = 168, Margin = new Thickness(0, 0, 12, 0) };
        side.Children.Add(new TextBlock
        {
            Text = "Name",
            Margin = new Thickness(0, 0, 0, 2)
        });
        side.Children.Add(_name);
        // Enter commits the rename and is marked handled. Losing focus also commits, so leaving
        // the box applies a typed name too.
        _name.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Enter)
            {
                CommitName();
                e.Handled = true;
            }
        };
        _name.LostKeyboardFocus += (_, _) => CommitName();
        SideButton("Insert on Slide", "Icon.LinkedObject",
            "Place a linked copy on the slide being edited (Insert)",
            d => _vm.Place(d));
        SideButton("Go to Next Use", "Icon.GoToMediaUse",
            "Show the next slide that uses it, with the copy selected",
            d =>
            {
                if (!_vm.GoToNextUse(d))
                {
                    // GoToNextUse returns false only when no slide uses the object; the footer
                    // changes only in that case.
                    _summary.Text = $"{d.Name} is not used on any slide.";
                }
            });
        SideButton("Make Triggers Local",
            "Icon.LinkedTriggersLocal",
            "Give every copy its own version of the shared triggers on its slide (to change them per slide)",
            d =>
            {
                int gave = _vm.MakeTriggersLocal(d);
                // Example: gave = 3 gives "Each copy of Logo now has its own 3 triggers."; gave =
                // 1 gives "its own trigger"; 0 shows the hint on how to share triggers.
                _summary.Text = gave != 0
                    ? $"Each copy of {d.Name} now has its own {(gave == 1 ? "trigger" : $"{gave} triggers")}."
                    : $"{d.Name} has no shared triggers. To share some, right-click a copy that "
                      + "has triggers > Linked Object > Share Triggers with All Copies.";
            });
        SideButton("Delete...", "Icon.Delete",
            "Unlink every copy (they stay on their slides as ordinary objects) and remove the linked object",
            d =>
            {
                // Deletes only on OK; Cancel or dismissing the message box leaves the object
                // untouched.
                if (MessageBox.Show(this,
                        $"Delete the linked object \"{d.Name}\"?\n\nIts copies stay on their slides as "
                        + "ordinary objects.",
                        "Linked Objects", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                {
                    _vm.Delete(d);
                }
            });

        side.Children.Add(new Separator { Margin = new Thickness(0, 8, 0, 8) });
        side.Children.Add(TextButton("Update Copies", "Icon.LinkedSync",
            () =>
            {
                // UpdateCopies returns how many copies changed, and UpdateText turns that count
                // into the footer line.
                int n = _vm.UpdateCopies();
                _summary.Text = UpdateText(n);
            },
            "Bring copies that differ from their linked object back in step (each copy's own "
            + "position, size, text or visibility is kept)"));
        side.Children.Add(TextButton("Repair Links", "Icon.Unlink",
            () =>
            {
                int fixedUp = _vm.RepairLinks();
                _summary.Text = RepairText(fixedUp);
            },
            "Unlink copies whose linked object no longer exists"));

        Button close = new()
        {
            Content = "Close",
            IsCancel = true,
            MinWidth = 80,
            Padding = new Thickness(10, 3, 10, 3),
            Margin = new Thickness(12, 10, 12, 12),
            HorizontalAlignment = HorizontalAlignment.Right
        };
        close.Click += (_, _) => Close();

        // Docked children take space in the order they are added: description at the top, then the
        // footer strip at the bottom, then the side panel at the right. The list, added last,
        // fills what remains.
        DockPanel.SetDock(description, Dock.Top);
        StackPanel bottom = new() { Children = { _summary, close } };
        DockPanel.SetDock(bottom, Dock.Bottom);
        DockPanel.SetDock(side, Dock.Right);
        DockPanel layout = new();
        layout.Children.Add(description);
        layout.Children.Add(bottom);
        layout.Children.Add(side);
        layout.Children.Add(_list);
        Content = layout;

        _list.SelectionChanged += (_, _) => SyncSelection();
        _list.MouseDoubleClick += (_, _) =>
        {
            if (Selected is { } d)
            {
                _vm.Place(d);
            }
        };
        _list.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Insert && Selected is { } d)
            {
                _vm.Place(d);
                e.Handled = true;
            }
        };
        // The handler is removed again on Closed, so the document does not keep calling into a
        // closed window.
        _doc.ModelChanged += HandleModelChanged;
        Closed += (_, _) => _doc.ModelChanged -= HandleModelChanged;
        Refresh();
        if (_list.Items.Count > 0)
        {
            _list.SelectedIndex = 0;
        }

        // Wraps an action so it runs only while a row is selected, passing that row's definition.
        // It also records the button in _rowButtons so SyncSelection can toggle it.
        void SideButton(string text, string icon, string tip, Action<SymbolDefinition> act)
        {
            Button button = TextButton(text, icon, () =>
            {
                if (Selected is { } d)
                {
                    act(d);
                }
            }, tip);
            _rowButtons.Add(button);
            side.Children.Add(button);
        }
    }

    // ---------- entry points ----------

    /// <summary>Shows the cockpit modally on <paramref name="owner"/> for the open project.</summary>
    public static void Show(Window owner, MainViewModel shell)
    {
        // Without an open document the command does nothing and no window is created.
        if (shell.Document is null)
        {
            return;
        }
        // ShowDialog blocks until the window closes. The picture function is built here, so only
        // windows opened this way render thumbnails.
        new LinkedObjectsWindow(shell, PictureFor(shell)) { Owner = owner }.ShowDialog();
    }

    /// <summary>Creates the cockpit without showing it (headless checks).</summary>
    public static LinkedObjectsWindow Create(MainViewModel shell) => new(shell, null);

    // ---------- automation surface ----------

    /// <summary>The selected linked object's definition.</summary>
    public SymbolDefinition? Selected
        => (_list.SelectedItem as ListBoxItem)?.Tag as SymbolDefinition;

    /// <summary>Selects a definition's row.</summary>
    public void Select(SymbolDefinition def)
        => _list.SelectedItem = _list.Items.OfType<ListBoxItem>().FirstOrDefault(i => ReferenceEquals(i.Tag, def));

    /// <summary>Every row's single-line restatement, in order: "Name | kind | uses[ | triggers?]".</summary>
    public IReadOnlyList<string> RowTexts
        => _vm.Rows.Select(r => $"{r.Name} | {r.KindText} | {r.UsesText}"
                                + (r.TriggersText.Length > 0 ? " | " + r.TriggersText : "")).ToList();

    /// <summary>The footer line.</summary>
    public string SummaryText => _summary.Text;

    /// <summary>The view model behind the cockpit (checks drive it headlessly).</summary>
    public LinkedObjectsViewModel ViewModel => _vm;

    /// <summary>Renames the selected object through the rename row (the designer's path).</summary>
    public void RenameSelected(string name)
    {
        // Uses the same path as typing in the box and pressing Enter, so the same skip rules in
        // CommitName apply.
        _name.Text = name;
        CommitName();
    }

    private void CommitName()
    {
        // Renames only when a row is selected, the trimmed text is not empty and it differs from
        // the current name. The untrimmed text is what gets passed to Rename. Example: name "Logo"
        // with text " Logo " trims to the same name, so nothing is called.
        if (Selected is { } d && _name.Text.Trim().Length > 0 && _name.Text.Trim() != d.Name)
        {
            _vm.Rename(d, _name.Text);
        }
    }

    /// <summary>
    /// A named method rather than a lambda, so the Closed handler can unsubscribe it.
    /// </summary>
    private void HandleModelChanged(object? sender, EventArgs e) => Refresh();

    private void Refresh()
    {
        // The selection is captured before the items are cleared, because clearing drops
        // SelectedItem. Select matches Tag by reference, so a definition that is now a different
        // instance is not found, and the first row is selected instead.
        SymbolDefinition? keep = Selected;
        // Clearing the cache on every refresh lets thumbnails follow changed content, at the cost
        // of rendering each one again.
        _pictures.Clear();
        _list.Items.Clear();
        foreach (LinkedObjectRow row in _vm.Rows)
        {
            _list.Items.Add(Item(row));
        }
        if (keep is not null)
        {
            Select(keep);
        }
        if (_list.SelectedItem is null && _list.Items.Count > 0)
        {
            _list.SelectedIndex = 0;
        }
        // Every refresh resets the footer to the view model's summary.
        _summary.Text = _vm.Summary;
        SyncSelection();
    }

    private void SyncSelection()
    {
        SymbolDefinition? d = Selected;
        _name.IsEnabled = d is not null;
        // Leaves the box alone while the user is typing in it, so a refresh does not overwrite an
        // edit in progress.
        if (!_name.IsKeyboardFocusWithin)
        {
            _name.Text = d?.Name ?? string.Empty;
        }
        foreach (Button button in _rowButtons)
        {
            button.IsEnabled = d is not null;
        }
    }

    private ListBoxItem Item(LinkedObjectRow row)
    {
        Border thumbnailFrame = new()
        {
            Width = 64,
            Height = 40,
            Margin = new Thickness(0, 2, 10, 2),
            CornerRadius = new CornerRadius(3),
            BorderThickness = new Thickness(1)
        };
        thumbnailFrame.SetResourceReference(Border.BorderBrushProperty, "ThumbnailBorderBrush");
        thumbnailFrame.SetResourceReference(Border.BackgroundProperty, "InputBackgroundBrush");
        // Each definition is rendered at most once per refresh. Any exception from the renderer is
        // swallowed and cached as null, so that row falls back to the icon instead of failing the
        // whole list.
        if (!_pictures.TryGetValue(row.Definition.Id, out ImageSource? snapshot))
        {
            try
            {
                snapshot = _picture(row.Definition);
            }
            catch (Exception)
            {
                snapshot = null;
            }
            _pictures[row.Definition.Id] = snapshot;
        }
        // A null snapshot shows the 24-pixel linked-object icon inside the same frame, so every
        // row keeps the same size.
        thumbnailFrame.Child = snapshot is not null
            ? new Image { Source = snapshot, Stretch = Stretch.Uniform, Margin = new Thickness(2) }
            : IconImage("Icon.LinkedObject", size: 24);
        TextBlock name = new() { Text = row.Name, FontWeight = FontWeights.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis };
        TextBlock detail = new()
        {
            Text = row.KindText + " · " + row.UsesText
                   + (row.TriggersText.Length > 0 ? " · " + row.TriggersText : ""),
            FontSize = 11.5,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        detail.SetResourceReference(TextBlock.ForegroundProperty, "TextSecondaryBrush");
        StackPanel text = new() { VerticalAlignment = VerticalAlignment.Center, Children = { name, detail } };
        DockPanel strip = new();
        DockPanel.SetDock(thumbnailFrame, Dock.Left);
        strip.Children.Add(thumbnailFrame);
        strip.Children.Add(text);
        // Tag carries the definition itself; Selected and Select both rely on it.
        ListBoxItem item = new() { Content = strip, Tag = row.Definition, Padding = new Thickness(4, 2, 4, 2) };
        // The accessible name repeats the two visible lines joined by commas, adding the triggers
        // part only when it is non-empty.
        AutomationProperties.SetName(item, $"{row.Name}, {row.KindText}, {row.UsesText}"
                                            + (row.TriggersText.Length > 0 ? ", " + row.TriggersText : ""));
        return item;
    }

    /// <summary>
    /// Example: n = 2 gives "2 copies were brought back in step."; 0 and 1 have their own wording.
    /// </summary>
    private static string UpdateText(int n) => n switch
    {
        0 => "Every copy already matches its linked object.",
        1 => "One copy was brought back in step.",
        _ => $"{n} copies were brought back in step."
    };

    private static string RepairText(int n) => n switch
    {
        0 => "No broken links.",
        1 => "One copy with a broken link was unlinked.",
        _ => $"{n} copies with broken links were unlinked."
    };

    /// <summary>
    /// The source is a resource reference, so the icon is resolved from the keyed resource rather
    /// than loaded here.
    /// </summary>
    private static Image IconImage(string key, double size)
    {
        Image image = new()
        {
            Width = size,
            Height = size,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        image.SetResourceReference(Image.SourceProperty, key);
        return image;
    }

    private static Button TextButton(string text, string icon, Action click, string tip)
    {
        StackPanel content = new() { Orientation = Orientation.Horizontal };
        Image iconImage = IconImage(icon, size: 16);
        iconImage.Margin = new Thickness(0, 0, 6, 0);
        content.Children.Add(iconImage);
        content.Children.Add(new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center });
        Button button = new()
        {
            Content = content,
            Padding = new Thickness(8, 4, 8, 4),
            Margin = new Thickness(0, 0, 0, 6),
            HorizontalContentAlignment = HorizontalAlignment.Left,
            ToolTip = tip
        };
        AutomationProperties.SetName(button, text);
        // The click argument takes no parameters; SideButton's wrapper supplies the selected
        // definition itself.
        button.Click += (_, _) => click();
        return button;
    }

    /// <summary>
    /// Returns a function that reads shell.Document on each call rather than when it is created,
    /// returning null when there is no document or the definition has no content.
    /// </summary>
    private static Func<SymbolDefinition, ImageSource?> PictureFor(MainViewModel shell) => def =>
    {
        DocumentViewModel? doc = shell.Document;
        if (doc is null || def.Content is null)
        {
            return null;
        }
        // A slide that uses the definition when there is one; the definition's own content
        // otherwise, drawn against the current slide.
        Slide? slide = SymbolSync.InstancesOf(doc.Project, def).Select(i => i.Slide).FirstOrDefault()
                       ?? doc.CurrentSlide;
        (byte[] png, Rect bounds, int width, int height)? bitmap =
            ObjectPictureRenderer.Render(doc.Project, slide, (IReadOnlyList<SlideObject>)[def.Content],
                doc.AssetPath, 0.5);
        if (bitmap is not { } b)
        {
            return null;
        }
        BitmapImage image = new();
        image.BeginInit();
        // OnLoad reads the whole stream during EndInit, so the image does not depend on the
        // MemoryStream afterwards. Freeze makes the image immutable.
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.StreamSource = new MemoryStream(b.png);
        image.EndInit();
        image.Freeze();
        return image;
    };
}
