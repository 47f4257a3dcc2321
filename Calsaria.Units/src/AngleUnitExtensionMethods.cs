/*
 * Reads each AngleUnit member's AngleUnitAttribute to supply the postfix, conversion factor, base
 * step and linear-or-tangent type that Angle uses for parsing, formatting and stepping. Parse
 * picks a unit by testing each unit's regex against the text. ConvertTo and ConvertFrom map
 * between radians and a display unit, by scaling for linear units and by tangent and Atan2 for the
 * others.
 */
using System;

namespace Calsaria.Units
{
	//Internal Use only
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public static class AngleUnitExtensionMethods {



		public static AngleUnitAttribute GetAngleUnitAttribute(this AngleUnit angleUnit) => (AngleUnitAttribute)angleUnit.GetUnitAttribute();

		public static AngleUnitType GetAngleUnitType(this AngleUnit angleUnit) => angleUnit.GetAngleUnitAttribute().AngleUnitType;

		public static string GetPostfix(this AngleUnit angleUnit) => angleUnit.GetAngleUnitAttribute().PostFix;

		/// <summary>
		/// The first member in enum declaration order whose regex matches wins. Throws
		/// UnitParseException when none matches, which Angle.TryParse relies on to keep its
		/// preferred unit.
		/// </summary>
		public static AngleUnit Parse(string valueString)
		{
			foreach (AngleUnit angleUnit in Enum.GetValues(typeof(AngleUnit))) {
				if (angleUnit.GetAngleUnitAttribute().Regex.Matches(valueString).Count > 0) {
					// A DMS match without ° or ', such as 36", is read as Degree_seconds.
					if (angleUnit == AngleUnit.Degree_dms && !valueString.Contains("°") && !valueString.Contains("'")) {
						return AngleUnit.Degree_seconds;
					}
					return angleUnit;
				}
			}
			throw new UnitParseException("Could not find a reference to a display unit in: " + valueString);
		}

		public static double GetConversionFactor(this AngleUnit angleUnit) => angleUnit.GetAngleUnitAttribute().ConversionFactor;

		public static double GetBaseStep(this AngleUnit angleUnit) => angleUnit.GetAngleUnitAttribute().BaseStep;

		public static bool IsLinear(this AngleUnit angleUnit) => angleUnit.GetAngleUnitAttribute().AngleUnitType == AngleUnitType.Linear;

		/// <summary>
		/// Only Degree_dms is laid out in parts; every other unit prints as one decimal number.
		/// </summary>
		public static bool IsDecimalFormattedNumber(this AngleUnit angleUnit)
		{
			if (angleUnit == AngleUnit.Degree_dms) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Arguments are leading then trailing digits; a unit without a case throws.
		/// </summary>
		public static UnitFormatSettings GetDefaultFormatSettings(this AngleUnit angleUnit)
		{
			switch (angleUnit) {

				case AngleUnit.Radian:
					return new UnitFormatSettings(1, 3);
				case AngleUnit.Degree:
					return new UnitFormatSettings(1, 2);
				case AngleUnit.Degree_dms:
					return new UnitFormatSettings(2, 0);
				case AngleUnit.Gradian:
					return new UnitFormatSettings(1, 2);
				case AngleUnit.Degree_seconds:
					return new UnitFormatSettings(1, 0);
				case AngleUnit.InchPerTenInch:
					return new UnitFormatSettings(1, 3);
				case AngleUnit.InchPerTwelveInch:
					return new UnitFormatSettings(1, 3);
				case AngleUnit.MicroMeterPerMeter:
					return new UnitFormatSettings(1, 1);
				case AngleUnit.MicroRadian:
					return new UnitFormatSettings(1, 1);
				case AngleUnit.MilliMeterPerMeter:
					return new UnitFormatSettings(1, 3);
				case AngleUnit.Promille:
					return new UnitFormatSettings(1, 1);
				case AngleUnit.ArtilleryPromille:
					return new UnitFormatSettings(1, 1);
				case AngleUnit.MilliRadian:
					return new UnitFormatSettings(4, 1);
				default:
					throw new UnitParseException("Default format settings for unit "+angleUnit.ToString()+" missing");
			}
		}

		/// <summary>
		/// Tangent units give a slope: with a factor of 1000, 0.001 rad becomes tan(0.001)·1000 ≈
		/// 1.0000003.
		/// </summary>
		public static double ConvertTo(this AngleUnit angleUnit, double valueInRad)
		{

			if (angleUnit.IsLinear()) {
				return valueInRad * angleUnit.GetConversionFactor();
			} else {
				return Math.Tan(valueInRad) * angleUnit.GetConversionFactor();
			}

		}

		public static double ConvertFrom(this AngleUnit displayUnit, double value)
		{
			if (displayUnit.IsLinear()) {
				return value / displayUnit.GetConversionFactor();
			} else {
				// For a positive factor this equals atan(value / factor), the inverse of
				// ConvertTo.
				return Math.Atan2(value, displayUnit.GetConversionFactor());
			}
		}

		public static string GetHumanFriendlyName(this AngleUnit angleUnit) => angleUnit.GetAngleUnitAttribute().HumanFriendlyName;
		public static string GetHumanFriendlyNameNoPostFix(this AngleUnit angleUnit) => angleUnit.GetAngleUnitAttribute().HumanFriendlyNameNoPostFix;
		/// <summary>
		/// Member lookup prefers Enum.ToString(), so angleUnit.ToString() (as in the exception
		/// above) gives the member name; this runs only when called as
		/// AngleUnitExtensionMethods.ToString(unit).
		/// </summary>
		public static string ToString(this AngleUnit angleUnit) => angleUnit.GetHumanFriendlyName();
		public static string GetDescription(this AngleUnit angleUnit) => angleUnit.GetHumanFriendlyName();
	}
}
