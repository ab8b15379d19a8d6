using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using NortaRo.App.ViewModels;
using NortaRo.App.ViewModels.Content;
using NortaRo.Core.Model;

namespace NortaRo.App.Views.Content;

/// <summary>The Character Editor dialog: pages, state, colours and the tile grid of a <see cref="CharacterEditorViewModel"/>; OK applies it as one undoable step.</summary>
public static class CharacterEditorWindow
{
    /// <summary>Edits <paramref name="character"/> (in the state being edited on the canvas, if any).</summary>
    public static void Show(Window owner, DocumentViewModel doc, CharacterObject character)
    {
        var editor = new CharacterEditorViewModel(character,
            ReferenceEquals(doc.EditingStateObject, character) ? doc.EditingStateName : null, doc.Project.Theme);

        var pages = new ListBox { ItemsSource = editor.Pages, DisplayMemberPath = nameof(CharacterEditorPageItem.Caption), MinWidth = 120, Margin = new Thickness(0, 0, 8, 0) };
        pages.SetBinding(Selector.SelectedItemProperty, new Binding(nameof(editor.SelectedPage)) { Source = editor, Mode = BindingMode.TwoWay });
        DockPanel.SetDock(pages, Dock.Left);

        var states = new ComboBox { ItemsSource = editor.States, MinWidth = 140 };
        states.SetBinding(Selector.SelectedItemProperty, new Binding(nameof(editor.SelectedState)) { Source = editor, Mode = BindingMode.TwoWay });
        var editing = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 0, 0) };
        editing.SetBinding(TextBlock.TextProperty, new Binding(nameof(editor.EditingText)) { Source = editor });
        var top = new StackPanel { Margin = new Thickness(0, 0, 0, 8) };
        top.Children.Add(new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Children = { states, new Button { Content = "Add Expression States", Command = editor.AddExpressionStatesCommand, Margin = new Thickness(8, 0, 0, 0) }, editing },
        });
        foreach (var name in new[] { nameof(editor.Skin), nameof(editor.Clothes), nameof(editor.Ink), nameof(editor.Filter) })
        {
            var box = new TextBox { MinWidth = 160 };
            box.SetBinding(TextBox.TextProperty, new Binding(name) { Source = editor, Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = name == nameof(editor.Filter) ? UpdateSourceTrigger.PropertyChanged : UpdateSourceTrigger.LostFocus });
            top.Children.Add(DialogShell.Row(name, box));
        }
        DockPanel.SetDock(top, Dock.Top);

        // The selected tiles get a highlighted border.
        var tileStyle = new Style(typeof(Button));
        var selected = new DataTrigger { Binding = new Binding(nameof(CharacterPickerTile.IsSelected)), Value = true };
        selected.Setters.Add(new Setter(Control.BorderBrushProperty, SystemColors.HighlightBrush));
        selected.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(3)));
        tileStyle.Triggers.Add(selected);

        var grid = new StackPanel();
        void Fill()
        {
            grid.Children.Clear();
            foreach (var row in editor.Rows)
            {
                if (row.Header is { } header)
                {
                    grid.Children.Add(new TextBlock { Text = header, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 8, 0, 4) });
                    continue;
                }
                var line = new StackPanel { Orientation = Orientation.Horizontal };
                foreach (var tile in row.Tiles)
                {
                    var image = new Image { Width = 72, Height = 72 };
                    image.SetBinding(Image.SourceProperty, new Binding(nameof(CharacterPickerTile.Thumbnail)));
                    line.Children.Add(new Button
                    {
                        DataContext = tile, Style = tileStyle, Command = tile.PickCommand, Margin = new Thickness(2), Width = 96,
                        Content = new StackPanel { Children = { image, new TextBlock { Text = tile.Caption, TextTrimming = TextTrimming.CharacterEllipsis, HorizontalAlignment = HorizontalAlignment.Center } } },
                    });
                }
                grid.Children.Add(line);
            }
        }
        Fill();
        editor.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(editor.Rows)) Fill(); };

        var body = new DockPanel { Children = { top, pages, new ScrollViewer { Content = grid } } };
        if (DialogShell.Run(owner, "Character Editor · " + character.Name, body, 900, 700))
            editor.Apply(doc);
    }
}
