/*
 * Declares a filter that turns one sample or arrays of samples into outputs.
 */
namespace Calsaria.Units.Maths.DSP
{
    public interface Filter
    {
        double Filter(double y);
        float[] Filter(params float[] y);
        double[] Filter(params double[] y);
    }
}
