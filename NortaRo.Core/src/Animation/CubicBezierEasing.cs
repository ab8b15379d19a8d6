namespace NortaRo.Core.Animation;

using System.Globalization;

/// <summary>
/// A cubic-bezier timing function over control points (0,0),(x1,y1),(x2,y2),(1,1),
/// the form CSS uses for its standard curves. <see cref="Evaluate"/> inverts x(s)=t
/// with a few Newton steps and falls back to bisection, so it stays monotone and
/// stable even where x'(s) is tiny (control points with x2 near 0 or 1).
/// </summary>
public sealed class CubicBezierEasing(double x1, double y1, double x2, double y2) : IEasing
{
    private const int NewtonIterations = 8;
    private const int BisectionIterations = 40;
    private const double Epsilon = 1e-7;

    /// <summary>
    /// Only the x controls are clamped so x(s) stays monotone and invertible; y may leave [0,1] for
    /// overshoot curves.
    /// </summary>
    private readonly double _x1 = Math.Clamp(x1, 0.0, 1.0);
    private readonly double _y1 = y1;
    private readonly double _x2 = Math.Clamp(x2, 0.0, 1.0);
    private readonly double _y2 = y2;

    public string Css =>
        string.Format(CultureInfo.InvariantCulture, "cubic-bezier({0:0.###},{1:0.###},{2:0.###},{3:0.###})",
            _x1, _y1, _x2, _y2);

    public double Evaluate(double t)
    {
        // The endpoints are pinned exactly, which skips solving where a float error could give a
        // value just off 0 or 1.
        if (t <= 0)
        {
            return 0;
        }
        if (t >= 1)
        {
            return 1;
        }
        return Bezier(_y1, _y2, SolveParameter(t));
    }

    // One axis of the bezier: given a parameter s∈[0,1] and the control
    // coordinates for that axis, the coordinate at s (1-u)³·0 + 3(1-u)²u·p1 + 3(1-u)u²·p2 + u³·1.
    private static double Bezier(double p1, double p2, double s)
    {
        var u = 1.0 - s;
        // The P0 term is zero and P3 is 1, so only three terms remain.
        return (3 * u * u * s * p1) + (3 * u * s * s * p2) + (s * s * s);
    }

    private static double Derivative(double p1, double p2, double s)
    {
        var u = 1.0 - s;
        // This is dx/ds; near zero Newton's step would blow up, hence the guard below.
        return (3 * u * u * p1) + (6 * u * s * (p2 - p1)) + (3 * s * s * (1 - p2));
    }

    private double SolveParameter(double x)
    {
        // The linear guess s = x is close for mild curves, so Newton usually converges within a
        // few steps.
        var s = x;
        for (var i = 0; i < NewtonIterations; i++)
        {
            var error = Bezier(_x1, _x2, s) - x;
            if (Math.Abs(error) < Epsilon)
            {
                return s;
            }
            var deriv = Derivative(_x1, _x2, s);
            if (Math.Abs(deriv) < 1e-6)
            {
                break;
            }
            // Newton can leave [0,1]; a result below Epsilon error is still accepted even then.
            s -= error / deriv;
        }

        // Newton diverged or hit a flat spot — bisect the parameter instead, which
        // is slow but never fails for a clamped (x1,x2) ∈ [0,1].
        var
        lower = 0.0;
        var upper = 1.0;
        // The bisection restarts from x rather than from Newton's last s, so a diverged estimate
        // cannot leak in.
        s = x;
        for (var i = 0; i < BisectionIterations; i++)
        {
            var estimate = Bezier(_x1, _x2, s);
            if (Math.Abs(estimate - x) < Epsilon)
            {
                break;
            }
            // This relies on x(s) increasing in s, which the clamped controls guarantee.
            if (estimate < x)
            {
                lower = s;
            }
            else
            {
                upper = s;
            }
            s = (lower + upper) / 2.0;
        }
        // Forty halvings narrow the interval to about 1e-12, well under Epsilon.
        return s;
    }
}
