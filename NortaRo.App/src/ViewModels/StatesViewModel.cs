using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Commands;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.App.Questions;
using NortaRo.App.Services;
using NortaRo.Core.Theming;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using NortaRo.Wpf.Rendering;

namespace NortaRo.App.ViewModels;

/// <summary>
/// The States tab: the selected object's states, where one is picked, added, duplicated, removed, renamed,
/// reset, and made the state the object rests in.
///
/// <b>Normal</b> is the object's own properties; it is the first row and has no state of its own.
/// </summary>
public sealed partial class StatesViewModel : ObservableObject
{
	/// <summary>The heading of the custom-name option at the foot of the Add State menu.</summary>
	public const string CustomStateHeader = "Custom...";

	/// <summary>The heading of the whole-sequence option: a file dialog plus one picture state per picture.</summary>
	public const string PictureSequenceHeader = "Picture Sequence...";

	private readonly DocumentViewModel _doc;
	private bool _syncing;

	public StatesViewModel(DocumentViewModel doc)
	{
		_doc = doc;
		doc.Selection.Changed += delegate { Sync(); };
		doc.ModelChanged += delegate { Sync(); };
		doc.PropertyChanged += (_, e) =>
		{
			if (e.PropertyName is nameof(DocumentViewModel.EditingStateName) or nameof(DocumentViewModel.EditingStateObject))
				Sync();
		};
		// A 3D model's still is rendered asynchronously; its thumbnails are redrawn once it is ready.
		WeakEventManager<Model3DStillSource, System.EventArgs>.AddHandler(
			Model3DStillSource.Instance, nameof(Model3DStillSource.StillReady), OnModel3DStillReady);
		Sync();
	}

	private void OnModel3DStillReady(object? sender, System.EventArgs e)
	{
		if (Object is not Model3DObject) return;
		_thumbs.Clear();           // the old thumbnail was rendered without the still
		RefreshThumbnails();
	}

	public ChoiceStatesViewModel ChoiceStates => _doc.ChoiceStates;

	/// <summary>The selected object's states, with a <b>Normal</b> row first.</summary>
	public ObservableCollection<StateRow> Rows { get; } = new();

	/// <summary>Asks for the pictures of a sequence, or returns null when cancelled.</summary>
	public Func<IReadOnlyList<string>?> PickPictureFiles { get; set; } = () =>
	{
		var dialog = new OpenFileDialog
		{
			Filter = MainViewModel.PictureFileFilter,
			Title = "Picture Sequence: choose the pictures",
			Multiselect = true
		};
		return dialog.ShowDialog() == true ? dialog.FileNames : null;
	};

	[ObservableProperty]
	private StateRow? _selected;

	partial void OnSelectedChanged(StateRow? value)
	{
		NotifyTransition();
		if (_syncing || value is null) return;
		PreviewState(null);
		if (IsEditing) { _doc.EditingStateName = value.Name; return; }
		// Picking a state other than Normal opens the editor on it.
		if (value.State is not null && Object is { } o)
		{
			_doc.EditingStateObject = o;
			_doc.EditingStateName = value.Name;
		}
	}

	/// <summary>The object being styled: the opened state editor's object, or a single selection.</summary>
	public SlideObject? Object => _doc.EditingStateObject ?? (_doc.Selection.Count == 1 ? _doc.Selection.Primary : null);

	public string Header => Object is null ? "Select one object to see its states"
		: IsEditing ? $"Editing states of {Object.Name}" : $"States of {Object.Name}";

	public bool IsEditing => _doc.EditingStateObject is not null;

	/// <summary>Bound to the editor's "Dim" option.</summary>
	public bool DimOthers
	{
		get => _doc.DimOutsideEditedState;
		set { if (_doc.DimOutsideEditedState != value) { _doc.DimOutsideEditedState = value; OnPropertyChanged(nameof(DimOthers)); } }
	}

	/// <summary>Previews one row on the canvas, or clears the preview when <paramref name="row"/> is null.</summary>
	public void PreviewState(StateRow? row)
	{
		if (row is null || IsEditing) { _doc.PreviewStateObject = null; _doc.PreviewStateName = null; return; }
		_doc.PreviewStateObject = row.Object;
		_doc.PreviewStateName = row.Name;
	}

	/// <summary>
	/// The built-in states the selected object offers but doesn't have yet
	/// (<see cref="ObjectKinds.AddableBuiltInStates"/>).
	/// </summary>
	public IReadOnlyList<string> AddableStates => Object is { } o ? ObjectKinds.AddableBuiltInStates(o) : Array.Empty<string>();

