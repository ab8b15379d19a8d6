/*
 * A dialog for reordering and hiding the ribbon's tabs and groups, and for building custom groups
 * out of existing ribbon commands. Load reads the live ribbon and a saved layout into the Rows
 * list of TabRow models, and the order of that list is the tab order. Each edit changes Rows and
 * then calls Refresh, which rebuilds the whole TreeView from Rows, so the tree is only a view of
 * that state. Checkbox clicks are the exception: they write straight into the row models without a
 * rebuild. After the modal dialog closes, Show takes _result, and Save stores it (null when it is
 * the default layout) and applies it to the ribbon.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using NortaRo.App.Services;
using Fluent;
using MediaImageSource = System.Windows.Media.ImageSource;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using TextBox = System.Windows.Controls.TextBox;

namespace NortaRo.App.Views;

/// <summary>The ribbon customizer: show or hide ribbon tabs and groups.</summary>
public sealed partial class CustomizeRibbonWindow : Window
{
    /// <summary>
    /// The live ribbon, which Load reads for tabs and groups and which Read uses for the default
    /// tab order.
    /// </summary>
    private readonly Ribbon _ribbon;
    /// <summary>
    /// Each TreeViewItem's Tag holds a TabRow, GroupRow, CustomGroupRow or CommandRow, and the
    /// selection helpers below pattern-match on that Tag.
    /// </summary>
    private readonly TreeView _tree;

    /// <summary>
    /// The editable state of the dialog; Load must fill it before Read, MoveTab, Refresh or the
    /// other editors are used.
    /// </summary>
    public List<TabRow> Rows { get; private set; } = null!;
    /// <summary>
    /// The search box; each text change re-runs Filter and replaces the command list's items.
    /// </summary>
    private readonly TextBox _filter;
    private readonly ListBox _commandList;
    /// <summary>
    /// Enabled only while a custom group is selected, through SyncGroupName.
    /// </summary>
    private readonly TextBox _groupName;
    /// <summary>Every shown command: its header, its ribbon path and its image, read off its button.</summary>
    public IReadOnlyList<CommandEntry> Commands { get; }
    /// <summary>Key to entry, so a custom group shows each command's name and icon.</summary>
    private readonly Dictionary<string, CommandEntry> _commands =
        new Dictionary<string, CommandEntry>();
    /// <summary>
    /// While this stays null, Show returns false and saves nothing.
    /// </summary>
    private RibbonLayoutSettings? _result;

    /// <summary>The tree of tabs and their groups.</summary>
    public TreeView Tree => _tree;

    /// <summary>Opens the dialog and applies whatever was chosen.</summary>
    public static bool Show(Window owner, Ribbon ribbon, SettingsService settings)
    {
        // The saved layout is handed in as the starting state, and ShowDialog blocks until the
        // dialog closes.
        var dialog = new CustomizeRibbonWindow(ribbon, settings.Current.Ribbon) { Owner = owner };
        dialog.ShowDialog();
        var result = dialog._result;
        if (result is null) return false;
        Save(ribbon, settings, result);
        return true;
    }

    /// <summary>Saves a layout and applies it.</summary>
    public static void Save(Ribbon ribbon, SettingsService settings, RibbonLayoutSettings layout)
    {
        // A default layout is stored as null, so the settings hold nothing for an untouched
        // ribbon, but it is still applied so a reset shows on the live ribbon.
        settings.Current.Ribbon = layout.IsDefault ? null : layout;
        settings.SaveInBackground();
        RibbonCustomizer.Apply(ribbon, layout);
    }

    /// <summary>What the dialog has chosen.</summary>
    public RibbonLayoutSettings Read()
    {
        var order = Rows.Select(r => r.Header).ToList();
        // Sorts the current tabs by the ribbon's default order. Example: Rows [Home, View, Insert]
        // against default [Home, Insert, View] differ, so the full list is saved; when they are
        // equal, TabOrder is written empty.
        var defaults = RibbonCustomizer.Order(order, RibbonCustomizer.DefaultOrder(_ribbon));
        // Custom groups whose names are blank after trimming are dropped, names are saved trimmed,
        // and each command list is copied so later edits in the dialog don't reach the returned
        // layout.
        return new RibbonLayoutSettings
        {
            TabOrder = order.SequenceEqual(defaults) ? new List<string>() : order,
            HiddenTabs = Rows.Where(r => !r.Visible).Select(r => r.Header).ToList(),
            HiddenGroups = Rows.SelectMany(
                    r => r.Groups.Where(g => !g.Visible).Select(g => RibbonLayoutSettings.GroupKey(r.Header, g.Header)))
                .Distinct().ToList(),
            CustomGroups = Rows.SelectMany(r => r.Custom.Where(c => c.Name.Trim().Length > 0)
                .Select(c => new CustomRibbonGroup
                {
                    Tab = r.Header, Name = c.Name.Trim(), Commands = c.Commands.ToList()
                })).ToList()
        };
    }

    /// <summary>Moves the tab at <paramref name="index"/> up or down.</summary>
    public void MoveTab(int index, int delta)
    {
        var other = index + delta;
        // Out-of-range moves are a silent no-op; for example, moving the first tab up gives other
        // = -1 and returns.
        if (index < 0 || index >= Rows.Count || other < 0 || other >= Rows.Count) return;
        (Rows[index], Rows[other]) = (Rows[other], Rows[index]);
        // Selects the tab at its new position, so pressing the button again keeps moving the same
        // tab.
        Refresh(other);
    }

    /// <summary>Shows every tab and every group again.</summary>
    public void ShowAll()
    {
        // Resets only visibility; the tab order and custom groups stay as they are.
        foreach (var row in Rows)
        {
            row.Visible = true;
            foreach (var group in row.Groups) group.Visible = true;
        }
        Refresh();
    }

    /// <summary>Back to the default ribbon.</summary>
    public void Reset()
    {
        // Rows is replaced by a fresh read against a new layout, so every order, visibility and
        // custom-group edit made so far is discarded.
        Load(new RibbonLayoutSettings());
        Refresh();
    }

    /// <summary>A group the user made, on <paramref name="tabIndex"/>'s tab: it starts empty
    /// and its name can be changed afterwards.</summary>
    public CustomGroupRow? NewGroup(int tabIndex, string name = "New Group")
    {
        // Returns null when there is no such tab.
        if (tabIndex < 0 || tabIndex >= Rows.Count) return null;
        var tab = Rows[tabIndex];
        var unique = name;
        // Clashes with both custom and built-in groups on this tab are avoided by suffixing the
        // base name, starting at 2. Example: "New Group" taken gives "New Group 2"; if that is
        // also taken, "New Group 3".
        for (var i = 2; tab.Custom.Any(c => c.Name == unique)
                        || tab.Groups.Any(g => g.Header == unique); i++)
            unique = $"{name} {i}";
        var group = new CustomGroupRow(unique, []);
        tab.Custom.Add(group);
        // Selecting the new group also expands its tab in the rebuilt tree.
        Refresh(selectItem: group);
        return group;
    }

    /// <summary>Adds a command to a custom group.</summary>
    public bool AddCommand(CustomGroupRow group, CommandEntry entry)
    {
        var key = RibbonCustomizer.CommandKey(entry);
        // A command appears at most once per group; a duplicate returns false without rebuilding
        // the tree.
        if (group.Commands.Contains(key)) return false;
        group.Commands.Add(key);
        Refresh(selectItem: group);
        return true;
    }

    /// <summary>Removes a command, or the whole group when <paramref name="key"/> is null.</summary>
    public void Remove(CustomGroupRow group, string? key = null)
    {
        // The owning tab isn't known here, so every tab is tried; Remove does nothing on the tabs
        // that don't hold the group.
        if (key is null)
            foreach (var tab in Rows) tab.Custom.Remove(group);
        else
            group.Commands.Remove(key);
        // After a whole group is removed nothing is selected; after a single command is removed,
        // its group stays selected.
        Refresh(selectItem: key is null ? null : group);
    }

    /// <summary>Moves a command in its group.</summary>
    public void MoveCommand(CustomGroupRow group, string key, int delta)
    {
        var index = group.Commands.IndexOf(key);
        var other = index + delta;
        // A key that isn't in the group gives an index of -1 and returns, as does a move past
        // either end.
        if (index < 0 || other < 0 || other >= group.Commands.Count) return;
        (group.Commands[index], group.Commands[other]) = (group.Commands[other], group.Commands[index]);
        // Records compare by value, so this new CommandRow matches the one Refresh builds for the
        // same group and key, and the moved command stays selected.
        Refresh(selectItem: new CommandRow(group, key));
    }

    /// <summary>Commands whose name or ribbon place match every word.</summary>
    public IReadOnlyList<CommandEntry> Filter(string? query)
    {
        // An empty or null query yields no words, so All is true and every command is returned.
        var words = (query ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Each word must occur somewhere in the header or the path, in any order and ignoring
        // case. For example, "size font" matches a command whose header and path together contain
        // both words.
        return Commands.Where(e => words.All(w =>
                (e.Header + " " + e.Path).Contains(w, StringComparison.CurrentCultureIgnoreCase)))
            .ToList();
    }

    /// <summary>The commands the user can pick from, grouped by ribbon place.</summary>
    private UIElement BuildCommandColumn()
    {
        // Fixed width, so the command column doesn't resize with the tree beside it.
        var panel = new DockPanel { Margin = new Thickness(0, 0, 8, 0), Width = 300 };

        var label = new TextBlock { Text = "Choose commands from the ribbon:", Margin = new Thickness(0, 0, 0, 4) };
        DockPanel.SetDock(label, Dock.Top);
        panel.Children.Add(label);

        AutomationProperties.SetName(_filter, "Search commands");
        _filter.ToolTip = "Type to filter the commands by name or place";
        _filter.TextChanged += (_, _) => _commandList.ItemsSource = Filter(_filter.Text);
        DockPanel.SetDock(_filter, Dock.Top);
        panel.Children.Add(_filter);

        var add = SideButton("Add >>", "Icon.Add", AddSelected);
        var remove = SideButton("<< Remove", "Icon.Delete", RemoveSelected);
        var actions = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 6, 0, 0) };
        add.Margin = new Thickness(0, 0, 6, 0);
        actions.Children.Add(add);
        actions.Children.Add(remove);
        // Docking order matters: the label and filter go on top and the buttons at the bottom, and
        // the list added last fills the space left in between.
        DockPanel.SetDock(actions, Dock.Bottom);
        panel.Children.Add(actions);

        AutomationProperties.SetName(_commandList, "Ribbon commands");
        _commandList.ItemTemplate = CommandTemplate();
        // Starts with every command; the filter box later swaps in filtered lists.
        _commandList.ItemsSource = Commands;
        // A double-click does the same as the Add button.
        _commandList.MouseDoubleClick += (_, _) => AddSelected();
        panel.Children.Add(_commandList);
        return panel;
    }

    /// <summary>A command row: its icon, its name and its place in the ribbon.</summary>
    private static DataTemplate CommandTemplate()
    {
        // The template is built in code with FrameworkElementFactory, and each row binds to a
        // CommandEntry's Icon, Header and Path.
        var root = new FrameworkElementFactory(typeof(StackPanel));
        root.SetValue(StackPanel.OrientationProperty, System.Windows.Controls.Orientation.Horizontal);

        var image = new FrameworkElementFactory(typeof(Image));
        image.SetValue(WidthProperty, 16d);
        image.SetValue(HeightProperty, 16d);
        image.SetValue(MarginProperty, new Thickness(0, 0, 6, 0));
        image.SetBinding(Image.SourceProperty, new System.Windows.Data.Binding(nameof(CommandEntry.Icon)));
        root.AppendChild(image);

        var name = new FrameworkElementFactory(typeof(TextBlock));
        name.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(CommandEntry.Header)));
        root.AppendChild(name);

        var path = new FrameworkElementFactory(typeof(TextBlock));
        // The leading spaces and the reduced opacity set the ribbon path apart from the command
        // name.
        path.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(CommandEntry.Path)) {
            StringFormat = "   {0}"
        });
        path.SetValue(OpacityProperty, 0.6);
        root.AppendChild(path);

        return new DataTemplate { VisualTree = root };
    }

    /// <summary>The custom group the selection is in, or that the user picked.</summary>
    private CustomGroupRow? SelectedCustomGroup()
        => _tree.SelectedItem is TreeViewItem { Tag: CustomGroupRow group } ? group
            : _tree.SelectedItem is TreeViewItem { Tag: CommandRow command } ? command.Group
            : null;

    /// <summary>New Group, on the selected tab, or on the first one.</summary>
    private void NewGroupOnSelection()
    {
        // Uses a selected tab directly; otherwise it finds the tab holding the selected group,
        // custom group or command. With nothing selected it falls back to the first tab, and with
        // no tabs it does nothing.
        var tab = (_tree.SelectedItem as TreeViewItem)?.Tag switch
        {
            TabRow row => row,
            _ when _tree.SelectedItem is TreeViewItem i
                => Rows.FirstOrDefault(r => r.Groups.Contains(i.Tag as GroupRow)
                    || r.Custom.Contains(i.Tag as CustomGroupRow)
                    || r.Custom.Contains((i.Tag as CommandRow)?.Group)),
            _ => null
        } ?? Rows.FirstOrDefault();
        if (tab is not null) NewGroup(Rows.IndexOf(tab));
    }

    /// <summary>Adds the selected command to the selected custom group.</summary>
    private void AddSelected()
    {
        // Does nothing unless a command is selected in the list.
        if (_commandList.SelectedItem is not CommandEntry entry) return;
        var group = SelectedCustomGroup();
        if (group is null)
        {
            MessageBox.Show(this,
                "Select one of your own groups (or click New Group) first. Commands can only be added to custom groups.",
                Title, MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        // The result is ignored, so adding a command the group already holds does nothing.
        AddCommand(group, entry);
    }

    /// <summary>Removes the selected command (or the selected custom group, with its commands).</summary>
    private void RemoveSelected()
    {
        // A selected command removes just that command; a selected custom group removes the group
        // with all its commands, and built-in groups or tabs are left alone.
        if (_tree.SelectedItem is TreeViewItem { Tag: CommandRow command })
            Remove(command.Group, command.Key);
        else if (_tree.SelectedItem is TreeViewItem { Tag: CustomGroupRow group })
            Remove(group);
    }

    /// <summary>Renames the selected custom group.</summary>
    private void RenameSelected(string name)
    {
        if (_tree.SelectedItem is not TreeViewItem { Tag: CustomGroupRow group } item) return;
        // Blank names are ignored, so the group keeps its previous name. The name is stored
        // untrimmed, and Read trims it.
        if (name.Trim().Length == 0 || group.Name == name) return;
        group.Name = name;
        // Patches the first TextBlock of the existing header instead of calling Refresh, so the
        // tree is not rebuilt.
        if (item.Header is StackPanel header
            && header.Children.OfType<TextBlock>().FirstOrDefault() is { } label)
            label.Text = name + " (custom)";
    }

    /// <summary>The group name box follows the selection.</summary>
    private void SyncGroupName()
    {
        var group = (_tree.SelectedItem as TreeViewItem)?.Tag as CustomGroupRow;
        // When anything other than a custom group is selected, the box is disabled and emptied.
        _groupName.IsEnabled = group is not null;
        _groupName.Text = group?.Name ?? string.Empty;
    }

    /// <summary>Moves the selected tab, or the selected custom command, up or down.</summary>
    private void MoveSelected(int delta)
    {
        // Only tabs and commands inside custom groups move; built-in groups and whole custom
        // groups do not.
        if (_tree.SelectedItem is TreeViewItem { Tag: TabRow tab })
            MoveTab(Rows.IndexOf(tab), delta);
        else if (_tree.SelectedItem is TreeViewItem { Tag: CommandRow command })
            MoveCommand(command.Group, command.Key, delta);
    }

    /// <summary>Reads the ribbon's tabs and groups, as <paramref name="layout"/> orders and hides them.</summary>
    private void Load(RibbonLayoutSettings layout)
    {
        // Tabs are keyed by header text, and the first tab wins for each duplicate header, so Rows
        // holds one row per distinct header.
        var tabs = RibbonCustomizer.MainTabs(_ribbon)
            .GroupBy(t => RibbonCustomizer.HeaderOf(t.Header))
            .ToDictionary(g => g.Key, g => g.First());
        // Orders the tabs by the ribbon's default order first, then applies the saved TabOrder on
        // top of it.
        var order = RibbonCustomizer.Order(
            RibbonCustomizer.Order(tabs.Keys.ToList(), RibbonCustomizer.DefaultOrder(_ribbon)), layout.TabOrder);
        Rows = order.Select(header =>
        {
            var groups = new List<GroupRow>();
            foreach (RibbonGroupBox box in tabs[header].Groups)
            {
                var groupHeader = RibbonCustomizer.HeaderOf(box.Header);
                // Skips blank headers, a repeated header within the tab, and group boxes tagged
                // "NortaRo.CustomRibbonGroup"; custom groups come back from layout.CustomGroups
                // instead.
                if (groupHeader.Length == 0 || groups.Any(x => x.Header == groupHeader)
                    || object.Equals(box.Tag, "NortaRo.CustomRibbonGroup")) continue;
                // A group is visible unless its tab-and-group key is listed in HiddenGroups.
                groups.Add(new GroupRow(groupHeader,
                    !layout.HiddenGroups.Contains(RibbonLayoutSettings.GroupKey(header, groupHeader)),
                    box.Icon as MediaImageSource));
            }
            var row = new TabRow(header, !layout.HiddenTabs.Contains(header), groups);
            // CustomGroups may be null; each group's command list is copied, so dialog edits don't
            // change the layout that was passed in.
            row.Custom.AddRange((layout.CustomGroups ?? new List<CustomRibbonGroup>())
                .Where(c => c.Tab == header)
                .Select(c => new CustomGroupRow(c.Name, c.Commands.ToList())));
            return row;
        }).ToList();
    }

    /// <summary>Rebuilds the tree, selecting the tab at <paramref name="select"/> or <paramref name="selectItem"/>.</summary>
    private void Refresh(int select = -1, object? selectItem = null)
    {
        // Every item and handler from the last build is discarded, and a tab is expanded only when
        // the selection below says so.
        _tree.Items.Clear();
        for (var index = 0; index < Rows.Count; index++)
        {
            var row = Rows[index];
            var tabBox = new CheckBox
            {
                Content = row.Header, IsChecked = row.Visible, FontWeight = FontWeights.SemiBold,
                VerticalAlignment = VerticalAlignment.Center
            };
            AutomationProperties.SetName(tabBox, row.Header + " tab");
            // Writes straight into the row model; no rebuild is needed because the checkbox
            // already shows the new state.
            tabBox.Click += (_, _) => row.Visible = tabBox.IsChecked == true;
            // The default select of -1 matches no index, so no tab is selected.
            var tabItem = new TreeViewItem { Header = tabBox, Tag = row, IsSelected = index == select };

            foreach (var group in row.Groups)
            {
                var panel = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
                var box = new CheckBox
                {
                    IsChecked = group.Visible, VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 4, 0)
                };
                AutomationProperties.SetName(box, row.Header + " " + group.Header + " group");
                box.Click += (_, _) => group.Visible = box.IsChecked == true;
                panel.Children.Add(box);
                if (group.Icon is not null)
                    panel.Children.Add(new Image
                    {
                        Source = group.Icon, Width = 16, Height = 16, Margin = new Thickness(0, 0, 6, 0),
                        VerticalAlignment = VerticalAlignment.Center
                    });
                panel.Children.Add(new TextBlock { Text = group.Header, VerticalAlignment = VerticalAlignment.Center });
                // Tagging the item with its GroupRow is how selection code later tells built-in
                // groups apart.
                tabItem.Items.Add(new TreeViewItem { Header = panel, Tag = group });
            }

            foreach (var custom in row.Custom)
            {
                var header = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
                header.Children.Add(new TextBlock
                {
                    Text = custom.Name + " (custom)", FontStyle = FontStyles.Italic,
                    VerticalAlignment = VerticalAlignment.Center
                });
                // Custom groups are always expanded and are selected when they are the same
                // instance as selectItem.
                var customItem = new TreeViewItem
                {
                    Header = header, Tag = custom, IsExpanded = true, IsSelected = selectItem == custom
                };
                AutomationProperties.SetName(customItem, row.Header + " " + custom.Name + " custom group");
                foreach (var key in custom.Commands)
                {
                    var panel = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
                    // A key with no known command is shown with no icon, as the key followed by
                    // "(not available)".
                    _commands.TryGetValue(key, out var entry);
                    if (entry?.Icon is MediaImageSource icon)
                        panel.Children.Add(new Image
                        {
                            Source = icon, Width = 16, Height = 16, Margin = new Thickness(0, 0, 6, 0),
                            VerticalAlignment = VerticalAlignment.Center
                        });
                    panel.Children.Add(new TextBlock
                    {
                        Text = entry?.Header ?? key + " (not available)", VerticalAlignment = VerticalAlignment.Center
                    });
                    // A new CommandRow is built on each rebuild; value equality with selectItem
                    // decides which one is selected.
                    var command = new CommandRow(custom, key);
                    customItem.Items.Add(new TreeViewItem
                    {
                        Header = panel, Tag = command, IsSelected = Equals(selectItem, command)
                    });
                }
                tabItem.Items.Add(customItem);
                // Expands the tab when the item to select is one of its custom groups or a command
                // inside one.
                if (selectItem == custom || selectItem is CommandRow selected && selected.Group == custom)
                    tabItem.IsExpanded = true;
            }

            _tree.Items.Add(tabItem);
        }
    }

    /// <summary>A button with an icon from the application's resources and a caption.</summary>
    private static Button SideButton(string text, string icon, Action click)
    {
        var content = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        // The icon is looked up in the application's resources; if there is no application or no
        // such resource, the button shows only its caption.
        if (Application.Current?.TryFindResource(icon) is MediaImageSource image)
            content.Children.Add(new Image
            {
                Source = image, Width = 16, Height = 16, Margin = new Thickness(0, 0, 6, 0),
                VerticalAlignment = VerticalAlignment.Center
            });
        content.Children.Add(new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center });
        var button = new Button
        {
            Content = content, ToolTip = text, Padding = new Thickness(10, 4, 10, 4),
            Margin = new Thickness(0, 0, 0, 6), HorizontalContentAlignment = HorizontalAlignment.Left
        };
        // The click handler calls the given action and ignores the event arguments.
        button.Click += (_, _) => click();
        return button;
    }

    /// <summary>One tab, with the tree of its groups.</summary>
    public sealed class TabRow(string header, bool visible, List<GroupRow> groups)
    {
        public string Header { get; } = header;
        public List<GroupRow> Groups { get; } = groups;
        /// <summary>The groups the user has made (and may rename).</summary>
        public List<CustomGroupRow> Custom { get; } = [];
        /// <summary>
        /// Set by the tab's checkbox; Read turns false into an entry in HiddenTabs.
        /// </summary>
        public bool Visible { get; set; } = visible;
    }

    /// <summary>One group, and whether it is shown.</summary>
    public sealed class GroupRow(string header, bool visible, MediaImageSource? icon)
    {
        public string Header { get; } = header;
        /// <summary>
        /// Set by the group's checkbox; Read turns false into a HiddenGroups key.
        /// </summary>
        public bool Visible { get; set; } = visible;
        /// <summary>The group icon, so the tree matches the ribbon.</summary>
        public MediaImageSource? Icon { get; } = icon;
    }

    /// <summary>A group the user made: a name and the commands it holds.</summary>
    public sealed class CustomGroupRow(string name, List<string> commands)
    {
        /// <summary>Its name, changed in the dialog.</summary>
        public string Name { get; set; } = name;
        /// <summary><see cref="RibbonCustomizer.CommandKey"/> keys, in order.</summary>
        public List<string> Commands { get; } = commands;
    }

    /// <summary>One command inside a custom group, found by its key.</summary>
    private sealed record CommandRow(CustomGroupRow Group, string Key);
}
