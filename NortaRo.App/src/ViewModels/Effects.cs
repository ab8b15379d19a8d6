using System.Windows;
using System.Windows.Input;
using NortaRo.Core.Commands;
using NortaRo.Core.Media;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels;

/// <summary>One picture transparency step: a picture opacity.</summary>
public sealed record PictureTransparencyStep(
    string Value,
    string Label,
    string Tooltip,
    double Opacity,
    ICommand Command);

/// <summary>One preset in the Effects gallery.</summary>
public sealed record EffectGalleryItem(
    string Group,
    string Name,
    string Icon,
    string Kind,
    string Value)
{
    /// <summary>
    /// Name of the large variant of the icon, made by adding ".Large" to the icon key.
    /// </summary>
    public string LargeIcon => Icon + ".Large";

    /// <summary>What the effect is called.</summary>
    public override string ToString() => Name;
}
