/*
 * Finds, reads and switches the date, footer and slide-number boxes on slides. Find matches boxes
 * on a slide in one of two ways: by placeholder index checked against the slide's layout, or, for
 * text boxes that are not placeholders, by one of three fixed names. Read turns those matches into
 * checkbox settings. Apply turns settings back into a single undoable composite command that flips
 * Hidden flags, rewrites text and hides or shows zones, then calls AddBoxes to insert any box that
 * is switched on but absent.
 */
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Templates;

/// <summary>
/// PowerPoint Date, Footer and Slide Number placeholders. Where the layout
/// doesn't supply them they are authored as named TextBoxes, found again by
/// name. Each box's Hidden flag decides whether it prints.
/// </summary>
public static class HeaderFooter
{
    /// <summary>
    /// Find matches these names exactly and MakeBox assigns them, so changing one stops boxes made
    /// under the old name from being found again.
    /// </summary>
    public const string DateName = "Date Placeholder";
    public const string FooterName = "Footer Placeholder";
    public const string NumberName = "Slide Number Placeholder";
    public const string ZoneName = "Header and Footer";

    // Field tokens, so the deck carries "today" and "the slide's position"
    // rather than a value we baked.
    public static string AutoDateText => "%DateTime.Date%";
    public static string NumberText => "%Project.SlideNumber%";

    /// <summary>
    /// Any kind other than Date or Footer maps to the slide-number name.
    /// </summary>
    static string NameOf(PlaceholderKind k) => k switch
    {
        PlaceholderKind.Date => DateName,
        PlaceholderKind.Footer => FooterName,
        _ => NumberName,
    };

    /// <summary>
    /// Apply walks the kinds in this order, so missing boxes are queued and created in this order
    /// too.
    /// </summary>
    static readonly PlaceholderKind[] s_kinds =
        { PlaceholderKind.Date, PlaceholderKind.Footer, PlaceholderKind.SlideNumber };

