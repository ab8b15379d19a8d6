/*
 * Two property editors that reach their model value only through read and write delegates.
 * CodeEditor keeps a local copy of the script text, writes each changed value and reloads it on
 * refresh. MultiChoiceEditor makes one CheckItem per option; a user tick writes every ticked value
 * in option order, while a refresh loads ticks without writing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.App.ViewModels.Properties;
using NortaRo.Core.Runtime;

namespace NortaRo.App.ViewModels.Triggers;

/// <summary>
/// A multi-line body of script, with the snippets that are one click away when there are any.
/// </summary>
public sealed class CodeEditor : PropertyEditor
{
    private readonly Func<string> _read;
    private readonly Action<string> _write;
    private string _code;

    public CodeEditor(string label, Func<string> read, Action<string> write) : base(label)
    {
        _read = read;
        _write = write;
        _code = string.Empty;
        Snippets = [];
    }

    public IReadOnlyList<ScriptSnippet> Snippets { get; init; }

    public string Code
    {
        get => _code;
        set
        {
            // Skipping an equal value avoids a write when the binding echoes the current text
            // back.
            if (value == _code) return;
            _code = value;
            _write(value);
        }
    }

    protected override void RefreshValue()
    {
        // Sets the field rather than Code, so a refresh never writes back the value it just read.
        _code = _read();
        OnPropertyChanged(nameof(Code));
    }
}

/// <summary>
/// Tick any of a fixed set of values — the states a user may choose from at once. Writes back in
/// the order the options are listed.
/// </summary>
public sealed class MultiChoiceEditor : PropertyEditor
{
    private readonly Func<IReadOnlyList<string>> _read;
    private readonly Action<IReadOnlyList<string>> _write;

    public MultiChoiceEditor(string label, IReadOnlyList<ChoiceOption> options,
                             Func<IReadOnlyList<string>> read,
                             Action<IReadOnlyList<string>> write) : base(label)
    {
        _read = read;
        _write = write;
        Items = options.Select(o => new CheckItem(this, o.Label, (string)o.Value)).ToList();
    }

    public IReadOnlyList<CheckItem> Items { get; }

    /// <summary>
    /// Example: with options A, B, C, ticking C and then A writes [A, C].
    /// </summary>
    internal void Toggle() => _write(Items.Where(i => i.IsChecked).Select(i => i.Value).ToList());

    protected override void RefreshValue()
    {
        // Values that match no option are ignored.
        var ticked = _read().ToHashSet();
        foreach (var i in Items) i.Load(ticked.Contains(i.Value));
    }

    public sealed class CheckItem : ObservableObject
    {
        private MultiChoiceEditor _owner;
        private bool _isChecked;

        public CheckItem(MultiChoiceEditor owner, string label, string value)
        {
            _owner = owner;
            Label = label;
            Value = value;
        }

        public string Label { get; }
        public string Value { get; }

        public bool IsChecked
        {
            get => _isChecked;
            set { if (SetProperty(ref _isChecked, value)) _owner.Toggle(); }
        }

        /// <summary>
        /// Raises the change notice but skips Toggle, so loading ticks does not write them back.
        /// </summary>
        internal void Load(bool v) => SetProperty(ref _isChecked, v, nameof(IsChecked));
    }
}
