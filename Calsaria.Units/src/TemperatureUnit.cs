/*
 * Lists temperature units, each tagged with a symbol, a pattern and a localization key.
 */
namespace Calsaria.Units
{
    public enum TemperatureUnit
    {
        /// <summary>
        /// The pattern accepts "K", "°K" or "Kelvin"; the other members follow the same form.
        /// </summary>
        [TemperatureUnitAttribute( "°K", @"[°]?K(elvin)?", LocalizationKey = "Temperature_Kelvin")]
        Kelvin,
        [TemperatureUnitAttribute( "°C", @"[°]?C(elsius)?", LocalizationKey = "Temperature_Celsius")]
        Celsius,
        [TemperatureUnitAttribute( "°F", @"[°]?F(arenheit)?", LocalizationKey = "Temperature_Farenheit")]
        Farenheit,
        [TemperatureUnitAttribute( "°R", @"[°]?R(ankine)?", LocalizationKey = "Temperature_Rankine")]
        Rankine,
    }
}
