using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// Numeric entry that follows what the rest of the app does.
///
/// Values here are plain <c>double</c>s on a scale of our own (percent, seconds,
/// codepoints). Text reformats when the control loses focus or on Enter,
/// not on every keystroke.
///
/// An empty <see cref="Value"/> with <see cref="IsMixed"/> set draws "—", which is
/// how the inspector shows a value that differs across a multi-selection.
/// </summary>
public class NumberBox : TextBox
{
    /// <summary>
    /// Null means no value. Every change rewrites the text unless the user is editing it.
    /// </summary>
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(nameof(Value), typeof(double?), typeof(NumberBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, _) => ((NumberBox)d).SyncText()));

    public static readonly DependencyProperty StepProperty =
        DependencyProperty.Register(nameof(Step), typeof(double), typeof(NumberBox), new PropertyMetadata(1d));

    /// <summary>
    /// NaN means no lower bound; Clamp skips a NaN bound.
    /// </summary>
    public static readonly DependencyProperty MinimumProperty =
        DependencyProperty.Register(nameof(Minimum), typeof(double), typeof(NumberBox), new PropertyMetadata(double.NaN));

    /// <summary>
    /// NaN means no upper bound, as with Minimum.
    /// </summary>
    public static readonly DependencyProperty MaximumProperty =
        DependencyProperty.Register(nameof(Maximum), typeof(double), typeof(NumberBox), new PropertyMetadata(double.NaN));

    public static readonly DependencyProperty DecimalsProperty =
        DependencyProperty.Register(nameof(Decimals), typeof(int), typeof(NumberBox),
            new PropertyMetadata(2, (d, _) => ((NumberBox)d).SyncText()));

    public static readonly DependencyProperty IsMixedProperty =
        DependencyProperty.Register(nameof(IsMixed), typeof(bool), typeof(NumberBox),
            new PropertyMetadata(false, (d, _) => ((NumberBox)d).SyncText()));

    public NumberBox()
    {
        HorizontalContentAlignment = HorizontalAlignment.Left;
        // Runs once so the initial text agrees with Value and IsMixed from the start.
        SyncText();
    }

    public double? Value { get => (double?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    public double Step { get => (double)GetValue(StepProperty); set => SetValue(StepProperty, value); }
    public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
    public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
    public int Decimals { get => (int)GetValue(DecimalsProperty); set => SetValue(DecimalsProperty, value); }
    public bool IsMixed { get => (bool)GetValue(IsMixedProperty); set => SetValue(IsMixedProperty, value); }

    private bool _updatingText;

    // WPF never updates a bound TextBox's Text while the user is editing it, so
    // SyncText must not either — at least for the edit in progress.
    private void SyncText()
    {
        if (IsKeyboardFocused && !_updatingText) return;
        _updatingText = true;
        Text = IsMixed && Value is null ? "—" : Format(Value);
        _updatingText = false;
    }

    /// <summary>
    /// Rounds to Decimals, then "0.##########" drops trailing zeros. With Decimals 2, 1.23456 shows
    /// "1.23" and 2.50 shows "2.5".
    /// </summary>
    private string Format(double? v) => v is null
        ? string.Empty
        : Math.Round(v.Value, Decimals).ToString("0." + new string('#', 10), CultureInfo.CurrentCulture);

    // --- Parsing -------------------------------------------------------------

    /// <summary>
    /// Reads <paramref name="text"/> as a number; failing that, as arithmetic.
    ///
    /// <c>100px</c> and <c>50+20</c> both parse.
    /// </summary>
    public static double? Parse(string? text)
    {
        // The expression parser runs first and handles units and the culture's separator. A
        // keyword gives null here and falls through to the checks below, which also reject it.
        if (NumberExpression.TryNumber(text) is double n) return n;
        // Strips trailing unit characters in any order, so "100px" becomes "100" and "2s" becomes
        // "2".
        var s = (text ?? string.Empty).Trim().TrimEnd('%', 'x', 'p', 's', '°').Trim();
        if (s.Length == 0) return null;
        // The current culture is tried before the invariant one, so its own separator wins when
        // both could read the text.
        if (double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out var v)) return v;
        if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) return v;

        // Last resort for plain arithmetic the expression parser rejected.
        if (s.All(c => char.IsDigit(c) || "+-*/(). ".Contains(c)))
        {
            try
            {
                var r = Convert.ToDouble(new DataTable { Locale = CultureInfo.InvariantCulture }
                    .Compute(s, null), CultureInfo.InvariantCulture);
                // Infinity and NaN count as no value.
                return double.IsFinite(r) ? r : null;
            }
            catch (Exception e) when (e is EvaluateException or SyntaxErrorException
                or InvalidCastException or FormatException or OverflowException or DivideByZeroException)
            {
                return null;
            }
        }
        return null;
    }

    private double Clamp(double v)
    {
        // Minimum is applied before Maximum, so if Minimum exceeds Maximum the result is Maximum.
        if (!double.IsNaN(Minimum)) v = Math.Max(Minimum, v);
        if (!double.IsNaN(Maximum)) v = Math.Min(Maximum, v);
        return v;
    }

    public void Commit()
    {
        if (_updatingText) return; // we are the thing that set Text
        var parsed = Parse(Text);
        if (parsed is null)
        {
            // Unparseable: snap back rather than leave a stale value in the box.
            SyncTextForce();
            return;
        }
        // Stores two more digits than are shown. With Decimals 2, 1.23456 is stored as 1.2346 and
        // shown as 1.23.
        var v = Math.Round(Clamp(parsed.Value), Math.Max(Decimals, 0) + 2);
        // A mixed field always writes, even when the value is unchanged. SetCurrentValue leaves
        // the binding in place.
        if (Value != v || IsMixed) SetCurrentValue(ValueProperty, v);
        SyncTextForce();
    }

    // SyncText declines while focused, so a commit has to force the reformat.
    private void SyncTextForce()
    {
        _updatingText = true;
        Text = IsMixed && Value is null ? "—" : Format(Value);
        _updatingText = false;
    }

    // --- Keys ----------------------------------------------------------------

    private void StepBy(int direction)
    {
        // Steps from the typed but uncommitted text first, then from Value, then from 0 for an
        // empty or mixed field.
        var cur = Parse(Text) ?? Value ?? 0;
        // Shift takes ten steps at once: Step 1 from 5 gives 15.
        var step = Step * (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) ? 10 : 1);
        SetCurrentValue(ValueProperty, Math.Round(Clamp(cur + direction * step), Math.Max(Decimals, 0) + 2));
        SyncTextForce();
        // Selecting everything lets the next keystroke replace the stepped value.
        SelectAll();
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Key.Enter:
                Commit();
                SelectAll();
                // Handled, so the key goes no further than this box.
                e.Handled = true;
                break;
            case Key.Escape:
                // Escape drops the edit and shows Value again; typing never changed Value.
                SyncTextForce();
                SelectAll();
                e.Handled = true;
                break;
            case Key.Up:
                StepBy(+1);
                e.Handled = true;
                break;
            case Key.Down:
                StepBy(-1);
                e.Handled = true;
                break;
        }
        // Base still runs for every key, handled or not.
        base.OnPreviewKeyDown(e);
    }

    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
        // An unfocused box lets the wheel through, so scrolling a panel over it still scrolls the
        // panel.
        if (IsKeyboardFocused)
        {
            // Only the sign of Delta counts: one step per wheel event, whatever its size.
            StepBy(e.Delta > 0 ? +1 : -1);
            e.Handled = true;
            return;
        }
        base.OnMouseWheel(e);
    }

    // Taking focus selects all.
    protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        base.OnGotKeyboardFocus(e);
        // SyncText declines while focused; when a mixed control takes focus it
        // must first let go of the "—", or selecting it wholesale and typing
        // appends to it.
        if (IsMixed && Value is null) Text = string.Empty;
        // Deferred until current input is handled, so the click that gave focus doesn't turn the
        // selection into a caret.
        Dispatcher.BeginInvoke(new Action(SelectAll));
    }

    protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        base.OnLostKeyboardFocus(e);
        // Leaving the field commits, just as Enter does.
        Commit();
    }
}
