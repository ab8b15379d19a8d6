using NortaRo.Core.Model;
using NortaRo.Core.Shapes;
using NortaRo.Layout;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace NortaRo.Publish;
public sealed partial class StoryBuilder
{
    /// <summary>
    /// One marker's player record (<c>docs/markers.md</c>) — icon, label badge, pointer and
    /// body — rendered for a button of <paramref name="buttonSize"/>.
    /// Icon and label colours stay raw tokens for the player theme to resolve.
    /// </summary>
    internal JsonObject BuildMarker(IMarkerContent m, double buttonSize)
    {
        // The label box comes from the marker itself; the button size only shapes the pointer
        // below.
        var (bx, by, bw, bh) = MarkerGeometry.Label(m);
        var json = new JsonObject
        {
            ["iconPath"] = MarkerIcons.PathData(m.IconKey),
            ["color"] = m.IconColor ?? "#2B7DE9",
            ["title"] = m.Title,
            ["open"] = m.OpenOn == MarkerOpenOn.Hover ? "hover" : "click",
            ["label"] = new JsonArray(R(bx), R(by), R(bw), R(bh)),
            ["fill"] = m.LabelFill ?? "#FFFFFF",
            ["outline"] = m.LabelOutline ?? "#5B6472",
            ["outlineWidth"] = R(m.LabelOutlineWidth),
            ["titleSize"] = R(m.TitleSize),
        };
        // Optional flags and overrides are written only when set, so an unset marker keeps the
        // player's defaults.
        if (m.Pulse) json["pulse"] = true;
        if (m.TitleFont is { Length: > 0 } tf) json["titleFont"] = tf;
        if (m.TitleColor is { Length: > 0 } tc) json["titleColor"] = tc;
        // The readable text colour follows the label's resolved fill.
        var textColor = MarkerDefaults.AutoTextColor(_project.Theme.ResolveColor(m.LabelFill ?? "#FFFFFF"), _project.Theme.ResolveColor("@text"));
        // When no text colour is worked out, the key is left out and the player picks its own.
        if (textColor is not null) json["textColor"] = textColor;
        if (MarkerDefaults.HasBody(m)) json["body"] = BuildText(m.Body);
        // A marker without a pointer gets no key; a pointer is three points, flattened to six
        // numbers as x,y pairs.
        if (MarkerGeometry.Pointer(m, MarkerRadius(buttonSize)) is { } pointer)
            json["pointer"] = new JsonArray(R(pointer[0].X), R(pointer[0].Y), R(pointer[1].X), R(pointer[1].Y), R(pointer[2].X), R(pointer[2].Y));
        return json;
    }
}
