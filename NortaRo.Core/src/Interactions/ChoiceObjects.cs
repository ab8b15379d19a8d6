using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json.Nodes;
using NortaRo.Core.Commands;
using NortaRo.Core.IO;
using NortaRo.Core.Model;

namespace NortaRo.Core.Interactions;

/// <summary>
/// The real slide objects behind a question's answer rows.
/// </summary>
public static class ChoiceObjects
{
  public const double FontSize = 22;
  public const double RowGap = 12;
  public const double MinRowHeight = 40;
  /// <summary>The height of the question's feedback strip once its answers are objects.</summary>
  public const double StripHeight = 40;
  public const double StripGap = 16;
  /// <summary>The state name for the selected look under the pointer.</summary>
  public const string SelectedHover = "Selected Hover";
  private const string Accent = "@accent1";

  /// <summary>Whether a question type has choice rows that can become answer objects.</summary>
  public static bool Supports(QuestionType type) => QuestionTypes.UsesChoices(type);

  /// <summary>Multi-response questions draw squares; every single-answer question and the survey options draw circles.</summary>
  public static bool IsMulti(QuestionType type) => type is QuestionType.MultipleResponse or QuestionType.PickManySurvey;

  /// <summary>True while a question runs on its canvas answer objects rather than drawn answers.</summary>
  public static bool IsNative(QuizQuestionObject q) => q.ChoiceObjects && Supports(q.QuestionType);

  /// <summary>Whether this question can run on object answers: its type supports them and it belongs to a layer that renders the objects.</summary>
  public static bool CanUse(Slide slide, QuizQuestionObject q) => Supports(q.QuestionType) && AnswerObjects.HasHome(slide, q);

  /// <summary>The radio group every answer of a question shares, so exactly one can hold.</summary>
  public static string GroupFor(QuizQuestionObject q) => q.Id;

  /// <summary>The question a radio or checkbox answers, or null for ordinary content.</summary>
  public static string? OwnerOf(SlideObject o) => o switch { RadioButtonObject r => r.QuestionId, CheckboxObject c => c.QuestionId, _ => null };

  /// <summary>The question and the row behind an answer object, or null when the object is not an answer row.</summary>
  public static (QuizQuestionObject Question, QuizChoice Choice)? ChoiceOf(Slide slide, SlideObject o)
  {
    var qid = OwnerOf(o);
    if (qid is null)
      return null;
    var q = slide.AllObjects().OfType<QuizQuestionObject>().FirstOrDefault(x => x.Id == qid);
    if (q is null || !IsNative(q))
      return null;
    var c = q.Choices.FirstOrDefault(c => c.ObjectId == o.Id);
    return c is null ? null : (q, c);
  }

  /// <summary>The canvas objects a question's rows point at, in row order; a missing one stays null.</summary>
  public static IReadOnlyList<SlideObject?> ObjectsOf(Slide slide, QuizQuestionObject q)
  {
    var byId = new Dictionary<string, SlideObject>(StringComparer.Ordinal);
    foreach (var o in slide.AllObjects())
      byId.TryAdd(o.Id, o);
    return q.Choices.Select(c => c.ObjectId is not null && byId.TryGetValue(c.ObjectId, out var o) ? o : null).ToList();
  }

  /// <summary>
  /// Builds one answer object for a row, lettered by its place at creation.
  /// </summary>
  /// <param name="q">The question the object answers.</param>
  /// <param name="choice">The row the object renders.</param>
  /// <param name="multi">True for multi-response questions, where the object is a square.</param>
  /// <param name="x">Left edge in slide points.</param>
  /// <param name="y">Top edge in slide points.</param>
  /// <param name="width">Width in slide points.</param>
  /// <param name="height">Height in slide points.</param>
  /// <returns>The new radio or checkbox object, carrying the ordinary style states.</returns>
  public static SlideObject Create(QuizQuestionObject q, QuizChoice choice, bool multi, double x, double y, double width, double height)
  {
    SlideObject o = multi
      ? new CheckboxObject { QuestionId = q.Id }
      : new RadioButtonObject { QuestionId = q.Id, GroupName = GroupFor(q) };
    o.X = x; o.Y = y; o.Width = width; o.Height = height;
    o.Name = $"Choice {ChoiceLetters.For(Math.Max(0, q.Choices.IndexOf(choice)))}";
    // The object's bold and text colour come from the row's Normal state.
    ChoiceStateStyle? st = ChoiceStates.Find(choice, "Normal");
    o.Text = RichText.FromPlain(choice.Text, FontSize, st?.Bold == true, st?.TextColor);
    foreach (var state in DefaultStates())
      o.States.Add(state);
    ApplyChoiceLooks(o, choice);
    return o;
  }

