/*
 * Ten change targets, numbered from Setting at zero onward.
 */
using System;

namespace NortaRo.Core.Versioning
{
    public enum ChangeTarget { Setting, Scene, Slide, Layer, Object, Trigger, Text, Variable, Asset, LinkedObject }
}
