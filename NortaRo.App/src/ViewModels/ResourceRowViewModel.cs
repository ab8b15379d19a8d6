/*
 * Wraps one ResourceItem as an editable row, sends each edit through a document command and then
 * announces every property as changed.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels;

/// <summary>
/// A single resource entry for the Resources panel. Reads/writes go straight to the course
/// project on every change, so the panel needs no Save button.
/// </summary>
public sealed class ResourceRowViewModel : ObservableObject
{
    private readonly DocumentViewModel _doc;

    public ResourceRowViewModel(DocumentViewModel doc, ResourceItem item)
    {
        _doc = doc;
        Item = item;
    }

    public ResourceItem Item { get; }

    /// <summary>
    /// An empty property name tells bindings that all properties changed, so callers can use this
    /// to refresh the row after edits made elsewhere.
    /// </summary>
    public void Refresh() => OnPropertyChanged(string.Empty);

    private void Set(string property, object? value, string description)
    {
        _doc.Execute(SetPropertyCommand.Create(Item, property, value, description));
        _doc.Undo.SealMerge();
        OnPropertyChanged(string.Empty); // refresh every computed column
    }

    public string Title
    {
        get => Item.Title;
        set => Set(nameof(ResourceItem.Title), value, "Edit resource title");
    }

    public ResourceKind Kind
    {
        get => Item.Kind;
        set => Set(nameof(ResourceItem.Kind), value, "Edit resource type");
    }

    public string Target
    {
        get
        {
            // File resources show the asset's original name; a missing AssetId is looked up as an
            // empty id, and if no asset is found the row shows '(no file chosen)'.
            if (Item.Kind == ResourceKind.File)
                return _doc.Project.FindAsset(Item.AssetId ?? string.Empty)?.OriginalName ?? "(no file chosen)";
            return Item.Url ?? string.Empty;
        }
        set
        {
            // Only Link resources accept typed text, which is stored trimmed or as null when
            // blank; edits for any other kind are ignored.
            if (Item.Kind == ResourceKind.Link)
                Set(nameof(ResourceItem.Url), string.IsNullOrWhiteSpace(value) ? null : value.Trim(), "Edit resource link");
        }
    }
}
