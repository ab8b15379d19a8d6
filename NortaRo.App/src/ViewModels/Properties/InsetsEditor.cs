using System.Windows;
using NortaRo.Core.Model;
using NortaRo.Wpf.Controls;

namespace NortaRo.App.ViewModels.Properties;

/// <summary>A four-field padding editor with preset chips.</summary>
public sealed class InsetsEditor : PropertyEditor
{
    /// <summary>
    /// Reads the current value of every selected object, so the editor can tell a shared value from
    /// a mixed one.
    /// </summary>
    private Func<IReadOnlyList<Insets>> _read;
    private Action<Insets> _write;

    private Insets _value;
    private bool? _linked;

    public InsetsEditor(string label, Func<IReadOnlyList<Insets>> read, Action<Insets> write)
        : base(label)
    {
        _read = read;
        _write = write;
    }

    /// <summary>
    /// Each side setter copies the whole value, changes one side and writes all four, so the other
    /// sides keep their shared values.
    /// </summary>
    public double? Left { get => IsMixed ? null : _value.Left;
        set { if (value is double v) Write(_value with { Left = v }); } }

    public double? Top { get => IsMixed ? null : _value.Top;
        set { if (value is double v) Write(_value with { Top = v }); } }

    public double? Right { get => IsMixed ? null : _value.Right;
        set { if (value is double v) Write(_value with { Right = v }); } }

    public double? Bottom { get => IsMixed ? null : _value.Bottom;
        set { if (value is double v) Write(_value with { Bottom = v }); } }

    /// <summary>The four sides as one Thickness, for bindings that take a whole box.</summary>
    public Thickness Box
    {
        // Unlike the side properties, this ignores IsMixed and shows the last common value even
        // while the selection is mixed.
        get => new(_value.Left, _value.Top, _value.Right, _value.Bottom);
        set => Write(new Insets(value.Left, value.Top, value.Right, value.Bottom));
    }

    /// <summary>One value on all four sides; null while the selection is mixed or the
    /// sides differ.</summary>
    public double? Uniform
    {
        // (4,4,4,4) gives 4, and (4,4,8,4) gives null, so a uniform field only shows a number when
        // all four sides agree.
        get => !IsMixed && _value.Left == _value.Top && _value.Top == _value.Right
            && _value.Right == _value.Bottom ? _value.Left : null;
        set { if (value is double v) Write(Insets.Uniform(v)); }
    }

    /// <summary>The linked toggle's state; kept in the editor only, not written to the model.</summary>
    public bool Linked
    {
        set => _linked = value;
    }

    public IReadOnlyList<Chip> Presets => PresetSets.Spacing;

    private void Write(Insets v)
    {
        // An unchanged value is skipped only when the selection agrees. While it is mixed, writing
        // the same value still applies it to every selected object.
        if (v == _value && !IsMixed)
            return;

        _write(v);
        // Re-reads the model afterwards, so the fields show what was actually stored.
        Refresh();
    }

    protected override void RefreshValue()
    {
        var (value, mixed) = Common(_read());

        IsMixed = mixed;
        _value = value;

        // All six views depend on _value and IsMixed, so each one is notified.
        OnPropertyChanged(nameof(Left));
        OnPropertyChanged(nameof(Top));
        OnPropertyChanged(nameof(Right));
        OnPropertyChanged(nameof(Bottom));
        OnPropertyChanged(nameof(Box));
        OnPropertyChanged(nameof(Uniform));
    }
}