    /// <summary>One node per header/footer placeholder, with the zone that wraps
    /// it, if any. Matched by placeholder type or by name.</summary>
    public static IReadOnlyList<(PlaceholderKind Kind, SlideObject Node, ContainerObject? Zone)> Find(
        Project project, Slide slide)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(slide);
        // The layout may be null, in which case only the name match below can succeed.
        var layout = project.FindLayout(slide.LayoutId);
        // Flattened list of every base-layer object, nested ones included, reused for matching and
        // for the parent lookup.
        var all = slide.BaseLayer.Objects.SelectMany(o => o.SelfAndDescendants()).ToList();
        var found = new List<(PlaceholderKind, SlideObject, ContainerObject?)>();
        foreach (var n in all)
        {
            PlaceholderKind? kind = null;
            // A placeholder counts only if its layout placeholder is a footer kind; a placeholder
            // node never reaches the name match, because that branch requires a null index.
            if (n.PlaceholderIdx is { } ph && layout?.FindPlaceholder(ph) is { } layoutPh
                                           && LayoutTools.IsFooterKind(layoutPh.Kind))
                kind = layoutPh.Kind;
            else if (n is TextBoxObject && n.PlaceholderIdx == null)
                kind = n.Name switch
                {
                    DateName => PlaceholderKind.Date,
                    FooterName => PlaceholderKind.Footer,
                    NumberName => PlaceholderKind.SlideNumber,
                    _ => null,
                };
            if (kind is not { } k) continue;
            // Only the direct parent is found, by scanning every container for the node among its
            // immediate children.
            var zone = all.OfType<ContainerObject>().FirstOrDefault(c => c.Children.Contains(n));
            found.Add((k, n, zone));
        }
        return found;
    }

    /// <summary>What the checkboxes should show. A kind counts as on if any of
    /// its boxes prints; the text of the first one is what the editor sees.</summary>
    public static HeaderFooterSettings Read(Project project, Slide slide)
    {
        var nodes = Find(project, slide);
        // A kind is on if some box of it is visible and not inside a hidden zone; a visible footer
        // box in a hidden zone counts as off.
        bool On(PlaceholderKind k) => nodes.Any(n => n.Kind == k && !n.Node.Hidden
                                                     && (n.Zone is not { Hidden: true }));
        // When no box has the kind, FirstOrDefault yields a default tuple whose Node is null, so
        // the text becomes "".
        string Text(PlaceholderKind k) => nodes.FirstOrDefault(n => n.Kind == k).Node?.Text?.PlainText ?? "";
        var date = Text(PlaceholderKind.Date);
        // Empty text, the auto token and the literal "Date" all count as not fixed; for example
        // "%DateTime.Date%" gives DateFixed false and FixedDate "".
        var fixedDate = date.Length > 0 && date != AutoDateText && date != "Date";
        var footer = Text(PlaceholderKind.Footer);
        return new HeaderFooterSettings(
            Date: On(PlaceholderKind.Date),
            DateFixed: fixedDate,
            FixedDate: fixedDate ? date : "",
            SlideNumber: On(PlaceholderKind.SlideNumber),
            Footer: On(PlaceholderKind.Footer),
            FooterText: footer == "Footer" ? "" : footer,
            HideOnTitleSlide: false);
    }

    public static bool IsTitleSlide(Project project, Slide slide)
        => project.FindLayout(slide.LayoutId)?.Role == LayoutRole.Title;

    /// <summary>Turn the boxes on or off per slide. Off is the box's Hidden
    /// flag - the box and the zone stay in the model, so turning it back on
    /// restores the text exactly. Boxes that are switched on but don't exist
    /// yet are created.</summary>
    public static IModelCommand Apply(Project project, IEnumerable<Slide> slides, HeaderFooterSettings settings)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(settings);
        var changes = new List<IModelCommand>();
        foreach (var slide in slides)
        {
            // On a title slide with HideOnTitleSlide set, every kind is treated as off.
            var titleOff = settings.HideOnTitleSlide && IsTitleSlide(project, slide);
            var nodes = Find(project, slide);
            var missing = new List<(PlaceholderKind, string)>();
            foreach (var kind in s_kinds)
            {
                var on = !titleOff && (kind switch
                {
                    PlaceholderKind.Date => settings.Date,
                    PlaceholderKind.Footer => settings.Footer,
                    _ => settings.SlideNumber,
                });
                var text = TextFor(kind, settings);
                var boxes = nodes.Where(n => n.Kind == kind).ToList();
                // With no existing box, a kind is queued for creation only when on; an off kind
                // without a box produces no command.
                if (boxes.Count == 0)
                {
                    if (on) missing.Add((kind, text));
                    continue;
                }
                foreach (var (_, node, _) in boxes)
                {
                    // A Hidden command is added for every matched box, even when the flag already
                    // has that value.
                    changes.Add(Set(node, nameof(SlideObject.Hidden), () => node.Hidden, v => node.Hidden = v, !on));
                    // Text is rewritten only when switching on and different, so switching off
                    // keeps the text for later.
                    if (on && node.Text?.PlainText != text)
                    {
                        // A box with no text starts from empty 14-point rich text before the plain
                        // text is applied.
                        var rich = (node.Text ?? RichText.FromPlain("", 14)).WithPlainText(text);
                        changes.Add(Set(node, nameof(SlideObject.Text), () => node.Text, v => node.Text = v, rich));
                    }
                }
            }

            // A zone that holds only these boxes, all off, is left off too; the authored
            // Header/Footer zone stays on when boxes are about to be added to it.
            foreach (var zone in nodes.Where(n => n.Zone != null).Select(n => n.Zone!).Distinct()
                         .Where(z => z.Children.All(c => nodes.Any(n => n.Node == c))))
            {
                var anyOn = !titleOff && nodes.Where(n => n.Zone == zone)
                    .Any(n => n.Kind switch { PlaceholderKind.Date => settings.Date,
                        PlaceholderKind.Footer => settings.Footer, _ => settings.SlideNumber });
                // AddBoxes inserts into the zone with this name, so it must stay visible to show
                // the new boxes.
                if (zone.Name == ZoneName && missing.Count > 0) anyOn = true;
                changes.Add(Set(zone, nameof(SlideObject.Hidden), () => zone.Hidden, v => zone.Hidden = v, !anyOn));
            }
            if (missing.Count > 0) changes.AddRange(AddBoxes(project, slide, nodes, missing));
        }
        // All changes for all slides go into one command, so a single undo reverts the whole
        // operation.
        return new CompositeCommand(ZoneName, changes);
    }

    /// <summary>
    /// A fixed date is used only when DateFixed is set and FixedDate is not blank; otherwise the
    /// date field token is used.
    /// </summary>
    static string TextFor(PlaceholderKind kind, HeaderFooterSettings s) => kind switch
    {
        PlaceholderKind.Date => s.DateFixed && !string.IsNullOrWhiteSpace(s.FixedDate) ? s.FixedDate : AutoDateText,
        PlaceholderKind.Footer => s.FooterText ?? "",
        _ => NumberText,
    };

    static IModelCommand Set<T>(object owner, string name, Func<T> get, Action<T> set, T value)
    {
        T old = default!;
        // The old value is captured when the command runs rather than when it is built, so undo
        // restores whatever was there at execution.
        return new DelegateCommand("Set " + name, () => { old = get(); set(value); }, () => set(old));
    }

    static IEnumerable<IModelCommand> AddBoxes(
        Project project, Slide slide,
        IReadOnlyList<(PlaceholderKind Kind, SlideObject Node, ContainerObject? Zone)> nodes,
        List<(PlaceholderKind Kind, string Text)> missing)
    {
        var width0 = project.SlideWidth;
        var height0 = project.SlideHeight;
        TextBoxObject MakeBox((PlaceholderKind kind, string text) m)
        {
            var kind = m.kind;
            // For a slide 960 wide, Date is at 48 with width min(240, 211.2) = 211.2, Footer is at
            // 259.2 with width 441.6, and Number has width 144 at 960 - 48 - 144 = 768.
            var (left0, w0) = kind switch
            {
                PlaceholderKind.Date => (48.0, Math.Min(240.0, width0 * 0.22)),
                PlaceholderKind.Footer => (width0 * 0.27, width0 * 0.46),
                _ => (width0 - 48 - Math.Min(160.0, width0 * 0.15), Math.Min(160.0, width0 * 0.15)),
            };
            var align = kind switch
            {
                PlaceholderKind.Footer => TextAlign.Center,
                PlaceholderKind.SlideNumber => TextAlign.Right,
                _ => TextAlign.Left,
            };
            // Every box sits 56 above the bottom edge, for example Y = 484 on a slide 540 high.
            return new TextBoxObject
            {
                Name = NameOf(kind),
                X = left0, Y = height0 - 56,
                Width = w0, Height = 32,
                TextStyleId = "caption",
                Text = RichText.FromPlain(m.text, 14, color: "@muted", align: align),
            };
        }

        var root = slide.ResponsiveRoot;
        // Without a responsive root, boxes go straight into the base layer at the absolute
        // positions computed above.
        if (root is null)
        {
            foreach (var m in missing)
                yield return new InsertItemCommand<SlideObject>(
                    slide.BaseLayer.Objects, MakeBox(m), description: ZoneName);
            yield break;
        }

        // An existing zone is reused only if one of the found boxes already sits in a zone with
        // this name.
        var zone = nodes.Select(n => n.Zone).FirstOrDefault(z => z?.Name == ZoneName);
        var placeholders = missing.Select(MakeBox).ToList();
        foreach (var b in placeholders)
        {
            b.WidthMode = SizeMode.Fill;
            b.HeightMode = SizeMode.Hug;
            // The footer takes three grow shares and the other boxes one each, so the footer gets
            // most of the row's spare width.
            b.Grow = b.Name == FooterName ? 3 : 1;
        }
        // A new zone gets its children sorted Date, Footer, Number and is inserted with them as
        // one command.
        if (zone is null)
        {
            zone = new ContainerObject
            {
                Name = ZoneName, Direction = LayoutDirection.Row,
                WidthMode = SizeMode.Fill, HeightMode = SizeMode.Hug,
                Width = 100, Height = 0, AlignItems = AlignItems.Center,
            };
            foreach (var b in placeholders.OrderBy(b => Order(b.Name))) zone.Children.Add(b);
            yield return new InsertItemCommand<SlideObject>(
                root.Children, zone, description: ZoneName);
            yield break;
        }
        // In an existing zone, new boxes are appended at the end in the order of s_kinds, not
        // placed among the current children.
        foreach (var b in placeholders)
            yield return new InsertItemCommand<SlideObject>(zone.Children, b, description: ZoneName);
    }

    /// <summary>
    /// Any name other than the date or footer name sorts last.
    /// </summary>
    static int Order(string name) => name switch { DateName => 0, FooterName => 1, _ => 2 };
}