  /// <summary>The states every answer object starts with.</summary>
  public static IEnumerable<ObjectState> DefaultStates()
  {
    yield return new ObjectState { Name = "Hover", Props = { Stroke = Accent } };
    yield return new ObjectState { Name = "Down", Props = { Stroke = Accent, Opacity = 0.8 } };
    yield return new ObjectState { Name = "Selected", Props = { Stroke = Accent } };
    yield return new ObjectState { Name = SelectedHover, Props = { Stroke = Accent, Opacity = 0.9 } };
    yield return new ObjectState { Name = "Disabled", Props = { Opacity = 0.6 } };
  }

  /// <summary>Carries the row's Normal and state looks onto the answer object.</summary>
  private static void ApplyChoiceLooks(SlideObject o, QuizChoice choice)
  {
    foreach (var style in choice.States)
    {
      // Styles are matched by name without regard to case, so "normal" also counts as the base
      // look.
      if (string.Equals(style.Name, "Normal", StringComparison.OrdinalIgnoreCase))
      {
        if (style.Fill is { } fill)
          o.Fill = fill;
        if (style.BorderColor is { } border)
        {
          o.Stroke = border;
          // A visible border needs a nonzero width, so a width of zero is raised to 1 and a
          // thicker one is kept.
          o.StrokeWidth = Math.Max(1.0, o.StrokeWidth);
        }
      }
      else if (style.Fill is not null || style.BorderColor is not null)
      {
        var state = o.States.FirstOrDefault(s => string.Equals(s.Name, style.Name, StringComparison.OrdinalIgnoreCase));
        if (state is null)
        {
          state = new ObjectState { Name = style.Name };
          o.States.Add(state);
        }
        if (style.Fill is { } fill)
          state.Props.Fill = fill;
        if (style.BorderColor is { } border)
        {
          state.Props.Stroke = border;
          // An explicit state width is left as it is. The default of 1 is set only when none
          // exists.
          state.Props.StrokeWidth ??= 1.0;
        }
      }
    }
  }

  /// <summary>The height a row's text needs at the stage font and the row's width.</summary>
  public static double RowHeight(string? text, double width)
  {
    double box = ChoiceGlyph.NominalSize(FontSize);
    // The label starts after the glyph, with an 8pt right margin. The width is floored at 40 so a
    // narrow row still holds some text.
    double textWidth = Math.Max(40, width - ChoiceGlyph.LabelOffset(box) - 8);
    // Estimated character width at the stage font, with a margin against early wrapping.
    int perLine = Math.Max(4, (int)(textWidth / 11.440000000000001));
    int lines = (text ?? string.Empty).Replace("\r\n", "\n", StringComparison.Ordinal).Split('\n')
      .Sum(l => Math.Max(1, (int)Math.Ceiling(l.Length / (double)perLine)));
    // Each line takes 1.25 × 22 = 27.5pt plus 10pt of padding. Three lines give ceil(92.5) = 93,
    // and the result never falls below 40.
    return Math.Max(40, Math.Ceiling(lines * FontSize * 1.25 + 10));
  }

  /// <summary>
  /// Moves the question to its answer objects: one radio or checkbox per row, laid out below the question, linked by id.
  /// </summary>
  /// <param name="slide">The slide the question sits on; decides stacked flow against scalable placement.</param>
  /// <param name="q">The question to convert.</param>
  /// <returns>
  /// The composition that adds the objects, links the rows and moves the question's strip below them, or null when the question cannot convert.
  /// </returns>
  public static IModelCommand? Convert(Slide slide, QuizQuestionObject q)
  {
    // Conversion is refused if any row already links an object, so a half-linked question is left
    // for Reconcile rather than duplicated.
    if (q.ChoiceObjects || !CanUse(slide, q) || q.Choices.Count == 0 || q.Choices.Any(c => c.ObjectId is not null))
      return null;
    if (slide.Mode == SlideLayoutMode.Responsive)
      return ConvertResponsive(slide, q);
    var layer = HomeLayer(slide, q);
    bool multi = IsMulti(q.QuestionType);
    double x = q.X + RowGap;
    double width = Math.Max(120, q.Width - RowGap * 2);
    double y = q.Y + RowGap;
    // A prompt drawn inside the question takes space above the first row. A linked prompt box does
    // not.
    if (q.PromptBoxId is null && q.Prompt.Length > 0)
      y += RowHeight(q.Prompt, width) + RowGap;
    // One row per choice, stacked under the question; the question itself becomes the strip below them.
    var made = new List<(QuizChoice Choice, SlideObject Object)>();
    foreach (var c in q.Choices)
    {
      double rowHeight = RowHeight(c.Text, width);
      made.Add((c, Create(q, c, multi, x, y, width, rowHeight)));
      y += rowHeight + RowGap;
    }
    // The strip's top sits StripGap below the last row's bottom. The trailing RowGap is taken back
    // off first.
    double stripY = y - RowGap + StripGap;
    // ShuffleChoices is captured but not changed by the command.
    var old = (q.Y, q.Height, q.HeightMode, q.ShuffleChoices);
    int index = layer.Objects.IndexOf(q);
    var cmds = new List<IModelCommand>();
    for (int i = 0; i < made.Count; i++)
      cmds.Add(new InsertItemCommand<SlideObject>(layer.Objects, made[i].Object, index + 1 + i, "Add choice object"));
    cmds.Add(new DelegateCommand("Use choice objects", () =>
    {
      foreach (var (c, o) in made)
        c.ObjectId = o.Id;
      q.ChoiceObjects = true;
      q.Y = stripY;
      q.Height = StripHeight;
      q.HeightMode = SizeMode.Fixed;
    }, () =>
    {
      foreach (var (c, _) in made)
        c.ObjectId = null;
      q.ChoiceObjects = false;
      q.Y = old.Y;
      q.Height = old.Height;
      q.HeightMode = old.HeightMode;
    }));
    return new CompositeCommand("Use choice objects", cmds);
  }

