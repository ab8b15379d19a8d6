/*
 * Yields slots for web objects, panorama views and 3D models on every slide and bank slide, each
 * labelled with its slide number and object name. ForObject checks the object's kind and yields
 * nothing for other objects. Hotspot labels are plain slots, while hotspot descriptions are rich
 * slots. Keys join the object id with the hotspot id, so a hotspot keeps its translations when
 * others are added or reordered.
 */
using NortaRo.Core.Model;

namespace NortaRo.Core.Localization;

/// <summary>
/// The words a content object shows the learner as text slots. These are a
/// web page's title and open-button label, and the hotspot labels and
/// descriptions of panoramas and 3D models.
/// </summary>
internal sealed class ContentObjectSlots : ITextSlotProvider
{
    public IEnumerable<TextSlot> GetSlots(Project p)
    {
        int number = 0;
        foreach (Slide slide in p.AllSlidesAndBankSlides())
        {
            number++;
            foreach (SlideObject o in slide.AllObjects())
                foreach (TextSlot s in ForObject(o, $"Slide {number} \"{slide.Name}\" > {o.Name}"))
                    yield return s;
        }
    }

    private static IEnumerable<TextSlot> ForObject(SlideObject o, string where)
    {
        // The branches are exclusive: a WebObject never reaches the panorama or 3D branches, even
        // if it also implements IPanoramaView.
        if (o is WebObject w)
        {
            // Both web slots are yielded even when their text is blank, unlike chart texts.
            yield return TextSlot.Plain(
                "obj:" + o.Id + ":webtitle", TextSlotKind.Title, where + " (page title)", () => w.Title,
                v => w.Title = v);
            yield return TextSlot.Plain(
                "obj:" + o.Id + ":weblabel", TextSlotKind.Text, where + " (open button)", () => w.OpenLabel,
                v => w.OpenLabel = v);
        }

        else if (o is IPanoramaView view)
        {
            // Each foreach iteration has its own hotspot variable, so the closures need no copy
            // like the chart loops.
            foreach (PanoramaHotspot hotspot in view.Hotspots)
            {
                yield return TextSlot.Plain(
                    "obj:" + o.Id + ":hotspot:" + hotspot.Id, TextSlotKind.Text, where + " (hotspot label)", () => hotspot.Label,
                    v => hotspot.Label = v);
                // A hotspot without a description yields no description slot; giving it one later
                // adds a new key.
                if (hotspot.Body != null)
                    yield return TextSlot.Rich(
                        "obj:" + o.Id + ":hotspotbody:" + hotspot.Id, TextSlotKind.Text, where + " (hotspot description)",
                        () => hotspot.Body!, v => hotspot.Body = v);
            }
        }

        else if (o is Model3DObject m3d)
        {
            foreach (Model3DHotspot hotspot in m3d.Hotspots)
            {
                yield return TextSlot.Plain(
                    "obj:" + o.Id + ":m3dspot:" + hotspot.Id, TextSlotKind.Text, where + " (3D hotspot title)", () => hotspot.Label,
                    v => hotspot.Label = v);
                if (hotspot.Body != null)
                    yield return TextSlot.Rich(
                        "obj:" + o.Id + ":m3dspotbody:" + hotspot.Id, TextSlotKind.Text, where + " (3D hotspot description)",
                        () => hotspot.Body!, v => hotspot.Body = v);
            }
        }
    }
}
