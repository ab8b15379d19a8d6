/*
 * Seven shape gallery groups, with Basic first as the default.
 */
namespace NortaRo.Core.Shapes;

public enum ShapeCategory { Basic, Lines, BlockArrows, Flowchart, StarsBanners, Callouts, Equation }