  /// <summary>
  /// Converts the question to its answer objects at once, outside the undo stack.
  /// </summary>
  /// <param name="slide">The slide the question belongs to.</param>
  /// <param name="q">The question to convert.</param>
  /// <returns>True when the conversion landed.</returns>
  public static bool MakeNative(Slide slide, QuizQuestionObject q)
  {
    if (q.ChoiceObjects || !CanUse(slide, q) || q.Choices.Count == 0 || q.Choices.Any(c => c.ObjectId is not null))
      return false;
    // The prompt box is linked before the objects land, so the layout below it accounts for it.
    QuestionSlideGenerator.LinkPromptBox(slide, q)?.Execute();
    var cmd = Convert(slide, q);
    if (cmd is null)
      return false;
    cmd.Execute();
    return true;
  }

  /// <summary>
  /// Appends the commands that bring a question's answer objects in line with its choice list — create, swap, link, release — and what that certainly changes with them.
  /// </summary>
  /// <param name="slide">The slide the question sits on; chooses pinned placement against stacked flow.</param>
  /// <param name="q">The question being edited.</param>
  /// <param name="cmds">The command list to append to.</param>
  public static void Reconcile(Slide slide, QuizQuestionObject q, List<IModelCommand> cmds)
  {
    bool scale = slide.Mode == SlideLayoutMode.Responsive;
    Layer? layer = scale ? null : HomeLayer(slide, q);
    if (!IsNative(q) || layer is null && (!scale || AnswerObjects.FlowParent(slide, q) is null))
      return;
    bool multi = IsMulti(q.QuestionType);
    var objects = ObjectsOf(slide, q).ToList();
    // Responsive answers live inside one flow container at the question's place;
    // scale mode keeps the loose column every conversion lays out.
    var group = scale ? GroupOf(slide, q) : null;
    // An object shared by several rows stays with the first of them; the others get fresh objects.
    SlideObject? last = null;
    double strip = 0;
    for (int i = 0; i < q.Choices.Count; i++)
    {
      var c = q.Choices[i];
      var o = objects[i];
      // When two rows point at one object, the later row is treated as having no object. It then
      // takes the fresh-object path, so each row ends up owning a distinct object.
      if (o is not null && objects.Take(i).Contains(o))
        o = null;
      if (o is null)
      {
        // With no earlier answer, the first later surviving object is cloned instead. NewBelow
        // falls back to building a plain object only when the question has no answer object at
        // all.
        SlideObject fresh = NewBelow(slide, q, c, multi, last
          ?? objects.Skip(i + 1).FirstOrDefault(x => x is not null));
        if (scale)
        {
          if (group is null)
          {
            // The guard at the top of the method means FlowParent is non-null whenever scale is
            // true.
            var flow = AnswerObjects.FlowParent(slide, q)!.Children;
            var made = NewGroup(q);
            group = made;
            // Index 0 is used when the question is missing from the flow, because IndexOf returns
            // -1 and is floored by Math.Max. Either way, the group lands before the question.
            cmds.Add(new DelegateCommand("Add choice group", () => flow.Insert(Math.Max(0, flow.IndexOf(q)), made), () => flow.Remove(made)));
          }
          var parent = group.Children;
          var next = objects.Skip(i + 1).FirstOrDefault(x => x is not null);
          var prev = last;
          FitResponsive(fresh);
          cmds.Add(new DelegateCommand("Add choice object", () =>
          {
            // The insert position is worked out when the command runs, not when it is built.
            // Earlier commands in the same batch may have shifted the list by then. The object
            // goes after the previous answer if present, else before the next one, else at the
            // end.
            int at = prev is not null && parent.Contains(prev) ? parent.IndexOf(prev) + 1
              : next is not null && parent.Contains(next) ? parent.IndexOf(next) : parent.Count;
            parent.Insert(at, fresh);
          }, () => parent.Remove(fresh)));
        }
        else
        {
          // The fresh object follows the previous answer only when that answer sits directly in
          // the question's layer. Otherwise it goes just before the question. That index is 0 if
          // the question is not found.
          int at = last is not null && FindList(slide, last) is { } parent && ReferenceEquals(parent, layer!.Objects)
            ? layer.Objects.IndexOf(last) + 1 : Math.Max(0, layer!.Objects.IndexOf(q));
          cmds.Add(new InsertItemCommand<SlideObject>(layer.Objects, fresh, at, "Add choice object"));
        }
        string? oldId = c.ObjectId;
        cmds.Add(new DelegateCommand("Link choice object", () => c.ObjectId = fresh.Id, () => c.ObjectId = oldId));
        // The strip belongs at the bottom of the answers; push it down when an answer
        // object would otherwise appear on top of it.
        if (!scale && q.Y >= fresh.Y - 1)
          strip = Math.Max(strip, fresh.Y + fresh.Height + StripGap - q.Y);
        // Recording the new object here lets later rows see it both as the previous neighbour and
        // in the duplicate check.
        objects[i] = fresh;
        last = fresh;
        continue;
      }
      // An object of the wrong kind for the question is swapped for one of the right kind.
      if (multi ? o is not CheckboxObject : o is not RadioButtonObject)
      {
        var holder = FindList(slide, o);
        if (holder is not null)
        {
          var swapped = SwapKind(o, multi, q);
          var target = o;
          cmds.Add(new DelegateCommand("Change choice object", () => Replace(holder, target, swapped), () => Replace(holder, swapped, target)));
          o = objects[i] = swapped;
        }
      }
      // A swapped object already carries the question id, so this only fires for objects that were
      // relinked from elsewhere.
      if (OwnerOf(o) != q.Id)
        cmds.Add(SetPropertyCommand.Create(o, o is RadioButtonObject ? nameof(RadioButtonObject.QuestionId) : nameof(CheckboxObject.QuestionId), q.Id, "Link choice object"));
      if (o is RadioButtonObject radio && radio.GroupName != GroupFor(q))
        cmds.Add(SetPropertyCommand.Create(radio, nameof(RadioButtonObject.GroupName), GroupFor(q), "Link choice object"));
      // Keep the answer's own text in line with the row's wording.
      if (o.Text is not { } text)
        cmds.Add(SetText(o, RichText.FromPlain(c.Text, FontSize)));
      else if (text.PlainText != c.Text)
        cmds.Add(SetText(o, text.WithPlainText(c.Text)));
      last = o;
    }
    // A single move is used, sized by the largest overlap, so several added rows shift the strip
    // once rather than cumulatively.
    if (strip > 0)
    {
      double oldY = q.Y;
      double newY = q.Y + strip;
      cmds.Add(new DelegateCommand("Move question strip", () => q.Y = newY, () => q.Y = oldY));
    }
    // Objects that still name the question but belong to no row let go of it.
    var used = q.Choices.Select(c => c.ObjectId).OfType<string>().ToHashSet(StringComparer.Ordinal);
    foreach (var stray in slide.AllObjects().Where(x => OwnerOf(x) == q.Id && !used.Contains(x.Id)).ToList())
      cmds.Add(SetPropertyCommand.Create(stray, stray is RadioButtonObject ? nameof(RadioButtonObject.QuestionId) : nameof(CheckboxObject.QuestionId), null!, "Release choice object"));
  }

