using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NortaRo.App.ViewModels;
using NortaRo.App.ViewModels.Content;
using NortaRo.Core.Model;
using NortaRo.Wpf.Rendering;

namespace NortaRo.App.Views.Content;

/// <summary>The 3D-model and 360° hotspot editors as plain code-built dialogs: a hotspot list
/// with its fields; OK records the view model's one undoable command.</summary>
public static class HotspotEditorWindows
{
    private const int ShotWidth = 420, ShotHeight = 300;

    /// <summary>Edits a 3D model's hotspots; clicking the model's picture places a new one.
    /// False when the model file cannot be read.</summary>
    public static bool EditModel3DHotspots(Window owner, DocumentViewModel doc, Model3DObject model)
    {
        var scene = model.AssetId is { } id && doc.Project.FindAsset(id) is { } asset
            ? Model3DVisuals.LoadScene(doc.AssetPath(asset)) : null;
        if (scene is null) return false;
        var editor = new Model3DHotspotEditorViewModel(model);
        var image = new Image
        {
            Width = ShotWidth, Height = ShotHeight, Margin = new Thickness(0, 0, 8, 0),
            Source = Model3DVisuals.CachedSnapshot(model.AssetId, scene, editor.View, model.Lighting, ShotWidth, ShotHeight),
            ToolTip = "Click the model to place a hotspot",
        };
        image.MouseLeftButtonUp += (_, e) =>
        {
            var at = e.GetPosition(image);
            if (Model3DVisuals.Pick(scene, editor.View, ShotWidth, ShotHeight, at.X, at.Y) is { } pick)
                editor.AddHotspot(pick.Point, pick.Normal);
        };
        var remove = new Button { Content = "Remove", Margin = new Thickness(0, 4, 0, 0) };
        remove.Click += (_, _) => editor.RemoveSelected();
        var side = List(editor, "Selected.Label", remove);
        side.Children.Insert(0, Text(editor, nameof(Model3DHotspotEditorViewModel.CountText)));
        DockPanel.SetDock(image, Dock.Left);
        if (DialogShell.Run(owner, "Edit 3D Hotspots · " + model.Name, new DockPanel { Children = { image, side } }, 760, 420)
            && editor.BuildCommand() is { } command)
            doc.Execute(command);
        return true;
    }

    /// <summary>Edits a 360° view's start angle and hotspots; a new hotspot is placed at the
    /// current view direction.</summary>
    public static void EditPanorama(Window owner, DocumentViewModel doc, IPanoramaView pano)
    {
        var editor = new PanoramaEditorViewModel(pano);
        var add = new Button { Content = "Add Hotspot", Margin = new Thickness(0, 4, 0, 0) };
        add.SetBinding(UIElement.IsEnabledProperty, new Binding(nameof(PanoramaEditorViewModel.CanAdd)) { Source = editor });
        add.Click += (_, _) => editor.AddHotspot(editor.Yaw, editor.Pitch);
        var remove = new Button { Content = "Remove", Margin = new Thickness(0, 4, 0, 0) };
        remove.Click += (_, _) => editor.RemoveSelected();
        var body = List(editor, "Selected.Label", add, remove);
        body.Children.Insert(0, Text(editor, nameof(PanoramaEditorViewModel.CountText)));
        body.Children.Insert(0, Field(editor, "Start field of view", nameof(PanoramaEditorViewModel.StartFov)));
        body.Children.Insert(0, Field(editor, "Start up/down", nameof(PanoramaEditorViewModel.StartPitch)));
        body.Children.Insert(0, Field(editor, "Start left/right", nameof(PanoramaEditorViewModel.StartYaw)));
        body.Children.Add(Field(editor, "Left/right", "Selected.Yaw"));
        body.Children.Add(Field(editor, "Up/down", "Selected.Pitch"));
        if (DialogShell.Run(owner, "Edit " + editor.KindName, new ScrollViewer { Content = body }, 480, 560)
            && editor.BuildCommand() is { } command)
            doc.Execute(command);
    }

    /// <summary>The hotspot list bound to the editor's Hotspots/Selected, the label field and the buttons.</summary>
    private static StackPanel List(object editor, string labelPath, params Button[] buttons)
    {
        var list = new ListBox { DisplayMemberPath = "Label", Height = 180 };
        list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Hotspots") { Source = editor });
        list.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new Binding("Selected") { Source = editor, Mode = BindingMode.TwoWay });
        var panel = new StackPanel { Children = { list, Field(editor, "Label", labelPath) } };
        foreach (var b in buttons) panel.Children.Add(b);
        return panel;
    }

    private static StackPanel Field(object source, string label, string path)
    {
        var box = new TextBox { MinWidth = 160 };
        box.SetBinding(TextBox.TextProperty, new Binding(path) { Source = source, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        return DialogShell.Row(label, box);
    }

    private static TextBlock Text(object source, string path)
    {
        var text = new TextBlock { Margin = new Thickness(0, 0, 0, 4) };
        text.SetBinding(TextBlock.TextProperty, new Binding(path) { Source = source });
        return text;
    }
}
