// Stand-in for SharpGLTF.Toolkit (SharpGLTF.Geometry): node animation tracks, written from its
// callers on top of SharpGLTF.Core.
using System.Numerics;
using SharpGLTF.Schema2;

namespace SharpGLTF.Geometry;

/// <summary>Adds keyed rotation, translation and scale tracks to a node, in the animation of the given name.</summary>
public static class NodeToolkit
{
    public static Node WithRotationAnimation(this Node node, string animation, IReadOnlyDictionary<float, Quaternion> keyframes)
    {
        UseAnimation(node, animation).CreateRotationChannel(node, keyframes, true);
        return node;
    }

    public static Node WithTranslationAnimation(this Node node, string animation, IReadOnlyDictionary<float, Vector3> keyframes)
    {
        UseAnimation(node, animation).CreateTranslationChannel(node, keyframes, true);
        return node;
    }

    public static Node WithScaleAnimation(this Node node, string animation, IReadOnlyDictionary<float, Vector3> keyframes)
    {
        UseAnimation(node, animation).CreateScaleChannel(node, keyframes, true);
        return node;
    }

    private static Animation UseAnimation(Node node, string name)
    {
        var root = node.LogicalParent;
        return root.LogicalAnimations.FirstOrDefault(a => a.Name == name) ?? root.CreateAnimation(name);
    }
}
