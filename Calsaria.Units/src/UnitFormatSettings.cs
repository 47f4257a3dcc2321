using System;
using System.Globalization;

namespace Calsaria.Units {
	/// <summary>
	/// Digits before and after the point; numbers are written with the invariant culture.
	/// </summary>
	public class UnitFormatSettings {
		public int LeadingDigits { get; set; }
		public int TrailingDigits { get; set; }
		public bool ShowPostfix { get; set; } = true;

		public UnitFormatSettings(int leadingDigits, int trailingDigits)
		{
			LeadingDigits = leadingDigits;
			TrailingDigits = trailingDigits;
		}

		/// <summary>
		/// The number pattern, e.g. "0.000" for one leading and three trailing digits.
		/// </summary>
		public string GetFormat() => new string('0', LeadingDigits) + (TrailingDigits > 0 ? "." + new string('0', TrailingDigits) : "");

		public string ToNumberString(double value) => value.ToString(GetFormat(), CultureInfo.InvariantCulture);

		public string ToLeadingNumbersString(int value) => value.ToString(new string('0', LeadingDigits), CultureInfo.InvariantCulture);

		/// <summary>
		/// The fraction digits of the value as written after the '.', e.g. "45" for 3.45 with two
		/// trailing digits.
		/// </summary>
		public string ToTrailingNumbersString(double value)
		{
			var text = Math.Abs(value).ToString("F" + TrailingDigits, CultureInfo.InvariantCulture);
			return text.Substring(text.IndexOf('.') + 1);
		}
	}
}
