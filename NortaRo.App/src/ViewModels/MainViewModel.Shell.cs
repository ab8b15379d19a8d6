using NortaRo.App.ViewModels.Design;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels;

public sealed partial class MainViewModel
{
    /// <summary>The Design tab's themes, colors, fonts and backgrounds, made on first use.</summary>
    public DesignViewModel Design => _design ??= new DesignViewModel(() => Document, _dialogs, s => StatusText = s);

    /// <summary>The slide master view, made on first use.</summary>
    public MasterViewModel MasterView => _masterView ??= new MasterViewModel(() => Document, _dialogs, s => StatusText = s);

    /// <summary>True while the open document shows its slide masters.</summary>
    public bool IsMasterView => Document?.IsMasterView == true;

    /// <summary>True when something on the current slide is selected that can be edited as objects.</summary>
    private bool HasEditableSelection() => EditableSelection() is not null;

    /// <summary>Stops the lint timer and closes the open document; a second call does nothing.</summary>
    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _issuesTimer.Stop();
        Document?.Dispose();
    }

    /// <summary>
    /// The common insert path: adds <paramref name="obj"/> to the active layer of
    /// <paramref name="slide"/> (the base layer when the active layer is elsewhere), on the state
    /// being edited, as one command, and selects it.
    /// </summary>
    private void Insert(Slide slide, SlideObject obj)
    {
        Layer layer = Document.ActiveLayer is { } active && slide.AllLayers().Contains(active)
            ? active
            : slide.BaseLayer;
        // Attaching first keeps the object on the layer of the state being edited.
        if (Document.AttachToEditedState(obj) is { } attached
            && ObjectLocation.Find(slide, attached) is { } location)
        {
            layer = location.Layer;
        }
        Document.Execute(ModelCommands.AddObject(layer, obj));
        Document.Selection.Select(obj);
    }
}