  private static IModelCommand SetText(SlideObject o, RichText after)
  {
    var before = o.Text;
    return new DelegateCommand("Update choice text", () => o.Text = after, () => o.Text = before);
  }

  /// <summary>A new answer object for a row: below the last existing answer, or above the strip when there is none.</summary>
  private static SlideObject NewBelow(Slide slide, QuizQuestionObject q, QuizChoice c, bool multi, SlideObject? like)
  {
    if (like is null)
    {
      double w = Math.Max(120, q.Width - RowGap * 2);
      // With no answer to copy, the object is placed above the strip, which is the question
      // itself. It is floored at 0 so it never goes above the slide top.
      double y = Math.Max(0, q.Y - RowHeight(c.Text, w) - StripGap);
      return Create(q, c, multi, q.X + RowGap, y, w, RowHeight(c.Text, w));
    }
    // Clone the neighbour so every row keeps the first one's look and font.
    var o = ModelCloner.CloneObject(like, true)!;
    if (multi ? o is not CheckboxObject : o is not RadioButtonObject)
      o = SwapKind(o, multi, q, false);
    if (o is RadioButtonObject radio) { radio.QuestionId = q.Id; radio.GroupName = GroupFor(q); radio.IsChecked = false; radio.Value = null; }
    if (o is CheckboxObject check) { check.QuestionId = q.Id; check.IsChecked = false; check.VariableName = null; }
    // The clone goes under the lowest object that already answers this question, not just under
    // its neighbour. This keeps an inserted row from overlapping rows lower down. An empty set
    // falls back to the neighbour's bottom.
    double below = slide.AllObjects().Where(x => OwnerOf(x) == q.Id).Select(x => x.Y + x.Height).DefaultIfEmpty(like.Y + like.Height).Max();
    o.Y = Math.Max(like.Y + like.Height, below) + RowGap;
    o.Name = $"Choice {ChoiceLetters.For(Math.Max(0, q.Choices.IndexOf(c)))}";
    o.Text = (like.Text ?? RichText.FromPlain(string.Empty, FontSize)).WithPlainText(c.Text);
    return o;
  }

