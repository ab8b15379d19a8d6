/*
 * Renders a 3D model from its GLB bytes to PNG bytes at a given width and height.
 */
using NortaRo.Core.Model;

namespace NortaRo.Core.Models3D;

public interface IModelSnapshotRenderer
{
    byte[] RenderPng(Model3DObject model, byte[] glb, int width, int height);
}
