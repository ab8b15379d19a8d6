namespace NortaRo.Layout;

/// <summary>
/// An axis-aligned rectangle in slide space (top-left origin), in slide pixels.
/// </summary>
public readonly record struct LayoutRect(double X, double Y, double Width, double Height)
{
    /// <summary>
    /// Right and Bottom are exclusive edges: X plus Width and Y plus Height.
    /// </summary>
    public double Right => X + Width;
    public double Bottom => Y + Height;

    /// <summary>A copy with every coordinate rounded to the given number of digits.</summary>
    public LayoutRect Round(int digits = 2)
        => new(Math.Round(X, digits), Math.Round(Y, digits), Math.Round(Width, digits), Math.Round(Height, digits));

    /// <summary>
    /// Up to two decimals for diagnostics. Round is what fixes a stored precision.
    /// </summary>
    public override string ToString() => $"({X:0.##}, {Y:0.##}, {Width:0.##} x {Height:0.##})";
}