  /// <summary>Re-kinds an answer object: radio ↔ checkbox share one record shape, so everything but the kind-specific fields survives the change.</summary>
  public static SlideObject SwapKind(SlideObject o, bool toCheckbox, QuizQuestionObject q, bool keepId = true)
  {
    var node = System.Text.Json.Nodes.JsonNode.Parse(ProjectSerializer.SerializeFragmentCompact(o))!.AsObject();
    foreach (var key in new[] { "isChecked", "groupName", "value", "variableName", "questionId" })
      node.Remove(key);
    var fields = node.Where(kv => kv.Key != "$type").Select(kv => (kv.Key, Value: kv.Value?.DeepClone())).ToList();
    var replacement = new JsonObject { ["$type"] = toCheckbox ? "checkbox" : "radio" };
    // Every field except the type tag is copied across, so the id, position, size, text and states
    // carry over to the new kind. Only the kind-specific fields removed above are rebuilt below.
    foreach (var (key, value) in fields)
      replacement[key] = value;
    // The object is rebuilt through the project serializer from the tagged fragment. The "$type"
    // written above therefore decides whether a radio or a checkbox comes back.
    var made = ProjectSerializer.DeserializeFragment<SlideObject>(replacement.ToJsonString())!;
    // A clone placed beside its source needs its own id, because rows link to objects by id. A
    // swap that replaces an object in place keeps the id, so existing links still resolve.
    if (!keepId)
      made.Id = Ids.New();
    if (made is RadioButtonObject radio) { radio.QuestionId = q.Id; radio.GroupName = GroupFor(q); }
    if (made is CheckboxObject check) check.QuestionId = q.Id;
    return made;
  }

  private static void Replace(IList<SlideObject> list, SlideObject from, SlideObject to)
  {
    int i = list.IndexOf(from);
    if (i >= 0)
      list[i] = to;
  }

  /// <summary>
  /// Moves a row. For a linked question the objects trade places to match the new row order, so every row keeps its own object.
  /// </summary>
  /// <param name="slide">The question's slide; null moves only the row.</param>
  /// <param name="q">The question being edited.</param>
  /// <param name="choice">The row moving.</param>
  /// <param name="newIndex">The row's index after the move.</param>
  /// <returns>
  /// The command moving the row and, where the objects can follow, moving them to the matching slots. Undo restores both.
  /// </returns>
  public static IModelCommand MoveChoice(Slide? slide, QuizQuestionObject q, QuizChoice choice, int newIndex)
  {
    var move = new MoveItemCommand<QuizChoice>(q.Choices, choice, newIndex, "Move row");
    if (slide is null || !IsNative(q))
      return move;
    var objects = ObjectsOf(slide, q);
    if (objects.Any(o => o is null))
      return move;
    if (slide.Mode == SlideLayoutMode.Responsive)
      return MoveResponsive(slide, q, choice, newIndex, move, objects!);
    // Every object is non-null here, because the caller returned early when any row lacked an
    // object.
    var byChoice = q.Choices.Select((c, i) => (c, objects[i]!)).ToDictionary(t => t.Item1, t => t.Item2);
    // These are the slot positions in the current row order. A move swaps which object stands in
    // each slot, not the slots themselves.
    var places = objects.Select(o => (o!.X, o.Y)).ToList();
    var before = q.Choices.ToList();
    var after = before.ToList();
    after.Remove(choice);
    // The clamp matches a move to any index past the end, so the object order agrees with the row
    // list even for an out-of-range newIndex.
    after.Insert(Math.Clamp(newIndex, 0, after.Count), choice);
    void Apply(List<QuizChoice> order)
    {
      for (int i = 0; i < order.Count && i < places.Count; i++)
      {
        byChoice[order[i]].X = places[i].X;
        byChoice[order[i]].Y = places[i].Y;
      }
    }
    return new CompositeCommand("Move row", new IModelCommand[]
    {
      move,
      new DelegateCommand("Swap choice places", () => Apply(after), () => Apply(before))
    });
  }

