using System;
using System.ComponentModel;
using System.Globalization;

namespace Calsaria.Units {
	/// <summary>
	/// Shows an angle in radians as text in AnglePreset.TypeConverterPreset, e.g. in a property grid,
	/// and reads such text back into radians.
	/// </summary>
	public class AngleUnitTypeConverter : TypeConverter {

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string text) {
				if (Angle.TryParse(text, AnglePreset.TypeConverterPreset.AngleUnit, out double radian)) {
					return radian;
				}
				throw new UnitParseException("Error while parsing value string: " + text);
			}
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is double radian) {
				return Angle.ToString(radian, AnglePreset.TypeConverterPreset, true);
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
