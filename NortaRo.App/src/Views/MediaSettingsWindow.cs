using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NortaRo.App.Services;
using NortaRo.App.Services.Media;
using NortaRo.App.ViewModels.Media;

namespace NortaRo.App.Views;

/// <summary>
/// Media settings: which FFmpeg is used, how media is converted on import, the narration format
/// and the publish quality. Each choice is saved as it is made.
/// </summary>
public static class MediaSettingsWindow
{
    public static void Show(Window owner, MediaServices services, IDialogService dialogs)
    {
        using var vm = new MediaSettingsViewModel(services, dialogs);
        var path = Bound(new TextBox { MinWidth = 300 }, TextBox.TextProperty, nameof(MediaSettingsViewModel.FfmpegPath));
        var body = new StackPanel
        {
            DataContext = vm,
            Children =
            {
                Bound(new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) }, TextBlock.TextProperty, nameof(MediaSettingsViewModel.ActiveFfmpeg)),
                DialogShell.Row("FFmpeg", path),
                new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Children =
                    {
                        Button("Browse...", vm.BrowseCommand), Button("Test", vm.TestCommand),
                        Button("Use", vm.ApplyCommand), Button("Automatic", vm.UseAutomaticCommand),
                    },
                },
                Bound(new TextBlock { TextWrapping = TextWrapping.Wrap }, TextBlock.TextProperty, nameof(MediaSettingsViewModel.FfmpegStatus)),
                DialogShell.Row("On import", Choice(vm.ImportModes, nameof(MediaSettingsViewModel.ImportMode))),
                DialogShell.Row("Video format", Choice(vm.VideoFormats, nameof(MediaSettingsViewModel.VideoFormat))),
                DialogShell.Row("Audio format", Choice(vm.AudioFormats, nameof(MediaSettingsViewModel.AudioFormat))),
                DialogShell.Row("Quality", Choice(vm.Qualities, nameof(MediaSettingsViewModel.ImportQuality))),
                Bound(new CheckBox { Content = "Even out loudness", Margin = new Thickness(0, 4, 0, 4) }, CheckBox.IsCheckedProperty, nameof(MediaSettingsViewModel.NormalizeLoudness)),
                DialogShell.Row("Narration", Choice(vm.NarrationFormats, nameof(MediaSettingsViewModel.Narration))),
                DialogShell.Row("Publish quality", Choice(vm.Qualities, nameof(MediaSettingsViewModel.PublishQuality))),
            },
        };
        DialogShell.Run(owner, "Media Settings", new ScrollViewer { Content = body, VerticalScrollBarVisibility = ScrollBarVisibility.Auto }, 620, 560, okText: "Close");
    }

    private static T Bound<T>(T element, DependencyProperty property, string path) where T : FrameworkElement
    {
        element.SetBinding(property, new Binding(path) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        return element;
    }

    private static ComboBox Choice(System.Collections.IEnumerable items, string selected)
        => Bound(new ComboBox { ItemsSource = items, MinWidth = 220 }, System.Windows.Controls.Primitives.Selector.SelectedItemProperty, selected);

    private static Button Button(string text, System.Windows.Input.ICommand command)
        => new() { Content = text, Command = command, Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(0, 4, 6, 4) };
}
