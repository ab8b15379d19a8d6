using System.Text.Json.Nodes;
using NortaRo.Core.Commands;
using NortaRo.Core.IO;
using NortaRo.Core.Model;

namespace NortaRo.Core.Linking;

/// <summary>
/// LinkeObjekte: einen Slide-Baum in die Library promoten, Instanzen erzeugen, zurückkappen, override-aware Edits,
/// Library-CRUD inkl. Löschen, Reparatur und Re-Sync. Alles redo-/undo-fähig.
/// </summary>
public static class SymbolCommands
{
    /// <summary>"Make Linked": ein Objekt ist promotetbar, wenn es selbst und alle Nachfahren unverlinkt sind (kein
    /// Placeholder/StateOf am Objekt, keine Quizfrage im Baum)?</summary>
    public static bool CanLink(SlideObject o)
    {
        if (o.SymbolId != null || o.PlaceholderIdx.HasValue || o.StateOf != null || o is QuizQuestionObject) return false;
        // Skip(1) leaves out the object itself, which was already checked with stricter rules;
        // descendants may still carry placeholder or StateOf values.
        return !o.SelfAndDescendants().Skip(1).Any(c => c.SymbolId != null || c is QuizQuestionObject);
    }

    /// <summary>"Make Linked" (ein Schritt): promotet eine <b>Kopie</b> des Baums zur Library (Content = Clone) und
    /// wandelt das Objekt zur erz. Instanz. Liefert den Command + die neue Definition.</summary>
    public static (IModelCommand Command, SymbolDefinition Def) Create(Project project, SlideObject o, string? name = null)
    {
        if (!CanLink(o)) throw new ArgumentException("This object cannot be linked.", nameof(o));
        // The library keeps its own clone, so later edits to the slide object do not change the
        // definition; the object itself becomes the first instance.
        var content = ModelCloner.CloneObject(o);
        content.Name = o.Name;
        var def = new SymbolDefinition { Name = UniqueName(project, string.IsNullOrWhiteSpace(name) ? o.Name : name.Trim()), Content = content };
        var command = new CompositeCommand("Convert " + o.Name + " to Linked Object",
        [
            new InsertItemCommand<SymbolDefinition>(project.Symbols, def),
            SetPropertyCommand.Create(o, nameof(SlideObject.SymbolId), def.Id),
            SetPropertyCommand.Create(o, nameof(SlideObject.SymbolOverrides), null),
        ]);
        return (command, def);
    }

