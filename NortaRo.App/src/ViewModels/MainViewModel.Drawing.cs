using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.App.ViewModels.Content;
using NortaRo.Core.Commands;
using NortaRo.Core.Diagrams;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Core.Text;
using NortaRo.Core.Theming;
using NortaRo.Wpf.Controls;

namespace NortaRo.App.ViewModels;

partial class MainViewModel
{
    /// <summary>Resets the targeted slides that follow a layout back to that
    /// layout.</summary>
    [RelayCommand]
    private void ResetSlide()
    {
        if (Document?.CurrentSlide == null || Document.IsMasterView) return;
        // Slides with no layout are skipped, since there is nothing to reset them to; a selection
        // holding only such slides does nothing.
        var targets = TargetSlides.Where(s => s.LayoutId != null).ToList();
        if (targets.Count == 0) return;  // nothing linked to a layout here
        Document.ExecuteTheme(ThemeCommands.ResetSlides(Document.Project, targets));
        StatusText = "Slide reset to its layout";
    }

    /// <summary>Re-fits the current layout-linked slide to its layout.</summary>
    [RelayCommand]
    private void ReapplyLayout()
    {
        var slide = Document?.CurrentSlide;
        // The master view edits layouts rather than slides, so a slide cannot be refitted while it
        // is open.
        if (slide == null || Document.IsMasterView || slide.LayoutId == null) return;
        Document.ExecuteTheme(new LayoutCommand(
            Document.Project, slide, null, LayoutCommand.Mode.Reapply));
        StatusText = "Layout reapplied";
    }

    /// <summary>Applies <paramref name="layout"/> to the current slide; null detaches the slide
    /// from its layout and moves nothing.</summary>
    [RelayCommand]
    private void ApplyLayout(SlideLayout? layout)
    {
        if (Document is not { IsMasterView: false, CurrentSlide: { } slide } doc) return;
        doc.Execute(ThemeCommands.ApplyLayout(doc.Project, [slide], layout));
        StatusText = layout is null ? "Slide detached from its layout" : "Applied layout " + layout.Name;
    }

    /// <summary>What the layout pickers offer: each content master of the open project with its
    /// layouts; empty without a document.</summary>
    public IReadOnlyList<(SlideMaster Master, IReadOnlyList<SlideLayout> Layouts)> LayoutChoices =>
        Document is { } doc
            ? doc.Project.Masters.Where(m => m.Kind == MasterKind.Content)
                .Select(m => (m, (IReadOnlyList<SlideLayout>)m.Layouts)).ToList()
            : [];

    /// <summary>Toggles editing of the presentation's layouts.</summary>
    [RelayCommand]
    private void ToggleMasterView() => MasterView.Toggle();

    /// <summary>
    /// Passing true opens the master view on the feedback layouts instead of the slide layouts.
    /// </summary>
    [RelayCommand]
    private void ToggleFeedbackMasterView() => MasterView.Toggle(true);

    [RelayCommand]
    private void CloseMasterView() => MasterView.Close();

    [RelayCommand]
    private void MasterAction(string? action)
    {
        // Unknown or null action strings fall through and do nothing.
        switch (action)
        {
            case "InsertMaster": MasterView.InsertMaster(); break;
            case "InsertLayout": MasterView.InsertLayout(false); break;
            case "InsertResponsiveLayout": MasterView.InsertLayout(true); break;
            case "Rename": MasterView.Rename(); break;
            case "Duplicate": MasterView.Duplicate(); break;
            case "Preserve": MasterView.TogglePreserve(); break;
            case "Delete": MasterView.Delete(); break;
            case "Title": MasterView.InsertPlaceholder(PlaceholderKind.Title); break;
            case "Text": MasterView.InsertPlaceholder(PlaceholderKind.Text); break;
            case "Picture": MasterView.InsertPlaceholder(PlaceholderKind.Picture); break;
            case "Media": MasterView.InsertPlaceholder(PlaceholderKind.Media); break;
            case "Container": MasterView.InsertPlaceholder(PlaceholderKind.Container); break;
            case "Content": MasterView.InsertPlaceholder(PlaceholderKind.Body); break;
            case "Quiz": MasterView.InsertPlaceholder(PlaceholderKind.Quiz); break;
            case "RemoveUnused": MasterView.RemoveUnusedLayouts(); break;
            case "MasterLayout":
                // The shell handles this view name; the view model only raises the request.
                ViewRequested?.Invoke(this, "Template:MasterLayout");
                break;
        }
    }

    #region Theme editor
    /// <summary>A theme-editor request to the shell, which owns the window.</summary>
    public event Action? ThemeEditorRequested;

    /// <summary>Fires when the issue panel asks to open the theme editor.</summary>
    private void ThemeEditorRequestedFromIssue() => ThemeEditorRequested?.Invoke();

    [RelayCommand]
    private void OpenThemeEditor() => ThemeEditorRequested?.Invoke();

