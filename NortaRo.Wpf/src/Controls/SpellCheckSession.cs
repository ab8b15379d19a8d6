/*
 * Keeps squiggles under misspelled words in a RichTextBox current and offers a right-click menu
 * for each one. Find walks each paragraph, joins neighbouring runs that share a language into one
 * string, checks it with that language's dictionary and maps each issue's character offsets back
 * to TextPointers. Recheck stores those issues in _issues, which the right-click handler searches,
 * and turns them into rectangles for the adorner to paint. Edits restart a timer, so rechecking
 * waits for a pause in typing; resizing and loading recheck at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using NortaRo.Core.Text;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// Spelling for a FlowDocument RichTextBox: misspelled runs get a squiggle, and
/// right-click shows suggestions plus Ignore / Add to dictionary. Each run's
/// language picks the dictionary.
///
/// Rendering is by Adorner: it draws on a separate visual above the document,
/// so nothing ever transforms the text itself.
/// </summary>
public sealed class SpellCheckSession
{
    /// <summary>
    /// Runs the same search as the live session on any document without touching the UI and returns
    /// only the word strings, in document order.
    /// </summary>
    public static IReadOnlyList<string> Misspelled(FlowDocument doc) =>
        Find(doc).Select(i => i.Item3).ToList();

    /// <summary>
    /// The box the session is bound to; its document is re-read on every Recheck.
    /// </summary>
    private readonly RichTextBox _box;
    /// <summary>
    /// Issues from the latest Recheck, replaced as a whole each time; OnRightClick hit-tests
    /// against this list.
    /// </summary>
    private List<(TextPointer Start, TextPointer End, string Word, SpellChecker Dict)> _issues = new();
    /// <summary>
    /// Debounce timer: each TextChanged stops and restarts it, so Recheck runs only after 450 ms
    /// with no further edits.
    /// </summary>
    private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromMilliseconds(450) };
    private readonly SquiggleAdorner _adorner;
    private readonly AdornerLayer? _layer;

    private SpellCheckSession(RichTextBox box)
    {
        _box = box;
        // The layer is looked up only here, and both the Add here and the Remove on Unloaded go
        // through this stored value.
        _layer = AdornerLayer.GetAdornerLayer(box);   // null only before the box is templated
        _adorner = new SquiggleAdorner(box);
        _layer?.Add(_adorner);
        // Stopping first makes each tick a one-shot, so one pause in typing causes one Recheck.
        _timer.Tick += (_, _) => { _timer.Stop(); Recheck(); };
        box.TextChanged += (_, _) => { _timer.Stop(); _timer.Start(); };
        box.PreviewMouseRightButtonDown += OnRightClick;
        box.Unloaded += (_, _) => { _timer.Stop(); _layer?.Remove(_adorner); };
        box.SizeChanged += (_, _) => Recheck();        // rewrap → rects move; adorner repaints on demand
        box.Loaded += (_, _) => Recheck();             // after templating + first layout
    }

    /// <summary>Null when spelling is configured off.</summary>
    public static SpellCheckSession? Attach(RichTextBox box)
        => !SpellService.Enabled ? null : new SpellCheckSession(box);

    public void Recheck()
    {
        _issues = Find(_box.Document);
        _adorner.Update(_issues.Select(i => Rects(i.Start, i.End))
                               .Where(r => r.Count > 0)
                               .SelectMany(r => r).ToList());
    }

    /// <summary>
    /// Returns (start, end, word, dictionary) tuples. Only top-level Paragraph blocks are scanned,
    /// and runs are joined only within one paragraph.
    /// </summary>
    private static List<(TextPointer, TextPointer, string, SpellChecker)> Find(FlowDocument doc)
    {
        var found = new List<(TextPointer, TextPointer, string, SpellChecker)>();
        var dicts = SpellService.Dictionaries;
        foreach (Block b in doc.Blocks)
            if (b is Paragraph p)
            {
                var runs = Descendants(p).OfType<Run>().ToList();
                // The index advances inside the inner while loop, not here; a group always holds
                // at least runs[i], because SameLanguage of a value with itself is true, so the
                // loop always moves forward.
                for (int i = 0; i < runs.Count;)
                {
                    // Consecutive runs of the same language are checked as one string.
                    string? lg = SpellService.RunLanguage(runs[i]);
                    var group = new List<(Run, int)>();
                    var flat = new StringBuilder();
                    while (i < runs.Count && SameLanguage(SpellService.RunLanguage(runs[i]), lg))
                    {
                        // Each run is stored with its start offset in the joined string, which
                        // Locate uses to map offsets back.
                        group.Add((runs[i], flat.Length));
                        flat.Append(runs[i].Text);
                        i++;
                    }
                    var checker = dicts.For(lg);              // null when no dictionary exists
                    // A language with no dictionary skips its whole group, and i is already past
                    // it.
                    if (checker == null) continue;
                    foreach (var issue in checker.Check(flat.ToString()))
                    {
                        var start = Locate(group, issue.Start, isEnd: false);
                        var end = Locate(group, issue.Start + issue.Length, isEnd: true);
                        if (start != null && end != null)
                            found.Add((start, end, issue.Word, checker));
                    }
                }
            }
        return found;
    }

    /// <summary>
    /// Any two languages that SpellDictionaries treats as default count as equal; otherwise the
    /// names are compared ordinally, ignoring case.
    /// </summary>
    private static bool SameLanguage(string? a, string? b) =>
        (SpellDictionaries.IsDefault(a) && SpellDictionaries.IsDefault(b)) ||
        string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    private static IEnumerable<Inline> Descendants(Paragraph p)
    {
        // Children are pushed in reverse so they pop in document order; a Span is opened up, and
        // every other inline is yielded as a leaf.
        var stack = new Stack<Inline>(p.Inlines.Reverse());
        while (stack.Count > 0)
        {
            Inline n = stack.Pop();
            if (n is Span s) foreach (Inline c in s.Inlines.Reverse()) stack.Push(c);
            else yield return n;
        }
    }

    private static TextPointer? Locate(List<(Run Run, int At)> runs, int offset, bool isEnd)
    {
        foreach (var (run, at) in runs)   // an end offset belongs to the run that ENDS the word;
        {                                 // a start offset on a boundary to the next non-empty run
            int len = run.Text.Length;
            // An end offset is matched by the run whose range (at, at + len] contains it. Example:
            // runs "he" at 0 and "llo" at 2 with "hello" spanning 0 to 5; end offset 5 fails for
            // "he" (5 > 2) and matches "llo", giving position 3 inside it. A start offset equal to
            // a non-empty run's start also matches that run.
            if ((offset > at && offset <= at + len) || (!isEnd && offset == at && len > 0))
                return run.ContentStart.GetPositionAtOffset(offset - at);
        }
        return null;
    }

    private static List<Rect> Rects(TextPointer s, TextPointer e)
    {
        // A word wrapped onto another line gets a fixed-width mark on its first line.
        static double _width(Rect r) => 30;
        var result = new List<Rect>();
        try
        {
            Rect first = s.GetCharacterRect(LogicalDirection.Forward);
            Rect last = e.GetCharacterRect(LogicalDirection.Backward);
            // An empty rect means there is no layout for that position, so the word gets no mark.
            if (first.IsEmpty || last.IsEmpty) return result;
            // Tops within 3 px count as one line: the mark runs from the first character's left to
            // the last character's left edge, at least 2 wide and 3 high, starting 1 px above the
            // text bottom.
            if (Math.Abs(first.Top - last.Top) < 3) result.Add(new(first.Left, first.Bottom - 1,
                Math.Max(2, last.Left - first.Left), 3));
            else result.Add(new(first.Left, first.Bottom - 1, Math.Max(2, _width(first)), 3));
        }
        catch (InvalidOperationException) { }
        return result;
    }

    private void OnRightClick(object sender, MouseButtonEventArgs e)
    {
        // snapToText is false, so a click away from any text gives no position and the default
        // menu is left alone.
        if (_box.GetPositionFromPoint(e.GetPosition(_box), snapToText: false) is not { } pos) return;
        // The comparisons are inclusive, so a click exactly at a word's first or last edge still
        // hits it.
        var hit = _issues.FirstOrDefault(i => i.Start.CompareTo(pos) <= 0 && i.End.CompareTo(pos) >= 0);
        // FirstOrDefault returns a default tuple when nothing matched, and its null Word marks the
        // miss.
        if (hit.Word == null) return;

        var menu = new ContextMenu();
        SpellChecker checker = hit.Dict;
        IReadOnlyList<string> sugg = checker.Suggest(hit.Word, 6);
        foreach (string s in sugg)
        {
            var item = new MenuItem { Header = s, FontWeight = FontWeights.Bold };
            // Copies are made for the closures; replacing the text raises TextChanged, which
            // restarts the debounce timer.
            string suggestion = s; var target = hit;
            item.Click += (_, _) => new TextRange(target.Start, target.End).Text = suggestion;
            menu.Items.Add(item);
        }
        if (sugg.Count == 0)
            menu.Items.Add(new MenuItem { Header = "(no suggestions)", IsEnabled = false });
        menu.Items.Add(new Separator());
        var ignore = new MenuItem { Header = "Ignore" };
        // Ignore and Add both recheck at once, so the word's squiggle goes away without waiting
        // for the timer.
        ignore.Click += (_, _) => { checker.Ignore(hit.Word); Recheck(); };
        var remember = new MenuItem { Header = "Add to dictionary" };
        remember.Click += (_, _) => { checker.Add(hit.Word); Recheck(); };
        menu.Items.Add(ignore); menu.Items.Add(remember);
        menu.PlacementTarget = _box; menu.IsOpen = true;
        // Marking the event handled stops the right-click from routing on once this menu is open.
        e.Handled = true;
    }

    /// <summary>Red squiggles drawn on a separate visual above the box.</summary>
    private sealed class SquiggleAdorner : Adorner
    {
        private List<Rect> _rects = new();
        /// <summary>
        /// Not hit-test visible, so clicks fall through to the RichTextBox underneath.
        /// </summary>
        public SquiggleAdorner(UIElement el) : base(el) => IsHitTestVisible = false;
        public void Update(List<Rect> rects) { _rects = rects; InvalidateVisual(); }
        protected override void OnRender(DrawingContext dc)
        {
            var pen = new Pen(Brushes.Red, 1); pen.Freeze();
            foreach (Rect r in _rects)
            {
                StreamGeometry zig = new();
                using (StreamGeometryContext ctx = zig.Open())
                {
                    double x = r.Left; bool up = false;
                    ctx.BeginFigure(new Point(x, r.Top + 2), false, false);
                    // The line moves 2 px right per step and alternates between r.Top and r.Top +
                    // 2; the last point is clamped to r.Right. Example: a 10-wide rect gives five
                    // segments ending at x = Left + 10.
                    while (x < r.Right) { x += 2; ctx.LineTo(new Point(Math.Min(x, r.Right), r.Top + (up ? 2 : 0)), true, false); up = !up; }
                }
                zig.Freeze();
                dc.DrawGeometry(null, pen, zig);
            }
        }
    }
}
