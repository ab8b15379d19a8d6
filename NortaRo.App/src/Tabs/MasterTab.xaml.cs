/*
 * Drives the Slide Master ribbon tab from the main view model, creating its controls either in the
 * constructor or later through LazyRibbonTabs. The view model subscriptions made on each
 * DataContext change show and hide the tab with master view, select and build it on entry, and
 * resync the controls when master-view state changes. Click and selection handlers write user
 * choices back to vm.MasterView, while Sync writes model state into the controls under _syncing so
 * those handlers do not echo it back. The copy and template menus are refilled each time their
 * drop-down opens.
 */
using System.Linq;
using System.Windows;
using NortaRo.App.ViewModels;
using NortaRo.App.ViewModels.Design;
using NortaRo.App.Views;
using NortaRo.Core.Model;
using NortaRo.Core.Templates;
using Fluent;
using ComboBoxItem = System.Windows.Controls.ComboBoxItem;

namespace NortaRo.App.Tabs;

/// <summary>
/// The <b>Slide Master</b> ribbon tab.
///
/// It is shown while master view is active, and everything here is a
/// <i>view</i> of state that already lives in the view model.
/// </summary>
/// <remarks>
/// The whole tab is lazy: its content is built when it is first shown or
/// selected.
/// </remarks>
public partial class MasterTab : ILazyRibbonTab
{
    public const string LazyHeader = "Slide Master";
    public const string LazyKeyTip = "M";

    /// <summary>
    /// Set only inside Sync, and checked by every control handler, so programmatic IsChecked or
    /// SelectedItem changes are not sent back to the view model as user edits.
    /// </summary>
    private bool _syncing;

    // Installed when the content is built.
    private ThemeGalleryBinder? _themes;

    public MasterTab()
    {
        DataContextChanged += (_, _) => Hook();

        // Defer returns false when deferral is off, and the controls are created right away; when
        // it returns true only the header and key tip exist.
        if (!LazyRibbonTabs.Defer(this, LazyHeader, LazyKeyTip))
        {
            Build();
        }
    }

    public bool IsContentLoaded => _contentLoaded;
    public event EventHandler? ContentLoaded;

    /// <summary>
    /// Builds the tab's content and syncs it with the current view model.
    /// </summary>
    public void LoadContent()
    {
        // InitializeComponent sets _contentLoaded, so a repeat call, or a call on a tab built in
        // the constructor, returns here without adding the handlers and combo items a second time.
        if (_contentLoaded)
        {
            return;
        }

        Build();

        if (DataContext is MainViewModel vm)
        {
            Sync(vm);
        }

        // Raised after Sync, so LazyRibbonTabs.WhenBuilt and WhenLoaded callbacks see controls
        // that already match the view model.
        ContentLoaded?.Invoke(this, EventArgs.Empty);
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        LazyRibbonTabs.OnPropertyChanged(this, e);
    }

    private void Build()
    {
        InitializeComponent();

        _themes = ThemeGalleryBinder.Install(ThemeGallery, () => DataContext as MainViewModel);

        TitleCheck.Click += (_, _) =>
        {
            if (!_syncing && DataContext is MainViewModel vm)
            {
                vm.MasterView.SetShowTitle(TitleCheck.IsChecked == true);
            }
        };

        FootersCheck.Click += (_, _) =>
        {
            if (!_syncing && DataContext is MainViewModel vm)
            {
                vm.MasterView.SetShowFooters(FootersCheck.IsChecked == true);
            }
        };

        GraphicsCheck.Click += (_, _) =>
        {
            if (!_syncing && DataContext is MainViewModel vm)
            {
                // Inverted: a checked box hides the master decorations, and Sync sets it the same
                // way.
                vm.MasterView.SetShowMasterDecorations(GraphicsCheck.IsChecked != true);
            }
        };

        // Each item's Tag carries the layout key; Sync matches SelectedTypeKey against these tags
        // and SelectionChanged reads the key back.
        foreach (var (key, name) in MasterViewModel.LayoutTypes)
        {
            TypeCombo.Items.Add(new ComboBoxItem { Content = name, Tag = key });
        }

        TypeCombo.SelectionChanged += (_, _) =>
        {
            if (!_syncing && DataContext is MainViewModel vm
                && TypeCombo.SelectedItem is ComboBoxItem { Tag: string key })
            {
                vm.MasterView.SetTypeKey(key);
            }
        };

        CopyButton.DropDownOpened += (_, _) => FillCopy();
        FromTemplateButton.DropDownOpened += (_, _) => FillTemplates();

        ResponsiveButton.DropDownOpened += (_, _) =>
        {
            if (DataContext is MainViewModel vm)
            {
                ResponsiveMenu.Populate(ResponsiveButton, vm);
            }
        };
    }

