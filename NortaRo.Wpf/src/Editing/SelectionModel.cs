using System.ComponentModel;
using NortaRo.Core.Model;

namespace NortaRo.Wpf.Editing;

/// <summary>
/// The editor's object selection: zero or more objects on the slide being edited,
/// listenable by any surface.
/// </summary>
public sealed class SelectionModel : INotifyPropertyChanged
{
    private readonly List<SlideObject> _items = [];
    private object? _subItem;

    public IReadOnlyList<SlideObject> Items => _items;

    /// <summary>The first selected object.</summary>
    public SlideObject? Primary => _items.Count > 0 ? _items[0] : null;

    public int Count => _items.Count;

    public bool IsEmpty => _items.Count == 0;

    /// <summary>
    /// Sub-selection inside the Primary object. Cleared by every change of the
    /// selected objects.
    /// </summary>
    public object? SubItem => _subItem;

    public void SelectSubItem(object? item)
    {
        // A sub-item with no Primary object to sit in is ignored. Clearing to null is always
        // allowed.
        if (Equals(item, _subItem) || (item != null && Primary == null))
        {
            return;
        }
        _subItem = item;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SubItem)));
        Changed?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler? Changed;

    /// <summary>Raised for each selection property that changes.</summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    public bool Contains(SlideObject obj)
    {
        return _items.Contains(obj);
    }

    /// <summary>Selects exactly one object.</summary>
    public void Select(SlideObject? obj)
    {
        Set(obj == null ? [] : new[] { obj });
    }

    public void Set(IEnumerable<SlideObject> objects)
    {
        // Duplicates are removed while first-seen order is kept, so Primary is the first distinct
        // object. An identical sequence raises no events.
        var next = objects.Distinct().ToList();
        if (next.SequenceEqual(_items))
        {
            return;
        }
        _items.Clear();
        _items.AddRange(next);
        Raise();
    }

    public void Add(SlideObject obj)
    {
        if (_items.Contains(obj))
        {
            return;
        }
        _items.Add(obj);
        Raise();
    }

    public void Toggle(SlideObject obj)
    {
        // Unlike Add, Toggle always raises, because every call changes the set.
        if (!_items.Remove(obj))
        {
            _items.Add(obj);
        }
        Raise();
    }

    public void Remove(SlideObject obj)
    {
        if (_items.Remove(obj))
        {
            Raise();
        }
    }

    public void Clear()
    {
        if (_items.Count == 0)
        {
            return;
        }
        _items.Clear();
        Raise();
    }

    /// <summary>Drops selected objects the predicate does not keep.</summary>
    public void Prune(Func<SlideObject, bool> keep)
    {
        if (_items.RemoveAll(o => !keep(o)) > 0)
        {
            Raise();
        }
    }

    private void Raise()
    {
        // SubItem belongs to the previous Primary, so it is reset whenever the set changes. Its
        // notification comes before Items and Primary, so listeners never see a stale sub-item
        // next to the new objects.
        if (_subItem != null)
        {
            // The inner selection starts fresh (cleared before announcing the set).
            _subItem = null;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SubItem)));
        }
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Items)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Primary)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEmpty)));
        // Changed fires last, once all property notifications are out, so its handlers read a
        // consistent state.
        Changed?.Invoke(this, EventArgs.Empty);
    }
}
