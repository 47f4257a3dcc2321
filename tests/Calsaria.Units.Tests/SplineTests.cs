/*
 * Tests for the cubic splines Spline and Spline2: they pass through their points, accept rising or
 * falling x, return negative infinity below and positive infinity above the covered range, reject
 * bad input, and for Spline2 honour each boundary condition.
 */
using Calsaria.Units;
using Calsaria.Units.Maths;

namespace Calsaria.Units.Tests;

public class SplineTests
{
    private static readonly double[] X = { 0, 1, 2, 3, 4, 5 };

    [Fact]
    public void SmoothingSplinePassesThroughPointsAndInterpolatesBetween()
    {
        var y = X.Select(Math.Sin).ToArray();
        var spline = new Spline(X, y);

        Assert.Equal(y, spline.Interpolate(X), new Comparer(1e-12));
        var line = new Spline(X, X.Select(x => 2 * x + 1).ToArray());
        Assert.Equal(6, line.Interpolate(2.5), 12);
        Assert.Equal(double.NegativeInfinity, line.Interpolate(-0.1));
        Assert.Equal(double.PositiveInfinity, line.Interpolate(5.1));
    }

    [Fact]
    public void SmoothingSplineTakesFallingX()
    {
        var falling = X.Reverse().ToArray();
        var line = new Spline(falling, falling.Select(x => 2 * x + 1).ToArray());

        Assert.Equal(6, line.Interpolate(2.5), 12);
        Assert.Equal(double.NegativeInfinity, line.Interpolate(-0.1));
        Assert.Equal(double.PositiveInfinity, line.Interpolate(5.1));
    }

    [Fact]
    public void SmoothingSplineRejectsTooFewPointsAndFindsTheLastInterval()
    {
        // Three points are too few for Spline. INTONE searched at the last knot returns 0 and sets
        // the index to the last interval, n-2, not past the end.
        Assert.Throws<ArgumentException>(() => new Spline(new double[] { 0, 1, 2 }, new double[] { 0, 1, 4 }));

        int i = X.Length - 1;
        Assert.Equal(0, Spline.INTONE(X, X.Length, 5, ref i));
        Assert.Equal(X.Length - 2, i);
    }

    [Fact]
    public void EachBoundaryConditionInterpolates()
    {
        // For y = x³, not-a-knot ends and clamped ends with the true slopes 0 and 75 (3x² at 0 and
        // 5) both reproduce 1.5³ = 3.375; natural ends force zero curvature, so they are checked
        // on a line, where 1.5 gives 4.
        var cube = X.Select(x => x * x * x).ToArray();

        Assert.Equal(3.375, new Spline2(X, cube, Spline2.BoundaryCondition.NotAKnot).Interpolate(1.5), 9);
        Assert.Equal(3.375, new Spline2(X, cube, Spline2.BoundaryCondition.Clamped, 0, 75).Interpolate(1.5), 9);
        Assert.Equal(4.0, new Spline2(X, X.Select(x => 2 * x + 1).ToArray(), Spline2.BoundaryCondition.Natural).Interpolate(1.5), 9);
        var typeC = new Spline2(X, cube, Spline2.BoundaryCondition.ZerotronicTypeC);
        Assert.Equal(cube, typeC.Interpolate(X), new Comparer(1e-9));
    }

    [Fact]
    public void Spline2TakesFallingXAndGivesInfinitiesOutside()
    {
        var falling = X.Reverse().ToArray();
        var spline = new Spline2(falling, falling.Select(x => x * x * x).ToArray(), Spline2.BoundaryCondition.NotAKnot);

        Assert.Equal(3.375, spline.Interpolate(1.5), 9);
        Assert.Equal(double.NegativeInfinity, spline.Interpolate(-1));
        Assert.Equal(double.PositiveInfinity, spline.Interpolate(6));
    }

    [Fact]
    public void Spline2RejectsBadPoints()
    {
        var y = new double[] { 1, 2, 3, 4 };
        // Rejected in order: a repeated x, x not monotonic, clamped ends without end slopes, and
        // three x against four y.
        Assert.Throws<ArgumentException>(() => new Spline2(new double[] { 0, 1, 1, 2 }, y, Spline2.BoundaryCondition.Natural));
        Assert.Throws<ArgumentException>(() => new Spline2(new double[] { 0, 2, 1, 3 }, y, Spline2.BoundaryCondition.Natural));
        Assert.Throws<ArgumentException>(() => new Spline2(new double[] { 0, 1, 2, 3 }, y, Spline2.BoundaryCondition.Clamped));
        Assert.Throws<ArgumentException>(() => new Spline2(new double[] { 0, 1, 2 }, y, Spline2.BoundaryCondition.Natural));
    }

    /// <summary>
    /// Equality within a tolerance is not transitive and near values would hash apart, so every
    /// hash is the same and only Equals decides.
    /// </summary>
    private class Comparer : IEqualityComparer<double>
    {
        private readonly double _tolerance;
        public Comparer(double tolerance) => _tolerance = tolerance;
        public bool Equals(double a, double b) => Math.Abs(a - b) <= _tolerance;
        public int GetHashCode(double d) => 0;
    }
}
