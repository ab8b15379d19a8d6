using NortaRo.Core.Import;
using NortaRo.Core.Integrity;
using NortaRo.Core.Model;
using NortaRo.Core.Runtime;

namespace NortaRo.Core.Commands;

/// <summary>Editor operations over a project's variables (command-built so every one undoes).</summary>
public static class VariableCommands
{
	/// <summary>Move variables into a folder; a folder that normalizes to none takes them out of theirs.</summary>
	public static IModelCommand MoveToFolder(IEnumerable<Variable> variables, string? folder)
	{
		var target = Variable.NormalizeFolder(folder);
		return new CompositeCommand(target == null ? "Remove from Folder" : "Move to Folder " + target,
			variables.Where(v => v.Folder != target)
				.Select(v => SetPropertyCommand.Create(v, nameof(Variable.Folder), target)).ToList<IModelCommand>());
	}

	/// <summary>Rename a folder, carrying its subfolders along — one undo step.</summary>
	public static IModelCommand RenameFolder(Project project, string? folder, string? newName)
	{
		var oldPath = Variable.NormalizeFolder(folder) ?? string.Empty;
		var newPath = Variable.NormalizeFolder(newName);
		var steps = new List<IModelCommand>();
		foreach (var variable in project.Variables)
		{
			var current = variable.Folder;
			// Variables outside any folder are never touched, even when the old folder normalizes
			// to none.
			if (current == null)
			{
				continue;
			}
			string? moved;
			if (current == oldPath)
			{
				moved = newPath;
			}
			else if (current.StartsWith(oldPath + "/", StringComparison.Ordinal))
			{
				// Keeps the subpath below the old folder; renaming "A" to "B" moves "A/x/y" to
				// "B/x/y". With no new name, "A/x" becomes "/x" before normalizing, which is left
				// to NormalizeFolder.
				moved = Variable.NormalizeFolder((newPath ?? string.Empty) + current[oldPath.Length..]);
			}
			else
			{
				continue;
			}
			// Unchanged variables add no step, so renaming a folder to its own name yields an
			// empty composite.
			if (moved != current)
			{
				steps.Add(SetPropertyCommand.Create(variable, nameof(Variable.Folder), moved));
			}
		}
		return new CompositeCommand("Rename Folder", steps);
	}

	/// <summary>Set one property of every variable to a value.</summary>
	public static IModelCommand SetAll(IEnumerable<Variable> variables, string property, object? value, string description) =>
		new CompositeCommand(description, variables.Select(v => SetPropertyCommand.Create(v, property, value))
			.ToList<IModelCommand>());

	/// <summary>Change the type of every variable not already of it; undo restores each
	/// one's type and default value.</summary>
	public static IModelCommand SetType(IEnumerable<Variable> variables, VariableType type) =>
		new CompositeCommand("Variable Type", variables.Where(v => v.Type != type).Select(v =>
		{
			var oldType = v.Type;
			var oldDefault = v.DefaultValue;
			// Do only sets the type; undo also restores the default, since setting the type may
			// change the default and that change has to be reversed.
			return new DelegateCommand("Variable Type", () => v.Type = type, () =>
			{
				v.Type = oldType;
				v.DefaultValue = oldDefault;
			});
		}).ToList());

	/// <summary>Parse a text for each variable's type and set it as its default.</summary>
	public static IModelCommand SetDefault(IEnumerable<Variable> variables, string? text) =>
		new CompositeCommand("Default Value", variables.Select(v =>
		{
			var old = v.DefaultValue;
			// The text is parsed once per variable when the command is built, so a mixed selection
			// gets a value of each variable's own type.
			var value = VariableCsv.ParseValue(text, v.Type);
			return new DelegateCommand("Default Value", () => v.DefaultValue = value, () => v.DefaultValue = old);
		}).ToList());

	/// <summary>Delete variables, each through the integrity delete — one undo.</summary>
	public static IModelCommand DeleteMany(Project project, IEnumerable<Variable> variables) =>
		new CompositeCommand("Delete Variables", variables.Select(v =>
			IntegrityCommands.DeleteVariable(project, v)).ToList());

	/// <summary>The kind of run-time variable a control of that class mirrors.
	/// A dropdown's variable holds its item's text when its value is Text, and
	/// its position when the value is Number — same as Slider / Progress /
	/// Checkbox.</summary>
	public static (string Prefix, VariableType Type)? ControlVariableKind(SlideObject obj) => obj switch
	{
		SliderObject => ("Slider", VariableType.Number),
		TextEntryObject => ("TextEntry", VariableType.Text),
		DropdownObject d => ("DropDown", d.Writes == DropdownWrites.Position ? VariableType.Number : VariableType.Text),
		CheckboxObject => ("Checkbox", VariableType.TrueFalse),
		RadioButtonObject => ("Radio", VariableType.TrueFalse),
		ProgressObject => ("Progress", VariableType.Number),
		DialObject => ("Dial", VariableType.Number),
		TimerObject => ("Timer", VariableType.Number),
		_ => null,
	};

