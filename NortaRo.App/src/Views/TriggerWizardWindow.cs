using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using NortaRo.App.ViewModels.Properties;
using NortaRo.App.ViewModels.Triggers;

namespace NortaRo.App.Views;

/// <summary>The trigger wizard: the action, the event, the conditions and the else-if branches,
/// each a kind with its fields, and the sentence the trigger reads as.</summary>
public static class TriggerWizardWindow
{
    /// <summary>True when the trigger was confirmed.</summary>
    public static bool ShowDialog(Window owner, TriggerWizardViewModel vm)
    {
        var sentence = new TextBlock { TextWrapping = TextWrapping.Wrap, FontStyle = FontStyles.Italic, Margin = new Thickness(0, 0, 0, 10) };
        sentence.SetBinding(TextBlock.TextProperty, new Binding(nameof(TriggerWizardViewModel.Sentence)) { Source = vm });
        var enabled = new CheckBox { Content = "Enabled", IsChecked = vm.Enabled, Margin = new Thickness(0, 8, 0, 0) };
        enabled.Click += (_, _) => vm.Enabled = enabled.IsChecked == true;
        var conditions = new StackPanel();
        Rows(conditions, vm.Conditions, Condition);
        var elseIfs = new StackPanel();
        Rows(elseIfs, vm.ElseIfs, ElseIf);
        var body = new StackPanel
        {
            Children =
            {
                sentence,
                Part(vm.Action), Part(vm.Event),
                new TextBlock { Text = "Conditions", FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 10, 0, 4) },
                conditions, Button("Add Condition", vm.AddConditionCommand),
                new TextBlock { Text = "Else if", FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 10, 0, 4) },
                elseIfs, Button("Add Else If", vm.AddElseIfCommand),
                enabled,
            },
        };
        var scroll = new ScrollViewer { Content = body, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        return DialogShell.Run(owner, vm.IsNew ? "New Trigger" : "Edit Trigger", scroll, 620, 640);
    }

    /// <summary>Keeps <paramref name="panel"/> showing one element per item of <paramref name="items"/>.</summary>
    private static void Rows<T>(StackPanel panel, ObservableCollection<T> items, Func<T, FrameworkElement> build)
    {
        void Build()
        {
            panel.Children.Clear();
            foreach (var item in items) panel.Children.Add(build(item));
        }
        Build();
        items.CollectionChanged += (_, _) => Build();
    }

    /// <summary>A record: its caption, the kind picker and the fields of the chosen kind.</summary>
    private static FrameworkElement Part(RecordPart part)
    {
        var kind = new ComboBox { ItemsSource = part.Kinds, MinWidth = 220 };
        kind.SetBinding(Selector.SelectedItemProperty, new Binding(nameof(RecordPart.Kind)) { Source = part, Mode = BindingMode.TwoWay });
        var fields = new Fluent.RibbonGroupBox();
        void Build()
        {
            fields.Items.Clear();
            foreach (var editor in part.Fields) RibbonSectionHost.AddEditor(fields, editor, null);
        }
        Build();
        part.Fields.CollectionChanged += (_, _) => Build();
        return new StackPanel { Margin = new Thickness(0, 4, 0, 4), Children = { DialogShell.Row(part.Caption, kind), fields } };
    }

    private static FrameworkElement Condition(ConditionRow row)
    {
        var or = new CheckBox { Content = "Or (instead of And)", IsChecked = row.IsOr };
        or.Click += (_, _) => row.IsOr = or.IsChecked == true;
        return new Border
        {
            BorderThickness = new Thickness(1, 0, 0, 0), Padding = new Thickness(8, 0, 0, 0), Margin = new Thickness(0, 0, 0, 6),
            BorderBrush = System.Windows.Media.Brushes.Gray,
            Child = new StackPanel { Children = { or, Part(row.Part), Button("Remove", row.RemoveCommand) } },
        };
    }

    private static FrameworkElement ElseIf(ElseIfRow row)
    {
        var conditions = new StackPanel();
        Rows(conditions, row.Conditions, Condition);
        return new Border
        {
            BorderThickness = new Thickness(1, 0, 0, 0), Padding = new Thickness(8, 0, 0, 0), Margin = new Thickness(0, 0, 0, 6),
            BorderBrush = System.Windows.Media.Brushes.Gray,
            Child = new StackPanel { Children = { conditions, Button("Add Condition", row.AddConditionCommand), Part(row.Action), Button("Remove Else If", row.RemoveCommand) } },
        };
    }

    private static Button Button(string text, System.Windows.Input.ICommand command)
        => new() { Content = text, Command = command, HorizontalAlignment = HorizontalAlignment.Left, Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(0, 2, 0, 2) };
}
