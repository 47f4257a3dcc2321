/*
 * Builds an interpolating cubic spline by solving a linear system for the first derivative at each
 * knot, under one of four end conditions. The constructor checks that X is strictly monotonic,
 * stores the interval widths in _h and calls CalculateSpline. Each boundary method runs the same
 * sequence: CreateLinearEquation fills the interior rows, the method sets the first and last rows,
 * SolveLinearEquation and SolveVectorZ yield the slopes, CalculateSplineData writes normalized
 * coefficients, and ConvertToSensorData rewrites them as SplineInterval entries. Interpolate reads
 * only SensorSplineData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calsaria.Units.Maths;

namespace Calsaria.Units
{
    public class Spline2 : ISpline
    {
        public enum BoundaryCondition
        {
            Natural,
            NotAKnot,
            Clamped,
            ZerotronicTypeC
        }

        /// <summary>
        /// Coefficients of the spline.
        /// They store the information of a spline in the interval X[i] - X[i+1]
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("A3 = {A3}, A2 = {A2}, A1 = {A1}, A0 = {A0}, X = {X}")]
        public struct RawSplineDataStruct
        {
            public double A0
            {
                get;
                internal set;
            }

            public double A1
            {
                get;
                internal set;
            }
            public double A2
            {
                get;
                internal set;
            }
            public double A3
            {
                get;
                internal set;
            }
            public double X
            {
                get;
                internal set;
            }
        }

        /// <summary>
        /// Slopes at each knot, copied from _vectorZ by SolveVectorZ. For ZerotronicTypeC these
        /// come from the second, clamped solve.
        /// </summary>
        public double[] Derivations
        {
            get; private set;
        }

        public SplineInterval[] SensorSplineData { get; private set; }
        public RawSplineDataStruct[] RawSplineData { get; private set; }

        readonly IList<Point> _points;
        readonly double _xMax;
        XValuesTestResult _valuesTestResult;
        double[] _h;
        double[] _t;
        double[] _d;
        double _clampedFirst;
        double _clampedLast;
        /// <summary>
        /// _matrixA, _vectorB and _vectorZ are the n-by-n matrix, right side and solution (knot
        /// slopes). They are reallocated on every solve.
        /// </summary>
        double[,] _matrixA;
        double[] _vectorZ;
        double[] _vectorB;

        /// <summary>
        /// The X value of the last point of the data set.
        /// </summary>
        public double XMax => _xMax;

        public Spline2(double[] x, double[] y, BoundaryCondition boundaryCondition)
            : this(GetPointsListFromArrays(x, y), boundaryCondition)
        {

        }

        public Spline2(IList<Point> points, BoundaryCondition boundaryCondition)
            : this(points, boundaryCondition, Double.NaN, Double.NaN)
        {
            // This check runs after the chained constructor has finished, so the spline has
            // already been computed with NaN end slopes when the exception is thrown.
            if (boundaryCondition == BoundaryCondition.Clamped)
            {
                throw new ArgumentException("Parameters first derivation and last derivation must be provided when using clamped as boundary condition.");
            }
        }

        public Spline2(double[] x, double[] y, BoundaryCondition boundaryCondition, double firstDerivation, double lastDerivation)
            : this(GetPointsListFromArrays(x, y), boundaryCondition, firstDerivation, lastDerivation)
        {

        }

        public Spline2(IList<Point> points, BoundaryCondition boundaryCondition, double firstDerivation, double lastDerivation)
        {
            if (points == null)
            {
                throw new ArgumentNullException("Points list may not be null");
            }

            // Natural and Clamped need two points. NotAKnot and ZerotronicTypeC read _h[1] and the
            // last two widths, so they need three.
            if (points.Count < 2 || points.Count < 3 && (boundaryCondition == BoundaryCondition.NotAKnot || boundaryCondition == BoundaryCondition.ZerotronicTypeC))
            {
                throw new ArgumentOutOfRangeException(String.Format("Points list to short ({0} entries).", points.Count));
            }

            switch (CheckXValuesArray(points))
            {
                case XValuesTestResult.ValuesStrictlyIncreasing:
                case XValuesTestResult.ValuesStrictlyFalling:
                    _points = points;
                    break;
                case XValuesTestResult.ValuesNotUnique:
                case XValuesTestResult.ValuesAreVolatile:
                    throw new ArgumentException("X values must not contain duplicate entries!");
            }
            // For strictly falling input this is the smallest X, and every _h entry is negative.
            _xMax = _points[_points.Count - 1].X;

            _h = new double[_points.Count - 1];
            _t = new double[_points.Count - 1];

            for (int i = 0; i < _points.Count - 1; i++)
            {
                _h[i] = _points[i + 1].X - _points[i].X;
            }

            _clampedFirst = firstDerivation;
            _clampedLast = lastDerivation;
            CalculateSpline(boundaryCondition);
        }

        public static List<Point> GetPointsListFromArrays(double[] x, double[] y)
        {
            if (x.Length != y.Length)
            {
                throw new ArgumentException("Size of x and y arrays must be equal.");
            }
            List<Point> points = new System.Collections.Generic.List<Point>();
            for (int i = 0; i < x.Length; i++)
            {
                points.Add(new Point(x[i], y[i]));
            }
            return points;
        }

        public enum XValuesTestResult
        {
            ValuesStrictlyIncreasing,
            ValuesStrictlyFalling,
            ValuesNotUnique,
            ValuesAreVolatile
        }

        /// <summary>
        /// Returns at the first pair of equal neighbours. Otherwise, mixed directions mean
        /// volatile, and a list that never rises is reported as falling. The result is also stored
        /// in _valuesTestResult.
        /// </summary>
        public XValuesTestResult CheckXValuesArray(IList<Point> points)
        {
            bool hasIncreasing = false;
            bool hasDecreasing = false;

            for (int i = 0; i < points.Count - 1; i++)
            {
                if (points[i].X < points[i + 1].X)
                {
                    hasIncreasing = true;
                }
                if (points[i].X > points[i + 1].X)
                {
                    hasDecreasing = true;
                }
                if (points[i].X == points[i + 1].X)
                {
                    _valuesTestResult = XValuesTestResult.ValuesNotUnique;
                    return _valuesTestResult;
                }
            }

            if (hasIncreasing && hasDecreasing)
            {
                _valuesTestResult = XValuesTestResult.ValuesAreVolatile;
                return _valuesTestResult;
            }
            _valuesTestResult = hasIncreasing ? XValuesTestResult.ValuesStrictlyIncreasing : XValuesTestResult.ValuesStrictlyFalling;

            return _valuesTestResult;
        }

        void CalculateSpline(BoundaryCondition boundaryCondition)
        {
            switch (boundaryCondition)
            {
                case BoundaryCondition.NotAKnot:
                    CalculateSplineNotAKnot();
                    break;
                case BoundaryCondition.ZerotronicTypeC:
                    // The arguments are read before CalculateSplineClamped reallocates _vectorZ,
                    // so the not-a-knot end slopes, scaled by 1.0135, become the clamped end
                    // slopes.
                    CalculateSplineNotAKnot();
                    // Find derivations at start and end point
                    CalculateSplineClamped(_vectorZ[0] * 1.0135, _vectorZ[_vectorZ.Length - 1] * 1.0135);
                    break;
                case BoundaryCondition.Natural:
                    CalculateSplineNatural();
                    break;
                case BoundaryCondition.Clamped:
                    CalculateSplineClamped(_clampedFirst, _clampedLast);
                    break;
            }
        }

        SplineInterval[] CalculateSplineNatural()
        {
            // For points (0,0) and (1,1): h = {1} and d = {1}, and the rows below become 2 z0 + z1
            // = 3 and z0 + 2 z1 = 3. That gives z = {1, 1}, then A2 = A3 = 0, which is the line y
            // = x.
            CreateLinearEquation();
            // The first row, 2 z0 / h0 + z1 / h0 = 3 d0, sets the second derivative at the first
            // knot to zero; the last row mirrors it.
            _matrixA[0, 0] = 2.0 / _h[0];
            _matrixA[0, 1] = 1.0 / _h[0];
            _matrixA[_points.Count - 1, _points.Count - 2] = 1.0 / _h[_h.Length - 1];
            _matrixA[_points.Count - 1, _points.Count - 1] = 2.0 / _h[_h.Length - 1];
            _vectorB[0] = 3 * _d[0];
            _vectorB[_points.Count - 1] = 3 * _d[_d.Length - 1];
            SolveLinearEquation();
            SolveVectorZ();
            CalculateSplineData();
            ConvertToSensorData();
            return SensorSplineData;
        }

        SplineInterval[] CalculateSplineNotAKnot()
        {
            CreateLinearEquation();
            _matrixA[0, 0] = 1.0 / _h[0];
            _matrixA[0, 1] = 1.0 / _h[0] + 1.0 / _h[1];
            _matrixA[_points.Count - 1, _points.Count - 2] = 1.0 / _h[_h.Length - 2] + 1.0 / _h[_h.Length - 1];
            _matrixA[_points.Count - 1, _points.Count - 1] = 1.0 / _h[_h.Length - 1];
            _vectorB[0] = 2.0 * _d[0] + _h[0] / (_h[0] + _h[1]) * (_d[0] + _d[1]);
            _vectorB[_points.Count - 1] = 2.0 * _d[_points.Count - 2] + _h[_points.Count - 2] / (_h[_points.Count - 2] + _h[_points.Count - 3]) * (_d[_points.Count - 2] + _d[_points.Count - 3]);
            SolveLinearEquation();
            SolveVectorZ();
            CalculateSplineData();
            ConvertToSensorData();
            return SensorSplineData;
        }

        SplineInterval[] CalculateSplineClamped(double firstDerivation, double lastDerivation)
        {
            CreateLinearEquation();
            // Rows 0 and n − 1 hold only a 1 on the diagonal, so the solved end slopes equal the
            // given values.
            _matrixA[0, 0] = 1;
            _matrixA[_points.Count - 1, _points.Count - 1] = 1;
            _vectorB[0] = firstDerivation;
            _vectorB[_points.Count - 1] = lastDerivation;
            SolveLinearEquation();
            SolveVectorZ();
            CalculateSplineData();
            ConvertToSensorData();
            return SensorSplineData;
        }

        void ConvertToSensorData()
        {
            SensorSplineData = new SplineInterval[_points.Count];
            for (int i = 0; i < _points.Count - 1; i++)
            {
                // RawSplineData describes p(t) = A0 + (A1 − A2) t + (A2 − A3) t² + A3 t³ with t =
                // (x − X) / h. Dividing by powers of h rewrites it in the offset x − X as cubic a,
                // quadratic b, linear c and constant d.
                double a = RawSplineData[i].A3;
                double b = (RawSplineData[i].A2 - RawSplineData[i].A3);
                double c = (RawSplineData[i].A1 - RawSplineData[i].A2);
                double d = RawSplineData[i].A0;
                a = a / Math.Pow(_h[i], 3);
                b = b / Math.Pow(_h[i], 2);
                c = c / (_h[i]);
                double x = _points[i].X;
                SensorSplineData[i] = new SplineInterval(a, b, c, d, x);
            }
            // The last entry starts at the last X and carries only the last Y as a constant.
            SensorSplineData[SensorSplineData.Length - 1] = new SplineInterval(0.0, 0.0, 0.0, _points[_points.Count - 1].Y, XMax);
        }

        void CreateLinearEquation()
        {
            double[] aArray = new double[_points.Count - 2];
            double[] bArray = new double[_points.Count - 1];
            _d = new double[_points.Count - 1];
            _matrixA = new double[_points.Count, _points.Count];
            _vectorB = new double[_points.Count];
            _vectorZ = new double[_points.Count];

            // Interior row i + 1 reads z_i / h_i + (2 / h_i + 2 / h_{i+1}) z_{i+1} + z_{i+2} /
            // h_{i+1} = 3 (d_i + d_{i+1}), which matches second derivatives at knot i + 1. Rows 0
            // and n − 1 stay zero for the boundary method to fill.
            for (int i = 0; i < aArray.Length; i++)
            {
                aArray[i] = 2.0 / _h[i] + (2.0 / _h[i + 1]);
            }

            for (int i = 0; i < bArray.Length; i++)
            {
                bArray[i] = 1.0 / _h[i];
            }

            for (int i = 0; i < _d.Length; i++)
            {
                _d[i] = (_points[i + 1].Y - _points[i].Y) / (_h[i] * _h[i]);
            }

            for (int i = 0; i < _points.Count - 2; i++)
            {
                _matrixA[i + 1, i] = bArray[i];
                _matrixA[i + 1, i + 1] = aArray[i];
                _matrixA[i + 1, i + 2] = bArray[i + 1];
            }

            for (int i = 0; i < _vectorB.Length - 2; i++)
            {
                _vectorB[i + 1] = 3 * (_d[i + 1] + _d[i]);
            }
        }

        void SolveLinearEquation()
        {
            for (int i = 0; i < _points.Count - 1; i++)
            {
                // The forward pass removes the sub-diagonal row by row without pivoting, so a zero
                // diagonal entry divides by zero. The backward pass then removes the
                // super-diagonal, leaving only the diagonal.
                double multiplyFactor = (_matrixA[i + 1, i] / _matrixA[i, i]);
                for (int j = 0; j < _points.Count; j++)
                {
                    _matrixA[i + 1, j] -= (_matrixA[i, j] * multiplyFactor);
                }
                _vectorB[i + 1] -= (_vectorB[i] * multiplyFactor);
            }

            for (int i = _points.Count - 1; i > 0; i--)
            {
                double multiplyFactor = (_matrixA[i - 1, i] / _matrixA[i, i]);
                for (int j = 0; j < _points.Count; j++)
                {
                    _matrixA[i - 1, j] -= (_matrixA[i, j] * multiplyFactor);
                }
                _vectorB[i - 1] -= (_vectorB[i] * multiplyFactor);
            }


            // Clears off-diagonal leftovers from rounding so SolveVectorZ works on a purely
            // diagonal matrix.
            for (int i = 0; i < _points.Count; i++)
            {
                for (int j = i + 1; j < _points.Count; j++)
                {
                    _matrixA[i, j] = 0;
                    _matrixA[j, i] = 0;
                }
            }
        }

        void SolveVectorZ()
        {
            Derivations = new double[_vectorZ.Length];
            for (int i = _points.Count - 1; i >= 0; i--)
            {
                double sum = 0;
                for (int j = 0; j < _points.Count; j++)
                {
                    // The matrix is diagonal and _vectorZ was freshly zeroed by
                    // CreateLinearEquation, so this sum is 0 in every row. Each slope is therefore
                    // _vectorB[i] / _matrixA[i, i].
                    sum = sum + _matrixA[i, j] * _vectorZ[j];
                }
                _vectorZ[i] = (_vectorB[i] - sum) / _matrixA[i, i];
                Derivations[i] = _vectorZ[i];
            }
        }

        void CalculateSplineData()
        {
            RawSplineData = new RawSplineDataStruct[_points.Count];
            for (int i = 0; i < _points.Count - 1; i++)
            {
                // RawSplineData[i] is an array element, so these struct setters change it in
                // place. A1 is the rise over the interval; A2 and A3 are set so p(1) equals the
                // next Y and p'(0) and p'(1) equal h times the knot slopes.
                RawSplineData[i].A0 = _points[i].Y;
                RawSplineData[i].A1 = _points[i + 1].Y - _points[i].Y;
                RawSplineData[i].A2 = RawSplineData[i].A1 - _h[i] * _vectorZ[i];
                RawSplineData[i].A3 = _h[i] * _vectorZ[i + 1] - RawSplineData[i].A1 - RawSplineData[i].A2;
                RawSplineData[i].X = _points[i].X;
            }
            RawSplineData[_points.Count - 1].A0 = _points[_points.Count - 1].Y;
            RawSplineData[_points.Count - 1].A1 = 0;
            RawSplineData[_points.Count - 1].A2 = 0;
            RawSplineData[_points.Count - 1].A3 = 0;
            RawSplineData[_points.Count - 1].X = _points[_points.Count - 1].X;
        }

        void PrintMatrixA()
        {

        }

        void PrintVectorZ()
        {
        }

        public void PrintRawSplineData()
        {
        }

        public void PrintSensorSplineData()
        {
        }

        public double Interpolate(double x)
        {
            int i;
            // Direction comes from the first two entries, and outside the covered range the result
            // is an infinity. An x equal to the last knot selects the final, constant-only entry.
            if (SensorSplineData[0].X < SensorSplineData[1].X)
            {
                if (x < SensorSplineData[0].X)
                    return Double.NegativeInfinity;
                if (x > SensorSplineData[SensorSplineData.Length - 1].X)
                    return Double.PositiveInfinity;
                for (i = 0; i < SensorSplineData.Length - 1; i++)
                {
                    if (x < SensorSplineData[i + 1].X)
                    {
                        break;
                    }
                }
            }
            else
            {
                if (x < SensorSplineData[SensorSplineData.Length - 1].X)
                    return Double.NegativeInfinity;
                if (x > SensorSplineData[0].X)
                    return Double.PositiveInfinity;
                // For falling knots the search stops at the first knot whose successor is below x.
                for (i = 0; i < SensorSplineData.Length - 1; i++)
                {
                    if (x > SensorSplineData[i + 1].X)
                    {
                        break;
                    }
                }
            }
            return SensorSplineData[i].Interpolate(x);
        }

        public double[] Interpolate(double[] x)
        {
            double[] y = new double[x.Length];
            for (int i = 0; i < x.Length; i++)
            {
                y[i] = Interpolate(x[i]);
            }
            return y;
        }

        public static List<Point> SortByX(List<Point> points)
        {
            // OrderBy is stable, so points with equal X keep their relative order; a new list is
            // returned and the input is unchanged.
            return points.OrderBy(p => p.X).ToList();
        }

    }
}
