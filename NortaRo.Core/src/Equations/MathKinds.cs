namespace NortaRo.Core.Equations;

/// <summary>What a <see cref="MathMatrix"/> grid is: a plain matrix, a set of cases or aligned equations.</summary>
public enum MatrixKind { Plain, Cases, Aligned }

/// <summary>The marks a <see cref="MathAccent"/> draws over (or, for an underline, under) its body.</summary>
public enum MathAccentKind { Vector, Hat, Bar, Tilde, Dot, DoubleDot, Overline, Underline }

/// <summary>The math alphabets a <see cref="MathStyled"/> run can be drawn in.</summary>
public enum MathFont { Italic, Roman, Bold, Blackboard, Calligraphic, Sans }
