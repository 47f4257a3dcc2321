// One short example of the libraries that run here: Calsaria.Logging, Calsaria.Units and valdeRio.
using System.Text.Json;
using Calsaria.Logging;
using Calsaria.Units;
using Serilog;
using valdeRio;

var logFile = Path.Combine(Path.GetTempPath(), "calsaria-example.log");
CalsariaLogger.InitLogDefault(logFile, 10);
Log.Information("Example started");

// MilliMeterPerMeter is a Tangent unit with factor 1e-3, so 1.5 mm/m is a slope of 0.0015 and the
// angle is atan(0.0015), about 0.0015 rad or 1500 μrad.
var angle = new Angle("1.5 mm/m");
// The :l format makes Serilog insert the strings without quotes.
Log.Information("1.5 mm/m is {Dms:l} or {Urad:l}", Angle.ToString(angle.Value, AnglePreset.Default_DegreeDMS, true),
    Angle.ToString(angle.Value, AngleUnit.MicroRadian, null, false, 1, true, true));

var length = new Length("3 ft 2 in");
Log.Information("3 ft 2 in is {Cm:l}", length.ToUnit(LengthUnit.Centimeter).ToString());

var spline = new Spline2(new double[] { 0, 1, 2, 3 }, new double[] { 0, 1, 8, 27 }, Spline2.BoundaryCondition.NotAKnot);
Log.Information("The spline through x³ gives {Y} at x = 1.5", spline.Interpolate(1.5));

Console.WriteLine();
Console.WriteLine("Buffered messages:");
foreach (var message in CalsariaLogger.GetBufferedMessages())
{
    Console.WriteLine(message);
}
Console.WriteLine();
Console.WriteLine("Licence catalogue:");
Console.WriteLine(JsonSerializer.Serialize(Licenses.LicenseTypes, new JsonSerializerOptions { WriteIndented = true }));
// Deinitialize comes last, after every Log call and after the buffered messages have been read.
CalsariaLogger.Deinitialize();
