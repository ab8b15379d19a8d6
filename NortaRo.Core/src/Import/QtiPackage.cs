/*
 * Converts quiz questions to and from QTI 2.1. Write builds one assessmentItem document for each
 * question it can express, adds a content-package manifest and zips everything in memory;
 * questions it cannot express are returned by name instead. Read takes either a single item XML or
 * a zip package and loads each entry through a DTD-free reader. It maps each item's interaction
 * onto a row of text cells: type, stem, answer, correct and incorrect feedback, tolerance, then
 * answers from column 6. Inline-choice and gap-match items are flattened into a word-bank
 * template. A private Rows builder, shared by every reading method, collects rows, their source
 * numbers and warnings, and applies the row and cell limits when the table is built.
 */
using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using NortaRo.Core.Model;
using NortaRo.Core.Runtime;

namespace NortaRo.Core.Import;

/// <summary>
/// QTI 2.1 assessment items, one per .xml file or many per package zip.
/// </summary>
public static class QtiPackage
{
    /// <summary>
    /// Reading compares local names only, so these namespaces matter only for the documents Write
    /// produces.
    /// </summary>
    public static readonly XNamespace Qti = "http://www.imsglobal.org/xsd/imsqti_v2p1";
    static readonly XNamespace Cp = "http://www.imsglobal.org/xsd/imscp_v1p1";
    /// <summary>
    /// Upper bound on XML entries taken from one zip after sorting by name; entries past it are
    /// dropped without a warning.
    /// </summary>
    const int MaxEntries = 5000;
    /// <summary>
    /// Checked against each entry's uncompressed Length before it is opened; the warning reports it
    /// in whole MB, so 5_000_000 shows as 5.
    /// </summary>
    const long MaxEntryBytes = 5_000_000;
    /// <summary>
    /// Column index of the first answer cell; the Answers helpers fill at most 30 cells, columns 6
    /// to 35.
    /// </summary>
    const int FirstAnswer = 6;

    /// <summary>
    /// Local names of the QTI interaction elements, used both to find an item's interaction and to
    /// strip interactions out of the stem text; ordinal comparison, so case must match exactly.
    /// </summary>
    static readonly HashSet<string> Interactions = new(StringComparer.Ordinal)
    {
        "choiceInteraction", "textEntryInteraction", "extendedTextInteraction",
        "matchInteraction", "orderInteraction", "associateInteraction",
        "gapMatchInteraction", "inlineChoiceInteraction", "hotspotInteraction",
        "hottextInteraction", "sliderInteraction", "uploadInteraction",
        "drawingInteraction", "graphicOrderInteraction", "graphicAssociateInteraction",
        "graphicGapMatchInteraction", "selectPointInteraction"
        , "positionObjectInteraction", "mediaInteraction", "customInteraction"
    };

    // ---------------------------------------------------------------- writing

    /// <summary>One item per question; questions that don't fit are named.</summary>
    public static QtiExport Write(IEnumerable<QuizQuestionObject> questions, string title = "Questions")
    {
        var skipped = new List<string>();
        var items = new List<(string Href, string Id, XDocument Xml)>();
        foreach (var q in questions)
        {
            // The id is taken from the count of items already kept, so skipped questions leave no
            // gaps: if the second of three questions is skipped, the first and third become item1
            // and item2.
            var id = "item" + (items.Count + 1).ToString(CultureInfo.InvariantCulture);
            // Item returns null for an unsupported type or for data that fails that type's checks;
            // only then is the question named in the skipped list.
            var xml = Item(q, id);
            if (xml == null) skipped.Add(q.Name + " (" + QuestionTypes.Info(q.QuestionType).Name + ")");
            else items.Add(("items/" + id + ".xml", id, xml));
        }
        using var ms = new MemoryStream();
        // leaveOpen is true so the memory stream outlives the archive; the archive is disposed
        // first because disposal writes the zip's central directory, and only after that does
        // ms.ToArray hold a complete zip.
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
        {
            Save(zip, "imsmanifest.xml", Manifest(items.Select(i => (i.Href, i.Id)), title));
            foreach (var (href, _, xml) in items) Save(zip, href, xml);
        }
        // The export carries the zip bytes, how many items were written, and the names of skipped
        // questions.
        return new(ms.ToArray(), items.Count, skipped);
    }

