#pragma warning disable CS1591 // no XML docs required
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using NortaRo.App.ViewModels;

namespace NortaRo.App.Questions;

/// <summary>
/// The outcomes table: one row per outcome, with feedback text, a functional
/// "go to slide" and — for branch outcomes — editable success/failure points.
/// </summary>
public partial class OutcomeTableView : UserControl
{
    /// <summary>Inverts a bool for visibility bindings (feedback per choice).</summary>
    public static IValueConverter Not { get; } = new NotConverter();

    public OutcomeTableView()
    {
        InitializeComponent();
    }

    private sealed class NotConverter : IValueConverter
    {
        /// <summary>
        /// Anything but true, including null, converts to true.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            !(value is bool b && b);
        /// <summary>
        /// Back conversion is the same inversion, so two-way bindings round-trip.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            !(value is bool b && b);
    }
}
#pragma warning restore CS1591