    private void Hook()
    {
        if (DataContext is not MainViewModel vm)
        {
            return;
        }

        vm.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName != nameof(MainViewModel.IsMasterView))
            {
                return;
            }

            // Show/hide explicitly with master view.
            Visibility = vm.IsMasterView ? Visibility.Visible : Visibility.Collapsed;

            if (vm.IsMasterView)
            {
                // A change of selection already builds through OnPropertyChanged; the explicit
                // Ensure also covers a tab that was already selected.
                IsSelected = true;
                LazyRibbonTabs.Ensure(this);

                // Repopulate the theme gallery on every entry into master view.
                _themes?.Fill();
            }

            Sync(vm);
        };
        vm.MasterView.PropertyChanged += (_, _) => Sync(vm);

        Visibility = vm.IsMasterView ? Visibility.Visible : Visibility.Collapsed;
    }

    private void Sync(MainViewModel vm)
    {
        // Before the first build there is nothing to sync; LoadContent syncs
        // once the controls exist.
        if (!_contentLoaded)
        {
            return;
        }

        _syncing = true;
        try
        {
            var view = vm.MasterView;

            TitleCheck.IsChecked = view.ShowTitle;
            TitleCheck.IsEnabled = view.CanChooseTitle;
            FootersCheck.IsChecked = view.ShowFooters;
            FootersCheck.IsEnabled = view.CanChooseFooters;
            GraphicsCheck.IsChecked = !view.ShowMasterDecorations;
            GraphicsCheck.IsEnabled = view.HasLayoutSelected;
            TypeCombo.IsEnabled = view.HasLayoutSelected;

            // When no tag equals SelectedTypeKey, the combo keeps its previous selection.
            foreach (var item in TypeCombo.Items.OfType<ComboBoxItem>())
            {
                if ((string?)item.Tag == view.SelectedTypeKey)
                {
                    TypeCombo.SelectedItem = item;
                    break;
                }
            }
        }
        finally
        {
            _syncing = false;
        }
    }

    private void FillCopy()
    {
        CopyButton.Items.Clear();
        if (DataContext is not MainViewModel vm)
        {
            return;
        }

        var others = vm.MasterView.OtherMasters;
        // An empty list yields one disabled placeholder entry, and the loop below then adds
        // nothing.
        if (others.Count == 0)
        {
            CopyButton.Items.Add(new MenuItem { Header = "No other master of this kind", IsEnabled = false });
        }

        foreach (var target in others)
        {
            var item = new MenuItem { Header = target.Name };
            // Each item's handler captures its own target, so every item copies to the master it
            // names.
            item.Click += (_, _) => vm.MasterView.CopyLayoutTo(target);
            CopyButton.Items.Add(item);
        }
    }

    private void FillTemplates()
    {
        FromTemplateButton.Items.Clear();
        if (DataContext is not MainViewModel vm)
        {
            return;
        }

        // Entries that report an Error are left out; a template is loaded only when its item is
        // clicked.
        foreach (var entry in vm.TemplateLibrary.List().Where(x => x.Error is null))
        {
            var item = new MenuItem { Header = entry.Name, ToolTip = entry.Description };
            item.Click += (_, _) =>
            {
                try
                {
                    vm.MasterView.InsertMasterFromTemplate(vm.TemplateLibrary.Load(entry).Package);
                }
                catch (Exception ex) when (ex is TemplateFormatException or IOException)
                {
                    // Only format and I/O failures become status text; any other exception
                    // propagates out of the click handler.
                    vm.StatusText = $"The template could not be opened: {ex.Message}";
                }
            };
            FromTemplateButton.Items.Add(item);
        }
    }
}
