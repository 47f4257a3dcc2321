/*
 * Bundles a display unit, step size, digit counts and sign flag under a label, which ToString
 * returns. SetupAngleFormatter copies the bundle onto an Angle. The static constructor gathers the
 * six built-in presets into DefaultPresets. TypeConverterPreset is a settable shared preset that
 * starts as a DMS layout.
 */
using System.Collections.Generic;

namespace Calsaria.Units {
	public class AnglePreset {
		public string Name { get; private set; }
		public AngleUnit AngleUnit { get; private set; }
		public int StepSize { get; private set; }
		public int LeadingDigits { get; private set; }
		public int TrailingDigits { get; private set; }
		public bool AlwaysShowSign { get; private set; }

		/// <summary>
		/// Argument order: unit, step, leading digits, trailing digits, sign flag, label.
		/// </summary>
		public static readonly AnglePreset Default_Radian = new AnglePreset(AngleUnit.Radian, 1, 1, 4, true, "#.#### [rad]");
		public static readonly AnglePreset Default_Degree = new AnglePreset(AngleUnit.Degree, 1, 1, 4, true, "#.#### [deg]");
		public static readonly AnglePreset Default_DegreeDMS = new AnglePreset(AngleUnit.Degree_dms, 1, 2, 0, true, "##°##'##\" [deg]");
		public static readonly AnglePreset Default_DegreeSeconds = new AnglePreset(AngleUnit.Degree_seconds, 1, 6, 0, true, "######\" [deg]");
		public static readonly AnglePreset Default_MilliMeter = new AnglePreset(AngleUnit.MilliMeterPerMeter, 1, 1, 3, true, "#.### [mm/m]");
		public static readonly AnglePreset Default_MicroMeter = new AnglePreset(AngleUnit.MicroMeterPerMeter, 1, 6, 0, true, "###### [μm/m]");
		/// <summary>
		/// A separate instance with the same settings as Default_DegreeDMS, so assigning
		/// TypeConverterPreset never alters that preset.
		/// </summary>
		private static AnglePreset _typeConverterPreset = new AnglePreset(AngleUnit.Degree_dms, 1, 2, 0, true, "##°##'##\" [deg]");

		public static List<AnglePreset> DefaultPresets { get; private set; }

		/// <summary>
		/// Null becomes Default_Degree, so readers never get null.
		/// </summary>
		public static AnglePreset TypeConverterPreset { get => _typeConverterPreset; set => _typeConverterPreset = value ?? AnglePreset.Default_Degree; }

		static AnglePreset() {
			// The order of adds here is the order of the list; the list itself stays mutable for
			// callers.
			DefaultPresets = new List<AnglePreset>();
			DefaultPresets.Add(AnglePreset.Default_Radian);
			DefaultPresets.Add(AnglePreset.Default_Degree);
			DefaultPresets.Add(AnglePreset.Default_DegreeDMS);
			DefaultPresets.Add(AnglePreset.Default_DegreeSeconds);
			DefaultPresets.Add(AnglePreset.Default_MilliMeter);
			DefaultPresets.Add(AnglePreset.Default_MicroMeter);
		}


		public AnglePreset(AngleUnit displayUnit, int stepSize, int leadingDigits, int trailingDigits, bool alwaysShowSign, string name)
		{
			Name = name;
			AngleUnit = displayUnit;
			StepSize = stepSize;
			LeadingDigits = leadingDigits;
			TrailingDigits = trailingDigits;
			AlwaysShowSign = alwaysShowSign;
		}

		/// <summary>
		/// Overwrites the angle's unit, step, digits and sign flag; the stored radian value is
		/// untouched.
		/// </summary>
		public void SetupAngleFormatter(Angle angle)
		{
			angle.AngleUnit = AngleUnit;
			angle.StepSize = StepSize;
			angle.UnitFormatSettings = new UnitFormatSettings(LeadingDigits, TrailingDigits);
			angle.AlwaysShowSign = AlwaysShowSign;
		}

		public override string ToString()
		{
			return Name;
		}

	}
}