	/// <summary>Whether the name is a generated name of this control's own kind
	/// — Radio3 and Radio17 read as Radio's, but SliderX does not read as Slider's, since
	/// only a run of digits may follow the prefix.</summary>
	public static bool IsOwnVariableName(SlideObject obj, string? name)
	{
		if (string.IsNullOrEmpty(name) || ControlVariableKind(obj) is not ({ } prefix, _))
		{
			return false;
		}
		// The length check keeps the bare prefix ("Radio") from counting; OrdinalIgnoreCase makes
		// "radio3" match too.
		return name.Length > prefix.Length && name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
			&& name[prefix.Length..].All(char.IsAsciiDigit);
	}

	private static VarValue StartValue(SlideObject obj, VariableType type) => obj switch
	{
		SliderObject sd => VarValue.FromNumber(sd.Value),
		ProgressObject pr => VarValue.FromNumber(pr.Value),
		DialObject dl => VarValue.FromNumber(dl.Value),
		TimerObject tm => VarValue.FromNumber(tm.StartSeconds),
		CheckboxObject ck => VarValue.FromBool(ck.IsChecked),
		RadioButtonObject rb => VarValue.FromBool(rb.IsChecked),
		DropdownObject dd when dd.StartIndex >= 0 =>
			type == VariableType.Number
				? VarValue.FromNumber(dd.Writes == DropdownWrites.Position ? dd.StartIndex + 1 : 0)
				: VarValue.FromText(dd.Items[dd.StartIndex]),
		_ => VarValue.DefaultFor(type),
	};

	/// <summary>The variable this slider's value is, if the slider owns it outright —
	/// its own name (SliderN prefix) on a number variable, and not another slider's
	/// too (two sliders on one number are the shared-number case, which stays
	/// linked; changing the start through the variable would quietly move the
	/// other slider too). Null when the slider is wired to something else or shares.</summary>
	public static Variable? OwnSliderVariable(Project project, SliderObject slider)
	{
		if (IsOwnVariableName(slider, slider.VariableName)
			&& project.FindVariable(slider.VariableName) is { Type: VariableType.Number } variable
			&& !project.AllSlides().SelectMany(s => s.AllObjects()).OfType<SliderObject>()
				.Any(o => !ReferenceEquals(o, slider)
					&& string.Equals(o.VariableName, slider.VariableName, StringComparison.Ordinal)))
		{
			return variable;
		}
		return null;
	}

	/// <summary>Changes the starting position of sliders, keeping an owned variable's
	/// compiled starting position with it — so the change both takes effect and
	/// stays editable afterwards.</summary>
	public static IModelCommand SetSliderStart(Project project, IReadOnlyList<SliderObject> sliders, double value,
		string description = "Change Start")
	{
		var steps = new List<IModelCommand>();
		foreach (var slider in sliders)
		{
			steps.Add(SetPropertyCommand.Create(slider, nameof(SliderObject.Value), value, description));
			if (OwnSliderVariable(project, slider) is { } own)
			{
				steps.Add(SetPropertyCommand.Create(own, nameof(Variable.DefaultValue), VarValue.FromNumber(value), description));
			}
		}
		// A single slider with no variable of its own returns its one step unwrapped; an empty
		// list still produces an empty composite.
		return steps.Count == 1 ? steps[0] : new CompositeCommand(description, steps);
	}

	/// <summary>
	/// Makes <paramref name="obj"/>'s own variable, named with the first free name of its control
	/// kind's scheme — a text entry's TextEntryN, a slider's SliderN, etc. Only for a
	/// control whose variable name is missing or names no project variable, so a shared or
	/// deliberately-named one is never replaced. Returns null when there is nothing to create.
	/// </summary>
	public static IModelCommand? CreateControlVariable(Project project, SlideObject obj)
	{
		if (ControlVariableKind(obj) is not ({ } prefix, { } type) || obj is not IVariableBound bound)
		{
			return null;
		}
		// A name that matches no variable, like a missing name, is replaced with a fresh one.
		if (bound.VariableName != null && project.FindVariable(bound.VariableName) != null)
		{
			return null;
		}
		var name = Variable.MakeUniqueName(prefix + "1", project.Variables.Select(v => v.Name));
		var variable = Variable.Create(name, type, StartValue(obj, type));
		variable.Description = "Created with " + obj.Name;
		// The control is renamed directly rather than through a command; only the variable's
		// addition is undoable, and undo relies on the field's first value having been recorded at
		// load.
		bound.VariableName = name;    // before the command runs (first undo per field is baselined at load)
		return ModelCommands.AddVariable(project, variable);
	}

