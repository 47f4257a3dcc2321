// https://en.wikipedia.org/wiki/Angle#Units
//
// https://en.wikipedia.org/wiki/Minute_and_second_of_arc#Second_of_arc
// A second of arc, arcsecond, arc second, or just second (symbol: ) is 1/3600 of a degree, or 1/1296000 of a turn (complete rotation). 
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Calsaria.Units {

	/// <summary>
	/// Holds one angle as a radian value; AngleUnit only chooses how that value is parsed, printed
	/// and stepped. StepSize and the inherited UnitFormatSettings set the rounding grid and the
	/// step increment.
	/// </summary>
	public class Angle : Unit {

		/// <summary>
		/// Finds the first optionally signed decimal number in a text, for example "-3.25" in
		/// "-3.25 mm/m"; callers turn commas into dots first.
		/// </summary>
		private static readonly Regex _numberMatcher = new Regex(@"[+-]?\s*\d+([.,]\d+)?", RegexOptions.Compiled);
		/// <summary>
		/// Groups 1, 3, 5 and 7 hold the sign and the numbers before °, ' and ". Every part is
		/// optional, so the match always succeeds, possibly empty; "12°30'15\"" gives 12, 30 and
		/// 15.
		/// </summary>
		private static readonly Regex _dmsMatcher = new Regex(@"\s*([+-]?)(([\d.]+)°)?\s*(([\d.]+)')?\s*(([\d.]+)[\""])?", RegexOptions.Compiled);

		/// <summary>
		/// The only stored magnitude, always in radians; the display unit is applied on the way in
		/// and out.
		/// </summary>
		private double _angleValueRadian;

		private AngleUnit _angleUnit;
		public AngleUnit AngleUnit { get => _angleUnit; set => _angleUnit = value; }

		/// <summary>
		/// Multiplies each AddStep/SubtractStep increment and is the grid that Round snaps
		/// displayed values to.
		/// </summary>
		private int _stepSize;
		public int StepSize { get => _stepSize; set => _stepSize = value; }

		private bool _alwaysShowSign = true;
		public bool AlwaysShowSign { get => _alwaysShowSign; set => _alwaysShowSign = value; }

		/// <summary>
		/// The value is taken as radians; it is not read in angleUnit, which is why FromDegrees and
		/// the others convert first.
		/// </summary>
		public Angle(double value, AngleUnit angleUnit)
		{
			this.Value = value;
			AngleUnit = angleUnit;
			StepSize = 1;
			UnitFormatSettings = AngleUnitExtensionMethods.GetDefaultFormatSettings(AngleUnit);
		}

		/// <summary>
		/// The unit comes from the text, and falls back to Radian when the text names none; the
		/// number is stored as radians.
		/// </summary>
		public Angle(string valueString)
		{
			if (TryParse(valueString, AngleUnit.Radian, out _angleUnit, out _angleValueRadian)) {
				StepSize = 1;
				UnitFormatSettings = AngleUnitExtensionMethods.GetDefaultFormatSettings(AngleUnit);
			} else {
				throw new UnitParseException("Error while parsing value string: " + valueString);
			}
		}

		/// <summary>
		/// The value is radians; the preset overwrites unit, step, digit settings and sign flag.
		/// </summary>
		public Angle(double value, AnglePreset preset)
		{
			this.Value = value;
			preset.SetupAngleFormatter(this);
		}

		public static Angle FromRadian(double radianValue) => new Angle(radianValue, AngleUnit.Radian);
		public static Angle FromDegrees(double degreesValue) => new Angle(AngleUnit.Degree.ConvertFrom(degreesValue), AngleUnit.Degree);
		public static Angle FromMillimeterPerMeter(double mmValue) => new Angle(AngleUnit.MilliMeterPerMeter.ConvertFrom(mmValue), AngleUnit.MilliMeterPerMeter);
		public static Angle FromMicroMeterPerMeter(double umValue) => new Angle(AngleUnit.MicroMeterPerMeter.ConvertFrom(umValue), AngleUnit.MicroMeterPerMeter);

		/// <summary>
		/// Snaps to a grid of stepSize units at the last shown digit: 37.24 with step 5 and 1
		/// trailing digit gives 37.24/5 = 7.448, then 7.4, then 37.0. Digits are capped at 15, the
		/// most Math.Round accepts, and steps below 1 become 1 so the division stays defined.
		/// </summary>
		private static double Round(double roundMe, UnitFormatSettings formatSettings, int stepSize)
		{
			if (stepSize < 1) {
				stepSize = 1;
			}
			return Math.Round(roundMe / stepSize, Math.Min(15, formatSettings.TrailingDigits)) * stepSize;
		}

		private static string ValueToString(double value, UnitFormatSettings unitFormatSettings, int stepSize, bool forceExactValue)
		{
			// The exact form skips step rounding and digit formatting and prints the full double.
			if (forceExactValue) {
				return value.ToString();
			}
			value = Round(value, unitFormatSettings, stepSize);
			return unitFormatSettings.ToNumberString(value);
		}

		public override string ToString() => ToString(_angleValueRadian, _angleUnit, _unitFormatSettings, false, _stepSize, _alwaysShowSign, true);
		public string ToString(bool appendPostfix) => ToString(_angleValueRadian, _angleUnit, _unitFormatSettings, false, _stepSize, _alwaysShowSign, appendPostfix);
		public string ToString(double value, bool appendPostfix) => ToString(value, _angleUnit, _unitFormatSettings, false, _stepSize, _alwaysShowSign, appendPostfix);
		/// <summary>
		/// Builds fresh UnitFormatSettings from the preset's digits instead of using any Angle's
		/// settings.
		/// </summary>
		public static string ToString(double value, AnglePreset preset, bool appendPostfix) => ToString(value, preset.AngleUnit, new UnitFormatSettings(preset.LeadingDigits, preset.TrailingDigits), false, preset.StepSize, preset.AlwaysShowSign, appendPostfix);
		public static string ToString(double value, AnglePreset preset, bool forceExact, bool appendPostfix) => ToString(value, preset.AngleUnit, new UnitFormatSettings(preset.LeadingDigits, preset.TrailingDigits), forceExact, preset.StepSize, preset.AlwaysShowSign, appendPostfix);
		/// <summary>
		/// Expects a radian value. NaN and values outside ±π print a placeholder in the unit's
		/// layout; any other value prints a sign column, then the magnitude in displayUnit.
		/// </summary>
		public static string ToString(double value, AngleUnit displayUnit, UnitFormatSettings? formatSettings, bool forceExactValue, int stepSize, bool alwaysShowSign, bool appendPostfix)
		{

			var stb = new StringBuilder();
			// Null settings fall back to the unit's defaults, so PrintNoNumber and the DMS layout
			// always have digit counts.
			var actualFormatSettings = formatSettings ?? displayUnit.GetDefaultFormatSettings();

			if (double.IsNaN(value)) {
				stb.Append(' ');
				stb.Append(PrintNoNumber(displayUnit, actualFormatSettings, '◊'));
			} else if (value > Math.PI) {
				stb.Append(' ');
				stb.Append(PrintNoNumber(displayUnit, actualFormatSettings, '˄'));
			} else if (value < -Math.PI) {
				stb.Append(' ');
				stb.Append(PrintNoNumber(displayUnit, actualFormatSettings, '˅'));
			} else {
				// Zero has Math.Sign 0, so it shows '+' or a blank like a positive value.
				stb.Append(Math.Sign(value) < 0 ? '-' : alwaysShowSign ? '+' : ' ');
				// The sign is already written, so only the magnitude is converted; tan is odd, so
				// this also holds for the tangent-based units.
				value = Math.Abs(value);

				switch (displayUnit) {
					case AngleUnit.InchPerTenInch:
					case AngleUnit.InchPerTwelveInch:
					case AngleUnit.Radian:
					case AngleUnit.MilliRadian:
					case AngleUnit.MicroMeterPerMeter:
					case AngleUnit.MicroRadian:
					case AngleUnit.MilliMeterPerMeter:
					case AngleUnit.Degree:
					case AngleUnit.Degree_seconds:
					case AngleUnit.Promille:
					case AngleUnit.ArtilleryPromille:
					case AngleUnit.Gradian:
						stb.Append(ValueToString(displayUnit.ConvertTo(value), actualFormatSettings, stepSize, forceExactValue));
						// Degree and Degree_seconds get their symbol right after the number; the
						// unit postfix follows separately below.
						if (appendPostfix) {
							switch (displayUnit) {
								case AngleUnit.Degree:
									stb.Append('°');
									break;
								case AngleUnit.Degree_seconds:
									stb.Append("\"");
									break;
							}
						}
						break;
					case AngleUnit.Degree_dms:
						// The value converted to this unit is taken as degrees and handed to DMS
						// as total seconds (×3600).
						var dms = new DMS(displayUnit.ConvertTo(value) * 60 * 60);
						if (!forceExactValue) {
							// With trailing digits the whole parts come from the seconds rounded at
							// those digits and cut down, so 37.6 seconds reads 37.6 and not 38.6.
							var secondsRounded = Math.Round(dms.TotalSecondsExact, Math.Min(15, actualFormatSettings.TrailingDigits));
							// With no trailing digits, dms keeps the original value, whose whole
							// seconds DMS already rounds to the nearest integer.
							if (actualFormatSettings.TrailingDigits > 0) {
								dms = new DMS(Math.Floor(secondsRounded));
							}
							// Integer division snaps seconds to the nearest stepSize multiple,
							// rounding half up; e.g. 37 with step 5 gives 35 and 40, so 35.
							var stepDown = dms.Seconds / stepSize * stepSize;
							var stepUp = (dms.Seconds / stepSize + 1) * stepSize;
							var seconds = dms.Seconds * 2 >= stepDown + stepUp ? stepUp : stepDown;

							var degrees = dms.Degrees;
							var minutes = dms.Minutes;


							// A round-up to exactly 60 carries: 12°59'58" with step 5 snaps 58 to
							// 60, giving 13°00'00".
							if (seconds == 60) {
								seconds = 0;
								minutes += 1;
							}

							if (minutes == 60) {
								minutes = 0;
								degrees += 1;
							}

							stb.Append(actualFormatSettings.ToLeadingNumbersString(degrees));
							stb.Append('°');
							// Minutes are always two digits, whatever LeadingDigits says.
							stb.Append(minutes.ToString("00"));
							stb.Append('\'');
							stb.Append(actualFormatSettings.ToLeadingNumbersString(seconds));
							if (actualFormatSettings.TrailingDigits > 0) {
								stb.Append('.');
								// dms now holds the floored seconds, so this difference is the
								// fraction only: 37.6 rounded gives 0.6.
								stb.Append(actualFormatSettings.ToTrailingNumbersString(secondsRounded - dms.TotalSecondsExact));
							}
						}
						else {
							// The exact form skips step snapping and fraction digits; DMS derives
							// minutes and degrees from the rounded total, so no carry is needed.
							stb.Append(actualFormatSettings.ToLeadingNumbersString(dms.Degrees));
							stb.Append('°');
							stb.Append(dms.Minutes.ToString("00"));
							stb.Append('\'');
							if (dms.Seconds < 10) {
								stb.Append('0');
							}
							stb.Append(dms.Seconds.ToString());
						}
						stb.Append('\"');

						break;
				}

			}

			// The postfix is added in the NaN and out-of-range cases too.
			if (appendPostfix) {
				stb.Append(" ");
				stb.Append(displayUnit.GetPostfix());
			}


			return stb.ToString();
		}

		/// <summary>
		/// Keeps the layout of a real value with every digit replaced by the fill character. For
		/// DMS it uses LeadingDigits degree places, two minute places, two second places and any
		/// trailing places; for other units it replaces each '0' in the GetFormat string.
		/// </summary>
		private static string PrintNoNumber(AngleUnit displayUnit, UnitFormatSettings? formatSettings, char fillCharacter)
		{
			var stb = new StringBuilder();
			var actualFormatSettings = formatSettings ?? displayUnit.GetDefaultFormatSettings();

			if (displayUnit == AngleUnit.Degree_dms) {
				for (int i = 0; i < actualFormatSettings.LeadingDigits; i++) {
					stb.Append(fillCharacter);
				}
				stb.Append('°');
				stb.Append(fillCharacter);
				stb.Append(fillCharacter);
				stb.Append('\'');
				stb.Append(fillCharacter);
				stb.Append(fillCharacter);
				if (actualFormatSettings.TrailingDigits > 0) {
					stb.Append('.');
					for (int i = 0; i < actualFormatSettings.TrailingDigits; i++) {
						stb.Append(fillCharacter);
					}
				}
				stb.Append('\"');
			} else {
				stb.Append(actualFormatSettings.GetFormat().Replace('0', fillCharacter));
			}

			return stb.ToString();
		}

		/// <summary>
		/// Stores only the total seconds; every part is derived from that total rounded to an
		/// integer, so 45296.7 becomes 45297, which is 12°34'57". Remainder is negative when
		/// rounding went up, here -0.3.
		/// </summary>
		internal struct DMS
		{
			public readonly double TotalSecondsExact;
			public int Degrees => TotalSeconds / 60 / 60;
			public int Minutes => TotalMinutes % 60;
			public int Seconds => TotalSeconds % 60;
			public double SecondsExact => Seconds + Remainder;

			public double Remainder => TotalSecondsExact - TotalSeconds;

			public int TotalMinutes => TotalSeconds / 60;
			public int TotalSeconds => (int)Math.Round(TotalSecondsExact);

			public DMS(double seconds)
			{
				TotalSecondsExact = seconds;
			}

		}

		/// <summary>
		/// Reads the number in the unit named in the text, or in the current unit when none is
		/// named. Unlike TryParse(string), it never changes the stored unit, and on failure the
		/// value stays unchanged.
		/// </summary>
		public bool TryParseFrom(string valueString)
		{
			if (!TryParse(valueString, _angleUnit, out double angleValueRadian)) {
				return false;
			}
			_angleValueRadian = angleValueRadian;
			return true;
		}

		private static bool ParseNumberFromString(string valueString, out double value)
		{
			// Commas become dots, so "1,5 mrad" parses as 1.5 under the invariant culture; an
			// empty match fails TryParse.
			valueString = valueString.Replace(',', '.');
			return double.TryParse(_numberMatcher.Match(valueString).Value, NumberStyles.Any, CultureInfo.InvariantCulture, out value);
		}

		/// <summary>
		/// Returns degrees: a plain number as a whole, otherwise degrees + minutes/60 +
		/// seconds/3600, so 12°30'36" gives 12 + 0.5 + 0.01 = 12.51.
		/// </summary>
		private static bool ParseNumberFromDmsString(string valueString, out double value)
		{
			valueString = valueString.Replace(',', '.');
			var match = _dmsMatcher.Match(valueString);
			value = double.NaN;

			//This is not necessary, but will parse what the double.Tostring()-method returns
			//if no dms-symbols can be found
			if (double.TryParse(valueString, NumberStyles.Any, CultureInfo.InvariantCulture, out value)) {
				return true;
			}
			// A failed TryParse leaves 0 in value, so NaN is restored to tell "no part found"
			// apart from a real zero.
			value = double.NaN;

			if (double.TryParse(match.Groups[3].Value, NumberStyles.Any, CultureInfo.InvariantCulture, out var val)) {
				if (double.IsNaN(value)) {
					value = 0.0;
				}

				value = value + val;
			}

			if (double.TryParse(match.Groups[5].Value, NumberStyles.Any, CultureInfo.InvariantCulture, out val)) {
				if (double.IsNaN(value)) {
					value = 0.0;
				}
				value = value + val / 60.0;
			}

			if (double.TryParse(match.Groups[7].Value, NumberStyles.Any, CultureInfo.InvariantCulture, out val)) {
				if (double.IsNaN(value)) {
					value = 0.0;
				}
				value = value + val / 60.0 / 60.0;
			}

			// A minus anywhere in the matched text negates the whole sum, since the number groups
			// themselves carry no sign.
			if (match.Groups[0].Value.Contains("-")) {
				value *= -1.0;
			}

			return !double.IsNaN(value);
		}

		/// <summary>
		/// Returns radians; Radian is the fallback unit when the text names none.
		/// </summary>
		public static double Parse(string valueString)
		{
			if (TryParse(valueString, AngleUnit.Radian, out _, out var angle)) {
				return angle;
			} else {
				throw new UnitParseException("Error while parsing value string:" + valueString);
			}
		}

		public static bool TryParse(string valueString, AngleUnit preferredAngleUnit, out double parsedValue) => TryParse(valueString, preferredAngleUnit, out _, out parsedValue);

		/// <summary>
		/// A unit named in the text wins over preferredAngleUnit; a text naming none makes Parse
		/// throw, which is caught so the preferred unit stays. The result is always in radians.
		/// </summary>
		public static bool TryParse(string valueString, AngleUnit preferredAngleUnit, out AngleUnit parsedAngleUnit, out double parsedValue)
		{
			parsedValue = double.NaN;
			parsedAngleUnit = preferredAngleUnit;

			try {
				parsedAngleUnit = AngleUnitExtensionMethods.Parse(valueString);
			}
			catch (UnitParseException) {
			}

			switch (parsedAngleUnit) {

				case AngleUnit.Degree_dms:
				case AngleUnit.Degree_seconds:

					// Both DMS forms parse to degrees, so a lone 36" counts as 36 seconds of a
					// degree, 0.01°.
					if (ParseNumberFromDmsString(valueString, out parsedValue)) {
						parsedValue = AngleUnit.Degree.ConvertFrom(parsedValue);
						return true;
					} else {
						return false;
					}

				default:
					// Other units take the first number in the text and convert it from the parsed
					// unit.
					if (ParseNumberFromString(valueString, out parsedValue)) {
						parsedValue = parsedAngleUnit.ConvertFrom(parsedValue);
						return true;
					}

					return false;
			}

		}

		public override Unit AddStep()
		{
			return AddStep(1);
		}

		/// <summary>
		/// Linear units add BaseStep / 10^TrailingDigits × StepSize × n straight to the radian
		/// value. Tangent units move n × StepSize in the last shown digit of the display value and
		/// convert back; with 3 trailing digits and step 1, mm/m moves by 0.001 per step.
		/// </summary>
		public Unit AddStep(int numberOfSteps)
		{
			if (AngleUnit.IsLinear()) {
				Value = Value + (AngleUnit.GetBaseStep() / Math.Pow(10, UnitFormatSettings.TrailingDigits)) * StepSize * numberOfSteps;
			} else {
				var increment = Math.Pow(10, -UnitFormatSettings.TrailingDigits);
				var newValue = AngleUnit.ConvertTo(Value);
				Value = AngleUnit.ConvertFrom(newValue + (increment * StepSize * numberOfSteps));
			}

			return this;
		}

		public override Unit SubtractStep()
		{
			return SubtractStep(1);
		}

		public Unit SubtractStep(int numberOfSteps)
		{
			if (AngleUnit.IsLinear()) {
				Value = Value - (AngleUnit.GetBaseStep() / Math.Pow(10, UnitFormatSettings.TrailingDigits)) * StepSize * numberOfSteps;
			} else {
				var decrement = Math.Pow(10, -UnitFormatSettings.TrailingDigits);
				var newValue = AngleUnit.ConvertTo(Value);
				Value = AngleUnit.ConvertFrom(newValue - (decrement * StepSize * numberOfSteps));
			}
			return this;
		}

		/// <summary>
		/// Linear units add radians; tangent units add the tangents, that is the slopes, and take
		/// atan of the sum.
		/// </summary>
		public void Add(Angle that)
		{
			if (AngleUnit.IsLinear()) {
				_angleValueRadian += that._angleValueRadian;
			} else {
				_angleValueRadian = AddNonLinear(_angleValueRadian, that._angleValueRadian);
			}
		}

		public void Subtract(Angle that)
		{
			if (AngleUnit.IsLinear()) {
				_angleValueRadian -= that._angleValueRadian;
			} else {
				_angleValueRadian = SubtractNonLinear(_angleValueRadian, that._angleValueRadian);
			}
		}

		/// <summary>
		/// tan 0.001 plus tan 0.002 gives atan(≈0.003). The result is always within (-π/2, π/2).
		/// </summary>
		public static double AddNonLinear(double valueA, double valueB) => Math.Atan(Math.Tan(valueA) + Math.Tan(valueB));
		public static double SubtractNonLinear(double valueA, double valueB) => Math.Atan(Math.Tan(valueA) - Math.Tan(valueB));

		public static explicit operator Angle(string s)
		{
			return new Angle(s);
		}

		/// <summary>
		/// d is stored as the radian value; only the display unit becomes Degree.
		/// </summary>
		public static explicit operator Angle(double d)
		{
			return new Angle(d, AngleUnit.Degree);
		}

		public static explicit operator double(Angle angle)
		{
			return angle._angleValueRadian;
		}

		public static Angle operator +(Angle a, Angle b)
		{
			// Sums radians whatever either unit is and keeps a's unit and format settings;
			// StepSize resets to 1 and the sign flag to its default.
			return new Angle(a._angleValueRadian + b._angleValueRadian, a._angleUnit) { UnitFormatSettings = a.UnitFormatSettings };
		}

		public static Angle operator -(Angle a, Angle b)
		{
			// Keeps a's unit, but the format settings are that unit's defaults, not a's.
			return new Angle(a._angleValueRadian - b._angleValueRadian, a._angleUnit);
		}

		[TypeConverter(typeof(AngleUnitTypeConverter))]
		public override double Value { get => _angleValueRadian; set => _angleValueRadian = value; }
		public override Enum UnitType { get => AngleUnit; set => AngleUnit = (AngleUnit)value; }

		/// <summary>
		/// On success this also replaces the unit with the one found in the text; on failure both
		/// stay as they were.
		/// </summary>
		public override bool TryParse(string s)
		{
			if (!TryParse(s, _angleUnit, out var angleUnit, out var angleValueRadian)) {
				return false;
			}
			_angleUnit = angleUnit;
			_angleValueRadian = angleValueRadian;
			return true;
		}

		public override Array GetUnitValues() => Enum.GetValues(typeof(AngleUnit));

		/// <summary>
		/// Same layout as ToString(), but unrounded and without step snapping.
		/// </summary>
		public override string ToStringExact() => ToString(_angleValueRadian, _angleUnit, _unitFormatSettings, true, _stepSize, _alwaysShowSign, true);
	}
}
