/*
 * Builds undoable model commands for themes, masters, layouts, placeholders and slide layout
 * bindings, and returns each one unexecuted for the caller to run. Every precondition (last theme,
 * theme in use, slides still on a master or layout) is checked when the command is built, so a
 * refused edit throws before any command exists. Theme colour, font and text-style edits each
 * build a modified clone and hand it to ReplaceThemeBody, which holds private before/after
 * snapshots. SyncAll and SyncFollowers are not commands: they re-derive inherited slide state at
 * once and touch neither undo nor redo.
 */
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Core.Theming;

namespace NortaRo.Core.Commands;

/// <summary>
/// Theme, master and layout editing as undoable commands. Theme edits are whole-body swaps
/// (LegacyBound travels with the body via <see cref="CourseTheme.Clone(bool)"/> so undo/redo restores it);
/// deleting a master/layout is refused while slides still use it (checked through MasterGuards).
/// </summary>
public static class ThemeCommands
{
	public static IModelCommand ApplyTheme(Project p, string themeId, IEnumerable<SlideMaster>? masters = null,
		string? description = null)
	{
		// The master list is copied at construction, so undo and redo act on the same masters even
		// if p.Masters changes later; the old ids are keyed by master instance.
		var list = (masters ?? p.Masters).ToList();
		var old = list.ToDictionary(m => m, m => m.ThemeId);
		return new DelegateCommand(description ?? "Apply Theme",
			() => { foreach (var m in list) m.ThemeId = themeId; },
			() => { foreach (var m in list) m.ThemeId = old[m]; });
	}

	public static IModelCommand AddTheme(Project p, CourseTheme theme)
	{
		// The name is read at execute time, just before Add, and put back on undo, so a rename
		// made while the theme was in the library is reverted; if it is still null, the current
		// name is kept.
		string? oldName = null;
		return new DelegateCommand("Add Theme",
			() => { oldName = theme.Name; p.ThemeLibrary.Add(theme); },
			() => { p.ThemeLibrary.Themes.Remove(theme); theme.Name = oldName ?? theme.Name; });
	}

	public static IModelCommand RemoveTheme(Project p, CourseTheme theme)
	{
		// For example, a library holding one theme throws here, even when the theme passed in is
		// not that one.
		if (p.ThemeLibrary.Themes.Count <= 1) throw new InvalidOperationException("The last theme cannot be removed.");
		// Use is matched by theme Id only; slides are not checked.
		if (p.Masters.Any(m => m.ThemeId == theme.Id)) throw new InvalidOperationException("A master uses this theme.");
		return new RemoveItemCommand<CourseTheme>(p.ThemeLibrary.Themes, theme, "Remove Theme");
	}

	/// <summary>Whole-body theme edit.</summary>
	public static IModelCommand ReplaceThemeBody(CourseTheme target, CourseTheme replacement, string description = "Edit Theme")
	{
		// Both snapshots are taken now, so later edits to the target or to the replacement object
		// do not change what undo or redo restore.
		var before = target.Clone(keepIds: false);
		var after = replacement.Clone(keepIds: false);
		void Body(CourseTheme from)
		{
			// The snapshot is cloned again on every apply, so the target never shares objects with
			// before or after, and repeated undo/redo cannot corrupt them.
			var s = from.Clone(keepIds: false);
			target.Name = s.Name; target.Colors = s.Colors; target.Map = s.Map; target.Fonts = s.Fonts;
			target.Formats = s.Formats; target.TextStyles = s.TextStyles; target.Chrome = s.Chrome;
			target.Tokens = s.Tokens; target.Variants = s.Variants; target.Defaults = s.Defaults;
			// LegacyBound is read from the snapshot itself, not from the fresh clone.
			target.LegacyBound = from.LegacyBound;
		}
		return new DelegateCommand(description, () => Body(after), () => Body(before));
	}

	public static IModelCommand SetColors(CourseTheme t, ColorScheme colors, ColorMap? map = null)
	{
		// The whole theme is cloned and only the colours change; the map is replaced only when one
		// is given, and LegacyBound is cleared so the edited theme is no longer marked as
		// legacy-bound.
		var r = t.Clone(keepIds: false);
		r.Colors = colors.Clone();
		if (map != null) r.Map = map.Clone();
		r.LegacyBound = false;
		return ReplaceThemeBody(t, r, "Change Theme Colors");
	}

	public static IModelCommand SetFonts(CourseTheme t, FontScheme fonts)
	{
		var r = t.Clone(keepIds: false);
		r.Fonts = fonts.Clone();
		r.LegacyBound = false;
		return ReplaceThemeBody(t, r, "Change Theme Fonts");
	}

