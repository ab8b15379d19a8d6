/*
 * Builds the property pages that the slide-layer and slide dialogs show, as lists of
 * PropertySection, each holding editors. Every editor gets a reader that returns one value per
 * selected item and a writer that turns an edit into IModelCommands, runs them through
 * DocumentViewModel.Execute (ExecuteTheme for the design page) and then calls Undo.SealMerge. With
 * several layers or slides selected, a write goes out as one CompositeCommand. Finished pages pass
 * through Loaded, which refreshes every editor. Layer pages get feedback-layout override hooks
 * from InheritanceHooks, and slide pages add design, player-feature and responsive sections only
 * when those apply.
 */
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.App.ViewModels.Properties;

namespace NortaRo.App.ViewModels;

/// <summary>
/// The settings behind the slide-layer and slide dialogs: one property list per tab.
/// A base layer opens the slide's own dialog.
/// </summary>
public static class LayerDialogs
{
	/// <summary>
	/// The base layer is titled as the slide because Pages routes it to the slide's own pages.
	/// </summary>
	public static string TitleFor(Layer layer) => layer.IsBase ? "Slide Properties" : "Slide Layer Properties";

	/// <summary>
	/// A one-element list takes the single-layer title, which may be the slide title; three layers
	/// give "Slide Layer Properties (3 layers)".
	/// </summary>
	public static string TitleFor(IReadOnlyList<Layer> layers) =>
		layers.Count == 1 ? TitleFor(layers[0]) : $"Slide Layer Properties ({layers.Count} layers)";

	/// <summary>Pages for a layer; the base layer gets the slide's own dialog.</summary>
	public static IReadOnlyList<PropertySection> Pages(DocumentViewModel doc, Layer layer) =>
		layer.IsBase && doc.CurrentSlide is { } s ? SlidePages(doc, s) : LayerPages(doc, layer);

	// Refreshes every editor so the pages show the current values.
	private static IReadOnlyList<PropertySection> Loaded(IReadOnlyList<PropertySection> pages)
	{
		// Each editor pulls its current value through its reader, so the pages open showing the
		// model rather than stale values.
		foreach (var e in pages.SelectMany(p => p.Editors)) e.Refresh();
		return pages;
	}

	/// <summary>
	/// Wraps the one layer in a one-element list, which takes the single path below with override
	/// markers, resets and the extra pages.
	/// </summary>
	public static IReadOnlyList<PropertySection> LayerPages(DocumentViewModel doc, Layer l)
		=> LayerPages(doc, [l]);

