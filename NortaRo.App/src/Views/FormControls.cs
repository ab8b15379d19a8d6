using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace NortaRo.App.Views;

/// <summary>
/// Small WPF control factories shared by the content-object detail forms. Simple editors commit
/// on focus-loss / change.
/// </summary>
internal static class FormControls
{
    public static TextBlock Caption(string text, bool secondary = true, bool wrap = true, bool small = false)
    {
        var block = new TextBlock
        {
            Text = text,
            FontWeight = secondary ? FontWeights.Normal : FontWeights.SemiBold,
            Margin = new Thickness(0, 10, 0, 3),
            TextWrapping = wrap ? TextWrapping.Wrap : TextWrapping.NoWrap,
        };
        if (small) block.FontSize = 11;
        // A resource reference, not a fixed brush, so the text follows theme changes at runtime.
        block.SetResourceReference(TextBlock.ForegroundProperty, secondary ? "TextSecondaryBrush" : "TextPrimaryBrush");
        return block;
    }

    public static TextBlock Heading(string text)
    {
        var block = new TextBlock
        {
            Text = text,
            FontSize = 15,
            FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(0, 18, 0, 4),
        };
        block.SetResourceReference(TextBlock.ForegroundProperty, "TextPrimaryBrush");
        return block;
    }

    /// <summary>
    /// A text editor committing on focus loss (and Enter for single-line). <paramref name="automationName"/>
    /// labels the field for UI Automation.
    /// </summary>
    public static TextBox Text(string value, Action<string> commit, bool multiLine = false,
        double minWidth = 0, string? automationName = null)
    {
        var box = new TextBox
        {
            Text = value,
            AcceptsReturn = multiLine,
            TextWrapping = multiLine ? TextWrapping.Wrap : TextWrapping.NoWrap,
            MinHeight = multiLine ? 60 : 0,
            MinWidth = minWidth,
            VerticalScrollBarVisibility = multiLine ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled,
            Padding = new Thickness(6, 4, 6, 4),
        };
        if (automationName is not null)
        {
            System.Windows.Automation.AutomationProperties.SetName(box, automationName);
        }

        string original = value;
        void Commit()
        {
            // original tracks the last committed text, so Enter followed by focus loss commits
            // once, and reverting to the committed text commits nothing.
            if (box.Text == original)
            {
                return;
            }
            original = box.Text;
            commit(box.Text);
        }
        box.LostKeyboardFocus += (_, _) => Commit();
        if (!multiLine)
        {
            box.KeyDown += (_, e) =>
            {
                if (e.Key == System.Windows.Input.Key.Enter)
                {
                    Commit();
                }
            };
        }
        return box;
    }

    /// <summary>A numeric editor committing on focus loss, valid inside [min, max].</summary>
    public static TextBox Number(double value, Action<double> commit, double min = double.MinValue,
        double max = double.MaxValue, double width = 70, string? name = null)
    {
        // "0.###" shows at most three decimals, e.g. 2.34567 appears as "2.346" and 4.0 as "4".
        var box = Text(value.ToString("0.###", CultureInfo.InvariantCulture), s =>
        {
            // Commas become dots so "1,5" parses as 1.5 under the invariant culture. Text that
            // still fails to parse is dropped without a commit, and the box keeps what was typed.
            if (double.TryParse(s.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double v))
            {
                // Out-of-range input is pulled to the nearest bound rather than rejected, e.g. 150
                // with max 100 commits 100.
                commit(Math.Clamp(v, min, max));
            }
        }, minWidth: width, automationName: name);
        box.Width = width;
        return box;
    }

    /// <summary>A drop-down committing the chosen value as one undoable property change.</summary>
    public static ComboBox Combo(IEnumerable<(string Text, object? Value)> options, object? selected,
        Action<object?> commit, double width = 150, string? name = null)
    {
        var cb = new ComboBox { MinWidth = width, DisplayMemberPath = nameof(ComboOption.Text), Padding = new Thickness(6, 3, 6, 3) };
        var items = options.Select(o => new ComboOption(o.Text, o.Value)).ToList();
        foreach (var o in items)
        {
            cb.Items.Add(o);
        }
        cb.SelectedItem = items.FirstOrDefault(o => Equals(o.Value, selected));
        // With no matching option the first one is shown. Since this happens before the control is
        // loaded, that fallback is never committed, so the model keeps its unmatched value.
        if (cb.SelectedItem is null && items.Count > 0)
        {
            cb.SelectedIndex = 0;
        }
        if (name is not null)
        {
            System.Windows.Automation.AutomationProperties.SetName(cb, name);
        }
        cb.SelectionChanged += (_, e) =>
        {
            // Skip the programmatic SelectedItem assignment above (the control is not yet
            // loaded then); re-committing the same value would waste a no-op command.
            if (!cb.IsLoaded || e.AddedItems.Count == 0)
            {
                return;
            }
            var chosen = (ComboOption)e.AddedItems[0]!;
            // selected is captured by the closure and updated after each commit, so picking the
            // current value again produces no command.
            if (!Equals(chosen.Value, selected))
            {
                selected = chosen.Value;
                commit(chosen.Value);
            }
        };
        cb.Loaded += (_, _) => { };
        return cb;
    }

