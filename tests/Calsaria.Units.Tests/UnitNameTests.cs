/*
 * Checks the readable names and postfixes of every member of the four unit enums.
 */
using Calsaria.Units;

namespace Calsaria.Units.Tests;

public class UnitNameTests
{
    [Fact]
    public void EveryUnitHasANameAndPostfix()
    {
        // The full name ends in the bracketed postfix; the NoPostFix form leaves it out.
        Assert.Equal("Radian [rad]", AngleUnit.Radian.GetHumanFriendlyName());
        Assert.Equal("Kilometre [km]", LengthUnit.Kilometer.GetUnitAttribute().HumanFriendlyName);
        Assert.Equal("Celsius", TemperatureUnit.Celsius.GetUnitAttribute().HumanFriendlyNameNoPostFix);

        var all = Enum.GetValues<AngleUnit>().Cast<Enum>().Concat(Enum.GetValues<LengthUnit>().Cast<Enum>())
            .Concat(Enum.GetValues<TemperatureUnit>().Cast<Enum>()).Concat(Enum.GetValues<TimeUnit>().Cast<Enum>());
        foreach (var unit in all)
        {
            var attribute = unit.GetUnitAttribute();
            Assert.False(string.IsNullOrEmpty(attribute.PostFix), unit.ToString());
            // A unit with a localization key needs a readable name that differs from its bare
            // postfix.
            if (attribute.LocalizationKey != "")
                Assert.NotEqual(attribute.PostFix, attribute.HumanFriendlyNameNoPostFix);
        }
    }
}