    [RelayCommand]
    private void ImportTheme() => Design.Import();

    [RelayCommand]
    private void ExportTheme() => Design.Export();

    [RelayCommand]
    private void SaveVariant() => Design.SaveVariant();

    [RelayCommand]
    private void SaveCurrentTheme() => Design.SaveCurrentTheme();
    #endregion

    #region View controls (device · width · zoom)
    /// <summary>Device flyout, built per render, with the active device ticked.</summary>
    public IReadOnlyList<PickerItem> DeviceMenu
    {
        get
        {
            // The tick compares profiles, so a slide previewed at a custom size has no device
            // ticked.
            var active = Document?.Device?.Profile;
            return Devices.Select(d => new PickerItem(
                $"{d.Name}  ({d.PortraitWidth:0} x {d.PortraitHeight:0})", DeviceIcon(d.Class),
                ApplyDeviceCommand, d, active == d)).ToList();
        }
    }

    /// <summary>Named-width flyout with the presets nearest the current width ticked.</summary>
    public IReadOnlyList<PickerItem> WidthMenu
    {
        get
        {
            // With no document the width is NaN, and every comparison with NaN is false, so no
            // preset is ticked.
            double w = Document?.PreviewWidth ?? double.NaN;
            // A half-pixel tolerance ticks a preset whose width matches after rounding, for
            // example 392.7 against 393.
            return DevicePresets.Select(p => new PickerItem(
                p.Name, BreakpointIcon(p.Width), SetPreviewWidthCommand, p,
                Math.Abs(p.Width - w) < 0.5)).ToList();
        }
    }

    /// <summary>Device button label: "iPhone 16 (landscape)" or "Custom size".</summary>
    public string DeviceMenuHeader => Document?.Device is { } d
        ? d.Profile.Name + (d.Landscape ? " (landscape)" : "")
        : Document == null ? "Device" : "Custom size";

    /// <summary>Width button label: "Phone · 393 px".</summary>
    public string WidthMenuHeader => Document is { } d ? $"{d.Breakpoint} · {d.PreviewWidth:0} px" : "Width";

    static string DeviceIcon(DeviceClass c) => c switch
    {
        DeviceClass.Phone => "Icon.Mobile",
        DeviceClass.Tablet => "Icon.Tablet",
        _ => "Icon.Desktop"
    };

    /// <summary>
    /// Widths below 600 show the phone icon, 600 up to 999 the tablet icon, and 1000 or more the
    /// desktop icon.
    /// </summary>
    static string BreakpointIcon(double width) =>
        width < 600 ? "Icon.Mobile" : width < 1000 ? "Icon.Tablet" : "Icon.Desktop";

    /// <summary>Device button glyph — tracks the active preset's class.</summary>
    public string DeviceMenuIcon => Document?.Device is { } d ? DeviceIcon(d.Profile.Class) : "Icon.Desktop";

    /// <summary>Recomputes all device-picker properties.</summary>
    private void RaiseDevicePickers()
    {
        // The menus are rebuilt on every read, so each of these names has to be raised again for
        // the bindings to pick up a new device or width.
        foreach (var p in new[]
        {
            nameof(DeviceMenu), nameof(WidthMenu), nameof(DeviceMenuHeader),
            nameof(WidthMenuHeader), nameof(DeviceMenuIcon)
        })
        {
            OnPropertyChanged(p);
        }
    }
    #endregion

    #region Diagrams
    public Core.Model.DiagramObject? SelectedDiagram => Document?.Selection.Primary as Core.Model.DiagramObject;

    /// <summary>Shows the diagram editor for a new diagram and reports whether
    /// the author confirmed.</summary>
    public Func<DiagramEditorViewModel, bool>? ConfirmNewDiagram { get; set; }

    [RelayCommand]
    private void InsertDiagram(string? type)
    {
        var slide = Document?.CurrentSlide;
        if (slide == null || !Enum.TryParse(type, out DiagramType t)) return;
        // The name is numbered against every object on the slide, so it does not repeat an
        // existing one.
        var d = ObjectKinds.Create<Core.Model.DiagramObject>(ObjectKinds.NextName(DiagramSamples.Name(t), slide.AllObjects()));
        d.Type = t;
        d.Outline = DiagramSamples.Outline(t);
        // The width is kept 80 below the slide width so the default diagram fits the slide; for
        // example, a 1280 slide allows at most 1200.
        d.Width = Math.Min(DiagramSamples.DefaultWidth(t), Document!.Project.SlideWidth - 80);

        if (ConfirmNewDiagram is { } confirm)
        {
            var editor = new DiagramEditorViewModel(d);
            // A cancelled editor or a state it cannot apply inserts nothing.
            if (!confirm(editor) || !editor.CanApply) return;
            t = editor.SelectedType.Type;
            // The author may have picked another type, so the name is taken again from the final
            // type.
            d.Name = ObjectKinds.NextName(DiagramSamples.Name(t), slide.AllObjects());
            d.Type = t;
            d.Outline = editor.Outline;
            d.Style = editor.Style;
            d.Rounded = editor.Rounded;
            d.FontSize = editor.FontSize;
        }
        // Fitting has to come after the editor values, since height depends on type, outline,
        // width, font size and rounding.
        FitToLayout(d, slide.Mode == SlideLayoutMode.Responsive);
        // Alt text starts as a reading of the diagram.
        d.Accessibility.AltText = DiagramSamples.Name(t) + ": " + string.Join(", ",
            DiagramOutline.Parse(d.Outline).Select(i => i.Text));
        Insert(slide, d);
    }

