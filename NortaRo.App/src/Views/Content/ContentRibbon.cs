/*
 * Adds the content galleries to the Insert and Project ribbon tabs and connects the shell's
 * content requests and the properties panel's editor hooks to the windows in ContentWindows and
 * the editor windows. Install first merges the icon resources and loads the group dictionary. It
 * then queues one insertion per tab through LazyRibbonTabs.WhenBuilt, and finally assigns every
 * delegate, each closing over the owner window so that dialogs open on top of it.
 */
using System.Windows;
using NortaRo.App.Tabs;
using NortaRo.App.ViewModels;
using NortaRo.App.ViewModels.Content;
using Fluent;

namespace NortaRo.App.Views.Content;

/// <summary>
/// Level 3 Insert > Content galleries, wired the same way as the media ribbons:
/// a Fluent ribbon resource dictionary gets added to the main ribbon, groups are
/// looked up by key and inserted into the right tabs.
/// </summary>
public static class ContentRibbon
{
    private const string InsertHeader = "Insert";
    private const string ProjectHeader = "Project";

    /// <summary>Inserted after the (lazy) Level 2 media group on the Insert tab.</summary>
    private const string MediaGroupName = "InsertMedia";

    public static void Install(Ribbon ribbon, Window owner, MainViewModel shell)
    {
        // Merged into the ribbon itself, so the ContentIcon keys that the content tiles bind to
        // resolve anywhere in it.
        ribbon.Resources.MergedDictionaries.Add(ContentIcons.CreateResources());
        var rd = new ResourceDictionary
        {
            Source = new Uri("/NortaRo.App;component/Views/Content/ContentRibbon.xaml",
                UriKind.Relative),
        };

        RibbonTabItem? insert = ribbon.Tabs.OfType<RibbonTabItem>()
            .FirstOrDefault(t => Equals(t.Header, InsertHeader));
        // This needs both a tab whose header equals "Insert" and a RibbonGroupBox under
        // InsertContentGroup; if either is missing, the group is silently left out.
        if (insert is not null && rd["InsertContentGroup"] is RibbonGroupBox group)
            LazyRibbonTabs.WhenBuilt(insert, () =>
            {
                // The name must match the InsertContent entries added to ReduceOrder below.
                group.Name = "InsertContent";
                int insertAt = insert.Groups.Cast<RibbonGroupBox>().ToList()
                    .FindIndex(g => g.Name == MediaGroupName);
                // With the media group at index 2, the content group lands at 3; with no media
                // group, it goes last.
                insert.Groups.Insert(insertAt >= 0 ? insertAt + 1 : insert.Groups.Count, group);
                // When the tab has a non-blank order, the content group is put first in it, listed
                // twice.
                if (!string.IsNullOrWhiteSpace(insert.ReduceOrder))
                    insert.ReduceOrder = "InsertContent,InsertContent," + insert.ReduceOrder;
            });

        RibbonTabItem? project = ribbon.Tabs.OfType<RibbonTabItem>()
            .FirstOrDefault(t => Equals(t.Header, ProjectHeader));
        if (project is not null)
            LazyRibbonTabs.WhenBuilt(project, () =>
            {
                foreach ((string key, string groupName) in new[]
                {
                    ("ProjectReplaceGroup", "ProjectReplace"),
                    ("ProjectExportGroup", "ProjectExport"),
                })
                    if (rd[key] is RibbonGroupBox g)
                    {
                        g.Name = groupName;
                        int at = project.Groups.Cast<RibbonGroupBox>().ToList()
                            .FindIndex(x => Equals(x.Header, "Publish"));
                        // Each group goes in at the Publish group's current index, pushing Publish
                        // right. With Publish at 4, Replace lands at 4, then Export at 5, and
                        // Publish ends at 6. Without Publish, both are appended in that order.
                        project.Groups.Insert(at >= 0 ? at : project.Groups.Count, g);
                    }
            });

        // Every call to Install adds another handler here, while the static hooks below are simply
        // overwritten.
        shell.ContentWindowRequested += (_, kind) => ContentWindows.Show(owner, shell, kind);
        shell.ConfirmNewDiagram = editor => ContentWindows.ConfirmNewDiagram(owner, shell, editor);
        NortaRo.App.ViewModels.Properties.PropertiesViewModel.OpenChartData = (doc, chart) => ContentWindows.EditChartData(owner, doc, chart);
        NortaRo.App.ViewModels.Properties.PropertiesViewModel.OpenCharacterEditor = (doc, character) => CharacterEditorWindow.Show(owner, doc, character);
        NortaRo.App.ViewModels.Properties.PropertiesViewModel.OpenListItems = (doc, dropdown) => ListItemsWindow.Show(owner, doc, dropdown);
        MainViewModel.ShowEquationDialog = ContentWindows.ShowEquationEditor;
        MainViewModel.OpenModel3DHotspotEditor = (doc, model) => HotspotEditorWindows.EditModel3DHotspots(owner, doc, model);
        NortaRo.App.ViewModels.Properties.PropertiesViewModel.OpenPanoramaEditor = (doc, pano) => HotspotEditorWindows.EditPanorama(owner, doc, pano);
        NortaRo.App.ViewModels.Properties.PropertiesViewModel.OpenEquationEditor = equation => shell.EditEquationCommand.Execute(equation);
    }
}
