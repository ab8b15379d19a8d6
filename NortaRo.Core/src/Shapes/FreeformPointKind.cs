/*
 * Point kinds in a freeform path; an unset point reads as Corner.
 */
namespace NortaRo.Core.Shapes;

public enum FreeformPointKind { Corner, Smooth, Straight }