	public static IModelCommand SetTextStyle(CourseTheme t, TextStyle style)
	{
		var r = t.Clone(keepIds: false);
		// Ids match case-insensitively, so a style with Id "heading" replaces an existing
		// "Heading"; with no match the style is appended.
		int i = r.TextStyles.Styles.FindIndex(s => string.Equals(s.Id, style.Id, StringComparison.OrdinalIgnoreCase));
		if (i >= 0) r.TextStyles.Styles[i] = style.Clone(); else r.TextStyles.Styles.Add(style.Clone());
		return ReplaceThemeBody(t, r, $"Edit Text Style '{style.Name}'");
	}

	// --- masters / layouts -------------------------------------------------------------------

	public static IModelCommand InsertMaster(Project p, SlideMaster m) => new InsertItemCommand<SlideMaster>(p.Masters, m, -1, "Insert Master");

	public static IModelCommand DeleteMaster(Project p, SlideMaster m)
	{
		var used = MasterGuards.SlidesUsing(p, m);
		// The exception carries the slides that use the master, so callers can show or reassign
		// them.
		if (used.Count > 0) throw new InUseException($"{used.Count} slide(s) use layouts of master '{m.Name}'.", used);
		var defLayout = p.DefaultLayoutId;
		// If the project's default layout belongs to this master, the composite first clears
		// DefaultLayoutId and then removes the master, so no default is left pointing at a removed
		// layout.
		if (defLayout != null && m.Layouts.Any(l => l.Id == defLayout))
		{
			// prev equals defLayout here; undo writes it back.
			var prev = p.DefaultLayoutId;
			return new CompositeCommand("Delete Master",
				new DelegateCommand("", () => p.DefaultLayoutId = null, () => p.DefaultLayoutId = prev),
				new RemoveItemCommand<SlideMaster>(p.Masters, m));
		}
		return new RemoveItemCommand<SlideMaster>(p.Masters, m, "Delete Master");
	}

	public static (IModelCommand Command, SlideMaster Copy) DuplicateMaster(Project p, SlideMaster m)
	{
		var copy = ModelCloner.Clone(m, true);
		// Only the name and Preserve differ from the clone; the copy is inserted right after the
		// original.
		copy.Name = m.Name + " Copy";
		copy.Preserve = false;
		return (new InsertItemCommand<SlideMaster>(p.Masters, copy, p.Masters.IndexOf(m) + 1, "Duplicate Master"), copy);
	}

	public static IModelCommand RenameMaster(SlideMaster m, string name) => SetPropertyCommand.Create(m, nameof(SlideMaster.Name), name, "Rename Master");
	public static IModelCommand SetPreserve(SlideMaster m, bool preserve) => SetPropertyCommand.Create(m, nameof(SlideMaster.Preserve), preserve, "Preserve Master");

	public static IModelCommand InsertLayout(SlideMaster m, SlideLayout l, int index = -1) => new InsertItemCommand<SlideLayout>(m.Layouts, l, index, "Insert Layout");

	public static IModelCommand DeleteLayout(Project p, SlideMaster m, SlideLayout l)
	{
		var used = MasterGuards.SlidesUsing(p, l);
		if (used.Count > 0) throw new InUseException($"{used.Count} slide(s) use layout '{l.Name}'.", used);
		var cmds = new List<IModelCommand>();
		// The default-layout step is added only when this layout is the default; the result is a
		// CompositeCommand either way.
		if (p.DefaultLayoutId == l.Id)
		{
			var prev = p.DefaultLayoutId;
			cmds.Add(new DelegateCommand("", () => p.DefaultLayoutId = null, () => p.DefaultLayoutId = prev));
		}
		cmds.Add(new RemoveItemCommand<SlideLayout>(m.Layouts, l));
		return new CompositeCommand("Delete Layout", cmds);
	}

	public static (IModelCommand Command, SlideLayout Copy) DuplicateLayout(SlideMaster m, SlideLayout l)
	{
		var copy = ModelCloner.Clone(l, true);
		copy.Name = l.Name + " Copy";
		return (new InsertItemCommand<SlideLayout>(m.Layouts, copy, m.Layouts.IndexOf(l) + 1, "Duplicate Layout"), copy);
	}

	public static IModelCommand RenameLayout(SlideLayout l, string name) => SetPropertyCommand.Create(l, nameof(SlideLayout.Name), name, "Rename Layout");

	public static IModelCommand AddPlaceholder(System.Collections.ObjectModel.ObservableCollection<Placeholder> owner, Placeholder ph) => new InsertItemCommand<Placeholder>(owner, ph, -1, "Insert Placeholder");
	public static IModelCommand RemovePlaceholder(System.Collections.ObjectModel.ObservableCollection<Placeholder> owner, Placeholder ph) => new RemoveItemCommand<Placeholder>(owner, ph, "Delete Placeholder");
	public static IModelCommand SetPlaceholderVisible(Placeholder ph, bool visible) => SetPropertyCommand.Create(ph, nameof(Placeholder.Visible), visible, "Toggle Placeholder");

