namespace Calsaria.Units.Maths
{
    /// <summary>
    /// One spline section: a·dx³ + b·dx² + c·dx + d, with dx measured from the section start X.
    /// </summary>
    public class SplineInterval
    {
        public double A { get; }
        public double B { get; }
        public double C { get; }
        public double D { get; }
        public double X { get; }

        public SplineInterval(double a, double b, double c, double d, double x)
        {
            A = a;
            B = b;
            C = c;
            D = d;
            X = x;
        }

        public double Interpolate(double x)
        {
            double dx = x - X;
            return ((A * dx + B) * dx + C) * dx + D;
        }
    }
}