  /// <summary>
  /// The commands that take a question's answer objects and its answers group off the slide.
  /// </summary>
  /// <param name="slide">The slide carrying the question and its objects.</param>
  /// <param name="q">The question whose objects go.</param>
  public static IEnumerable<IModelCommand> RemoveAll(Slide slide, QuizQuestionObject q)
  {
    foreach (var o in slide.AllObjects().Where(o => OwnerOf(o) == q.Id || IsGroupOf(o, q)).ToList())
    {
      var holder = FindList(slide, o);
      if (holder is not null)
        yield return new RemoveItemCommand<SlideObject>(holder, o, "Delete choice object");
    }
  }

  /// <summary>
  /// Converts a linked question to drawn answers: the objects go and the links drop.
  /// </summary>
  /// <param name="slide">The slide carrying the question and its objects.</param>
  /// <param name="q">The question to convert.</param>
  /// <returns>
  /// The command removing the objects and dropping the links, or null when the question is not linked.
  /// </returns>
  public static IModelCommand? ToDrawn(Slide slide, QuizQuestionObject q)
  {
    if (!q.ChoiceObjects)
      return null;
    var objects = ObjectsOf(slide, q).OfType<SlideObject>().ToList();
    var cmds = RemoveAll(slide, q).ToList();
    foreach (var c in q.Choices.Where(c => c.ObjectId is not null))
      cmds.Add(SetPropertyCommand.Create(c, nameof(QuizChoice.ObjectId), null!, "Answer group"));
    cmds.Add(SetPropertyCommand.Create(q, nameof(QuizQuestionObject.ChoiceObjects), false, "Answer group"));
    if (objects.Count > 0 && slide.Mode == SlideLayoutMode.Fixed)
    {
      // The question grows to cover the area its objects took.
      double top = Math.Min(q.Y, objects.Min(o => o.Y));
      double bottom = Math.Max(q.Y + q.Height, objects.Max(o => o.Y + o.Height));
      cmds.Add(SetPropertyCommand.Create(q, nameof(QuizQuestionObject.Y), top, "Answer group"));
      cmds.Add(SetPropertyCommand.Create(q, nameof(QuizQuestionObject.Height), bottom - top, "Answer group"));
    }
    return new CompositeCommand("Use drawn answers", cmds);
  }

  /// <summary>
  /// Rearranges a list so its leading items stand in the given order.
  /// </summary>
  /// <param name="list">The holding list, pre-move order.</param>
  /// <param name="items">The objects in the order they now stand.</param>
  internal static void Reorder(IList<SlideObject> list, IReadOnlyList<SlideObject> items)
  {
    for (int i = 0; i < items.Count && i < list.Count; i++)
    {
      // Items already placed before position i are never moved again. Because of this, each pass
      // only pulls one item forward into place.
      int from = list.IndexOf(items[i]);
      if (from == i || from < 0)
        continue;
      // An observable list moves the item in place; any other list removes and reinserts it.
      if (list is ObservableCollection<SlideObject> oc)
        oc.Move(from, i);
      else
      {
        var moved = list[from];
        list.RemoveAt(from);
        list.Insert(i, moved);
      }
    }
  }

  private static bool IsGroupOf(SlideObject o, QuizQuestionObject q) =>
    o is ContainerObject && o.AnswerOf is { Role: "aoGroup" } g && g.QuestionId == q.Id;

  /// <summary>The flow container holding a converted question's answers, or null.</summary>
  public static ContainerObject? GroupOf(Slide slide, QuizQuestionObject q) =>
    slide.AllObjects().OfType<ContainerObject>().FirstOrDefault(c => IsGroupOf(c, q));

  /// <summary>
  /// A fresh answers group: a full-width column that hugs its children.
  /// </summary>
  /// <param name="q">The question the group answers.</param>
  /// <returns>A flow column, not yet placed on its slide.</returns>
  private static ContainerObject NewGroup(QuizQuestionObject q) => new()
  {
    Name = "Answers",
    Mode = ContainerMode.Flow,
    Direction = LayoutDirection.Column,
    Gap = RowGap,
    WidthMode = SizeMode.Fill,
    Width = 100,
    HeightMode = SizeMode.Hug,
    AnswerOf = new AnswerPart { QuestionId = q.Id, Role = "aoGroup" }
  };

  /// <summary>Makes an answer object size-correct inside its container: fills it, wraps, no fixed place.</summary>
  private static void FitResponsive(SlideObject o)
  {
    o.WidthMode = SizeMode.Fill;
    o.Width = 100;
    o.HeightMode = SizeMode.Hug;
    o.MinHeight = MinRowHeight;
    o.X = 0;
    o.Y = 0;
  }

