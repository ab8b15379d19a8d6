/*
 * Declares a private five-member placement enumeration nested in the Properties panel view model,
 * usable only inside it.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace NortaRo.App.ViewModels.Properties;

/// <summary>
/// The Properties panel.
/// </summary>
public sealed partial class PropertiesViewModel : ObservableObject
{
    private enum Placement
    {
        Absolute,
        Static,
        Flow,
        Root,
        Mixed
    }
}