	/// <summary>
	/// One command that puts every variable-bound control of the list on one new variable,
	/// named and started after the first control's kind (of the given type, or else the
	/// kind's own). One undo step; null when no control has a variable kind.
	/// </summary>
	public static IModelCommand? NewVariableFor(Project project, IReadOnlyList<SlideObject> controls, VariableType? type = null)
	{
		var first = controls.FirstOrDefault(o => ControlVariableKind(o) != null);
		if (first == null || ControlVariableKind(first) is not { } kind)
		{
			return null;
		}
		// An explicit type overrides the kind's own type, and the start value is converted to that
		// type.
		var variableType = type ?? kind.Type;
		// The prefix-plus-digit form of the control kind (SliderN, DropDownN, …).
		var name = Variable.MakeUniqueName(kind.Prefix + "1", project.Variables.Select(v => v.Name));
		var variable = Variable.Create(name, variableType, StartValue(first, variableType));
		variable.Description = "Created with " + first.Name;
		var steps = new List<IModelCommand> { ModelCommands.AddVariable(project, variable) };
		// Every bound control in the list is moved, including ones with no variable kind, but only
		// the first one's kind sets the name and start.
		steps.AddRange(controls.Where(o => o is IVariableBound).Select(o => SetPropertyCommand.Create(o, nameof(IVariableBound.VariableName), name)));
		return new CompositeCommand("New Variable " + name, steps);
	}

	/// <summary>
	/// Makes the copies independent before they are added: a copied control whose own
	/// variable (SliderN, CheckboxN, …) is still bound by another control, or whose variable
	/// is not in the project, gets a variable of its own — copying the old one's type, default
	/// and folder — and the given triggers' references to the old name are rewritten to the
	/// new one. Returns the commands that add the new variables; empty when there are none.
	/// </summary>
	public static IReadOnlyList<IModelCommand> FreshVariablesForCopies(
		Project project, IEnumerable<SlideObject> copies, IReadOnlyList<Trigger>? triggers = null)
		=> Fresh(project, copies, triggers, out _);

	/// <summary>
	/// FreshVariablesForCopies over copied slides: their objects, every trigger on their
	/// layers, and the variable text in the objects and their states follow the renames.
	/// </summary>
	public static IReadOnlyList<IModelCommand> FreshVariablesForSlides(
		Project project, IEnumerable<Slide> copies)
	{
		var slides = copies.ToList();
		var objects = slides.SelectMany(s => s.AllObjects()).Distinct(ReferenceEqualityComparer.Instance)
			.Cast<SlideObject>().ToList();
		var triggers = slides.SelectMany(s => s.AllLayers()).SelectMany(l => l.Triggers).ToList();
		var commands = Fresh(project, objects, triggers, out var renamed);
		// The text in objects and states is rewritten in place, outside any command, just like the
		// bindings.
		if (renamed.Count > 0)
		{
			// Text referencing the old control from inside the same copy follows it too —
			// the copy is the new control, not a zombie pointing at the original.
			foreach (var obj in objects)
			{
				foreach (var (oldName, newName) in renamed)
				{
					if (obj.Text is { } text)
					{
						obj.Text = VariableText.Rename(text, oldName, newName);
					}
					foreach (var state in obj.States)
					{
						if (state.Text is { } stateText)
						{
							state.Text = VariableText.Rename(stateText, oldName, newName);
						}
					}
				}
			}
		}
		return commands;
	}

