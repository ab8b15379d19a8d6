/*
 * Keeps quiz question data and the slide text that shows it in step by walking each slide's
 * questions and comparing the prompt, each choice and each native answer part with the plain text
 * of its linked shape. _lastSynced holds, per id, the data value from the previous pass, and that
 * value decides the direction of each copy. If the data is unchanged since then, the shape was
 * edited and its text flows into the data; otherwise the data overwrites the shape. Reconcile
 * returns how many links it changed and can collect the ids of the slides it affected.
 */
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NortaRo.Core.Commands;

public sealed class QuestionTextLinks
{
    /// <summary>
    /// Keyed by question id, choice id, or "answer:" plus the answer object's id, with the data
    /// text from the last pass as the value. The same instance must be reused across passes. With
    /// an empty dictionary every mismatch takes the branch that rewrites the shape from data.
    /// </summary>
    private readonly Dictionary<string, string> _lastSynced = new(StringComparer.Ordinal);

    public int Reconcile(Project project) => Reconcile(project, null);
    public int Reconcile(Project project, ISet<string>? touched) => Reconcile(project, touched, null);

    public int Reconcile(Project project, ISet<string>? touched, IReadOnlySet<string>? only)
    {
        var count = 0;
        foreach (var slide in project.AllSlides())
        {
            // A null only means every slide is processed.
            if (only != null && !only.Contains(slide.Id)) continue;
            Dictionary<string, SlideObject>? shapeIndex = null;
            foreach (var q in slide.AllObjects().OfType<QuizQuestionObject>())
            {
                // Built lazily, once per slide that holds a question. Objects that share an id
                // keep the first one found.
                shapeIndex ??= slide.AllObjects().GroupBy(o => o.Id).ToDictionary(g => g.Key, g => g.First(), StringComparer.Ordinal);
                if (q.PromptBoxId is { } pid && shapeIndex.TryGetValue(pid, out var promptShape) && promptShape is TextBoxObject tb && promptShape.Text is { } rt)
                {
                    var label = rt.PlainText;
                    if (label != q.Prompt)
                    {
                        // Example: last synced "A", data still "A" and shape now "B" gives Prompt
                        // = "B". If the data had become "C", the box is rewritten to "C" instead.
                        // With no entry yet, the data wins.
                        if (_lastSynced.TryGetValue(q.Id, out var previousLabel) && previousLabel == q.Prompt)
                        {
                            q.Prompt = label;
                        }
                        else
                        {
                            tb.Text = rt.WithPlainText(q.Prompt);
                        }
                        count++;
                        touched?.Add(slide.Id);
                    }
                    // Recorded even when nothing differed, so the next pass has a baseline to
                    // compare against.
                    _lastSynced[q.Id] = q.Prompt;
                }

                if (Interactions.AnswerObjects.IsNative(q) && ReconcileAnswerParts(slide, q))
                {
                    count++;
                    touched?.Add(slide.Id);
                }
                if (q.ChoiceObjects) foreach (var choice in q.Choices)
                {
                    if (choice.ObjectId is { } oid && shapeIndex.TryGetValue(oid, out var shape) && shape.Text is { } srt)
                    {
                        var label = srt.PlainText;
                        if (label != choice.Text)
                        {
                            if (_lastSynced.TryGetValue(choice.Id, out var lastDataText) && lastDataText == choice.Text)
                            {
                                choice.Text = label;
                            }
                            else
                            {
                                shape.Text = srt.WithPlainText(choice.Text);
                            }
                            count++;
                            touched?.Add(slide.Id);
                        }
                        _lastSynced[choice.Id] = choice.Text;
                    }
                }
            }
        }
        return count;
    }

    private bool ReconcileAnswerParts(Slide slide, QuizQuestionObject q)
    {
        var changed = false;
        foreach (var item in Interactions.AnswerObjects.Owned(slide, q).ToList())
        {
            var key = Interactions.AnswerObjects.Key.Of(item.AnswerOf);
            if (item.Text is not { } rendered || Interactions.AnswerObjects.TextFor(q, key) is not { } data) continue;
            // The prefix keeps answer entries apart from question and choice ids in the shared
            // dictionary.
            var id = "answer:" + item.Id;
            var label = rendered.PlainText;
            if (label != data)
            {
                // If WriteText returns false, control goes to the else branch and the shape is
                // rewritten from the data.
                if (_lastSynced.TryGetValue(id, out var previous) && previous == data &&
                    Interactions.AnswerObjects.WriteText(q, key, label))
                {
                    // The data is read back because the stored value may differ from the label
                    // written. When it does, the shape is updated to match.
                    data = Interactions.AnswerObjects.TextFor(q, key) ?? label;
                    if (data != label) item.Text = rendered.WithPlainText(data);
                }
                else item.Text = rendered.WithPlainText(data);
                changed = true;
            }
            _lastSynced[id] = data;
        }
        // Lists are refreshed once per question, and only after at least one part changed.
        if (changed) Interactions.AnswerObjects.RefreshLists(slide, q);
        return changed;
    }
}
