using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;

namespace NortaRo.App.Views;

/// <summary>
/// Titled command column hosted by the ribbon Backstage. A title line is inserted above the
/// <see cref="BackstageCommand"/> children; the column is left-aligned and kept narrow.
/// </summary>
public sealed class BackstageCommandsPanel : StackPanel
{
    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }
    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(nameof(Title), typeof(string), typeof(BackstageCommandsPanel), new(""));

    public BackstageCommandsPanel()
    {
        // Kept narrow and left-aligned so command rows do not stretch across the wide Backstage.
        MaxWidth = 640;
        HorizontalAlignment = HorizontalAlignment.Left;

        SetResourceReference(TextElement.ForegroundProperty, "TextPrimaryBrush");
    }

    /// <summary>
    /// The title is inserted in OnInitialized, after XAML children are added, so Insert at 0 places
    /// it above them.
    /// </summary>
    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);
        var title = new TextBlock { FontSize = 24, FontWeight = FontWeights.SemiBold, Margin = new(0, 0, 0, 16) };
        // Bound to this panel's own Title, so later changes to Title update the heading.
        title.SetBinding(TextBlock.TextProperty, new Binding(nameof(Title)) { Source = this });
        Children.Insert(0, title);
    }
}
