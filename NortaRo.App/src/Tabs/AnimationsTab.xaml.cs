using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using NortaRo.App.ViewModels;
using Fluent;

namespace NortaRo.App.Tabs;

/// <summary>
/// The ribbon's Animations tab: the effect gallery and the animation settings.
/// </summary>
/// <remarks>
/// <b>Lazy.</b> Deferred with the other tabs - see <see cref="LazyRibbonTabs"/>. The gallery
/// sync is attached on <see cref="ILazyRibbonTab.LoadContent"/>, and again whenever the data
/// context changes, which is harmless (see <see cref="EffectGallerySync.Attach"/>).
/// </remarks>
public partial class AnimationsTab: RibbonTabItem, ILazyRibbonTab
{
	/// <summary>The header this tab shows before its content is built, and the one it loads as - see <see cref="LazyRibbonTabs"/>.</summary>
	public const string LazyHeader = "Animations";

	/// <summary>The letter that activates this tab.</summary>
	public const string LazyKeyTip = "A";

	private EffectGallerySync? _sync;

	/// <summary>Creates the tab.</summary>
	public AnimationsTab()
	{
		// When a different document becomes the one open, the data context
		// changes; re-attach the sync to the new VM (it detaches the old).
		DataContextChanged += (_, _) => _sync?.Attach();

		// The content is built now only when the tab is not deferred; otherwise
		// it is built by LoadContent.
		if (!LazyRibbonTabs.Defer(this, LazyHeader, LazyKeyTip, false)) Build();
	}

	/// <inheritdoc/>
	public bool IsContentLoaded => _contentLoaded;

	/// <inheritdoc/>
	public event EventHandler? ContentLoaded;

	/// <inheritdoc/>
	public void LoadContent()
	{
		// LoadContent can be called again after loading; only the first call builds and raises
		// ContentLoaded.
		if (IsContentLoaded) return;

		Build();
		// Build always creates _sync, so the null-forgiving operator holds here.
		_sync!.Attach();

		ContentLoaded?.Invoke(this, System.EventArgs.Empty);
	}

	/// <inheritdoc/>
	protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
	{
		base.OnPropertyChanged(e);
		// Every property change reaches LazyRibbonTabs, but only after the base handling has run.
		LazyRibbonTabs.OnPropertyChanged(this, e);
	}

	private void Build()
	{
		InitializeComponent();

		// The gallery's SelectedItem marks the preset that matches the current effect.
		_sync = new EffectGallerySync(EffectGallery,
			() => DataContext as MainViewModel,
			vm => vm.AnimationGallery, vm => vm.CurrentAnimationGalleryItem,
			(vm, item) => vm.ApplyAnimationEffectCommand.Execute(item),
			nameof(MainViewModel.CurrentAnimationGalleryItem));
	}
}

/// <summary>
/// Keeps an <see cref="InRibbonGallery"/> in step with a VM-side gallery: the shared
/// items list, the chosen item applying, and the current item marked selected.
/// Kept outside the tab so other tabs can use it the same way.
/// </summary>
internal sealed class EffectGallerySync
{
	private readonly InRibbonGallery _gallery;
	private readonly Func<MainViewModel?> _vm;
	private readonly Func<MainViewModel, IReadOnlyList<EffectGalleryItem>> _items;
	private readonly Func<MainViewModel, EffectGalleryItem?> _current;
	private readonly Action<MainViewModel, EffectGalleryItem> _apply;
	private readonly string _currentProperty;
	private MainViewModel? _attached;
	private bool _syncing;

	/// <summary>
	/// Creates the sync.
	/// </summary>
	/// <param name="gallery">The gallery to wire.</param>
	/// <param name="vm">The VM to sync with - re-read each time, because the data context can change.</param>
	/// <param name="items">The gallery shown for the effect's domain.</param>
	/// <param name="current">The gallery entry showing what the effect's values are now.</param>
	/// <param name="apply">What a gallery pick applies.</param>
	/// <param name="currentProperty">The VM property that says the gallery entry may have changed.</param>
	public EffectGallerySync(
		InRibbonGallery gallery,
		Func<MainViewModel?> vm,
		Func<MainViewModel, IReadOnlyList<EffectGalleryItem>> items,
		Func<MainViewModel, EffectGalleryItem?> current,
		Action<MainViewModel, EffectGalleryItem> apply,
		string currentProperty)
	{
		_gallery = gallery;
		_vm = vm;
		_items = items;
		_current = current;
		_apply = apply;
		_currentProperty = currentProperty;

		// Only a chosen item applies; hovering over the gallery is not wired.
		gallery.SelectionChanged += (_, _) =>
		{
			// _syncing filters out the SelectionChanged events this class raises itself when it
			// sets ItemsSource or SelectedItem. Without it, those events would apply an effect
			// again.
			if (_syncing || _vm() is not { } vm || _gallery.SelectedItem is not EffectGalleryItem item) return;

			_apply(vm, item);

			// Show the item the VM now considers current.
			Sync();
		};
	}

	/// <summary>
	/// Point the gallery at the VM's items, replacing a previous VM,
	/// and mark the current item. Safe to call on each data-context change.
	/// </summary>
	public void Attach()
	{
		// The old VM is unsubscribed before the new one is read. A replaced VM then stops driving
		// this gallery, and repeated calls do not stack handlers.
		if (_attached is not null) _attached.PropertyChanged -= OnChanged;
		_attached = _vm();
		// With no VM, the gallery keeps its previous items and selection.
		if (_attached is null) return;

		_attached.PropertyChanged += OnChanged;

		_syncing = true;
		// Replacing ItemsSource can change the selection, so it is guarded the same way.
		try { _gallery.ItemsSource = _items(_attached); }
		finally { _syncing = false; }

		Sync();
	}

	private void OnChanged(object? sender, PropertyChangedEventArgs e)
	{
		// Empty name means a batch change - re-check.
		if (e.PropertyName == _currentProperty || string.IsNullOrEmpty(e.PropertyName)) Sync();
	}

	/// <summary>Show the VM's current <c>EffectGalleryItem</c> as selected.</summary>
	public void Sync()
	{
		// With no VM, the selection is left as it is.
		if (_vm() is not { } vm) return;
		_syncing = true;
		try { _gallery.SelectedItem = _current(vm); }
		finally { _syncing = false; }
	}
}
