/*
 * Checks slide objects that embed web pages, 360 images or 360 videos, plus scrolling panels and
 * rich-text links, and yields a warning or info issue carrying the offending object's or trigger's
 * id. Check picks private checkers by the object's runtime type; each is a lazy iterator, so
 * issues are produced only as the caller enumerates them. CheckHotspotEvent is a separate entry
 * point that tests one trigger event against the hotspots its object still has. Every warning goes
 * through Warn, which fixes the severity at Warning.
 */
using NortaRo.Core.IO;
using NortaRo.Core.Interactions;
using NortaRo.Core.Media;
using NortaRo.Core.Model;
using NortaRo.Core.Text;

namespace NortaRo.Core.Validation;

/// <summary>
/// Problems that matter once a web page, panorama or a link into a course is in
/// view. Each names what the learner will do rather than how the file is shaped.
/// </summary>
public static class EmbedValidator
{
    /// <summary>
    /// Type checks run one after another and are not exclusive; the link check runs for every
    /// object regardless of type, once per link found in its text.
    /// </summary>
    public static IEnumerable<ValidationIssue> Check(Project project, Slide slide, SlideObject o)
    {
        // A panel that hugs its content grows instead of overflowing, so scrolling needs both a
        // scroll setting and a non-Hug height to do anything.
        if (o is ContainerObject { Scroll: not null } c && c.HeightMode == SizeMode.Hug)
            yield return Warn(
                $"Scrolling panel '{c.Name}' grows with its content, so it never scrolls. Give it a fixed height.", c.Id);

        if (o is WebObject w)
            foreach (var issue in CheckWeb(project, w)) yield return issue;

        if (o is PanoramaObject p)
            foreach (var issue in CheckPanorama(project, p)) yield return issue;

        if (o is VideoObject { Is360: true } v)
            foreach (var issue in CheckVideo360(project, v)) yield return issue;

        foreach (var link in RichTextLinks.Find(o.Text))
            foreach (var issue in CheckLink(project, o, link)) yield return issue;
    }

    private static IEnumerable<ValidationIssue> CheckWeb(Project project, WebObject w)
    {
        if (w.Source == WebSourceKind.Url)
        {
            // The http warning is only reached for addresses that pass the embeddable test, so one
            // address yields at most one of the two warnings.
            if (!WebObjectModel.IsEmbeddableUrl(w.Url))
                yield return Warn($"Web object '{w.Name}' has no valid http or https address.", w.Id);
            else if (WebObjectModel.IsInsecure(w.Url))
                yield return Warn($"Web object '{w.Name}' uses http; browsers block it inside an https course. Use an https address.", w.Id);
        }
        else if (w.Source == WebSourceKind.Html)
        {
            // A null asset id and an id whose asset is no longer in the project are reported the
            // same way.
            if (w.HtmlAssetId is null || project.FindAsset(w.HtmlAssetId) is null)
                yield return Warn($"Web object '{w.Name}' has no HTML code.", w.Id);
        }
        else
        {
            // This branch takes every source kind other than Url and Html; the entry path is
            // checked even when the package is missing, so both warnings can appear.
            if (w.PackageAssetId is null || project.FindAsset(w.PackageAssetId) is null)
                yield return Warn($"Web object '{w.Name}' has no HTML package.", w.Id);
            if (WebPackage.SafeEntryPath(w.Entry) is null)
                yield return Warn($"Web object '{w.Name}': '{w.Entry}' is not a safe page path.", w.Id);
        }

        // HasFlag with the combined mask is true only when both Scripts and SameOrigin are set;
        // either one alone gives no note.
        if (w.Sandbox.HasFlag(WebSandbox.Scripts | WebSandbox.SameOrigin) && w.Source == WebSourceKind.Url)
            yield return new ValidationIssue(IssueSeverity.Info,
                $"Web object '{w.Name}' can run scripts as the site's own origin; only embed sites you trust.", w.Id);

        // Either a title or alt text is enough to silence this warning.
        if (string.IsNullOrWhiteSpace(w.Title) && string.IsNullOrWhiteSpace(w.Accessibility.AltText))
            yield return Warn($"Web object '{w.Name}' needs a title so screen readers can name the embedded page.", w.Id);
    }

    private static IEnumerable<ValidationIssue> CheckPanorama(Project project, PanoramaObject p)
    {
        Asset? asset = p.AssetId is null ? null : project.FindAsset(p.AssetId);
        // Without the asset, the size, hotspot-count and alt-text checks are all skipped, so only
        // this one warning is given.
        if (asset is null)
        {
            yield return Warn($"360 image '{p.Name}' has no picture.", p.Id);
            yield break;
        }

        // A width of 0 is treated as an unknown size and skips the shape check.
        if (asset.PixelWidth > 0 && !PanoramaMath.LooksEquirectangular(asset.PixelWidth, asset.PixelHeight))
            yield return Warn($"360 image '{p.Name}': the picture is {asset.PixelWidth} x {asset.PixelHeight}; an equirectangular panorama is twice as wide as it is high.", p.Id);

        // The limit of 40 is written both here and in the message; exactly 40 passes, 41 warns.
        if (p.Hotspots.Count > 40)
            yield return Warn($"360 image '{p.Name}' has more than {40} hotspots; the extra ones are not published.", p.Id);

        if (string.IsNullOrWhiteSpace(p.Accessibility.AltText))
            yield return Warn($"360 image '{p.Name}' needs alternative text describing the scene.", p.Id);
    }

