/*
 * Lists length units as enum members; each carries a category flag and a LengthUnit attribute
 * holding a factor, a display symbol, a localization key and, for most members, a regular
 * expression for parsing text such as "5 km". Meter's factor is 1, so each factor reads as the
 * length of one unit in meters. Every regular expression starts with the same group, which
 * captures a signed number that may use a point or comma and an exponent. The unit text may sit in
 * square brackets.
 */
using System;

namespace Calsaria.Units
{
    /// <summary>
    /// Bit flags that can be combined; for example, Imperial | Obsolete gives 2 | 8 = 10.
    /// </summary>
    [Flags]
    enum LengthUnitType
    {
        /// <summary>
        /// The value with this type is expressed in the metric system
        /// </summary>
        Metric = 1 << 0,
        /// <summary>
        /// The value with this type is expressed in the imperial system
        /// </summary>
        Imperial = 1 << 1,
        /// <summary>
        /// The unit is a constant of length in the real world
        /// <para>E.g. 'Earth Radius'</para>
        /// </summary>
        Constants = 1 << 2,
        /// <summary>
        /// Only set together with Imperial, on Thou, Line, League and Fathom.
        /// </summary>
        Obsolete = 1 << 3,
    }
    
    public enum LengthUnit
    {
        [LengthUnitType(LengthUnitType.Metric)]
        [LengthUnit(1e3, "km", RegularExpression = @"([+-]?\s*\d*[.,]?\d*(?:e[+-]?\d*)?)\s*[[]?k(?:ilo)?m(?:eter(?:s)?)?[]]?", LocalizationKey = "Length_Kilometer")]
        Kilometer,
        /// <summary>
        /// The lookbehind keeps "km", "dm", "cm", "mm", "um", "μm" and "nm" from also matching as
        /// meters, and the lookahead keeps "mm" and "mi" out.
        /// </summary>
        [LengthUnitType(LengthUnitType.Metric)]
        [LengthUnit(1e0, "m", RegularExpression = @"([+-]?\s*\d*[.,]?\d*(?:e[+-]?\d*)?)\s*[[]?(?<![kdcmuμn])m(?![mi])(?:eter(?:s)?)?[]]?", LocalizationKey = "Length_Meter")]
        Meter,
        [LengthUnitType(LengthUnitType.Metric)]
        [LengthUnit(1e-1, "dm", RegularExpression = @"([+-]?\s*\d*[.,]?\d*(?:e[+-]?\d*)?)\s*[[]?d(?:eci)?m(?:eter(?:s)?)?[]]?", LocalizationKey = "Length_Decimeter")]
        Decimeter,
        [LengthUnitType(LengthUnitType.Metric)]
        [LengthUnit(1e-2, "cm", RegularExpression = @"([+-]?\s*\d*[.,]?\d*(?:e[+-]?\d*)?)\s*[[]?c(?:enti)?m(?:eter(?:s)?)?[]]?", LocalizationKey = "Length_Centimeter")]
        Centimeter,
        [LengthUnitType(LengthUnitType.Metric)]
        [LengthUnit(1e-3, "mm", RegularExpression = @"([+-]?\s*\d*[.,]?\d*(?:e[+-]?\d*)?)\s*[[]?m(?:illi)?m(?:eter(?:s)?)?[]]?", LocalizationKey = "Length_Millimeter")]
        Millimeter,
        /// <summary>
        /// "u" stands for μ where the μ sign cannot be typed.
        /// </summary>
        [LengthUnitType(LengthUnitType.Metric)]
        [LengthUnit(1e-6, "μm", RegularExpression = @"([+-]?\s*\d*[.,]?\d*(?:e[+-]?\d*)?)\s*[[]?(?:u|μ)(?:icro)?m(?:eter(?:s)?)?[]]?", LocalizationKey = "Length_Micrometer")]
        Micrometer,
        /// <summary>
        /// The lookahead (?!i) keeps "nmi" from matching as nanometers.
        /// </summary>
        [LengthUnitType(LengthUnitType.Metric)]
        [LengthUnit(1e-9, "nm", RegularExpression = @"([+-]?\s*\d*[.,]?\d*(?:e[+-]?\d*)?)\s*[[]?n(?:ano)?m(?!i)(?:eter(?:s)?)?[]]?", LocalizationKey = "Length_Nanometer")]
        NanoMeter,
        /// <summary>
        /// Thou and Line have no RegularExpression; a thou is 0.0254 / 1000 = 2.54e-5 m.
        /// </summary>
        [LengthUnitType(LengthUnitType.Imperial | LengthUnitType.Obsolete)]
        [LengthUnit(0.0254 / 1000.0f, "mil", LocalizationKey = "Length_Thou")]
        Thou,
        [LengthUnitType(LengthUnitType.Imperial | LengthUnitType.Obsolete)]
        [LengthUnit(0.0254 / 12.0f, "line", LocalizationKey = "")]
        Line,
        /// <summary>
        /// The imperial factors build on 0.0254 m per inch.
        /// </summary>
        [LengthUnitType(LengthUnitType.Imperial)]
        [LengthUnit(0.0254, "in", RegularExpression = @"([+-]?\s*\d*[.,]?\d*(?:e[+-]?\d*)?)\s*[[]?in(?:ch(?:es)?)?[]]?", LocalizationKey = "Length_Inch")]
        Inch,
        [LengthUnitType(LengthUnitType.Imperial)]
        [LengthUnit(0.0254 / 1000000.0f, "μin", RegularExpression = @"([+-]?\s*\d*[.,]?\d*(?:e[+-]?\d*)?)\s*[[]?(?:u|μ)(?:icro)?in(?:ch(?:es)?)?[]]?", LocalizationKey = "Length_Micro_Inch")]
        MicroInch,
        /// <summary>
        /// Twelve inches, 0.0254 × 12 = 0.3048 m; the yard triples this to 0.9144 m.
        /// </summary>
        [LengthUnitType(LengthUnitType.Imperial)]
        [LengthUnit(0.0254 * 12.0f, "ft", RegularExpression = @"([+-]?\s*\d*[.,]?\d*(?:e[+-]?\d*)?)\s*[[]?(?:ft|foot|feet)[]]?", LocalizationKey = "Length_Foot")]
        Foot,
        [LengthUnitType(LengthUnitType.Imperial)]
        [LengthUnit(0.0254 * 12.0f * 3.0f, "yd", RegularExpression = @"([+-]?\s*\d*[.,]?\d*(?:e[+-]?\d*)?)\s*[[]?(?:yd|yard[s]?)[]]?", LocalizationKey = "Length_Yard")]
        Yard,
        /// <summary>
        /// 0.3048 × 5280 = 1609.344 m; League triples this to 4828.032 m.
        /// </summary>
        [LengthUnitType(LengthUnitType.Imperial)]
        [LengthUnit(0.0254 * 12.0f * 5280.0f, "mi", RegularExpression = @"([+-]?\s*\d*[.,]?\d*(?:e[+-]?\d*)?)\s*[[]?(?:mi(?:le[s]?)?)[]]?", LocalizationKey = "Length_Mile")]
        Mile,
        [LengthUnitType(LengthUnitType.Imperial | LengthUnitType.Obsolete)]
        [LengthUnit(0.0254 * 12.0f * 5280.0f * 3.0f, "league", RegularExpression = @"([+-]?\s*\d*[.,]?\d*(?:e[+-]?\d*)?)\s*[[]?(?:league[s]?)[]]?", LocalizationKey = "Length_League")]
        League,
        /// <summary>
        /// Six feet, 0.3048 × 6 = 1.8288 m; no RegularExpression.
        /// </summary>
        [LengthUnitType(LengthUnitType.Imperial | LengthUnitType.Obsolete)]
        [LengthUnit(0.0254 * 12.0f * 6f, "fathom", LocalizationKey = "")]
        Fathom,
        /// <summary>
        /// Matches "Nmi", "n mi", "naut mi" and "nautical miles".
        /// </summary>
        [LengthUnitType(LengthUnitType.Imperial)]
        [LengthUnit(1852d, "Nmi", RegularExpression = @"([+-]?\s*\d*[.,]?\d*(?:e[+-]?\d*)?)\s*[[]?(?:[nN](aut(ical)?)?\s*mi(les?)?)[]]?", LocalizationKey = "Length_NauticalMile")] // International Standard for Nautical Miles
        NauticalMile, 
        /// <summary>
        /// 6371e3 = 6,371,000 m; no RegularExpression.
        /// </summary>
        [LengthUnitType(LengthUnitType.Constants)]
        [LengthUnit(6371e3, "ea", LocalizationKey = "")]
        EarthRadius,
        [LengthUnitType(LengthUnitType.Constants)]
        [LengthUnit(1.495978707e11, "au", RegularExpression = @"([+-]?\s*\d*[.,]?\d*(?:e[+-]?\d*)?)\s*[[]?(?:au|astronomic(?:al)?\s*unit[s]?)[]]?", LocalizationKey = "Length_AstronomicalUnit")]
        AstronomicalUnit,
        [LengthUnitType(LengthUnitType.Constants)]
        [LengthUnit(9.4607304725808e15, "ly", RegularExpression = @"([+-]?\s*\d*[.,]?\d*(?:e[+-]?\d*)?)\s*[[]?(?:ly|light\s*year[s]?)[]]?", LocalizationKey = "Length_LightYear")]
        LightYear,
        [LengthUnitType(LengthUnitType.Constants)]
        [LengthUnit(3.0856776e16, "pc", RegularExpression = @"([+-]?\s*\d*[.,]?\d*(?:e[+-]?\d*)?)\s*[[]?(?:pc|parsec[s]?)[]]?", LocalizationKey = "Length_Parsec")]
        Parsec,
        /// <summary>
        /// No RegularExpression.
        /// </summary>
        [LengthUnitType(LengthUnitType.Constants)]
        [LengthUnit(1.30462448928e20, "hl", LocalizationKey = "Length_HubbleLength")]
        HubbleLength,
        /// <summary>
        /// The regex also matches "planck" on its own, with no "length" after it.
        /// </summary>
        [LengthUnitType(LengthUnitType.Constants)]
        [LengthUnit(1.61619997e-35, "ℓP", RegularExpression = @"([+-]?\s*\d*[.,]?\d*(?:e[+-]?\d*)?)\s*[[]?(?:ℓP|planck(?:\s*length[s]?)?)[]]?", LocalizationKey = "Length_PlanckLength")]
        PlanckLength, // or more precisely 1.6162 × 10−35 m
    }
}
