/*
 * Declares a spline that exposes interval data and interpolates single points or arrays.
 */
namespace Calsaria.Units.Maths
{
    internal interface ISpline
    {
        SplineInterval[] SensorSplineData { get; }

        double[] Interpolate(double[] x);
        double Interpolate(double x);
    }
}