	/// <summary>Pages for several layers at once; writes fan out across them, reads show the first.</summary>
	public static IReadOnlyList<PropertySection> LayerPages(DocumentViewModel doc, IReadOnlyList<Layer> layers)
	{
		// The list must hold at least one layer: element 0 is read unconditionally and feeds every
		// single-layer feature.
		var l = layers[0];
		var single = layers.Count == 1;
		// Declared before the closures that capture it, so RefreshAll and the "Use all layout
		// options" button see the final list, including the Size and Feedback layout pages
		// appended below.
		IReadOnlyList<PropertySection> pages = null!;

		// One layer is written directly; several are written as one undo step.
		void Set(string prop, object? v, string d)
		{
			// With three layers selected, the edit becomes a composite of three
			// LayerInheritance.Set commands under the description d, so it undoes in one step.
			IModelCommand c = single
				? LayerInheritance.Set(doc.Project, l, prop, v, d)
				: new CompositeCommand(d, layers.Select(x => LayerInheritance.Set(doc.Project, x, prop, v, d)).ToList());
			// SealMerge follows every Execute in this class, one per user edit.
			doc.Execute(c);
			doc.Undo.SealMerge();
		}

		// Reads pages when called, not when defined, so sections appended later are refreshed too.
		void RefreshAll()
		{
			foreach (var e in pages.SelectMany(p => p.Editors)) e.Refresh();
		}

		// Writes resolve at execution time: a reset has to remove the layer's value as it is then.
		var (inh, reset) = InheritanceHooks(doc, l, RefreshAll);

		// For a selection neither the override marker nor the reset is offered.
		var inherit = single ? inh : _ => null;
		// For a selection these give null for every property, so OverrideProbe and ResetAction
		// stay null on every editor.
		var revert = single ? reset : _ => null;

		// Extended time, Top most, Duration and the Label and Description choices get no probe or
		// reset, so they never show the feedback-layout marker or offer a reset.
		pages = Loaded(
		[
			new PropertySection("Visibility", "general")
				.Add(new BoolEditor(
						"Other layers",
						() => layers.Select(x => x.HideOtherLayers).ToList(),
						v => Set(nameof(Layer.HideOtherLayers), v, "Hide Other Layers")
					)
					{ OverrideProbe = inherit(nameof(Layer.HideOtherLayers)), ResetAction = revert(nameof(Layer.HideOtherLayers)),
						Text = "Hide other slide layers" })
				.Add(new BoolEditor(
						"Base objects",
						() => layers.Select(x => x.HideBaseObjects).ToList(),
						v => Set(nameof(Layer.HideBaseObjects), v, "Hide Base Objects")
					)
					{ OverrideProbe = inherit(nameof(Layer.HideBaseObjects)), ResetAction = revert(nameof(Layer.HideBaseObjects)),
						Text = "Hide objects on the base layer" })
				.Add(new BoolEditor(
						"At end",
						() => layers.Select(x => x.HideAtEnd).ToList(),
						v => Set(nameof(Layer.HideAtEnd), v, "Hide at End")
					)
					{ OverrideProbe = inherit(nameof(Layer.HideAtEnd)), ResetAction = revert(nameof(Layer.HideAtEnd)),
						Text = "Hide slide layer when timeline finishes" })
				.Add(new BoolEditor(
						"Extended time",
						() => layers.Select(x => x.HideBaseDuringExtendedTime).ToList(),
						v => Set(nameof(Layer.HideBaseDuringExtendedTime), v, "Hide Base During Extended Time")
					) { Text = "Hide base objects while the layer runs longer than the base" })
				.Add(new BoolEditor(
						"Top most",
						() => layers.Select(x => x.TopMost).ToList(),
						v => Set(nameof(Layer.TopMost), v, "Top Most")
					) { Text = "Show above the player controls" })
				.Add(new NumberEditor(
						"Duration",
						() => layers.Select(x => x.Duration).ToList(),
						v => Set(nameof(Layer.Duration), Math.Max(0.1, v), "Layer Duration")
					) {
						// The writer clamps to 0.1 as well, so a typed 0 or a negative value is
						// stored as 0.1 seconds.
						Unit = "s",
						Step = 0.5,
						Minimum = 0.1,
					}),
			new PropertySection("Background", "fill")
				.Add(new ColorEditor(
						"Background",
						doc.Project.Theme,
						() => layers.Select(x => x.Background).ToList(),
						(string v) => Set(nameof(Layer.Background), v, "Layer Background")
					)
					{
						// Alpha is allowed because the hint describes None as see-through and the
						// fill as covering the slide.
						AllowAlpha = true,
						Hint = "Fill behind the layer's objects, over the whole slide. None = see-through; on a dialog it replaces the dim",
						OverrideProbe = inherit(nameof(Layer.Background)),
						ResetAction = revert(nameof(Layer.Background)),
					}),
			new PropertySection("Behavior", "player")
				.Add(new BoolEditor(
						"Dim",
						() => layers.Select(x => x.DimBackground).ToList(),
						v => Set(nameof(Layer.DimBackground), v, "Dim Background")
					)
					{ OverrideProbe = inherit(nameof(Layer.DimBackground)), ResetAction = revert(nameof(Layer.DimBackground)),
						Text = "Dim the slide behind a dialog" })
				.Add(new ChoiceEditor(
						"Allow seeking",
						ChoiceEditor.EnumOptions<LayerSeeking>(k => k switch { LayerSeeking.Automatic => "Automatically decide", LayerSeeking.Yes => "Yes", _ => "No" }),
						() => layers.Select(x => (object)x.AllowSeeking).ToList(),
						v => Set(nameof(Layer.AllowSeeking), v, "Allow Seeking")
					)
					{
						// Like the other inheriting editors, this takes its marker and reset from
						// the feedback layout only when a single layer is edited.
						Hint = "Whether the seekbar scrubs this layer's timeline while it is open. Automatic: yes for a layer, no for a dialog",
						OverrideProbe = inherit(nameof(Layer.AllowSeeking)),
						ResetAction = revert(nameof(Layer.AllowSeeking)),
					})
				.Add(new ChoiceEditor(
						"Present as",
						ChoiceEditor.EnumOptions<LayerPresentation>(),
						() => layers.Select(x => (object)x.Presentation).ToList(),
						v => Set(nameof(Layer.Presentation), v, "Layer Presentation")
					)
					{
						Hint = "Dialog: centered, dimmed background, focus stays in the layer, Esc closes",
						OverrideProbe = inherit(nameof(Layer.Presentation)),
						ResetAction = revert(nameof(Layer.Presentation)),
					})
				.Add(new BoolEditor(
						"Base clicks",
						() => layers.Select(x => x.PreventBaseClicks).ToList(),
						v => Set(nameof(Layer.PreventBaseClicks), v, "Prevent Base Clicks")
					)
					{ OverrideProbe = inherit(nameof(Layer.PreventBaseClicks)), ResetAction = revert(nameof(Layer.PreventBaseClicks)),
						Text = "Prevent the user from clicking on the base layer" })
				.Add(new BoolEditor(
						"Base timeline",
						() => layers.Select(x => x.PauseBaseTimeline).ToList(),
						v => Set(nameof(Layer.PauseBaseTimeline), v, "Pause Base Timeline")
					)
					{ OverrideProbe = inherit(nameof(Layer.PauseBaseTimeline)), ResetAction = revert(nameof(Layer.PauseBaseTimeline)),
						Text = "Pause timeline of base layer" })
				.Add(single ? new ChoiceEditor(
						"Label",
						ObjectOptions(l),
						() => layers.Select(x => (object?)x.LabeledById).ToList(),
						v => Set(nameof(Layer.LabeledById), v, "Labeled By")
					) { Hint = "Accessible name (aria-labelledby)" } : null!)
				.Add(single ? new ChoiceEditor(
						"Description",
						ObjectOptions(l),
						() => layers.Select(x => (object?)x.DescribedById).ToList(),
						v => Set(nameof(Layer.DescribedById), v, "Described By")
					) { Hint = "Accessible description (aria-describedby)" } : null!),
			new PropertySection("Revisits", "timing")
				.Add(new ChoiceEditor(
						"When revisiting",
						ChoiceEditor.EnumOptions<LayerRevisit>(r => r switch
						{
							LayerRevisit.ResumeSavedState => "Resume saved state",
							LayerRevisit.ResetToInitialState => "Reset to initial state",
							_ => "Automatically decide",
						}),
						() => layers.Select(x => (object)x.Revisit).ToList(),
						v => Set(nameof(Layer.Revisit), v, "Layer Revisit")
					)
					{
						// Uses the same three labels as RevisitOptions, which the slide pages use
						// for the base layer.
						OverrideProbe = inherit(nameof(Layer.Revisit)),
						ResetAction = revert(nameof(Layer.Revisit)),
					}),
		]);

		// Size: how tall this layer is, and a way to make it match the base again.
		if (single && doc.CurrentSlide is { Mode: SlideLayoutMode.Responsive } slide && slide.Layers.Contains(l))
			pages = [.. pages, .. Loaded([SizePage(doc, slide, l, RefreshAll)])];

		// The page that explains, and offers to undo, the overrides of a feedback
		// layout's options. Only for one layer: it names a single layout.
		if (single && LayerInheritance.LayoutOf(doc.Project, l) is { } feedback)
			pages = [.. pages, .. Loaded([new PropertySection("Feedback layout", "layout").Add(
				new ActionEditor("Follows")
				{
					ReadInfo = () => $"\"{feedback.Name}\" gives this layer its options; a marked option was changed here ({l.OverriddenProps?.Count ?? 0} changed)",
					Buttons =
					[
						new ActionButton("Use all layout options", new RelayCommand(() =>
						{
							// Resets every inheritable property. A property with nothing to reset
							// yields null, and OfType drops it.
							var cmds = LayerInheritance.Properties
								.Select(n => LayerInheritance.Reset(doc.Project, l, n))
								.OfType<IModelCommand>().ToList();
							// A layer with no overrides adds no empty step to the undo history.
							if (cmds.Count == 0) return;
							// Even one reset is wrapped in a composite here, under the fixed
							// description "Use Layout Layer Options".
							doc.Execute(new CompositeCommand("Use Layout Layer Options", cmds));
							doc.Undo.SealMerge();
							// Refreshes all pages, since any of the inherited editors may have
							// changed value.
							foreach (var e in pages.SelectMany(p => p.Editors)) e.Refresh();
						}), Icon: "Icon.ResetInherited"),
					],
				})])];

		// The order is Visibility, Background, Behavior, Revisits, then Size for a single layer of
		// a responsive current slide, then Feedback layout for a single layer that has one.
		return pages;
	}

