/*
 * Builds the Comments review panel in code: a toolbar docked at the top, an editor for a new
 * comment docked at the bottom, and a virtualized list of comment rows that fills the space left
 * between them. Every control binds by property path to the CommentsViewModel set as the panel's
 * DataContext, so the view keeps no comment state of its own. Small static helpers create the tool
 * buttons, the Delete All menu entries, the bound checkboxes and the row template, which is parsed
 * from XAML. Install creates the view model, hands it to the main view model and adds the panel as
 * a tab.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using NortaRo.App.ViewModels;
using NortaRo.App.ViewModels.Review;
using NortaRo.App.Views.Common;

namespace NortaRo.App.Views.Review;

/// <summary>The Comments panel: a toolbar, the comments list and the editor for a new comment.</summary>
public sealed class CommentsPanel : DockPanel
{
    public CommentsPanel(CommentsViewModel vm)
    {
        // The bindings below name only a path and no Source, so they all resolve against this view
        // model through DataContext inheritance.
        DataContext = vm;

        // Header toolbar: scope filters, the author name, navigation, Delete All and the marker switch.
        TextBlock nl = new() { Text = "Your name:" };
        nl.SetResourceReference(TextBlock.ForegroundProperty, "TextSecondaryBrush");
        TextBox nameBox = new() { Width = 140 };
        // With LostFocus as the trigger, AuthorName changes once the box loses focus, not on each
        // keystroke.
        nameBox.SetBinding(TextBox.TextProperty, new Binding("AuthorName") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
        AutomationProperties.SetName(nameBox, "Your name on comments");
        TextBlock summary = new() { TextWrapping = TextWrapping.Wrap };
        summary.SetBinding(TextBlock.TextProperty, new Binding("Summary"));
        summary.SetResourceReference(TextBlock.ForegroundProperty, "TextSecondaryBrush");

        Button previous = ToolButton("Previous", "Icon.CommentPrevious", "Go to the previous comment", "PreviousCommentCommand");
        Button next = ToolButton("Next", "Icon.CommentNext", "Go to the next comment (slide order; wraps at the end)", "NextCommentCommand");
        // The null command path leaves Delete All without a command, so clicking it only opens the
        // menu built next.
        Button deleteAll = ToolButton("Delete All", "Icon.DeleteAllComments", "Delete all comments on this slide or in the project (Ctrl+Z undoes it)", null);
        // With PlacementTarget and Bottom placement, the menu opens directly under the Delete All
        // button.
        ContextMenu menu = new() { PlacementTarget = deleteAll, Placement = PlacementMode.Bottom };
        // MenuEntry gives each item the view model as its DataContext, so the command binding
        // resolves whether or not the popup inherits a DataContext from the panel.
        menu.Items.Add(MenuEntry("Delete All Comments on This Slide", "DeleteAllOnSlideCommand", vm));
        menu.Items.Add(MenuEntry("Delete All Comments in the Project", "DeleteAllInProjectCommand", vm));
        deleteAll.ContextMenu = menu;
        // A left click opens the same menu that a right click shows through the ContextMenu
        // property.
        deleteAll.Click += (_, _) => menu.IsOpen = true;

        CheckBox markers = Check("Show markers", "ShowMarkers");
        markers.ToolTip = "Show the comment markers on the slide (the comments stay either way)";

        // The groups are laid out in this order and wrap onto new lines when the panel is narrow,
        // with the summary text last.
        WrapPanel toolbar = PanelToolbar.Create(new UIElement[]
        {
            PanelToolbar.Group(new UIElement[] { Check("All slides", "ShowAllSlides"), Check("Show resolved", "ShowResolved") }),
            PanelToolbar.Group(new UIElement[] { nl, nameBox }),
            PanelToolbar.Group(new UIElement[] { previous, next, deleteAll, markers }),
            summary,
        });
        AutomationProperties.SetAutomationId(toolbar, "CommentsToolbar");
        DockPanel.SetDock(toolbar, Dock.Top);
        // The docked children are added before the list because a DockPanel lets its last child
        // fill the remaining space.
        Children.Add(toolbar);

        // Editor for a new comment, docked at the bottom.
        DockPanel editor = new() { Margin = new Thickness(6, 2, 6, 6) };
        // Inside the editor, Add docks right and the pin checkbox docks bottom, so the text box
        // added last takes what is left.
        Button add = new() { Content = "Add comment", Padding = new Thickness(10, 2, 10, 2), Margin = new Thickness(6, 0, 0, 0), VerticalAlignment = VerticalAlignment.Top };
        add.SetBinding(ButtonBase.CommandProperty, new Binding("AddCommand"));
        DockPanel.SetDock(add, Dock.Right);
        CheckBox pin = Check("Pin to the selected object", "PinToSelection");
        pin.Margin = new Thickness(0, 2, 0, 0);
        DockPanel.SetDock(pin, Dock.Bottom);
        TextBox newText = new()
        {
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            MinHeight = 38,
            MaxHeight = 90,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        };
        // PropertyChanged pushes every keystroke to NewText at once, rather than waiting for the
        // box to lose focus.
        newText.SetBinding(TextBox.TextProperty, new Binding("NewText") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        AutomationProperties.SetName(newText, "New comment");
        editor.Children.Add(add);
        editor.Children.Add(pin);
        editor.Children.Add(newText);
        DockPanel.SetDock(editor, Dock.Bottom);
        // The editor goes in before the list so that the list stays the last child and fills the
        // middle.
        Children.Add(editor);

        // The comments list fills the rest.
        ItemsControl list = new() { Margin = new Thickness(6, 0, 6, 0), ItemTemplate = BuildRowTemplate() };
        list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Rows"));
        // A plain ItemsControl template has no ScrollViewer, so virtualization only works because
        // of the custom template and items panel set below.
        VirtualizingPanel.SetIsVirtualizing(list, true);
        list.Template = new ControlTemplate(typeof(ItemsControl))
        {
            VisualTree = Factory<ScrollViewer>(sv =>
            {
                sv.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
                // Item-based scrolling (CanContentScroll) is needed for the VirtualizingStackPanel
                // to create only the rows that are visible.
                sv.SetValue(ScrollViewer.CanContentScrollProperty, true);
                sv.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            }),
        };
        list.ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(VirtualizingStackPanel)));
        Children.Add(list);
    }

    /// <summary>
    /// Creates a template factory for T and lets the caller set its properties and children before
    /// the factory is returned.
    /// </summary>
    private static FrameworkElementFactory Factory<T>(Action<FrameworkElementFactory> init) where T : FrameworkElement
    {
        FrameworkElementFactory factory = new(typeof(T));
        init(factory);
        return factory;
    }

    /// <summary>
    /// The icon is a resource reference, so it follows later changes to the resource, and the
    /// command is bound only when a path is given.
    /// </summary>
    private static Button ToolButton(string caption, string iconKey, string tip, string? commandPath)
    {
        Image icon = new() { Width = 16, Height = 16, Margin = new Thickness(0, 0, 4, 0) };
        icon.SetResourceReference(Image.SourceProperty, iconKey);
        StackPanel content = new() { Orientation = Orientation.Horizontal };
        content.Children.Add(icon);
        content.Children.Add(new TextBlock { Text = caption, VerticalAlignment = VerticalAlignment.Center });
        Button button = new() { Content = content, ToolTip = tip, Padding = new Thickness(6, 1, 8, 1), Margin = new Thickness(0, 0, 6, 0) };
        if (commandPath != null)
            button.SetBinding(ButtonBase.CommandProperty, new Binding(commandPath));
        AutomationProperties.SetName(button, caption);
        return button;
    }

    /// <summary>
    /// Every entry shows the Delete All icon. The entry's DataContext is set to the view model here
    /// because the menu lives in a separate popup.
    /// </summary>
    private static MenuItem MenuEntry(string header, string commandPath, CommentsViewModel vm)
    {
        Image icon = new() { Width = 16, Height = 16 };
        icon.SetResourceReference(Image.SourceProperty, "Icon.DeleteAllComments");
        MenuItem item = new() { Header = header, Icon = icon, DataContext = vm };
        item.SetBinding(MenuItem.CommandProperty, new Binding(commandPath));
        return item;
    }

    /// <summary>
    /// The two-way binding lets the checkbox both show the view model flag and set it.
    /// </summary>
    private static CheckBox Check(string text, string path)
    {
        CheckBox box = new() { Content = text, Margin = new Thickness(0, 0, 12, 0), VerticalAlignment = VerticalAlignment.Center };
        box.SetBinding(ToggleButton.IsCheckedProperty, new Binding(path) { Mode = BindingMode.TwoWay });
        return box;
    }

    /// <summary>
    /// Each row binds to its own item, and the style triggers apply in order: an amber left bar by
    /// default, grey at 0.65 opacity when IsResolved is true, and a full border in
    /// SelectedBorderBrush when IsCurrent is true. For a row that is both resolved and current, the
    /// later trigger wins the BorderBrush, so it gets the selected border but keeps the 0.65
    /// opacity. The leading {} in the When format escapes the braces, so the time is shown after
    /// two spaces.
    /// </summary>
    private static DataTemplate BuildRowTemplate() => (DataTemplate)XamlReader.Parse("""
        <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation" xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml">
          <Border Margin="0,0,0,6" Padding="8,6" Background="{DynamicResource HoverBackgroundBrush}">
            <Border.Style><Style TargetType="Border">
              <Setter Property="BorderThickness" Value="3,0,0,0" /><Setter Property="BorderBrush" Value="#F59E0B" />
              <Style.Triggers>
              <DataTrigger Binding="{Binding IsResolved}" Value="True"><Setter Property="Opacity" Value="0.65" /><Setter Property="BorderBrush" Value="#9CA3AF" /></DataTrigger>
              <DataTrigger Binding="{Binding IsCurrent}" Value="True"><Setter Property="BorderThickness" Value="3,1,1,1" /><Setter Property="BorderBrush" Value="{DynamicResource SelectedBorderBrush}" /></DataTrigger>
            </Style.Triggers></Style></Border.Style>
            <StackPanel>
              <DockPanel>
                <TextBlock Text="{Binding Author}" FontWeight="SemiBold" Foreground="{DynamicResource TextPrimaryBrush}" />
                <TextBlock Text="{Binding When, StringFormat={}  {0}}" Foreground="{DynamicResource TextSecondaryBrush}" />
                <TextBlock Text="{Binding ResolvedMark}" Foreground="{DynamicResource TextSecondaryBrush}" />
              </DockPanel>
              <TextBlock Text="{Binding Target}" Foreground="{DynamicResource TextSecondaryBrush}" FontSize="11" TextTrimming="CharacterEllipsis" />
              <TextBlock Text="{Binding Text}" TextWrapping="Wrap" Margin="0,3,0,3" Foreground="{DynamicResource TextPrimaryBrush}" />
              <ItemsControl ItemsSource="{Binding Replies}" Margin="14,0,0,3">
                <ItemsControl.ItemTemplate><DataTemplate><TextBlock Text="{Binding}" TextWrapping="Wrap" Foreground="{DynamicResource TextSecondaryBrush}" /></DataTemplate></ItemsControl.ItemTemplate>
              </ItemsControl>
              <DockPanel>
                <Button DockPanel.Dock="Right" Content="Reply" Command="{Binding ReplyCommand}" Padding="8,0" Margin="4,0,0,0" />
                <TextBox Text="{Binding ReplyText, UpdateSourceTrigger=PropertyChanged}" AutomationProperties.Name="Reply" />
              </DockPanel>
              <StackPanel Orientation="Horizontal" Margin="0,4,0,0">
                <Button Content="Go to" Command="{Binding GoToCommand}" Padding="8,0" Margin="0,0,6,0" />
                <Button Content="Resolve / Reopen" Command="{Binding ToggleResolvedCommand}" Padding="8,0" Margin="0,0,6,0" />
                <Button Content="Delete" Command="{Binding DeleteCommand}" Padding="8,0" />
              </StackPanel>
            </StackPanel>
          </Border>
        </DataTemplate>
        """);

    /// <summary>Installs the Comments panel (the comments list and editor).</summary>
    public static void Install(System.Windows.Controls.TabControl tabs, MainViewModel main)
    {
        // The view model is assigned to main.Comments before the panel exists, so the main view
        // model can reach it even though the panel has not been built yet.
        CommentsViewModel comments = new(main);
        main.Comments = comments;
        System.Windows.Controls.TabItem tab = new() { Header = Docking.TabHeaders.Create("Icon.Comment", "Comments"), Content = new CommentsPanel(comments) };
        // The panel id "comments" is attached to the tab through the docking properties, and the
        // tab is then appended last in the tab control.
        Docking.DockingProperties.SetPanelId(tab, "comments");
        tabs.Items.Add(tab);
    }
}