    private static IEnumerable<ValidationIssue> CheckVideo360(Project project, VideoObject v)
    {
        // A video that cannot be shown as a sphere gets only this warning; the wording depends on
        // whether WebVideo.Of finds a web source.
        if (!Video360.IsSphere(v))
        {
            yield return Warn(
                $"360° video '{v.Name}' plays {(WebVideo.Of(v) is null ? "in a new window" : "from a website")}, so it is shown flat; the learner cannot look around.", v.Id);
            yield break;
        }

        string? id = v.AssetId;
        if (id is not null && project.FindAsset(id) is { PixelWidth: > 0, PixelHeight: > 0 } asset)
        {
            // Stereo frames pack both eyes into one image, so the shape is judged per eye: a 3840
            // x 3840 top-bottom frame is tested as 3840 x 1920, while the message still reports
            // the full frame.
            var (w, h) = v.Stereo switch
            {
                VideoStereoLayout.TopBottom => (asset.PixelWidth, asset.PixelHeight / 2),
                VideoStereoLayout.SideBySide => (asset.PixelWidth / 2, asset.PixelHeight),
                _ => (asset.PixelWidth, asset.PixelHeight),
            };
            if (!PanoramaMath.LooksEquirectangular(w, h))
                yield return Warn(
                    $"360° video '{v.Name}': the frame is {asset.PixelWidth} x {asset.PixelHeight}; an equirectangular video is twice as wide as it is high{(v.Stereo == VideoStereoLayout.Mono ? string.Empty : " per eye")}.", v.Id);
        }

        if (v.Hotspots.Count > 40)
            yield return Warn($"360° video '{v.Name}' has more than {40} hotspots; the extra ones are not published.", v.Id);

        // Only hotspots with both times set are compared; equal times count as never shown, and
        // each such hotspot gives its own warning.
        foreach (var h in v.Hotspots)
            if (h.ShowFrom is { } from && h.ShowUntil is { } until && until <= from)
                yield return Warn(
                    $"360° video '{v.Name}': hotspot '{h.Label}' disappears ({until:0.##} s) before it appears ({from:0.##} s), so it is never shown.", v.Id);
    }

    private static IEnumerable<ValidationIssue> CheckLink(Project project, SlideObject o, TextLink link)
    {
        // An unparseable link skips the target checks and goes straight to the safety check.
        var target = HyperlinkTarget.Parse(link.Spec.Link);
        if (target is not null)
            switch (target.Kind)
            {
                // After a dead target is reported the iterator stops, so the same link is not also
                // reported as unsafe.
                case LinkKind.Slide when project.FindSlide(target.Value) is null:
                    yield return Warn($"The link '{link.Text}' in '{o.Name}' points to a slide that no longer exists.", o.Id);
                    yield break;
                // Resources are matched by id; with no resources at all, All is true and every
                // resource link warns.
                case LinkKind.Resource when project.Resources.All(r => r.Id != target.Value):
                    yield return Warn($"The link '{link.Text}' in '{o.Name}' points to a resource that no longer exists.", o.Id);
                    yield break;
            }

        if (!HyperlinkTarget.IsSafe(link.Spec.Link))
            yield return Warn($"The link '{link.Text}' in '{o.Name}' is not a safe address and will not be published.", o.Id);
    }

    /// <summary>
    /// A trigger that shows or hides a hotspot the object no longer has does
    /// nothing, which a learner reads as the control being broken.
    /// </summary>
    public static ValidationIssue? CheckHotspotEvent(Slide slide, Trigger trigger, TriggerEvent e)
    {
        // Only panorama hotspot events that name a hotspot are checked; every other event returns
        // null.
        if (e is not PanoramaHotspotEvent { HotspotId: { } id } hotspotEvent)
            return null;

        SlideObject? shell = slide.AllObjects().FirstOrDefault(o => o.Id == hotspotEvent.ObjectId);
        // An object of any other type, or no object found, counts as having the hotspot, so no
        // issue is raised for it here.
        bool has = shell switch
        {
            PanoramaObject p => p.Hotspots.Any(h => h.Id == id),
            VideoObject v => v.Hotspots.Any(h => h.Id == id),
            Model3DObject m => m.Hotspots.Any(h => h.Id == id),
            _ => true,
        };

        return shell is not null && !has
            ? Warn($"Trigger on '{slide.Name}': the hotspot no longer exists on '{shell.Name}'.", trigger.Id)
            : null;
    }

    private static ValidationIssue Warn(string message, string id) =>
        new(IssueSeverity.Warning, message, id);
}
