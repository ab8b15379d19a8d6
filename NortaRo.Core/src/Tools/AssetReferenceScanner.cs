/*
 * Collects each asset reference in a project, each paired with a readable location and a delegate
 * that, given a new asset id, builds a command to repoint that reference or returns null when
 * nothing would change. Scan walks slides, masters and layouts, slide objects, resources, player
 * settings, background audio, language media variants and theme fonts in that order. Local helpers
 * append to one shared list and stamp the current owner from a shared variable. Usage groups
 * Scan's result into per-asset counts, and RetargetImage keeps a picture's aspect ratio in step
 * when its asset is swapped.
 */
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Core.Theming;

namespace NortaRo.Core.Tools;

/// <summary>
/// Finds every place an asset is referenced, for the Delete-Used-Asset confirmation and the
/// Missing-Media check.
/// </summary>
public static class AssetReferenceScanner
{
    /// <summary>
    /// References are added in scan order, and one asset may appear many times.
    /// </summary>
    public static IReadOnlyList<AssetReference> Scan(Project project)
    {
        var list = new List<AssetReference>();

        // Property and Fill capture this variable and copy it into each reference's Place, so it
        // must be set to the owning item before they are called.
        object? place = null;

        // Images on a slide aren't picture objects but do reference media: backgrounds and
        // layer backgrounds.
        var slideNo = 0;
        foreach (var slide in project.AllSlidesAndBankSlides())
        {
            // Counting starts at 1 and runs through bank slides as well, so labels follow the
            // enumeration order of AllSlidesAndBankSlides.
            slideNo++;
            place = slide;
            Property(slide, nameof(Slide.BackgroundAssetId), slide.BackgroundAssetId,
                $"Slide {slideNo} ({slide.Name}) / background");
            // The base layer is skipped, so only the backgrounds of the other layers are reported.
            foreach (var layer in slide.Layers.Where(l => !l.IsBase))
                Fill(layer, nameof(Layer.Background), layer.Background,
                    $"Slide {slideNo} ({slide.Name}) / layer {layer.Name} background");
        }

        foreach (var master in project.Masters)
        {
            place = master;
            Property(master, nameof(SlideMaster.BackgroundAssetId), master.BackgroundAssetId,
                $"Master {master.Name} / background");
            foreach (var layout in master.Layouts)
            {
                place = layout;
                Property(layout, nameof(SlideLayout.BackgroundAssetId), layout.BackgroundAssetId,
                    $"Layout {layout.Name} / background");
            }
        }

        foreach (var (obj, where) in ProjectObjects.All(project))
        {
            place = obj;
            switch (obj)
            {
                // An image with a null AssetId gets no picture reference here, though its fills,
                // text and states below are still scanned.
                case ImageObject img when img.AssetId is not null:
                    // Replacing the picture may change its proportions, so the object's aspect
                    // ratio follows the new picture.
                    list.Add(new AssetReference(img.AssetId, where + " (picture)",
                                                id => RetargetImage(project, img, id))
                    { Place = obj }); break;
                // A switch takes the first matching case, so an object that matches several of
                // these types is scanned only under the earliest one.
                case VideoObject vid:
                    Property(vid, nameof(VideoObject.AssetId), vid.AssetId, where + " (video)");
                    Property(vid, nameof(VideoObject.PosterAssetId), vid.PosterAssetId, where + " (poster)");
                    Property(vid, nameof(VideoObject.DescriptionAudioAssetId), vid.DescriptionAudioAssetId,
                             where + " (audio description)");
                    Property(vid, nameof(VideoObject.DescribedVideoAssetId), vid.DescribedVideoAssetId,
                             where + " (described version)");
                    Property(vid, nameof(VideoObject.SignLanguageAssetId), vid.SignLanguageAssetId,
                             where + " (sign language)");
                    break;
                case Model3DObject td:
                    Property(td, nameof(Model3DObject.AssetId), td.AssetId, where + " (3D model)"); break;
                case LottieObject lo:
                    Property(lo, nameof(LottieObject.AssetId), lo.AssetId, where + " (animation)"); break;
                case MediaObject ma:
                    Property(ma, nameof(MediaObject.AssetId), ma.AssetId, where + " (audio)"); break;
                // A question whose Spec is null yields no question or drag-item references.
                case QuizQuestionObject qq when qq.Spec is { } spec:
                    Property(spec, nameof(QuestionSpec.ImageAssetId), spec.ImageAssetId,
                             where + " (question picture)");
                    foreach (var item in spec.DragItems)
                        Property(item, nameof(DragItem.ImageAssetId), item.ImageAssetId,
                                 where + " (drag item)");
                    break;
            }

            // Fills, text bullets and states are scanned for each object whatever its type, after
            // the type-specific case.
            Fill(obj, nameof(SlideObject.Fill), obj.Fill, where + " (fill)");
            Fill(obj.Overrides.Tablet, "Fill", obj.Overrides.Tablet.Fill, where + " (tablet fill)");
            Fill(obj.Overrides.Mobile, "Fill", obj.Overrides.Mobile.Fill, where + " (mobile fill)");
            RichText(obj.Text, where);
            foreach (var state in obj.States)
            {
                RichText(state.Text, where + " (state " + state.Name + ")");
                Property(state, nameof(ObjectState.ImageAssetId), state.ImageAssetId, where + " (state " + state.Name + ")");
                Fill(state.Props, "Fill", state.Props.Fill, where + " (state " + state.Name + " fill)");
            }
        }

        // Place is cleared here, so resource, player and theme-font references carry no owner.
        place = null;
        foreach (var resource in project.Resources)
            Property(resource, nameof(ResourceItem.AssetId), resource.AssetId, "Resource " + resource.Title);

        // The player's logo and cover photo are embedded in the package too, and a deleted
        // asset would otherwise leave their property pointing at nothing.
        Property(project.Player, nameof(PlayerSettings.LogoAssetId), project.Player.LogoAssetId, "Player logo");
        Property(project.Player, nameof(PlayerSettings.CoverAssetId), project.Player.CoverAssetId,
                 "Player cover photo");

        var bg = project.BackgroundAudio;
        for (var i = 0; i < bg.Tracks.Count; i++)
        {
            // The current id and the index are copied per iteration so each delegate keeps the
            // values seen at scan time.
            var current = bg.Tracks[i];
            var index = i;
            list.Add(new AssetReference(current, $"Background audio / track {index + 1}", id =>
            {
                // This guards against a stale reference. For example, with tracks [a, b] the
                // reference for index 1 holds b; if a is later removed, Count becomes 1, index 1
                // is out of range and null is returned.
                if (id == current || index >= bg.Tracks.Count || bg.Tracks[index] != current) return null;
                // The whole Tracks list is set through one command, with only the slot at index
                // replaced in a copy.
                var tracks = bg.Tracks.ToArray();
                tracks[index] = id;
                return SetPropertyCommand.Create(bg, nameof(BackgroundAudioSettings.Tracks), tracks, "Replace Media");
            }));
        }

        // Language-specific media count too: both the language's own asset and the asset it
        // is used instead of.
        foreach (var (lang, variants) in project.Localization.MediaVariants.ToList())
            foreach (var (from, to) in variants.ToList())
            {
                // Each variant pair yields two references: one to the language's own asset and one
                // to the asset it stands in for. Labels use the other asset's OriginalName, or its
                // raw id when FindAsset finds nothing.
                var language = lang;

                // Replacing it, keeping the relationship: point this language at another asset.
                var used = project.FindAsset(from)?.OriginalName ?? from;
                list.Add(new AssetReference(to, "Language " + language + " / used instead of " + used, id =>
                         {
                             // Replacing the language's asset keeps the same original, while
                             // replacing the original goes through Rekey instead.
                             if (id == to) return null;
                             return Localization.LanguageMedia.SetVariant(project, language, from, id,
                                                                          "Replace Media");
                         })
                { IsLanguageVariant = true });

                // Or replacing the asset the variant stands in for.
                list.Add(new AssetReference(from, "Language " + language + " / replaced by " +
                                                  (project.FindAsset(to)?.OriginalName ?? to),
                         id => id == from ? null : Localization.LanguageMedia.Rekey(project, language, from, id))
                { IsLanguageVariant = true });
            }

        // A theme's chosen font files are packaged assets too.
        foreach (var theme in project.ThemeLibrary.Themes)
            foreach (var (set, what) in new[] { (theme.Fonts.Major, "heading"), (theme.Fonts.Minor, "body") })
            {
                // Each theme contributes two font sets, heading and body, and Property skips a set
                // whose EmbedAssetId is null.
                var fonts = set;
                Property(fonts, nameof(FontSet.EmbedAssetId), fonts.EmbedAssetId,
                         $"Theme {theme.Name} / {what} font file");
            }

        return list;

        // A null id adds nothing, and the delegate returns null when the new id equals the current
        // one.
        void Property(object target, string property, string? current, string where)
        {
            if (current is null) return;
            list.Add(new AssetReference(current, where,
                id => id == current ? null : SetPropertyCommand.Create(target, property, id, "Replace Media")) { Place = place });
        }

        // Only fills that yield an asset id and also parse as a picture paint are reported.
        // Replacement keeps the paint's other settings, swaps only Source and writes the
        // reformatted string back.
        void Fill(object target, string property, string fill, string where)
        {
            var id = PicturePaint.AssetIdOf(fill);
            if (id is null || !PicturePaint.TryParse(fill, out var p)) return;
            list.Add(new AssetReference(id, where, asset => asset == id
                     ? null : SetPropertyCommand.Create(target, property, (p with { Source = asset }).Format(), "Replace Media")) { Place = place });
        }

        // A null text adds nothing, and each paragraph's ListPicture is passed to Property, which
        // skips nulls.
        void RichText(RichText? text, string where)
        {
            if (text is null) return;
            foreach (var p in text.Paragraphs)
                Property(p, nameof(TextParagraph.ListPicture), p.ListPicture, where + " (picture bullet)");
        }
    }

