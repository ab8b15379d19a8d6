using System.ComponentModel;
using System.Text.Json;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace NortaRo.Core.Model;

/// <summary>A node in the project tree, with a stable identifier.</summary>
public abstract class ModelObject : ObservableObject, IJsonOnDeserialized
{
    /// <summary>
    /// Every new object gets a fresh id; deserialization overwrites it with the stored one.
    /// </summary>
    private string _id = Ids.New();

    /// <summary>
    /// Written first in the JSON so the id leads each object.
    /// </summary>
    [JsonPropertyOrder(-100)]
    public string Id { get => _id; set => SetProperty(ref _id, value); }

    /// <summary>
    /// Members a JSON document carried that this build does not model, so editing it and
    /// saving it again writes them straight back.
    /// Kept out of every inspector's reflection walk: it is plumbing, not editable data.
    /// </summary>
    [JsonExtensionData]
    [Browsable(false)]
    public Dictionary<string, JsonElement>? ExtensionData { get; set; }

    /// <summary>
    /// Extension-data keys a later schema promoted to real members. They belong to that member's
    /// one owner now; leaving a stale copy in the bag would serialize it a second time.
    /// </summary>
    protected virtual IReadOnlyCollection<string> RetiredJsonProperties => [];

    /// <summary>
    /// Runs after deserialization: retired keys are dropped, and an emptied bag becomes null so
    /// nothing extra is written.
    /// </summary>
    void IJsonOnDeserialized.OnDeserialized()
    {
        var bag = ExtensionData;
        if (bag is null) return;
        foreach (var key in RetiredJsonProperties) bag.Remove(key);
        if (bag.Count == 0) ExtensionData = null;
    }
}
