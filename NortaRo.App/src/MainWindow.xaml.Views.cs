/*
 * Turns the view model's view requests, which arrive as plain strings, into the matching window,
 * dialog or panel tab. A bare name opens its view directly. A prefixed name carries arguments
 * after the colon: layer ids, slide ids, a format dialog name with an optional page key, a project
 * sub-view, or a template name. Most cases need an open document and do nothing without one. The
 * two device pickers apply the chosen entry, then clear the combo box so the same entry can be
 * picked again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Fluent;
using NortaRo.App.Services;
using NortaRo.App.ViewModels;
using NortaRo.App.ViewModels.History;
using NortaRo.App.ViewModels.Properties;
using NortaRo.App.Views;
using NortaRo.App.Views.History;
using NortaRo.Core.Accessibility;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Core.Templates;
using NortaRo.Core.Theming;
using NortaRo.Wpf.Controls;

namespace NortaRo.App;

/// <summary>
/// View requests from the ribbon and menus, routed to their windows and
/// dialogs, and the device pickers.
/// </summary>
public partial class MainWindow
{
    /// <summary>
    /// Routes the view requests raised by the view model. Unknown names are
    /// ignored.
    /// </summary>
    private void OnViewRequested(object? sender, string view)
    {
        // Bare names are matched exactly first, then the prefixed forms through the ordered `when`
        // guards. A string that matches neither falls out of the switch without effect.
        switch (view)
        {
            case "ColorVision":
            {
                if (_vm.Document is not { } doc)
                {
                    break;
                }
                ColorVisionWindow.ShowFor(this, doc);
                break;
            }
            case "CustomizeRibbon":
                CustomizeRibbonWindow.Show(this, Ribbon, _vm.Settings);
                break;
            case "GraphicsSettings":
                // The graphics settings window is built here rather than in a class of its own.
                // Its width is fixed, its height follows its content, and it is modal.
                new Window
                {
                    Title = "Graphics Settings", Owner = this, Width = 460, SizeToContent = SizeToContent.Height,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner, ShowInTaskbar = false,
                    Content = new GraphicsSettingsPanel { Settings = _vm.Settings, Media = _vm.Media },
                }.ShowDialog();
                break;
            case "MediaSettings":
                MediaSettingsWindow.Show(this, _vm.Media, new NortaRo.App.Services.DialogService());
                break;
            case "History":
            {
                // A null view model means there is no history to show, so no window opens; the
                // same null check guards the PDF and relink cases below.
                var vm = _vm.CreateVersionHistory();
                if (vm is not null)
                {
                    VersionHistoryWindow.ShowFor(this, vm, _vm.Settings.SaveInBackground);
                }
                break;
            }
            case "Pdf":
            {
                var vm = _vm.CreatePdfHandout();
                if (vm is not null)
                {
                    new NortaRo.App.Views.Content.PdfHandoutWindow(vm) { Owner = this }.ShowDialog();
                }
                break;
            }
            case "Relink":
            {
                if (_vm.CreateMissingMedia() is { } vm)
                {
                    NortaRo.App.Views.Packaging.MissingMediaWindow.ShowFor(this, vm);
                }
                break;
            }
            case "AddTrigger":
            {
                // The panel hands on its add once its tab is shown and loaded.
                ShowTab("triggers");
                // The add request runs at Loaded priority, after the layout pass that follows
                // showing the tab. Because of the `?.`, nothing happens if no handler is attached
                // to `RequestAdd` at that point.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded,
                    () => NortaRo.App.Views.TriggersPanel.RequestAdd?.Invoke());
                break;
            }
            case "States":
            {
                // The States tab is a dockable panel; this entry selects it
                // rather than opening its own window.
                ShowTab("states");
                break;
            }
            case "SelectionPane":
                // The selection pane request toggles the timeline, so a second request collapses
                // or hides it again. The shown state that ToggleTimeline returns is not used here.
                ToggleTimeline();
                break;
            case "Publish":
                NortaRo.App.Views.PublishDialog.ShowFor(this, _vm);
                break;
            case var _ when view.StartsWith("LayerProps:", StringComparison.Ordinal):
            {
                if (_vm.Document is not { CurrentSlide: { } slide } doc)
                {
                    break;
                }
                // `[11..]` skips the 11 characters of "LayerProps:". For example, "LayerProps:a,b"
                // looks up "a" and "b" on the current slide. `OfType<Layer>` drops any id that
                // does not resolve to a layer, so a list that resolves to nothing opens no window.
                var picked = view[11..].Split(',').Select(slide.FindLayer).OfType<Layer>().ToList();
                // One layer gets its own title and pages; several layers share one sheet built
                // from the combined layer pages.
                if (picked.Count == 1)
                {
                    PropertySheetWindow.Show(this, LayerDialogs.TitleFor(picked[0]),
                        LayerDialogs.Pages(doc, picked[0]), doc);
                }
                else if (picked.Count > 1)
                {
                    PropertySheetWindow.Show(this, LayerDialogs.TitleFor(picked),
                        LayerDialogs.LayerPages(doc, picked), doc);
                }
                break;
            }
            case var _ when view.StartsWith("SlideProps:", StringComparison.Ordinal):
            {
                if (_vm.Document is not { } doc)
                {
                    break;
                }
                // "SlideProps:" is also 11 characters long. The ordinal set removes repeated ids,
                // and the slides are gathered from the whole project rather than only the current
                // slide.
                var ids = view[11..].Split(',').ToHashSet(StringComparer.Ordinal);
                var slides = doc.Project.AllSlides().Where(s => ids.Contains(s.Id)).ToList();
                if (slides.Count > 0)
                {
                    PropertySheetWindow.Show(this, LayerDialogs.TitleFor(slides),
                        LayerDialogs.SlidePages(doc, slides), doc);
                }
                break;
            }
            case var _ when view.StartsWith("Dialog:", StringComparison.Ordinal):
            {
                // Format dialogs act on the selection. With no document or an empty selection, the
                // status bar gets a message instead of a dialog.
                if (_vm.Document is not { Selection.IsEmpty: false } doc)
                {
                    _vm.StatusText = "Select an object first";
                    break;
                }
                // `[7..]` removes "Dialog:". The remainder is split at its first colon, so
                // "Dialog:Font:Spacing" gives the name "Font" and the page key "Spacing", and any
                // later colons stay in the page key.
                var name = view[7..];
                string? pageKey = null;
                if (name.Contains(':'))
                {
                    pageKey = name[(name.IndexOf(':') + 1)..];
                    name = name[..name.IndexOf(':')];
                }
                var (heading, sections) = FormatDialogs.Build(name, _vm);
                // FindIndex returns -1 when no page has that key, and Math.Max turns that into 0,
                // the first page.
                int startAt = pageKey is null ? 0
                    : Math.Max(0, sections.ToList().FindIndex(pg => pg.Key == pageKey));
                PropertySheetWindow.Show(this, heading, sections, _vm.Document, startAt);
                break;
            }
            case var _ when view.StartsWith("Project:", StringComparison.Ordinal):
            {
                if (_vm.Document is not { } doc)
                {
                    break;
                }
                // `[8..]` removes "Project:" and leaves the sub-view name.
                switch (view[8..])
                {
                    case "Variables":
                        VariablesWindow.Show(this, doc);
                        break;
                    case "Player":
                        PlayerWindow.Show(this, doc, 0, _vm.PreviewBuilder);
                        break;
                    case "Quiz":
                        PropertySheetWindow.Show(this, "Quiz Settings",
                            ProjectDialogs.Quiz(doc), doc);
                        break;
                    case "ResultSlide":
                    {
                        if (doc.CurrentSlide is not { } slide)
                        {
                            break;
                        }
                        PropertySheetWindow.Show(this, $"Results Slide · {slide.Name}",
                            ProjectDialogs.ResultSlide(doc, slide), doc);
                        break;
                    }
                    case var settings when settings.StartsWith("Settings", StringComparison.Ordinal):
                    {
                        // "Settings" alone opens the first category. "Settings:X" looks up X in
                        // ProjectSettingsPages.Categories to choose the starting page.
                        int startAt = settings.Contains(':')
                            ? Array.IndexOf(ProjectSettingsPages.Categories,
                                settings[(settings.IndexOf(':') + 1)..])
                            : 0;
                        PropertySheetWindow.Show(this, "Project Settings",
                            ProjectSettingsPages.Build(doc), doc, startAt);
                        break;
                    }
                    // Every other sub-view name, including an empty one, opens the reporting and
                    // tracking sheet.
                    default:
                        PropertySheetWindow.Show(this, "Reporting and Tracking",
                            ProjectDialogs.Lms(doc), doc);
                        break;
                }
                break;
            }
            case var _ when view.StartsWith("Template:", StringComparison.Ordinal):
            {
                // `[9..]` removes "Template:". Unlike the cases above, this one does not check for
                // a document; the rest of the string goes to TemplateDialogs as it is.
                TemplateDialogs.Show(this, _vm, view[9..]);
                break;
            }
        }
    }

    /// <summary>Applies the picked device and clears the picker for the next pick.</summary>
    private void OnDeviceSelected(object sender, SelectionChangedEventArgs e)
    {
        // Clearing the selection below raises SelectionChanged again, but a null SelectedItem
        // fails the type pattern, so that second call does nothing.
        if (sender is System.Windows.Controls.ComboBox box && box.SelectedItem is DeviceProfile device)
        {
            _vm.ApplyDeviceCommand.Execute(device);
            // Reset so that picking the same device again still counts as a change and raises the
            // event.
            box.SelectedItem = null;
        }
    }

    /// <summary>Previews the picked device preset's width and clears the picker.</summary>
    private void OnDevicePresetSelected(object sender, SelectionChangedEventArgs e)
    {
        if (sender is System.Windows.Controls.ComboBox box && box.SelectedItem is DevicePreset preset)
        {
            _vm.SetPreviewWidthCommand.Execute(preset);
            // Cleared for the same reason as the device picker, so the same preset can be chosen
            // again.
            box.SelectedItem = null;
        }
    }
}