    /// <summary>Grows a diagram to fit its own content. In a responsive layout
    /// it also fills the width and keeps its aspect ratio, so the diagram keeps
    /// adapting to the viewport.</summary>
    private static void FitToLayout(Core.Model.DiagramObject d, bool responsive)
    {
        // Height is rounded up to whole units so the content is never clipped.
        var lay = DiagramLayouts.Compute(d.Type, d.Outline, d.Width, d.FontSize, false, d.Rounded);
        d.Height = Math.Ceiling(lay.Height);
        if (!responsive) return;

        d.WidthMode = SizeMode.Fill;
        d.HeightMode = SizeMode.Hug;
        // The height floor of 1 prevents division by zero; a 600 by 240 layout gives a ratio of
        // 2.5, rounded to four decimals.
        d.AspectRatio = Math.Round(lay.Width / Math.Max(1, lay.Height), 4);
    }

    /// <summary>Applies the editor: the diagram is replaced wholesale, since the
    /// shapes it generates depend on every one of these choices.</summary>
    public void ApplyDiagram(DiagramEditorViewModel editor, Core.Model.DiagramObject existing)
    {
        if (Document == null || !editor.CanApply) return;

        var commands = new List<IModelCommand>
        {
            SetPropertyCommand.Create(existing, nameof(Core.Model.DiagramObject.Type), editor.SelectedType.Type, "Edit Diagram"),
            SetPropertyCommand.Create(existing, nameof(Core.Model.DiagramObject.Outline), editor.Outline, "Edit Diagram"),
            SetPropertyCommand.Create(existing, nameof(Core.Model.DiagramObject.Style), editor.Style, "Edit Diagram"),
            SetPropertyCommand.Create(existing, nameof(Core.Model.DiagramObject.Rounded), editor.Rounded, "Edit Diagram"),
            SetPropertyCommand.Create(existing, nameof(Core.Model.DiagramObject.FontSize), editor.FontSize, "Edit Diagram"),
            SetPropertyCommand.Create(existing, nameof(Core.Model.DiagramObject.Height), editor.LayoutHeight, "Edit Diagram"),
        };
        // Only a diagram that already has an aspect ratio gets a new one, so a fixed-size diagram
        // stays fixed.
        if (existing.AspectRatio > 0)
        {
            // A diagram that keeps an aspect ratio gets the new one.
            commands.Add(SetPropertyCommand.Create(existing, nameof(Core.Model.DiagramObject.AspectRatio),
                Math.Round(editor.Width / Math.Max(1, editor.LayoutHeight), 4), "Edit Diagram"));
        }
        // All the property changes form one command, so a single undo restores the whole diagram.
        Document.Execute(new CompositeCommand("Edit Diagram", commands));
        // Sealing stops a later edit from merging into this undo step.
        Document.Undo.SealMerge();
        StatusText = "Diagram updated";
    }

    /// <summary>Replaces the selected diagram with ordinary shapes, so every
    /// box, label and line can be edited individually.</summary>
    [RelayCommand]
    private void ConvertDiagramToShapes()
    {
        var slide = Document?.CurrentSlide;
        if (slide == null || SelectedDiagram is not { } d) return;
        // Without a location the diagram cannot be replaced in its owner, so nothing happens.
        var loc = ObjectLocation.Find(slide, d);
        if (loc == null) return;
        // The layout is computed from the stored properties, so the shapes match what the diagram
        // showed.
        var layout = DiagramLayouts.Compute(d.Type, d.Outline, d.Width, d.FontSize, false, d.Rounded);
        var group = DiagramConverter.ToShapes(d, layout);
        // The remove runs before the insert at the old index, so the group takes the diagram's
        // place in the stacking order; both steps undo together.
        Document.Execute(new CompositeCommand("Convert Diagram to Shapes", new IModelCommand[]
        {
            new RemoveItemCommand<SlideObject>(loc.Owner, d, "Convert Diagram to Shapes"),
            new InsertItemCommand<SlideObject>(loc.Owner, group, loc.Index, "Convert Diagram to Shapes"),
        }));
        Document.Selection.Select(group);
        StatusText = "Diagram converted to shapes";
    }
    #endregion
}