	// One action: make the layer follow the base layer's height again. The info line
	// says whether it already does.
	internal static PropertySection SizePage(DocumentViewModel doc, Slide slide, Layer l, Action refresh)
	{
		// Declared first and assigned after, so the command body can call NotifyCanExecuteChanged
		// on itself.
		RelayCommand match = null!;
		match = new RelayCommand(() =>
		{
			// When MatchBase has no command there is nothing to change, so nothing runs and
			// nothing is recorded.
			if (LayerHeight.MatchBase(slide, l) is not { } c) return;
			doc.Execute(c);
			doc.Undo.SealMerge();
			refresh();
			// Once the layer follows the base again, the can-execute test turns false, so the
			// button is told to re-query.
			match.NotifyCanExecuteChanged();
		}, () => LayerHeight.Applies(slide, l) && !LayerHeight.FollowsBaseEverywhere(slide, l));

		// The button's can-execute test and the info text below both use Applies and
		// FollowsBaseEverywhere, so they agree on whether matching is offered.
		return new PropertySection("Size", "ssize").Add(
			new ActionEditor("Height")
			{
				ReadInfo = () =>
				{
					// The button might read as applicable or not depending on what this
					// layer does; let it find out without anything having to observe it.
					match.NotifyCanExecuteChanged();
					// Describe gives the base sentence, and one of three endings is appended to
					// it.
					var d = LayerHeight.Describe(slide, l);
					// If it applies but the layer does not follow, the text points to the button.
					// If it applies and already follows, the text explains how to keep an own
					// height. If it does not apply, the description stands alone.
					return LayerHeight.Applies(slide, l) && !LayerHeight.FollowsBaseEverywhere(slide, l)
						? d + ". Match base layer makes it follow the base layer again"
						: d + (LayerHeight.Applies(slide, l) ? ". Follows the base layer when its content grows or shrinks; give the layer's root container a Fixed height in Size & Layout to keep its own" : "");
				},
				Buttons = [new ActionButton("Match base layer", match, Icon: "Icon.ResetInherited")],
			});
	}