    static void Save(ZipArchive zip, string name, XDocument doc)
    {
        // Each entry is written as UTF-8 without a byte-order mark and indented; both writers are
        // disposed when the method ends, which flushes the XML into the entry.
        using var stream = zip.CreateEntry(name, CompressionLevel.Optimal).Open();
        using var xw = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true });
        doc.Save(xw);
    }

    /// <summary>
    /// Every export gets a fresh random manifest identifier, and each item resource names its file
    /// both in its href and in a file child. The title is kept only as an XML comment: XML forbids
    /// "--" inside comments, hence the Replace, and the padding spaces keep a title ending in "-"
    /// away from the closing marker.
    /// </summary>
    static XDocument Manifest(IEnumerable<(string Href, string Id)> items, string title) =>
        new(new XElement(Cp + "manifest",
            new XAttribute("identifier", "nortaro-" + Guid.NewGuid().ToString("N")),
            new XElement(Cp + "metadata",
                new XElement(Cp + "schema", "IMS Content"),
                new XElement(Cp + "schemaversion", "1.1.3")),
            new XElement(Cp + "organizations"),
            new XElement(Cp + "resources", items.Select(i => new XElement(Cp + "resource",
                new XAttribute("identifier", "res-" + i.Id), new XAttribute("type", "imsqti_item_xmlv2p1"),
                new XAttribute("href", i.Href),
                new XElement(Cp + "file", new XAttribute("href", i.Href))))),
            new XComment(" " + title.Replace("--", "-") + " ")));

    /// <summary>
    /// The identifier written here is what correctResponse values refer to, so Cid, Oid and the
    /// declaration must agree.
    /// </summary>
    static XElement Choice(string id, string text) =>
        new(Qti + "simpleChoice", new XAttribute("identifier", id), text);
    static XElement Value(string v) => new(Qti + "value", v);

    static XDocument? Item(QuizQuestionObject q, string id)
    {
        // Invariant culture and up to ten decimals, without trailing zeros: 3 gives "3", 2.5 gives
        // "2.5", and 0.1 + 0.2 gives "0.3".
        string Num(double z) => z.ToString("0.##########", CultureInfo.InvariantCulture);

        XElement? declaration = null, interaction = null;
        string? tolerance = null;
        var body = new XElement(Qti + "itemBody");
        // Default scoring template; cases below replace it with map_response, clear it to empty
        // for free text, or bypass it with tolerance rules.
        var template = "http://www.imsglobal.org/question/qti_v2p1/rptemplates/match_correct";

        switch (q.QuestionType)
        {
            case QuestionType.MultipleChoice:
            case QuestionType.MultipleResponse:
            case QuestionType.TrueFalse:
                bool multi = q.QuestionType == QuestionType.MultipleResponse;
                var ok = q.Choices.Where(c => c.IsCorrect).ToList();
                // A choice question needs at least two choices and at least one correct;
                // single-answer types (MultipleChoice, TrueFalse) need exactly one correct.
                if (q.Choices.Count < 2 || ok.Count == 0 || (!multi && ok.Count != 1)) return null;
                // Correct ids come from choice positions: choices [A, B*, C*] declare c2 and c3 as
                // the correct response.
                declaration = Declaration(multi ? "multiple" : "single", "identifier",
                    q.Choices.Select((c, i) => (c, i)).Where(x => x.c.IsCorrect).Select(x => Cid(x.i)));
                // True/False is not shuffled so its two options keep their order; maxChoices 0 is
                // QTI's unlimited, used for multiple response.
                interaction = new XElement(Qti + "choiceInteraction", new XAttribute("responseIdentifier", "RESPONSE"),
                    new XAttribute("shuffle", q.QuestionType == QuestionType.TrueFalse ? "false" : "true"),
                    new XAttribute("maxChoices", multi ? 0 : 1),
                    q.Choices.Select((c, i) => Choice(Cid(i), c.Text)));
                break;

            // A short answer with accepted answers is exported like fill-in; one without any falls
            // through to the free-text case further down.
            case QuestionType.ShortAnswer when q.AcceptedAnswers.Count > 0:
            case QuestionType.FillIn:
                if (q.AcceptedAnswers.Count == 0) return null;
                // The first accepted answer is the declared correct response, and the mapping
                // scores each distinct answer 1 and anything else 0: answers ["Paris", "Paris",
                // "paris"] give two mapEntry rows.
                declaration = Declaration("single", "string", q.AcceptedAnswers.Take(1));
                declaration.Add(new XElement(Qti + "mapping", new XAttribute("defaultValue", 0),
                    q.AcceptedAnswers.Distinct(StringComparer.Ordinal).Select(a =>
                        new XElement(Qti + "mapEntry", new XAttribute("mapKey", a),
                            new XAttribute("mappedValue", 1), new XAttribute("caseSensitive", q.CaseSensitive ? "true" : "false")))));
                template = "http://www.imsglobal.org/question/qti_v2p1/rptemplates/map_response";
                interaction = new XElement(Qti + "textEntryInteraction", new XAttribute("responseIdentifier", "RESPONSE"));
                break;

            case QuestionType.Numeric:
                // Only equality comparisons are exported; any other comparison, or a missing spec,
                // skips the question.
                if (q.Spec is not { Comparison: NumericComparison.Equal } ns) return null;
                declaration = Declaration("single", "float", [Num(ns.NumberValue)]);
                interaction = new XElement(Qti + "textEntryInteraction", new XAttribute("responseIdentifier", "RESPONSE"));
                // A tolerance of zero or less leaves the match_correct template in place, so only
                // exact answers score.
                if (ns.NumberTolerance > 0) tolerance = Num(ns.NumberTolerance);
                break;

            case QuestionType.MatchingDragDrop:
            case QuestionType.MatchingDropDown:
                if (q.Spec is not { Pairs.Count: >= 2 } m) return null;
                // Pair i is declared correct as the directed pair s(i+1) t(i+1), e.g. "s1 t1", "s2
                // t2".
                declaration = Declaration("multiple", "directedPair",
                    m.Pairs.Select((_, i) => Sid(i) + " " + Tid(i)));
                // Both sides are shuffled by the delivery engine; matchMax 1 on each choice and
                // maxAssociations equal to the pair count allow a one-to-one matching.
                interaction = new XElement(Qti + "matchInteraction", new XAttribute("responseIdentifier", "RESPONSE"),
                    new XAttribute("shuffle", "true"), new XAttribute("maxAssociations", m.Pairs.Count),
                    new XElement(Qti + "simpleMatchSet", m.Pairs.Select((p, i) =>
                        new XElement(Qti + "simpleAssociableChoice", new XAttribute("identifier", Sid(i)),
                            new XAttribute("matchMax", 1), p.Prompt))),
                    new XElement(Qti + "simpleMatchSet", m.Pairs.Select((p, i) =>
                        new XElement(Qti + "simpleAssociableChoice", new XAttribute("identifier", Tid(i)),
                            new XAttribute("matchMax", 1), p.Answer))));
                break;

            case QuestionType.SequenceDragDrop:
            case QuestionType.SequenceDropDown:
                if (q.Spec is not { Items.Count: >= 2 } order) return null;
                // The correct order is the order the items are stored in: o1, o2, and so on.
                declaration = Declaration("ordered", "identifier", order.Items.Select((_, i) => Oid(i)));
                interaction = new XElement(Qti + "orderInteraction", new XAttribute("responseIdentifier", "RESPONSE"),
                    new XAttribute("shuffle", "true"), order.Items.Select((c, i) => Choice(Oid(i), c.Text)));
                break;

            case QuestionType.WordBank:
                // A missing spec, or a template with no blanks, makes WordBankInteraction return
                // null and the question is skipped.
                if (q.Spec is not { } wb || WordBankInteraction(wb) is not (var wbDecl, var wbInteraction)) return null;
                declaration = wbDecl; interaction = wbInteraction;
                break;

            case QuestionType.ShortAnswer:
            case QuestionType.Essay:
                // Free text has no correctResponse, so nothing can be scored automatically.
                declaration = new XElement(Qti + "responseDeclaration", new XAttribute("identifier", "RESPONSE"),
                    new XAttribute("cardinality", "single"), new XAttribute("baseType", "string"));
                interaction = new XElement(Qti + "extendedTextInteraction", new XAttribute("responseIdentifier", "RESPONSE"),
                    new XAttribute("expectedLines", q.QuestionType == QuestionType.Essay ? 8 : 1));
                // An empty template means no responseProcessing element is written at all.
                template = string.Empty;
                break;

            default:
                return null;
        }

        // The prompt paragraph is always written except for a word bank with a blank prompt, whose
        // gap text already carries the content.
        if (!string.IsNullOrWhiteSpace(q.Prompt) || q.QuestionType != QuestionType.WordBank)
            body.Add(new XElement(Qti + "p", q.Prompt ?? string.Empty));
        body.Add(interaction);

        // Tolerance rules take precedence over any template; with neither, processing stays null.
        var processing = tolerance != null ? ToleranceProcessing(tolerance)
            : template.Length > 0 ? new XElement(Qti + "responseProcessing", new XAttribute("template", template))
            : null;

        var feedback = new List<XElement>();
        // Blank feedback is not written, so Fb adds zero, one or two modalFeedback elements keyed
        // "correct" and "incorrect".
        void Fb(string? text, string key)
        {
            if (string.IsNullOrWhiteSpace(text)) return;
            feedback.Add(new XElement(Qti + "modalFeedback", new XAttribute("outcomeIdentifier", "FEEDBACK"),
                new XAttribute("identifier", key), new XAttribute("showHide", "show"), text));
        }
        Fb(q.CorrectFeedback, "correct");
        Fb(q.IncorrectFeedback, "incorrect");
        // Templates only set SCORE, so with feedback the rules are written out and FEEDBACK is set
        // from the score.
        if (feedback.Count > 0 && processing != null) processing = FeedbackProcessing(processing);

        // An item without a name is titled by its id, e.g. "item3".
        var doc = new XElement(Qti + "assessmentItem",
            new XAttribute("identifier", id), new XAttribute("title", string.IsNullOrWhiteSpace(q.Name) ? id : q.Name),
            new XAttribute("adaptive", "false"), new XAttribute("timeDependent", "false"),
            declaration,
            new XElement(Qti + "outcomeDeclaration", new XAttribute("identifier", "SCORE"),
                new XAttribute("cardinality", "single"), new XAttribute("baseType", "float"),
                new XElement(Qti + "defaultValue", Value("0"))),
            feedback.Count > 0 ? new XElement(Qti + "outcomeDeclaration", new XAttribute("identifier", "FEEDBACK"),
                new XAttribute("cardinality", "single"), new XAttribute("baseType", "identifier")) : null,
            body, processing, feedback);
        return new XDocument(new XDeclaration("1.0", "UTF-8", null), doc);
    }

    /// <summary>QTI 2.1 has no word bank; a gapMatchInteraction is the closest standard form.</summary>
    static (XElement, XElement)? WordBankInteraction(QuestionSpec spec)
    {
        // ParseTemplate splits the template into text parts and blank parts; a blank part's Text
        // is the word that belongs in it.
        var parts = InteractionScoring.ParseTemplate(spec.Template);
        var blanks = parts.Where(x => x.IsBlank).ToList();
        if (blanks.Count == 0) return null;

        // The blanks' words and the distractors, each distinct word once.
        var words = new List<string>();
        // Words from blanks come first, then trimmed distractors; empty and repeated words are
        // dropped. Blanks "cat", "dog", "cat" with distractor " bird " give cat, dog, bird.
        foreach (var w in blanks.Select(b => b.Text).Concat(spec.Distractors.Select(d => d.Text.Trim())))
            if (w.Length > 0 && !words.Contains(w, StringComparer.Ordinal)) words.Add(w);
        // Ids are the word's 1-based position in the list, so cat, dog, bird become w1, w2, w3;
        // the list holds each word once, so IndexOf finds exactly one.
        string Word(string word) => "w" + (words.IndexOf(word) + 1).ToString(CultureInfo.InvariantCulture);

        var text = new XElement(Qti + "p");
        var decl = new List<string>();
        // Gaps are numbered g1, g2, … in template order, and each adds a correct pair of word and
        // gap, such as "w1 g1".
        int blank = 0;
        foreach (var part in parts)
            if (!part.IsBlank) text.Add(part.Text);
            else
            {
                var gid = "g" + (++blank).ToString(CultureInfo.InvariantCulture);
                text.Add(new XElement(Qti + "gap", new XAttribute("identifier", gid)));
                decl.Add(Word(part.Text) + " " + gid);
            }

        var declaration = Declaration("multiple", "directedPair", decl);
        var interaction = new XElement(Qti + "gapMatchInteraction",
            new XAttribute("responseIdentifier", "RESPONSE"), new XAttribute("shuffle", "true"),
            words.Select(w => new XElement(Qti + "gapText", new XAttribute("identifier", Word(w)),
                new XAttribute("matchMax", blanks.Count(b => b.Text == w)), w)),
            text);
        return (declaration, interaction);
    }

    static XElement FeedbackProcessing(XElement processing)
    {
        XElement Set(string id, XElement v) => new(Qti + "setOutcomeValue", new XAttribute("identifier", id), v);
        XElement Float(string v) => new(Qti + "baseValue", new XAttribute("baseType", "float"), v);
        XElement Var(string id) => new(Qti + "variable", new XAttribute("identifier", id));
        // Only a templated element carries the template attribute; the tolerance rules have none
        // and are extended as they stand.
        var template = (string?)processing.Attribute("template");
        // A templated element is rebuilt as explicit rules that set SCORE the same way: for
        // map_response, 0 on no response and the mapped value otherwise; for match_correct, 1 on a
        // match with the correct response and 0 otherwise.
        if (template != null)
            processing = new XElement(Qti + "responseProcessing", template.EndsWith("map_response", StringComparison.Ordinal)
                ? new XElement(Qti + "responseCondition",
                    new XElement(Qti + "responseIf", new XElement(Qti + "isNull", Var("RESPONSE")), Set("SCORE", Float("0"))),
                    new XElement(Qti + "responseElse", Set("SCORE", new XElement(Qti + "mapResponse", new XAttribute("identifier", "RESPONSE")))))
                : new XElement(Qti + "responseCondition",
                    new XElement(Qti + "responseIf", new XElement(Qti + "match", Var("RESPONSE"),
                        new XElement(Qti + "correct", new XAttribute("identifier", "RESPONSE"))), Set("SCORE", Float("1"))),
                    new XElement(Qti + "responseElse", Set("SCORE", Float("0")))));
        // Appended last so it reads SCORE after it is set: any positive score selects the
        // "correct" feedback, anything else "incorrect".
        processing.Add(new XElement(Qti + "responseCondition",
            new XElement(Qti + "responseIf", new XElement(Qti + "gt", Var("SCORE"), Float("0")),
                Set("FEEDBACK", new XElement(Qti + "baseValue", new XAttribute("baseType", "identifier"), "correct"))),
            new XElement(Qti + "responseElse",
                Set("FEEDBACK", new XElement(Qti + "baseValue", new XAttribute("baseType", "identifier"), "incorrect")))));
        return processing;
    }

    /// <summary>
    /// The tolerance is passed as both lower and upper bound: correct 10 with tolerance 0.5 scores
    /// 1 for any answer from 9.5 to 10.5. There is no else branch, so any other answer keeps SCORE
    /// at its declared default of 0.
    /// </summary>
    static XElement ToleranceProcessing(string tolerance) =>
        new(Qti + "responseProcessing",
            new XElement(Qti + "responseCondition",
                new XElement(Qti + "responseIf",
                    new XElement(Qti + "equal", new XAttribute("toleranceMode", "absolute"),
                        new XAttribute("tolerance", tolerance + " " + tolerance),
                        new XElement(Qti + "variable", new XAttribute("identifier", "RESPONSE")),
                        new XElement(Qti + "correct", new XAttribute("identifier", "RESPONSE"))),
                    new XElement(Qti + "setOutcomeValue", new XAttribute("identifier", "SCORE"),
                        new XElement(Qti + "baseValue", new XAttribute("baseType", "float"), "1")))));

    /// <summary>
    /// The response identifier is always RESPONSE, the name every interaction built here refers to.
    /// </summary>
    static XElement Declaration(string cardinality, string baseType, IEnumerable<string> correct) =>
        new(Qti + "responseDeclaration", new XAttribute("identifier", "RESPONSE"),
            new XAttribute("cardinality", cardinality), new XAttribute("baseType", baseType),
            new XElement(Qti + "correctResponse", correct.Select(Value)));

    // ---------------------------------------------------------------- reading

    public static bool IsQtiFile(string path) =>
        Path.GetExtension(path).Equals(".zip", StringComparison.OrdinalIgnoreCase)
        || Path.GetExtension(path).Equals(".xml", StringComparison.OrdinalIgnoreCase);

    public static Table Read(Stream stream, bool zip, TabularLimits? limits = null)
    {
        // Every row and warning of one call goes through this single builder, so the limits span
        // the whole package, not each entry.
        limits ??= TabularLimits.Default;
        var b = new Rows(limits);
        if (!zip)
        {
            // A single XML file is read as one item; a parse error propagates as ImportException,
            // and a non-item root only gives a warning and an empty table.
            ReadItem(LoadXml(stream), "item", b);
            return b.Build();
        }
        ZipArchive archive;
        // Reading Entries forces the central directory to be parsed inside the try, so a stream
        // that is not a zip fails here with a readable message instead of later.
        try { archive = new ZipArchive(stream, ZipArchiveMode.Read, true); _ = archive.Entries.Count; }
        catch (InvalidDataException ex) { throw new ImportException("The file is not a zip package.", ex); }
        using (archive)
        {
            // Every .xml entry except the manifest is a candidate, in ordinal name order, so row
            // order does not depend on the zip's internal order.
            var files = archive.Entries.Where(e => e.FullName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)
                && !e.FullName.EndsWith("imsmanifest.xml", StringComparison.OrdinalIgnoreCase))
                .OrderBy(e => e.FullName, StringComparer.Ordinal).Take(MaxEntries).ToList();
            var found = 0;
            foreach (var entry in files)
            {
                // Length is the entry's uncompressed size, checked before any bytes are inflated.
                if (entry.Length > MaxEntryBytes) { b.Warn($"{entry.FullName}: larger than {MaxEntryBytes / 1_000_000} MB, skipped."); continue; }
                XDocument doc;
                // An unreadable entry becomes a warning and the rest of the package is still read.
                try { using var s = entry.Open(); doc = LoadXml(s); }
                catch (ImportException ex) { b.Warn(entry.FullName + ": " + ex.Message); continue; }
                // XML that is not an assessmentItem, such as other package resources, is skipped
                // silently and not counted.
                if (doc.Root?.Name.LocalName != "assessmentItem") continue;
                found++;
                ReadItem(doc, entry.FullName, b);
            }
            // A package with no items fails as a whole, even if some entries produced warnings.
            if (found == 0) throw new ImportException("The package holds no QTI assessment items.");
        }
        return b.Build();
    }

    static XDocument LoadXml(Stream s)
    {
        // DTDs are refused and no resolver is set, so no external entity or DTD is loaded or
        // expanded; the document is capped at ten million characters.
        var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null,
            MaxCharactersInDocument = 10_000_000 };
        try
        {
            using var reader = XmlReader.Create(s, settings);
            return XDocument.Load(reader);
        }
        catch (XmlException ex) { throw new ImportException("The XML could not be read: " + ex.Message, ex); }
    }

    static string Text(XElement? e) =>
        e == null ? string.Empty : string.Join(" ", e.DescendantNodes().OfType<XText>().Select(t => t.Value.Trim()).Where(t => t.Length > 0)).Trim();

    static void ReadItem(XDocument doc, string source, Rows b)
    {
        // Matched by local name only, so a root in any namespace is accepted.
        if (doc.Root is not { Name.LocalName: "assessmentItem" } root)
        {
            b.Warn(source + ": not a QTI assessmentItem.");
            return;
        }
        var title = (string?)root.Attribute("title") ?? source;
        var body = Child(root, "itemBody");
        if (body == null) { b.Warn(title + ": the item has no body; skipped."); return; }

        // Descendants finds interactions at any depth inside the body, not only direct children.
        var found = body.Descendants().Where(x => Interactions.Contains(x.Name.LocalName)).ToList();
        // When every interaction is an inline choice, the item becomes a word bank, so several
        // inline choices are allowed where other interactions must stand alone.
        if (found.Count > 0 && found.All(x => x.Name.LocalName == "inlineChoiceInteraction"))
        {
            ReadInlineChoices(root, body, title, b);
            return;
        }
        if (found.Count != 1) { b.Warn(title + ": " + (found.Count == 0 ? "no interaction" : "more than one interaction") + "; skipped."); return; }

        var inter = found[0];

        // The interaction's choices must not leak into the stem.
        var stemNode = new XElement(body);
        // The copy keeps the item itself intact; removing the interaction also removes its prompt,
        // which is why the prompt is added back from the original next.
        stemNode.Descendants().Where(x => Interactions.Contains(x.Name.LocalName)).ToList().ForEach(x => x.Remove());
        var stem = string.Join(" ", new[] { Text(stemNode), Text(Child(inter, "prompt")) }.Where(t => t.Length > 0));
        // A body with no text of its own falls back to the item title.
        if (stem.Length == 0) stem = title;

        var respId = (string?)inter.Attribute("responseIdentifier") ?? "RESPONSE";
        // The declaration is matched by the interaction's response identifier; its correctResponse
        // values are trimmed and keep their order, which the ordering and matching cases rely on.
        var decl = root.Elements().FirstOrDefault(x => x.Name.LocalName == "responseDeclaration" && (string?)x.Attribute("identifier") == respId);
        var correct = decl == null ? new List<string>()
            : Desc(decl, "correctResponse").SelectMany(c => c.Elements().Where(v => v.Name.LocalName == "value")).Select(v => v.Value.Trim()).ToList();

        // Cells: 0 type, 1 stem, 2 single answer, 3 correct feedback, 4 incorrect feedback, 5
        // tolerance, 6 onward answers.
        var row = b.NewRow();
        row[1] = stem;
        // Feedback is matched to its branch by the identifier people actually use.
        foreach (var fb in root.Elements().Where(x => x.Name.LocalName == "modalFeedback"))
        {
            // "incorrect" is tested first because it also contains "correct": "feedbackIncorrect"
            // goes to column 4. A later feedback of the same kind overwrites an earlier one.
            var key = ((string?)fb.Attribute("identifier") ?? "").ToLowerInvariant();
            if (key.Contains("incorrect") || key.Contains("wrong")) row[4] = Text(fb);
            else if (key.Contains("correct") || key.Contains("right")) row[3] = Text(fb);
        }

        void Answers(IEnumerable<string> list)
        {
            // Stops at 30 answers with one warning and discards the rest of the list.
            int i = 0;
            foreach (var a in list)
            {
                if (i >= 30) { b.Warn($"{title}: only the first {30} answers are read."); return; }
                row[FirstAnswer + i++] = a;
            }
        }
        bool IsCorrect((string Id, string Text) c) => correct.Contains(c.Id);
        // A correct choice is marked by a leading asterisk: a correct "Paris" becomes "*Paris".
        string Keyed((string Id, string Text) c) => (IsCorrect(c) ? "*" : string.Empty) + c.Text;

        switch (inter.Name.LocalName)
        {
            case "choiceInteraction":
                var choices = inter.Elements().Where(x => x.Name.LocalName == "simpleChoice")
                    .Select(c => ((string?)c.Attribute("identifier") ?? "", Text(c))).ToList();
                // maxChoices 0 (unlimited) or above 1, or more than one correct value, makes it
                // multiple response; a missing maxChoices counts as 1.
                var multi = ((int?)inter.Attribute("maxChoices") ?? 1) != 1 || correct.Count > 1;
                // Only a single-answer item with exactly two choices whose texts are True and
                // False, in any case, is read as True/False.
                if (!multi && choices.Count == 2 && choices.All(c =>
                        c.Item2.Equals("True", StringComparison.OrdinalIgnoreCase) || c.Item2.Equals("False", StringComparison.OrdinalIgnoreCase)))
                {
                    row[0] = "True/False";
                    // If no choice is marked correct, the default tuple's null text falls back to
                    // "True".
                    row[2] = (choices.FirstOrDefault(IsCorrect).Item2 ?? "True");
                    break;
                }
                row[0] = multi ? "Multiple response" : "Multiple choice";
                Answers(choices.Select(Keyed));
                break;

            case "textEntryInteraction":
                var bt = (string?)decl?.Attribute("baseType") ?? "string";
                // A numeric base type marks a numeric question; a missing declaration or base type
                // counts as text.
                if (bt is "float" or "integer")
                {
                    row[0] = "Numeric";
                    row[2] = correct.FirstOrDefault() ?? string.Empty;
                    // The tolerance is taken from the first equal element anywhere in the item,
                    // using its first token; ToleranceProcessing writes "t t", so this returns t.
                    var tol = root.Descendants().FirstOrDefault(x => x.Name.LocalName == "equal")?.Attribute("tolerance")?.Value?.Split(' ')[0];
                    if (tol != null) row[5] = tol;
                    break;
                }
                row[0] = "Fill in the blank";
                var mapped = decl != null
                    ? Desc(decl, "mapEntry").Where(m => ((double?)m.Attribute("mappedValue") ?? 0) > 0).Select(m => (string?)m.Attribute("mapKey") ?? "")
                    : Array.Empty<string>();
                // Declared correct values come before mapped keys, empty and repeated entries are
                // removed: correct ["Paris"] plus mapped ["Paris", "paris"] give Paris, paris.
                var accepted = correct.Concat(mapped).Where(a => a.Length > 0).Distinct(StringComparer.Ordinal).ToList();
                // With nothing accepted there is nothing to check, so the item is read as a short
                // answer with no answers.
                if (accepted.Count == 0)
                {
                    row[0] = "Short answer";
                    break;
                }
                Answers(accepted);
                break;

            case "extendedTextInteraction":
                // A missing expectedLines counts as 8 and reads as Essay; Write uses 1 for short
                // answer and 8 for essay, so both round-trip.
                row[0] = ((int?)inter.Attribute("expectedLines") ?? 8) > 1 ? "Essay" : "Short answer";
                break;

            case "matchInteraction":
                var sets = inter.Elements().Where(x => x.Name.LocalName == "simpleMatchSet").ToList();
                if (sets.Count != 2)
                {
                    b.Warn(title + ": a matching item needs two match sets; skipped.");
                    // NewRow already added a row for this item, so Drop takes it back out.
                    b.Drop();
                    return;
                }
                // Maps choice identifier to text; a repeated identifier keeps its first choice.
                Dictionary<string, string> Map(XElement set) =>
                    set.Elements().Where(x => x.Name.LocalName == "simpleAssociableChoice")
                        .GroupBy(c => (string?)c.Attribute("identifier") ?? "").ToDictionary(g => g.Key, g => Text(g.First()));
                var left = Map(sets[0]); var right = Map(sets[1]);
                row[0] = "Matching";
                // Each correct pair is tried as left-right and then right-left, so "s1 t2" and "t2
                // s1" both give "Left1 => Right2"; pairs naming unknown ids are left out.
                Answers(correct.Select(v => v.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Where(p => p.Length == 2)
                    .Select(p => left.TryGetValue(p[0], out var a) && right.TryGetValue(p[1], out var c) ? a + " => " + c
                        : left.TryGetValue(p[1], out a) && right.TryGetValue(p[0], out c) ? a + " => " + c : null)
                    .OfType<string>());
                break;

            case "orderInteraction":
                var texts = inter.Elements().Where(x => x.Name.LocalName == "simpleChoice")
                    .ToDictionary(c => (string?)c.Attribute("identifier") ?? "", c => Text(c));
                row[0] = "Sequence";
                // Correct ids are followed in order, and ids with no matching choice are skipped.
                Answers(correct.Where(texts.ContainsKey).Select(c => texts[c]));
                break;

            case "gapMatchInteraction":
                // The gaps are replaced by their words and the other words offered back.
                var words = inter.Elements().Where(x => x.Name.LocalName is "gapText" or "simpleAssociableChoice")
                    .GroupBy(c => (string?)c.Attribute("identifier") ?? "").ToDictionary(g => g.Key, g => Text(g.First()));
                var inGap = new Dictionary<string, string>(StringComparer.Ordinal);
                // A pair may name the word first or the gap first; a gap keeps the first word
                // found for it.
                foreach (var pair in correct.Select(v => v.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Where(x => x.Length == 2))
                    if (words.TryGetValue(pair[0], out var w)) inGap.TryAdd(pair[1], w);
                    else if (words.TryGetValue(pair[1], out var w2)) inGap.TryAdd(pair[0], w2);
                var clone = new XElement(inter);
                // Words, images and the prompt are removed so only the running text and its gaps
                // remain for Flatten.
                clone.Elements().Where(x => x.Name.LocalName is "gapText" or "gapImg" or "prompt" or "simpleAssociableChoice").Remove();
                // Each gap becomes [[word]], or [[?]] when no correct word was found; a value of
                // "w1 g1" with w1 = "cat" turns gap g1 into [[cat]].
                var template = Flatten(clone, e => e.Name.LocalName == "gap"
                    ? "[[" + (inGap.TryGetValue((string?)e.Attribute("identifier") ?? "", out var w) ? w : "?") + "]]" : null);
                // The item needs at least one gap and a word for every gap; otherwise it is
                // dropped.
                if (!template.Contains("[[", StringComparison.Ordinal) || template.Contains("[[?]]", StringComparison.Ordinal))
                {
                    b.Warn(title + ": a gap without a correct word; skipped.");
                    b.Drop();
                    return;
                }
                row[0] = "Word bank";
                row[1] = template;
                var used = inGap.Values.ToHashSet(StringComparer.Ordinal);
                // Words not placed in any gap are offered as distractors, each once.
                Answers(words.Values.Where(w => !used.Contains(w)).Distinct(StringComparer.Ordinal));
                break;

            default:
                b.Warn(title + ": " + inter.Name.LocalName + " has no NortaRo question type; skipped.");
                b.Drop();
                return;
        }
    }

    /// <summary>
    /// An inlineChoiceInteraction carries its own words, so the whole paragraph
    /// becomes a word bank instead of an interaction to choose from.
    /// </summary>
    static void ReadInlineChoices(XElement item, XElement body, string title, Rows b)
    {
        // Set from inside the Flatten callback; checked only after the whole body is walked.
        bool missing = false;
        var used = new HashSet<string>(StringComparer.Ordinal);
        var extra = new List<string>();
        // The whole body, prompt text included, becomes the word-bank template, with each inline
        // choice replaced by its correct word.
        var template = Flatten(body, ia =>
        {
            if (ia.Name.LocalName != "inlineChoiceInteraction") return null;
            var respId = (string?)ia.Attribute("responseIdentifier") ?? "RESPONSE";
            var decl = item.Elements().FirstOrDefault(x => x.Name.LocalName == "responseDeclaration" && (string?)x.Attribute("identifier") == respId);
            // Each inline choice has its own declaration, and only its first correct value is
            // used.
            var right = decl != null ? Child(decl, "correctResponse")?.Descendants().Where(x => x.Name.LocalName == "value")
                .Select(v => v.Value.Trim()).FirstOrDefault() : null;
            var choices = ia.Elements().Where(x => x.Name.LocalName == "inlineChoice")
                .Select(c => ((string?)c.Attribute("identifier") ?? "", Text(c))).ToList();
            // The answer is the text of the choice whose identifier equals that value; no match
            // gives a null text and marks the item as missing.
            var answer = choices.FirstOrDefault(c => c.Item1 == right).Item2;
            if (string.IsNullOrEmpty(answer)) { missing = true; return "[[?]]"; }
            used.Add(answer);
            // All choice texts are collected, correct ones included; they are filtered against
            // used below.
            extra.AddRange(choices.Select(c => c.Item2));
            return "[[" + answer + "]]";
        });
        // The item is skipped before NewRow, so no row has to be dropped.
        if (missing) { b.Warn(title + ": an inline choice without a correct answer; skipped."); return; }

        var row = b.NewRow();
        row[0] = "Word bank";
        row[1] = template;
        void Answers(IEnumerable<string> list)
        {
            int i = 0;
            foreach (var a in list)
            {
                if (i >= 30) { b.Warn($"{title}: only the first {30} answers are read."); return; }
                row[FirstAnswer + i++] = a;
            }
        }
        // A word that is correct in any gap is not offered as a distractor, even where it is a
        // wrong option for another gap.
        Answers(extra.Where(w => w.Length > 0 && !used.Contains(w)).Distinct(StringComparer.Ordinal));
        // Same feedback rule as ReadItem: "incorrect" or "wrong" first, then "correct" or "right".
        foreach (var fb in item.Elements().Where(x => x.Name.LocalName == "modalFeedback"))
        {
            var key = ((string?)fb.Attribute("identifier") ?? "").ToLowerInvariant();
            if (key.Contains("incorrect") || key.Contains("wrong")) row[4] = Text(fb);
            else if (key.Contains("correct") || key.Contains("right")) row[3] = Text(fb);
        }
    }

    /// <summary>
    /// Flattens markup into text, letting one element be swapped for fixed text.
    /// </summary>
    static string Flatten(XElement root, Func<XElement, string?> replace)
    {
        var sb = new System.Text.StringBuilder();
        void Walk(XElement e)
        {
            foreach (var node in e.Nodes())
            {
                // Text is appended unchanged; runs of whitespace are collapsed only once, at the
                // end.
                if (node is XText t) { sb.Append(t.Value); continue; }
                if (node is not XElement f) continue;
                // A non-null replacement stands for the whole element, so its children are not
                // visited.
                var swap = replace(f);
                if (swap != null) { sb.Append(swap); continue; }
                // Block elements are padded with spaces so adjacent blocks don't run together:
                // "<p>a</p><p>b</p>" gives "a b", not "ab".
                var block = f.Name.LocalName is "p" or "div" or "br" or "tr" or "li"
                    or "h1" or "h2" or "h3" or "h4" or "h5" or "h6" or "blockquote";
                if (block) sb.Append(' ');
                Walk(f);
                if (block) sb.Append(' ');
            }
        }
        Walk(root);
        // All whitespace runs, including newlines from the source, become single spaces, and the
        // result is trimmed.
        return System.Text.RegularExpressions.Regex.Replace(sb.ToString(), @"\s+", " ").Trim();
    }

    /// <summary>
    /// Ids are 1-based: position 0 becomes c1, s1, t1 or o1.
    /// </summary>
    static string Cid(int i) => "c" + (i + 1).ToString(CultureInfo.InvariantCulture);

    static string Sid(int i) => "s" + (i + 1).ToString(CultureInfo.InvariantCulture);
    static string Tid(int i) => "t" + (i + 1).ToString(CultureInfo.InvariantCulture);
    static string Oid(int i) => "o" + (i + 1).ToString(CultureInfo.InvariantCulture);
    /// <summary>
    /// Child looks at direct children only and Desc at all descendants, both by local name.
    /// </summary>
    static XElement? Child(XElement p, string n) => p.Elements().FirstOrDefault(x => x.Name.LocalName == n);
    static IEnumerable<XElement> Desc(XElement p, string n) => p.Descendants().Where(x => x.Name.LocalName == n);

    /// <summary>
    /// Collects table rows with their source numbers and the warnings; rows are filled in place
    /// through the arrays NewRow returns.
    /// </summary>
    sealed class Rows
    {
        TabularLimits limits;
        readonly List<string[]> _rows = new();
        readonly List<int> _numbers = new();
        readonly List<string> _warnings = new();
        /// <summary>
        /// Counts every row ever requested, kept or not.
        /// </summary>
        int _n;

        public Rows(TabularLimits limits) => this.limits = limits;

        public string[] NewRow()
        {
            // Numbering every request keeps row numbers tied to source position, even past the
            // limit or after drops.
            _n++;
            // Every row has one cell per header, all starting empty.
            var res = Enumerable.Repeat(string.Empty, QuestionTextFormats.Headers.Count).ToArray();
            // Past MaxRows the array is still handed back so callers can fill it, but it is not
            // kept; the limit warning is added once.
            if (_rows.Count < limits.MaxRows) { _rows.Add(res); _numbers.Add(_n); }
            else if (_rows.Count == limits.MaxRows && !_warnings.Contains(RowLimit))
                _warnings.Add(RowLimit);
            return res;
        }

        public void Drop()
        {
            // Removes the last kept row only if it is the current request; a row already rejected
            // by the limit is left alone. Drops leave gaps in the numbers, such as 1, 3.
            if (_rows.Count > 0 && _numbers[^1] == _n)
            {
                _rows.RemoveAt(_rows.Count - 1);
                _numbers.RemoveAt(_numbers.Count - 1);
            }
        }

        string RowLimit => $"Only the first {limits.MaxRows} questions are read.";
        public void Warn(string w) => _warnings.Add(w);
        public Table Build()
        {
            // Cells longer than MaxCellChars are cut at that length when the table is built, not
            // when they are written.
            foreach (var r in _rows)
                for (int i = 0; i < r.Length; i++)
                    if (r[i].Length > limits.MaxCellChars) r[i] = r[i].Substring(0, limits.MaxCellChars);
            // The kept rows and their source numbers go into the table as built, together with
            // every warning.
            var table = new Table { Headers = QuestionTextFormats.Headers, Rows = _rows, RowNumbers = _numbers };
            table.Warnings.AddRange(_warnings);
            return table;
        }
    }
}
