/*
 * Shows an italic overlay inside a ComboBox while the attached Enabled property is true. Turning
 * it on subscribes to Loaded, Unloaded and SelectionChanged, and while the combo is loaded four
 * SelfWatch properties follow its selected item, items source, text and placeholder. Every one of
 * these signals ends in Update, which finds or adds the named TextBlock in the template panel and
 * fills it from FallbackText. Watches are attached on load and dropped on unload.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace NortaRo.App.Views;

/// <summary>
/// Overlays a <see cref="ComboBox"/> with the text of a selection that is not in its list or, while its text
/// box is empty, with its placeholder.
/// </summary>
public static class RibbonComboDisplay
{
    /// <summary>
    /// Update finds an existing overlay by this name, so repeated updates reuse one TextBlock
    /// instead of adding another each time.
    /// </summary>
    public const string PlaceholderName = "PlaceholderText";

    public static readonly DependencyProperty EnabledProperty =
        DependencyProperty.RegisterAttached(
            "Enabled", typeof(bool), typeof(RibbonComboDisplay),
            new PropertyMetadata(false, OnEnabledChanged));

    public static bool GetEnabled(DependencyObject d) => (bool)d.GetValue(EnabledProperty);
    public static void SetEnabled(DependencyObject d, bool v) => d.SetValue(EnabledProperty, v);

    private static void OnEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ComboBox cb)
        {
            return;
        }
        // Everything is detached first in every case, so setting Enabled to true again never
        // subscribes twice and setting it to false leaves nothing attached.
        cb.Loaded -= OnLoaded;
        cb.Unloaded -= OnUnloaded;
        cb.SelectionChanged -= OnChanged;
        Unwatch(cb);

        if (e.NewValue is not true)
        {
            return;
        }
        cb.Loaded += OnLoaded;
        cb.Unloaded += OnUnloaded;
        cb.SelectionChanged += OnChanged;
        // A combo that is not loaded yet gets its watches and first update from OnLoaded instead.
        if (!cb.IsLoaded)
        {
            return;
        }
        Watch(cb);
        Update(cb);
    }

    private static readonly DependencyProperty SelectedItemWatch =
        SelfWatch.Register(nameof(SelectedItemWatch), typeof(RibbonComboDisplay), OnValueChanged);
    private static readonly DependencyProperty ItemsSourceWatch =
        SelfWatch.Register(nameof(ItemsSourceWatch), typeof(RibbonComboDisplay), OnValueChanged);
    private static readonly DependencyProperty TextWatch =
        SelfWatch.Register(nameof(TextWatch), typeof(RibbonComboDisplay), OnValueChanged);
    private static readonly DependencyProperty PlaceholderWatch =
        SelfWatch.Register(nameof(PlaceholderWatch), typeof(RibbonComboDisplay), OnValueChanged);

    private static void Watch(ComboBox cb)
    {
        SelfWatch.Watch(cb, SelectedItemWatch, Selector.SelectedItemProperty);
        SelfWatch.Watch(cb, ItemsSourceWatch, ItemsControl.ItemsSourceProperty);
        SelfWatch.Watch(cb, TextWatch, ComboBox.TextProperty);
        SelfWatch.Watch(cb, PlaceholderWatch, Combo.PlaceholderProperty);
    }

    private static void Unwatch(ComboBox cb)
    {
        SelfWatch.Unwatch(cb, SelectedItemWatch);
        SelfWatch.Unwatch(cb, ItemsSourceWatch);
        SelfWatch.Unwatch(cb, TextWatch);
        SelfWatch.Unwatch(cb, PlaceholderWatch);
    }

    private static void OnLoaded(object sender, RoutedEventArgs e)
    {
        Watch((ComboBox)sender);
        Update((ComboBox)sender);
    }

    private static void OnUnloaded(object sender, RoutedEventArgs e) => Unwatch((ComboBox)sender);

    private static void OnChanged(object sender, SelectionChangedEventArgs e)
    {
        // Updates the combo that raised the event and skips the event when its source is not a
        // ComboBox.
        if (e.OriginalSource is ComboBox cb)
        {
            Update(cb);
        }
    }

    private static void OnValueChanged(DependencyObject d)
    {
        if (d is ComboBox cb)
        {
            Update(cb);
        }
    }

    /// <summary>
    /// The text to show over the combo: the text of a selected item that is not in the list, otherwise the
    /// placeholder while the text box is empty.
    /// </summary>
    internal static string FallbackText(ComboBox cb, bool textBoxHasText)
    {
        // With no selection, an empty text box shows the placeholder and typed text shows nothing.
        // A selected item with SelectedIndex -1 is not in the list, so its own text is shown; a
        // listed selection returns "" because the combo displays it itself.
        if (cb.SelectedItem is null)
        {
            return textBoxHasText ? "" : Combo.GetPlaceholder(cb);
        }
        return cb.SelectedIndex < 0 ? ComboSearch.TextOf(cb, cb.SelectedItem) : "";
    }

    private static void Update(ComboBox cb)
    {
        // Applying the template first lets FindName see the parts; without a content site whose
        // parent is a Panel there is nowhere to place the overlay, so nothing happens.
        cb.ApplyTemplate();
        if (cb.Template?.FindName("PART_ContentSite", cb) is not FrameworkElement site
            || site.Parent is not Panel panel)
        {
            return;
        }
        if (!panel.ClipToBounds)
        {
            // Clipping cuts the overlay off at the panel edge when it is wider than the panel.
            panel.ClipToBounds = true;
        }
        var text = panel.Children.OfType<TextBlock>().FirstOrDefault(t => t.Name == PlaceholderName);
        if (text is null)
        {
            // Hit testing is off so clicks on the overlay reach the combo underneath.
            text = new TextBlock
            {
                Name = PlaceholderName,
                IsHitTestVisible = false,
                VerticalAlignment = VerticalAlignment.Center,
                FontStyle = FontStyles.Italic,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Margin = new Thickness(6, 0, 22, 0),
                Opacity = 0.65,
            };
            panel.Children.Add(text);
        }

        var textBox = cb.Template.FindName("PART_EditableTextBox", cb) as TextBox;
        // The text box only counts when the combo is editable, so text in a non-editable combo's
        // text box does not hide the placeholder.
        var content = FallbackText(cb, cb.IsEditable && textBox?.Text?.Length > 0);
        text.Text = content;
        // An empty result collapses the overlay so it takes no space.
        text.Visibility = content.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
    }
}
