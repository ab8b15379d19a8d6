/*
 * Immutable zoom option holding a Fit flag and a Percent value.
 */
using System.Windows;
namespace NortaRo.App.ViewModels
{
    public sealed record ZoomChoice(bool Fit, double Percent);
}
