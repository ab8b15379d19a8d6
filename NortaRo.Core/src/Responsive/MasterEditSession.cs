using System.Collections.ObjectModel;
using NortaRo.Core.Commands;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Core.Theming;

namespace NortaRo.Core.Responsive;

/// <summary>
/// Edits a slide master, or one of its layouts, through a transient slide. The slide shows the theme's placeholders and
/// decorations, and changes made on it are written back to the theme. The slide is removed from the project on Dispose.
/// </summary>
public sealed class MasterEditSession : IDisposable
{
	/// <summary>
	/// Maps each placeholder template on the slide to its placeholder by reference, so two objects
	/// that compare equal never share an entry.
	/// </summary>
	private readonly Dictionary<SlideObject, Placeholder> _templates = new(ReferenceEqualityComparer.Instance);
	private readonly HashSet<SlideObject> _lockedClones = new(ReferenceEqualityComparer.Instance); // the master's decorations shown on a layout edit; never written back
	/// <summary>
	/// Every PropertyChanged subscription made here is kept with its handler so Unhook can detach
	/// exactly those delegates.
	/// </summary>
	private readonly List<(SlideObject Item, System.ComponentModel.PropertyChangedEventHandler? Handler)> _hooks = [];
	private string _signature = "";
	/// <summary>
	/// Set while this class changes the slide's objects itself, so OnObjectsChanged does not mirror
	/// its own edits back into the theme.
	/// </summary>
	private bool _reconciling;

	/// layout == null → the master itself is edited.
	private MasterEditSession(Project project, SlideMaster master, SlideLayout? layout)
	{
		Project = project;
		Master = master;
		Layout = layout;
		EditSlide = new Slide
		{
			Name = layout?.Name ?? master.Name,
			Mode = layout?.Mode ?? SlideLayoutMode.Fixed,
			Background = layout?.Background ?? master.Background
		};
		// A responsive edit slide grows with its content instead of keeping a fixed height.
		if (EditSlide.Mode == SlideLayoutMode.Responsive)
			EditSlide.HeightMode = SlideHeightMode.Content;
		EditSlide.BaseLayer.Triggers = layout?.Triggers ?? master.Triggers;
		Fill();
		EditSlide.PropertyChanged += OnSlideChanged;
		EditSlide.BaseLayer.Objects.CollectionChanged += OnObjectsChanged;
		// Registered only after Fill and the event hooks, so the slide joins the project already
		// populated.
		project.TransientSlides.Add(EditSlide);
	}

	public static MasterEditSession ForMaster(Project project, SlideMaster master) => new(project, master, null);
	public static MasterEditSession ForLayout(Project project, SlideMaster master, SlideLayout layout) => new(project, master, layout);

	/// The ids of the slides that use the given layout, or any of the master's layouts when none is given, on the slide itself or on any of its layers.
	public static HashSet<string> Followers(Project project, SlideMaster master, SlideLayout? layout)
	{
		ArgumentNullException.ThrowIfNull(project);
		ArgumentNullException.ThrowIfNull(master);
		HashSet<string> layouts = layout is null ? [.. master.Layouts.Select(l => l.Id)] : [layout.Id];
		var ids = new HashSet<string>(StringComparer.Ordinal);
		foreach (Slide slide in project.AllSlides())
		{
			// A slide follows when its own LayoutId matches or when any of its layers uses a
			// matching layout.
			if ((slide.LayoutId is null || !layouts.Contains(slide.LayoutId)) && !slide.AllLayers().Any(l => l.LayoutId is { } lid && layouts.Contains(lid)))
				continue;
			ids.Add(slide.Id);
		}
		return ids;
	}
	public HashSet<string> Followers() => Followers(Project, Master, Layout);

	public Project Project { get; }
	public SlideMaster Master { get; }

	/// The edited layout, or null when the master itself is edited.
	public SlideLayout? Layout { get; }

	/// The transient slide that shows the theme being edited.
	public Slide EditSlide { get; }

	/// The play-time triggers of the edited layout, or of the master when no layout is edited.
	public System.Collections.ObjectModel.ObservableCollection<Trigger> Triggers => Layout?.Triggers ?? Master.Triggers;

	/// Whether a responsive layout with a skeleton is edited; then the skeleton is what gets shown.
	public bool IsResponsive => Layout is { Mode: SlideLayoutMode.Responsive, Skeleton: not null };

	/// The layout's own collections when one is edited, otherwise the master's. Read fresh on every call.
	public ObservableCollection<Placeholder> Placeholders => Layout?.Placeholders ?? Master.Placeholders;
	public ObservableCollection<SlideObject> Decorations => Layout?.Decorations ?? Master.Decorations;

	/// The placeholder an object stands for: the one whose template it is, or else the one matching its PlaceholderIdx.
	public Placeholder? PlaceholderOf(SlideObject o) =>
		_templates.TryGetValue(o, out Placeholder? p) ? p :
		o.PlaceholderIdx is { } idx ? Placeholders.FirstOrDefault(p => p.Idx == idx) : null;

