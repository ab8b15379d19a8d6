/*
 * Immutable picker entry holding header, icon, active flag, command and its parameter.
 */
using System.Windows.Input;
namespace NortaRo.App.ViewModels
{
    public sealed record PickerItem(string Header, string Icon, ICommand Command, object Parameter, bool IsActive);
}