	// The probe tells whether this layer changed a value its feedback layout supplies,
	// and the action resets that value. Null where the layer has no feedback layout,
	// so the marker and the reset both stay away.
	internal static (Func<string, Func<(bool, string?)>> Probe, Func<string, Action> Reset) InheritanceHooks(
		DocumentViewModel doc, Layer l, Action refresh)
	{
		// LayoutOf is checked when the editor asks for its probe, which happens while the pages
		// are built. The inner function then rechecks IsOverridden on every call, with the layout
		// name fixed at build time.
		Func<string, Func<(bool, string?)>?> probe = prop =>
		{
			if (LayerInheritance.LayoutOf(doc.Project, l) is not { } layout) return null;
			return () => LayerInheritance.IsOverridden(l, prop)
				? (true, "Changed on this layer. Reset to follow the feedback layout \"" + layout.Name + "\"")
				: (false, null);
		};
		// The returned action re-resolves the reset when it runs. If Reset returns null, nothing
		// is executed and no refresh happens.
		Func<string, Action?> revert = prop =>
		{
			if (LayerInheritance.LayoutOf(doc.Project, l) is null) return null;
			return () =>
			{
				if (LayerInheritance.Reset(doc.Project, l, prop) is not { } c) return;
				doc.Execute(c);
				doc.Undo.SealMerge();
				refresh();
			};
		};
		// Both factories take a property name, such as nameof(Layer.Background), and are applied
		// once per editor.
		return (probe, revert);
	}

	/// <summary>
	/// Wraps the one slide in a list, which enables the title and menu-title text boxes.
	/// </summary>
	public static IReadOnlyList<PropertySection> SlidePages(DocumentViewModel doc, Slide s)
		=> SlidePages(doc, [s]);

	/// <summary>
	/// Three slides give "Slide Properties (3 slides)".
	/// </summary>
	public static string TitleFor(IReadOnlyList<Slide> slides) =>
		slides.Count == 1 ? "Slide Properties" : $"Slide Properties ({slides.Count} slides)";

