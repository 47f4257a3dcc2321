/*
 * Tests for Length: parsing text with several units, round-tripping each parsable unit's text, the
 * default unit for bare numbers, and arithmetic and steps that keep the left operand's unit.
 */
using Calsaria.Units;

namespace Calsaria.Units.Tests;

public class LengthTests
{
    [Fact]
    public void ParsesMixedUnitsAndFormatsInAnother()
    {
        // 3 ft 2 in is 38 in, or 0.9652 m; the last unit read, inch, becomes the length's unit.
        var length = new Length("3 ft 2 in");

        Assert.Equal(LengthUnit.Inch, length.LengthUnit);
        Assert.Equal(0.9652, length.InMeters, 12);
        Assert.Equal("96.520cm", length.ToUnit(LengthUnit.Centimeter).ToString());
    }

    [Fact]
    public void EveryParsableUnitsOwnTextParsesBack()
    {
        foreach (LengthUnit unit in Enum.GetValues(typeof(LengthUnit)))
        {
            // Units without a parse pattern cannot be read back and are skipped.
            if (unit.GetLengthUnitAttribute().Regex == null)
                continue;
            var text = new Length(unit, -12.5).ToString();

            Assert.True(LengthUnitExtensionMethods.TryParse(out var parsedUnit, out var meters, text, null), text);
            Assert.Equal(unit, parsedUnit);
            Assert.Equal(-12.5, unit.FromMeters(meters), 9);
        }
    }

    [Fact]
    public void BareNumberIsReadInTheDefaultUnit()
    {
        // A bare number needs a default unit: 25 mm is 0.025 m, and with null the parse fails.
        Assert.True(LengthUnitExtensionMethods.TryParse(out _, out var meters, "25", LengthUnit.Millimeter));
        Assert.Equal(0.025, meters, 12);
        Assert.False(LengthUnitExtensionMethods.TryParse(out _, out _, "25", null));
    }

    [Fact]
    public void ArithmeticAndStepsKeepTheLeftUnit()
    {
        // The cast reads 1.0 as metres, so 5 mm plus it is 1005 mm; one millimetre step adds 0.001
        // mm.
        var sum = new Length(LengthUnit.Millimeter, 5) + (Length)1.0;
        Assert.Equal(LengthUnit.Millimeter, sum.LengthUnit);
        Assert.Equal(1005, sum.InUnit, 9);
        Assert.Equal(-995, (new Length(LengthUnit.Millimeter, 5) - (Length)1.0).InUnit, 9);
        Assert.Equal(0.5, (Length)0.5 / (Length)1.0);

        var stepped = new Length(LengthUnit.Millimeter, 5);
        stepped.AddStep();
        Assert.Equal(5.001, stepped.InUnit, 9);
    }
}