	/// <summary>The Add State menu: one item per builtin not on the object yet, then the custom-name escape.</summary>
	public IReadOnlyList<MenuCommandItem> AddableStateItems
	{
		get
		{
			var items = AddableStates.Select(n => new MenuCommandItem(n, _weakAdd ??= new WeakCommand(AddCommand), n)).ToList();
			if (Object is { })
				items.Add(new MenuCommandItem(CustomStateHeader, _weakAdd ??= new WeakCommand(AddCommand), "Custom"));

			// Pictures also offer a whole sequence of picture states at the foot of the menu.
			if (Object is ImageObject)
				items.Add(new MenuCommandItem(PictureSequenceHeader, _weakSequence ??= new WeakCommand(AddPictureSequenceCommand), null));
			return items;
		}
	}

	private WeakCommand? _weakAdd, _weakSequence;

	/// <summary>Adds one picture state per chosen picture, in the picked order, to the selected picture - the
	/// Add State menu's "Picture Sequence..." entry. The whole thing is one undoable step.</summary>
	[RelayCommand]
	private void AddPictureSequence()
	{
		if (Object is not ImageObject picture) return;
		var paths = PickPictureFiles();
		if (paths is null || paths.Count == 0) return;

		var commands = new List<IModelCommand>();
		var names = new List<string>(picture.States.Select(s => s.Name)) { StateNames.Normal };
		var failed = new List<string>();
		string? first = null;
		foreach (var path in paths)
		{
			// A file that won't import is skipped and named at the end.
			Asset asset;
			try { asset = AssetImport.Import(_doc.Document, path); }
			catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.IO.InvalidDataException or NotSupportedException or ArgumentException)
			{ failed.Add(Path.GetFileName(path)); continue; }

			var name = UniqueStateName(Path.GetFileNameWithoutExtension(path), names);
			names.Add(name);
			first ??= name;
			commands.Add(ModelCommands.AddAsset(_doc.Project, asset));
			commands.Add(ModelCommands.AddState(picture, new ObjectState { Name = name, ImageAssetId = asset.Id }));
		}

		if (commands.Count > 0)
			_doc.Execute(new CompositeCommand(
				commands.Count == 2 ? "Add Picture State" : $"Add {commands.Count / 2} Picture States",
				commands));
		if (failed.Count > 0)
			_doc.Dialogs.ShowError("These pictures could not be imported: " + string.Join(", ", failed), "Picture Sequence");