	/// <summary>Pages for several slides at once; writes fan out across them, reads show the first.</summary>
	public static IReadOnlyList<PropertySection> SlidePages(DocumentViewModel doc, IReadOnlyList<Slide> slides)
	{
		// s is read only where single is true: the slide title and the menu title.
		var s = slides[0];
		var single = slides.Count == 1;
		// A write that nothing left to change is no command at all.
		void Write(string d, Func<Slide, IModelCommand?> write)
		{
			// Slides whose writer returns null drop out. With four slides and one null, three
			// commands go into a composite named d, and a single remaining command runs unwrapped.
			var cmds = slides.Select(write).OfType<IModelCommand>().ToList();
			if (cmds.Count == 0) return;
			doc.Execute(cmds.Count == 1 ? cmds[0] : new CompositeCommand(d, cmds));
			doc.Undo.SealMerge();
		}
		// Writes the same value to each slide's own property through SetPropertyCommand.Create.
		void Set(string prop, object? v, string d) =>
			Write(d, x => SetPropertyCommand.Create(x, prop, v, d));
		// One control over all of them: the value shows when they agree.
		IReadOnlyList<T> Each<T>(Func<Slide, T> f) => slides.Select(f).ToList();
		// Object-typed values for the choice editors: value types need boxing,
		// which list covariance won't do.
		IReadOnlyList<object?> Each2<T>(Func<Slide, T> f) => slides.Select(x => (object?)f(x)).ToList();

		// Only a single slide names itself; naming several at once would rename
		// all of them to one title.
		var general = new PropertySection("General", "slide")
			.Add(single ? new TextEditor("Slide title", () => new[] { s.Name },
				v => { if (!string.IsNullOrWhiteSpace(v)) Set(nameof(Slide.Name), v.Trim(), "Rename Slide"); }) : null!)
			.Add(new ColorEditor(
				"Background",
				doc.Project.Theme,
				() => Each(x => x.Background),
				v => Set(nameof(Slide.Background), v, "Change Background")
			) { Hint = "None = the theme / layout background" })
			.Add(new ChoiceEditor(
				"Slide advances",
				ChoiceEditor.EnumOptions<SlideAdvance>(a => a == SlideAdvance.ByUser ? "By user" : "Automatically"),
				() => Each2(x => x.Advance),
				v => Set(nameof(Slide.Advance), v, "Slide Advance")
			))
			.Add(new NumberEditor(
				"Duration",
				() => Each(x => x.BaseLayer.Duration),
				v => {
					// Duration lives on each slide's base layer, not on the slide, so it bypasses
					// Set. A typed 0 becomes 0.1 seconds, matching Minimum.
					var cmds = slides.Select(x => SetPropertyCommand.Create(
							x.BaseLayer, nameof(Layer.Duration), Math.Max(0.1, v), "Slide Duration"))
						.OfType<IModelCommand>().ToList();
					if (cmds.Count == 0) return;
					doc.Execute(cmds.Count == 1 ? cmds[0] : new CompositeCommand("Slide Duration", cmds));
					doc.Undo.SealMerge();
				}
			) { Unit = "s", Step = 0.5, Minimum = 0.1 });

		// Each transition writer rebuilds the slide's whole Transition record with "with", so
		// changing Kind keeps that slide's own Duration and Direction.
		var transition = new PropertySection("Transition", "transition")
			.Add(new ChoiceEditor(
				"Transition",
				ChoiceEditor.EnumOptions<TransitionKind>(),
				() => Each2(x => x.Transition.Kind),
				v => Write("Slide Transition", x => SetPropertyCommand.Create(x, nameof(Slide.Transition),
					x.Transition with { Kind = (TransitionKind)v! }, "Slide Transition"))
			))
			.Add(new NumberEditor(
				"Transition duration",
				() => Each(x => x.Transition.Duration),
				v => Write("Transition Duration", x => SetPropertyCommand.Create(x, nameof(Slide.Transition),
					x.Transition with { Duration = Math.Max(0, v) }, "Transition Duration"))
			) { Unit = "s", Step = 0.25, Minimum = 0, Decimals = 2 })
			.Add(new ChoiceEditor(
				"Effect options",
				TransitionDirectionOptions,
				() => Each2(x => x.Transition.Direction),
				// Only effects that have a side are written; the others ignore it.
				v => Write("Transition Effect Options", x => SlideTransition.HasDirection(x.Transition.Kind)
					? SetPropertyCommand.Create(x, nameof(Slide.Transition),
						x.Transition with { Direction = (AnimationDirection)v! }, "Transition Effect Options")
					: null)
			)
			{ Hint = "The side the new slide comes from (Push, Cover, Uncover, Wipe, Split, Blinds, Checkerboard, Random Bars); other effects ignore it" });

		// Null when the project offers no layout to choose.
		PropertySection? design = DesignPage(doc, slides);

		// A blank or whitespace menu title is stored as null, which the placeholder presents as
		// "Same as the slide title". Other text is trimmed.
		var menu = new PropertySection("Player menu", "playermenu")
			.Add(new BoolEditor("In menu", () => Each(x => x.ShowInMenu),
				v => Set(nameof(Slide.ShowInMenu), v, "Show in Menu")) { Text = "Show this slide in the player menu" })
			.Add(single ? new TextEditor("Menu title", () => new[] { s.MenuTitle },
				v => Set(nameof(Slide.MenuTitle), string.IsNullOrWhiteSpace(v) ? null : v.Trim(), "Menu Title")) { Placeholder = "Same as the slide title" } : null!);

		// Revisit is stored on each slide's base layer, so the write targets x.BaseLayer.
		var revisit = new PropertySection("Revisits", "timing")
			.Add(new ChoiceEditor(
				"When revisiting",
				RevisitOptions,
				() => Each2(x => x.BaseLayer.Revisit),
				v => Write("Slide Revisit", x => SetPropertyCommand.Create(x.BaseLayer, nameof(Layer.Revisit), v, "Slide Revisit"))
			)
			{ Hint = "Resume keeps object states from the last visit; Automatic resumes unless the slide ran to its end" });

		// The Player features section and the optional Layout section are built by their own
		// methods and placed into the order below.
		var player = PlayerFeaturePage(doc, slides);
		// The order is General, Transition, then Layout and background when offered, then Player
		// menu, Player features and Revisits, and then Responsive.
		var list = new List<PropertySection> { general, transition };
		if (design is not null)
			list.Add(design);
		list.AddRange([menu, player, revisit]);
		// Only offered when every chosen slide is responsive.
		if (slides.All(x => x.Mode == SlideLayoutMode.Responsive))
			list.Add(new PropertySection("Responsive", "responsive")
				.Add(new ChoiceEditor(
					"Height", ChoiceEditor.EnumOptions<SlideHeightMode>(),
					() => Each2(x => x.HeightMode),
					v => Set(nameof(Slide.HeightMode), v, "Slide Height"))));
		// All sections are refreshed together before the dialog shows them.
		return Loaded(list);
	}

