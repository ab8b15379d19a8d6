using System.Windows;
using System.Windows.Controls;

namespace NortaRo.App.Views;

/// <summary>
/// Attached behaviour that shrinks the Backstage's visible command rows so they fit the available
/// height, between <see cref="MinRow"/> and <see cref="FullRow"/>.
/// </summary>
public static class BackstageFit
{
    /// <summary>Height of a full-size command row; at this height rows keep their natural size.</summary>
    public const double FullRow = 38;
    /// <summary>
    /// Rows never shrink below this height even if they then overflow the available room.
    /// </summary>
    public const double MinRow = 26;

    public static readonly DependencyProperty EnabledProperty = DependencyProperty.RegisterAttached(
        "Enabled", typeof(bool), typeof(BackstageFit), new PropertyMetadata(false, OnEnabled));

    public static bool GetEnabled(DependencyObject d) => (bool)d.GetValue(EnabledProperty);
    public static void SetEnabled(DependencyObject d, bool v) => d.SetValue(EnabledProperty, v);

    private static void OnEnabled(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Control c || e.NewValue is not true)
            return;
        // Handlers are only ever added, never removed; setting Enabled true twice attaches them
        // twice.
        c.SizeChanged += delegate { Fit(c); };
        c.Loaded += delegate { Fit(c); };
    }

    /// <summary>
    /// Row height that shares <paramref name="room"/> among <paramref name="rows"/> rows, clamped to
    /// the allowed range; full height when there is nothing to share.
    /// </summary>
    public static double RowHeight(double room, int rows) =>
        rows <= 0 || room <= 0 ? FullRow :
        Math.Clamp(Math.Floor(room / rows), MinRow, FullRow);

    public static void Fit(Control c)
    {
        if (c is not ItemsControl items || c.ActualHeight <= 0)
            return;
        // When the back button is absent, 48 is reserved in its place.
        var back = c.Template?.FindName("PART_BackButton", c) as FrameworkElement;
        // Only items that are themselves elements are counted; collapsed or hidden rows take no
        // share.
        var visible = items.Items.OfType<FrameworkElement>().Where(i => i.Visibility == Visibility.Visible).ToList();
        var each = RowHeight(c.ActualHeight - (back?.ActualHeight ?? 48), visible.Count);
        foreach (FrameworkElement item in visible)
        {
            // At full height the explicit Height is cleared so rows return to their natural size
            // rather than being fixed at 38.
            if (each >= FullRow)
                item.ClearValue(FrameworkElement.HeightProperty);
            else
                item.Height = each;
        }
    }
}
