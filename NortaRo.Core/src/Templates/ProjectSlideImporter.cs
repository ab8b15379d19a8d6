using System.Collections.ObjectModel;
using NortaRo.Core.Commands;
using NortaRo.Core.IO;
using NortaRo.Core.Model;

namespace NortaRo.Core.Templates;

/// <summary>
/// What a slide-copy from another project produced. Slides hold references by id - layouts, triggers,
/// variables - so a copy has to carry the referenced material along: the source's theme, the masters and
/// assets in use, and its variables.
/// </summary>
/// <param name="Warnings">Things that could not be copied, shown after the import.</param>
public sealed record SlideImportResult(IModelCommand? Command, IReadOnlyList<Slide> Slides,
    IReadOnlyList<string> Warnings);

/// <summary>
/// Pulls slides out of another project into the open one; the references the slides use are copied
/// along with them.
/// </summary>
public static class ProjectSlideImporter
{
    /// <param name="mode">What heads the imported slides: the source design, or the target's.</param>
    public static SlideImportResult Insert(Project target, IAssetStore? targetStore,
        Project source, IAssetStore? sourceStore,
        IEnumerable<string> slideIds, InsertDesignMode mode,
        Scene scene, int index = -1)
    {
        // Duplicate or unknown ids are dropped here; the chosen slides keep the source's order,
        // not the order of the ids passed in.
        var ids = slideIds.ToHashSet(StringComparer.Ordinal);
        var chosen = source.AllSlides().Where(s => ids.Contains(s.Id)).ToList();
        var warnings = new List<string>();
        // Nothing matched: no command is returned, so the caller has nothing to execute or undo.
        if (chosen.Count == 0) return new SlideImportResult(null, Array.Empty<Slide>(), warnings);

        var steps = new List<IModelCommand>();

        var masters = new List<SlideMaster>();
        if (mode == InsertDesignMode.KeepSourceDesign)
            foreach (var s in chosen)
            {
                var layout = source.FindLayout(s.LayoutId);
                if (layout == null) continue;
                var master = source.FindMasterOf(layout);
                // Only masters the target does not have yet are copied.
                if (master != null && target.FindMaster(master.Id) == null && !masters.Contains(master)) masters.Add(master);
            }
        // References are collected from the original slides and masters, before cloning, so asset
        // ids and variable names still carry their source values.
        var refs = ModelCloner.StringValues(new Scene { Slides = new ObservableCollection<Slide>(chosen) });
        foreach (var m in masters) refs.UnionWith(ModelCloner.StringValues(m));

        // Gathered over what a copy actually carries: a master's own backdrop resolves here even though
        // no slide names it.
        var copiedAssets = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var asset in source.Assets.Where(a => refs.Contains(a.Id)))
        {
            // An asset whose id already exists in the target is reused as is; it gets no entry in
            // copiedAssets, so clones keep pointing at that id.
            if (target.FindAsset(asset.Id) != null) continue;
            if (targetStore == null || sourceStore == null || !sourceStore.Exists(asset))
            {
                warnings.Add($"The file of asset '{asset.OriginalName}' could not be read; objects using it stay empty.");
                continue;
            }
            // Each copied file gets a new id from the target store; copiedAssets maps old id to
            // new so the clones below can be rewritten.
            using var file = sourceStore.OpenRead(asset);
            var imported = targetStore.Import(file, asset.OriginalName);
            imported.Kind = asset.Kind;
            copiedAssets[asset.Id] = imported.Id;
            steps.Add(ModelCommands.AddAsset(target, imported));
        }

        var addedThemes = new HashSet<string>(StringComparer.Ordinal);
        foreach (var source2 in masters)
        {
            // Masters are cloned with the asset map but with false, unlike the slide clone with
            // true, so their own ids carry over from the source.
            var master = ModelCloner.Clone(source2, false, copiedAssets);
            var themeId = source2.ThemeId;
            if (themeId != null && target.ThemeLibrary.Find(themeId) == null && addedThemes.Add(themeId))
            {
                var theme = source.ThemeLibrary.Find(themeId);
                if (theme != null) steps.Add(ThemeCommands.AddTheme(target, theme.Clone()));
            }
            steps.Add(ThemeCommands.InsertMaster(target, master));
        }

        // Only variables the copy references and the target does not already define.
        foreach (var v in source.Variables)
        {
            if (target.FindVariable(v.Name) != null) continue;
            var token = "%" + v.Name + "%";
            // A variable counts as used when a string names it outright or embeds it as %Name%,
            // e.g. "Score: %Score%".
            if (refs.Contains(v.Name) || refs.Any(r => r.Contains(token, StringComparison.Ordinal)))
                steps.Add(ModelCommands.AddVariable(target, ModelCloner.Clone(v, true)));
        }

        var copy = ModelCloner.Clone(new Scene { Slides = new ObservableCollection<Slide>(chosen) }, true, copiedAssets);
        var slides = copy.Slides.ToList();

        // Links pointing at source slides that are not part of the copy are counted and warned about.
        var copiedIds = slides.Select(c => c.Id).ToHashSet(StringComparer.Ordinal);
        var sourceIds = source.AllSlides().Select(s => s.Id).ToHashSet(StringComparer.Ordinal);
        int dangling = 0;
        foreach (var c in slides)
        {
            // Every string in a copied slide that equals the id of a source slide left out counts
            // as one dangling link.
            dangling += ModelCloner.StringValues(c).Count(s => sourceIds.Contains(s) && !copiedIds.Contains(s));

            // A layout the target lacks is mapped onto a matching one of the target's content masters,
            // else the target's default layout or the first of the same mode.
            if (mode == InsertDesignMode.KeepSourceDesign) continue;
            if (c.LayoutId == null || target.FindLayout(c.LayoutId) != null) continue;
            var layout = source.FindLayout(c.LayoutId);
            var candidates = target.Masters.Where(m => m.Kind == MasterKind.Content)
                .SelectMany(m => m.Layouts).Where(l => l.Mode == c.Mode).ToList();
            var mv = layout == null ? null : TemplateRemapper.FindTarget(layout, candidates).Match;
            if (mv == null)
            {
                var d = target.FindLayout(target.DefaultLayoutId);
                // The default layout is used only when it has the slide's mode; otherwise the
                // first candidate wins, and with no candidates the slide ends up with no layout.
                mv = d != null && d.Mode == c.Mode ? d : candidates.FirstOrDefault();
            }
            if (mv == null) c.LayoutId = null;
            else TemplateService.Retarget(target, c, layout!, mv);
        }
        if (dangling > 0) warnings.Add($"{dangling} link(s) point to slides that were not inserted; check the triggers of the new slides.");

        // A negative index appends; an index past the end is clamped to the end.
        var at = index < 0 ? scene.Slides.Count : Math.Min(index, scene.Slides.Count);
        foreach (var c in slides) steps.Add(ModelCommands.AddSlide(scene, c, at++));
        // Syncing both first and last makes undo and redo end in a synced state, whichever end of
        // the composite runs last.
        steps.Insert(0, new DelegateCommand("sync", () => ThemeCommands.SyncAll(target), () => ThemeCommands.SyncAll(target)));
        steps.Add(new DelegateCommand("sync", () => ThemeCommands.SyncAll(target), () => ThemeCommands.SyncAll(target)));

        var command = new ThemeStep(new CompositeCommand(
            slides.Count == 1 ? "Insert Slide from Project" : $"Insert {slides.Count} Slides from Project", steps));
        return new SlideImportResult(command, slides, warnings);
    }
}
