/*
 * Fits a cubic spline through a list of points and evaluates it piecewise. The constructor copies
 * the coordinates into arrays and passes them to CUBSM1, a smoothing-spline routine that solves
 * its band system through PENTAS. Because the smoothing weight is fixed at positive infinity,
 * CUBSM1 reduces to an interpolating spline with zero second derivative at both ends. The per-knot
 * coefficients become SplineInterval entries, and Interpolate picks the interval containing x and
 * evaluates it. INTONE is a standalone interval search over an ascending X array.
 */
using Calsaria.Units.Maths;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calsaria.Units
{
    public class Spline : ISpline
    {
        /// <summary>
        /// Since 1 divided by positive infinity is 0, every 1/p term in CUBSM1 vanishes and the
        /// curve passes through each point exactly.
        /// </summary>
        public const double DefaultPValue = System.Double.PositiveInfinity;

        private double[] _a;
        private double[] _b;
        private double[] _c;
        private double[] _d;
        private double[] _yy;

        List<Point> _points;

        public double[] A => _a;

        public double[] B => _b;

        public double[] C => _c;

        public double[] D => _d;

        public SplineInterval[] SensorSplineData { get; private set; }

        public double[] X
        {
            get
            {
                double[] RetVal = new double[_points.Count];
                for (int i = 0; i < _points.Count; i++)
                    RetVal[i] = _points[i].X;
                return RetVal;
            }
        }

        public Spline(double[] x, double[] y)
            : this(Spline2.GetPointsListFromArrays(x, y))
        {
        }


        public Spline(List<Point> points)
        {
            // The list is stored rather than copied, so later edits change X but not the
            // coefficients already computed.
            _points = points;

            _a = new double[_points.Count];
            _b = new double[_points.Count];
            _c = new double[_points.Count];
            _d = new double[_points.Count];
            _yy = new double[_points.Count];

            double[] xValues = new double[_points.Count];
            double[] yValues = new double[_points.Count];

            for (int i = 0; i < _points.Count; i++)
            {
                xValues[i] = _points[i].X;
                yValues[i] = _points[i].Y;
            }

            // The coefficient arrays are passed in reverse order, so CUBSM1 writes its D into _a
            // and its A into _d. A false result, such as for fewer than five points, throws.
            if (!CUBSM1(_points.Count, xValues, yValues, DefaultPValue, _yy, _a, _b, _c, _d))
            {
                throw new ArgumentException("A smoothing spline needs at least five points with distinct X values.");
            }

            SensorSplineData = new SplineInterval[_points.Count];
            for (int i = 0; i < _points.Count; i++)
            {
                // Each entry holds the cubic, quadratic, linear and constant coefficients for the
                // interval starting at that knot. The last entry has only a constant, the last Y.
                SensorSplineData[i] = new SplineInterval(A[i], B[i], C[i], D[i], _points[i].X);
            }
        }


        public double Interpolate(double x)
        {
            int i; // current spline section  
            // Knot direction is taken from the first two entries. Outside the covered range the
            // result is negative or positive infinity rather than an extrapolated value.
            if (SensorSplineData[0].X < SensorSplineData[1].X)
            {
                if (x < SensorSplineData[0].X)
                    return System.Double.NegativeInfinity;
                if (x > SensorSplineData[SensorSplineData.Length - 1].X)
                    return System.Double.PositiveInfinity;
                // Stops at the first knot whose successor lies beyond x. An x equal to the last
                // knot runs on to the final, constant-only entry.
                for (i = 0; i < SensorSplineData.Length - 1; i++)
                {
                    if (x < SensorSplineData[i + 1].X)
                    {
                        break;
                    }
                }
                return SensorSplineData[i].Interpolate(x);
            }

            if (x < SensorSplineData[SensorSplineData.Length - 1].X)
                return System.Double.NegativeInfinity;
            if (x > SensorSplineData[0].X)
                return System.Double.PositiveInfinity;
            for (i = 0; i < SensorSplineData.Length - 1; i++)
            {
                if (x > SensorSplineData[i + 1].X)
                {
                    break;
                }
            }

            // For falling knots the offset from the interval start is negative; the cubic is
            // evaluated in Horner form.
            x = x - SensorSplineData[i].X;
            SplineInterval interval = SensorSplineData[i];
            return ((interval.A * x + interval.B) * x + interval.C) * x + interval.D;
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

        /// <summary>
        /// Output arrays hold the reverse of their names. On return, A holds each interval's value
        /// at its left knot, B the slope, C half the second derivative and D the cubic coefficient,
        /// while Y2 receives the second derivatives. Returns false for fewer than five points or
        /// when PENTAS meets a near-zero pivot.
        /// </summary>
        public static bool CUBSM1(int n, double[] X, double[] Y, double p, double[] Y2, double[] D, double[] C, double[] B, double[] A)
        {
            int i, j, k, l, m;
            double t, v, w, x, y, xx, yy, zz, s;
            double eps = 4.45e-16;

            if (n < 5)
            {
                return false;
            }

            l = n - 1;
            m = n - 2;

            for (i = 0; i < l; i++)
            {
                D[i] = 1.0 / (X[i + 1] - X[i]);
            }
            D[n - 1] = 0.0;

            xx = 1.0 / p;
            yy = 1.0 / p;
            t = D[0];
            v = D[1];
            x = (Y[1] - Y[0]) * t;

            for (i = 0; i < m; i++)
            {
                j = i + 1;
                k = i + 2;
                w = D[k];

                zz = 1.0 / p;

                s = t + v;

                // Builds row i of the system for the interior second derivatives. A is the
                // diagonal, B and C are the first and second off-diagonals, and Y2 is the right
                // side, six times the change in secant slope. With infinite p, C is 0 and B is
                // 1/v.
                A[i] = 2.0 / t + 2.0 / v
                    + 6.0 * (t * t * xx + s * s * yy
                        + v * v * zz);
                B[i] = 1.0 / v
                    - 6.0 * v * (yy * s + zz * (v + w));
                C[i] = 6.0 * zz * v * w;

                y = (Y[k] - Y[j]) * v;
                Y2[i] = 6.0 * (y - x);

                t = v;
                v = w;

                xx = yy;
                yy = zz;

                x = y;
            }

            if (!PENTAS(m, A, B, C, Y2, 100.0 * eps))
            {
                return false;
            }

            // PENTAS leaves the n − 2 interior second derivatives at indices 0 to m − 1. Shifting
            // them up one place makes room for the zero end values.
            for (i = m - 1; i >= 0; i--)
            {
                Y2[i + 1] = Y2[i];
            }

            Y2[0] = 0.0;
            Y2[n - 1] = 0.0;

            t = 0.0;

            for (i = 0; i < l; i++)
            {
                j = i + 1;

                B[i] = D[i];

                /* interpolation constants */
                v = D[i] * (Y2[j] - Y2[i]);
                D[i] = v / 6.0;
                A[i] = Y[i] - (v - t) / p;
                C[i] = Y2[i] / 2.0;

                t = v;
            }

            A[n - 1] = Y[n - 1] + t / p;

            for (i = 0; i < l; i++)
            {
                j = i + 1;
                s = B[i];

                // The slope at the left knot is the secant slope minus a curvature correction; s
                // is the reciprocal width saved in B just above.
                B[i] = (A[j] - A[i]) * s
                    - (Y2[j] + 2.0 * Y2[i]) / (6.0 * s);
            }

            return true;
        }

        /// <summary>
        /// Solves in place a banded system with diagonal A, first and second off-diagonals B and C
        /// on both sides, and right side F. Forward elimination overwrites A, B and C with factors,
        /// and back substitution writes the solution into F. Returns false as soon as a pivot's
        /// magnitude falls below eps.
        /// </summary>
        public static bool PENTAS(int n, double[] A, double[] B, double[] C, double[] F, double eps)
        {
            int j;
            double x, y, z;
            double am1, bm1, cm1, dm1;
            double am2, bm2, cm2, dm2, em2;

            am1 = 0.0;
            bm1 = 0.0;
            cm1 = 0.0;
            dm1 = 0.0;
            cm2 = 0.0;
            dm2 = 0.0;
            em2 = 0.0;
            bm2 = 0.0;
            am2 = 0.0;

            for (j = 0; j < n; j++)
            {
                x = A[j] - am1 * bm1 - em2 * cm2;

                if (System.Math.Abs(x) < eps)
                {
                    return false;
                }

                y = B[j];
                bm2 = bm1;
                bm1 = (y - am1 * cm1) / x;
                B[j] = bm1;

                z = C[j];
                cm2 = cm1;
                cm1 = z / x;
                C[j] = cm1;

                A[j] = (F[j] - am2 * em2 - dm1 * am1) / x;

                am2 = dm1;
                dm1 = A[j];

                am1 = y - dm2 * bm2;
                em2 = dm2;
                dm2 = z;
            }

            cm1 = 0.0;          // y(n+1)
            dm1 = A[n - 1];     // y(n)
            F[n - 1] = dm1;

            for (j = n - 2; j >= 0; j--)
            {
                F[j] = A[j] - B[j] * dm1 - C[j] * cm1;
                cm1 = dm1;
                dm1 = F[j];
            }
            return true;
        }

        /// <summary>
        /// Finds the interval of ascending X containing V, using i as a starting guess and
        /// returning the left index through i. Returns 3 when V lies outside X[0]..X[n-1], else 0.
        /// For X = {0,1,2,3,4}, V = 2.5 and i = 0: k starts at 4, j = 2 moves i to 2, j = 3 moves k
        /// to 3, so i ends at 2.
        /// </summary>
        public static int INTONE(double[] X, int n, double V, ref int i)
        {
            int k;

            // A guess at or past the last knot has no interval to its right, so the search
            // restarts from 0.
            if (i >= n - 1)
            {
                i = 0;
            }
            if (V < X[0] || V > X[n - 1])
            {
                return 3;
            }
            if (V < X[i])
            {
                k = i;
                i = 0;
            }
            else
            {
                if (V <= X[i + 1])
                {
                    return 0;
                }
                k = n - 1;
            }

            while (k > i + 1)
            {
                int j = (i + k) / 2;

                if (V < X[j])
                {
                    k = j;
                }
                else
                {
                    i = j;
                }
            }
            return 0;
        }

    }
}
