/*
 * Builds the drop-down content of a layout gallery button from the view model's layout choices.
 * The content is a fixed-width stack holding an optional detach action, a scrolling area of headed
 * tile grids, and optional reset and reapply actions. Populate rebuilds it all on each call, and
 * every tile and action closes the drop-down before calling the view model. Tile returns each
 * toggle tile with its empty Image in Tag, so Populate can pass that Image to
 * LayoutMenus.LoadThumb. When newSlide is true, the slide-changing actions are left out and no
 * tile is marked current.
 */
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using NortaRo.App.ViewModels;
using NortaRo.Core.Model;
using NortaRo.Core.Templates;

namespace NortaRo.App.Views;

/// <summary>The Layout submenu gallery: tiles per master grouped by their group,
/// then reset/reapply actions.</summary>
internal static class LayoutGalleryPanel
{
    /// <summary>
    /// Three 124-wide tiles exactly fill the 372-wide wrap panel row built in Populate.
    /// </summary>
    private const double TileWidth = 124;
    private const int Columns = 3;

    public static void Populate(Fluent.DropDownButton host, MainViewModel vm, bool newSlide)
    {
        // Clearing first means reopening never stacks duplicate galleries; with no open document
        // the drop-down stays empty.
        host.Items.Clear();
        var document = vm.Document;
        if (document is null) return;

        // The outer width allows 10 of slack per column beyond the tile grid: 3 × (124 + 10) =
        // 402.
        var panel = new StackPanel { Width = Columns * (TileWidth + 10) };

        // Every click handler calls this before acting, so the drop-down closes before the view
        // model changes anything.
        void Close() => host.IsDropDownOpen = false;

        if (!newSlide)
        {
            // Offered only for an existing slide; runs the apply command with a null parameter.
            var standard = ActionRow("No layout (keep as is)", "Detach the slide from its layout; nothing moves");
            standard.Click += (_, _) => { Close(); vm.ApplyLayoutCommand.Execute(null); };
            panel.Children.Add(standard);
        }

        var galleries = new StackPanel();
        string? currentLayoutId = document.CurrentSlide?.LayoutId;
        var choices = vm.LayoutChoices;
        foreach (var (master, layouts) in choices)
        {
            // Master headings appear only when more than one master is offered; with a single
            // master its groups are listed directly.
            if (choices.Count > 1) galleries.Children.Add(Heading(master.Name, master: true));
            // GroupBy orders groups by their first entry in the vocabulary and keeps entries in
            // their original order within each group.
            foreach (var group in LayoutTools.Vocabulary(master).GroupBy(e => e.Group))
            {
                galleries.Children.Add(Heading(group.Key, master: false));
                var tiles = new WrapPanel { Width = Columns * TileWidth, HorizontalAlignment = HorizontalAlignment.Left };
                foreach (var entry in group)
                {
                    // A tile is checked only when it is changing an existing slide and its entry
                    // has an existing layout whose Id equals the current slide's LayoutId; an
                    // entry with no existing layout is never checked.
                    var tile = Tile(entry, current: entry.Existing is { } existing && !newSlide && existing.Id == currentLayoutId);
                    // The cast relies on Tile storing its Image in Tag.
                    LayoutMenus.LoadThumb(vm, document.Project, master, entry, (System.Windows.Controls.Image)tile.Tag!);
                    var captured = entry;
                    tile.Click += (_, _) => { Close(); vm.UseLayout(master, captured, newSlide); };
                    tiles.Children.Add(tile);
                }
                galleries.Children.Add(tiles);
            }
        }
        // Height is capped at 420 with vertical scrolling, and horizontal scrolling is disabled so
        // the wrap panel keeps its width and wraps tiles into rows.
        panel.Children.Add(new ScrollViewer
        {
            MaxHeight = 420,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = galleries,
        });

        if (!newSlide)
        {
            // Two equal columns place Reset and Reapply side by side.
            var actions = new UniformGrid { Columns = 2, Margin = new Thickness(0, 8, 0, 0) };
            var reset = ActionRow("Reset Slide", "Restore placeholder positions and formatting from the layout; keeps your content");
            reset.Click += (_, _) => { Close(); vm.ResetSlideCommand.Execute(null); };
            var reapply = ActionRow("Reapply Layout", "Add placeholders the layout gained; never deletes content");
            reapply.Click += (_, _) => { Close(); vm.ReapplyLayoutCommand.Execute(null); };
            actions.Children.Add(reset);
            actions.Children.Add(reapply);
            panel.Children.Add(actions);
        }

        host.MaxDropDownHeight = 640;
        host.Items.Add(panel);
    }

    private static TextBlock Heading(string text, bool master)
    {
        var heading = new TextBlock
        {
            Text = master ? text : text.ToUpperInvariant(),
            FontWeight = FontWeights.SemiBold,
            FontSize = master ? 13 : 11,
            Margin = new Thickness(4, master ? 8 : 6, 0, 3),
        };
        heading.SetResourceReference(TextBlock.ForegroundProperty, master ? "TextPrimaryBrush" : "TextSecondaryBrush");
        return heading;
    }

    private static Button ActionRow(string text, string tip) => new()
    {
        Content = text,
        ToolTip = tip,
        HorizontalContentAlignment = HorizontalAlignment.Left,
        Margin = new Thickness(0, 0, 4, 4),
    };

    private static ToggleButton Tile(LayoutVocabularyEntry entry, bool current)
    {
        var image = new System.Windows.Controls.Image { Stretch = Stretch.Uniform };
        // The thumbnail box is 16:9: 104 × 9 / 16 = 58.5 high.
        var thumb = new Border { Width = 104, Height = 104 * 9.0 / 16, BorderThickness = new Thickness(1), Child = image, ClipToBounds = true };
        thumb.SetResourceReference(Border.BorderBrushProperty, "ThumbnailBorderBrush");
        thumb.SetResourceReference(Border.BackgroundProperty, "InputBackgroundBrush");
        // The caption gets " (new)" when the entry has no existing layout, " (fixed)" for an
        // existing layout in Fixed mode, and nothing otherwise.
        var suffix = entry.Existing is null ? " (new)" : entry.Existing.Mode == SlideLayoutMode.Fixed ? " (fixed)" : "";
        var caption = new TextBlock
        {
            Text = entry.Name + suffix,
            TextWrapping = TextWrapping.Wrap,
            TextAlignment = TextAlignment.Center,
            Margin = new Thickness(0, 4, 0, 0),
            MaxWidth = 108,
        };
        var stack = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
        stack.Children.Add(thumb);
        stack.Children.Add(caption);
        var tile = new ToggleButton
        {
            Width = TileWidth,
            MinHeight = 84,
            Padding = new Thickness(4),
            Content = stack,
            IsChecked = current,
            Tag = image,
            ToolTip = entry.Existing is null ? "Created in this master the first time you use it" : entry.Existing.Role.ToString(),
            VerticalAlignment = VerticalAlignment.Top,
        };
        tile.SetResourceReference(FrameworkElement.StyleProperty, "LayoutTile");
        // The accessible name is the plain entry name, without the caption suffix.
        AutomationProperties.SetName(tile, entry.Name);
        return tile;
    }
}