		// Jump to the first of the new states.
		if (first is not null)
			Selected = Rows.FirstOrDefault(r => r.Name == first) ?? Selected;
	}

	/// <summary>The first "Name", "Name 2", ... not in <paramref name="existing"/>, ignoring case.</summary>
	private static string UniqueStateName(string baseName, IEnumerable<string> existing)
	{
		if (string.IsNullOrWhiteSpace(baseName)) baseName = "Picture";
		var taken = existing.ToHashSet(StringComparer.OrdinalIgnoreCase);
		if (!taken.Contains(baseName)) return baseName;
		for (int n = 2; ; n++)
			if (!taken.Contains($"{baseName} {n}")) return $"{baseName} {n}";
	}

	// --- sync the rows with the selection ------------------------------------------------------------

	private void Sync()
	{
		_syncing = true;
		try
		{
			var o = Object;
			Rows.Clear();
			if (o is { })
			{
				Rows.Add(new StateRow(StateNames.Normal, o, null));
				foreach (var s in o.States)
					Rows.Add(new StateRow(s.Name, o, s));
				AttachThumbnails(o);
				var current = !IsEditing ? o.InitialState : _doc.EditingStateName ?? StateNames.Normal;
				Selected = Rows.FirstOrDefault(r => string.Equals(r.Name, current, StringComparison.OrdinalIgnoreCase)) ?? Rows[0];
			}
			OnPropertyChanged(nameof(Object));
			OnPropertyChanged(nameof(Header));
			OnPropertyChanged(nameof(IsEditing));
			OnPropertyChanged(nameof(AddableStates));
			OnPropertyChanged(nameof(AddableStateItems));
			NotifyTransition();
			EditCommand.NotifyCanExecuteChanged();
		}
		finally { _syncing = false; }
	}

	// --- the state thumbnails ------------------------------------------------------------------------

	/// <summary>
	/// How many state thumbnails have been rendered. Renders are cached per state together with the
	/// <see cref="Fingerprint"/> of everything they could change, so only stale ones are rendered again.
	/// </summary>
	public int ThumbnailRenderCount { get; private set; }
	private string? _thumbObjectId;
	private readonly Dictionary<string, (int Print, System.Windows.Media.ImageSource Source)> _thumbs = new(StringComparer.OrdinalIgnoreCase);

	private void AttachThumbnails(SlideObject o)
	{
		if (!string.Equals(_thumbObjectId, o.Id, StringComparison.Ordinal)) { _thumbs.Clear(); _thumbObjectId = o.Id; }
		var print = Fingerprint(o);
		var dirty = false;
		foreach (var row in Rows)
		{
			if (_thumbs.TryGetValue(row.Name, out var hit)) { row.Thumbnail = hit.Source; dirty |= hit.Print != print; }
			else dirty = true;
		}
		// A missing or stale thumbnail schedules a deferred refresh; the rows keep their old thumbnails until then.
		if (!dirty) return;
		_thumbTimer ??= CreateThumbTimer();
		_thumbTimer.Stop();
		_thumbTimer.Start();
	}

	private System.Windows.Threading.DispatcherTimer? _thumbTimer;

	private System.Windows.Threading.DispatcherTimer CreateThumbTimer()
	{
		var timer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Background)
		{
			Interval = TimeSpan.FromMilliseconds(150)
		};
		timer.Tick += (_, _) => { timer.Stop(); RefreshThumbnails(); };
		return timer;
	}

	/// <summary>Everything a state thumbnail could have drawn with: the object's own serialized subtree, its
	/// members, and the theme the thumbnail renders under.</summary>
	private int Fingerprint(SlideObject o)
	{
		var h = ProjectSerializer.FragmentHash(o);
		var cur = _doc.CurrentSlide;
		if (cur is not null)
			foreach (var m in StateObjects.MembersOf(cur, o))
				h = HashCode.Combine(h, ProjectSerializer.FragmentHash(m));
		var previewSlide = _doc.CurrentSlide;
		var t = previewSlide is not null
			? ThemeView.ForSlide(_doc.Project, previewSlide, null, ThemeScheme.Light)
			: _doc.Project.Theme;
		return HashCode.Combine(h, t.Name, t.Colors.Accent1, t.Colors.Text, t.BodyFont);
	}

	/// <summary>Re-renders the state thumbnails that are missing or stale against the object; also called by
	/// the deferred timer.</summary>
	public void RefreshThumbnails()
	{
		_thumbTimer?.Stop();
		var o = Object;
		if (o is null || Rows.Count == 0) return;
		var print = Fingerprint(o);
		foreach (var row in Rows.ToList())
		{
			if (_thumbs.TryGetValue(row.Name, out var hit) && hit.Print == print)
			{ row.Thumbnail = hit.Source; continue; }
			var thumb = StateThumbnailRenderer.Render(
				_doc.Project, _doc.CurrentSlide, o, row.Name, _doc.AssetPath);
			ThumbnailRenderCount++;
			_thumbs[row.Name] = (print, thumb);
			row.Thumbnail = thumb;
		}
	}

	private bool HasObject() => Object is not null;

	/// <summary>Opens the editor on <see cref="Object"/>'s picked state, or closes it if it's opened already.</summary>
	[RelayCommand(CanExecute = nameof(HasObject))]
	private void Edit()
	{
		var o = Object;
		if (o is null) return;
		if (IsEditing) { Done(); return; }
		_doc.EditingStateObject = o;
		_doc.EditingStateName = Selected?.Name ?? StateNames.Normal;
	}

	/// <summary>Closes the state editor and returns to normal editing.</summary>
	[RelayCommand]
	private void Done()
	{
		_doc.EditingStateObject = null;
		_doc.EditingStateName = null;
	}

	/// <summary>
	/// Adds the state called <paramref name="name"/> — or, for <see langword="null"/>/"Custom", a name
	/// asked for — and switches to it (opening the editor) so its properties are the next thing to do.
	/// </summary>
	[RelayCommand]
	private void Add(string? name)
	{
		var o = Object;
		if (o is null) return;
		if (name is null or "Custom")
		{
			name = _doc.Dialogs.Prompt("Name of the new state:", "Custom", "New State")?.Trim();
			if (string.IsNullOrEmpty(name)) return;
		}
		if (o.HasState(name))
		{
			_doc.Dialogs.ShowError($"{o.Name} already has a state named \"{name}\".");
			return;
		}
		if (!ObjectKinds.CanAddState(o, name))
		{
			_doc.Dialogs.ShowError($"\"{name}\" is an interactive state, which {ObjectKinds.Of(o)?.DisplayName ?? "this object"} objects don't offer. Choose another name.");
			return;
		}
		ObjectState state = new() { Name = name };
		// Hover, Down and Disabled start out increasingly dimmed; any other state starts empty.
		if (string.Equals(name, "Hover", StringComparison.OrdinalIgnoreCase)) state.Props.Opacity = 0.85;
		else if (string.Equals(name, "Down", StringComparison.OrdinalIgnoreCase)) state.Props.Opacity = 0.7;
		else if (string.Equals(name, "Disabled", StringComparison.OrdinalIgnoreCase)) state.Props.Opacity = 0.4;
		_doc.Execute(ModelCommands.AddState(o, state));
		_doc.EditingStateObject = o;
		_doc.EditingStateName = name;
	}

	/// <summary>
	/// Copies the picked state under a name not used yet, as one undoable step
	/// (<see cref="StateObjects.DuplicateState"/>).
	/// </summary>
	[RelayCommand]
	private void Duplicate()
	{
		if (Object is not { } o || Selected?.State is not { } state) return;
		var copy = state.Clone();
		copy.Name = ObjectNames.Unique(state.Name + " copy", o.States.Select(x => x.Name));
		_doc.Execute(StateObjects.DuplicateState(_doc.CurrentSlide, o, state, copy));
	}

	/// <summary>Removes the picked state from the object (<see cref="StateObjects.RemoveState"/>); Normal has no state to remove.</summary>
	[RelayCommand]
	private void Delete()
	{
		if (Object is not { } o || Selected?.State is not { } state) return;
		if (string.Equals(_doc.EditingStateName, state.Name, StringComparison.OrdinalIgnoreCase))
			_doc.EditingStateName = StateNames.Normal;      // the editor must not be left pointed at a state that's gone
		_doc.Execute(StateObjects.RemoveState(_doc.Project, _doc.CurrentSlide, o, state));
	}

	/// <summary>
	/// Clears the state's own properties, text, cursor, effects, dash, picture and crop — back to showing the
	/// object as its Normal state would. One undo step.
	/// </summary>
	[RelayCommand]
	private void Reset()
	{
		if (Selected?.State is not { } state) return;
		var before = state.Props.Clone();
		var text = state.Text;
		var cursor = state.Cursor;
		var effects = state.Effects;
		var dash = state.StrokeDash;
		var picture = state.Picture;
		var crop = state.Crop;
		_doc.Execute(new DelegateCommand("Reset State " + state.Name,
			() => {
				state.Props.Clear();
				state.Text = null;
				state.Cursor = null;
				state.Effects = null;
				state.StrokeDash = null;
				state.Picture = null;
				state.Crop = null;
			},
			() => {
				foreach (var p in OverridableProperties.All)
					p.SetOverride(state.Props, p.GetOverride(before));
				state.Text = text;
				state.Cursor = cursor;
				state.Effects = effects;
				state.StrokeDash = dash;
				state.Picture = picture;
				state.Crop = crop;
			}));
	}

	/// <summary>
	/// Renames the picked state (<see cref="StateObjects.RenameState"/>). Normal is never renamed.
	/// </summary>
	[RelayCommand]
	private void Rename()
	{
		if (Object is not { } o || Selected?.State is not { } state) return;
		var name = _doc.Dialogs.Prompt("State name:", state.Name, "Rename State")?.Trim();
		if (string.IsNullOrEmpty(name) || name == state.Name) return;
		if (o.HasState(name)) { _doc.Dialogs.ShowError($"{o.Name} already has a state named \"{name}\"."); return; }
		var wasEdited = string.Equals(_doc.EditingStateName, state.Name, StringComparison.OrdinalIgnoreCase);
		_doc.Execute(StateObjects.RenameState(_doc.CurrentSlide, o, state, name));
		if (wasEdited) _doc.EditingStateName = name;     // keep the editor on the renamed state
	}

	/// <summary>
	/// Makes the picked state the one the object starts in (undoable).
	/// </summary>
	[RelayCommand]
	private void SetInitial()
	{
		if (Object is not { } o || Selected is not { } row) return;
		_doc.Execute(SetPropertyCommand.Create(o, nameof(SlideObject.InitialState), row.Name, "Change Initial State"));
	}

	//
	// Transition: how the object changes into a state (ObjectState.Transition), set from the Transition
	// menu on the States tab. The section works on the selected non-Normal state's own transition (undoable
	// SetPropertyCommand); Preview asks for it to be played on that state.
	//

	/// <summary>The concrete state whose transition the section edits: the selected row, unless that's Normal
	/// (Normal has none: going back to it plays the transition of the state left).</summary>
	public ObjectState? TransitionState => Selected?.State;

	public bool CanSetTransition => TransitionState is not null;

	public string TransitionText => StateTransition.Describe(TransitionState?.Transition);

	public string TransitionToolTip => TransitionState is { } state
		? $"How the object changes into {state.Name}: {TransitionText}. Going back to Normal plays it too."
		: "Pick a state other than Normal to animate the change into it (going back to Normal plays the transition of the state left)";

	/// <summary>The Transition menu: one item per kind, the current one ticked; with a transition set, also a
	/// Length section (<see cref="StateTransition.Presets"/>) and Preview.</summary>
	public IReadOnlyList<StateTransitionMenuItem> TransitionItems
	{
		get
		{
			var t = TransitionState?.Transition;
			var kind = t?.Kind ?? StateTransitionKind.None;
			_weakKind ??= new WeakCommand(SetTransitionKindCommand);
			_weakSeconds ??= new WeakCommand(SetTransitionSecondsCommand);
			_weakPreview ??= new WeakCommand(PreviewTransitionCommand);
			var items = StateTransition.Kinds.Select(k => new StateTransitionMenuItem(
				StateTransition.Label(k), KindIcon(k), _weakKind, k, k == kind,
				"StateTransition" + k)).ToList();
			if (t is not null)
			{
				items.Add(new StateTransitionMenuItem("Length", null, null, null, false, "StateTransitionLengthCaption"));
				items.AddRange(StateTransition.Presets.Select(s => new StateTransitionMenuItem(
					StateTransition.SecondsLabel(s), "Icon.AnimExitDuration", _weakSeconds, s,
					Math.Abs(s - t.Seconds) < 0.005,
					"StateTransitionLength" + s.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture))));
				items.Add(new StateTransitionMenuItem("Preview", "Icon.TransitionPreview", _weakPreview, null, false,
					"StateTransitionPreview"));
			}
			return items;
		}
	}

	private WeakCommand? _weakKind, _weakSeconds, _weakPreview;

	/// <summary>The icon of one transition kind; no transition gets the animation-none glyph.</summary>
	public static string? KindIcon(StateTransitionKind kind) => kind switch
	{
		StateTransitionKind.Fade => "Icon.AnimFade",
		StateTransitionKind.Zoom => "Icon.AnimZoom",
		StateTransitionKind.Wipe => "Icon.AnimWipe",
		StateTransitionKind.Float => "Icon.AnimFloat",
		_ => "Icon.AnimNone",
	};

	/// <summary>Fired with the state and the transition to play on it.</summary>
	public event Action<StateRow, StateTransition>? TransitionPreviewRequested;

	/// <summary>How many times Preview requested a play.</summary>
	public int TransitionPreviewCount { get; private set; }

	[RelayCommand]
	private void SetTransitionKind(StateTransitionKind kind)
	{
		if (TransitionState is not { } state) return;
		var t = StateTransition.Create(kind, state.Transition?.Seconds
			?? 0.4);
		if (Equals(t, state.Transition)) return;
		_doc.Execute(SetPropertyCommand.Create(state, nameof(ObjectState.Transition), t,
			t is null ? "Remove State Transition" : "State Transition"));
		NotifyTransition();
	}

	[RelayCommand]
	private void SetTransitionSeconds(double seconds)
	{
		if (TransitionState is not { } state) return;
		// No transition yet: a length alone sets a fade of that length.
		var t = StateTransition.Create(state.Transition?.Kind ?? StateTransitionKind.Fade, seconds);
		if (Equals(t, state.Transition)) return;
		_doc.Execute(SetPropertyCommand.Create(state, nameof(ObjectState.Transition), t, "State Transition Length"));
		NotifyTransition();
	}

	[RelayCommand]
	private void PreviewTransition()
	{
		if (Selected is not { } row || row.State?.Transition is not { } t) return;
		TransitionPreviewCount++;
		TransitionPreviewRequested?.Invoke(row, t);
	}

	private void NotifyTransition()
	{
		OnPropertyChanged(nameof(TransitionState));
		OnPropertyChanged(nameof(CanSetTransition));
		OnPropertyChanged(nameof(TransitionText));
		OnPropertyChanged(nameof(TransitionToolTip));
		OnPropertyChanged(nameof(TransitionItems));
	}

	/// <summary>The Normal row's thumbnail, or null while there are no rows.</summary>
	public System.Windows.Media.ImageSource? NormalThumbnail => Rows.Count > 0 ? Rows[0].Thumbnail : null;
}
