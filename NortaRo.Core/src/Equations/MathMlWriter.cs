/*
 * Turns a MathNode tree into a MathML fragment string. Write opens one math element carrying the
 * display mode and an optional aria-label, then Node recurses through the tree, dispatching on
 * node type to small emitters for scripts, matrices, accents and styles. Group applies the rule
 * that a base, script or fraction part is a single element, and the display flag is carried down
 * so Scripts can choose under-over layout. Styled uses PlainText and Collect to decide whether a
 * run can become Unicode glyphs through LatexSymbols.ToStyled. FromLatex chains LatexParser.Parse
 * into Write.
 */
using System.Xml;

namespace NortaRo.Core.Equations;

/// <summary>
/// Serialises the node tree to MathML Core. Screen readers walk MathML natively.
/// </summary>
public static class MathMlWriter
{
    private const string Namespace = "http://www.w3.org/1998/Math/MathML";

    public static string Write(MathNode root, bool display, string? ariaLabel = null)
    {
        var sb = new System.Text.StringBuilder();
        // Fragment conformance with no XML declaration yields just the math element. Closing the
        // using block disposes the writer, which flushes its buffered output into sb before sb is
        // read.
        using (var w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true,
            ConformanceLevel = ConformanceLevel.Fragment }))
        {
            w.WriteStartElement("math", Namespace);
            w.WriteAttributeString("display", display ? "block" : "inline");
            // A null or empty label adds no attribute.
            if (!string.IsNullOrEmpty(ariaLabel))
                w.WriteAttributeString("aria-label", ariaLabel);
            Node(w, root, display);
            w.WriteEndElement();
        }
        return sb.ToString();
    }

    /// <summary>
    /// Parses the LaTeX and writes the parse result's root with the same display mode and label.
    /// </summary>
    public static string FromLatex(string latex, bool display, string? ariaLabel = null)
        => Write(LatexParser.Parse(latex).Root, display, ariaLabel);

    private static void Node(XmlWriter w, MathNode n, bool display)
    {
        // A node type with no case here writes nothing.
        switch (n)
        {
            // A one-item row is emitted as that item alone, while an empty or longer row gets an
            // mrow.
            case MathRow r:
                // A row with one element does not gain a wrapper.
                Items(w, r.Items, display, wrap: r.Items.Count != 1);
                break;
            case MathIdentifier i: w.WriteElementString("mi", i.Text); break;
            case MathNumber num: w.WriteElementString("mn", num.Text); break;
            case MathOperator op: Operator(w, op.Text, op.Kind); break;
            case MathFunction fn: w.WriteElementString("mi", fn.Name); break;
            case MathText t: w.WriteElementString("mtext", t.Text); break;
            case MathSpace sp:
                w.WriteStartElement("mspace");
                w.WriteAttributeString("width", LatexParser.Invariant(sp.Em) + "em");
                w.WriteEndElement();
                break;
            case MathFraction f:
                // A binomial is a fraction with the bar suppressed and is always fenced.
                if (!f.HasBar)
                {
                    // The parentheses sit in one mrow with the mfrac, so fence, fraction and fence
                    // count as a single element wherever a parent allows only one.
                    w.WriteStartElement("mrow");
                    Fence(w, "(", true);
                }
                w.WriteStartElement("mfrac");
                // A line thickness of 0 hides the bar. Numerator then denominator is the child
                // order mfrac requires.
                if (!f.HasBar)
                    w.WriteAttributeString("linethickness", "0");
                Group(w, f.Numerator, display);
                Group(w, f.Denominator, display);
                w.WriteEndElement();
                if (!f.HasBar)
                {
                    Fence(w, ")", true);
                    w.WriteEndElement();
                }
                break;
            case MathRoot r:
                // With no index this is a square root; mroot takes the body first and the index
                // second.
                w.WriteStartElement(r.Index is null ? "msqrt" : "mroot");
                Group(w, r.Body, display);
                if (r.Index is not null)
                    Group(w, r.Index, display);
                w.WriteEndElement();
                break;
            case MathScripts sc:
                Scripts(w, sc, display);
                break;
            case MathDelimited del:
                w.WriteStartElement("mrow");
                // An empty Open or Close string omits that fence, leaving a one-sided group.
                if (del.Open.Length > 0) Fence(w, del.Open, stretchy: true);
                Group(w, del.Body, display);
                if (del.Close.Length > 0) Fence(w, del.Close, stretchy: true);
                w.WriteEndElement();
                break;
            case MathMatrix m:
                Matrix(w, m, display);
                break;
            case MathAccent a:
                Accent(w, a, display);
                break;
            case MathStyled s:
                Styled(w, s, display);
                break;
        }
    }

    /// <summary>
    /// Writes each item in order, inside one mrow when wrap is set.
    /// </summary>
    private static void Items(XmlWriter w, System.Collections.Generic.IReadOnlyList<MathNode> items,
        bool display, bool wrap)
    {
        if (wrap) w.WriteStartElement("mrow");
        foreach (MathNode item in items) Node(w, item, display);
        if (wrap) w.WriteEndElement();
    }

    // A base or script may take only one element, so a multi-element group is wrapped in an
    // mrow and a single-element one is emitted bare.
    private static void Group(XmlWriter w, MathNode n, bool display)
    {
        // A one-item row unwraps to its item; any other row, even an empty one, gets an mrow, and
        // a node that is not a row is written directly.
        if (n is MathRow { Items.Count: 1 } r)
        {
            Node(w, r.Items[0], display);
            return;
        }
        if (n is MathRow row)
        {
            Items(w, row.Items, display, wrap: true);
            return;
        }
        Node(w, n, display);
    }

    private static void Operator(XmlWriter w, string text, MathOperatorKind kind)
    {
        w.WriteStartElement("mo");
        // Bracket glyphs from the symbol table keep their natural size, unlike Fence output, which
        // MathDelimited, MathMatrix and binomials use with stretchy set to true.
        if (kind is MathOperatorKind.Open or MathOperatorKind.Close)
            w.WriteAttributeString("stretchy", "false");
        if (kind is MathOperatorKind.Large)
            w.WriteAttributeString("largeop", "true");
        w.WriteString(text);
        w.WriteEndElement();
    }

    private static void Fence(XmlWriter w, string text, bool stretchy)
    {
        w.WriteStartElement("mo");
        w.WriteAttributeString("fence", "true");
        w.WriteAttributeString("stretchy", stretchy ? "true" : "false");
        w.WriteString(text);
        w.WriteEndElement();
    }

    private static void Scripts(XmlWriter w, MathScripts sc, bool display)
    {
        // Under-over placement needs both Limits and display mode. Inline, or without Limits, the
        // same scripts go to the side.
        if (sc.Limits && display)
        {
            // Sub alone gives munder, sup alone gives mover, and both give munderover. The
            // children then follow as base, under, over.
            string name = (sc.Sub, sc.Sup) switch
            {
                (not null, not null) => "munderover",
                (not null, _) => "munder",
                _ => "mover",
            };
            w.WriteStartElement(name);
            Group(w, sc.Base, display);
            if (sc.Sub is not null) Group(w, sc.Sub, display);
            if (sc.Sup is not null) Group(w, sc.Sup, display);
            w.WriteEndElement();
            return;
        }
        // The same choice for side scripts: sub alone gives msub, sup alone gives msup, and both
        // give msubsup, with children written as base, subscript, superscript.
        string simple = (sc.Sub, sc.Sup) switch
        {
            (not null, not null) => "msubsup",
            (not null, _) => "msub",
            _ => "msup",
        };
        w.WriteStartElement(simple);
        Group(w, sc.Base, display);
        if (sc.Sub is not null) Group(w, sc.Sub, display);
        if (sc.Sup is not null) Group(w, sc.Sup, display);
        w.WriteEndElement();
    }

    private static void Matrix(XmlWriter w, MathMatrix m, bool display)
    {
        w.WriteStartElement("mrow");
        // The fences wrap the whole mtable inside one mrow, and an empty Open or Close omits that
        // side.
        if (m.Open.Length > 0) Fence(w, m.Open, stretchy: true);
        w.WriteStartElement("mtable");
        foreach (var row in m.Rows)
        {
            w.WriteStartElement("mtr");
            for (int c = 0; c < row.Count; c++)
            {
                w.WriteStartElement("mtd");
                // Cases cells are all left-aligned. Aligned alternates starting right, so columns
                // 0, 1, 2, 3 get right, left, right, left. Other kinds get no style.
                string? align = m.Kind switch
                {
                    MatrixKind.Cases => "left",
                    MatrixKind.Aligned => c % 2 == 0 ? "right" : "left",
                    _ => null,
                };
                if (align is not null)
                    w.WriteAttributeString("style", "text-align: " + align);
                Group(w, row[c], display);
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }
        w.WriteEndElement();
        if (m.Close.Length > 0) Fence(w, m.Close, stretchy: true);
        w.WriteEndElement();
    }

    /// <summary>
    /// Each listed kind becomes an mover marked as an accent. Any other kind becomes an munder
    /// without the accent attribute, with "_" as its mark.
    /// </summary>
    private static void Accent(XmlWriter w, MathAccent a, bool display)
    {
        (string mark, bool under) = a.Kind switch
        {
            MathAccentKind.Vector => ("→", false),
            MathAccentKind.Hat => ("^", false),
            MathAccentKind.Bar => ("¯", false),
            MathAccentKind.Tilde => ("~", false),
            MathAccentKind.Dot => ("˙", false),
            MathAccentKind.DoubleDot => ("¨", false),
            MathAccentKind.Overline => ("¯", false),
            _ => ("̲", true),
        };
        w.WriteStartElement(under ? "munder" : "mover");
        if (!under)
            w.WriteAttributeString("accent", "true");
        Group(w, a.Body, display);
        w.WriteStartElement("mo");
        w.WriteString(under ? "_" : mark);
        w.WriteEndElement();
        w.WriteEndElement();
    }

    private static void Styled(XmlWriter w, MathStyled s, bool display)
    {
        // A styled plain run is written as real bold/italic/blackboard glyphs, so the style
        // survives plain-text extraction.
        if (s.Font is MathFont.Bold or MathFont.Italic or MathFont.Blackboard &&
            PlainText(s.Body) is { } letter)
        {
            w.WriteElementString("mi", LatexSymbols.ToStyled(letter, s.Font));
            return;
        }
        // A one-character mi renders italic by default in MathML, so mathvariant "normal" keeps a
        // single Roman letter upright. Longer runs are already upright by default.
        if (s.Font == MathFont.Roman && PlainText(s.Body) is { } roman)
        {
            w.WriteStartElement("mi");
            if (roman.Length == 1)
                w.WriteAttributeString("mathvariant", "normal");
            w.WriteString(roman);
            w.WriteEndElement();
            return;
        }
        // Anything structural is written as it stands, without the style.
        Group(w, s.Body, display);
    }

    // The text of a node that is a plain run, or null when the node carries anything structural.
    internal static string? PlainText(MathNode n) => n switch
    {
        MathIdentifier id => id.Text,
        MathNumber num => num.Text,
        MathText t => t.Text,
        MathFunction fn => fn.Name,
        MathRow r => Collect(r.Items),
        _ => null,
    };

    /// <summary>
    /// Concatenates the item texts, and one structural item makes the whole result null. So a row
    /// of x and 2 gives "x2", a row holding a fraction gives null, and an empty row gives the empty
    /// string.
    /// </summary>
    private static string? Collect(System.Collections.Generic.IReadOnlyList<MathNode> items)
    {
        var b = new System.Text.StringBuilder();
        foreach (MathNode item in items)
        {
            string? s = PlainText(item);
            // Stops at the first structural item; the text gathered so far is dropped.
            if (s is null) return null;
            b.Append(s);
        }
        return b.ToString();
    }
}