	/// <summary>
	/// Lists placeholder ids, decoration ids, the shown master decorations prefixed "m" and the
	/// skeleton id, so any change to membership or order changes the signature.
	/// </summary>
	private string Sign()
	{
		const char sep = '|';
		return string.Join(sep, Placeholders.Select(p => p.Id).Concat(Decorations.Select(d => d.Id))
										   .Concat(Layout?.ShowMasterDecorations == true ? Master.Decorations.Select(d => "m" + d.Id) : [])
										   .Append(Layout?.Skeleton?.Id ?? ""));
	}

	/// Build the slide from the theme: on a responsive edit only the skeleton; otherwise the master's decorations when shown, then the visible placeholders' templates, then the decorations.
	private void Fill()
	{
		// Templates are synced before the clones and templates are taken, so the slide shows
		// current values.
		LayoutApplier.SyncTemplates(Project);
		// Handlers from a previous fill are removed first; otherwise objects would report changes
		// twice.
		Unhook();
		_templates.Clear();
		_lockedClones.Clear();
		ObservableCollection<SlideObject> objects = EditSlide.BaseLayer.Objects;
		_reconciling = true;
		try
		{
			// Clear and the additions run with _reconciling set, so they are not read as user
			// removals that would empty the theme.
			objects.Clear();
			if (IsResponsive)
			{
				objects.Add(Layout!.Skeleton!);
			}
			else
			{
				if (Layout?.ShowMasterDecorations == true) // shown locked so they cannot be edited here
				{
					foreach (SlideObject d in Master.Decorations)
					{
						// The master's decorations are shown as locked copies; the copies are left
						// out of Hook and of the decoration mirroring, so the master never
						// receives them.
						SlideObject clone = ModelCloner.CloneObject(d, false);
						clone.Locked = true;
						_lockedClones.Add(clone);
						objects.Add(clone);
					}
				}
				foreach (Placeholder ph in Placeholders.Where(static p => p.Visible)) // hidden placeholders stay off the canvas
				{
					// A visible placeholder without a template gets a default one at 64,64 sized
					// 400 by 120.
					ph.Template ??= MasterFactory.CreatePlaceholder(ph.Kind, ph.Idx, ph.Name, 64, 64, 400, 120).Template;
					if (string.IsNullOrEmpty(ph.Template.Name))
						ph.Template.Name = ph.Name;
					_templates[ph.Template] = ph;
					objects.Add(ph.Template);
				}
				foreach (SlideObject d in Decorations)
					objects.Add(d);
			}
		}
		finally
		{
			_reconciling = false;
		}
		Hook();
		// Taken after the rebuild, so Refresh sees no change until the theme itself changes.
		_signature = Sign();
	}

	private void Hook()
	{
		// On a responsive edit every object in the skeleton tree is watched, not only the
		// top-level object on the slide.
		IEnumerable<SlideObject> members = IsResponsive
			? Layout!.Skeleton!.SelfAndDescendants()
			: EditSlide.BaseLayer.Objects.Where(x => !_lockedClones.Contains(x));
		foreach (SlideObject o in members)
		{
			// The object is captured in the closure because OnObjectChanged needs it and the event
			// sender is ignored.
			System.ComponentModel.PropertyChangedEventHandler h = (_, e) => OnObjectChanged(o, e.PropertyName);
			o.PropertyChanged += h;
			_hooks.Add((o, h));
		}
	}

	private void Unhook()
	{
		foreach ((SlideObject item, var handler) in _hooks)
			item.PropertyChanged -= handler;
		_hooks.Clear();
	}

	/// A write of an overridable property on a layout's placeholder template is marked local when the master has a placeholder
	/// of the same kind; on a master edit the templates are synced again.
	private void OnObjectChanged(SlideObject o, string? name)
	{
		// Writes made during a template sync, and properties that cannot be overridden, are
		// ignored, so a sync cannot mark its own values local.
		if (LayoutApplier.Syncing || name is null || OverridableProperties.TryGet(name) is null)
			return;
		// A layout template only counts as local when the master has a placeholder of the same
		// kind that it could inherit from.
		if (Layout is { } && _templates.TryGetValue(o, out Placeholder? ph) && Master.Placeholders.Any(m => m.Kind == ph.Kind))
			LayoutApplier.MarkLocal(o, name);
		if (Layout is null)
			LayoutApplier.SyncTemplates(Project);
	}