    public sealed record ComboOption(string Text, object? Value)
    {
        /// <summary>
        /// Returns Text so the item reads as its label wherever the control falls back to ToString,
        /// such as keyboard text search.
        /// </summary>
        public override string ToString() => Text;
    }

    /// <summary>A boolean property editor committing immediately.</summary>
    public static CheckBox Check(string text, bool value, Action<bool> commit)
    {
        var cb = new CheckBox
        {
            Content = text,
            IsChecked = value,
            Margin = new Thickness(0, 4, 14, 4),
            VerticalAlignment = VerticalAlignment.Center,
        };
        // Click fires only on user interaction, so assigning IsChecked above never triggers a
        // commit.
        cb.Click += (_, _) => commit(cb.IsChecked == true);
        return cb;
    }

    public static Button SmallButton(string text, Action click, string? tooltip = null, double width = 0)
    {
        var b = new Button
        {
            Content = text,
            Padding = new Thickness(8, 3, 8, 3),
            Margin = new Thickness(0, 0, 6, 0),
            ToolTip = tooltip,
        };
        if (width > 0)
        {
            b.MinWidth = width;
        }
        if (tooltip is not null)
        {
            System.Windows.Automation.AutomationProperties.SetName(b, tooltip);
        }
        b.Click += (_, _) => click();
        return b;
    }

    /// <summary>
    /// A disclosure area that keeps the more-specialised controls out of the way: the primary
    /// action stays visible, the detail one click away. <paramref name="toggled"/> reports whether
    /// the section is expanded.
    /// </summary>
    public static System.Windows.Controls.Expander MoreOptions(System.Windows.UIElement content,
        bool open, Action<bool>? toggled = null, string? tooltip = null, string name = "More options")
    {
        var expander = new Expander
        {
            Header = "More options",
            IsExpanded = open,
            Content = content,
            Margin = new Thickness(0, 12, 0, 0),
            ToolTip = tooltip,
        };
        System.Windows.Automation.AutomationProperties.SetName(expander, name);
        // Handlers are attached after IsExpanded is set, so the initial state is not reported
        // through toggled.
        if (toggled is not null)
        {
            expander.Expanded += (_, _) => toggled(true);
            expander.Collapsed += (_, _) => toggled(false);
        }
        return expander;
    }

    /// <summary>
    /// Reconciles a content list to exactly <paramref name="lines"/> as ONE undoable step:
    /// existing items are retexted by index, missing ones appended, surplus removed. Editing a
    /// bullet list therefore never silently creates/deletes items one keystroke at a time.
    /// </summary>
    public static NortaRo.Core.Commands.IModelCommand Reconcile<T>(
        IList<T> list, IReadOnlyList<string> lines, Func<T, string> getText,
        Func<T, string, NortaRo.Core.Commands.IModelCommand> setText,
        Func<string, T> create, string description) where T : class
    {
        // Nothing here touches the list. The commands are only built, and the list changes when
        // the composite runs.
        var ops = new List<NortaRo.Core.Commands.IModelCommand>();
        // Items are matched by position, e.g. list [a,b,c] with lines [a,x] yields one retext
        // (b→x) and one removal (c). Unchanged lines add no command.
        for (int i = 0; i < lines.Count; i++)
        {
            if (i < list.Count)
            {
                if (getText(list[i]) != lines[i])
                {
                    ops.Add(setText(list[i], lines[i]));
                }
            }
            else
            {
                // Appends run in line order, so new items keep the order of the typed lines.
                ops.Add(new NortaRo.Core.Commands.InsertItemCommand<T>(list, create(lines[i])));
            }
        }
        // Removal walks from the end down to lines.Count. Each command captures the item itself
        // rather than its index, so with 5 items and 3 lines, items 4 then 3 are removed. Empty
        // lines removes every item.
        for (int i = list.Count - 1; i >= lines.Count; i--)
        {
            ops.Add(new NortaRo.Core.Commands.RemoveItemCommand<T>(list, list[i]));
        }
        // Always returns a composite, even when ops is empty.
        return new NortaRo.Core.Commands.CompositeCommand(description, ops);
    }

    /// <summary>Lays controls out in one horizontal row.</summary>
    public static StackPanel Row(params UIElement[] children)
    {
        var p = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 2) };
        foreach (var c in children)
        {
            p.Children.Add(c);
        }
        return p;
    }

    public static WrapPanel Wrap(params UIElement[] children)
    {
        var p = new WrapPanel { Margin = new Thickness(0, 2, 0, 2) };
        foreach (var c in children)
        {
            p.Children.Add(c);
        }
        return p;
    }

    /// <summary>A caption above a control.</summary>
    public static StackPanel Field(string label, UIElement control)
    {
        var p = new StackPanel { Margin = new Thickness(0, 0, 16, 6) };
        var caption = new TextBlock
        {
            Text = label,
            FontSize = 11,
        };
        // Bound by resource reference so a theme switch recolours existing captions.
        caption.SetResourceReference(TextBlock.ForegroundProperty, "TextSecondaryBrush");
        p.Children.Add(caption);
        p.Children.Add(control);
        return p;
    }

    /// <summary>
    /// Splits list-item text into trimmed non-empty lines.
    /// </summary>
    public static List<string> Lines(string text) =>
        text.Replace("\r\n", "\n").Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
}
