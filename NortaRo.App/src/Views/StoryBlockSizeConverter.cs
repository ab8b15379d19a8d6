using System.Windows;

namespace NortaRo.App.Views;

public sealed class StoryBlockSizeConverter : System.Windows.Data.IMultiValueConverter
{
    public const double Chrome = 19;
    public const double Gap = 16;
    public const double PortraitRatio = 1.2;

    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        var count = values.Length > 0 && values[0] is int c ? c : 0;
        // Width is the horizontal binding; the VISIBLE height is the vertical one —
        // descent past it still scrolls, but content stops feeding a VERTICAL scroll
        // bar.
        var viewport = values.Length > 1 && values[1] is double w && double.IsFinite(w) && w > 0 ? w : 200.0;
        // 48 px is held back from the visible pane height; with no usable height the fit is
        // unbounded.
        var paneHeight = values.Length > 2 && values[2] is double h && double.IsFinite(h) && h > 0
            ? h - 48 : double.PositiveInfinity;
        var width = Core.Runtime.CardGrid.BlockWidth(
            count, viewport, Chrome, paneHeight, 4);
        // The MinHeight parameter yields the portrait height, e.g. width 150 gives 180.
        return parameter as string == "MinHeight" ? Math.Round(width * PortraitRatio) : width;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) => Array.Empty<object>();
}
