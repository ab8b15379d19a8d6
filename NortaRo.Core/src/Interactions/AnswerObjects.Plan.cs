using System.Collections.ObjectModel;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Interactions;

public static partial class AnswerObjects
{
    /// <summary>One part of a fixed-slide plan: its slot key, the object made for it, and where the plan puts it.</summary>
    private sealed record Planned(Key Key, SlideObject Object)
    {
        public double X { get; init; } = Object.X;
        public double Y { get; init; } = Object.Y;
        public double W { get; init; } = Object.Width;
        public double H { get; init; } = Object.Height;

        /// <summary>The object made for this part when it was planned.</summary>
        public SlideObject Make() => Object;
    }

    /// <summary>One part of a responsive plan: its slot key, how to make and size its object, and, for a container, the parts inside it.</summary>
    private sealed record RNode(Key Key, Func<SlideObject> Make, Action<SlideObject> Size, List<RNode>? Kids = null)
    {
        /// <summary>This part and every part below it, parents first.</summary>
        public IEnumerable<RNode> All() => Kids is null ? [this] : Kids.SelectMany(k => k.All()).Prepend(this);
    }

    /// <summary>Adds the parts of a responsive plan that have no object: each is built (with its planned children) and inserted
    /// at its planned place in its container, or before the question for the group itself. Parts that exist keep their place and
    /// size and are searched for missing children.</summary>
    static void Mutate(RNode node, ObservableCollection<SlideObject> into, Dictionary<Key, SlideObject> byKey,
        QuizQuestionObject q, List<IModelCommand> cmds, List<(Key key, SlideObject obj)> fresh, int at = -1)
    {
        if (!byKey.TryGetValue(node.Key, out var have))
        {
            var made = new List<(Key, SlideObject)>();
            var obj = Build(node, q, null, made);
            int index = at >= 0 ? Math.Min(at, into.Count) : Math.Max(0, into.IndexOf(q));
            cmds.Add(new InsertItemCommand<SlideObject>(into, obj, index, "Add answer object"));
            foreach (var (key, o) in made) { byKey[key] = o; fresh.Add((key, o)); }
            return;
        }
        if (node.Kids is null || have is not ContainerObject box) return;
        for (int i = 0; i < node.Kids.Count; i++)
            Mutate(node.Kids[i], box.Children, byKey, q, cmds, fresh, i);
    }
}