	private static IReadOnlyList<IModelCommand> Fresh(
		Project project, IEnumerable<SlideObject> copies, IReadOnlyList<Trigger>? triggers,
		out Dictionary<string, string> renamed)
	{
		renamed = new Dictionary<string, string>(StringComparer.Ordinal);
		var objects = copies.SelectMany(c => c.SelfAndDescendants()).Distinct(ReferenceEqualityComparer.Instance)
			.Cast<SlideObject>().Where(o => o is IVariableBound).ToList();
		if (objects.Count == 0)
		{
			return [];
		}
		// The index covers the whole project, so it is built at most once per call and only when a
		// copy is bound to one of its own kind's names.
		ReferenceIndex? index = null;    // built on the first copied own variable — most pastes have none
		var map = renamed;               // old name → new name, for the text sweep after the loop
		var added = new List<Variable>();
		var steps = new List<IModelCommand>();
		foreach (var obj in objects)
		{
			var bound = (IVariableBound)obj;
			var old = bound.VariableName;
			// Copies met later that were on an already renamed name go straight to the new one, so
			// several copies sharing one old variable end up sharing one fresh variable, not one
			// each.
			if (old == null)
			{
				continue;
			}
			if (map.TryGetValue(old, out var mapped))
			{
				bound.VariableName = mapped;
				continue;
			}
			// Built-in names are never given a fresh variable, even when the project has no
			// variable of that name.
			if (BuiltInVariables.IsBuiltIn(old))
			{
				continue;
			}
			if (ControlVariableKind(obj) is not (string prefix, VariableType type))
			{
				continue;
			}
			var existing = project.FindVariable(old);
			var taken = project.Variables.Select(v => v.Name).Concat(added.Select(a => a.Name));
			Variable fresh;
			if (existing == null)
			{
				// Not a project variable. One this copy set already added stays shared by
				// name; otherwise the name is kept when it is valid and free, else a fresh
				// name of the control's kind is made.
				if (added.Any(a => string.Equals(a.Name, old, StringComparison.OrdinalIgnoreCase)))
				{
					continue;
				}
				// The name test is case-insensitive, so a copy bound to "slider1" is treated as
				// clashing with an existing "Slider1" and gets a fresh name.
				var name = taken.Any(n => string.Equals(n, old, StringComparison.OrdinalIgnoreCase))
					|| !Variable.IsValidName(old)
						? Variable.MakeUniqueName(prefix + "1", taken) : old;
				fresh = Variable.Create(name, type, StartValue(obj, type));
			}
			else if (!IsOwnVariableName(obj, old))
			{
				continue;
			}
			else
			{
				index ??= ReferenceIndex.Build(project);
				// Only a control property counts as a second owner here; a name referenced just by
				// triggers or text is left to the copies, since no other control would move with
				// it.
				if (!index.GetReferrers(RefKind.Variable, existing.Name).Any(r => r.Kind == ReferrerKind.ObjectProperty))
				{
					continue;                                                    // the copies keep it as theirs (a shared dropdown/text variable)
				}
				// The fresh variable copies the existing one's type and default rather than the
				// control's kind and start, so a retyped or re-defaulted variable stays as the
				// user set it.
				fresh = Variable.Create(Variable.MakeUniqueName(prefix + "1", taken), existing.Type, existing.DefaultValue);
				fresh.Folder = existing.Folder;
			}
			fresh.Description = "Created with " + obj.Name;
			added.Add(fresh);
			steps.Add(ModelCommands.AddVariable(project, fresh));
			// Only actual renames go into the map; a kept name needs no rewrite of triggers or
			// text.
			if (fresh.Name != old)
			{
				map[old] = fresh.Name;
			}
			// Set directly, outside the returned commands, as in CreateControlVariable; the copies
			// are not in the project yet, so their new names need no separate undo.
			bound.VariableName = fresh.Name;    // before the command runs (first undo baselined at load)
		}
		if (map.Count > 0 && triggers != null)
		{
			// Only variable references are redirected; an object or slide id that happens to equal
			// an old variable name is left unchanged.
			string Repoint(IdRef r) => r.Kind == RefKind.Variable && map.TryGetValue(r.Id, out var to) ? to : r.Id;
			foreach (var trigger in triggers)
			{
				trigger.Event = TriggerReferences.Rewrite(trigger.Event, Repoint);
				trigger.Action = TriggerReferences.Rewrite(trigger.Action, Repoint);
				trigger.Conditions = trigger.Conditions.Select(c => TriggerReferences.Rewrite(c, Repoint)).ToList();
				trigger.ElseActions = trigger.ElseActions.Select(a => TriggerReferences.Rewrite(a, Repoint)).ToList();
				trigger.ElseIfs = TriggerReferences.Rewrite(trigger.ElseIfs, Repoint);
			}
		}
		return steps;
	}

	/// <summary>The project's own variables that only the deleted objects use (control-bound,
	/// named to the control's own per-kind scheme, nothing else referencing them) — for a
	/// delete's undoable clean-up. Controls whose variable named another control's scheme
	/// were never theirs to take.</summary>
	public static IReadOnlyList<Variable> UnusedOwnVariables(Project project, IEnumerable<SlideObject> deleted)
	{
		// Names are gathered case-insensitively, so two deleted controls on "Slider1" and
		// "slider1" yield one name.
		var names = deleted.SelectMany(o => o.SelfAndDescendants())
			.Where(o => o is IVariableBound bound && IsOwnVariableName(o, bound.VariableName))
			.Select(o => ((IVariableBound)o).VariableName).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
		if (names.Count == 0)
		{
			return [];
		}
		var index = ReferenceIndex.Build(project);
		return names.OfType<string>().Select(project.FindVariable).OfType<Variable>()
			.Where(v => index.GetReferrers(RefKind.Variable, v.Name).Count == 0).ToList();
	}
}