	/// <summary>
	/// The slide's own design: which layout of which master it follows, and whether the
	/// master's background graphics appear on it. Absent in master view and when the
	/// project has no content master.
	/// </summary>
	private static PropertySection? DesignPage(DocumentViewModel doc, IReadOnlyList<Slide> slides)
	{
		// Returns null before any editor is built, so the caller simply leaves the section out.
		var p = doc.Project;
		if (doc.IsMasterView
			|| !p.Masters.Any(m => m.Kind == MasterKind.Content))
			return null;

		// Layout and background-graphics changes go through ExecuteTheme rather than Execute.
		void Run(IModelCommand c)
		{
			doc.ExecuteTheme(c);
			doc.Undo.SealMerge();
		}

		// The first choice maps to null, which the writer passes to ApplyLayout as no layout.
		var options = new List<ChoiceOption> { new("None (no layout)", null) };
		// Layout names get a master prefix only when more than one content master exists. With
		// masters "A" and "B", a layout "Title" reads "A: Title".
		var contentMasters = p.Masters.Where(m => m.Kind == MasterKind.Content).ToList();
		foreach (var m in contentMasters)
			options.AddRange(m.Layouts.Select(l =>
				new ChoiceOption(contentMasters.Count > 1 ? m.Name + ": " + l.Name : l.Name, l.Id)));

		// The writer resolves a string id through FindLayout, and any other value, such as the
		// null of "None", applies no layout to all selected slides at once.
		return new PropertySection("Layout and background", "design")
			.Add(new ChoiceEditor(
					"Layout", options,
					() => slides.Select(x => (object?)x.LayoutId).ToList(),
					v => Run(ThemeCommands.ApplyLayout(p, slides, v is string id ? p.FindLayout(id) : null)))
				{
					// Searchable, since the list grows with every layout of every content master.
					Hint = "Placeholders, background and graphics come from the layout; matching placeholders move, nothing is deleted",
					Searchable = true
				})
			.Add(new BoolEditor(
					"Background graphics",
					() => slides.Select(x => x.HideMasterGraphics ?? false).ToList(),
					// Showing them again clears the slide's own value rather than writing false.
					v =>
					{
						// Only slides whose effective value differs are touched, with null
						// counting as false. Checking the box writes true, and clearing it writes
						// null.
						var cmds = slides
							.Where(x => (x.HideMasterGraphics ?? false) != v)
							.Select(x => ThemeCommands.SetHideMasterGraphics(x, v ? true : null))
							.ToList();
						// When every slide already agrees, no command runs and ExecuteTheme is not
						// called.
						if (cmds.Count > 0)
							Run(cmds.Count == 1
								? cmds[0]
								: new CompositeCommand("Hide Background Graphics", cmds));
					})
				{
					Text = "Hide background graphics"
				});
	}

