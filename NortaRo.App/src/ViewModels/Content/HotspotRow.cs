/*
 * Wraps a panorama hotspot in an editable draft for the editor, leaving the source untouched. The
 * constructor copies the source's shared marker settings and its own fields into the draft. It
 * then forwards each draft property change under the same name, also raising Summary or IconKey
 * when they depend on the changed value.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels.Content;

/// <summary>
/// One panorama hotspot as the editor sees it: yaw and pitch as numbers, and an optional time
/// window in which it shows. Edits a draft that carries the hotspot's id.
/// </summary>
public sealed class HotspotRow : ObservableObject
{
    public HotspotRow(PanoramaHotspot? source = null, string? id = null)
    {
        Source = source;
        // An explicit id wins over the source's id; a fresh id is made only when both are null.
        var draft = new PanoramaHotspot { Id = id ?? source?.Id ?? Ids.New() };
        Draft = draft;
        if (source is not null)
        {
            MarkerDefaults.CopyTo(source, draft);
            draft.Yaw = source.Yaw;
            draft.Pitch = source.Pitch;
            draft.Icon = source.Icon;
            draft.Glyph = source.Glyph;
            draft.ShowFrom = source.ShowFrom;
            draft.ShowUntil = source.ShowUntil;
        }
        // Forwarding the draft's property names lets bindings to Label, Yaw and the rest refresh,
        // though their setters raise nothing themselves.
        draft.PropertyChanged += (_, e) =>
        {
            OnPropertyChanged(e.PropertyName);
            switch (e.PropertyName)
            {
                case nameof(PanoramaHotspot.Body):
                    OnPropertyChanged(nameof(Summary));
                    break;
                case nameof(PanoramaHotspot.Glyph):
                // Icon names the row's property, whose name matches the draft's, so an icon change
                // also refreshes IconKey.
                case nameof(Icon):
                    OnPropertyChanged(nameof(IconKey));
                    break;
            }
        };
    }

    /// <summary>The hotspot this row edits; null for a new one.</summary>
    public PanoramaHotspot? Source { get; }

    public PanoramaHotspot Draft { get; }
    public string Id => Draft.Id;

    public string Label { get => Draft.Label; set => Draft.Label = value; }
    public double Yaw { get => Draft.Yaw; set => Draft.Yaw = value; }
    public double Pitch { get => Draft.Pitch; set => Draft.Pitch = value; }
    public double? ShowFrom { get => Draft.ShowFrom; set => Draft.ShowFrom = value; }
    public double? ShowUntil { get => Draft.ShowUntil; set => Draft.ShowUntil = value; }
    public PanoramaHotspotIcon Icon { get => Draft.Icon; set => Draft.Icon = value; }
    public string? IconKey => ((IMarkerContent)Draft).IconKey;

    /// <summary>
    /// A missing or blank body shows "No description"; line breaks become spaces before shortening.
    /// </summary>
    public string? Summary =>
        Draft.Body is { } b && !string.IsNullOrWhiteSpace(b.PlainText)
            ? Shorten(b.PlainText.ReplaceLineEndings(" "), 48) : "No description";

    /// <summary>
    /// Text longer than n keeps n - 1 characters plus an ellipsis: 60 characters with n = 48 become
    /// 47 and "…", 48 in all.
    /// </summary>
    private static string Shorten(string s, int n) => s.Length <= n ? s : s[..(n - 1)] + "…";
}