	// --- apply layouts to slides --------------------------------------------------------------

	public static IModelCommand ApplyLayout(Project p, IEnumerable<Slide> slides, SlideLayout layout)
		=> new CompositeCommand(layout == null ? "Remove Layout" : $"Apply Layout '{layout.Name}'",
			slides.Select(s => (IModelCommand)new LayoutCommand(p, s, layout, LayoutCommand.Mode.Apply)));

	/// <summary>
	/// A null layout with Mode.Reset is passed for each slide.
	/// </summary>
	public static IModelCommand ResetSlides(Project p, IEnumerable<Slide> slides)
		=> new CompositeCommand("Reset Slide", slides.Select(s => (IModelCommand)new LayoutCommand(p, s, null, LayoutCommand.Mode.Reset)));

	/// <summary>
	/// The slides are gathered when the command is built, so slides that move onto the from layout
	/// afterwards are not reassigned.
	/// </summary>
	public static IModelCommand ReassignSlides(Project p, SlideLayout from, SlideLayout to)
		=> ApplyLayout(p, MasterGuards.SlidesUsing(p, from), to);

	/// <summary>
	/// hide is a nullable bool, so null is a distinct value that can be set here.
	/// </summary>
	public static IModelCommand SetHideMasterGraphics(Slide s, bool? hide)
		=> SetPropertyCommand.Create(s, nameof(Slide.HideMasterGraphics), () => s.HideMasterGraphics, v => s.HideMasterGraphics = v, hide, "Hide Background Graphics");

	// --- project default layout ---------------------------------------------------------------

	public static IModelCommand SetDefaultLayout(Project p, string? layoutId)
		=> SetPropertyCommand.Create(p, nameof(Project.DefaultLayoutId), () => p.DefaultLayoutId, v => p.DefaultLayoutId = v, layoutId, "Set Default Layout");

	// --- inspector per-property controls -------------------------------------------------------

	public static IModelCommand MarkLocal(SlideObject o, string property)
		=> new DelegateCommand("Override " + property,
			() => LayoutApplier.MarkLocal(o, property),
			() => LayoutApplier.ClearLocal(o, property));

	public static IModelCommand ResetProperty(Project p, Slide slide, SlideObject o, string property)
	{
		var prop = OverridableProperties.Get(property);
		// A null OverriddenProps set counts as not local.
		bool wasLocal = o.OverriddenProps?.Contains(property) ?? false;
		// The base value, both device overrides and the local flag are captured when the command
		// is built; undo restores exactly these.
		object? oldBase = prop.GetBase(o), oldT = prop.GetOverride(o.Overrides.Tablet), oldM = prop.GetOverride(o.Overrides.Mobile);
		// Execute clears the local mark and both overrides, then SyncInherited re-derives the
		// property from the layout; undo runs inside Untracked, restores the captured values and
		// does not re-sync.
		return new DelegateCommand("Reset " + property,
			() => { LayoutApplier.ClearLocal(o, property); prop.SetOverride(o.Overrides.Tablet, null); prop.SetOverride(o.Overrides.Mobile, null); LayoutApplier.SyncInherited(p, slide); },
			() => LayoutApplier.Untracked(() =>
			{
				if (wasLocal) LayoutApplier.MarkLocal(o, property);
				prop.SetBase(o, oldBase); prop.SetOverride(o.Overrides.Tablet, oldT); prop.SetOverride(o.Overrides.Mobile, oldM);
			}));
	}

	// --- inheritance sync ------------------------------------------------------------------------

	/// <summary>Re-derives every layout-bound slide from its layout (non-local properties), then re-syncs the
	/// feedback layers of all slides.</summary>
	public static void SyncAll(Project p)
	{
		// Templates are synced first, so slides below derive from up-to-date layouts.
		LayoutApplier.SyncTemplates(p);
		// Bank slides are included; slides with no LayoutId keep their own values.
		foreach (var s in p.AllSlidesAndBankSlides().Where(s => s.LayoutId != null)) LayoutApplier.SyncInherited(p, s);
		FeedbackLayouts.SyncLayers(p);
	}

	/// <summary>Scoped sync: re-derives only the given slides' inheritance and their feedback layers.</summary>
	public static void SyncFollowers(Project p, System.Collections.Generic.IReadOnlySet<string> slideIds)
	{
		// A null set throws before any syncing starts.
		ArgumentNullException.ThrowIfNull(slideIds);
		LayoutApplier.SyncTemplates(p);
		// Only AllSlides is walked here, so bank slides are not re-derived, unlike in SyncAll.
		foreach (var s in p.AllSlides())
			if (s.LayoutId != null && slideIds.Contains(s.Id)) LayoutApplier.SyncInherited(p, s);
		FeedbackLayouts.SyncLayers(p, slideIds);
	}
}