    /// <summary>How many times each asset is referenced, for the Media Library's usage column.</summary>
    public static IReadOnlyList<AssetUsage> Usage(Project project)
    {
        // Each reference counts once, so an asset used as both fill and state picture on one
        // object counts twice.
        var counts = Scan(project).GroupBy(r => r.AssetId)
                                  .ToDictionary(g => g.Key, g => g.Count());
        // Assets with no references get 0 from GetValueOrDefault, and ids not found in
        // project.Assets are left out. Rows are sorted by count descending, then by file name
        // ignoring case.
        return project.Assets
                      .Select(a => new AssetUsage(a, counts.GetValueOrDefault(a.Id)))
                      .OrderByDescending(u => u.References)
                      .ThenBy(u => u.Asset.FileName, StringComparer.OrdinalIgnoreCase)
                      .ToList();
    }

    // Swapping the picture without updating the object's proportions would leave a
    // stretched object behind.
    private static IModelCommand? RetargetImage(Project project, ImageObject img, string newId)
    {
        if (img.AssetId == newId) return null;
        var parts = new List<IModelCommand> { SetPropertyCommand.Create(img, nameof(ImageObject.AssetId), newId, "Replace Media") };
        // A null AssetId or an unknown asset yields ratio 0, which blocks the aspect update below.
        var oldRatio = RatioOf(project.FindAsset(img.AssetId ?? string.Empty));
        // For example, with AspectRatio 1.5 and an old picture of 1200×800 (1.5), a new 800×800
        // picture sets AspectRatio to 1. An object at 1.2 differs from 1.5 by more than 0.01 and
        // keeps its ratio.
        var newRatio = RatioOf(project.FindAsset(newId));

        // Only when the picture and the frame have actually agreed: an object whose frame was
        // resized on its own is said to have been sized by hand, and its proportions are left.
        if (img.AspectRatio > 0 && oldRatio > 0 && newRatio > 0 && Math.Abs(img.AspectRatio - oldRatio) < 0.01)
            parts.Add(SetPropertyCommand.Create(img, nameof(ImageObject.AspectRatio), Math.Round(newRatio, 4),
                                                "Replace Media"));
        // Without a ratio change the single asset command is returned; otherwise both changes go
        // out as one composite named Replace Media.
        return parts.Count == 1 ? parts[0] : new CompositeCommand("Replace Media", parts);
    }
    /// <summary>
    /// A missing asset or a non-positive dimension gives 0, which callers treat as unknown.
    /// </summary>
    private static double RatioOf(Asset? a) => a is not null && a.PixelWidth > 0 && a.PixelHeight > 0
        ? (double)a.PixelWidth / a.PixelHeight : 0;
}

/// <summary>
/// Keeps a font family's uses in text runs apart from its theme uses, and Total adds the two.
/// </summary>
public sealed record FontUsage(string Family, int Runs, int ThemeUses)
{
    public int Total => Runs + ThemeUses;

    /// <summary>The family as shown to the user, with the theme font placeholders spelled out.</summary>
    public string DisplayName => Family switch
    {
        "+major" => "Theme heading font",
        "+minor" => "Theme body font",
        _ => Family
    };
}