	/// <summary>
	/// "Automatic" maps to AnimationDirection.None. Only effects for which
	/// SlideTransition.HasDirection holds get a value written.
	/// </summary>
	private static readonly IReadOnlyList<ChoiceOption> TransitionDirectionOptions =
	[
		new("Automatic", AnimationDirection.None),
		new("From right", AnimationDirection.FromRight),
		new("From left", AnimationDirection.FromLeft),
		new("From top", AnimationDirection.FromTop),
		new("From bottom", AnimationDirection.FromBottom),
	];

	/// <summary>
	/// The labels match the layer Revisit editor so both dialogs name the three choices alike.
	/// </summary>
	private static readonly IReadOnlyList<ChoiceOption> RevisitOptions =
		ChoiceEditor.EnumOptions<LayerRevisit>(r => r switch
		{
			LayerRevisit.ResumeSavedState => "Resume saved state",
			LayerRevisit.ResetToInitialState => "Reset to initial state",
			_ => "Automatically decide",
		});

	/// <summary>
	/// Internal, and read by NextGateEditor as its option list.
	/// </summary>
	internal static readonly IReadOnlyList<ChoiceOption> NextGateOptions =
	[
		new("Right away", NextGate.Always),
		new("After the timeline ends", NextGate.AfterTimeline),
		new("After the timeline ends and every layer was shown", NextGate.AfterTimelineAndLayers),
	];

	// A set option on the selected slides' player options, written as a whole record.
	private static ChoiceEditor OptionEditor(DocumentViewModel doc, IReadOnlyList<Slide> slides, string label,
		List<ChoiceOption> options,
		Func<SlidePlayerOptions, OptionOverride> get, Func<SlidePlayerOptions, OptionOverride, SlidePlayerOptions> with, string hint = "") =>
		new(label, options, () => slides.Select(s => (object)get(s.PlayerOptions ?? SlidePlayerOptions.Default)).ToList(),
			v =>
			{
				// Slides already at the chosen value are skipped, unless only one slide is
				// selected, in which case it is always written. A slide with no PlayerOptions is
				// treated as the default, and writing to it stores a full record.
				var cmds = slides
					.Where(s => get(s.PlayerOptions ?? SlidePlayerOptions.Default) != (OptionOverride)v || slides.Count == 1)
					.Select(s => SetPropertyCommand.Create(s, nameof(Slide.PlayerOptions),
						with(s.PlayerOptions ?? SlidePlayerOptions.Default, (OptionOverride)v), label))
					.ToList();
				if (cmds.Count == 0) return;
				doc.Execute(cmds.Count == 1 ? cmds[0] : new CompositeCommand(label, cmds));
				doc.Undo.SealMerge();
			}) { Hint = hint };