  /// <summary>
  /// Converts a responsive question: one answer object per row inside a fresh answers group, placed just before the question.
  /// </summary>
  /// <param name="slide">The slide carrying the question.</param>
  /// <param name="q">The question to convert.</param>
  /// <returns>
  /// The composition landing the group, the objects and the links, or null when the question has no flow container.
  /// </returns>
  private static IModelCommand? ConvertResponsive(Slide slide, QuizQuestionObject q)
  {
    var parent = AnswerObjects.FlowParent(slide, q);
    if (parent is null)
      return null;
    bool multi = IsMulti(q.QuestionType);
    var group = NewGroup(q);
    var made = new List<(QuizChoice Choice, SlideObject Object)>();
    foreach (var c in q.Choices)
    {
      var o = Create(q, c, multi, 0, 0, 100, MinRowHeight);
      FitResponsive(o);
      group.Children.Add(o);
      made.Add((c, o));
    }
    var list = parent.Children;
    return new CompositeCommand("Use choice objects", new IModelCommand[]
    {
      new DelegateCommand("Add choice objects", () => list.Insert(Math.Max(0, list.IndexOf(q)), group),
        () => list.Remove(group)),
      new DelegateCommand("Use choice objects", () =>
      {
        foreach (var (c, o) in made)
          c.ObjectId = o.Id;
        q.ChoiceObjects = true;
      }, () =>
      {
        foreach (var (c, _) in made)
          c.ObjectId = null;
        q.ChoiceObjects = false;
      })
    });
  }

  /// <summary>
  /// Wraps a question's loose answer objects in a flow container, in row order, for responsive questions.
  /// </summary>
  /// <param name="q">The question.</param>
  /// <param name="loose">The loose objects standing among the slide's content.</param>
  /// <returns>The filled container, or null when no row's object is loose.</returns>
  public static ContainerObject? AdoptResponsive(QuizQuestionObject q, IList<SlideObject> loose)
  {
    if (!IsNative(q))
      return null;
    var byId = loose.ToDictionary(o => o.Id, StringComparer.Ordinal);
    var group = NewGroup(q);
    foreach (var c in q.Choices)
    {
      if (c.ObjectId is not null && byId.TryGetValue(c.ObjectId, out var o))
      {
        // Adopted objects are taken out of the loose list, so the caller doesn't place them twice.
        loose.Remove(o);
        FitResponsive(o);
        group.Children.Add(o);
      }
    }
    return group.Children.Count > 0 ? group : null;
  }

  private static IModelCommand MoveResponsive(Slide slide, QuizQuestionObject q, QuizChoice choice, int newIndex, IModelCommand move, IReadOnlyList<SlideObject> objects)
  {
    var list = FindList(slide, objects[0]!);
    // Objects are reordered only when they all share one holding list. Otherwise the row moves
    // alone.
    if (list is null || objects.Any(o => FindList(slide, o!) != list))
      return move;
    // The slots are the list indices that answers occupy now. Each one is refilled with the object
    // of the row that ends up in that position. Non-answer items between them stay put.
    var slots = objects.Select(o => list.IndexOf(o!)).ToList();
    var byChoice = q.Choices.Select((c, i) => (c, objects[i]!)).ToDictionary(t => t.Item1, t => t.Item2);
    var before = q.Choices.ToList();
    var after = before.ToList();
    after.Remove(choice);
    after.Insert(Math.Clamp(newIndex, 0, after.Count), choice);
    var start = list.ToList();
    List<SlideObject> Sequence(List<QuizChoice> order)
    {
      var seq = start.ToList();
      for (int i = 0; i < order.Count && i < slots.Count; i++)
        seq[slots[i]] = byChoice[order[i]];
      return seq;
    }
    // Both orders are computed up front from the starting list, so redo and undo each restore a
    // fixed arrangement rather than depending on the current state.
    var will = Sequence(after);
    var was = Sequence(before);
    return new CompositeCommand("Move row", new IModelCommand[]
    {
      move,
      new DelegateCommand("Swap choice places", () => Reorder(list, will), () => Reorder(list, was))
    });
  }

  /// <summary>
  /// The answer object behind a deleted row: it goes with the row rather than leaving a stray object.
  /// </summary>
  /// <param name="project">The project searched for the object.</param>
  /// <param name="choice">The deleted row.</param>
  public static IModelCommand? RemoveObjectOf(Project project, QuizChoice choice)
  {
    if (choice.ObjectId is not { } id)
      return null;
    foreach (var slide in project.AllSlides())
    {
      var obj = slide.AllObjects().FirstOrDefault(o => o.Id == id);
      // An object counts only if its owning question on the same slide actually contains this row.
      // An id reused elsewhere is never removed.
      if (obj is null || OwnerOf(obj) is null || !slide.AllObjects().OfType<QuizQuestionObject>().Any(q => q.Id == OwnerOf(obj) && q.Choices.Contains(choice)))
        continue;
      var list = FindList(slide, obj);
      return list is null ? null : new RemoveItemCommand<SlideObject>(list, obj, "Delete choice object");
    }
    return null;
  }

