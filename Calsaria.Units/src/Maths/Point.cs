/*
 * Immutable X, Y coordinate pair, fixed by the constructor.
 */
namespace Calsaria.Units.Maths
{
    public class Point
    {
        public double X { get; }
        public double Y { get; }

        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}