	// A background change on the slide is written to the edited layout, or to the master.
	private void OnSlideChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		if (e.PropertyName != nameof(Slide.Background))
			return;
		if (Layout is { } l)
			l.Background = EditSlide.Background;
		else
			Master.Background = EditSlide.Background;
	}

	/// Mirror additions and removals on the slide into the theme's placeholders and decorations.
	private void OnObjectsChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
	{
		// On a responsive edit the skeleton is edited directly, so nothing needs mirroring.
		if (_reconciling || IsResponsive)
			return;
		_reconciling = true;
		try
		{
			var live = new HashSet<SlideObject>(EditSlide.BaseLayer.Objects, ReferenceEqualityComparer.Instance);
			ObservableCollection<Placeholder> placeholders = Placeholders;
			foreach ((SlideObject o, Placeholder ph) in _templates)
			{
				if (live.Contains(o))
				{
					if (!placeholders.Contains(ph))
					{
						// A placeholder that comes back is placed before the first one with an
						// equal or higher Idx; with Idx 1, 3, 5 and Idx 4 returning, it goes at
						// position 2.
						int at = placeholders.TakeWhile(p => p.Idx < ph.Idx).Count();
						placeholders.Insert(at, ph);
					}
				}
				else
					placeholders.Remove(ph);
			}
			ObservableCollection<SlideObject> decorations = Decorations;
			foreach (SlideObject o in live)
			{
				// Any new object that is not a template or a locked copy becomes a decoration of
				// the edited theme.
				if (!_templates.ContainsKey(o) && !_lockedClones.Contains(o) && !decorations.Contains(o))
				{
					decorations.Add(o);
					// A decoration added this way is hooked at once, because Hook only runs on
					// Fill.
					AttachLate(o);
				}
			}
			// A copy is iterated because decorations are removed during the loop.
			foreach (SlideObject o in decorations.ToList())
				if (!live.Contains(o))
					decorations.Remove(o);
		}
		finally
		{
			_reconciling = false;
		}

		_signature = Sign();
	}

	private void AttachLate(SlideObject o)
	{
		System.ComponentModel.PropertyChangedEventHandler h = (_, e) => OnObjectChanged(o, e.PropertyName);
		o.PropertyChanged += h;
		_hooks.Add((o, h));
	}

	/// Rebuild only when the set of placeholders and decorations actually changed; returns whether it did.
	public bool Refresh()
	{
		if (Sign() == _signature)
			return false;
		Fill();
		return true;
	}

	/// Add a placeholder. On a responsive edit the slot joins the skeleton as a container region.
	public IModelCommand InsertPlaceholder(PlaceholderKind kind)
	{
		// On a master edit the next Idx is one past the highest in use, or 0 when there are none.
		int idx = Layout is { } l ? l.NextIdx() : Master.Placeholders.Count == 0 ? 0 : Master.Placeholders.Max(p => p.Idx) + 1;
		string name = kind switch { PlaceholderKind.Title => "Title", PlaceholderKind.Picture => "Picture", PlaceholderKind.Media => "Media", PlaceholderKind.Text => "Text", _ => kind.ToString() };
		if (IsResponsive)
		{
			var region = new ContainerObject { Name = "Region " + idx, PlaceholderIdx = idx, Direction = LayoutDirection.Column, WidthMode = SizeMode.Fill, HeightMode = SizeMode.Hug, Width = 100, MinHeight = 120, Gap = 12, Padding = Insets.Uniform(12) };
			var slot = new Placeholder { Idx = idx, Kind = PlaceholderKind.Container, Name = region.Name, PromptText = "Add content here" };
			// Slot and region share idx, which is what links the region to its placeholder, and
			// both are added in one undoable step.
			return new ThemeStep(new CompositeCommand("Insert Placeholder", [
				new InsertItemCommand<Placeholder>(Layout!.Placeholders, slot),
				new InsertItemCommand<SlideObject>(Layout.Skeleton!.Children, region)]));
		}
		(double x, double y, double w, double h) = kind switch
		{
			PlaceholderKind.Title => (64.0, 40.0, 1152.0, 90.0),
			PlaceholderKind.Picture => (640.0, 160.0, 560.0, 360.0),
			PlaceholderKind.Media => (640.0, 160.0, 560.0, 360.0),
			_ => (64.0, 160.0, 560.0, 360.0)
		};
		Placeholder ph = MasterFactory.CreatePlaceholder(kind, idx, name, x, y, w, h);
		// Index -1 is passed to the command for the insert position, which this command
		// interprets.
		return new ThemeStep(new InsertItemCommand<Placeholder>(Placeholders, ph, -1, "Insert Placeholder"));
	}

	/// Unhook the session, remove the transient slide and sync the theme's followers.
	public void Dispose()
	{
		Unhook();
		EditSlide.PropertyChanged -= OnSlideChanged;
		EditSlide.BaseLayer.Objects.CollectionChanged -= OnObjectsChanged;
		// The transient slide is removed before syncing, so the final sync and SyncAll no longer
		// see the edit slide.
		Project.TransientSlides.Remove(EditSlide); // before the final sync
		LayoutApplier.SyncTemplates(Project);
		ThemeCommands.SyncAll(Project);
	}
}
