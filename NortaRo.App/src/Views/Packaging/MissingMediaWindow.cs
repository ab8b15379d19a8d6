/*
 * Builds a modeless window in code whose status text, missing-media list and action buttons all
 * bind to the view model set as DataContext. The only public entry is ShowFor, which sets Owner
 * before showing the window so that the centred startup placement has an owner to centre on.
 * Status and buttons dock to the top and bottom, and the list fills the space left between them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using NortaRo.App.ViewModels.Packaging;

namespace NortaRo.App.Views.Packaging;

/// <summary>Modeless Find Missing Media window: missing references, relink actions.</summary>
public sealed class MissingMediaWindow : Window
{
   private MissingMediaWindow(MissingMediaViewModel vm)
   {
      DataContext = vm;
      Title = "Find Missing Media";
      Width = 600;
      Height = 420;
      WindowStartupLocation = WindowStartupLocation.CenterOwner;
      ShowInTaskbar = false;
      // SetResourceReference looks the brush up by key at run time, so the background follows
      // later changes to that resource.
      SetResourceReference(BackgroundProperty, "PaneBackgroundBrush");

      var status = new TextBlock { Margin = new Thickness(12, 12, 12, 6), TextWrapping = TextWrapping.Wrap };
      status.SetBinding(TextBlock.TextProperty, new Binding(nameof(MissingMediaViewModel.Status)));

      var view = new GridView();
      view.Columns.Add(new GridViewColumn { Header = "File", Width = 260, DisplayMemberBinding = new Binding(nameof(MissingMediaRow.Name)) });
      view.Columns.Add(new GridViewColumn { Header = "Used", Width = 220, DisplayMemberBinding = new Binding(nameof(MissingMediaRow.Description)) });
      var list = new ListView { View = view, Margin = new Thickness(12, 0, 12, 8) };
      list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(MissingMediaViewModel.Rows)));
      // TwoWay writes the user's pick back to Selected, and changes to Selected in the view model
      // move the list's selection.
      list.SetBinding(Selector.SelectedItemProperty, new Binding(nameof(MissingMediaViewModel.Selected)) { Mode = BindingMode.TwoWay });

      var buttons = new WrapPanel { Margin = new Thickness(12, 0, 12, 12) };
      buttons.Children.Add(Button("Locate...", nameof(MissingMediaViewModel.LocateCommand)));
      buttons.Children.Add(Button("Search folder...", nameof(MissingMediaViewModel.SearchFolderCommand)));
      buttons.Children.Add(Button("Remove from project", nameof(MissingMediaViewModel.RemoveCommand)));
      // IsCancel makes Escape raise this Click, which closes the window.
      var close = new Button { Content = "Close", IsCancel = true, Padding = new Thickness(12, 3, 12, 3) };
      close.Click += (_, _) => Close();
      buttons.Children.Add(close);

      var panel = new DockPanel();
      DockPanel.SetDock(status, Dock.Top);
      DockPanel.SetDock(buttons, Dock.Bottom);
      panel.Children.Add(status);
      panel.Children.Add(buttons);
      // DockPanel's last child takes the remaining space, so the list must be added after status
      // and buttons.
      panel.Children.Add(list);
      Content = panel;
   }

   public static void ShowFor(Window owner, MissingMediaViewModel vm)
   {
      new MissingMediaWindow(vm) { Owner = owner }.Show();
   }

   private static Button Button(string text, string commandPath)
   {
      var button = new Button { Content = text, Margin = new Thickness(0, 0, 8, 0), Padding = new Thickness(12, 3, 12, 3) };
      // The binding has no source of its own, so it resolves against the DataContext that the
      // button inherits from the window.
      button.SetBinding(ButtonBase.CommandProperty, new Binding(commandPath));
      return button;
   }
}