    /// <summary>Eindeutiger Library-Name: „Name", „Name 2", „Name 3", …</summary>
    public static string UniqueName(Project project, string name)
    {
        string baseName = string.IsNullOrWhiteSpace(name) ? "Linked Object" : name.Trim();
        // Names compare case-insensitively, so "Button" and "button" count as the same name.
        var taken = project.Symbols.Select(s => s.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        if (!taken.Contains(baseName)) return baseName;
        // For example, with "Box" and "Box 2" taken, this returns "Box 3". The loop ends once a
        // free number is found, since the set of taken names is finite.
        for (var i = 2; ; i++)
        {
            string candidate = $"{baseName} {i}";
            if (!taken.Contains(candidate)) return candidate;
        }
    }

    /// <summary>Neue verlinkte Kopie einer Definition.</summary>
    public static SlideObject? NewInstance(SymbolDefinition def, string? name = null)
    {
        if (def.Content == null) return null;
        var o = ModelCloner.CloneObject(def.Content);
        o.Name = name ?? def.Name;
        o.SymbolId = def.Id;
        o.SymbolOverrides = null;
        return o;
    }

    /// <summary>"Unlink" ganzer Baum.</summary>
    public static IModelCommand Unlink(SlideObject o) => UnlinkCore(o, "Unlink " + o.Name);

    /// <summary>"Unlink" mit Übernahme der Library-Trigger: die Instanz behält die Trigger ihrer Definition
    /// als lokale Trigger, danach wird sie entlinkt.</summary>
    public static IModelCommand Unlink(Project project, SlideObject o)
    {
        // Trigger commands come before the unlink, so they are built while the object still points
        // at its definition.
        var keep = KeepSharedTriggers(project, o).ToList();
        keep.Add(UnlinkCore(o, "Unlink " + o.Name));
        return new CompositeCommand("Unlink " + o.Name, keep);
    }

    /// <summary>Die Library-Trigger der Definition, materialisiert auf der Instanz auf ihrer Slide; leer, wenn die
    /// Definition keine Trigger hat oder die Instanz auf keiner Slide liegt.</summary>
    private static IEnumerable<IModelCommand> KeepSharedTriggers(Project project, SlideObject o)
    {
        var def = SymbolSync.Find(project, o);
        if (def?.Triggers == null || def.Triggers.Count == 0)
            return Array.Empty<IModelCommand>();
        // FirstOrDefault on a tuple gives a default tuple with a null Slide when the object is not
        // found, which the next line treats as having no slide.
        var source = SymbolSync.Instances(project).FirstOrDefault(i => i.Instance == o).Slide;
        return source == null ? Array.Empty<IModelCommand>() : SymbolTriggers.Materialize(source, def, o);
    }

    /// <summary>Paste-Promote: Definitionen importieren, deren <b>Id</b> im Clipboard referenziert
    /// wird, aber im Projekt fehlt — vor dem Einfügen. Id schon vorhanden → überspringen; Name kollidiert →
    /// eindeutiger Name.</summary>
    public static List<IModelCommand> ImportDefinitions(Project project,
        IEnumerable<SlideObject> objects, IEnumerable<SymbolDefinition> available)
    {
        var referenced = objects.SelectMany(o => o.SelfAndDescendants()).Select(o => o.SymbolId)
            .OfType<string>().ToHashSet(StringComparer.Ordinal);
        var cmds = new List<IModelCommand>();
        var addedNames = new List<string>();
        foreach (var def in available)
        {
            // Skipped when nothing pasted references this Id, when the project already has the Id
            // (the existing definition wins and names are left alone), or when there is no content
            // to instance from.
            if (!referenced.Contains(def.Id) || project.Symbols.Any(d => d.Id == def.Id) || def.Content == null) continue;
            // Live-Check pro Kandidat: EINE Paste-Aktion kann mehrere Library-Einträge mit demselben Namen
            // mitbringen — Snapshot-Namen wären dann doppelt und der zweite „Name" kollidiert.
            // Daher: live existierende + bereits in DIESER Aktion vergebene Namen meiden.
            string unique = UniqueName(project, def.Name);
            // UniqueName only sees names already in the library, not names given earlier in this
            // same paste; the loop retries with a numbered base until the name is also free among
            // those chosen in this call.
            for (var n = 2; addedNames.Contains(unique, StringComparer.OrdinalIgnoreCase); n++)
                unique = UniqueName(project, $"{def.Name} {n}");
            addedNames.Add(unique);
            // The incoming definition is renamed in place before insertion, so the object from the
            // available list ends up carrying the name it is stored under.
            def.Name = unique;
            cmds.Add(new InsertItemCommand<SymbolDefinition>(project.Symbols, def, description: "Paste Linked Object"));
        }
        return cmds;
    }

    internal static IModelCommand UnlinkCore(SlideObject o, string description) => new CompositeCommand(description,
        [
            SetPropertyCommand.Create(o, nameof(SlideObject.SymbolId), null),
            SetPropertyCommand.Create(o, nameof(SlideObject.SymbolOverrides), null),
        ]);

    // ---------- Instanz-Edits (override-aware) ----------

    /// <summary>Eine Override-Gruppe als "lokal" (keep) bzw. wieder gelinkt setzen — inkl. direktem Re-Apply auf
    /// die gelinkte Sicht.</summary>
    public static IModelCommand SetOverride(Project project, SlideObject o, SymbolOverride group, bool keep)
    {
        var now = o.SymbolOverrides ?? SymbolOverride.None;
        // Keeping sets the group's bits and linking again clears them; other groups stay as they
        // are.
        var next = keep ? now | group : now & ~group;
        return SetOverrides(project, o, next, keep ? $"Keep {group} on This Slide" : $"Link {group} Again");
    }

    /// <summary>Alle Overrides löschen (gelinkter Beziehung wieder ganz).</summary>
    public static IModelCommand ResetOverrides(Project project, SlideObject o)
        => SetOverrides(project, o, SymbolOverride.None, "Reset " + o.Name);

    private static IModelCommand SetOverrides(Project project, SlideObject o, SymbolOverride now, string description)
    {
        var cmds = new List<IModelCommand>
        {
            SetPropertyCommand.Create(o, nameof(SlideObject.SymbolOverrides), now == SymbolOverride.None ? null : now),
        };
        // The linked view is applied again only when the definition exists and still fits the
        // instance; otherwise only the override flags change.
        if (SymbolSync.Find(project, o) is { } def && SymbolSync.Compatible(def, o))
        {
            var before = SymbolSync.ToJson(o);
            // Groups set in the new override value keep their local values, and all other parts
            // are taken from the library content.
            var after = SymbolSync.Merge(before, SymbolSync.ToJson(def.Content!), now);
            cmds.Add(new SymbolApplyCommand(o, before, after, description));
        }
        return new CompositeCommand(description, cmds);
    }

    public static IModelCommand Rename(SymbolDefinition def, string name)
        => SetPropertyCommand.Create(def, nameof(SymbolDefinition.Name),
            string.IsNullOrWhiteSpace(name) ? def.Name : name.Trim(), "Rename Linked Object " + def.Name);

    /// <summary>Library-Eintrag löschen: jede Instanz übernimmt die Library-Trigger als lokale Trigger und wird
    /// entlinkt, danach wird die Definition aus der Library entfernt.</summary>
    public static IModelCommand Delete(Project project, SymbolDefinition def)
    {
        var cmds = new List<IModelCommand>();
        // Instances are collected first, because the commands built in the loop change the linking
        // that InstancesOf reads.
        foreach (var (slide, instance) in SymbolSync.InstancesOf(project, def).ToList())
        {
            cmds.AddRange(SymbolTriggers.Materialize(slide, def, instance));
            cmds.Add(UnlinkCore(instance, "Unlink"));
        }
        // The definition is removed last, so undo puts it back before the instances are linked to
        // it again.
        cmds.Add(new RemoveItemCommand<SymbolDefinition>(project.Symbols, def));
        return new CompositeCommand("Delete Linked Object " + def.Name, cmds);
    }

    /// <summary>Repair gebrochener Links: jede Instanz ohne gültige Library-Definition oder mit einer Definition,
    /// die nicht mehr zu ihr passt, wird entlinkt — alle als redo-/undo-fähiges Command gebündelt; null wenn
    /// nichts gebrochen ist.</summary>
    public static IModelCommand? RepairBrokenLinks(Project project)
    {
        // An instance is unlinked both when its Id finds no definition and when the definition it
        // finds no longer fits the instance.
        var cmds = SymbolSync.Instances(project)
            .Where(i => SymbolSync.Find(project, i.Instance) is not { } d || !SymbolSync.Compatible(d, i.Instance))
            .Select(i => UnlinkCore(i.Instance, "Unlink"))
            .ToList();
        return cmds.Count == 0 ? null : new CompositeCommand("Repair Linked Objects", cmds);
    }

    /// <summary>Re-Sync: alle gelinkten Instanzen des Projekts an ihre Library anpassen;
    /// null wenn alles synchron ist.</summary>
    public static IModelCommand? Resync(Project project)
    {
        var cmds = new List<IModelCommand>();
        foreach (var (_, obj) in SymbolSync.Instances(project))
        {
            // Only out-of-sync instances get a command, so if none are out of sync the method
            // returns null and no empty undo step is made.
            if (!SymbolSync.IsOutOfSync(project, obj)) continue;
            var before = SymbolSync.ToJson(obj);
            // The definition is looked up again here, on the assumption that IsOutOfSync is true
            // only when one is found.
            var def = SymbolSync.Find(project, obj)!;
            var after = SymbolSync.Merge(before, SymbolSync.ToJson(def.Content!), obj.SymbolOverrides ?? SymbolOverride.None);
            cmds.Add(new SymbolApplyCommand(obj, before, after, "Update Linked Object"));
        }
        return cmds.Count == 0 ? null : new CompositeCommand("Update Linked Objects", cmds);
    }
}