  /// <summary>
  /// Maps a question type change onto its answer objects: convert a drawn question whose new type supports objects, relink the kept objects to the new rows, or drop the objects when the new type has no choice rows.
  /// </summary>
  /// <param name="slide">The slide the question sits on.</param>
  /// <param name="q">The question being retyped.</param>
  /// <param name="type">The new type.</param>
  /// <param name="freshChoices">The rebuild's new rows, whose object ids are set from the kept objects by position.</param>
  /// <returns>
  /// The commands that carry the objects to the new type: objects beyond the new rows go, and a type without choice rows loses them all.
  /// </returns>
  public static IEnumerable<IModelCommand> TypeChange(Slide slide, QuizQuestionObject q, QuestionType type, IList<QuizChoice> freshChoices)
  {
    if (!q.ChoiceObjects)
    {
      // Conversion is deferred, because the retype has to have replaced the rows before Convert
      // can inspect them.
      if (Supports(type) && AnswerObjects.HasHome(slide, q))
        yield return new LateCommand("Use choice objects", () => Convert(slide, q));
      yield break;
    }
    var objects = ObjectsOf(slide, q);
    if (Supports(type))
    {
      // Kept objects are assigned to the new rows by position. Any rows beyond the old object
      // count stay unlinked.
      for (int i = 0; i < freshChoices.Count && i < objects.Count; i++)
        freshChoices[i].ObjectId = objects[i]?.Id;
      // Objects beyond the new rows have no row left to answer.
      foreach (var extra in objects.Skip(freshChoices.Count).OfType<SlideObject>())
      {
        var list = FindList(slide, extra);
        if (list is not null)
          yield return new RemoveItemCommand<SlideObject>(list, extra, "Delete choice object");
      }
    }
    else
    {
      // The new type has no choice rows, so the objects go.
      // Captured before the removal below takes the objects out of the layer.
      var present = objects.OfType<SlideObject>().ToList();
      foreach (var c in RemoveAll(slide, q))
        yield return c;
      yield return SetPropertyCommand.Create(q, nameof(QuizQuestionObject.ChoiceObjects), false, "Answer group");
      if (present.Count > 0 && slide.Mode == SlideLayoutMode.Fixed)
      {
        // The question grows to cover the area its objects took.
        double top = Math.Min(q.Y, present.Min(o => o.Y));
        double bottom = Math.Max(q.Y + q.Height, present.Max(o => o.Y + o.Height));
        yield return SetPropertyCommand.Create(q, nameof(QuizQuestionObject.Y), top, "Answer group");
        yield return SetPropertyCommand.Create(q, nameof(QuizQuestionObject.Height), bottom - top, "Answer group");
      }
    }
  }

  /// <summary>The slide holding a question, searching the question banks too.</summary>
  public static Slide? SlideOf(Project project, QuizQuestionObject q) =>
    project.AllSlidesAndBankSlides().FirstOrDefault(s => s.AllObjects().Contains(q));

  /// <summary>The layer a question's objects belong on: the one holding the question.</summary>
  public static Layer? HomeLayer(Slide slide, QuizQuestionObject q) =>
    slide.AllLayers().FirstOrDefault(l => l.Objects.Contains(q));

  /// <summary>The object list a layer or container holds directly.</summary>
  public static IList<SlideObject>? FindList(Slide slide, SlideObject o)
  {
    foreach (var layer in slide.AllLayers())
    {
      if (layer.Objects.Contains(o))
        return layer.Objects;
      // Only one level of containers per layer is searched directly here, through the layer's
      // AllObjects. The direct holder is returned.
      foreach (var container in layer.AllObjects().OfType<ContainerObject>())
        if (container.Children.Contains(o))
          return container.Children;
    }
    return null;
  }

  /// <summary>Wraps a command that cannot be built until the edits ahead of it have run.</summary>
  internal sealed class LateCommand : IModelCommand
  {
    private readonly string _description;
    private readonly Func<IModelCommand?> _make;
    private IModelCommand? _cmd;
    private bool _made;

    /// <summary>
    /// Captures the label and the factory; the inner command is built on first execute so the model edited ahead of it is already in place.
    /// </summary>
    /// <param name="description">The undo stack's label for the wrapped command.</param>
    /// <param name="make">Builds the wrapped command, or null when there is nothing to do.</param>
    public LateCommand(string description, Func<IModelCommand?> make)
    {
      _description = description;
      _make = make;
    }

    /// <inheritdoc />
    public string Description => _description;

    /// <summary>Builds the wrapped command on the first run, then runs it; the build is cached so a redo replays the same one.</summary>
    public void Execute()
    {
      if (!_made)
      {
        // The factory result, including null, is cached after the first run. Redo therefore
        // replays the very same command, and undo has something consistent to reverse.
        _cmd = _make();
        _made = true;
      }
      _cmd?.Execute();
    }

    /// <summary>Undoes the wrapped command, or does nothing when the factory produced none.</summary>
    public void Undo() => _cmd?.Undo();
  }
}
