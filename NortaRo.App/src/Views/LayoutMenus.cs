using System.Windows.Controls;
using NortaRo.App.ViewModels;
using NortaRo.Core.Model;
using NortaRo.Core.Templates;
using NortaRo.Wpf.Rendering;

namespace NortaRo.App.Views;

/// <summary>
/// The Layout and New Slide pickers: one list of every layout in every master,
/// named for what you do with it, with a thumbnail so the choice is visual.
/// Built per open; thumbnails load asynchronously.
/// </summary>
internal static class LayoutMenus
{
    /// <summary>The layout rendered as a thumbnail. New layouts are not in the
    /// project yet, so the theme's look stands in.</summary>
    internal static async void LoadThumb(MainViewModel vm, NortaRo.Core.Model.Project project,
        SlideMaster master, LayoutVocabularyEntry entry, Image target)
    {
        // async void: failures cannot reach the caller, so every exception is handled here.
        try
        {
            // A layout not yet in the project is built from its catalog key with the master's
            // theme, only to draw the preview.
            var layout = entry.Existing
                ?? TemplateLayoutCatalog.Create(entry.Key,
                    LayoutTools.StyleFromTheme(project.ThemeLibrary.Find(master.ThemeId)));
            if (layout.Mode == SlideLayoutMode.FixedTemplate)
            {
                // Fixed-template layouts are drawn synchronously at the menu icon size, 80 by 45.
                target.Source = ThemePreview.LayoutThumbnail(project, master, layout, 80, 45);
                return;
            }
            // The 96 by 54 render keeps the 16:9 shape and is scaled down by the 80 by 45 Uniform
            // image.
            target.Source = await vm.TemplateThumbnails.PreviewLayoutAsync(project, master, layout, Breakpoint.Desktop, 96, 54);
        }
        catch (Exception ex) when (ex is System.InvalidOperationException or System.ArgumentException)
        {
            // The thumbnail stays blank.
        }
        catch (Exception ex)
        {
            Serilog.Log.Warning(ex, "Layout thumbnail failed");
        }
    }

    /// <summary>Fills <paramref name="target"/> with the layouts; <paramref name="allowReset"/> false leaves out
    /// Reset Slide and Reapply Layout (for menus that have their own).</summary>
    public static void Populate(ItemsControl target, MainViewModel vm, bool newSlide = false, bool allowReset = true)
    {
        // The menu is rebuilt on every open, so earlier items go first.
        target.Items.Clear();
        var document = vm.Document;
        if (document is null) return;
        if (!newSlide)
        {
            var keep = new Fluent.MenuItem
            {
                Header = "No layout (keep as is)",
                ToolTip = "Detach the slide from its layout; nothing moves"
            };
            keep.Click += (_, _) => vm.ApplyLayoutCommand.Execute(null);
            target.Items.Add(keep);
            target.Items.Add(new Separator());
        }

        var choices = vm.LayoutChoices;
        foreach (var (master, _) in choices)
        {
            // Master headings only appear when there is more than one master to tell apart.
            if (choices.Count > 1)
            {
                target.Items.Add(new Fluent.MenuItem
                {
                    Header = master.Name,
                    IsEnabled = false,
                    FontWeight = System.Windows.FontWeights.SemiBold
                });
            }

            // Grouped as the vocabulary sorts them.
            foreach (var group in LayoutTools.Vocabulary(master).GroupBy(e => e.Group))
            {
                target.Items.Add(new Fluent.MenuItem
                {
                    Header = group.Key,
                    IsEnabled = false,
                    FontWeight = System.Windows.FontWeights.SemiBold,
                    FontSize = 11
                });
                foreach (var entry in group)
                {
                    // Suffix: "(fixed)" for existing fixed-template layouts, "(new)" for ones not
                    // yet in the master, nothing otherwise.
                    var detail = entry.Existing is { } e
                        ? (e.Mode == SlideLayoutMode.FixedTemplate ? "  (fixed)" : "")
                        : "  (new)";
                    var item = new Fluent.MenuItem
                    {
                        Header = entry.Name + detail,
                        ToolTip = entry.Existing is { } b ? b.Role.ToString()
                            : "Created in this master the first time you use it"
                    };
                    var preview = new Image { Width = 80, Height = 45, Stretch = System.Windows.Media.Stretch.Uniform };
                    item.Icon = preview;
                    // Started without waiting, so the menu shows at once and each image fills in
                    // when ready.
                    LoadThumb(vm, document.Project, master, entry, preview);
                    // Copies for the click handler, so each item applies its own master and entry.
                    var captured = entry;
                    var captureMaster = master;
                    item.Click += (_, _) => vm.UseLayout(captureMaster, captured, newSlide);
                    target.Items.Add(item);
                }
            }
        }

        if (!newSlide && allowReset)
        {
            target.Items.Add(new Separator());
            var reset = new Fluent.MenuItem
            {
                Header = "Reset Slide",
                ToolTip = "Restore placeholder positions and formatting from the layout; keeps your content"
            };
            reset.Click += (_, _) => vm.ResetSlideCommand.Execute(null);
            var reapply = new Fluent.MenuItem
            {
                Header = "Reapply Layout",
                ToolTip = "Add placeholders the layout gained; never deletes content"
            };
            reapply.Click += (_, _) => vm.ReapplyLayoutCommand.Execute(null);
            target.Items.Add(reset);
            target.Items.Add(reapply);
        }
    }
}

/// <summary>
/// A ribbon dropdown that fills itself with the layout gallery each time it
/// opens. One dropdown serves both Layout and the New Slide gallery.
/// </summary>
public sealed class LayoutDropDown : Fluent.DropDownButton
{
    public static readonly System.Windows.DependencyProperty NewSlideProperty =
        System.Windows.DependencyProperty.Register(nameof(NewSlide), typeof(bool), typeof(LayoutDropDown),
            new System.Windows.PropertyMetadata(false));

    /// <summary>True for the New Slide gallery; false for the Layout picker, which adds
    /// the no-layout, reset and reapply choices.</summary>
    public bool NewSlide
    {
        get => (bool)GetValue(NewSlideProperty);
        set => SetValue(NewSlideProperty, value);
    }

    public LayoutDropDown()
    {
        DropDownOpened += (_, _) =>
        {
            // The gallery is filled on each open so it follows the current document and masters.
            if (DataContext is MainViewModel vm) LayoutGalleryPanel.Populate(this, vm, NewSlide);
        };
    }
}
