namespace NortaRo.Core.Commands;

/// <summary>Inserts an item into a model list; undo takes it out again.</summary>
public sealed class InsertItemCommand<T> : IModelCommand, IListEdit
{
    private readonly IList<T> _list;
    private readonly T _item;
    private readonly int _index;

    /// <param name="index">The position; out of range (such as -1) appends.</param>
    public InsertItemCommand(IList<T> list, T item, int index = -1, string? description = null)
    {
        _list = list ?? throw new ArgumentNullException(nameof(list));
        _item = item;
        _index = index;
        Description = description ?? "Insert";
    }

    public string Description { get; }

    public IEnumerable<object> Lists => [_list];

    public object? Item => _item;

    public void Execute()
    {
        if (_index < 0 || _index > _list.Count) _list.Add(_item);
        else _list.Insert(_index, _item);
    }

    public void Undo() => _list.Remove(_item);
}

/// <summary>Removes an item from a model list; undo puts it back where it was.</summary>
public sealed class RemoveItemCommand<T> : IModelCommand, IListEdit
{
    private readonly IList<T> _list;
    private readonly T _item;
    private int _index = -1;

    public RemoveItemCommand(IList<T> list, T item, string? description = null)
    {
        _list = list ?? throw new ArgumentNullException(nameof(list));
        _item = item;
        Description = description ?? "Delete";
    }

    public string Description { get; }

    public IEnumerable<object> Lists => [_list];

    public object? Item => _item;

    public void Execute()
    {
        // The position is taken at each execute, so a redo after other edits restores correctly.
        _index = _list.IndexOf(_item);
        if (_index >= 0) _list.RemoveAt(_index);
    }

    public void Undo()
    {
        if (_index < 0) return;
        _list.Insert(Math.Min(_index, _list.Count), _item);
    }
}

/// <summary>Moves an item to another position in the same list; undo moves it back.</summary>
public sealed class MoveItemCommand<T> : IModelCommand, IListEdit
{
    private readonly IList<T> _list;
    private readonly T _item;
    private readonly int _to;
    private int _from = -1;

    public MoveItemCommand(IList<T> list, T item, int newIndex, string? description = null)
    {
        _list = list ?? throw new ArgumentNullException(nameof(list));
        _item = item;
        _to = newIndex;
        Description = description ?? "Move";
    }

    public string Description { get; }

    public IEnumerable<object> Lists => [_list];

    public object? Item => _item;

    public void Execute()
    {
        _from = _list.IndexOf(_item);
        if (_from < 0) return;
        Move(_from, Math.Clamp(_to, 0, _list.Count - 1));
    }

    public void Undo()
    {
        if (_from < 0) return;
        var at = _list.IndexOf(_item);
        if (at >= 0) Move(at, _from);
    }

    private void Move(int from, int to)
    {
        if (from == to) return;
        if (_list is System.Collections.ObjectModel.ObservableCollection<T> observable)
        {
            observable.Move(from, to);
            return;
        }
        _list.RemoveAt(from);
        _list.Insert(to, _item);
    }
}

/// <summary>Moves an item from one model list into another; undo moves it back.</summary>
public sealed class TransferItemCommand<T> : IModelCommand, IListEdit
{
    private readonly IList<T> _from;
    private readonly IList<T> _to;
    private readonly T _item;
    private readonly int _index;
    private int _fromIndex = -1;

    /// <param name="index">The position in <paramref name="to"/>; out of range (such as -1) appends.</param>
    public TransferItemCommand(IList<T> from, IList<T> to, T item, int index = -1, string? description = null)
    {
        _from = from ?? throw new ArgumentNullException(nameof(from));
        _to = to ?? throw new ArgumentNullException(nameof(to));
        _item = item;
        _index = index;
        Description = description ?? "Move";
    }

    public string Description { get; }

    public IEnumerable<object> Lists => [_from, _to];

    public object? Item => _item;

    public void Execute()
    {
        _fromIndex = _from.IndexOf(_item);
        if (_fromIndex >= 0) _from.RemoveAt(_fromIndex);
        if (_index < 0 || _index > _to.Count) _to.Add(_item);
        else _to.Insert(_index, _item);
    }

    public void Undo()
    {
        _to.Remove(_item);
        if (_fromIndex >= 0) _from.Insert(Math.Min(_fromIndex, _from.Count), _item);
    }
}

/// <summary>A command that edits model lists: which lists, and the item it moves in or out.</summary>
internal interface IListEdit
{
    IEnumerable<object> Lists { get; }

    object? Item { get; }
}
