/*
 * Tests for Angle and AngleUnit: reading text that carries its own unit, formatting radians
 * through presets, DMS rounding, culture independence, out-of-range markers, unit-aware steps and
 * sums, and the property type converter. Angle.Value is always radians here, and ConvertFrom and
 * ConvertTo translate between a unit and radians.
 */
using Calsaria.Units;

namespace Calsaria.Units.Tests;

public class AngleTests
{
    [Fact]
    public void ParsesTextAndFormatsInAnotherUnit()
    {
        // 1.5 mm/m is a slope of 0.0015, stored as atan(0.0015) rad; that is about 0.08594°, or
        // 5.157', shown by the DMS preset as 5'09" and by the decimal preset as 0.0859°.
        var angle = new Angle("1.5 mm/m");

        Assert.Equal(AngleUnit.MilliMeterPerMeter, angle.AngleUnit);
        Assert.Equal(Math.Atan(0.0015), angle.Value, 12);
        Assert.Equal("+00°05'09\" [deg]", Angle.ToString(angle.Value, AnglePreset.Default_DegreeDMS, true));
        Assert.Equal("+0.0859° [deg]", Angle.ToString(angle.Value, AnglePreset.Default_Degree, true));
    }

    [Fact]
    public void EveryUnitsOwnTextParsesBackToItsValue()
    {
        // Each unit's own text must parse back, with radian only as the fallback unit, to a value
        // that formats to the same text.
        foreach (AngleUnit unit in Enum.GetValues(typeof(AngleUnit)))
        {
            var text = new Angle(-0.0123456, unit).ToString();

            Assert.True(Angle.TryParse(text, AngleUnit.Radian, out double parsed), text);
            Assert.Equal(text, new Angle(parsed, unit).ToString());
        }
    }

    [Fact]
    public void ArcSecondsAndDmsAreToldApartByTheirMarks()
    {
        // A lone double-quote mark means arc seconds, while a degree sign with a minute mark means
        // DMS; 36" is 0.01°.
        Assert.Equal(AngleUnit.Degree_seconds, AngleUnitExtensionMethods.Parse("36\""));
        Assert.Equal(AngleUnit.Degree_dms, AngleUnitExtensionMethods.Parse("1°30'"));
        Assert.Equal(-1.5, AngleUnit.Degree.ConvertTo(Angle.Parse("-1°30'")), 12);
        Assert.Equal(0.01, AngleUnit.Degree.ConvertTo(Angle.Parse("36\"")), 12);
    }

    [Fact]
    public void DmsStepRoundingCarriesIntoMinuteAndDegree()
    {
        // With these arguments the seconds are rounded to multiples of five, and rounding up must
        // carry: 58" becomes 1'00", 1°59'58" becomes 2°00'00", -37" becomes -35" and 37.5" becomes
        // 40".
        var preset = new AnglePreset(AngleUnit.Degree_dms, 5, 2, 0, true, "dms");

        Assert.Equal("+00°01'00\"", Angle.ToString(AngleUnit.Degree.ConvertFrom(58.0 / 3600), preset, false));
        Assert.Equal("+02°00'00\"", Angle.ToString(AngleUnit.Degree.ConvertFrom(1 + 59.0 / 60 + 58.0 / 3600), preset, false));
        Assert.Equal("-00°00'35\"", Angle.ToString(AngleUnit.Degree.ConvertFrom(-37.0 / 3600), preset, false));
        Assert.Equal("+00°00'40\"", Angle.ToString(AngleUnit.Degree.ConvertFrom(37.5 / 3600), preset, false));

        var tenths = new AnglePreset(AngleUnit.Degree_dms, 1, 2, 1, true, "dms.s");
        Assert.Equal("+00°00'37.6\"", Angle.ToString(AngleUnit.Degree.ConvertFrom(37.6 / 3600), tenths, false));
        Assert.Equal("+00°00'59.6\"", Angle.ToString(AngleUnit.Degree.ConvertFrom(59.6 / 3600), tenths, false));
    }

    [Fact]
    public void PlainNumberInDmsUnitIsReadTheSameInEveryCulture()
    {
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        try
        {
            // German culture uses a comma as decimal separator, yet "1.5" must still be read as
            // 1.5°.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            Assert.True(Angle.TryParse("1.5", AngleUnit.Degree_dms, out double radian));
            Assert.Equal(1.5, AngleUnit.Degree.ConvertTo(radian), 12);
        }
        finally
        {
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void NaNAndOutOfRangeAreMarked()
    {
        // NaN, a value above range and one below range each fill the digits with their own marker
        // while keeping layout and postfix.
        Assert.Equal(" ◊.◊◊◊ [rad]", new Angle(double.NaN, AngleUnit.Radian).ToString());
        Assert.Equal(" ˄.˄˄˄ [rad]", new Angle(4, AngleUnit.Radian).ToString());
        Assert.Equal(" ˅˅°˅˅'˅˅\" [deg]", new Angle(-4, AngleUnit.Degree_dms).ToString());
    }

    [Fact]
    public void TextWithoutNumberThrows()
    {
        Assert.Throws<UnitParseException>(() => new Angle("deg"));
        Assert.Throws<UnitParseException>(() => new Length("km"));
    }

    [Fact]
    public void StepsAndSumsFollowTheUnitKind()
    {
        // Degree steps add linearly, so three steps land at 0.03°; mm/m steps act on the slope, so
        // one step down gives slope -0.000001 before atan.
        var linear = new Angle(0, AngleUnit.Degree);
        linear.AddStep(3);
        Assert.Equal(AngleUnit.Degree.ConvertFrom(0.03), linear.Value, 12);

        var slope = new Angle(0, AngleUnit.MilliMeterPerMeter);
        slope.SubtractStep();
        Assert.Equal(Math.Atan(-0.000001), slope.Value, 12);

        // The sum is taken in slope: adding radians, atan(0.001)+atan(0.002), would miss 3 mm/m by
        // about 6e-6, outside the nine-digit check.
        var a = Angle.FromMillimeterPerMeter(1);
        a.Add(Angle.FromMillimeterPerMeter(2));
        Assert.Equal(3, AngleUnit.MilliMeterPerMeter.ConvertTo(a.Value), 9);
        Assert.Equal(AngleUnit.Degree.ConvertFrom(3), (Angle.FromDegrees(1) + Angle.FromDegrees(2)).Value, 12);
    }

    [Fact]
    public void TypeConverterWritesAndReadsRadiansInItsPreset()
    {
        var converter = System.ComponentModel.TypeDescriptor.GetProperties(typeof(Angle))["Value"].Converter;

        var text = converter.ConvertToString(AngleUnit.Degree.ConvertFrom(1.5));
        Assert.Equal("+01°30'00\" [deg]", text);
        Assert.Equal(AngleUnit.Degree.ConvertFrom(1.5), (double)converter.ConvertFromString(text), 12);
    }
}
