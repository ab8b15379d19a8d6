/*
 * Reports problems with linked objects and the copies of them placed on slides, yielding issues
 * lazily as the caller enumerates. A first pass walks every copy found by SymbolSync.Instances and
 * records the definition id it points at. A copy whose definition is missing or of another kind
 * gets one warning and nothing more. Other copies are then checked for drift and for trigger and
 * state conflicts. A second pass checks each definition's shared triggers and content, and uses
 * the recorded ids to flag definitions no slide uses.
 */
using NortaRo.Core.Linking;
using NortaRo.Core.Model;

namespace NortaRo.Core.Validation;

public static class SymbolValidator
{
	public static IEnumerable<ValidationIssue> Check(Project project)
	{
		// Skips all work when there are no definitions and no copies; the copies are enumerated
		// again by the loop below.
		if (project.Symbols.Count == 0 && !SymbolSync.Instances(project).Any())
			yield break;
		// Collects every definition id a copy points at, so the definition pass can report the
		// unused ones.
		var used = new HashSet<string>(StringComparer.Ordinal);
		foreach (var (slide, o) in SymbolSync.Instances(project))
		{
			used.Add(o.SymbolId);
			var def = SymbolSync.Find(project, o);
			if (def == null)
			{
				yield return new ValidationIssue(IssueSeverity.Warning, $"'{o.Name}' on '{slide.Name}' is linked to a linked object that no longer exists. Right-click it and choose Linked Object > Unlink.", o.Id);
				// The later checks need a definition that exists, so this copy stops here.
				continue;
			}
			if (!SymbolSync.Compatible(def, o))
			{
				yield return new ValidationIssue(IssueSeverity.Warning, $"'{o.Name}' on '{slide.Name}' is linked to '{def.Name}', which is a different kind of object. Right-click it and choose Linked Object > Unlink.", o.Id);
				// An incompatible definition makes the drift and conflict checks meaningless.
				continue;
			}
			if (SymbolSync.IsOutOfSync(project, o))
				yield return new ValidationIssue(IssueSeverity.Warning, $"'{o.Name}' on '{slide.Name}' differs from its linked object '{def.Name}'; the published course shows the linked object's version. Use Linked Objects > Update Copies, or unlink it to keep it as it is.", o.Id);
			foreach (var f in Conflicts(slide, def, o))
				yield return f;
		}
		foreach (var def in project.Symbols)
		{
			foreach (var t in def.Triggers)
			{
				// Each shared trigger with foreign references yields its own warning, so three
				// such triggers give three warnings.
				if (SymbolTriggers.ForeignReferences(def, t).Any())
					yield return new ValidationIssue(IssueSeverity.Warning, $"A shared trigger of linked object '{def.Name}' ({Describe(t, project)}) names a layer, cue point or object that belongs to one slide; on the other copies' slides it does nothing. Make the triggers local (Linked Objects) and fix them per slide.", def.Id);
			}
			// A definition without content only gets this warning, even if no slide uses it.
			if (def.Content == null)
				yield return new ValidationIssue(IssueSeverity.Warning, $"Linked object '{def.Name}' has no content; delete it in Linked Objects.", def.Id);
			else if (!used.Contains(def.Id))
				yield return new ValidationIssue(IssueSeverity.Info, $"Linked object '{def.Name}' is not used on any slide.", def.Id);
		}
	}

	// A copy's own triggers that the shared triggers already run, and its objects
	// that live inside states (which are part of its content but not of the
	// shared copies).
	static IEnumerable<ValidationIssue> Conflicts(Slide slide, SymbolDefinition def, SlideObject o)
	{
		// The trigger check needs shared triggers to compare against and the definition's content
		// to map ids against.
		if (def.Triggers.Count > 0 && def.Content is { } anchor)
		{
			var shared = def.Triggers.Select(SymbolTriggers.Signature).ToHashSet(StringComparer.Ordinal);
			var map = SymbolTriggers.IdMap(o, anchor);
			// Each of the copy's own triggers is remapped through the id map before its signature
			// is compared. Any stops at the first match, so there is one warning however many
			// triggers match.
			if (SymbolTriggers.OwnTriggers(slide, o).Any(x => shared.Contains(SymbolTriggers.Signature(SymbolTriggers.Remapped(x.Trigger, map, x.Trigger.Id)))))
				yield return new ValidationIssue(IssueSeverity.Warning, $"'{o.Name}' on '{slide.Name}' has a trigger of its own that its linked object '{def.Name}' already shares with every copy, so it runs twice. Delete the slide's trigger.", o.Id);
		}
		// Objects whose StateOf names this copy belong only to this copy's states.
		var inside = slide.AllObjects().Where(m => m.StateOf?.ObjectId == o.Id).ToList();
		// A count of 1 gives "an object" and "it", and a count of 3 gives "3 objects" and "them".
		if (inside.Count > 0)
			yield return new ValidationIssue(IssueSeverity.Info, $"'{o.Name}' on '{slide.Name}' has {(inside.Count == 1 ? "an object" : $"{inside.Count} objects")} inside its states that only this copy shows; the other copies of '{def.Name}' do not. To share {(inside.Count == 1 ? "it" : "them")}, group {(inside.Count == 1 ? "it" : "them")} into the linked object.", o.Id);
	}

	// The trigger, in words; delegated to the runtime's describer.
	static string Describe(Trigger t, Project project) =>
		Runtime.TriggerDescriber.Describe(t, project);
}