	/// <summary>
	/// Unlike OptionEditor, this skips unchanged slides even when only one is selected, so
	/// re-choosing the current gate records nothing.
	/// </summary>
	internal static ChoiceEditor NextGateEditor(DocumentViewModel doc, IReadOnlyList<Slide> slides) =>
		new("Next enabled", NextGateOptions.ToList(),
			() => slides.Select(x => (object)(x.PlayerOptions ?? SlidePlayerOptions.Default).NextEnabled).ToList(),
			v =>
			{
				// The choice value is cast without a null check: every option above carries a
				// NextGate.
				var gate = (NextGate)v!;
				var cmds = slides
					.Where(x => (x.PlayerOptions ?? SlidePlayerOptions.Default).NextEnabled != gate)
					.Select(x => SetPropertyCommand.Create(x, nameof(Slide.PlayerOptions),
						(x.PlayerOptions ?? SlidePlayerOptions.Default) with { NextEnabled = gate }, "Next Enabled"))
					.ToList();
				if (cmds.Count == 0) return;
				doc.Execute(cmds.Count == 1 ? cmds[0] : new CompositeCommand("Next Enabled", cmds));
				doc.Undo.SealMerge();
			})
		{ Icon = "Icon.NextAfterDone", Hint = "The player Next button, swipe and arrow keys wait until the slide is done; triggers still move on. Revisits keep Next enabled." };

	/// <summary>
	/// The published player's features for a slide: whether the player's own menu, buttons
	/// and behaviors apply while it is shown. Every control overrides one feature and
	/// leaves the rest at the project's setting.
	/// </summary>
	private static PropertySection PlayerFeaturePage(DocumentViewModel doc, IReadOnlyList<Slide> s)
	{
		// The Show/Hide list serves each Opt call that passes no options of its own.
		var show = Overrides("Show", "Hide");
		return new PropertySection("Player features", "player")
			.Add(Opt("Previous button", o => o.PrevButton, (o, v) => o with { PrevButton = v }))
			.Add(Opt("Next button", o => o.NextButton, (o, v) => o with { NextButton = v }))
			.Add(NextGateEditor(doc, s))
			.Add(Opt("Submit button", o => o.SubmitButton, (o, v) => o with { SubmitButton = v }, null, "The player Submit button only appears for a question that submits with the player"))
			.Add(Opt("Swipe navigation", o => o.Swipe, (o, v) => o with { Swipe = v }, Overrides("On", "Off"), "Swipe left or right on a touch screen to change slide"))
			.Add(Opt("Menu", o => o.Menu, (o, v) => o with { Menu = v }))
			.Add(Opt("Seekbar", o => o.Seekbar, (o, v) => o with { Seekbar = v }))
			.Add(Opt("Allow seeking", o => o.AllowSeeking, (o, v) => o with { AllowSeeking = v }, Overrides("Allow", "Do not allow")))
			.Add(Opt("Title", o => o.Title, (o, v) => o with { Title = v }))
			.Add(Opt("Resources", o => o.Resources, (o, v) => o with { Resources = v }))
			.Add(Opt("Background audio", o => o.BackgroundAudio, (o, v) => o with { BackgroundAudio = v }, Overrides("Play", "Pause"), "Pause pauses the course background audio (with a fade) while this slide is shown"));

		// A local function used above its declaration. It supplies doc and the selection, and
		// falls back to the Show/Hide options.
		ChoiceEditor Opt(string label, Func<SlidePlayerOptions, OptionOverride> get, Func<SlidePlayerOptions, OptionOverride, SlidePlayerOptions> with,
			List<ChoiceOption>? options = null, string hint = "") =>
			OptionEditor(doc, s, label, options ?? show, get, with, hint);
	}

	/// <summary>
	/// The first choice, Inherit, leaves the feature at the project's setting. The on and off
	/// labels vary per feature, such as "Play" and "Pause".
	/// </summary>
	private static List<ChoiceOption> Overrides(string on, string off) =>
	[
		new("Same as project", OptionOverride.Inherit),
		new(on, OptionOverride.On),
		new(off, OptionOverride.Off),
	];

	/// <summary>Objects that can name or describe a layer: those that hold text, skipping the responsive root.</summary>
	private static List<ChoiceOption> ObjectOptions(Layer l)
	{
		// "(none)" maps to null and clears the reference. The remaining choices list the layer's
		// text-holding objects by name, with their Id as the stored value.
		var list = new List<ChoiceOption> { new("(none)", null) };
		list.AddRange(l.AllObjects()
			.Where(o => !ReferenceEquals(o, l.ResponsiveRoot) && o.SupportsText)
			.Select(o => new ChoiceOption(o.Name, o.Id)));
		return list;
	}
}
