using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NortaRo.App.Tabs;
using NortaRo.App.ViewModels;
using NortaRo.App.ViewModels.Properties;
using Fluent;

namespace NortaRo.App.Views;

/// <summary>
/// Installs the contextual Object tab and the Slide Settings tab, both
/// filled from property sections and re-attached whenever the document
/// changes.
/// </summary>
public static class RibbonSectionTabs
{
    public static void Install(Ribbon ribbon, RibbonContextualTabGroup selectionTools, MainViewModel vm)
    {
        RibbonTabItem objects = new()
        {
            Header = "Object",
            KeyTip = "JO",
            Group = selectionTools,
        };
        // The contextual tab stays collapsed while nothing is selected.
        objects.SetBinding(UIElement.VisibilityProperty,
            new System.Windows.Data.Binding("HasSelection")
            {
                Source = vm,
                Converter = new System.Windows.Controls.BooleanToVisibilityConverter(),
            });
        RibbonTabItem slide = new() { Header = "Slide Settings", KeyTip = "L" };

        ribbon.Tabs.Add(objects);
        // The Object tab is added before selection tracking starts, and Slide Settings is inserted
        // after that.
        LazyRibbonTabs.TrackSelection(ribbon);
        // Slide Settings sits right after Design where that tab exists.
        int designIndex = ribbon.Tabs.IndexOf(ribbon.Tabs
            .FirstOrDefault(t => t.Header as string == "Design") ?? slide);
        if (designIndex >= 0) ribbon.Tabs.Insert(designIndex + 1, slide);
        else ribbon.Tabs.Add(slide);

        // --- Object tab: per-object-type layout ----------------------
        // Only the sections of the selection's kind show up; the banner,
        // a jump to the Properties panel and a More group keep everything
        // reachable.
        RibbonSectionHost objectHost = new(objects)
        {
            SectionFilter = ObjectTabCuration.IncludeSection,
            EditorFilter = ObjectTabCuration.IncludeEditor,
            Prepend = ObjectTabCuration.AddBanner,
            HeaderFor = ObjectTabCuration.TitleFor,
            AlignedRows = true,
            // Kinds with their own layout (panorama, chart) build their
            // own groups instead.
            CustomLayout = (tab, p) => PanoramaRibbon.TryBuild(tab, p)
                                       || ChartRibbon.TryBuild(tab, p),
            Append = (tab, p) =>
            {
                // Append can run again on a tab that already has its More group. Skipping it stops
                // the folding and the More group from being added a second time.
                if (tab.Groups.Any(g => Equals(g.Header, "More"))) return;
                ObjectTabCuration.FoldWideGroups(tab, p);
                ObjectTabCuration.AddMoreGroup(tab, p, ObjectTabCuration.MoreSections);
            },
        };
        // The Object tab reduces its groups in the order built from them.
        RibbonAdaptive.SetReduceOrderBuilder(objects, ObjectTabCuration.ReduceOrder);
        // Slide Settings tab: filtered sections with per-editor icons.
        RibbonSectionHost slideHost = new(slide)
        {
            AlignedRows = true,
            SectionFilter = SlideSettingsIcons.IncludeSection,
            IconFor = SlideSettingsIcons.For,
        };
        // The hosts are attached again on every document change, since Properties and
        // SlideSettings belong to the document.
        vm.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(MainViewModel.Document))
                Attach();
        };
        void Attach()
        {
            // A null document passes null to both hosts.
            objectHost.Attach(vm.Document?.Properties);
            slideHost.Attach(vm.Document?.SlideSettings);
        }
        // The initial attach covers a document that is already loaded before any change event
        // fires.
        Attach();
    }
}
