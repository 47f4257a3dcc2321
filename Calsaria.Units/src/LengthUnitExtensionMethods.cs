/*
 * Converts lengths between units and meters, parses strings that may mix several units, and
 * formats a meter value in a chosen unit. Every conversion goes through the unit's
 * LengthUnitAttribute: the extension methods fetch it with GetLengthUnitAttribute, and the
 * attribute multiplies or divides by its meters-per-unit factor.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace Calsaria.Units
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class LengthUnitExtensionMethods
    {
        public static LengthUnitAttribute GetLengthUnitAttribute(this LengthUnit lengthUnit)
        {
            // The cast throws InvalidCastException when the unit's attribute is some other
            // UnitAttribute type.
            return (LengthUnitAttribute)lengthUnit.GetUnitAttribute();
        }

        public static string GetPostfix(this LengthUnit lengthUnit)
        {
            return lengthUnit.GetLengthUnitAttribute().PostFix;
        }

        public static double FromMeters(this LengthUnit lengthUnit, double inMeter)
        {
            return lengthUnit.GetLengthUnitAttribute().FromMeters(inMeter);
        }

        public static double ToMeters(this LengthUnit lengthUnit, double inUnit)
        {
            return lengthUnit.GetLengthUnitAttribute().ToMeters(inUnit);
        }

        public static bool IsImperial(this LengthUnit lengthUnit)
        {
            return lengthUnit switch
            {
                LengthUnit.Foot or
                LengthUnit.Inch or
                LengthUnit.Yard or
                LengthUnit.Mile or
                LengthUnit.LightYear or
                LengthUnit.AstronomicalUnit => true,
                _ => false,
            };
        }

        /// <summary>
        /// Every regex match of every unit, taken in enum order, is added into one meter value, so
        /// a string holding several unit-tagged numbers yields their total. lengthUnit reports the
        /// first unit in enum order that contributed; it is Meter when none did, including when
        /// only the default-unit fallback succeeded.
        /// </summary>
        public static bool TryParse(out LengthUnit lengthUnit, out double lengthInMeter,
            string lengthString,
            LengthUnit? defaultLengthUnit)
        {
            bool success = false;
            LengthUnit? firstUnit = null;
            lengthInMeter = 0.0;
            foreach (LengthUnit unit in Enum.GetValues(typeof(LengthUnit)))
            {
                MatchCollection matches = unit.GetLengthUnitAttribute().MatchRegex(lengthString);
                if ((matches != null) && (matches.Count > 0))
                {
                    foreach (Match match in matches)
                    {
                        // Only the first capture group is read as the number, and a match whose
                        // group does not parse is skipped without failing the call. For example, a
                        // match yielding 2 for a unit with factor 0.5 adds 1.0 meter.
                        if (Double.TryParse(match.Groups[1].Value, out double val))
                        {
                            firstUnit = firstUnit ?? unit;
                            lengthInMeter += unit.ToMeters(val);
                            success = true;
                        }
                    }
                }
            }
            // The plain-number fallback runs only when no match parsed. Only spaces are trimmed,
            // and a failed parse leaves lengthInMeter at 0.
            if (!success && defaultLengthUnit.HasValue && Double.TryParse(lengthString.Trim(' '), out lengthInMeter))
            {
                lengthInMeter = defaultLengthUnit.Value.ToMeters(lengthInMeter);
                success = true;
            }
            lengthUnit = firstUnit ?? LengthUnit.Meter;
            return success;
        }

        public static string ToString(this LengthUnit lengthUnit, double lengthInMeters, string numberFormat, bool appendPostfix)
        {
            LengthUnitAttribute lengthUnitAttribute = lengthUnit.GetLengthUnitAttribute();
            // numberFormat is a composite format such as "{0:F2}". A null format becomes an empty
            // one, which yields no number, so only the postfix is returned if requested. With
            // factor 0.5, 1.0 meter formats as 2.
            return String.Format(numberFormat ?? "", lengthUnit.FromMeters(lengthInMeters)) +
                (appendPostfix ? lengthUnitAttribute.PostFix : String.Empty);
        }

    }

    public class LengthUnitAttribute : UnitAttribute
    {

        /// <summary>
        /// Meters per one unit. ToMeters multiplies by it and FromMeters divides, so zero makes
        /// FromMeters return infinity or NaN.
        /// </summary>
        private readonly double inMeters;

        public LengthUnitAttribute(double inMeters, string unitPostfix, string regex, string humanFriendlyResourceName) :
            base(unitPostfix, regex, humanFriendlyResourceName)
        {
            this.inMeters = inMeters;
        }

        /// <summary>
        /// The form LengthUnit uses; the pattern and name key are set through RegularExpression and
        /// LocalizationKey.
        /// </summary>
        public LengthUnitAttribute(double inMeters, string unitPostfix) : this(inMeters, unitPostfix, null, null)
        {
        }

        public double ToMeters(double length)
        {
            return length * inMeters;
        }

        public double FromMeters(double length)
        {
            return length / inMeters;
        }
    }

    class LengthUnitTypeAttribute : System.Attribute
    {
        private LengthUnitType lengthUnitType;

        public LengthUnitTypeAttribute(LengthUnitType lengthUnitType)
        {
            this.lengthUnitType = lengthUnitType;
        }

        public override bool Match(object obj)
        {
            // Two instances match only when both carry the same LengthUnitType.
            return (obj is LengthUnitTypeAttribute attr) ? attr.lengthUnitType == lengthUnitType : false;
        }

    }
}
