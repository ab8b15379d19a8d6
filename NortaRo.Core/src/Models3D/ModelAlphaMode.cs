/*
 * Three alpha modes for model materials; Opaque is the default.
 */
namespace NortaRo.Core.Models3D;

public enum ModelAlphaMode { Opaque, Mask, Blend }
